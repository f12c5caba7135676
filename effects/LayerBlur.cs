/*
 * Renders a texture as a radial blur by drawing several copies of it blended additively, each a
 * slightly enlarged unit quad shifted around a circle. The circle's radius and the number of
 * copies come from expressions evaluated with the timer, and the circle's starting angle rotates
 * over time.
 */
using System;

using Tao.OpenGl;

using Talnetec.Glue;


namespace Talnetec.Effects
{
    public class LayerBlur : Effect
    {
        [Parameter]
        public Texture texture;

        [Parameter]
        public double timer;

        [Parameter]
        public Parser radius = new Parser("s(t*0.0002)*0.03");

        [Parameter]
        public Parser steps = new Parser("34");

        
        public LayerBlur()
        {
        }


        public override object Draw()
        {
            // Feeds the timer into variable 0 of both expressions before they are calculated
            // below.
            radius.SetVar(0, timer);
            steps.SetVar(0, timer);

            Gl.glPushMatrix();
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            // Maps the unit square to the view, so quad corners 0 and 1 span it.
            Gl.glOrtho(0.0f, 1.0f, 0.0, 1.0f, 100.0f, -100.0f);

            texture.Bind();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

            // A steps value of 34 gives about 34 quads.
            double rstep = 1 / steps.Calculate();
            double rad = radius.Calculate();

            // Each copy gets alpha 1/steps, so the additive copies sum to roughly full brightness.
            Gl.glColor4d(1, 1, 1, rstep);

            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBegin(Gl.GL_QUADS);

            for( double cr=0; cr<1.0; cr+=rstep )
            {
                double sinx = Math.Sin(cr * 2 * Math.PI + (0.001 * timer)) * rad;
                double siny = Math.Cos(cr * 2 * Math.PI + (0.001 * timer)) * rad;

                // The radius can turn negative, so its absolute value keeps every quad enlarged.
                double cr2 = Math.Abs(rad);

                Gl.glTexCoord2d(0, 0);
                Gl.glVertex2d(0 - cr2 + sinx, 0 - cr2 + siny);

                Gl.glTexCoord2d(1, 0);
                Gl.glVertex2d(1 + cr2 + sinx, 0 - cr2 + siny);

                Gl.glTexCoord2d(1, 1);
                Gl.glVertex2d(1 + cr2 + sinx, 1 + cr2 + siny);

                Gl.glTexCoord2d(0, 1);
                Gl.glVertex2d(0 - cr2 + sinx, 1 + cr2 + siny);
            }
            Gl.glEnd();
            

            // Undoes the glOrtho multiplication.
            Gl.glPopMatrix();
            return 0;
        }
    }
}
