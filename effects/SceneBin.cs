/*
 * Loads a binary-serialized Scene from the file named by filename and draws it from a named camera
 * on each frame. Loaded scenes are kept in Manager<Scene> under the file name, so later instances
 * with the same filename reuse one copy. Init must run before Draw, because Draw uses the scene
 * without a null check.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Tao.OpenGl;

using Talnetec.Glue;
using Glue = Talnetec.Glue;
using Talnetec.Glue.Mesh;

namespace Talnetec.Effects
{
    public class SceneBin : Glue.Effect
    {
        Scene mesh3d;

        /// <summary>
        /// Name of the camera selected in the scene before each draw.
        /// </summary>
        public string camera = "Camera01";

        public double timer;
        public string filename;

        DateTime start;

        public
        SceneBin()
        {
            mesh3d = null;
        }

        public override void
        Init()
        {
            if (Manager<Scene>.ContainsKey(filename))
                mesh3d = Manager<Scene>.Get(filename);
            // The file is read only when no scene was cached under this file name.
            if (mesh3d == null)
            {
                FileStream stream = new FileStream(filename, FileMode.Open);
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    mesh3d = (Scene)formatter.Deserialize(stream);
                }
                catch (SerializationException)
                {
                    throw;
                }
                finally
                {
                    // The stream is closed whether or not deserialization succeeds; on failure the
                    // exception propagates and nothing is cached.
                    stream.Close();
                }
                Manager<Scene>.Add(filename, mesh3d);
            }
            start = DateTime.Now;
        }

        public override object
        Draw()
        {
            // Projection and modelview both start from identity, with depth testing off, before
            // the scene selects its camera.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            mesh3d.SelectCamera(camera);
            // The scene is drawn at the value held in the public timer field.
            mesh3d.Draw(timer);
            return null;
        }
    }
}
