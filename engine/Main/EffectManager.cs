using Talnetec.Glue;
using Talnetec.Video;
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using System.Reflection;

using Logging=Talnetec.Glue.Logging;

namespace Talnetec.Main
{
	/// The class that handles effect (plugin) specific tasks (such as rendering the effects)
	public sealed class EffectManager {
		private Logging.Console console;
		/// the list of all effects that are currently active (in the near future this list may also contain non-active effect)
		public List<Effect> Effects;

		/// a dictionary of types that can be added to the scene, the value is the type of the effect. The key is a string that identifies the effect, this key will be used in the scriptfile that describes the demo.
		private Dictionary<string, Type> effect_types;


		/// A dictionary containing opengl error codes
		public Dictionary<int, string> GlErrors;

		public EffectManager() {
			console = new Logging.Console("effectmanager");
			Effects = new List<Effect>();

			effect_types = new Dictionary<string,Type>();

			GlErrors = new Dictionary<int, string>();

			GlErrors.Add(Gl.GL_INVALID_ENUM, "GL_INVALID_ENUM");
			GlErrors.Add(Gl.GL_INVALID_VALUE, "GL_INVALID_VALUE");
			GlErrors.Add(Gl.GL_INVALID_OPERATION, "GL_INVALID_OPERATION");
			GlErrors.Add(Gl.GL_STACK_OVERFLOW, "GL_STACK_OVERFLOW");
			GlErrors.Add(Gl.GL_STACK_UNDERFLOW, "GL_STACK_UNDERFLOW");
			GlErrors.Add(Gl.GL_OUT_OF_MEMORY, "GL_OUT_OF_MEMORY");

			ResetTimer();
		}

		/// reset the timer; currently does nothing
		public void ResetTimer() {		
		}

		/// draw a specific effect
		private object Draw(Effect effect) {
			// timer is the fraction of the effect's span that has passed. Start 10 s, Stop 20 s
			// and music at 15 s give 0.5. Stop equal to Start divides by zero.
			if(effect == null) return null;

			// very hackish, does not work when the end value is smaller then the start value 
			effect.SetParam("timer", (((double)(Core.Music.Pos - effect.Start).Ticks) / ((double)(effect.Stop - effect.Start).Ticks)));
			return effect.Draw();
		}


		/// <summary>
		/// Used when FBOs are off. Copies the lower-left Width by Height of the framebuffer, draws
		/// it back with t=0 at the top, which flips it, then copies again. This matches the flip
		/// Texture.Bind applies to FBO targets.
		/// </summary>
		public void CopyToTexture(Texture target) {
			target.Bind();
	
			Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, 0, 0, target.Width, target.Height, 0);
	
			Gl.glDisable(Gl.GL_DEPTH_TEST);

			Gl.glLoadIdentity();

			Gl.glEnable(Gl.GL_TEXTURE_2D);

			Gl.glBegin(Gl.GL_QUADS);

				Gl.glTexCoord2d(0,0);
				Gl.glVertex2d(-1,1);

				Gl.glTexCoord2d(1,0);
				Gl.glVertex2d(1,1);

				Gl.glTexCoord2d(1,1);
				Gl.glVertex2d(1,-1);

				Gl.glTexCoord2d(0,1);
				Gl.glVertex2d(-1,-1);

			Gl.glEnd();

			Gl.glEnable(Gl.GL_DEPTH_TEST);

			Gl.glFlush();

			Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, 0, 0, target.Width, target.Height, 0);

