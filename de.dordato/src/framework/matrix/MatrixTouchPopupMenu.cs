using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using de.dordato.interfaces;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
	[ToolboxItem(false)]
	public class MatrixTouchPopupMenu : UserControl, NonTranslatable
	{
		#region Fields (12) 

		private Point _PopupButtonLocation = new Point(0, 0);
		private Font _HotKeyFont;
		private Size _MenuItemSize = new Size(240, 60);
		private Color _SelectedBackColor = Color.DarkBlue;
		private Color _SelectedForeColor = Color.Gray;
		private NavigationController _NavigationController = null;

		private FlexPanel flexPanelMain;
		private Rectangle clientRectangle;
		private string baseDirectory;
		private Control parent;
		private int nColumnCount = 0;
		private int nRowCount = 1;
		private Container components = null;
		private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		private bool translationStarted = false;
		private bool _Modal = false;

		#endregion Fields 

		#region Constructors (1) 

		public MatrixTouchPopupMenu()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		} 

		#endregion Constructors 

		#region Methods (5) 

		protected override void Dispose(bool disposing)
		{
			PrepareFlexButtonsForDispose();
			flexPanelMain.ControlsClear();
			parent = null;
			winFormTranslator.DeInit();
			winFormTranslator.TranslateServiceName = null;
			winFormTranslator.StopTranslate();
			winFormTranslator.ParentForm = null;
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// <summary>
		// Function is called when control is about to initialized
		//</summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.flexPanelMain = new de.dordato.winforms.FlexPanel();
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			this.SuspendLayout();
			// 
			// flexPanelMain
			// 
			this.flexPanelMain.BorderWidth = 2;
			this.flexPanelMain.ColumnCount = 2;
			this.flexPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flexPanelMain.HorizontalConstraints = "";
			this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
			this.flexPanelMain.Name = "flexPanelMain";
			this.flexPanelMain.RowCount = 2;
			this.flexPanelMain.Size = new System.Drawing.Size(160, 120);
			this.flexPanelMain.Spacing = 2;
			this.flexPanelMain.TabIndex = 0;
			this.flexPanelMain.VerticalConstraints = "";
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// MatrixTouchPopupMenu
			// 
			this.Controls.Add(this.flexPanelMain);
			this.Name = "MatrixTouchPopupMenu";
			this.Size = new System.Drawing.Size(160, 120);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Raised when a item at a hotkey is selected
		/// </summary>
		public event StringEventHandler Selected;
		protected virtual void OnSelected(StringEventArgs e)
		{
			if(Selected != null)
				Selected(this, e);
		}

		/// <summary>
		/// Event fired when the size of this control changes. Moves the control into the correct directions.
		///</summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			int offset = 0;
			if(nColumnCount > 1)
			{
				// In the right half of the parent form the menu grows leftwards. Example: 3
				// columns of 240 give Width 720 and offset 240-720 = -480, so the right edge lines
				// up with the right edge of a 240-wide item at the button. ParentForm must be set
				// whenever there is more than one column.
				if(this.PopupButtonLocation.X > (this.ParentForm.ClientRectangle.Width/2))
				{
					offset = this.MenuItemSize.Width-this.Width;
				}
			}

			// The menu always sits directly above the popup button, so its bottom edge is the
			// button's Y.
			this.Location = new Point(this.PopupButtonLocation.X + offset,
				this.PopupButtonLocation.Y - this.Height);
		}
		#endregion Methods 

		#region Properties (9) 

		public Point PopupButtonLocation
		{
			get { return _PopupButtonLocation; }
			set
			{
				if(_PopupButtonLocation != value)
				{
					_PopupButtonLocation = value;
					OnResize(EventArgs.Empty);
				}
			}
		}

		public Font HotKeyFont
		{
			get { return _HotKeyFont; }
			set
			{
				if(!object.Equals(value, _HotKeyFont))
				{
					_HotKeyFont = value;
				}
			}
		}

		public Size MenuItemSize
		{
			get { return _MenuItemSize; }
			set
			{
				if(_MenuItemSize != value)
				{
					_MenuItemSize = value; 
				}
			}
		}//eom

		public Color SelectedBackColor
		{
			get { return _SelectedBackColor; }
			set
			{
				if(_SelectedBackColor != value)
				{
					_SelectedBackColor = value;
					// Only buttons that already exist are updated. Buttons created in Show take
					// the stored colours.
					foreach(Control control in WinFormUtils.GetAllControls(this))
					{
						if(control is FlexButton)
							((FlexButton)control).SelectedBackColor = _SelectedBackColor;
					}
				}
			}
		}//eom

		public Color SelectedForeColor
		{
			get { return _SelectedForeColor; }
			set
			{
				if(_SelectedForeColor != value)
				{
					_SelectedForeColor = value;
					foreach(Control control in WinFormUtils.GetAllControls(this))
					{
						if(control is FlexButton)
							((FlexButton)control).SelectedForeColor = _SelectedForeColor;
					}
				}
			}
		}//eom

		public string TranslateServiceName
		{
			get { return winFormTranslator.TranslateServiceName; }
			set
			{
				// The current service name must be non-null, or Equals throws.
				if(!winFormTranslator.TranslateServiceName.Equals(value))
				{
					winFormTranslator.TranslateServiceName = value;
				}
			}
		}//eom

		/// <summary>
		/// determines the border width of the FlexPanel around the menu buttons
		/// </summary>
		[DefaultValue(0)]
		public int Borderwidth
		{
			get { return flexPanelMain.BorderWidth; }
			set 
			{ 
				if(flexPanelMain.BorderWidth != value)
					flexPanelMain.BorderWidth = value;
			}
		}//eom

		/// <summary>
		/// determines the spacing of the FlexPanel around the menu buttons
		/// </summary>
		[DefaultValue(0)]
		public int Spacing
		{
			get { return flexPanelMain.Spacing; }
			set
			{
				if(flexPanelMain.Spacing != value)
					flexPanelMain.Spacing = value;
			}
		}//eom

		public NavigationController NavigationController
		{
			get { return _NavigationController; }
			set { _NavigationController = value; }
		}//eom

		private bool isAllowed(NavNode navNode)
		{
			bool allowed = true;
			int accessRight = 0;
			try
			{
				// A missing or unparsable AccessLevel counts as level 0.
				accessRight = int.Parse(
					navNode.Properties.GetProperty("AccessLevel", "0"));
			}
			catch { }
			if(!MF.Services.PmDataViewForSetup.RequestAccess(accessRight, false))
			{
				allowed = false;
			}//fi
			// Any value other than exactly "false" leaves the entry enabled.
			if(navNode.Properties.GetProperty("Enabled", "true") == "false")
			{
				allowed = false;
			}
			return allowed;
		}
		#endregion Properties 

		#region Methods (2) 

		/// <summary>
		/// Show the MatrixTouchPopupMenu
		/// </summary>
		public void Show(Control parent, NavNode[] nodes, int ColumnCount, Rectangle clientRectangle, 
			string baseDirectory, bool bTouchPopupMenuState)
		{
			bool addParentNode = true;

			try
			{
				// If nodes is empty or has no parent node, the exception is swallowed and the menu
				// is still built. If the parent entry is not allowed, nothing is rebuilt or shown.
				addParentNode = isAllowed(nodes[0].ParentNode);
			}
			catch
			{}//end catch

			#region evaluate allowed state for all nodes
			foreach(NavNode node in nodes)
			{
				if(isAllowed(node))
					break;
			}
			
			#endregion evaluate allowed state for all nodes
			
			// OnResize reads this value even when the menu is not rebuilt below.
			nColumnCount = ColumnCount;

			if(addParentNode)
			{
				this.parent = parent;
				this.clientRectangle = clientRectangle;
				this.baseDirectory = baseDirectory;
				nColumnCount = ColumnCount;
				// Rows are counted from all nodes, hidden ones included, and ColumnCount must be
				// above zero. Example: 7 nodes in 3 columns give 2 full rows plus 1 partial row,
				// so 3 rows, and with 60-pixel items the height is min(180,
				// clientRectangle.Height).
				nRowCount = nodes.Length / nColumnCount;
				if((nodes.Length%nColumnCount) > 0) 
					nRowCount++;	// For possible missing final row

				this.Width = MenuItemSize.Width * nColumnCount;
				this.Height = System.Math.Min(MenuItemSize.Height * nRowCount, 
					clientRectangle.Height);

				// Setting Width and Height raises OnResize only when the size changes, so this
				// call also repositions a menu of unchanged size.
				// Under Mono a move made by OnResize while the size is being set is undone by that
				// size change (the window stays put, Location already holds the new place); taking
				// the bounds back from the window lets the call below move it.
				UpdateBounds();
				OnResize(EventArgs.Empty);												// Correct location of menu can only be calculated here!

				PrepareFlexButtonsForDispose();
				winFormTranslator.DeInit();             // Deinit is IMPORTANT!!! Not only for perfornace, due to later problems with translator
				flexPanelMain.ControlsClear();			
				flexPanelMain.ColumnCount = nColumnCount;
				flexPanelMain.RowCount = nRowCount;

				List<FlexButton> buttons = new List<FlexButton>();

				foreach(NavNode node in nodes)
				{
					// Only the exact value "false" hides an entry. A hidden entry gets no button
					// but still takes up a row slot.
					if(!node.Properties.GetProperty("Visible", "true").Equals("false"))
					{
						FlexButton newButton = new FlexButton();

						newButton.Name = "MatrixTouchPopupMenu_" + node.FullNavId; // for debugging purposes (remote)

						node.FlexButton = newButton;

						// When this service flag is set, buttons keep their own colours, and the
						// Selected colours are not applied here.
						if(!MF.Services.TaskBarButtonsLikeFlexButtons)
						{
							newButton.BackColor = this.BackColor;
							newButton.ForeColor = this.ForeColor;
							newButton.SelectedBackColor = _SelectedBackColor;
							newButton.SelectedForeColor = _SelectedForeColor;
						}

						newButton.Font = this.Font;
						newButton.NumberFont = this.HotKeyFont;
						newButton.UseImageAreaForText = true;						// Automatic in FlexButton-classes
						newButton.WordWrap = true;
						newButton.Text = node.Text;

						// NonTranslatable takes precedence, so its text replacements are never
						// applied.
						if(node.GetProperty("NonTranslatable") == "true")
						{
							winFormTranslator.SetTranslate(newButton, false);
						}
						else if(node.TextReplacements.Count >= 1)
						{
							winFormTranslator.SetTextReplacements(
								newButton, node.TextReplacements.ToString());
						}
						//fi
						
						newButton.Tag = node;
						newButton.Click +=new EventHandler(popupButton_click);
						newButton.Enabled = node.Properties.GetProperty("Enabled", "true") != "false";
						
						// This also applies the AccessLevel check, on top of the plain Enabled
						// property.
						if(!isAllowed(node))
						{
							newButton.Enabled = false;
						}

						newButton.HotKey = node.Properties.GetProperty("HotKey", "");

						// ensure some image is set
						if(node.Image == null)
						{
							try
							{
								string sImagePath = node.Properties["Image"];
								if (sImagePath != null && sImagePath != "")
								{
									Bitmap bmp = (Bitmap)MF.Services.GetDesignSpecificImage(sImagePath);
									if (bmp != null)
									{
										node.Image=bmp;
									}
									else
									{
										// A 1x1 bitmap marks a failed load, so later Show calls do
										// not try to load the image again.
										node.Image = new Bitmap(1, 1);
									}
								}
							}
							catch (Exception)
							{
								node.Image = new Bitmap(1, 1);
							}
						}

						// The width check skips the 1x1 placeholder, so such a button shows only
						// its text.
						if(node.Image != null && node.Image.Width > 1)
							newButton.Image = node.Image;						// all images should be preloaded!

						buttons.Add(newButton);
					}
						//fi
				}//rof
				flexPanelMain.ControlsAddRange(buttons.ToArray());
				
				flexPanelMain.PerformLayout();

				// Translation is started once for the control's lifetime. Later Show calls only
				// DeInit and refill the panel.
				if(!translationStarted)
				{
					winFormTranslator.StartTranslate();
					translationStarted = true;
				}
		 
				try
				{
					this.Visible = true;
				}
				catch(Exception exc)
				{
					Debug.WriteLine(exc.Message);
					// ignore, happens occasionally if tried to show before visible or something
				}
			}
		}//eom

		/// <summary>
		/// Inserted while debugging an inexplicable bug 
		/// with the FlexButton-Images.
		/// </summary>
		private void PrepareFlexButtonsForDispose()
		{
			for (int i = flexPanelMain.Controls.Count - 1; i >= 0; i--)
			{
				Control control = flexPanelMain.Controls[i];
				FlexButton button=control as FlexButton;
				if(button!=null)
				{
					// The handler is detached so that a removed button can no longer raise
					// Selected.
					button.Click        -=new EventHandler(popupButton_click);	
					// This undoes the SetTranslate(false) set for NonTranslatable entries, before
					// the button is dropped.
					winFormTranslator.SetTranslate(button,true);
					button.Tag = null;
					button.Image=null;
					button.ImageList=null;
					button.Dispose();
					flexPanelMain.ControlsRemove(button);
				}
			}
		}//eom
		#endregion

		/// <summary>
		/// Do looks/behaviour for modal popups
		/// </summary>
		public bool Modal
		{
			[DebuggerStepThrough]
			get { return _Modal; }
			set
			{
				if(value != _Modal)
				{
					_Modal = value;
					foreach(Control control in this.flexPanelMain.Controls)
					{
						FlexButton menuButton = control as FlexButton;
						if(menuButton != null)
						{
							NavNode tag = menuButton.Tag as NavNode;
							if(tag != null)
							{
								bool enabled = 
									(tag.Properties.GetProperty("Enabled", "true") != "false") && isAllowed(tag);
								bool disabledWhileModal = 
									(tag.Properties.GetProperty("DisabledIfModal", "true") != "false");
								// DisabledIfModal defaults to true, so an entry without it is
								// disabled while Modal is set. This only updates buttons that
								// already exist.
								menuButton.Enabled = enabled && !(_Modal && disabledWhileModal);
							}
						}
					}
				}
			}
		}//eom

		protected void performButtonClick(FlexButton popupButton)
		{
			// Tag holds the NavNode that Show assigned, and its FullNavId is the value reported.
			NavNode tag = (NavNode)popupButton.Tag;
			// Matrixcontrol raises event, which is connected to navigationcontroller.PerformClick
			OnSelected(new StringEventArgs(tag.FullNavId));
		}//eom

		private void popupButton_click(object sender, EventArgs e)
		{
			FlexButton popupButton = (FlexButton)sender;
			performButtonClick(popupButton);
		}//eom
	} // eoc
}//eons
