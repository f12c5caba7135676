/*
 * Keeps textures by name in Manager's shared dictionary, and loads each from its file only on
 * first request.
 */
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Sdl;

namespace Talnetec.Glue
{
    /// <summary>
    /// Texture manager for buisness rules style loading...
    /// </summary>
    public class TextureManager : Manager<Texture>
    {
        public static Texture LoadTexture(string name, string filename)
        {
            // A name already present returns the cached texture, even if filename differs.
            if (data.ContainsKey(name))
              return Get(name);

            Texture t = new Texture(filename);
            t.Name = name;
            Set(name, t);
            return t;
        }

        /// <summary>
        /// Destroys every cached texture and then clears the dictionary.
        /// </summary>
        public static void DestroyAllTextures()
        {
            foreach (KeyValuePair<string, Texture> t in data)
            {
                t.Value.Destroy();
            }

            data.Clear();
        }
    }
}
