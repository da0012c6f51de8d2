using System.Windows.Forms;

namespace de.dordato.winforms
{
	public class FlexGripCoverGlass : Control
	{
		FlexGripHelper flexGripHelper = new FlexGripHelper();

		public FlexGripCoverGlass()
		{
			//self painted, transparent control
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.UpdateStyles();
			this.BackColor = System.Drawing.Color.Transparent;
			flexGripHelper.Control = this;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams p = base.CreateParams;
				// Makes siblings below paint first so they show through this control.
				p.ExStyle |= 0x20; //WS_EX_TRANSPARENT
				return p;
			}
		}

		/// <summary>
		/// Left empty on purpose; painting the background would hide the controls beneath.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			//prevent painting completly
		}

		/// <summary>
		/// Defines the control to move if this one is dragged ("grip area"). If e.g. this control is the title bar of a form, then set the form here to declare the form movable. Note: resizing is not possible.
		/// </summary>
		[System.ComponentModel.DefaultValue(null)]
		public Control ParentToMove
		{
			get { return flexGripHelper.ParentToMove; }
			set { flexGripHelper.ParentToMove = value; }
		}
	}
}
