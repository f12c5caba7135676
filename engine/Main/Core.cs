using System;
using Tao.OpenGl;

using Talnetec.Video;
using Talnetec.Glue;
using Talnetec.Glue.Logging;

namespace Talnetec.Main
{
	///This class contains all the major parts of the demo (pointers) to easily access them at all time
	public sealed class Core
	{
		///Pointer to the Video class, containing all the video information and some functions to alter this information and make it visible on the screen
		public static Video.Video Video;

		///Pointer to the configuration class, this class contains all the information of the configuratioun file. This class is derived from the configuration.xml
		public static Configuration Configuration;

		///Pointer to the Effect manager
		public static EffectManager EffectManager;

		///Pointer to the music class. This class contains all the music information and some functions to control the audio
		public static Music Music;

		///some standard initializations
		Core() {
		}

		///Handler for the console output events; does nothing.
		/// \param sender the sender of the event
		/// \param e some info about the console output
		public static void printToConsole( Object sender, WroteEventArgs  e) {
		}

		///"Global" initializations for the Core class.
		public static void Init() {
			// Video and Music must exist before Configuration.Load, which writes into both.
			Video = new VideoSdl() ;
			Music = new Music();
			EffectManager = new EffectManager();

			EffectManager.LoadAllModules("data/effects");

			Configuration = new Configuration();
			Configuration.Load("configuration.xml");

			// Only console events raised after this line reach printToConsole.
			Talnetec.Glue.Logging.Console.GeneralWroteEvent += new Talnetec.Glue.Logging.Console.WroteEventHandler(printToConsole);
		}

		/// <summary>
		/// Call after Init. Video is null until then, and the configured settings are already set
		/// when Video.Init runs.
		/// </summary>
		public static void PostInit() {
			Video.Init();
		}

	}
}
