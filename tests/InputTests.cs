/*
 * Checks input and window handling on the engine's OpenGL thread: seeking keys, the end of the
 * track, resizing and SDL events. Handlers added to the static KeyBoard and Mouse events are
 * removed in finally blocks, and Core.Video.Quit is reset, so that no test leaves state behind for
 * the next.
 */
using System;
using System.Reflection;
using Tao.OpenGl;
using Tao.Sdl;
using Talnetec.Main;
using Talnetec.Video;
using Xunit;

namespace Talnetec.Tests
{
	public class InputTests
	{
		[Fact]
		public void KeysSeekTheMusicAndTheTimelineTogether()
		{
			// KickStart.Main hands the key presses to its seek handler
			KeyBoard.KeyEventHandler seek = (KeyBoard.KeyEventHandler)Delegate.CreateDelegate(typeof(KeyBoard.KeyEventHandler),
				typeof(KickStart).GetMethod("seek", BindingFlags.NonPublic | BindingFlags.Static));
			// The private seek handler is bound by reflection, so the key presses below go through
			// it.
			KeyBoard.KeyDown += seek;
			try {
				Engine.Run(delegate {
					// The red layer runs only from 1 to 3 seconds, so the centre pixel tells
					// inside from outside.
					Engine.Script("<textures><texture name='keys-red'><filename>tests/data/red.png</filename></texture></textures>" +
						"<effects><effect type='Layer' name='late' start='1' stop='3'><parameter name='texture' type='texture' value='keys-red'/>" +
						"<parameter name='alpha' type='function' value='1'/></effect></effects>");
					Engine.DrawAt(0.5);

					string keys = "sxza";
					double[] moves = { 1, 10, -10, -1 }; // to 1.5, 11.5, 1.5 and 0.5 seconds
					for (int i = 0; i < keys.Length; i++) {
						double before = Core.Music.Pos.TotalSeconds;
						KeyBoard.KeyPressed(keys[i]);
						// Each key must move the music by its step within 0.1 s; the even steps
						// land at 1.5 s, inside the layer, so they must draw red.
						Assert.InRange(Core.Music.Pos.TotalSeconds - before, moves[i] - 0.1, moves[i] + 0.1);
						Core.EffectManager.Draw(Core.Music.Pos);
						Assert.Equal(i % 2 == 0 ? 255 : 0, Engine.Pixel(0.5, 0.5)[0]);
					}
				});
			} finally {
				KeyBoard.KeyDown -= seek;
			}
		}

		[Fact]
		public void TheEndOfTheTrackIsFlaggedAndQuits()
		{
			Engine.Run(delegate {
				Core.Video.Quit = false; // an earlier track's end may have set it, and the end flag too
				Engine.DrawAt(4.8); // the track is 5 s long
				// Waits up to 60 times 50 ms, three seconds, for the track's end to set Quit.
				for (int wait = 0; wait < 60 && !Core.Video.Quit; wait++)
					System.Threading.Thread.Sleep(50);
				Assert.True(Core.Music.Einde());
				Assert.True(Core.Video.Quit);
				Core.Video.Quit = false;
			});
		}

		[Fact]
		public void ANewWidthOrHeightResizesTheWindow()
		{
			Engine.Run(delegate {
				int width = Core.Video.Width, height = Core.Video.Height;
				int[] narrow = new int[4], small = new int[4];
				Core.Video.Width = width / 2;
				Gl.glGetIntegerv(Gl.GL_VIEWPORT, narrow);
				Core.Video.Height = height / 2;
				Gl.glGetIntegerv(Gl.GL_VIEWPORT, small);
				// The size is put back before asserting, so a failed check does not leave the
				// window halved for later tests.
				Core.Video.Width = width;
				Core.Video.Height = height;
				Assert.Equal(new int[] { 0, 0, width / 2, height }, narrow);
				Assert.Equal(new int[] { 0, 0, width / 2, height / 2 }, small);
			});
		}

		static void Push(Sdl.SDL_Event e)
		{
			// SDL_PushEvent returns 0 when the event is queued.
			Assert.Equal(0, Sdl.SDL_PushEvent(out e));
		}

		[Fact]
		public void SdlEventsReachTheKeyBoardAndTheMouseAndEscapeQuits()
		{
			char key = '\0';
			Mouse.MouseMovementEventArgs moved = null;
			int buttons = 0;
			KeyBoard.KeyEventHandler onKey = delegate(object sender, KeyBoard.KeyEventArgs e) { key = e.Key; };
			Mouse.MouseMovementEventHandler onMove = delegate(object sender, Mouse.MouseMovementEventArgs e) { moved = e; };
			Mouse.MouseButtonEventHandler onButton = delegate(object sender, Mouse.MouseButtonEventArgs e) { buttons += e.Buttons; };
			KeyBoard.KeyDown += onKey;
			Mouse.MouseMovement += onMove;
			Mouse.MouseButton += onButton;
			try {
				Engine.Run(delegate {
					Core.Video.Quit = false; // the end of the music may have set it
					Sdl.SDL_Event e = new Sdl.SDL_Event();
					// Both the event's type and the type inside its union member are set.
					e.type = e.key.type = Sdl.SDL_KEYDOWN;
					e.key.keysym.sym = 'q';
					Push(e);
					e = new Sdl.SDL_Event();
					e.type = e.motion.type = Sdl.SDL_MOUSEMOTION;
					e.motion.x = 10;
					e.motion.y = 20;
					e.motion.xrel = 3;
					e.motion.yrel = -4;
					Push(e);
					e = new Sdl.SDL_Event();
					e.type = e.button.type = Sdl.SDL_MOUSEBUTTONDOWN;
					Push(e);
					// Display handles the queued events, so the handlers have run before the
					// asserts.
					Core.Video.Display();

					Assert.Equal('q', key);
					// y is flipped against the window height, so 20 from the top becomes Height -
					// 20; relative motion passes through unchanged.
					Assert.Equal(new double[] { 10, Core.Video.Height - 20, 3, -4 }, new double[] { moved.X, moved.Y, moved.DX, moved.DY });
					Assert.Equal(1, buttons);

					e = new Sdl.SDL_Event();
					e.type = e.key.type = Sdl.SDL_KEYDOWN;
					// 27 is the Escape key code.
					e.key.keysym.sym = 27;
					Push(e);
					Core.Video.Display();
					Assert.True(Core.Video.Quit);
					Core.Video.Quit = false;
				});
			} finally {
				KeyBoard.KeyDown -= onKey;
				Mouse.MouseMovement -= onMove;
				Mouse.MouseButton -= onButton;
			}
		}
	}
}
