using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Mesh
{
	/// een driehoek van een mesh
	[Serializable]
	public sealed class Face
	{
		public Material Material;
		/// <summary>
		/// There are always exactly three corners. An index outside 0..2 throws.
		/// </summary>
		private VertexIndex[] corners=new VertexIndex[3];

		public VertexIndex this[int i]
		{
			get { return corners[i]; }
			set { corners[i]=value; }
		}
	}

	/// een hoek van een face: de index van zijn vertex en, per texture kanaal, van zijn texture coordinaat
	[Serializable]
	public sealed class VertexIndex
	{
		public int Vertex;
		/// <summary>
		/// UV[n] indexes Mesh.Textures[n] and feeds texture unit n.
		/// </summary>
		public List<int> UV=new List<int>();
	}

	[Serializable]
	public sealed class TextureCoordinate
	{
		public double U;
		public double V;
	}
}
