/*
 * Draws a textured, alpha-blended mesh of 24 by 16 points. Each Draw passes the timer value and
 * each point's column and row fractions to three Parser expressions, stores the results per point,
 * then sends one triangle strip per pair of adjacent rows. The three arrays carry results between
 * the two passes. u, v, alpha and texture must be set before Draw runs.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Grid : Effect
	{								
	
		// data
		float[] coord_u; 
		float[] coord_v;
		float[] coord_alpha;
		int width;
		int height;
		double counter;
	
		[Parameter(Description = "texture u coordinate")]
		public Parser u;

		[Parameter(Description = "texture v coordinate")]
		public Parser v;
		
		[Parameter(Description = "alpha")]
		public Parser alpha;

		[Parameter(Description = "texture object")]
		public Texture texture;

		[Parameter(Description = "tijd dingetje")]
		public double timer;
										
		public string Name = "Grid";
		
		public Grid()
		{
			width=24;
			height=16;
			coord_u=new float[width*height];
			coord_v=new float[width*height];
			coord_alpha=new float[width*height];
		}

		public void Deinitialize()
		{
		}

		public void Initialize()
		{
		}

		~Grid()
		{
		}

		public override object Draw ()
		{
			counter=timer;

			u.SetVar(0,counter);
			v.SetVar(0,counter);
			alpha.SetVar(0,counter);
			counter+=0.1f;

			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glDisable(Gl.GL_DEPTH_TEST);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// Spans columns 0..width-1 across and rows downward, so row 0 lands at the top.
			Gl.glOrtho(0.0, width-1, height-1, 0.0, -10.0, 10.0);
			
			texture.Bind();	
			Gl.glEnable(Gl.GL_TEXTURE_2D);			
		
			//Precalculate all coordinates
			int i;
			int j;
			for (i=0;i<height;i++)
			{
				// Variable 2 gets the row fraction and variable 1 the column fraction; row 8,
				// column 12 gives 0.5 for both, and neither reaches 1 (the last column gives
				// 23/24).
				u.SetVar(2,(double)i/(double)height);
				v.SetVar(2,(double)i/(double)height);
				alpha.SetVar(2,(double)i/(double)height);
				for (j=0;j<width;j++)
				{
					u.SetVar(1,(double)j/(double)width);
					v.SetVar(1,(double)j/(double)width);
					alpha.SetVar(1,(double)j/(double)width);
					coord_u[i*width+j]=(float)u.Calculate();
					coord_v[i*width+j]=(float)v.Calculate();
					coord_alpha[i*width+j]=(float)alpha.Calculate();
				}
			}	
		
			// Each strip alternates row i and row i+1, so 16 rows yield 15 strips of 48 vertices.
			for (i=0;i<height-1;i++)
			{
				Gl.glBegin(Gl.GL_TRIANGLE_STRIP);					
				for (j=0;j<width;j++)
				{
					Gl.glColor4d(1.0,1.0,1.0,coord_alpha[i*width+j]);
					Gl.glTexCoord2f(coord_u[i*width+j],coord_v[i*width+j]);
					Gl.glVertex2d(j,i);

					Gl.glColor4d(1.0,1.0,1.0,coord_alpha[(i+1)*width+j]);
					Gl.glTexCoord2f(coord_u[(i+1)*width+j],coord_v[(i+1)*width+j]);
					Gl.glVertex2d(j,(i+1.0));										
				}
				Gl.glEnd();
			}

			Gl.glPopMatrix();

			return null;
		}
	}
}
