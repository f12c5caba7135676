/*
 * Video holds the window state shared by the backends (size, title, fullscreen flag and Quit flag)
 * plus frame timing, and VideoSdl drives it through SDL. Changing Width, Height or Title calls the
 * virtual resize or setTitle that a backend overrides. updateTimes measures frame intervals into a
 * ring buffer that drawGraph plots. VideoSdl.Display drains pending SDL events, sets Quit,
 * resizes, and forwards keys to KeyBoard and mouse input to Mouse, then flushes and swaps buffers.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Tao.Sdl;
using Tao.OpenGl;

namespace Talnetec.Video 
{
	public class Video
	{
		public bool Quit;
		private int width;
    
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				// resize runs only on a real change once both sizes are nonzero, so the first
				// setup assignments call nothing. From 0x0, setting Width=800 and then Height=600
				// does not resize, while a later Width=1024 does.
				bool resizing = (width != value) && (width != 0) && (height != 0);
				width = value;
				if (resizing)
					resize();
			}
		}

		public int height;

		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				bool resizing = (height != value) && (width != 0) && (height != 0);
				height = value;
				if (resizing)
					resize();
			}
		}

		public string title;
		public virtual void setTitle(string title){}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
				setTitle(value);
			}
		}

		public bool FullScreen;
		public bool MotionBlur;


		/// <summary>
		/// Ring buffer of fps samples for drawGraph. samplereso is static, so it is already 1000
		/// when this instance initializer runs, even though it is declared below.
		/// </summary>
		private double[] times=new double[samplereso];
		private static readonly int samplereso=1000;
		private Stopwatch lastTime=Stopwatch.StartNew();
		public double fps;
		private double fps2=-1;

		public int Counter=10;
		public DateTime lastDrawn = DateTime.Now;

		private int framenr; 
		private int timeUpdateNr;
		private double updateTime;
		public Video () 
		{
			KeyBoard.KeyDown+=new KeyBoard.KeyEventHandler(KeyDownEventHandler);
		}
		
		public void Initialize() 
		{
			Gl.glClearColor(0,0,0,0);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glOrtho(0, 1, 0, 1, -1, 1); 
		
			Gl.glShadeModel(Gl.GL_SMOOTH);
			
			Gl.glClearDepth(1.0f);
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			Gl.glDepthFunc(Gl.GL_LEQUAL);
			Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
		}
		
		public void KeyDownEventHandler(Object sender,KeyBoard.KeyEventArgs kea) {
		}


		public override string ToString ()
		{
			return "width\t: "+Width+"\n"+
			       "height\t: "+Height+"\n"+
			       "fullscreen\t: "+FullScreen+"\n"+
			       "MotionBlur\t: "+MotionBlur+"\n"+
			       "title\t: "+Title+"\n";
		}
		
		public virtual void Display() {}


		public virtual void Init() {}

		public virtual void resize () {}
		
		public void Resize(int _width, int _height) 
		{
			width = _width;
			height = _height;
			resize();
		}


		#region other methods that i made
		public void updateTimes() {
			// Milliseconds since the previous call, from stopwatch ticks: a 16.7 ms frame gives
			// fps2 = 1000/16.7, about 60.
			double elapsed = (double)lastTime.ElapsedTicks / (double)Stopwatch.Frequency*1000;
			updateTime += elapsed;
			if (elapsed!=0)
				fps2=1000/elapsed;//elapsed is in ms, so convert to frames per second by 1sec/(t_elapsed/1000) where t_elapsed is in ms
			// A sample is stored only after more than 25 ms have accumulated, at index
			// timeUpdateNr mod 1000, so after 1000 samples the oldest slots are overwritten.
			if (updateTime>25) {
				times[timeUpdateNr%samplereso]=fps2;
				timeUpdateNr++;
				updateTime=0;
			}
			lastTime.Reset();
			lastTime.Start();
		}
		#endregion
		public void drawGraph() {
			// Saves all attributes and both matrices so the graph leaves the caller's GL state as
			// it found it; each push is matched by a pop below.
			Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Glu.gluPerspective(60,(double)Width/Height,1,1000);
		    Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();

			Gl.glLoadIdentity();

			Gl.glTranslatef(-5,-5,-10);

			double maxFps=200;
			Gl.glBegin(Gl.GL_LINES);
			int i;
			// There are 21 grid lines at pos = i/2, from 0 to 10. With y = 10*fps/200 each step is
			// 10 fps, and the lines at i = 0, 10 and 20 (0, 100 and 200 fps) are brighter.
			for (i=0;i<21;i++) {
				double pos = 100*(i/maxFps);
				if (i%10==0)
					Gl.glColor3d(0.5,0.5,0.5);
				else
					Gl.glColor3d(0.2,0.2,0.2);
				Gl.glVertex3d(0,pos,0);
				Gl.glVertex3d(10,pos,0);
			}
			Gl.glEnd();

			double x=0;
			// Spreads the 1000 samples over x from 0 to 10, 0.01 apart, in array order.
			double xInc=10.0/samplereso;
			Gl.glBegin(Gl.GL_LINE_STRIP);
			Gl.glColor3d(0.3,0.3,1.0);
			foreach (double t in times) {
				double y=10*(t/maxFps);
				Gl.glVertex3d(x,y,0);
				x+=xInc;
			}
			Gl.glEnd();
			
			Gl.glColor3d(1.0,1.0,1.0);
			
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPopMatrix();

			Gl.glPopAttrib();
		}
	}
   
	public class VideoSdl: Video,IDisposable
	{

		static String glVersion, vendor, videoCard;
        
		public VideoSdl() 
		{
			Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);

		}
                
		~VideoSdl ()
		{
			Dispose();
			if (!Environment.HasShutdownStarted) // at the program's end the console may already be closed
				Console.WriteLine("video destructor called");
		}
		
		public void Dispose ()
		{
			Sdl.SDL_Quit();
		}
		
		public override void Init()
		{
			Console.WriteLine("video init called");
			resize();
		}
		
		public override void setTitle(string title) {
			Sdl.SDL_WM_SetCaption(title,null);
		}

		public override void resize() {
			Console.WriteLine("resizing to "+Width+"x"+Height);
			int flags;
			flags=Sdl.SDL_DOUBLEBUF | Sdl.SDL_OPENGL;
			if (FullScreen) 
				flags |= Sdl.SDL_FULLSCREEN;

			Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_ALPHA_SIZE,8);
			// Bits per pixel 0 lets SDL use the current display depth. The GL strings below are
			// read after this call, once the OpenGL context exists.
			Sdl.SDL_SetVideoMode(Width, Height, 0, flags);
			Sdl.SDL_ShowCursor(Sdl.SDL_DISABLE);

			VideoSdl.glVersion = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_VERSION);
			VideoSdl.videoCard = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_RENDERER);
			VideoSdl.vendor = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_VENDOR);

			Console.WriteLine("GL_VERSION:"+glVersion);
			Console.WriteLine("GL_RENDERER:"+videoCard);
			Console.WriteLine("GL_VENDOR:"+vendor);

			Gl.glViewport(0, 0, Width, Height);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
		}

		
		public override void Display() 
		{
			Sdl.SDL_Event sdle;

			while (Sdl.SDL_PollEvent(out sdle) != 0)
			{
				switch (sdle.type) 
				{
					case Sdl.SDL_QUIT:
						Console.WriteLine("user wants to escape");
						Quit = true;
						break;
					case Sdl.SDL_VIDEORESIZE:
						Console.WriteLine("user wants to resize");
						Resize(sdle.resize.w, sdle.resize.h);
						break;
					case Sdl.SDL_KEYDOWN:
						// Escape sets Quit and is still passed to KeyBoard like any other key.
						if (sdle.key.keysym.sym == Sdl.SDLK_ESCAPE)
						{
							Quit = true;
						}

						KeyBoard.KeyPressed((char)sdle.key.keysym.sym);
						break;
					case Sdl.SDL_MOUSEMOTION:
						// Y is flipped so 0 is the bottom edge: with Height 600, an SDL y of 0
						// becomes 600.
						Mouse.MouseMovementEvent(this,new Mouse.MouseMovementEventArgs(sdle.motion.x, ((double)Height-sdle.motion.y), sdle.motion.xrel, sdle.motion.yrel));
						break;
					case Sdl.SDL_MOUSEBUTTONUP:
						// Any button gives -1 on release and 1 on press; which button it was is
						// not passed on.
						Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(-1));
						break;
					case Sdl.SDL_MOUSEBUTTONDOWN:
						Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(1));
						break;
					case Sdl.SDL_KEYUP:
						break;
				}
			}
		
			Gl.glFlush();

			Sdl.SDL_GL_SwapBuffers();
		}
		
	}
}
