namespace de.dordato.pm.winforms
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;


	/// <summary>
	/// Designer extender that adds a TouchKeyboard property to PmEdit and TextBox controls and
	/// opens the shared keypad for the ones where it is on.
	/// </summary>
	[ToolboxItem(true)]
	[ProvideProperty( "TouchKeyboard", typeof(Control) )]
	public class PmMiniTouchKeyboardController : System.ComponentModel.Component, System.ComponentModel.IExtenderProvider, System.ComponentModel.ISupportInitialize
	{
		private System.ComponentModel.Container components = null;

		private int initializeDepth = 0;

		/// <summary>
		///  Holds the controls for which the touch keyboard is enabled.
		/// </summary>
		private ArrayList alControlledControls = new ArrayList();

		/// <summary>
		///  Holds the PmMiniTouchKeyboard
		/// </summary>
		private static PmMiniTouchKeyboard pmMiniTouchKeyboard = new PmMiniTouchKeyboard();

		private Point ptPreferredLocation;
		private bool bUsePreferredLocation = false;

		public PmMiniTouchKeyboardController(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public PmMiniTouchKeyboardController()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
		#region General initialization code
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
			}
		}
		#endregion

		#region ISupportInitialize Members

		void ISupportInitialize.BeginInit()
		{
			initializeDepth ++;
		}

		void ISupportInitialize.EndInit()
		{
			initializeDepth --;
			if ( initializeDepth < 1 ) 
				PerformInit();
		}

		#endregion

		#region IExtenderProvider Members

		bool IExtenderProvider.CanExtend(object extendee)
		{
			if (extendee is PmEdit)
				return true;
			else if ( extendee is TextBox )
				return true;
			else
				return false;
		}

		/// <summary>
		/// Gets whether the touch keyboard is enabled for the control.
		/// </summary>
		[DefaultValue(false)]
		public bool GetTouchKeyboard(Control control)
		{
			// The idiosyncracies of WinForms dicate that the extender properties
			// on an extender provider do not have to have a value maintained at all.
			// Instead, WinForms calls the Get method for the property, which I'm
			// supposed to implement, and then caches the value. As long as I return
			// an default value the very first time I'm called, the value will be
			// maintained for any other form.
			return alControlledControls.Contains(control);
		}

		[DefaultValue(false)]
		public void SetTouchKeyboard(Control control, bool value)
		{
			// One of the idiosyncracies of the extender way of doing business is
			// that the IDE is responsible for saving and loading the values of
			// the properties being extended. Thus, for this particular property,
			// all I need to do, given a value of "true" is to add the control
			// to the collection and hook up its event handler.

			if(value && !this.alControlledControls.Contains(control))
			{
				this.alControlledControls.Add(control);
				if ( control is PmEdit )
				{
					PmEdit pmEdit = (PmEdit)control;
					if (!this.DesignMode)
						pmEdit.PmMiniTouchKeyboardRequested += new EventHandler(pmEdit_PmMiniTouchKeyboardRequested);
				}
				else
				{
					if (!this.DesignMode)
						control.Click += new EventHandler(control_GotFocus);
				}
			}
			else if(!value && this.alControlledControls.Contains(control))
			{
				// If we're unsetting the property, I also need to remove
				// the event handlers and the controlled control reference.
				this.alControlledControls.Remove(control);
				if ( control is PmEdit )
				{
					PmEdit pmEdit = (PmEdit)control;
					if (!this.DesignMode)
						pmEdit.PmMiniTouchKeyboardRequested -= new EventHandler(pmEdit_PmMiniTouchKeyboardRequested);
				}
				else
				{
					if (!this.DesignMode)
						control.Click -= new EventHandler(control_GotFocus);
				}
			}
		}
		#endregion

		public void ActivateFor( Control control )
		{
			// Also clears any preferred location stored earlier, so later taps on controlled
			// fields use automatic placement.
			bUsePreferredLocation = false;
			PmMiniTouchKeyboard.ActivateFor( control, bUsePreferredLocation, ptPreferredLocation );
		}

		public void ActivateFor( Control control, System.Drawing.Point ptPreferredLocation )
		{
			// The location is kept, so later taps on controlled fields open the keypad at this
			// point too.
			bUsePreferredLocation = true;
			this.ptPreferredLocation = ptPreferredLocation;
			PmMiniTouchKeyboard.ActivateFor( control, bUsePreferredLocation, this.ptPreferredLocation );
		}

		public static PmMiniTouchKeyboard PmMiniTouchKeyboard
		{
			get
			{
				return pmMiniTouchKeyboard;
			}
		}
		
		private void control_GotFocus( object sender, EventArgs e )
		{
			if ( ! ( sender is Control ) )
				return;

			PmMiniTouchKeyboard.ActivateFor( (Control) sender, bUsePreferredLocation, ptPreferredLocation );
		}

		private void pmEdit_PmMiniTouchKeyboardRequested(object sender, System.EventArgs e)
		{
			PmEdit pmEdit = (PmEdit) sender;
			// The keypad is not shown if the PmEdit refuses access.
			if ( ! pmEdit.RequestAccess() )
				return;
			PmMiniTouchKeyboard.ActivateFor( pmEdit, bUsePreferredLocation, ptPreferredLocation );
		}
	}
}
