using System;
using System.Windows.Forms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Catches the program's own mouse and keyboard input while it is started: every key message
	/// is passed to KeyDown, KeyPress and KeyUp, and is swallowed when a handler sets Handled;
	/// mouse messages go to OnMouseActivity, and clicks and wheel turns are swallowed while
	/// CatchMouseClicksAndScrolls is set. Start and Stop must be called on the UI thread.
	/// </summary>
	public class UserActivityHook : IMessageFilter
	{
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int WM_CHAR = 0x0102;
		private const int WM_SYSKEYDOWN = 0x0104;
		private const int WM_SYSKEYUP = 0x0105;
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_MOUSEWHEEL = 0x020A;
		private const int WM_MBUTTONDBLCLK = 0x0209;

		private bool bStarted = false;

		public bool CatchMouseClicksAndScrolls = false;

		public event MouseEventHandler OnMouseActivity;
		public event KeyEventHandler KeyDown;
		public event KeyPressEventHandler KeyPress;
		public event KeyEventHandler KeyUp;

		public void Start()
		{
			if (!bStarted)
			{
				Application.AddMessageFilter(this);
				bStarted = true;
			}
		}

		public void Stop()
		{
			if (bStarted)
			{
				Application.RemoveMessageFilter(this);
				bStarted = false;
			}
		}

		public bool PreFilterMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_KEYDOWN:
				case WM_SYSKEYDOWN:
				case WM_KEYUP:
				case WM_SYSKEYUP:
					KeyEventArgs keyEventArgs = new KeyEventArgs((Keys)(m.WParam.ToInt64() & 0xFFFF) | Control.ModifierKeys);
					KeyEventHandler keyHandler = (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) ? KeyDown : KeyUp;
					if (keyHandler != null)
					{
						keyHandler(this, keyEventArgs);
					}
					return keyEventArgs.Handled;

				case WM_CHAR:
					KeyPressEventArgs keyPressEventArgs = new KeyPressEventArgs((char)m.WParam.ToInt64());
					if (KeyPress != null)
					{
						KeyPress(this, keyPressEventArgs);
					}
					return keyPressEventArgs.Handled;
			}

			if (m.Msg >= WM_MOUSEMOVE && m.Msg <= WM_MOUSEWHEEL)
			{
				int nClicks = (m.Msg >= WM_LBUTTONDOWN && m.Msg <= WM_MBUTTONDBLCLK && (m.Msg - WM_LBUTTONDOWN) % 3 == 0) ? 1 : 0;
				int nDelta = (m.Msg == WM_MOUSEWHEEL) ? (short)((m.WParam.ToInt64() >> 16) & 0xFFFF) : 0;
				if (OnMouseActivity != null)
				{
					OnMouseActivity(this, new MouseEventArgs(Control.MouseButtons, nClicks, Control.MousePosition.X, Control.MousePosition.Y, nDelta));
				}
				return CatchMouseClicksAndScrolls && m.Msg != WM_MOUSEMOVE;
			}
			return false;
		}
	}
}