			// The window is cleared so the copied image does not stay on screen.
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			Gl.glFlush();
		}

		/// Checks OpenGL for errors and outputs them into the relevant error format
		public void CheckOpenGlErrors() {
			// glGetError returns one error flag per call, and any others stay set for the next
			// check.
			int error_code = Gl.glGetError();

			if(error_code != 0) {
				console.WriteLine("---------------------");
				console.WriteLine("OPENGL STATE ERROR");
				if(GlErrors.ContainsKey(error_code)) {
					console.WriteLine( "human readable error\t: " + GlErrors[error_code]);
				}
				console.WriteLine("error code \t: "+ error_code );
				console.WriteLine("---------------------");
			}
		}


		long frameCounter = 0;
		/// the framerate value, updated every 10 frames
		int fps;
		/// the time of the previous framerate sample, used to calculate the framerate as an average
		DateTime prevTime = DateTime.Now;

		bool useFBO = true;
		public void Draw(TimeSpan time) {


			// Average over the last ten frames: 10 frames in 0.2 s gives 1/(0.2/10) = 50.
			if(frameCounter % 10 == 0)
			{// calculate the framerate (but not every frame, takes to much performance it seems)
				fps = (int)(1.0 / ((DateTime.Now - prevTime).TotalSeconds / 10));
				prevTime = DateTime.Now;
			}

			frameCounter +=1 ;

			TimeSpan timediff = time;// In the future may also be used to animate
	
			Core.Video.setTitle(timediff.ToString() + "  " + fps);

			// get a list of all  effects targets (and the corresponding effects)
			Dictionary<Texture, List<Effect>> rendertargets = new Dictionary<Texture, List<Effect>>();
			// Effects sharing a target render into it in list order, with one clear per target per
			// frame.
			foreach(Effect effect in this.Effects) {
				if(effect.RenderTarget != null && effect.Visable(timediff)) {
					if(!rendertargets.ContainsKey(effect.RenderTarget))
						rendertargets[effect.RenderTarget] = new List<Effect>();

					rendertargets[effect.RenderTarget].Add(effect);
				}
			}


			foreach(Texture target in rendertargets.Keys) {
				if(useFBO) {
					// InitAsTarget only does work the first time.
					target.InitAsTarget();
					target.BindFBO();
				}

				// Camera.Apply takes its aspect from this viewport.
				Gl.glViewport(0,0,target.Width, target.Height);
				Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

				foreach(Effect effect in rendertargets[target]) {
					// Keeps one effect's GL state from leaking into the next. Matrices are not
					// attribute state, so this does not restore them.
					Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
					Draw(effect);
					Gl.glPopAttrib();

					CheckOpenGlErrors();
				}

				if(!useFBO)
					CopyToTexture(target);

			}

			// Targets are finished before the screen pass, so screen effects can sample them in
			// the same frame.
			if(useFBO)
				Texture.UnBindFBO();


			Gl.glViewport(0,0,Core.Video.Width, Core.Video.Height);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			foreach(Effect effect in this.Effects) {
				if(effect.RenderTarget == null && effect.Visable(timediff)) {
					Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
					Draw(effect);
					Gl.glPopAttrib();

					CheckOpenGlErrors();
				}
			}

		}

		/// <summary>
		/// name is the type's short Name, not namespace-qualified. Unknown names throw.
		/// </summary>
		public Effect CreateEffect(string name) {
			console.Write("creating object thingy : " + name);

			if(!effect_types.ContainsKey(name)) {
				throw new Exception("unknown effect: " + name);
			}

			Effect effect;
			Type type = effect_types[name];
			// The effect type needs a public parameterless constructor.
			effect = (Effect)Activator.CreateInstance(type);

			console.Write("Adding effect stuff !!!!!!!!!!!!!!!!!!!!!!! ");

			console.Write("parameters:");

			return effect;
		}


		/// Load all plugins in a given directory
		/// \warning loads all .dll files in a directory, so also the assemblyinfo.dll that is generated by visual studio
		public void LoadAllModules(string directory) {
			// Not recursive. A load failure in one file stops the remaining files.
			System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(directory);
			
		    System.IO.FileInfo[] files = dir.GetFiles("*.dll");

			console.WriteLine("reading files from " + directory);
			foreach(System.IO.FileInfo file in files) {
				LoadModule(directory + System.IO.Path.DirectorySeparatorChar + file.Name);
			}
		}

		/// Load a plugin by reading the dll directly
		public void LoadModule(string filename) {
			Assembly effectAssembly;
			try {
				effectAssembly = Assembly.LoadFrom(filename);
			} catch(System.Exception e) {
				console.WriteLine("dll not found : " + filename);
				throw e;
			}

			console.Write("assembly : " + effectAssembly);
			Type[] types = effectAssembly.GetTypes();
			foreach(Type type in types) {
				console.Write("type : " + type);
				// Indirect subclasses count, but Effect itself does not. A later type with the
				// same Name replaces the earlier one.
				if(type.IsSubclassOf(typeof(Effect))) {
					console.WriteLine("adding effect: " + type);
					effect_types[type.Name] = type;
				}
				
			}
		}

		public override string ToString() {
			return "effectmanager";
		}
	}
}
