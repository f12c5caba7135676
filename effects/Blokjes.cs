/*
 * Draws a bound texture as a grid of separately placed and rotated quads, each quad showing its
 * own cell of the texture. Draw feeds the timer to every parameter expression as variable 0.
 * Inside the loops it sets variable 1 to the block's x and variable 2 to its y before evaluating
 * angle, spacing and the offsets, so these can vary across the grid. Width and height are
 * evaluated once, before the loops. Both the projection and modelview matrices are pushed and
 * later restored around the drawing.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects {
	public class Blokjes : Effect {
		[Parameter(Description="# of horizontal blocks")]
		public Parser width;
		[Parameter(Description="# of vertical blocks")]
		public Parser height;
		[Parameter(Description="x ofs per block")]
		public Parser center_x;
		[Parameter(Description="y ofs per block")]
		public Parser center_y;
		[Parameter(Description="angle of the blocks")]
		public Parser angle;
		[Parameter(Description="spacing between thte blocks")]
		public Parser spacing;

		[Parameter(Description="texture object")]
		public Texture texture;

		[Parameter(Description="the timer")]
		public double timer;

		public Blokjes() {
		}

		~Blokjes() {
		}

		public override object Draw() {
			width.SetVar(0,timer);
			height.SetVar(0,timer);
			angle.SetVar(0,timer);
			spacing.SetVar(0,timer);
			center_x.SetVar(0,timer);
			center_y.SetVar(0,timer);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			double bw = width.Calculate();
			double bh = height.Calculate();
			double bs = spacing.Calculate();
			// This is the cell size in texture units. With width 4, w is 0.25 and the x loop
			// visits 0, 0.25, 0.5 and 0.75.
			double w = 1.0/bw;
			double h = 1.0/bh;
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// The ortho goes onto the modelview stack, and bottom 0.5 with top -0.5+h flips the
			// vertical axis.
			Gl.glOrtho(-0.5,0.5-w,0.5,-0.5+h,100.0,-100.0);
			this.texture.Bind();
			Gl.glDisable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glColor4f(1.0f,1.0f,1.0f,1.0f);
			for (double y = 1.0; y>0.0; y -= h) {
				angle.SetVar(2,y);
				spacing.SetVar(2,y);
				center_x.SetVar(2,y);
				center_y.SetVar(2,y);
				for (double x = 0.0; x < 1.0; x += w) {
					angle.SetVar(1,x);
					spacing.SetVar(1,x);
					center_x.SetVar(1,x);
					center_y.SetVar(1,x);
					Gl.glPushMatrix();
					Gl.glTranslated((x-0.5)*bs,
							(y-0.5)*bs,0.0);
					// The angle is given in turns added to a base of 180 degrees, so 0.25 gives
					// 270 degrees.
					Gl.glRotated(180+360*angle.Calculate(),0,0,1);
					// The -w/2 and -h/2 centre the quad on the rotation point. The center values
					// then shift it in units of block width and height, turning with the block.
					Gl.glTranslated(-(w/2.0)+center_x.Calculate()*w,
							-(h/2.0)+center_y.Calculate()*h,0.0);
					Gl.glBegin(Gl.GL_QUADS); {
						Gl.glTexCoord2d(x  ,y);
						Gl.glVertex2d(w,h);
						Gl.glTexCoord2d(x+w,y);
						Gl.glVertex2d(0,h);
						Gl.glTexCoord2d(x+w,y+h);
						Gl.glVertex2d(0,0);
						Gl.glTexCoord2d(x  ,y+h);
						Gl.glVertex2d(w,0);
					}
					Gl.glEnd();
					Gl.glPopMatrix();
				}
			}
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			return 0;
		}
	}

}
