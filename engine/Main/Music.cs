using System;
using System.Collections;
using Tao.Sdl;
using Talnetec.Glue;

namespace Talnetec.Main
{
	public sealed class Music
	{
		// the delegate function that gets called when the Music is finished
		public void called() {
			einde = true;
		}

		public Music()
		{
			mfd = new SdlMixer.MusicFinishedDelegate(called);
			SdlMixer.Mix_HookMusicFinished(mfd);
			einde = false;

			Sdl.SDL_Init(Sdl.SDL_INIT_AUDIO);
			int ret = SdlMixer.Mix_OpenAudio(44100,
					 (short)SdlMixer.MIX_DEFAULT_FORMAT,
					 2, // mono or stereo
					 4096); // buffer size
			// openening the mixer

			if(ret == -1)
				throw new Exception("error initing sound stuff");
			
			synchronizer = new Synchronizer();
			Samples = Parser.EventChannels;
			Samples[0] = 2.0f;

			synchronizer.Load("data/synchronizer.xml");
			synchronizer.Samples = Parser.EventChannels;
		}

		// updates the dictionary with variables that represent information
		// on which events should happen in the parts of the music
		// globally used in the demo system (the core class)
		public Hashtable Samples;
		private Synchronizer synchronizer;

		private DateTime start;

		public void UpdateSamples() {
			synchronizer.SetTime(Pos.TotalSeconds);
		}

		public void Seek(double seconds)
		{
			SdlMixer.Mix_RewindMusic();
			start += TimeSpan.FromSeconds(seconds);
			
			// Seeking back past the start clamps the clock to position zero.
			if (Pos < TimeSpan.FromSeconds(0))
				start = DateTime.Now;	
			
			SdlMixer.Mix_SetMusicPosition(Pos.TotalSeconds);
		}
		
		bool einde;

		// flag to indicate whether or not the song has ended
		public bool Einde() {
			return einde;
		}
		
		// get the current position in the demo
		public TimeSpan Pos
		{
			// Taken from the wall clock since Play, not from the mixer, and the effects follow
			// this clock.
			get{return  DateTime.Now - start;}
		}
		
		// the loaded track, and the hook that SDL_mixer calls at its end (kept here, out of the collector's reach)
		IntPtr hand;
		SdlMixer.MusicFinishedDelegate mfd;

		//starting the music
		public void Play(String fileName) {
			hand = SdlMixer.Mix_LoadMUS(fileName);
			// Replaces the constructor's hook: from now on the end of the track sets Video.Quit,
			// which ends the main loop.
			mfd = new SdlMixer.MusicFinishedDelegate(MusicFinished);
			SdlMixer.Mix_HookMusicFinished(mfd);

			start = DateTime.Now;
			
			//play the track
			int ret = SdlMixer.Mix_PlayMusic(hand, 0);
			SdlMixer.Mix_VolumeMusic(Volume);

			// A file that fails to load makes Mix_PlayMusic return -1, so the failure surfaces
			// here.
			if(ret == -1)
				throw new Exception("error loading music");

			UpdateSamples();
		}

		public void Stop()// stopping music
		{
			SdlMixer.Mix_HaltMusic();
			SdlMixer.Mix_FreeMusic(hand);
			// After this the mixer is closed; playing again needs a new Music.
			SdlMixer.Mix_CloseAudio();
		}

		//Event function that occurs when the music has finished
		public void MusicFinished()// signal that music is finished (else will quit with very weird error message)
		{
			Console.WriteLine("Music stop");
			einde = true;
			Core.Video.Quit = true;
		}

		public int Volume;
	}
}
