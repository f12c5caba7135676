/*
 * Draws a texture as several stacked full-view quads, added together, each shifted in texture
 * space and faded by parsed expressions. Draw puts timer into variable 0 of u, v and steps, and
 * each layer's fraction into variable 1 of u, v and alpha.
 */
using System;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects {
    public class MultiLayer : Effect{
        [Parameter] public Texture texture;
        [Parameter] public double timer;
        [Parameter] public Parser u = new Parser("0.1");
        [Parameter] public Parser v = new Parser("0.1");
        [Parameter] public Parser su = new Parser("0.1");
        [Parameter] public Parser sv = new Parser("0.1");
        [Parameter] public Parser alpha = new Parser("1-x");
        [Parameter] public Parser steps = new Parser("5");

        public MultiLayer() {
            Console.WriteLine("multi layer constructor called");
        }

        public override object Draw() {
            u.SetVar(0, timer);
            v.SetVar(0, timer);
			steps.SetVar(0,timer);
			
			Gl.glPushMatrix();
				Gl.glDisable(Gl.GL_DEPTH_TEST);
				// Maps 0..1 on both axes onto the view, so a unit quad fills it.
				Gl.glOrtho(0,1,0,1,100,-100);
			
				texture.Bind();
				Gl.glEnable(Gl.GL_BLEND);
				// Additive blending, so layers brighten rather than cover each other.
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA , Gl.GL_ONE);

				// With steps 5, inc is 0.2 and dist runs 0, 0.2 … 0.8.
				double inc = 1 / steps.Calculate();
				Gl.glEnable(Gl.GL_TEXTURE_2D);
				Gl.glBegin(Gl.GL_QUADS);
                double dist = 0;
	            while (dist < 1.0) {
					u.SetVar(1, dist);
	                v.SetVar(1, dist);
	                alpha.SetVar(1, dist);

					double cu = u.Calculate();
					double cv = v.Calculate();
					double ca = alpha.Calculate();

					Gl.glColor4d(1,1,1,ca);
					// cu and cv shift texture coordinates, scrolling each layer's image.
					Gl.glTexCoord2d(0 + cu, 0 + cv);
					Gl.glVertex2d(0, 0);
					Gl.glTexCoord2d(1 + cu, 0 + cv);
					Gl.glVertex2d(1, 0);
					Gl.glTexCoord2d(1 + cu, 1 + cv);
					Gl.glVertex2d(1, 1);
					Gl.glTexCoord2d(0 + cu, 1 + cv);
					Gl.glVertex2d(0, 1);

					dist += inc;
				}

			Gl.glEnd();
            
			Gl.glPopMatrix();
			
			return 0;
        }
    }
}
