/*
 * Pairs a diffuse texture and a lightmap under a name and binds them to the first two texture
 * units. Custom serialization stores the textures only by filename and reloads them through the
 * texture manager when the material is read back.
 */
using System;
using System.Text;
using Tao.OpenGl;
using Tao.Platform.Windows;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Talnetec.Glue
{
	[Serializable]
	public sealed class Material : ISerializable
	{
		[NonSerialized]
		public Texture Diffuse;
		[NonSerialized]
		public Texture Lightmap;

		public string Name;

		protected Material(SerializationInfo info, StreamingContext context)
		{
			Name = info.GetString("Name");
			string diffuseName = info.GetString("Diffuse");
			// A null name means no texture was attached when the material was saved. The filename
			// serves as both arguments to the loader.
			if (diffuseName != null)
				Diffuse = TextureManager.LoadTexture(diffuseName, diffuseName);

			string lightmapName = info.GetString("Lightmap");
			if (lightmapName != null)
				Lightmap = TextureManager.LoadTexture(lightmapName, lightmapName);
			
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			info.AddValue("Diffuse", Diffuse == null ? null : Diffuse.Filename);
			info.AddValue("Lightmap", Lightmap == null ? null : Lightmap.Filename);
			
		}

		public Material(string name)
			: this()
		{
			Name = name;
		}

		public Material()
		{

		}

		public void Bind()
		{
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
			if (Diffuse != null)
			{
				Diffuse.Bind();
			}
			// Texture unit 1 is left active after binding.
			Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
			if (Lightmap != null)
			{
				Lightmap.Bind();
			}
		}

		public void UnBind()
		{

		}

		public void SetShader(Shader shader)
		{

		}

	}
}
