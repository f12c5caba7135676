using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Tao.OpenGl;
using Talnetec.Main;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnetec.Tests
{
	/// The engine started as KickStart.Main starts it, from the repository root (the shipped data/),
	/// on one thread that owns the window's OpenGL context: the tests' OpenGL work runs there through Run.
	public static class Engine
	{
		public static readonly string Root;
		static readonly BlockingCollection<Action> work;

		static Engine()
		{
			BlockingCollection<Action> queue = new BlockingCollection<Action>();
			Thread thread = new Thread(delegate() {
				// one worker runs the queued actions in order, so all OpenGL calls stay on the
				// thread that made the context in Core.Init
				foreach (Action action in queue.GetConsumingEnumerable())
					action();
			});
			// the worker never leaves its loop, so it must not keep the process alive
			thread.IsBackground = true;
			thread.Start();
			work = queue;

			string root = AppDomain.CurrentDomain.BaseDirectory;
			// walks up from the output directory to the repository root; TrimEnd is needed because
			// GetDirectoryName of a path ending in '/' returns that same directory
			while (!File.Exists(Path.Combine(root, "data/effects/Talnetec.Effects.dll")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			Root = root;

			Run(delegate {
				Environment.CurrentDirectory = root;
				Core.Init();
				Core.PostInit();
				GlExtensionLoader.LoadAllExtensions();
			});
		}

		public static void Run(Action action)
		{
			ExceptionDispatchInfo error = null;
			using (ManualResetEvent done = new ManualResetEvent(false)) {
				work.Add(delegate {
					try { action(); }
					catch (System.Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					done.Set();
				});
				// Run blocks until its action is done; calling Run from inside an action would
				// wait on the one busy worker for ever
				done.WaitOne();
			}
			if (error != null)
				error.Throw();
		}

		/// loads a script into the core's effect manager, as KickStart does
		public static void Script(string xml)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<script>" + xml + "</script>");
			// each script replaces the previous test's effects
			Core.EffectManager.Effects.Clear();
			Script script = new Script();
			script.effectManager = Core.EffectManager;
			script.LoadXml(file);
		}

		/// plays the music from the given position and draws that frame, as the main loop does
		public static void DrawAt(double seconds)
		{
			Core.Music.Play("data/demo.ogg");
			Core.Music.Seek(-seconds);
			Core.Music.UpdateSamples();
			Core.EffectManager.Draw(Core.Music.Pos);
		}

		/// the colour drawn at a point given as a fraction of the window
		public static byte[] Pixel(double x, double y)
		{
			byte[] rgb = new byte[3];
			// glReadPixels counts from the bottom left, so y is a fraction from the bottom: 0.5 of
			// 480 is row 240
			Gl.glReadPixels((int)(x * Core.Video.Width), (int)(y * Core.Video.Height), 1, 1, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, rgb);
			return rgb;
		}
	}
}
