/*
 * Draws one textured, blended quad per call, with its size, position, rotation, texture window and
 * opacity each taken from an expression evaluated against the current timer. Draw first feeds
 * timer into every expression, then sets up its own transform, picks a blend function from type
 * and sets the opacity. It binds Material if set, or else texture, then draws the quad and
 * restores the matrix.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Layer : Effect
	{
		[Parameter]
		/// <summary>The texture to draw</summary>
		public Texture texture;
		
		[Parameter]
		/// <summary>The current timer value for parser</summary>
		public double timer;
        
		[Parameter]
		/// <summary>The width of the texture</summary>
		public Parser width = new Parser("1");
        
		[Parameter]
		/// <summary>The height of the texture</summary>
		public Parser height = new Parser("1");
        
		[Parameter]
		/// <summary>The horizontal center of the texture</summary>
		public Parser x = new Parser("0");
        
		[Parameter]
		/// <summary>The vertical center of the texture</summary>
		public Parser y = new Parser("0");
        
		[Parameter]
		/// <summary>The horizontal texture coordinate</summary>
		public Parser u = new Parser("0");
        
		[Parameter]
		/// <summary>The vertical texture coordinate</summary>
		public Parser v = new Parser("0");
        
		[Parameter]
		public Parser rotateX = new Parser("0");
        
        [Parameter]
		public Parser rotateY = new Parser("0");
        
        [Parameter]
		public Parser rotateZ = new Parser("0");
        
		[Parameter]
		/// <summary>The horizontal texture scale</summary>
		public Parser uScale = new Parser("1");
        
		[Parameter]
		/// <summary>The vertical texture scale</summary>
		public Parser vScale = new Parser("1");
		
		[Parameter(Strings = new string[] {"blend", "add", "mul"} )]
		/// <summary>The blend mode</summary>
		public string type = "blend";
		
		[Parameter]
		/// <summary>The opacity</summary>
		public Parser alpha = new Parser("0.9");
		
		public Layer()
		{
		}
		
		~Layer()
		{
		}
		
		public override object Draw()
		{
			
			// Variable slot 0 of each expression receives the timer, so expressions that use it
			// change over time.
			width.SetVar(0, timer);
			height.SetVar(0, timer);
			x.SetVar(0, timer);
			y.SetVar(0, timer);
			u.SetVar(0, timer);
			v.SetVar(0, timer);
			uScale.SetVar(0, timer);
			vScale.SetVar(0, timer);
			alpha.SetVar(0,timer);
			rotateX.SetVar(0,timer);
			rotateY.SetVar(0,timer);
			rotateZ.SetVar(0,timer);
			
			// With depth testing off, the layer draws over earlier geometry regardless of depth.
			Gl.glDisable(Gl.GL_DEPTH_TEST);

			// Push then identity makes the layer ignore the caller's current matrix; the pop at
			// the end restores it.
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			
			// OpenGL applies these in reverse, so vertices are scaled, then translated, then
			// rotated about the origin; a nonzero x or y makes the quad swing around the origin
			// rather than turn in place.
			Gl.glRotated(rotateX.Calculate(), 1,0,0);
			Gl.glRotated(rotateY.Calculate(), 0,1,0);
			Gl.glRotated(rotateZ.Calculate(), 0,0,1);
			
			Gl.glTranslated(x.Calculate(), y.Calculate(), 0);
			Gl.glScaled(width.Calculate(), height.Calculate(), 1 );

			Gl.glEnable(Gl.GL_BLEND);
			switch(type)
			{
				// For add, the source color times its alpha is added to the framebuffer; for mul,
				// the framebuffer color is multiplied by the source color and alpha is ignored.
				case "add":
					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
					break;
				case "mul":
					Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_COLOR);
					break;
				case "blend":
					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
					break;
				default:
					// Any type string other than the three listed throws here.
					throw new Exception("Unknown blend type: " + type);
			}
			// Falls back to 0.9 opacity if alpha was set to null.
			if(alpha != null)
			{
				Gl.glColor4d(1, 1, 1, alpha.Calculate());
			}
			else
			{
				Gl.glColor4d(1, 1, 1, 0.9);
			}
			double cu, cv, cus, cvs;
			
			cu = u.Calculate();
			cv = v.Calculate();
			cus = uScale.Calculate();
			cvs = vScale.Calculate();
			
			// When Material is set it replaces texture and is unbound after drawing; otherwise
			// texture must be non-null.
			if (Material != null)
				Material.Bind();
			else
				texture.Bind();
			
			
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBegin(Gl.GL_QUADS);
            	// The quad spans -1 to 1, so a width of 1 covers two units; texture coordinates
            	// run from (u, v) to (u+uScale, v+vScale), so u 0.25 with uScale 0.5 samples 0.25
            	// to 0.75.
            	Gl.glTexCoord2d(cu, cv);
            	Gl.glVertex2d(-1, 1);
            	
            	Gl.glTexCoord2d(cus+cu, cv);
            	Gl.glVertex2d(1, 1);

            	Gl.glTexCoord2d(cus+cu, cvs+cv);
            	Gl.glVertex2d(1, -1);

            	Gl.glTexCoord2d(cu, cvs+cv);
            	Gl.glVertex2d(-1, -1);
            Gl.glEnd();
            
            Gl.glPopMatrix();
            if(Material != null)
            	Material.UnBind();
            
			return 0;
		}
	}
}
