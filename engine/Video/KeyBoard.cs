/*
 * A static key broadcaster: KeyPressed passes a character to CallKeyEventHandler, which invokes
 * the handlers added through KeyDown with a null sender and a new KeyEventArgs. The add and remove
 * accessors are synchronized, and the private constructor keeps outside code from creating
 * instances.
 */
namespace Talnetec.Video {
	public sealed class KeyBoard {
		 
				public class KeyEventArgs {
					public char Key;
					public KeyEventArgs(char Key) {
						this.Key = Key;
					}
				}
		#region delegates
		public delegate void KeyEventHandler(object sender, KeyBoard.KeyEventArgs e);
		#endregion

		#region events
		private static KeyEventHandler key;
		
		public static event KeyEventHandler KeyDown {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add    { key += value;  }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { key -= value;  }		
		}

		public static void CallKeyEventHandler(char c) {
			key(null, new KeyEventArgs(c));
		}		
		#endregion

		private KeyBoard () {
			
		}
		
		public static void KeyPressed(char k) {
			CallKeyEventHandler(k);
		}
	}
}
