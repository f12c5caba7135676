using System;

using Tao.OpenGl;

using Talnetec.Video;
using Talnetec.Glue;
using Talnetec.Glue.Logging;

using System.Threading;
using System.Globalization;

namespace Talnetec.Main
{

	/// This class is to launch the game, and so on.
	public sealed class KickStart
	{
		///Pointer to the loading screen texture
		public static Texture Background;
		///Pointer to the spinner texture, the spinner is drawn right after the loading screen
		public static Texture Spinner;

		public static bool loadingFinished;

		/// Amount of sprites drawn for loading. (for the progressbar) Kinda hackish, but works best the way it is atm
		public static double Progress;

		/// Draws the loading screen with its progress bar
		public static void Drawthingy(Object sender, WroteEventArgs e) {
			// Saves all GL state so the blend and texture settings here do not reach whatever
			// draws next.
			Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
			Gl.glPushMatrix();

			Background.Bind();
			
			Gl.glEnable(Gl.GL_TEXTURE_2D);


			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2d(0,1);
			Gl.glVertex2d(-1,-1);

			Gl.glTexCoord2d(1,1);
			Gl.glVertex2d(1,-1);

			Gl.glTexCoord2d(1,0);
			Gl.glVertex2d(1,1);

			Gl.glTexCoord2d(0,0);
			Gl.glVertex2d(-1,1);
			Gl.glEnd();


			Spinner.Bind();
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc (Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA); 

			Gl.glBegin(Gl.GL_QUADS);
			double barWidth = 0.7;
			// Eases the bar end from -0.7 at no progress to 0.7 when Progress reaches
			// Progresscount, moving slowest at both ends; halfway it sits at 0. Past Progresscount
			// the sine falls again and the bar shrinks.
			double position = barWidth * System.Math.Sin(System.Math.PI * (Progress/Core.Configuration.Progresscount) - (System.Math.PI/2));

			Gl.glColor4d(0.8862745098039215, 0.7215686274509804, 0.19607843137254902, 0.3);// gold like text color
			Gl.glTexCoord2d(0,0);
			Gl.glVertex2d(-barWidth - 0.01, -0.49);

			Gl.glTexCoord2d(1,0);
			Gl.glVertex2d(barWidth + 0.01,-0.49);

			Gl.glTexCoord2d(1,1);
			Gl.glVertex2d(barWidth + 0.01 ,-0.61);

			Gl.glTexCoord2d(0,1);
			Gl.glVertex2d(-barWidth - 0.01,-0.61);

			Gl.glColor4d(0.8862745098039215, 0.7215686274509804, 0.19607843137254902, 0.7);
			Gl.glTexCoord2d(0,0);
			Gl.glVertex2d(-barWidth, -0.5);

			Gl.glTexCoord2d(1,0);
			Gl.glVertex2d(position,-0.5);

			Gl.glTexCoord2d(1,1);
			Gl.glVertex2d(position ,-0.6);

			Gl.glTexCoord2d(0,1);
			Gl.glVertex2d(-barWidth,-0.6);
			Gl.glEnd();

			Gl.glPopMatrix();
			// Each console write adds 0.1, so Progresscount has to be in the same units; the total
			// printed after loading gives the value to use.
			Progress += 0.1;

			Core.Video.Display();
			Gl.glPopAttrib();
		}

		// seeking in the music with the keyboard
		private static void seek(object sender, Video.KeyBoard.KeyEventArgs e) {
			// Seek shifts the clock start, so a positive value steps back: 'a' and 'z' rewind 1
			// and 10 seconds, 's' and 'x' skip ahead.
			switch(e.Key) {
				case 'a':
					Core.Music.Seek(1);
					break;
				
				case 's':
					Core.Music.Seek(-1);
					break;

				case 'z':
					Core.Music.Seek(10);
					break;
				case 'x':
					Core.Music.Seek(-10);
					break;
			}
		}

		public static void Main(string[] arguments) {
			// Set before anything is parsed, so decimals in the XML files read with a dot whatever
			// the system locale.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Core.Init();

			for (int i = 0; i < arguments.Length; i++) {
				switch (arguments[i]) {
					case "-f":
					case "--fullscreen":
						// Each option consumes the next argument; an option given last with no
						// value throws an index error.
						Core.Video.FullScreen = ( arguments[i+1] == "true" );
						i++;
						break;

					case "-d":
					case "--data":
						Core.Configuration.DataPath = arguments[i+1];
						Core.Configuration.Load("configuration.xml");
						i++;
						break;
					default :
						throw new Exception("unknown command line option :" + arguments[i]);
				}
			}

			Core.PostInit();

			if(!Tao.OpenGl.GlExtensionLoader.IsExtensionSupported("GL_ARB_multitexture"))
				throw new System.Exception("i need multitexture support, buy a voodoo2 or something");

			Tao.OpenGl.GlExtensionLoader.LoadAllExtensions();

			//registering a new event that occurs as some information gets written to the console. This makes it possible to display the loading-screen
			Background = TextureManager.LoadTexture("loadingScreen", Core.Configuration.LoadingImage);
			Spinner = TextureManager.LoadTexture("loadingScreen", "data/loadingSpinner.png");

			// Registered only after both textures exist, because the handler binds them on every
			// console write during script loading and music start.
			Talnetec.Glue.Logging.Console.GeneralWroteEvent += new Talnetec.Glue.Logging.Console.WroteEventHandler(Drawthingy);

			Script scr = new Script();

			scr.effectManager = Core.EffectManager;
			scr.LoadXml("data/script.xml");

			Core.EffectManager.ResetTimer();
			   
			Core.Music.Play("data/demo.ogg");
	
			//deregistering the "loading screen" function, so that it doesn't get called during the whole demo
			Talnetec.Glue.Logging.Console.GeneralWroteEvent -= new Talnetec.Glue.Logging.Console.WroteEventHandler(Drawthingy);

			Video.KeyBoard.KeyDown += new Video.KeyBoard.KeyEventHandler(seek);

			System.Console.WriteLine("Total Progress: " + Progress);

			while (!Core.Video.Quit) {
				Core.Music.UpdateSamples();
				Core.EffectManager.Draw(Core.Music.Pos);
				Core.Video.Display();
			}

			Core.Music.Stop();
			TextureManager.DestroyAllTextures();
			//shouldn't be necessary
			Core.Video.Quit = true;
		}

	}
}
