using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// Edits the values of a NameValueList within a PropertyGrid.
	/// </summary>
	public class NameValueGrid : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PropertyGrid propertyGrid;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// This list is created here and the getter has no setter, so the change handler attached
		/// in the constructor always stays on the same instance.
		/// </summary>
		private de.dordato.util.NameValueList _NameValueList = new de.dordato.util.NameValueList();

		private PropertyBag _PropertyBag = new PropertyBag();

		private bool bValueChangingByUser = false;

		public NameValueGrid()
		{
			InitializeComponent();

			//Events
			_NameValueList.ValueChanged+=new EventHandler(_NameValueList_ValueChanged);

			//Setup internal PropertyBag footprint
			propertyGrid.SelectedObject = _PropertyBag;
			// The bag holds only property names; values are read from and written to NameValueList
			// through these handlers.
			_PropertyBag.GetValue+=new PropertySpecEventHandler(_PropertyBag_GetValue);
			_PropertyBag.SetValue+=new PropertySpecEventHandler(_PropertyBag_SetValue);
		}

		/// <summary> 
		/// Required designer method. 
		/// </summary>
		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.HelpVisible = false;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGrid.Size = new System.Drawing.Size(320, 192);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// NameValueGrid
			// 
			this.Controls.Add(this.propertyGrid);
			this.Name = "NameValueGrid";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The NameValueList, which's values can be changed within this control.
		/// You can create, update and rename pairs. But you cannot remove pairs
		/// right now.
		/// </summary>
		[Browsable(false)]
		public de.dordato.util.NameValueList NameValueList
		{
			[DebuggerStepThrough]
			get
			{
				return _NameValueList;
			}
		}

		/// <summary>
		/// The inner PropertyGrid control for advanced configuration.
		/// </summary>
		[Browsable(false)]
		public System.Windows.Forms.PropertyGrid PropertyGrid
		{
			get
			{
				return propertyGrid;
			}
		}

		/// <summary>
		/// Occures, when the user changes the value within this control.
		/// You need to poll the <see cref="NameValueList"/> for it's changes.
		/// EventHandler will ever be called in UI thread.
		/// Usage: <c>NameValueGrid1.ValueChanged += new EventHandler(connectTo_ValueChanged);</c>
		///        <code>
		/// private void connectTo_ValueChanged(object sender, EventArgs e)
		/// {
		/// 	//Change display control
		/// 	webBrowser1.Url = new Uri(NameValueGrid1.NameValueList["NAV_Url"]);
		/// }
		///        </code>
		/// </summary>
		public event System.EventHandler ValueChangedByUser;

		/// <summary>Raise <see cref="ValueChangedByUser"/> event.</summary>
		/// <param name="e">EventArgument</param>
		protected virtual void OnValueChangedByUser(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(ValueChangedByUser, this, e);
		}

		/// <summary>
		/// Changes from outside rebuild the grid's property list from all keys; changes the grid
		/// makes itself are skipped by the flag, so editing does not rebuild the list under the
		/// grid.
		/// </summary>
		private void _NameValueList_ValueChanged(object sender, EventArgs e)
		{
			// This handler runs only for changes not made by the grid, so ValueChangedByUser is
			// raised only from grid edits.
			if(bValueChangingByUser == false)
			{
				//Refresh internal PropertyBag footprint
				_PropertyBag.Properties.Clear();
				foreach(string k in NameValueList.AllKeys)
				{
					_PropertyBag.Properties.Add(new PropertySpec(k, typeof(string)));
				}
				//And notify
				propertyGrid.Refresh();
			}
		}

		private void _PropertyBag_GetValue(object sender, PropertySpecEventArgs e)
		{
			string k = e.Property.Name;
			e.Value = NameValueList[k];
		}

		private void _PropertyBag_SetValue(object sender, PropertySpecEventArgs e)
		{
			string k = e.Property.Name;
			// The flag is set only around the write; if the assignment throws it stays true and
			// later outside changes no longer refresh the grid.
			bValueChangingByUser = true;
			// Every edited value is stored as text through ToString, matching the string type
			// given to each PropertySpec.
			NameValueList[k] = e.Value.ToString();
			bValueChangingByUser = false;

			//Notifiy
			OnValueChangedByUser(EventArgs.Empty);
		}
	}
}
