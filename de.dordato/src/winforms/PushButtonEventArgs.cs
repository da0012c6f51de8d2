/*
 * Event data pairing a key with whether it was pushed; both values are fixed by the constructor.
 */
using System;
using System.Windows.Forms;

namespace de.dordato.winforms {
	public class PushButtonEventArgs : EventArgs {
		private Keys _Key;
		private bool _Pushed;
		public PushButtonEventArgs(Keys key, bool pushed) {
			_Key = key;
			_Pushed = pushed;
		}
		public Keys Key { get { return _Key; } }
		public bool Pushed { get { return _Pushed; } }
	}
}
