/*
 * Shows every object held by a PviCom in a six-column list: number, name, connection description,
 * type, written value and read value. A one-second timer, switched through TimerRefreshActivated,
 * drives the refresh. On each tick it rebuilds the rows when the object count changes, sorts the
 * objects by name and fills only the rows on screen. Each tick also stores how many rows fit on a
 * page, which PviErrObjectsScroll uses to move the selection by pages.
 */
using System.ComponentModel;
using System.Drawing;

namespace de.dordato.pm.winforms
{
	//------------------------------------------------------------------------------
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(PviCom))]
	public class PviDiagObjectList : System.Windows.Forms.UserControl
	{
		PmEdit pmEditTest3;
		private PmListView pmListViewPviObjects;
		private System.Windows.Forms.ColumnHeader columnHeaderNr;
		private System.Windows.Forms.ColumnHeader columnHeaderObjects;
		private System.Windows.Forms.ColumnHeader columnHeaderType;
		private System.Windows.Forms.ColumnHeader columnHeaderSend;
		private System.Windows.Forms.ColumnHeader columnHeaderRecv;
		private System.Windows.Forms.Timer timerRefresh;
		private System.Windows.Forms.ColumnHeader columnHeaderConnDescr;
		private System.ComponentModel.IContainer components;

		private PviCom pviCom = null;
		/// <summary>
		/// Rows moved by a page step; it stays 0 until a tick has measured a visible row, so page
		/// scrolling moves nothing before that.
		/// </summary>
		private int nLinesPerPage = 0;

		//--------------------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		public PviDiagObjectList()
		{
			InitializeComponent();
		}

		//--------------------------------------------------------------------------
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


		//--------------------------------------------------------------------------
		#region Component Designer generated code

		//--------------------------------------------------------------------------
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pmEditTest3 = new de.dordato.pm.winforms.PmEdit();
			this.pmListViewPviObjects = new de.dordato.pm.winforms.PmListView();
			this.columnHeaderNr = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderObjects = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderConnDescr = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSend = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderRecv = new System.Windows.Forms.ColumnHeader();
			this.timerRefresh = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pmEditTest3)).BeginInit();
			this.SuspendLayout();
			// 
			// pmEditTest3
			// 
			this.pmEditTest3.Location = new System.Drawing.Point(0, 0);
			this.pmEditTest3.Name = "pmEditTest3";
			this.pmEditTest3.NavGroupId = "";
			this.pmEditTest3.NavOperator = null;
			this.pmEditTest3.PmAttributes = "";
			this.pmEditTest3.PmDataViewName = "";
			this.pmEditTest3.PmId = "pmEditTest3";
			this.pmEditTest3.PmMiniTouchKeyboardActive = false;
			this.pmEditTest3.PmRowsOffset = 0;
			this.pmEditTest3.ReadOnly = false;
			this.pmEditTest3.Size = new System.Drawing.Size(264, 56);
			this.pmEditTest3.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditTest3.TabIndex = 0;
			// 
			// pmListViewPviObjects
			// 
			this.pmListViewPviObjects.AutoColumnConstraints = "5%;30%;35%;8%;";
			this.pmListViewPviObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                    this.columnHeaderNr,
                    this.columnHeaderObjects,
                    this.columnHeaderConnDescr,
                    this.columnHeaderType,
                    this.columnHeaderSend,
                    this.columnHeaderRecv});
			this.pmListViewPviObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pmListViewPviObjects.ForeColor = System.Drawing.Color.Black;
			this.pmListViewPviObjects.FullRowSelect = true;
			this.pmListViewPviObjects.GridLines = true;
			this.pmListViewPviObjects.Location = new System.Drawing.Point(0, 0);
			this.pmListViewPviObjects.MultiSelect = false;
			this.pmListViewPviObjects.Name = "pmListViewPviObjects";
			this.pmListViewPviObjects.Size = new System.Drawing.Size(592, 344);
			this.pmListViewPviObjects.TabIndex = 1;
			this.pmListViewPviObjects.UseCompatibleStateImageBehavior = false;
			this.pmListViewPviObjects.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderNr
			// 
			this.columnHeaderNr.Text = "Nr";
			this.columnHeaderNr.Width = 29;
			// 
			// columnHeaderObjects
			// 
			this.columnHeaderObjects.Text = "Objekt";
			this.columnHeaderObjects.Width = 176;
			// 
			// columnHeaderConnDescr
			// 
			this.columnHeaderConnDescr.Text = "Conn.-Descr.";
			this.columnHeaderConnDescr.Width = 205;
			// 
			// columnHeaderType
			// 
			this.columnHeaderType.Text = "Typ";
			this.columnHeaderType.Width = 47;
			// 
			// columnHeaderSend
			// 
			this.columnHeaderSend.Text = "Send";
			this.columnHeaderSend.Width = 65;
			// 
			// columnHeaderRecv
			// 
			this.columnHeaderRecv.Text = "Recv";
			this.columnHeaderRecv.Width = 66;
			// 
			// timerRefresh
			// 
			this.timerRefresh.Interval = 1000;
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// PviDiagObjectList
			// 
			this.Controls.Add(this.pmListViewPviObjects);
			this.Name = "PviDiagObjectList";
			this.Size = new System.Drawing.Size(592, 344);
			((System.ComponentModel.ISupportInitialize)(this.pmEditTest3)).EndInit();
			this.ResumeLayout(false);

		}

		//--------------------------------------------------------------------------
		#endregion

		//--------------------------------------------------------------------------
		// Properties
		[Browsable(false)]
		public PviCom PviCom
		{
			get
			{
				return pviCom;
			}
			set
			{
				this.pviCom = value;
			}
		}
		//--------------------------------------------------------------------------
		[Browsable(false)]
		public bool TimerRefreshActivated
		{
			get
			{
				return timerRefresh.Enabled;
			}
			set
			{
				timerRefresh.Enabled = value;
			}
		}
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		/// <summary>
		/// PviErrObjectsScroll
		/// </summary>
		/// <param name="bUpDown"></param>
		/// <param name="bPageLine"></param>
		public void PviErrObjectsScroll (bool bUpDown, bool bPageLine)
		{
			// select first item because of bug in .NET-Framework 1.0
			pmListViewPviObjects.Select ();
			pmListViewPviObjects.Focus ();
			// This throws when the list is empty; the caller must make sure an item exists. With
			// no focused item the first item is taken.
			(pmListViewPviObjects.FocusedItem ?? pmListViewPviObjects.Items[0]).Selected = true;
			
			// bUpDown chooses upward, bPageLine a page instead of one line, and the result is
			// clamped to the first and last item. Example with 25 items and 18 lines per page:
			// page down from 3 goes to 21, from 10 to 24 because 10 > 25 - 1 - 18; page up from 5
			// goes to 0.
			int nSel = pmListViewPviObjects.SelectedItems[0].Index;
			if (bUpDown)
			{
				if (bPageLine)
				{
					if (nSel >= nLinesPerPage )
						nSel -= nLinesPerPage;
					else
						nSel = 0;
				}
				else
				{
					if (nSel != 0)
						nSel -= 1;
				}
			}
			else
			{
				if (bPageLine)
				{
					if (nSel <= pmListViewPviObjects.Items.Count - 1 - nLinesPerPage)
						nSel += nLinesPerPage;
					else
						nSel = pmListViewPviObjects.Items.Count - 1;
				}
				else
				{
					if (nSel != pmListViewPviObjects.Items.Count - 1)
						nSel += 1;
				}
			}
			
			// Focus and selection both move so the next call starts from the new item;
			// EnsureVisible scrolls it into view.
			pmListViewPviObjects.Items[nSel].Focused = true;
			pmListViewPviObjects.Items[nSel].Selected = true;
			pmListViewPviObjects.EnsureVisible (nSel);
			return;
		}

		#region Eventhandler

		//--------------------------------------------------------------------------
		// Eventhandler
		//--------------------------------------------------------------------------
		private void timerRefresh_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Without a PviCom the list is emptied on every tick and nothing else happens.
				if (pviCom == null)
				{	// not initialized
					pmListViewPviObjects.Items.Clear();
					return;
				}
				// PviErrorObjects
				pmListViewPviObjects.BeginUpdate();
				// test objects
				int nObjects = pviCom.htPviObjectsByIdx.Count;
				// Rows are recreated, each with six empty cells, only when the count changes;
				// otherwise existing rows are reused, so a row not rewritten below keeps its last
				// text.
				if (nObjects != pmListViewPviObjects.Items.Count)
				{
					pmListViewPviObjects.Items.Clear();
					while (pmListViewPviObjects.Items.Count < nObjects)
					{
						System.Windows.Forms.ListViewItem listViewItem = new System.Windows.Forms.ListViewItem ();
						listViewItem.SubItems.AddRange (new string[] {"", "", "", "", "", ""});
						pmListViewPviObjects.Items.Add(listViewItem);
					}
				}
				// sort objects by name
				System.Collections.Hashtable htNrAndObjects = new System.Collections.Hashtable();
				// Keyed by ObjectName, so objects sharing a name collapse into one entry and the
				// sorted key list can be shorter than the row count.
				foreach (PviObject pviObject in pviCom.htPviObjectsByIdx.Values)
				{
					htNrAndObjects[pviObject.ObjectName] = pviObject;
				}
				string[] sKeys = new string[ htNrAndObjects.Count ];
				htNrAndObjects.Keys.CopyTo (sKeys, 0);
				System.Array.Sort (sKeys);
				System.Windows.Forms.ListViewItem lvItem = pmListViewPviObjects.TopItem;
				// Under Mono rows added inside BeginUpdate have no bounds until the list is laid out
				// again; they are filled in on the next tick.
				if (lvItem != null && lvItem.Bounds.Height > 0)
				{
					// Only rows from the top visible item to one past the last that fits are
					// filled. Example: client height 344 and row height 17 give 344 / 17 = 20, so
					// nLast = nFirst + 21 and nLinesPerPage = 18.
					int nFirst = lvItem.Index;
					int nLast = nFirst + (pmListViewPviObjects.ClientSize.Height / 
						lvItem.Bounds.Height) + 1;
					nLinesPerPage = nLast - nFirst - 3;
					for (int nCntPviObjects = nFirst; nCntPviObjects <= nLast; nCntPviObjects ++)
					{
						if (nCntPviObjects >= sKeys.Length)
							break;
						PviObject pviObj = (PviObject) htNrAndObjects[sKeys[nCntPviObjects]];
						// A failure on one object is swallowed so the remaining visible rows are
						// still filled.
						try
						{
							System.Windows.Forms.ListViewItem listViewItem = pmListViewPviObjects.Items[nCntPviObjects];
							// Written value: empty for read-only objects, in parentheses until
							// transmitted. Read value: empty for write-only objects, "?" until
							// something has been received.
							string sValWrite = 
								((int)pviObj.AccessMode == (int) PviObject.Access.Read) ? "" :
								pviObj.IsTransmitted ? pviObj.GetValWriteString() :
								"(" + pviObj.GetValWriteString() + ")";
							string sValRead = 
								((int)pviObj.AccessMode == (int) PviObject.Access.Write) ? "" :
								pviObj.IsReceived ? pviObj.GetValString() :
								"?";
							// The number counts from 1 in sorted name order, not by object index.
							listViewItem.SubItems[0].Text = (nCntPviObjects + 1).ToString ();
							listViewItem.SubItems[1].Text = pviObj.ObjectName;
							listViewItem.SubItems[2].Text = pviObj.ConnectionDescription;
							listViewItem.SubItems[3].Text = pviObj.VarType;
							listViewItem.SubItems[4].Text = sValWrite;
							listViewItem.SubItems[5].Text = sValRead;
						}
						catch
						{
						}
					}
				}
				pmListViewPviObjects.EndUpdate();
			}
			catch (System.Exception ex)
			{
				// The timer stops before the error is raised so a lasting fault is reported once
				// instead of every second.
				this.timerRefresh.Enabled = false;
				de.dordato.util.ErrorHandling.Raise (ex);
			}
		}
		//--------------------------------------------------------------------------
		#endregion		
	}
	//--------------------------------------------------------------------------
}
//--------------------------------------------------------------------------
