using System;
using System.Collections.Generic;
using Tao.OpenGl;

namespace Talnetec.Glue.Mesh
{
	/// een 3d scene: camera's, materialen en meshes, zoals Loader_xml ze inleest
	[Serializable]
	public sealed class Scene
	{
		public Dictionary<string,Camera> Cameras=new Dictionary<string,Camera>();
		public Dictionary<string,Material> Materials=new Dictionary<string,Material>();
		public List<Mesh> Meshes=new List<Mesh>();

		private Camera camera;

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name. It must be called before Draw.
		/// </summary>
		public void SelectCamera(string name)
		{
			camera=Cameras[name];
		}

		/// time loopt van 0 tot 1 over de duur van het effect; de matrices van de camera blijven niet staan
		public void Draw(double time)
		{
			// Camera.Apply loads identity into both stacks, so both are pushed here and popped
			// after. Matrix mode ends as modelview.
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			camera.Apply(time);
			foreach(Mesh mesh in Meshes)
				mesh.Draw(time);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPopMatrix();
		}

		/// <summary>
		/// After this the meshes cannot rebuild their display lists.
		/// </summary>
		public void DestroyInternalDataKeepDisplayList()
		{
			foreach(Mesh mesh in Meshes)
				mesh.DestroyInternalDataKeepDisplayList();
		}
	}
}
