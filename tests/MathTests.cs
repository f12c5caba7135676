/*
 * Checks quaternion turns, the 3ds-to-OpenGL axis swap and translation in matrix row 3 on single
 * vertices.
 */
using System;
using Talnetec.Glue.Math3d;
using Xunit;

namespace Talnetec.Tests
{
	public class MathTests
	{
		static void AssertVertex(double x, double y, double z, Vertex v)
		{
			Assert.Equal(new double[] { x, y, z }, new double[] { Math.Round(v.X, 9), Math.Round(v.Y, 9), Math.Round(v.Z, 9) });
		}

		[Fact]
		public void QuaternionsAndMatricesTurnVertices()
		{
			Quaternion quarter = new Quaternion();
			quarter.LoadEuler(0, 0, Math.PI / 2);
			AssertVertex(0, 1, 0, quarter.ToMatrix() * new Vertex(1, 0, 0));
			Assert.Equal(Math.PI / 2, quarter.Euler.X, 9);
			Quaternion third = new Quaternion();
			third.LoadEuler(0, 0, 2 * Math.PI / 3);
			Assert.Equal(2 * Math.PI / 3, third.Euler.X, 9);

			Matrix axes = new Matrix();
			axes.Load3dsToOpenGL();
			// (1,2,3) as a row vector: x stays 1, y takes z = 3, and z takes -y = -2.
			AssertVertex(1, 3, -2, axes * new Vertex(1, 2, 3));
			AssertVertex(-2, 3, -1, (quarter.ToMatrix() * axes) * new Vertex(1, 2, 3));

			Matrix moved = new Matrix();
			moved[3, 0] = 5;
			AssertVertex(6, 2, 3, moved * new Vertex(1, 2, 3));
			// Transpose moves the 5 into column 3, which only feeds w, so (1,2,3) comes back
			// unchanged; it also changes moved itself.
			AssertVertex(1, 2, 3, moved.Transpose() * new Vertex(1, 2, 3));
		}
	}
}
