/*
 * Holds display settings for one message type: a type string, a relative font size change, and
 * foreground and background colors for the message body and the header. The parameterless
 * constructor keeps the field defaults, and the other constructor sets every value at once.
 */
using System.Drawing;

namespace de.dordato.messaging
{
	public class MessageAppearance
	{
		public MessageAppearance()
		{
		}

		/// <summary>
		/// The parameter order is message fore, message back, header fore, header back, which maps
		/// onto the _MessageDisplay* and _Head* fields below.
		/// </summary>
		public MessageAppearance(string MessageType, int RelFontSizeChange,
			Color MessageForeColor, Color MessageBackColor, Color HeaderForeColor,
			Color HeaderBackColor)
		{
			sMessageType = MessageType;
			nRelFontSizeChange = RelFontSizeChange;
			_MessageDisplayForegroundColor = MessageForeColor;
			_MessageDisplayBackgroundColor = MessageBackColor;
			_HeadForegroundColor = HeaderForeColor;
			_HeadBackgroundColor = HeaderBackColor;
		}

		/// <summary>
		/// Without the full constructor, an instance has type "I", no font change, a
		/// Control/ControlText header and a ControlDark/ControlLightLight message area.
		/// </summary>
		private string sMessageType = "I";
		private int nRelFontSizeChange = 0;
		private Color _HeadBackgroundColor = Color.FromKnownColor(KnownColor.Control);
		private Color _HeadForegroundColor = Color.FromKnownColor(KnownColor.ControlText);
		private Color _MessageDisplayBackgroundColor = Color.FromKnownColor(KnownColor.ControlDark);
		private Color _MessageDisplayForegroundColor = Color.FromKnownColor(KnownColor.ControlLightLight);

		public string MessageType
		{
			get 
			{ 
				if (sMessageType == null) 
				{ 
					return sMessageType; 
				} 
				else 
				{ 
					return sMessageType; 
				} 
			}
			// Setters compare before assigning, and since nothing else happens on a change, the
			// outcome equals a plain assignment. The stored value may be null, and the getter
			// returns it as is.
			set { if (sMessageType != value) { sMessageType = value; } }
		}

		public int RelFontSizeChange
		{
			get { return nRelFontSizeChange; }
			set { if (nRelFontSizeChange != value) { nRelFontSizeChange = value; } }
		}
			

		public Color MessageForeColor
		{
			get { return _MessageDisplayForegroundColor; }
			set { if (_MessageDisplayForegroundColor != value) { _MessageDisplayForegroundColor = value; } }
		}

		public Color MessageBackColor
		{
			get { return _MessageDisplayBackgroundColor; }
			set { if (_MessageDisplayBackgroundColor != value) { _MessageDisplayBackgroundColor = value; } }
		}

		public Color HeaderForeColor
		{
			get { return _HeadForegroundColor; }
			set { if (_HeadForegroundColor != value) { _HeadForegroundColor = value; } }
		}

		public Color HeaderBackColor
		{
			get { return _HeadBackgroundColor; }
			set { if (_HeadBackgroundColor != value) { _HeadBackgroundColor = value; } }
		}
	}
}
