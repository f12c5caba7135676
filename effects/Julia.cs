/*
 * Renders a full-screen escape-time fractal on the GPU. Init compiles the vertex and fragment
 * shaders once. Each Draw evaluates the four parser expressions, passes them to the shader as
 * uniforms and draws one quad that covers the screen. Init must run before Draw.
 */
using System;

namespace Talnetec.Effects
{
    public class Julia : Talnetec.Glue.Effect
    {
        private Glue.Shader shader;

        [Glue.Parameter]
        public double timer;
        /// <summary>
        /// Snaps each corner to ±1 with sign, then maps it into 0..1 with y flipped, so corner
        /// (-1,-1) gets Position (0,1).
        /// </summary>
        private string vertexShaderString = "varying vec2  Position;\r\n\r\nvoid main(void)\r\n{\r\n   gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );\r\n   gl_Position = sign( gl_Position );\r\n    \r\n   Position = (vec2( gl_Position.x, - gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );\r\n      \r\n}";
        /// <summary>
        /// Maps Position 0..1 to Xcenter..Xcenter+Zoom and iterates z = z² + c, with c set to that
        /// starting point, until |z|² reaches 4 or MaxIterations. The count sets green and blue
        /// while red stays 1, so 64 of 128 gives (1, 0.5, 0.5) and a point that never escapes gives
        /// (1, 0, 0).
        /// </summary>
        private string fragmentShaderString = "varying vec2  Position;\r\nuniform float MaxIterations;\r\nuniform float Zoom;\r\nuniform float Xcenter;\r\nuniform float Ycenter;\r\n\r\nvoid main() {\r\n    float   real  = Position.x * Zoom + Xcenter;\r\n    float   imag  = Position.y * Zoom + Ycenter;\r\n    float   Creal = real;   \r\n    float   Cimag = imag;  \r\n\r\n    float r2 = 0.0;\r\n    float iter;\r\n\r\n    for (iter = 0.0; iter < MaxIterations && r2 < 4.0; iter += 1.0) {\r\n\t\tfloat tempreal = real;\r\n        real = (tempreal * tempreal) - (imag * imag) + Creal;\r\n        imag = 2.0 * tempreal * imag + Cimag;\r\n        r2   = (real * real) + (imag * imag);\r\n    }\r\n\r\n    vec3 color;\r\n    color = vec3(fract(iter / MaxIterations));\r\n\tcolor.x = 1.0;\r\n    gl_FragColor = vec4(color, 0.5);\r\n}";

        /// <summary>
        /// Evaluated on every Draw; the defaults show the square from (0,0) to (1,1) at 128
        /// iterations.
        /// </summary>
        [Talnetec.Glue.Parameter]
        public Glue.Parser x = new Glue.Parser("0");
        [Talnetec.Glue.Parameter]
        public Glue.Parser y = new Glue.Parser("0");
        [Talnetec.Glue.Parameter]
        public Glue.Parser z = new Glue.Parser("1");
        [Talnetec.Glue.Parameter]
        public Glue.Parser iter = new Glue.Parser("128");
        public Julia()
        {

        }

        ~Julia()
        {

        }
        public override void Init()
        {
            shader = new Glue.Shader("julia");
            shader.SetVertexByString(vertexShaderString);
            shader.SetFragmentByString(fragmentShaderString);
            shader.Build();
        }
        public override Object Draw()
        {
            // Depth testing is off so the quad draws over the whole scene; it is turned back on at
            // the end.
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
            Tao.OpenGl.Gl.glLoadIdentity();
            shader.Bind();
            shader.SetUniform("Xcenter", (float)x.Calculate());
            shader.SetUniform("Ycenter", (float)y.Calculate());
            shader.SetUniform("Zoom", (float)z.Calculate());
            shader.SetUniform("MaxIterations", (float)iter.Calculate());

            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
            Tao.OpenGl.Gl.glLoadIdentity();
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            // With identity matrices, corners at ±1 cover the whole viewport.
            Tao.OpenGl.Gl.glTexCoord2d(0, 1); Tao.OpenGl.Gl.glVertex2d(-1.0, -1.0);
            Tao.OpenGl.Gl.glTexCoord2d(1, 1); Tao.OpenGl.Gl.glVertex2d(1.0, -1.0);
            Tao.OpenGl.Gl.glTexCoord2d(1, 0); Tao.OpenGl.Gl.glVertex2d(1.0, 1.0);
            Tao.OpenGl.Gl.glTexCoord2d(0, 0); Tao.OpenGl.Gl.glVertex2d(-1.0, 1.0);
            Tao.OpenGl.Gl.glEnd();
            Tao.OpenGl.Gl.glPopMatrix();

            shader.UnBind();
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            
            return 0;
        }

    }
}
