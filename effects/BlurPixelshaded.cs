/*
 * Draws a full-screen textured quad through a shader program built in Init, with the blur strength
 * taken from the radius expression evaluated at the current timer. Init must run before Draw,
 * because the shader field starts as null. Depth testing is turned off for the pass and turned
 * back on afterwards.
 */
using System;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class BlurPixelshaded : Effect
	{
		[Parameter()]
		public Parser radius;
		
		[Parameter()]
		public Texture texture;
		
		[Parameter()]
		public double timer;
		
		Shader shader = null;
		
		
		public BlurPixelshaded()
		{
		}
		
		public override void Init()
		{
			shader = new Shader("BlurPixelshaded");
			shader.SetVertex("data/pixelshaders/blur.vertex");
			shader.SetFragment("data/pixelshaders/blur.fragment");
			shader.Build();
		}
		
		~BlurPixelshaded()
		{
		}
		public override System.Object Draw()
		{
				// The timer is stored as variable 0 of the radius expression, so the blur strength
				// can change over time.
				radius.SetVar(0,timer);
				radius.Calculate();
			Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
				
			Tao.OpenGl.Gl.glPushMatrix();
				Tao.OpenGl.Gl.glLoadIdentity();
				
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, texture.Id);
				
				shader.Bind();
			// set params
				shader.SetUniform("bf",(float)radius.Calculate());
				// The sampler is set to unit 0, matching texture.Bind(0).
				shader.SetUniform("texture0",0);
				texture.Bind(0);
				Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
				
				Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
				Tao.OpenGl.Gl.glLoadIdentity();
				
				//draws a quad
				Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
				// Texture coordinate t=1 is placed at the bottom edge (y=-1), so the image is
				// flipped vertically relative to the texture's row order.
				Tao.OpenGl.Gl.glMultiTexCoord2dARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 0.0, 1.0);
				Tao.OpenGl.Gl.glVertex2d(-1, -1);
				Tao.OpenGl.Gl.glMultiTexCoord2dARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 1.0, 1.0);
				Tao.OpenGl.Gl.glVertex2d(1, -1);
				Tao.OpenGl.Gl.glMultiTexCoord2dARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 1.0, 0.0);
				Tao.OpenGl.Gl.glVertex2d(1, 1);
				Tao.OpenGl.Gl.glMultiTexCoord2dARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 0.0, 0.0);
				Tao.OpenGl.Gl.glVertex2d(-1, 1);
				Tao.OpenGl.Gl.glEnd();
				
			Tao.OpenGl.Gl.glPopMatrix();
			
			shader.UnBind();
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
			
			// The return value carries no result.
			return 0;
		}
	}
}
