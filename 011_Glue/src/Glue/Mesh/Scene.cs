using System;
using System.Collections.Generic;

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

		public void SelectCamera(string name)
		{
			camera=Cameras[name];
		}

		/// time loopt van 0 tot 1 over de duur van het effect
		public void Draw(double time)
		{
			camera.Apply(time);
			foreach(Mesh mesh in Meshes)
				mesh.Draw(time);
		}

		public void DestroyInternalDataKeepDisplayList()
		{
			foreach(Mesh mesh in Meshes)
				mesh.DestroyInternalDataKeepDisplayList();
		}
	}
}
