/*
 * Shows one touch task button for each child of NavNode, laid out in a FlexPanel as a row or a
 * column. InitVisualControls builds the buttons from node properties and from MatrixTaskBar
 * properties looked up by FullNavId. Clicking a button that has visible children opens a
 * MatrixMenu for it. Otherwise the node's FullNavId goes to the shared MatrixTaskBar. Choosing a
 * menu item stores its NavId as RadioValue on the enclosing RadioGroup, and RefreshRadioValue then
 * puts an extra button on the main form directly above the group's task button. NavNode must be
 * set and InitVisualControls called before clicks, hotkeys or bounds lookups, since these read
 * taskButtons.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using de.dordato.winforms;
using de.dordato.util;

namespace de.dordato.framework.matrix
{
	[ToolboxItem(false)]
	public class MatrixTouchPopupTaskBar : System.Windows.Forms.UserControl
	{
		#region Variablen
		
		/// <summary>
		/// One button per child of NavNode, index-aligned with Nodes and including hidden children;
		/// null until InitVisualControls has run.
		/// </summary>
		private FlexButton[] taskButtons;
		private de.dordato.winforms.FlexPanel panelTaskButtons;
		/// <summary>
		/// The three designer buttons are placeholders; InitVisualControls clears the panel's
		/// controls, which takes them out of the layout.
		/// </summary>
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.ComponentModel.IContainer components;
		private Color _SelectedBackColor;
		private Color _SelectedForeColor;

		/// <summary>
		/// Maps a RadioGroup's FullNavId to the MatrixMenu last opened for it; ShowMenu disposes
		/// and replaces the entry on every popup, and the TranslateServiceName and MenuItemSize
		/// setters push their values to each cached menu.
		/// </summary>
		private System.Collections.Hashtable htMenusByFullNavId = new System.Collections.Hashtable();
		private NavNode _NavNode = null;
		private bool _AlignVertically = false;
		private string _TranslateServiceName = "";
		/// <summary>
		/// Maps a RadioGroup's FullNavId to its value button on the main form; RefreshRadioValue
		/// removes the old entry before adding a new one, so each group has at most one.
		/// </summary>
		private System.Collections.Hashtable htRadioValueButtons = new Hashtable();
		/// <summary>
		/// Set while taskButton_Click runs and reset at its end, so a nested click from the same
		/// button during that time is ignored.
		/// </summary>
		private FlexButton sendingButton = null;
		private int _MenuXOffset = 8;
		/// <summary>
		/// When this is null, PopupPreviousMenuItem falls back to the first task button that has
		/// visible children.
		/// </summary>
		private NavNode previousMenuItem = null;
		/// <summary>
		/// Both services are read in field initializers, so MF.Services must be set up before this
		/// control is constructed.
		/// </summary>
		private NavigationController navigationController = MF.Services.NavigationController;
		private MatrixTaskBar matrixTaskBar = MF.Services.MatrixTaskBar;
		private bool _InvertSelectedTaskButton = false;
		private Font _MenuTextFont = null;
		private Font _MenuHotKeyFont = null;
		private Font _TaskButtonHotKeyFont = null;
		/// <summary>
		/// Used both as the task button size in InitVisualControls and as the item size of every
		/// popup menu.
		/// </summary>
		private Size _MenuItemSize = new Size(240, 60);
		private string fullPathResourceDirectory = "";

		#endregion //Variablen
		#region Konstruktoren, Destruktoren

		public MatrixTouchPopupTaskBar()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();

			// Pushes the inherited colors onto any FlexButtons already in the control tree, the
			// same way a later color change does.
			OnBackColorChanged(new System.EventArgs());
			OnForeColorChanged(new System.EventArgs());
		}
		
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Task buttons are unhooked and disposed before the base class disposes the child
				// controls.
				PrepareFlexButtonsForDispose();
				TranslateServiceName = null;
				// Value buttons live in the main form's Controls, not in this control, so they
				// must be removed from there explicitly; the empty catch keeps one failure from
				// stopping the rest.
				foreach(FlexButton button in htRadioValueButtons.Values)
				{
					try
					{
						MF.Services.FormMain.Controls.Remove(button);
						button.Dispose();
					} catch {}
				}

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private void PrepareFlexButtonsForDispose ()
		{
			if (taskButtons != null)
			{
				foreach(FlexButton button in taskButtons)
				{
					if(button != null)
					{
						// alle Callbacks defintiv deregistrieren (wichtig bei Instrumenten-
						// steuerung).
						button.Click -= new EventHandler(taskButton_Click);
						button.LocationChanged -= new EventHandler(taskButton_LocationChanged);
						button.SizeChanged -= new EventHandler(taskButton_SizeChanged);
						button.Dispose();
					}
				}
			}
		}
		

		#endregion //Konstruktoren, Destruktoren
		#region Eigenschaften

		[Browsable(false)]
		public NavNode NavNode
		{
			get
			{
				return _NavNode;
			}
			set
			{
				// Only stores the reference; existing buttons are not rebuilt until
				// InitVisualControls is called again.
				if ((object)value != (object)_NavNode)
				{
					_NavNode = value;
				}
			}
		}

		public bool AlignVertically
		{
			get
			{
				return _AlignVertically;
			}
			set
			{
				if (_AlignVertically != value)
				{
					_AlignVertically = value;
					// OnResize switches the panel between a single column and a single row and
					// recomputes the size constraints.
					OnResize(EventArgs.Empty);
				}
			}
		}

		public string TranslateServiceName
		{
			get
			{
				return _TranslateServiceName;
			}
			set
			{
				if (!_TranslateServiceName.Equals(value))
				{
					_TranslateServiceName = value;
					foreach (MatrixMenu menu in htMenusByFullNavId.Values)
					{
						menu.TranslateServiceName = _TranslateServiceName;
					}
				}
			}
		}

		[Browsable(false)]
		public NavNode[] Nodes
		{
			get
			{
				// Reads through NavNode, so NavNode must be set before Nodes or InitVisualControls
				// is used.
				return NavNode.ChildNodes;
			}
		}

		public FlexButton[] TaskButtons
		{
			get
			{
				return taskButtons;
			}
		}

		#endregion //Eigenschaften
		#region Private instanzbezogene Methoden
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MatrixTouchPopupTaskBar));
			this.panelTaskButtons = new de.dordato.winforms.FlexPanel();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.panelTaskButtons)).BeginInit();
			this.panelTaskButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTaskButtons
			// 
			this.panelTaskButtons.BorderWidth = 2;
			this.panelTaskButtons.ColumnCount = 4;
			this.panelTaskButtons.Controls.Add(this.button3);
			this.panelTaskButtons.Controls.Add(this.button2);
			this.panelTaskButtons.Controls.Add(this.button1);
			this.panelTaskButtons.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelTaskButtons.HideColumns = 0;
			this.panelTaskButtons.HideRows = 0;
			this.panelTaskButtons.HorizontalConstraints = "";
			this.panelTaskButtons.Location = new System.Drawing.Point(0, 0);
			this.panelTaskButtons.Name = "panelTaskButtons";
			this.panelTaskButtons.RowCount = 1;
			this.panelTaskButtons.Size = new System.Drawing.Size(704, 64);
			this.panelTaskButtons.Spacing = 2;
			this.panelTaskButtons.TabIndex = 0;
			this.panelTaskButtons.VerticalConstraints = "";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(2, 2);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(173, 60);
			this.button3.TabIndex = 3;
			this.button3.Text = "Task 1";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(177, 2);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(174, 60);
			this.button2.TabIndex = 2;
			this.button2.Text = "Task 2";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(353, 2);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(173, 60);
			this.button1.TabIndex = 1;
			this.button1.Text = "Task 3";
			// 
			// MatrixTouchPopupTaskBar
			// 
			this.Controls.Add(this.panelTaskButtons);
			this.Name = "MatrixTouchPopupTaskBar";
			this.Size = new System.Drawing.Size(816, 64);
			((System.ComponentModel.ISupportInitialize)(this.panelTaskButtons)).EndInit();
			this.panelTaskButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Find the Id value of a element (NavId)
		/// </summary>
		/// <param name="xmlNode">The node to find</param>
		/// <returns>The value of the node</returns>
		private static string GetIdFromXmlNode(XmlNode xmlNode)
		{
			// Falls back to the element name. A missing NavId attribute makes the indexer return
			// null, and the resulting exception is swallowed. Example: <Item NavId="x"/> gives
			// "x", and <Item/> gives "Item".
			string id = xmlNode.Name;
			try
			{
				id = xmlNode.Attributes["NavId"].Value;
			}
			catch (Exception)
			{
			}
			return id;
		}

		/// <summary>
		/// Get the text of a node, the Text attribute has priority
		/// </summary>
		/// <param name="xmlNode">An XML node</param>
		/// <returns>The text of the node</returns>
		private static string GetTextFromXmlNode(XmlNode xmlNode)
		{
			// Each attribute that exists overwrites the previous value, so the priority is Text,
			// then NavId, then HotKey, then the element name. Example: HotKey="F1" NavId="save"
			// gives "save".
			string text = xmlNode.Name;
			try
			{
				text = xmlNode.Attributes["HotKey"].Value;
			}
			catch (Exception)
			{
			}
			try
			{
				text = xmlNode.Attributes["NavId"].Value;
			}
			catch (Exception)
			{
			}
			try
			{
				text = xmlNode.Attributes["Text"].Value;
			}
			catch (Exception)
			{
			}
			return text;
		}

		/// <summary>
		/// Always removes the group's previous value button. It builds a new one only if
		/// DisplayRadioValue is not "false", RadioValue names an existing child, and the group's
		/// task button and its parent are both visible.
		/// </summary>
		private void RefreshRadioValue(NavNode navNodeRadioGroup)
		{
			FlexButton oldRadioValueButton = (FlexButton)htRadioValueButtons[navNodeRadioGroup.FullNavId];
			if(oldRadioValueButton != null)
			{
				MF.Services.FormMain.Controls.Remove(oldRadioValueButton);
				htRadioValueButtons.Remove(navNodeRadioGroup.FullNavId);
				oldRadioValueButton.Dispose();
			}
			
			// Any value other than "false", including an empty one, shows the value button.
			if(navNodeRadioGroup.GetProperty("DisplayRadioValue") != "false")
			{
				string sRadioValueNavId = navNodeRadioGroup.GetProperty("RadioValue");
				if(sRadioValueNavId != "")
				{
					// RadioValue holds a NavId relative to the group, so it is resolved with a
					// "./" path.
					NavNode navNodeRadioValue = navNodeRadioGroup.GetChildNode("./" + sRadioValueNavId);
					FlexButton fbRadioGroup = navNodeRadioGroup.FlexButton;
					if(fbRadioGroup != null && navNodeRadioValue != null && fbRadioGroup.Visible && fbRadioGroup.Parent != null && fbRadioGroup.Parent.Visible)
					{
						oldRadioValueButton = new FlexButton();
						htRadioValueButtons[navNodeRadioGroup.FullNavId] = oldRadioValueButton;
						// From now on the value node's FlexButton refers to this popup button, not
						// to a task button.
						navNodeRadioValue.FlexButton = oldRadioValueButton;
						oldRadioValueButton.BackColor = this.BackColor;
						oldRadioValueButton.ForeColor = this.ForeColor;
						oldRadioValueButton.SelectedBackColor = _SelectedBackColor;
						oldRadioValueButton.SelectedForeColor = _SelectedForeColor;
						oldRadioValueButton.Font = MenuTextFont;
						oldRadioValueButton.NumberFont = MenuHotKeyFont;
						oldRadioValueButton.UseImageAreaForText = false;
						oldRadioValueButton.Text = navNodeRadioValue.Text;
						if(navNodeRadioValue.GetProperty("NonTranslatable") == "true")
						{
							MF.Services.FormMain.WinFormTranslator.SetTranslate(oldRadioValueButton, false);
						}
						else if(navNodeRadioValue.TextReplacements.Count >= 1)
						{
							MF.Services.FormMain.WinFormTranslator.SetTextReplacements(
								oldRadioValueButton, navNodeRadioValue.TextReplacements.ToString()
							);
						}
						oldRadioValueButton.Tag = navNodeRadioValue;
						oldRadioValueButton.Enabled = (navNodeRadioValue.Properties.GetProperty("Enabled", "true") != "false");
						oldRadioValueButton.Click += new EventHandler(RadioValueButton_click);
						oldRadioValueButton.HotKey = navNodeRadioValue.Properties.GetProperty("HotKey", "");
	
						// The image is loaded once and cached on the node. A missing design image
						// or a load error stores a 1x1 bitmap, so the lookup is not repeated.
						if (navNodeRadioValue.Image == null)
						{
							try
							{
								string sImagePath = navNodeRadioValue.Properties["Image"];
								if (sImagePath != null && sImagePath != "")
								{
									Image imgDesignSpecific = MF.Services.GetDesignSpecificImage(sImagePath);
									if (imgDesignSpecific != null)
									{
										navNodeRadioValue.Image = imgDesignSpecific;
									}
									else
									{
										navNodeRadioValue.Image = new Bitmap(1,1);
									}
								}
							}
							catch
							{
								navNodeRadioValue.Image = new Bitmap(1,1);
							}
						}
	
						// Width > 1 skips that 1x1 placeholder, so such nodes get a text-only
						// button.
						if(navNodeRadioValue.Image != null && navNodeRadioValue.Image.Width > 1)
						{
							oldRadioValueButton.Image = navNodeRadioValue.Image;
						}
		
						// The value button has the group button's size and sits one button height
						// above it. Example: a group button at screen (100, 700) sized 170x60
						// gives (100, 640) sized 170x60, which is then converted to main-form
						// client coordinates.
						Rectangle newRadioButtonBounds = this.RectangleToScreen(fbRadioGroup.Bounds);
						Rectangle boundsRadioValueButton = new Rectangle(
							newRadioButtonBounds.X, 
							newRadioButtonBounds.Y - newRadioButtonBounds.Height,
							newRadioButtonBounds.Width,
							newRadioButtonBounds.Height
							);
						oldRadioValueButton.Bounds = MF.Services.FormMain.RectangleToClient(boundsRadioValueButton);
						MF.Services.FormMain.Controls.Add(oldRadioValueButton);
						oldRadioValueButton.BringToFront();
					}
				}
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			// Only FlexButtons inside this control are recolored; value buttons on the main form
			// keep the colors they were created with.
			foreach (Control control in WinFormUtils.GetAllControls(this))
			{
				if (control is FlexButton)
				{
					((FlexButton)control).BackColor = this.BackColor;
				}
			}
			base.OnBackColorChanged(e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			foreach (Control control in WinFormUtils.GetAllControls(this))
			{
				if (control is FlexButton)
				{
					((FlexButton)control).ForeColor = this.ForeColor;
				}
			}
			base.OnForeColorChanged(e);
		}

		/// <summary>
		/// Not an override: it is raised only by the SelectedBackColor setter, and only when the
		/// value actually changes.
		/// </summary>
		protected virtual void OnSelectedBackColorChanged(EventArgs e)
		{
			foreach (Control control in WinFormUtils.GetAllControls(this))
			{
				if (control is FlexButton)
				{
					((FlexButton)control).SelectedBackColor = SelectedBackColor;
				}
			}
		}

		protected virtual void OnSelectedForeColorChanged(EventArgs e)
		{
			foreach (Control control in WinFormUtils.GetAllControls(this))
			{
				if (control is FlexButton)
				{
					((FlexButton)control).SelectedForeColor = SelectedForeColor;
				}
			}
		}

		/// <summary>
		/// The panel width follows the client width. The row and column counts are set inside
		/// BeginInit/EndInit, and the constraints are recomputed afterwards because they depend on
		/// the new panel size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			panelTaskButtons.Width = this.ClientSize.Width;
			if (AlignVertically)
			{
				panelTaskButtons.BeginInit();
				panelTaskButtons.RowCount = 0;
				panelTaskButtons.ColumnCount = 1;
				panelTaskButtons.EndInit();
				panelTaskButtons.VerticalConstraints = CreateFlexPanelConstraints();
			}
			else
			{
				panelTaskButtons.BeginInit();
				panelTaskButtons.RowCount = 1;
				panelTaskButtons.ColumnCount = 0;
				panelTaskButtons.EndInit();
				panelTaskButtons.HorizontalConstraints = CreateFlexPanelConstraints();
			}
		}
		
		/// <summary>
		/// Builds one ";"-terminated entry for each FlexButton in the panel, in panel order. An
		/// empty entry means no fixed size; that happens when ButtonWidth is missing, is neither
		/// "1/1" nor "4/3", or gives a width of 0. When the panel width is 0, the button adds no
		/// entry at all.
		/// </summary>
		private string CreateFlexPanelConstraints()
		{
			string val = "";
			foreach (Control control in panelTaskButtons.Controls)
			{
				if (control is FlexButton)
				{
					// Tags of panel FlexButtons always hold the NavNode assigned in
					// InitVisualControls.
					NavNode button = (NavNode)control.Tag;
					//Will make button size dependend on the available height
					string buttonWidth = button.GetProperty("ButtonWidth");
					if (buttonWidth == "")
					{
						val += ";";
					}
					else
					{
						int totalWidth = panelTaskButtons.Width;
						int totalHeight = panelTaskButtons.Height;
						if (totalWidth != 0)
						{
							float width = 0;
							if (buttonWidth == "1/1")
							{
								width = totalHeight;
							}
							else if (buttonWidth == "4/3")
							{
								width = totalHeight*4f/3f;
							}
							if ((int)width == 0)
							{
								val += ";";
							}
							else
							{
								// Converts the width to a percentage of the panel width. Example:
								// height 64 and width 816 with "4/3" gives 85.33 px, and
								// 85.33*100/816 is about 10.46, so the entry is "10.46%;".
								float temp = (width * 100) / totalWidth;
								string s = de.dordato.pm.core.PmConversion.ToString(temp);
								val += s + "%;";
							}
						}
					}
				}
			}
			return val;
		}

		#endregion //Private instanzbezogene Methoden
		#region Menu Callback Methoden

		/// <summary>
		/// e.Data is the chosen item's FullNavId. The code walks up to the nearest RadioGroup
		/// ancestor, records the choice there as RadioValue, redraws the value button and only then
		/// forwards the selection. ShowMenu only opens menus for RadioGroup buttons, which is why
		/// an ancestor is expected.
		/// </summary>
		private void matrixStartMenu_Selected(object sender, StringEventArgs e)
		{
			NavNode navNodeToPopup = navigationController.GetNavNodeByFullNavId(e.Data);
			NavNode navNodeRadioGroup = navNodeToPopup.ParentNode;
			while(navNodeRadioGroup != null && navNodeRadioGroup.NavNodeType != "RadioGroup")
			{
				navNodeRadioGroup = navNodeRadioGroup.ParentNode;
			}
			navNodeRadioGroup.PutProperty("RadioValue", navNodeToPopup.NavId);
			RefreshRadioValue(navNodeRadioGroup);
			matrixTaskBar.OnSelected(e);
		}

		private void matrixPopupMenu_Selected(object sender, StringEventArgs e)
		{
			matrixTaskBar.OnSelected(e);
		}
		
		private void matrixPopupTaskBar_Selected(object sender, StringEventArgs e)
		{
			matrixTaskBar.OnSelected(e);
		}

		#endregion //Menu Callback Methoden







		/// <summary>
		/// Throws unless the button's node is a RadioGroup. Any previous menu for the group is
		/// disposed and a new one is built with the current colors, fonts and size. nodeToShow is
		/// null for the top level, or a submenu node when PopupPreviousMenuItem reopens one.
		/// </summary>
		private void ShowMenu(FlexButton button, NavNode nodeToShow)
		{
			NavNode node = (NavNode)button.Tag;
			if (node.NavNodeType != "RadioGroup")
			{
				throw new ApplicationException("Only task bar elements of type 'RadioGroup' are allowed in a PopupTaskBar.\r\n"
					+ "Element '"
					+ node.FullNavId
					+ "' is of type '"
					+ node.NavNodeType
					+ "'.");
			}

			if (node.ChildNodes.Length != 0)
			{
				Point popupPoint = button.Location;
				// Keeps the menu inside this control horizontally. Example: width 816, item width
				// 240 and a button at x 700 gives 940 > 816, so x becomes 816 - 240 - 10 = 566.
				if (popupPoint.X + MenuItemSize.Width > this.Width)
				{
					popupPoint.X = this.Width - MenuItemSize.Width - 10;
				}
				Point screenPoint = this.PointToScreen(popupPoint);

				MatrixMenu menu = (MatrixMenu)htMenusByFullNavId[node.FullNavId];
				if (menu != null)
				{
					menu.Dispose();
				}
				menu = new MatrixMenu();
				htMenusByFullNavId[node.FullNavId] = menu;

				menu.Selected += new StringEventHandler(matrixStartMenu_Selected);
				menu.TranslateServiceName = TranslateServiceName;
				menu.BackColor = this.BackColor;
				menu.ForeColor = this.ForeColor;
				menu.SelectedBackColor = _SelectedBackColor;
				menu.SelectedForeColor = _SelectedForeColor;
				menu.Font = MenuTextFont;
				menu.HotKeyFont = MenuHotKeyFont;
				menu.MenuItemSize = MenuItemSize;
				menu.SetNodeToShow(nodeToShow);
				menu.XOffset = MenuXOffset;
				// The menu may use the parent form's client area minus this control's height; the
				// top edge is kept and only the height shrinks.
				Rectangle rect = this.ParentForm.ClientRectangle;
				rect.Height -= this.Height;
				menu.Show(button, node.VisibleChildNodes, screenPoint, this.ParentForm.RectangleToScreen(rect), fullPathResourceDirectory, false);
			}
		}

		private void taskButton_Click(object sender, System.EventArgs e)
		{
			// Ignores clicks while MatrixTaskBar is already handling a selection, so a selection
			// cannot start another one.
			if(matrixTaskBar.InOnSelected)
				return;
			FlexButton tb = (FlexButton)sender;
			//0001993 flicker bug!!
			//Try to ignore double click on touch screen because of flickering in the screen caused by unhandled OnPaint message.
			if(sendingButton == tb)
			{
				return;
			}

			sendingButton = tb;
			NavNode node = (NavNode)tb.Tag;
			string xmlNodeName = node.GetProperty("XmlNodeName");
			// Buttons with visible children open their menu and are shown as selected but not
			// pressed; leaf buttons forward their FullNavId as a selection.
			if (node.VisibleChildNodes.Length != 0)
			{
				ShowMenu(tb, null);
				tb.ButtonPressed = false;
				tb.ButtonSelected = true;
			}
			else
			{
				matrixTaskBar.OnSelected(new StringEventArgs(node.FullNavId));
			}
			sendingButton = null;
		}

		/// <summary>
		/// Clicking a value button acts like clicking its group's task button, which reopens the
		/// group's menu. The group's FlexButton is the task button linked in InitVisualControls.
		/// </summary>
		private void RadioValueButton_click(object sender, EventArgs e)
		{
			FlexButton clickedButton = (FlexButton)sender;
			NavNode navNodeRadioValue = (NavNode)clickedButton.Tag;

			NavNode navNodeRadioGroup = navNodeRadioValue.ParentNode;
			while(navNodeRadioGroup != null && navNodeRadioGroup.NavNodeType != "RadioGroup")
			{
				navNodeRadioGroup = navNodeRadioGroup.ParentNode;
			}
			taskButton_Click(navNodeRadioGroup.FlexButton, EventArgs.Empty);
		}

		/// <summary>
		/// Keys arriving at the parent form and at this control take the same path through
		/// PerformKeyDown and PerformKeyUp.
		/// </summary>
		private void parentForm_KeyDown (object sender, KeyEventArgs e)
		{
			PerformKeyDown(e);
		}

		private void parentForm_KeyUp (object sender, KeyEventArgs e)
		{
			PerformKeyUp(e);
		}

		protected override void OnKeyDown (KeyEventArgs e)
		{
			PerformKeyDown(e);
		}

		protected override void OnKeyUp (KeyEventArgs e)
		{
			PerformKeyUp(e);
		}

		public int MenuXOffset
		{
			get
			{
				return _MenuXOffset;
			}
			set
			{
				if (_MenuXOffset != value)
				{
					_MenuXOffset = value;
				}
			}
		}

		/// <summary>
		/// Starts at the previous item's parent and checks each ancestor above it against the task
		/// buttons' nodes; the first match reopens that button's menu at the parent's level. Any
		/// exception is swallowed, and, like a miss, leads to the fallback below.
		/// </summary>
		private void PopupPreviousMenuItem()
		{
			if (previousMenuItem != null)
			{
				try
				{
					NavNode parentNode = previousMenuItem.ParentNode;
					NavNode iteratorNode = parentNode;
					// find task button
					while (iteratorNode.ParentNode != null)
					{
						iteratorNode = iteratorNode.ParentNode;
						foreach (FlexButton tb in taskButtons)
						{
							if (tb.Tag.Equals(iteratorNode))
							{
								ShowMenu(tb, parentNode);
								return;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// fallback: popup first tasks bar menu
			foreach (FlexButton tb in taskButtons)
			{
				NavNode node = (NavNode)tb.Tag;
				if (node.VisibleChildNodes.Length != 0)
				{
					ShowMenu(tb, null);
					break;
				}
			}
		}


		public void PerformKeyDown (KeyEventArgs e)
		{
			// Any key press counts as user activity and restarts the logon timeout.
			MF.Services.UserManager.UserReTriggerLogOnTime();
			bool inputActive = navigationController.IsTouchInputActive() || navigationController.NavOperatableIsEditing();
			// Masking with Keys.KeyCode drops the modifiers, so Shift+F1 matches the same hotkey
			// as F1.
			string sHotKey = MatrixTaskBar.GetHotKeyFromKeyData(e.KeyData & Keys.KeyCode);
			foreach (FlexButton tb in taskButtons)
			{
				if (sHotKey.Equals(tb.HotKey))
				{
					// While touch input or editing is active, the button is not pressed, but the
					// key is still marked handled.
					if(!inputActive)
					{
						tb.PerformMouseDown();
					}
					e.Handled = true;
					break;
				}
			}
			// Calls the base implementation directly, because calling OnKeyDown would loop back
			// into PerformKeyDown through this class's override.
			base.OnKeyDown(e);
		}

		public void PerformKeyUp (KeyEventArgs e)
		{
			// Unlike key down, no input-active check is made, so a matching button always gets its
			// mouse-up.
			string sHotKey = MatrixTaskBar.GetHotKeyFromKeyData(e.KeyData & Keys.KeyCode);
			foreach (FlexButton tb in taskButtons)
			{
				if (sHotKey.Equals(tb.HotKey))
				{
					tb.PerformMouseUp();
					e.Handled = true;
					break;
				}
			}
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Rebuilds all task buttons. First the panel is cleared, then the old buttons are unhooked
		/// and disposed, then the nodes' links to them are cleared. After that one new button is
		/// built per child node, and finally the layout constraints are recomputed.
		/// </summary>
		public void InitVisualControls()
		{
			panelTaskButtons.Controls.Clear();
			
			PrepareFlexButtonsForDispose();
	
			if(taskButtons != null)
			{
				foreach(NavNode node in Nodes)
				{
					node.FlexButton = null;
				}
			}
			
			taskButtons = new FlexButton[Nodes.Length];
			panelTaskButtons.ColumnCount = 0;
			panelTaskButtons.SuspendLayout();
			int i = 0;
			bool[] isRadioButton = new bool[Nodes.Length];
			foreach (NavNode navChildNode in Nodes)
			{
				NavNode childNode = navChildNode;
				string xmlNodeName = childNode.GetProperty("XmlNodeName");

				FlexButton taskButton = new FlexButton();
				childNode.FlexButton = taskButton;
				taskButton.Size = MenuItemSize;
				taskButton.NumberFont = TaskButtonHotKeyFont;

				try
				{
					string hotKey = childNode.Properties["HotKey"];
					if (hotKey != null)
					{
						taskButton.HotKey = hotKey;
					}
				}
				catch (Exception)
				{
				}

				string id = childNode.FullNavId;
				taskButton.Tag = childNode;
				// The text is translated once here with the general translate service;
				// TranslateServiceName only reaches the popup menus.
				taskButton.Text = MF.Services.TranslateServiceGeneral.Translate(childNode.Text, childNode.TextReplacements);
				
				try
				{
					if(childNode != null)
					{
						string imagePath = matrixTaskBar.GetProperty(childNode.FullNavId, "Image");
						if (imagePath != null && imagePath != "")
						{
							Image imgDesignSpecific = MF.Services.GetDesignSpecificImage(imagePath);
							if (imgDesignSpecific != null)
							{
								taskButton.Image = imgDesignSpecific;
							}
						}
					}

				}
				catch (Exception)
				{
				}
				try
				{
					if (childNode == null)
					{
						taskButton.Enabled = false;
					}
					else
					{
						string enabledAttribute = matrixTaskBar.GetProperty(childNode.FullNavId, "Enabled");
						// Any value except "false" (case-insensitive) enables the button; if the
						// lookup throws, the button keeps its default Enabled state.
						taskButton.Enabled = !enabledAttribute.ToLower().Equals("false");
					}
				}
				catch (Exception)
				{
				}
					
				string logSortProp = childNode.GetPropertyInherited("TaskButtonDisplayHotKeys");
				// Tri-state setting: "true" turns it on, an empty value takes the MatrixTaskBar
				// default, and any other value turns it off. Example: "false" turns it off
				// whatever the global setting is.
				taskButton.DisplayHotKey = (logSortProp == "true" || (logSortProp == "" && matrixTaskBar.DisplayHotKeys));

				string logLockProp = childNode.GetPropertyInherited("TaskButtonWordWrap");
				taskButton.WordWrap = (logLockProp == "true" || (logLockProp == "" && matrixTaskBar.TaskButtonWordWrap));

				Color backColor = this.BackColor;
				try
				{
					if(childNode != null)
					{
						string backColorAttribute = matrixTaskBar.GetProperty(childNode.FullNavId, "BackColor");
						if (backColorAttribute != null && backColorAttribute != "")
						{
							backColor = WinFormUtils.GetColorFromString(backColorAttribute);
						}
					}
				}
				catch
				{
				}
				Color foreColor = this.ForeColor;
				try
				{
					if(childNode != null)
					{
						string foreColorAttribute = matrixTaskBar.GetProperty(childNode.FullNavId, "ForeColor");
						if (foreColorAttribute != null && foreColorAttribute != "")
						{
							foreColor = WinFormUtils.GetColorFromString(foreColorAttribute);
						}
					}
				}
				catch
				{
				}
				taskButton.BackColor = backColor;
				taskButton.ForeColor = foreColor;
				taskButton.SelectedBackColor = SelectedBackColor;
				taskButton.SelectedForeColor = SelectedForeColor;

				taskButton.Click += new EventHandler(taskButton_Click);
				taskButton.LocationChanged += new EventHandler(taskButton_LocationChanged);
				taskButton.SizeChanged += new EventHandler(taskButton_SizeChanged);
				taskButtons[i] = taskButton;
				// Hidden buttons stay in taskButtons, so hotkey handling and bounds lookups still
				// find them, but they are not added to the panel.
				if (!childNode.GetProperty("Visible").Equals("false"))
				{
					if(childNode != null || MF.Services.GetConfigAttribute("UserInterface/HideEmptyTaskButtons", "false") != "true")
					{
						panelTaskButtons.Controls.Add(taskButton);
					}
				}
				if (InvertSelectedTaskButton)
				{
					// Only leaf buttons and TaskButton XML nodes are marked; a button shows as
					// pressed when its node is the current navigation node.
					if (xmlNodeName == "TaskButton" || childNode.VisibleChildNodes.Length < 1)
					{
						NavNode currentNavNode = navigationController.CurrentNode;
						if (currentNavNode != null)
						{
							taskButton.ButtonPressed = (childNode.FullNavId.Equals(currentNavNode.FullNavId));
						}
					}
				}
				i++;
			}
			// Constraints are computed only after the buttons are in the panel, because
			// CreateFlexPanelConstraints reads the panel's controls.
			if (AlignVertically)
			{
				panelTaskButtons.VerticalConstraints = CreateFlexPanelConstraints();
			}
			else
			{
				panelTaskButtons.HorizontalConstraints = CreateFlexPanelConstraints();
			}
			panelTaskButtons.ResumeLayout();
		}
		
		public bool InvertSelectedTaskButton
		{
			get
			{
				return _InvertSelectedTaskButton;
			}
			set
			{
				if (value != _InvertSelectedTaskButton)
				{
					_InvertSelectedTaskButton = value;
				}
			}
		}
		
		/// <summary>
		/// Returns the screen rectangle of the first task button whose node has this FullNavId, or
		/// a fixed 50x50 rectangle at the origin if none matches.
		/// </summary>
		public Rectangle GetTaskButtonBounds(string sFullNavId)
		{
			foreach (FlexButton tb in taskButtons)
			{
				NavNode node = (NavNode)tb.Tag;
				string nodeFullId = node.FullNavId;
				if (nodeFullId == sFullNavId)
				{
					return new Rectangle(tb.PointToScreen(new Point(0,0)), tb.Size);
				}
			}
			return new Rectangle(0,0,50,50);
		}

		/// <summary>
		/// Changes reach the FlexButtons inside this control right away; menus and value buttons
		/// pick up the color when they are next created.
		/// </summary>
		public Color SelectedBackColor
		{
			get
			{
				return _SelectedBackColor;
			}
			set
			{
				if (!value.Equals(_SelectedBackColor))
				{
					_SelectedBackColor = value;
					OnSelectedBackColorChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Passes straight through to the panel's border width.
		/// </summary>
		[DefaultValue(0)]
		public int Borderwidth
		{
			get
			{
				return panelTaskButtons.BorderWidth;
			}
			set
			{
				if (panelTaskButtons.BorderWidth != value)
				{
					panelTaskButtons.BorderWidth = value;
				}
			}
		}

		[DefaultValue(0)]
		public int Spacing
		{
			get
			{
				return panelTaskButtons.Spacing;
			}
			set
			{
				if (panelTaskButtons.Spacing != value)
				{
					panelTaskButtons.Spacing = value;
				}
			}
		}

		/// <summary>
		/// The font is only stored; ShowMenu and RefreshRadioValue apply it when they next create a
		/// menu or value button.
		/// </summary>
		[DefaultValue(null)]
		public Font MenuTextFont
		{
			get
			{
				return _MenuTextFont;
			}
			set
			{
				if (((value == null) && (_MenuTextFont != null)) || ((value != null) && value.Equals(_MenuTextFont) == false))
				{
					_MenuTextFont = value;
				}
			}
		}


		[DefaultValue(null)]
		public Font MenuHotKeyFont
		{
			get
			{
				return _MenuHotKeyFont;
			}
			set
			{
				if (((value == null) && (_MenuHotKeyFont != null)) || ((value != null) && value.Equals(_MenuHotKeyFont) == false))
				{
					_MenuHotKeyFont = value;
				}
			}
		}

		/// <summary>
		/// Applied as the number font of task buttons the next time InitVisualControls runs.
		/// </summary>
		[DefaultValue(null)]
		public Font TaskButtonHotKeyFont
		{
			get
			{
				return _TaskButtonHotKeyFont;
			}
			set
			{
				if (((value == null) && (_TaskButtonHotKeyFont != null)) || ((value != null) && value.Equals(_TaskButtonHotKeyFont) == false))
				{
					_TaskButtonHotKeyFont = value;
				}
			}
		}


		public Color SelectedForeColor
		{
			get
			{
				return _SelectedForeColor;
			}
			set
			{
				if (!value.Equals(_SelectedForeColor))
				{
					_SelectedForeColor = value;
					OnSelectedForeColorChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// No change check is made: every set pushes the size to all cached menus. Task buttons
		/// keep the size they were built with until InitVisualControls runs again.
		/// </summary>
		public Size MenuItemSize
		{
			get
			{
				return _MenuItemSize;
			}
			set
			{
				_MenuItemSize = value;
				foreach (MatrixMenu menu in htMenusByFullNavId.Values)
				{
					menu.MenuItemSize = value;
				}
			}
		}

		/// <summary>
		/// When layout moves or resizes a RadioGroup task button, its value button is rebuilt so it
		/// stays directly above the button.
		/// </summary>
		private void taskButton_Changed (FlexButton button)
		{
			NavNode node = (NavNode)button.Tag;
			if (node.NavNodeType == "RadioGroup")
			{
				RefreshRadioValue(node);
			}
		}

		private void taskButton_LocationChanged (object sender, System.EventArgs e)
		{
			taskButton_Changed((FlexButton)sender);
		}

		private void taskButton_SizeChanged (object sender, System.EventArgs e)
		{
			taskButton_Changed((FlexButton)sender);
		}
	}
}
