/*
 * Draws a full-screen bump-mapped quad. On each Draw call, the timer value is fed into three
 * expression parsers, and their results become texture-coordinate offsets. Init must run before
 * Draw, because Draw binds the shader that Init builds. Texture unit 0 holds the colour texture
 * and unit 1 holds the normal texture. Depth testing is switched off for the draw and switched
 * back on afterwards.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
	public class Bump : Effect
	{
		Shader shader = null;
		Texture t1 = null;
		Texture t2 = null;
		/// <summary>
		/// Offsets into the normal texture, recomputed in every Draw.
		/// </summary>
		double lXofs = 0, lYofs = 0;
		/// <summary>
		/// Vertical scroll offset for the colour texture.
		/// </summary>
		double yofs = 0;
		
		[Parameter (Description = "normal texture")]
		public Texture textureNormal;
		[Parameter (Description = "environment texture")]
		public Texture textureEnvironment;
		[Parameter (Description = "texture")]
		public Texture texture;
		
		[Parameter]
		public double timer = 0;
		[Parameter]
		public Parser x = new Parser("0");
		
		[Parameter]
		public Parser y = new Parser ("0");
		
		[Parameter]
		public Parser par_yofs = new Parser ("0");
		
		
		public Bump() : base()
		{
		}
		
		~Bump()
		{
		}
		
		public override void Init()
		{
			shader = new Shader("blender");
			shader.SetVertex("data/pixelshaders/bump.vertex");
			shader.SetFragment("data/pixelshaders/bump.fragment");
			shader.Build();
		}
		
		public override object Draw() 
		{
			// Variable slot 0 of each expression receives the timer, so all three offsets are
			// functions of time.
			x.SetVar(0, timer);
			y.SetVar(0, timer);
			par_yofs.SetVar(0, timer);
			
			lXofs = x.Calculate();
			lYofs = y.Calculate();
			yofs = par_yofs.Calculate ();
			
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glPushMatrix();
				Gl.glLoadIdentity();
				Gl.glTranslated(x.Calculate(), y.Calculate(), 0);
				Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ACCUM_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
				
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);
				shader.Bind();
					// Each sampler uniform is set to the number of the texture unit bound for it.
					shader.SetUniform("Texture0", 0);
					
					Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);
					Gl.glEnable(Gl.GL_TEXTURE_2D);
						
					shader.SetUniform ("Texture1", 1);				
	    				
					Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureNormal.Id);
					Gl.glEnable(Gl.GL_TEXTURE_2D);
					
					Gl.glMatrixMode(Gl.GL_MODELVIEW);
					Gl.glLoadIdentity();
					
					Gl.glBegin(Gl.GL_QUADS);
					
						// The v coordinate is flipped, so the bottom edge gets yofs+1 and the top
						// edge gets yofs. For example, with yofs 0.5 the quad spans v from 1.5 at
						// the bottom to 0.5 at the top, showing one full texture height scrolled
						// by half.
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB, 0, yofs+1);
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB, lXofs, lYofs+1);
						Gl.glVertex2d(-1, -1);
						
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB, 1, yofs+1);
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB, lXofs+1, lYofs+1);
						Gl.glVertex2d(1, -1);
						
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB, 1, yofs+0);
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB, lXofs+1, lYofs);
						Gl.glVertex2d(1, 1);
						
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB, 0, yofs+0);
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB, lXofs, lYofs);
						Gl.glVertex2d(-1, 1);
						
					Gl.glEnd();
				Gl.glPopMatrix();
			
			shader.UnBind();
			
			Gl.glEnable(Gl.GL_DEPTH_TEST);

			return 0;
		}
	}
}
