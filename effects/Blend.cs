using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Blend : Talnetec.Glue.Effect
	{
		private Shader shader;
		/// <summary>
		/// Order matters: a name's index here is the integer sent as blendmode, so it must match
		/// the fragment shader's numbering and the Strings list below.
		/// </summary>
		private string[] types = 
		{ 
			"Normal",
			"Average",
			"Dissolve",
			"Behind",
			"Clear",
			"Darken",
			"Lighten",
			"Multiply",
			"Screen",
			"ColorBurn",
			"ColorDodge",
			"Overlay",
			"SoftLight",
			"HardLight",
			"Add",
			"Substract",
			"Difference",
			"InverseDifference",
			"Exclusion"
		};

		[Parameter (
			Strings = new string[]{ 
			"Normal",
			"Average",
			"Dissolve",
			"Behind",
			"Clear",
			"Darken",
			"Lighten",
			"Multiply",
			"Screen",
			"ColorBurn",
			"ColorDodge",
			"Overlay",
			"SoftLight",
			"HardLight",
			"Add",
			"Substract",
			"Difference",
			"InverseDifference",
			"Exclusion"})]
		public string type = "Normal";

		[Parameter]
		public Texture texture1;

		[Parameter]
		public Texture texture2;

		/// <summary>
		/// Draw binds variable 0 of this expression to timer before each evaluation.
		/// </summary>
		[Parameter]
		public Parser opacity = new Parser ("0.1");

		[Parameter]
		public double timer;

		public Blend()
		{

		}

		~Blend()
		{

		}

		/// <summary>
		/// Must run before Draw, which uses shader without checking it.
		/// </summary>
		public override void Init()
		{
			shader = new Shader ("blender");
			shader.SetVertex ("data/pixelshaders/blend.vertex");
			shader.SetFragment ("data/pixelshaders/blend.fragment");
			shader.Build ();
		}
		
		public override object Draw()
		{
			opacity.SetVar (0, timer);

			Gl.glDisable (Gl.GL_DEPTH_TEST);
			Gl.glPushMatrix ();
			Gl.glLoadIdentity ();
			shader.Bind ();
			shader.SetUniform ("opacity", (float) opacity.Calculate());

			// Starting at -1 and incrementing before comparing makes typ the zero-based index of
			// the match; "Multiply" gives 7.
			int typ = -1;
			bool check = false;

			foreach (string equalizer in types)
			{
				typ ++;

				if (type == equalizer)
				{
					shader.SetUniform ("blendmode", typ);
					check = true;
				}
			}

			// A name not in types leaves blendmode unset and throws while the shader is still
			// bound.
			if (check == false)
			{
				throw new Exception ("ranzige turk! je kan niet [" + type + "] doen als type");
			}


			// Sampler uniforms take texture unit numbers: baseTex reads unit 0 (texture1),
			// blendTex unit 1 (texture2).
			shader.SetUniform ("baseTex", 0);
			Gl.glActiveTextureARB (Gl.GL_TEXTURE0_ARB);
			Gl.glBindTexture (Gl.GL_TEXTURE_2D, texture1.Id);
			Gl.glEnable (Gl.GL_TEXTURE_2D);


			shader.SetUniform ("blendTex", 1);
			Gl.glActiveTextureARB (Gl.GL_TEXTURE1_ARB);
			Gl.glBindTexture (Gl.GL_TEXTURE_2D, texture2.Id);
			Gl.glEnable (Gl.GL_TEXTURE_2D);

			Gl.glMatrixMode (Gl.GL_MODELVIEW);

			// With identity matrices, vertices at ±1 cover the whole viewport.
			Gl.glLoadIdentity ();
			
			Gl.glBegin (Gl.GL_QUADS);
				
			// v runs from 1 at the bottom corners to 0 at the top, flipping the image vertically;
			// coordinates are given only for unit 0.
			Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0_ARB, 0,1);
			Gl.glVertex2d (-1, -1);
				
			Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0_ARB, 1,1);
			Gl.glVertex2d (1, -1);
				
			Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0_ARB, 1,0);
			Gl.glVertex2d (1, 1);
				
			Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0_ARB, 0,0);
			Gl.glVertex2d (-1, 1);

			Gl.glEnd();

			Gl.glPopMatrix ();
			
			shader.UnBind();

	
			return 0;
	
		}
	}
}
