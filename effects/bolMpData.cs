namespace Talnetec.Effects
{
	/// the model bolmp draws: an octahedron, the plainest closed sphere-like mesh.
	/// Faces index vertices/normals (facesv) and texcoords (facest) from 1.
	public static class bolMpData
	{
		public static double[,] vertices = {
			{ 40, 0, 0 }, { -40, 0, 0 }, { 0, 40, 0 }, { 0, -40, 0 }, { 0, 0, 40 }, { 0, 0, -40 } };

		public static double[,] normals = {
			{ 1, 0, 0 }, { -1, 0, 0 }, { 0, 1, 0 }, { 0, -1, 0 }, { 0, 0, 1 }, { 0, 0, -1 } };

		/// <summary>
		/// Both poles, +z and -z, map to the texture's centre.
		/// </summary>
		public static double[,] texcoords = {
			{ 1, 0.5 }, { 0, 0.5 }, { 0.5, 1 }, { 0.5, 0 }, { 0.5, 0.5 }, { 0.5, 0.5 } };

		public static int[,] facesv = {
			{ 1, 3, 5 }, { 3, 2, 5 }, { 2, 4, 5 }, { 4, 1, 5 },
			{ 3, 1, 6 }, { 2, 3, 6 }, { 4, 2, 6 }, { 1, 4, 6 } };

		/// <summary>
		/// The same array object as facesv, so each vertex takes the texcoord with its own index,
		/// and a change to one shows in both.
		/// </summary>
		public static int[,] facest = facesv;
	}
}
