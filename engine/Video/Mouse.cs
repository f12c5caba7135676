using System;

namespace Talnetec.Video {
	public static class Mouse {
		#region MouseMovementEventargs
		public class MouseMovementEventArgs {
			/// <summary>
			/// the current x position of the mouse
			/// </summary>
			public double X;
			/// <summary>
			/// the current y position of the mouse
			/// </summary>
			public double Y;
			/// <summary>
			/// the change since the last mousemovement event
			/// </summary>
			public double DX, DY;

			/// <summary>
			/// the constructor
			/// </summary>
			public MouseMovementEventArgs(double x, double y, double dx, double dy) {
				DX = dx;
				DY = dy;
				X = x;
				Y = y;
			}

			public override string ToString ()
			{
				// Gives e.g. "(dx = 1,dy = -2,x = 10,y = 5)", with numbers formatted by the
				// current culture.
				return "(dx = "+DX+",dy = "+DY+",x = "+X+",y = "+Y+")";
			}
		}
		#endregion

		#region MouseButtonEventargs
		public class MouseButtonEventArgs {
			/// <summary>
			/// the button state (1 when a button is pressed, -1 when it is released)
			/// </summary>
			public int Buttons;
			/// <summary>
			/// the constructor
			/// </summary>
			public MouseButtonEventArgs(int c) {
				// Stored as given; nothing restricts it to 1 or -1.
				Buttons=c;
			}
		}
		#endregion
		
		#region delegates
		public delegate void MouseMovementEventHandler(object sender, MouseMovementEventArgs e);
		public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
		#endregion

		#region events
		/// <summary>
		/// Backing fields for the events below; outside code can only subscribe, so raising goes
		/// through MouseMovementEvent and MouseButtonEvent.
		/// </summary>
		private static MouseMovementEventHandler mouseMovement;
		private static MouseButtonEventHandler mouseButton;
		
		public static event MouseMovementEventHandler MouseMovement {
			// Synchronized on a static accessor locks the Mouse type, so concurrent add and remove
			// calls are serialized and no subscription is lost in the read-modify-write of += or
			// -=.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add    { mouseMovement += value;  }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { mouseMovement -= value;  }		
		}
		
		public static event MouseButtonEventHandler MouseButton {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add    { mouseButton += value;  }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { mouseButton -= value;  }		
		}
		#endregion


		//help methods:

		public static void MouseMovementEvent(Object sender, MouseMovementEventArgs args) {
			// The field is null while nobody is subscribed; the event is then dropped without
			// error.
			if (mouseMovement != null)
				mouseMovement(sender, args);
		}
		
		/// <summary>
		/// invokes the mouse button event handlers with the given arguments
		/// </summary>
		public static void MouseButtonEvent(Object sender, MouseButtonEventArgs args) {
			if (mouseButton!=null)
				mouseButton(sender, args);
		}
	}
}
