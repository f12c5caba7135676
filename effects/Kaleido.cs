/*
 * Draws a kaleidoscope as a triangle fan around the screen centre, mirroring the texture in
 * alternate wedges. Draw passes the timer into the Rotation and alpha expressions and evaluates
 * them once per frame.
 */
using System;
using Tao;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    /// <summary>
    /// Draws a kaleidoscope from a texture
    /// </summary>
	public class Kaleido : Effect
	{
		[Parameter] 
		public Texture texture;
		[Parameter]
		public double timer;
		[Parameter(Min=0,Max=50)] 
		public int Facetten;
		[Parameter]
		public Parser Rotation = new Parser("t");
		[Parameter]
		public Parser alpha = new Parser("1");
        [Parameter]
        public Parser Zoom = new Parser("1");
		public Kaleido()
		{
		}

		~Kaleido()
		{
		}
		
		public override object Draw()
		{		    
            // Timer is variable 0 of each expression; it must be set before Calculate.
            Rotation.SetVar(0,timer);
			alpha.SetVar(0,timer);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPushMatrix();
			Gl.glOrtho(1.0,-1.0,1.0,-1.0,100.0,-100.0);	
		    Gl.glLoadIdentity();            
			texture.Bind();   
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            double rot=Rotation.Calculate();
			Gl.glBegin(Gl.GL_TRIANGLES);
			if (alpha != null)
			{
				double a = alpha.Calculate();
				Gl.glColor4d(1.0, 1.0, 1.0, a);
			}
			else Gl.glColor4d(1.0, 1.0, 1.0, 0.9);
			// Facetten=6 gives fac=π/3, so six 60° wedges cover the circle.
			double fac=(2*Math.PI)/(Facetten);
			double scale=1.0;
			for (double i = 0.0; i < 2 * Math.PI; i += fac)
			{
                // The centre texture coordinate lies on the unit circle at angle rot.
                double ro0x = Math.Cos(rot);
                double ro0y = Math.Sin(rot);
                Gl.glTexCoord2d(ro0x,ro0y);
                Gl.glVertex2d(0.0, 0.0);
                // Outer corners sit at angles rot∓fac*scale from the centre coordinate; scale
                // flips sign each wedge, swapping them to mirror the texture.
                Gl.glTexCoord2d(Math.Cos(-fac * scale + rot) + ro0x, Math.Sin(-fac * scale + rot) + ro0y);
                Gl.glVertex2d(Math.Cos(i)*1.5, Math.Sin(i) * 1.5);
                Gl.glTexCoord2d(Math.Cos(fac*scale+rot) + ro0x, Math.Sin(fac*scale+rot) + ro0y);
                Gl.glVertex2d(Math.Cos(i + fac) * 1.5, Math.Sin(i + fac) * 1.5);
				scale=(scale==1.0)?-1:1;
			}
			Gl.glEnd();	
            Gl.glPopMatrix();
			// Unit 0 is selected so that the disable applies to it.
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
            Gl.glDisable(Gl.GL_TEXTURE_2D);          
			return 0;
			
		}
	}
}
