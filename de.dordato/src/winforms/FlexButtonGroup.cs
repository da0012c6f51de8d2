namespace de.dordato.winforms
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FlexButtonGroup.
	/// </summary>
	[ToolboxItem(true), ToolboxBitmap(typeof(FlexButtonGroup))]
	[DefaultEvent("SelectedFlexButtonChanged")]
	[ProvideProperty("Connected", typeof(FlexButton))]
	public class FlexButtonGroup : System.ComponentModel.Component, IExtenderProvider, System.ComponentModel.ISupportInitialize
	{
		private System.ComponentModel.Container components = null;
		private int initializeDepth = 0;
		private System.Collections.ArrayList alConnectedFlexButtons = new System.Collections.ArrayList();
		private FlexButton _DeSelectedFlexButton = null;
		private bool _TogglingAllowed = false;
		private bool _enabled = true;
		
		public FlexButtonGroup(System.ComponentModel.IContainer container)
		{
			// Adding to the container disposes this group along with its owner.
			container.Add(this);

			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

		}

		public FlexButtonGroup()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

		}
		#endregion

		#region General Stuff
		#region ISupportInitialize

		private void PerformInit()
		{
			if(initializeDepth < 1) // Must initialize
			{
			}
		}

		void ISupportInitialize.BeginInit()
		{
			// The depth counts nested BeginInit calls; PerformInit runs only at the outermost
			// EndInit.
			initializeDepth ++;
		}

		void ISupportInitialize.EndInit()
		{
			initializeDepth --;
			if(initializeDepth < 1) // Should initialize
			{
				PerformInit();
			}
		}
		#endregion
		#endregion

		#region Extender support
		/// <summary>
		/// Together with ProvideProperty and the Get/SetConnected pair, this shows Connected only
		/// on FlexButton instances.
		/// </summary>
		bool IExtenderProvider.CanExtend(object extendee)
		{
			if(extendee is FlexButton)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region ConnectedFlexButton Handling
		/// <summary>
		/// Gets whether the specified button is connected to this group.
		/// </summary>
		/// <param name="flexButton">The button to check.</param>
		/// <returns>True if the button is connected to this group; otherwise, false.</returns>
		[DefaultValue(false)]
		public bool GetConnected(FlexButton flexButton)
		{
			return alConnectedFlexButtons.Contains(flexButton);
		}

		/// <summary>
		/// Sets or clears whether the specified button is connected to this group.
		/// </summary>
		/// <param name="flexButton">The button to change.</param>
		/// <param name="value">The new state for the property.</param>
		[DefaultValue(false)]
		public void SetConnected(FlexButton flexButton, bool value)
		{
			// The Contains checks keep a button from being listed or subscribed twice.
			if(value && (alConnectedFlexButtons.Contains(flexButton) == false))
			{
				alConnectedFlexButtons.Add(flexButton);
				// Not wired in design mode, so clicks in the designer never change the selection.
				if(!DesignMode)
				{
					flexButton.Pressed += new EventHandler(flexButton_Pressed);
				}
			}
			else if(!value && alConnectedFlexButtons.Contains(flexButton))
			{
				alConnectedFlexButtons.Remove(flexButton);
				if(!DesignMode)
				{
					// A new delegate unsubscribes because delegates compare equal by target and
					// method.
					flexButton.Pressed -= new EventHandler(flexButton_Pressed);
				}
			}
		}
		#endregion

		#region Selection handling
		private void flexButton_Pressed(object sender, EventArgs e)
		{
			// remember old...
			FlexButton flexButtonOld = this.SelectedFlexButton;

			// Old selection is captured before the loop, because the loop rewrites ButtonSelected
			// and the getter reads it live.
			foreach (FlexButton flexButton in alConnectedFlexButtons)
			{
				// if toggling allowed, toggle the pressed button
				if (this.TogglingAllowed)
				{
					// only the pressed one is selected, all other deselected...
					if (flexButton == sender)
						// toogle selected button
						flexButton.ButtonSelected = !flexButton.ButtonSelected;
					else
						// deselect all but the selected one
						flexButton.ButtonSelected = false;

					// always leave toggle-buttons not pressed...
					flexButton.ButtonPressed = false;
				}
				else // select only the pressed button
				{
					// Without toggling, pressing the selected button keeps it selected, so no
					// change event follows.
					flexButton.ButtonSelected = (flexButton == sender);
					// for toggling off buttons, pressed state equals selected state
					flexButton.ButtonPressed = flexButton.ButtonSelected;
				}
			}

			// fire SelectedFlexButtonChanged...
			if (this.SelectedFlexButton != flexButtonOld)
				this.TryFireSelectedFlexButtonChanged(flexButtonOld);
		}

		/// <summary>
		/// Gets the FlexButton that was just deselected.
		/// </summary>
		public FlexButton DeSelectedFlexButton
		{
			get { return _DeSelectedFlexButton; }
			private set { _DeSelectedFlexButton = value; }
		}

		/// <summary>
		/// Fires SelectedFlexButtonChanging and, unless the change was canceled, SelectedFlexButtonChanged.
		/// If the change was canceled, the newly selected button is deselected and the old one selected again.
		/// </summary>
		private void TryFireSelectedFlexButtonChanged(FlexButton flexButtonOld)
		{
			// Set before Changing is raised, so handlers can read the button being left.
			DeSelectedFlexButton = flexButtonOld;

			// fire changing-event first...
			CancelEventArgs cea = new CancelEventArgs();
			this.OnSelectedFlexButtonChanging(cea);
			// if the change was cancelled, the newly selected button will be deselected again...
			if (cea.Cancel)
			{
				// The loop has already applied the new selection, so this is the candidate that is
				// rolled back.
				FlexButton fb = this.SelectedFlexButton;
				// When the change cleared the selection, fb is null and only the old button is restored.
				if (fb != null)
				{
					fb.ButtonPressed = fb.ButtonSelected = false;
				}
				// The old button is reselected directly, so no further change round is raised.
				if (flexButtonOld != null)
				{
					flexButtonOld.ButtonSelected = true;
					flexButtonOld.ButtonPressed = !this.TogglingAllowed;
				}
			}
			else
				this.OnSelectedFlexButtonChanged(EventArgs.Empty);
		}
		#endregion

		#region Properties TogglingAllowed, FlexButtons, SelectedFlexButton
		/// <summary>
		/// Gets or Sets whether pressing the selected button deselects it.
		/// </summary>
		[DefaultValue(false)]
		[Description("If true, pressing on the currently selected button will make it unselected. No button is selected then. If false, pressing on the currently selected button will leave it selected.")]
		public bool TogglingAllowed
		{
			get { return _TogglingAllowed; }
			set { _TogglingAllowed = value; }
		}

		/// <summary>
		/// Returns a copy of the list of all connected (registered) flex buttons
		/// </summary>
		public FlexButton[] FlexButtons
		{
			get
			{
				// A copy, so callers can't change the connected list through it.
				FlexButton[] fbArr = new FlexButton[alConnectedFlexButtons.Count];
				alConnectedFlexButtons.CopyTo(fbArr);
				return fbArr;
			}
		}

		/// <summary>
		/// Gets or Sets the currently selected button.
		/// </summary>
		public FlexButton SelectedFlexButton
		{
			get
			{
				// The first selected button in connection order wins; null when no button is
				// selected or none is connected.
				foreach (FlexButton flexButton in alConnectedFlexButtons)
				{
					if (flexButton.ButtonSelected)
						return flexButton;
				}

				return null;
			}
			
			set
			{
				bool bChanged = false;
				FlexButton flexButtonOld = this.SelectedFlexButton;

				foreach (FlexButton flexButton in alConnectedFlexButtons)
				{
					bool bIsSelected = (flexButton == value);
					// Select or deselect...
					if (bIsSelected != flexButton.ButtonSelected)
					{
						bChanged = true;
						flexButton.ButtonSelected = bIsSelected;
						// for normal buttons pressed state equals selected state...
						flexButton.ButtonPressed = !this.TogglingAllowed && flexButton.ButtonSelected;
					}
				}

				// fire event if change occured
				if (bChanged)
				{
					// Raised once after all buttons are updated, so handlers see the complete new
					// selection.
					TryFireSelectedFlexButtonChanged(flexButtonOld);
				}
			}
		}

		/// <summary>
		/// Gets or Sets a value indicating wether button is enabled or not.
		/// </summary>
		[DefaultValue(true)]
		[Description("Enables or disables all registered FlexButtons")]
		[Category("Appearance")]
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
				// Applies only to buttons connected now; buttons connected later keep their own
				// Enabled value.
				foreach(FlexButton flexButton in this.FlexButtons)
				{
					flexButton.Enabled = _enabled;
				}
			}
		}

		#endregion

		#region Events
		/// <summary>
		/// Raised when the selected button is about to change.
		/// Can be canceld.
		/// </summary>
		public event CancelEventHandler SelectedFlexButtonChanging;

		/// <summary>Raises the <see cref="SelectedFlexButtonChanging"/> event.</summary>		
		protected virtual void OnSelectedFlexButtonChanging(CancelEventArgs e)
		{
			WinFormUtils.FireEventSynchronized(SelectedFlexButtonChanging, this, e);
		}

		/// <summary>
		/// Raised when the selected button changed.
		/// </summary>
		public event EventHandler SelectedFlexButtonChanged;

		/// <summary>Raises the <see cref="SelectedFlexButtonChanged"/> event.</summary>		
		protected virtual void OnSelectedFlexButtonChanged(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(SelectedFlexButtonChanged, this, e);
		}
		#endregion
	}
}
