/*
 * Runs the Video interface on a Windows Forms window holding a SimpleOpenGlControl. Init docks the
 * control, hooks its key and mouse events and the form's resize, creates the GL context and shows
 * the form. The handlers forward input to KeyBoard and Mouse and pass sizes to the base
 * properties. Display records frame timing, draws the fps graph when F12 has toggled it on, and
 * pumps window messages so those handlers run.
 */
using System;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace Talnetec.Video 
{
	public class VideoWin32: Video,IDisposable
	{

		private System.Windows.Forms.Form form;
		private Tao.Platform.Windows.SimpleOpenGlControl glc;

		static String glVersion, vendor, videoCard;
        
		public VideoWin32() 
		{
			form=new System.Windows.Forms.Form();
			glc=new SimpleOpenGlControl();
		}
                
		~VideoWin32 ()
		{
			Dispose();
			if (!Environment.HasShutdownStarted) // at the program's end the console may already be closed
				Console.WriteLine("videowin32 destructor called");
		}
		
		public void Dispose ()
		{
		}




		int lastx,lasty;
		private bool showFpsGraph;
		/// <summary>
		/// this function is called when a key is pressed
		/// </summary>
		private void onkeydown(object obj, System.Windows.Forms.KeyEventArgs args){
			int k = args.KeyValue;
			// KeyValue of a letter is its uppercase code, and without Shift 32 is added to get
			// lowercase, so A (65) becomes 97.
			if (!args.Shift && (args.KeyCode>=System.Windows.Forms.Keys.A && args.KeyCode<=System.Windows.Forms.Keys.Z))
				k+=32;
			if (args.KeyCode == System.Windows.Forms.Keys.Escape)
				Quit = true;
			if (args.KeyCode == System.Windows.Forms.Keys.F1)
				toggleFullscreen();
			if (args.KeyCode == System.Windows.Forms.Keys.F12)
				showFpsGraph=!showFpsGraph;
			KeyBoard.KeyPressed((char)k);
		}

		private void toggleFullscreen() {
			FullScreen = !FullScreen;
			// Fullscreen here only moves the form to the origin and removes its border; its size
			// is left unchanged.
			if (FullScreen) {
				form.Location=new System.Drawing.Point(0,0);
				form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			} else
				form.FormBorderStyle=System.Windows.Forms.FormBorderStyle.Sizable;
		}

		private void onresize(object obj, EventArgs args) {
			// The setters call resize only on a change with both sizes nonzero, so the explicit
			// call resets the viewport on every form resize.
			Height=glc.Height;
			Width=glc.Width;
			resize();
		}
		
		private void onmouseup(object obj, System.Windows.Forms.MouseEventArgs args){
			Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(-1));
		}
		
		private void onmousedown(object obj, System.Windows.Forms.MouseEventArgs args){
			Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(1));
		}
		
		private void onmousemove(object obj, System.Windows.Forms.MouseEventArgs args){
			// Deltas are previous minus current, so moving from x 100 to 110 gives DX = -10. Y is
			// flipped against Height, and the first event measures from 0,0.
			Mouse.MouseMovementEventArgs mme = new Mouse.MouseMovementEventArgs(args.X, Height-args.Y, lastx-args.X, lasty-args.Y);
			Mouse.MouseMovementEvent(this, mme);
			lastx=args.X;
			lasty=args.Y;
		}

		public override void Init()
		{
			Console.WriteLine("videowin32 init called");

			form.SuspendLayout();
			glc.Location = new System.Drawing.Point(0, 0);
			glc.Dock = System.Windows.Forms.DockStyle.Fill;
			glc.Visible=true;
			form.Controls.Add(glc);
			form.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			// Width and Height size the client area here, so they are set before Init.
			form.ClientSize = new System.Drawing.Size(Width, Height);
			form.Name = "Talnetec";
			form.Text = this.Title;
			form.ResumeLayout(false);
			glc.KeyDown+=new System.Windows.Forms.KeyEventHandler(onkeydown);
			glc.MouseUp+=new System.Windows.Forms.MouseEventHandler(onmouseup);
			glc.MouseDown+=new System.Windows.Forms.MouseEventHandler(onmousedown);
			glc.MouseMove+=new System.Windows.Forms.MouseEventHandler(onmousemove);
			form.Resize+=new EventHandler(onresize);
			// The GL context is created before resize issues GL calls.
			glc.InitializeContexts();
			form.Show();
			resize();
		}

		public override void setTitle(string title) {
			form.Text=title;
		}
		
		public override void resize() {
			Console.WriteLine("videowin32 resizing to "+Width+"x"+Height);
			Gl.glViewport(0, 0, Width, Height);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
		}

		public override void Display() {
			updateTimes();
			if (showFpsGraph)
				drawGraph();
			form.Invalidate(true);
			// DoEvents runs queued messages, including the input handlers above, on this thread. A
			// closed form is no longer Created, which sets Quit.
			System.Windows.Forms.Application.DoEvents();
			if (!form.Created)
				Quit=true;
		}
	}
}
