/*
 * Loads a 24-bit and a 32-bit PNG into Texture objects, then checks the scaled sizes and the first
 * texel read back from OpenGL.
 */
using Tao.OpenGl;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests
{
	public class TextureTests
	{
		/// <summary>
		/// Reads mip level 0 of the bound texture as RGBA bytes into a Width*Height*4 buffer and
		/// keeps only the first four bytes.
		/// </summary>
		static byte[] FirstTexel(Texture texture)
		{
			byte[] texels = new byte[texture.Width * texture.Height * 4];
			texture.Bind();
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, texels);
			return new byte[] { texels[0], texels[1], texels[2], texels[3] };
		}

		[Fact]
		public void ImagesOf24And32BitsAreScaledToPowersOfTwo()
		{
			Engine.Run(delegate {
				Texture rgb = new Texture("tests/data/red.png");
				Assert.Equal(new int[] { 4, 4 }, new int[] { rgb.Width, rgb.Height });
				Assert.Equal(new byte[] { 255, 0, 0, 255 }, FirstTexel(rgb));

				Texture rgba = new Texture("tests/data/blue32.png");
				Assert.Equal(new int[] { 8, 8 }, new int[] { rgba.Width, rgba.Height });
				Assert.Equal(new byte[] { 0, 0, 255, 255 }, FirstTexel(rgba));
			});
		}
	}
}
