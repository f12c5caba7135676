/*
 * Smears a texture in place: its pixels are read back, each one past the first row and column is
 * blended toward its left neighbour and then toward the pixel above, and the result is uploaded
 * again.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    public class Blur : Effect
    {
		/// <summary>
		/// Reused between frames and grown only when the texture holds more pixels.
		/// </summary>
		private uint[] data	= new uint[256*256*4];

		[Parameter] public Texture texture;
		[Parameter] public Parser lengthX = new Parser("1");
		[Parameter] public Parser lengthY = new Parser("1");
		[Parameter] public double timer;

        public Blur()
        {
		}

        ~Blur()
        {
        }
		
		public override object Draw()
		{
			// Both blur amounts can use the timer as variable 0.
			lengthX.SetVar(0, timer);
			lengthY.SetVar(0, timer);

			Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);
			int width;
			int height;
			Gl.glGetTexLevelParameteriv(Gl.GL_TEXTURE_2D, 0, Gl.GL_TEXTURE_WIDTH, out width);
			Gl.glGetTexLevelParameteriv(Gl.GL_TEXTURE_2D, 0, Gl.GL_TEXTURE_HEIGHT, out height);
			if (data.Length < width * height)
				data = new uint[width * height];
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_INT_8_8_8_8, data);
			
			short lX = System.Convert.ToInt16(lengthX.Calculate());
																   
			int lY = System.Convert.ToInt32(lengthY.Calculate());
			
			int i = width - 1;
			// i equals y*width+x; updated pixels feed later ones, so the smear trails right and
			// down.
			for(int y=1; y < height; y++)
			{
					i++;
					for(int x=1; x < width; x++)
					{
						i++;
						// Masks split a pixel into two pairs of 8-bit channels, blended with one
						// multiply per pair.
						UInt32 t1 = data[i-1] & 0x00ff00ff;
						UInt32 t2 = data[i  ] & 0x00ff00ff;
						UInt32 t3 = data[i-width] & 0x00ff00ff;
						
						UInt32 d1 = (data[i-1] & 0xff00ff00) >> 8;
						UInt32 d2 = (data[i  ] & 0xff00ff00) >> 8;
						UInt32 d3 = (data[i-width] & 0xff00ff00) >> 8;

						// Weight is out of 256: lX of 0 keeps the pixel, 256 copies its left
						// neighbour.
						UInt32 r1 = (UInt32)((((((t1 - t2) * lX) >> 8)) + t2) & 0x00ff00ff);
						UInt32 r1b = (UInt32)((((((d1 - d2) * lX) >> 8)) + d2) & 0x00ff00ff); 

						UInt32 r2 = (UInt32)((((((r1 - t3) * lY) >> 8) ) + t3) & 0x00ff00ff);
						UInt32 r2b = (UInt32)((((((r1b - d3) * lY) >> 8) ) + d3) & 0x00ff00ff);
						data[i] = r2 | (r2b << 8);
					}
				}

			Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, width, height, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_INT_8_8_8_8, data);
			return 0;
		}

    }
}
