/*
 * Lets the user pick which PLC variables a named watch shows, and saves that choice in the data
 * view. When the page is activated it reads the stored selection and asks PviCom to create a task
 * object for every PLC task. As the asynchronous task and variable callbacks arrive, it collects
 * variable properties and resolves the structures that hold selected elements. The reference lists
 * are sorted and the list view built only once no task or variable request is pending. Checking a
 * structure row expands its elements below it, requesting them first if they are unknown, and
 * unchecking collapses them. OK writes the selection and the matching force variables to two
 * data-view entries, then navigates back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Text;
using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Hidden from the designer toolbox, so the page is only placed in code or through existing
	/// designer files.
	/// </summary>
	[ToolboxItem(false)]
	public class PageWatchSelect : Page
	{		
		/// <summary>
		/// Five columns: check box, task name, variable name, data type and scope, filled in that
		/// order by CreateNewListViewItem.
		/// </summary>
		protected de.dordato.pm.winforms.PmListView pmListView;
		private System.Windows.Forms.ColumnHeader columnHeaderCkeckBox;
		private System.Windows.Forms.ColumnHeader columnHeaderTaskName;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderType;
		private System.Windows.Forms.ColumnHeader columnHeaderScope;
		private System.Windows.Forms.Label lblTaskName;
		private MatrixButton matrixButtonOnOff;
		private MatrixButton matrixButtonAllOff;
		private MatrixButton matrixButtonCancel;
		private MatrixButton matrixButtonOK;
		private Panel panel1;
		/// <summary>
		/// Updates the element count in the title label once its delay has passed after a Trigger
		/// call, so bursts of row changes refresh the label only once.
		/// </summary>
		private DelayedCallback delayedCallbackListViewElementCount;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Suffix that marks a force companion variable. Such variables are kept out of the visible
		/// lists and are looked up by inserting this suffix when OK is pressed.
		/// </summary>
		private const string csForceId = "_BuRForce";
		/// <summary>
		/// Shown in the task column for variables whose task name is empty, which are the CPU-level
		/// globals.
		/// </summary>
		private const string csCPU = "CPU";
		/// <summary>
		/// Prefix for structure element rows, so they read as indented under their parent row.
		/// </summary>
		private const string csFill = "--->";

		public PageWatchSelect()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Component Designer generated code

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pmListView = new de.dordato.pm.winforms.PmListView();
            this.columnHeaderCkeckBox = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTaskName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderScope = new System.Windows.Forms.ColumnHeader();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.matrixButtonOnOff = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonAllOff = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonCancel = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonOK = new de.dordato.framework.matrix.MatrixButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.delayedCallbackListViewElementCount = new de.dordato.winforms.DelayedCallback(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            // 
            // pmListView
            // 
            this.pmListView.AutoArrange = false;
            this.pmListView.AutoColumnConstraints = "4%;18%;48%;16%;";
            this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCkeckBox,
            this.columnHeaderTaskName,
            this.columnHeaderName,
            this.columnHeaderType,
            this.columnHeaderScope});
            this.pmListView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pmListView.ForeColor = System.Drawing.Color.Black;
            this.pmListView.FullRowSelect = true;
            this.pmListView.GridLines = true;
            this.pmListView.HideSelection = false;
            this.pmListView.Location = new System.Drawing.Point(0, 32);
            this.pmListView.Name = "pmListView";
            this.pmListView.Size = new System.Drawing.Size(640, 312);
            this.pmListView.TabIndex = 17;
            this.winFormTranslator.SetTranslate(this.pmListView, true);
            this.pmListView.UseCompatibleStateImageBehavior = false;
            this.pmListView.View = System.Windows.Forms.View.Details;
            this.pmListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.pmListView_ItemCheck);
            // 
            // columnHeaderCkeckBox
            // 
            this.columnHeaderCkeckBox.Text = "";
            this.columnHeaderCkeckBox.Width = 25;
            // 
            // columnHeaderTaskName
            // 
            this.columnHeaderTaskName.Text = "Taskname";
            this.columnHeaderTaskName.Width = 114;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 305;
            // 
            // columnHeaderType
            // 
            this.columnHeaderType.Text = "Datentyp";
            this.columnHeaderType.Width = 101;
            // 
            // columnHeaderScope
            // 
            this.columnHeaderScope.Text = "Bereich";
            this.columnHeaderScope.Width = 91;
            // 
            // lblTaskName
            // 
            this.lblTaskName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskName.Location = new System.Drawing.Point(0, 0);
            this.lblTaskName.Name = "lblTaskName";
            this.lblTaskName.Size = new System.Drawing.Size(640, 32);
            this.lblTaskName.TabIndex = 18;
            this.lblTaskName.Text = "Variablenauswahl";
            this.lblTaskName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.winFormTranslator.SetTranslate(this.lblTaskName, true);
            // 
            // matrixButtonOnOff
            // 
            this.matrixButtonOnOff.DisplaySubNavigationIcon = false;
            this.matrixButtonOnOff.Location = new System.Drawing.Point(216, 352);
            this.matrixButtonOnOff.Name = "matrixButtonOnOff";
            this.matrixButtonOnOff.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonOnOff.TabIndex = 19;
            this.matrixButtonOnOff.Text = "Ein / Aus";
            this.winFormTranslator.SetTranslate(this.matrixButtonOnOff, true);
            this.matrixButtonOnOff.Click += new System.EventHandler(this.matrixButtonOnOff_Click);
            // 
            // matrixButtonAllOff
            // 
            this.matrixButtonAllOff.DisplaySubNavigationIcon = false;
            this.matrixButtonAllOff.Location = new System.Drawing.Point(328, 352);
            this.matrixButtonAllOff.Name = "matrixButtonAllOff";
            this.matrixButtonAllOff.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonAllOff.TabIndex = 19;
            this.matrixButtonAllOff.Text = "Alles aus";
            this.winFormTranslator.SetTranslate(this.matrixButtonAllOff, true);
            this.matrixButtonAllOff.Click += new System.EventHandler(this.matrixButtonAllOff_Click);
            // 
            // matrixButtonCancel
            // 
            this.matrixButtonCancel.DisplaySubNavigationIcon = false;
            this.matrixButtonCancel.Location = new System.Drawing.Point(104, 352);
            this.matrixButtonCancel.Name = "matrixButtonCancel";
            this.matrixButtonCancel.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonCancel.TabIndex = 19;
            this.matrixButtonCancel.Text = "Abbrechen";
            this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
            this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
            // 
            // matrixButtonOK
            // 
            this.matrixButtonOK.DisplaySubNavigationIcon = false;
            this.matrixButtonOK.Location = new System.Drawing.Point(440, 352);
            this.matrixButtonOK.Name = "matrixButtonOK";
            this.matrixButtonOK.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonOK.TabIndex = 19;
            this.matrixButtonOK.Text = "OK";
            this.winFormTranslator.SetTranslate(this.matrixButtonOK, true);
            this.matrixButtonOK.Click += new System.EventHandler(this.matrixButtonOK_Click);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(32, 344);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(568, 40);
            this.panel1.TabIndex = 20;
            // 
            // delayedCallbackListViewElementCount
            // 
            this.delayedCallbackListViewElementCount.Delay = 1000;
            this.delayedCallbackListViewElementCount.Elapsed += new System.EventHandler(this.delayedCallbackListViewElementCount_Elapsed);
            // 
            // PageWatchSelect
            // 
            this.Controls.Add(this.matrixButtonOnOff);
            this.Controls.Add(this.lblTaskName);
            this.Controls.Add(this.pmListView);
            this.Controls.Add(this.matrixButtonAllOff);
            this.Controls.Add(this.matrixButtonCancel);
            this.Controls.Add(this.matrixButtonOK);
            this.Controls.Add(this.panel1);
            this.Name = "PageWatchSelect";
            this.Size = new System.Drawing.Size(640, 384);
            this.Load += new System.EventHandler(this.PageWatchSelect_Load);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Set between BeginInit and EndInit. While it is set, PerformInit does nothing.
		/// </summary>
		private bool initializing = false;
		private bool initialized = false;
		/// <summary>
		/// Function-key bindings read from the navigation node on each activation. They stay None
		/// until then, and KeyPressed compares incoming keys against them.
		/// </summary>
		private System.Windows.Forms.Keys keyOK = System.Windows.Forms.Keys.None;
		private System.Windows.Forms.Keys keyCancel = System.Windows.Forms.Keys.None;			
		private System.Windows.Forms.Keys keyAllOff = System.Windows.Forms.Keys.None;
		private System.Windows.Forms.Keys keyOnOff = System.Windows.Forms.Keys.None;
		/// <summary>
		/// Task names reported by the PLC, sorted. Their order sets the order of rows in
		/// BuildListView.
		/// </summary>
		private System.Collections.ArrayList alTaskNames = new ArrayList();
		/// <summary>
		/// Object names of task requests still outstanding. A name is removed when its
		/// PviTaskObjectCreated callback arrives, and the list is built only once this and the
		/// variable list are both empty.
		/// </summary>
		private System.Collections.ArrayList alCreatingTaskNames = new ArrayList();
		/// <summary>
		/// Object names of structure variable requests still outstanding. They are removed in
		/// PviVarObjectCreated, or right away when CreateVarObjects returns false.
		/// </summary>
		private System.Collections.ArrayList alCreatingVarNames = new ArrayList();

		private System.Collections.Hashtable htPviObjectsByTaskVarName = new Hashtable();
		/// <summary>
		/// Used as a set of structure names (values are null) whose elements appear in the stored
		/// selection. Those structures are resolved while the tasks load.
		/// </summary>
		private System.Collections.Hashtable htPviStructObjectsByTaskVarName = new Hashtable();

		/// <summary>
		/// "Task/Var" keys of the checked non-structure variables. This list is what OK saves, in
		/// this order.
		/// </summary>
		private System.Collections.ArrayList alSelectedPviTaskVarNames = new ArrayList();
		private System.Collections.ArrayList alSelectedPviStructTaskVarNames = new ArrayList();
		/// <summary>
		/// Properties of each checked variable, keyed like alSelectedPviTaskVarNames. OK reads the
		/// saved entries from here.
		/// </summary>
		private System.Collections.Hashtable htSelectedPlcVarPropertiesByTaskVarNames = new Hashtable();		

		/// <summary>
		/// The four reference tables below are derived from htPlcVarPropertiesByTaskVarName by
		/// BuildSeparatedAndSortedReferenceLists. Each holds sorted "Task/Var" names.
		/// </summary>
		private System.Collections.Hashtable htPviObjectNameListByTaskName = new Hashtable();
		private System.Collections.Hashtable htPviStructElementObjectNameListByTaskVarName = new Hashtable(); 
		private System.Collections.Hashtable htPviStructObjectNameListByTaskName = new Hashtable();
		private System.Collections.Hashtable htPviForceObjectNameListByTaskName = new Hashtable();		
		/// <summary>
		/// Every known variable, keyed by its TaskVarName. This table is filled from task and
		/// structure callbacks and is never cleared on reactivation.
		/// </summary>
		private System.Collections.Hashtable htPlcVarPropertiesByTaskVarName = new Hashtable();
		/// <summary>
		/// Set once every task request has been issued. Until then callbacks must not build the
		/// list.
		/// </summary>
		private bool bAllTasksRequested = false;
		private bool bAllVariableRequested = false;		
		/// <summary>
		/// Backing field for the lazily fetched PviCom property.
		/// </summary>
		private de.dordato.pm.winforms.PviCom _PviCom = null;

		private PmDataView pmDataView = MF.Services.PmDataViewForSetup;
		private string sWatchName = "";
		private int nItemCheckCount = 0;
		/// <summary>
		/// Row index of a structure whose elements are being requested because the user checked it.
		/// -1 means no expansion is pending.
		/// </summary>
		private int nListViewItemStructIndex = -1;
		/// <summary>
		/// Row index restored by BuildListView. It is saved in navigationHelper_DeActivating.
		/// </summary>
		private int nLastSelectedIdx = 0;

		/// <summary>
		/// Only marks the page initialized, and only when no BeginInit/EndInit pair is open. Any
		/// exception inside is swallowed.
		/// </summary>
		private void PerformInit()
		{
			if (!initializing) 
			{
				try 
				{
					initialized = true;
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Runs when the shared services report initialization, through the subscription made in
		/// PageWatchSelect_Load.
		/// </summary>
		private void LocalServices_Initialized(object sender, EventArgs e)
		{
			if (!initialized) 
			{
				PerformInit();
			}
		}

		public void BeginInit()
		{
			initializing = true;
		}
		
		public void EndInit()
		{
			initializing = false;
			PerformInit();
		}
		
		/// <summary>
		/// Write-only name used to form the data-view keys "BuRWatch[name].VariableNames" and
		/// "BuRWatch[name_BuRForce].VariableNames". An empty string is rejected with an
		/// ApplicationException.
		/// </summary>
		public string WatchName
		{
			set
			{
				if (!value.Equals(""))
				{
					sWatchName = value;
				}
				else
				{
					throw new ApplicationException("No WatchName specified");
				}
			}
		}

		/// <summary>
		/// Sorts every known variable into one of four tables. Structures go under their task.
		/// Names without a dot and without the force suffix go to simple variables per task. Dotted
		/// names go to elements per parent structure. Force variables go per task. Entries are
		/// never removed here and duplicates are skipped, so repeated calls only add and re-sort.
		/// </summary>
		private void BuildSeparatedAndSortedReferenceLists()
		{
			foreach (PlcVarProperties plcVarProperties in htPlcVarPropertiesByTaskVarName.Values)
			{
				string sTaskName = plcVarProperties.TaskName;				
				string sVarName = plcVarProperties.VarName;
				string sTaskVarName = plcVarProperties.TaskVarName;					
				string sVarType = plcVarProperties.VarType;
				
				if (sVarType.Equals("struct")) // Strukturen
				{
					if (!htPviStructObjectNameListByTaskName.ContainsKey(sTaskName))
					{
						htPviStructObjectNameListByTaskName[sTaskName] = new ArrayList();
					}
						
					if (!((ArrayList)htPviStructObjectNameListByTaskName[sTaskName]).Contains(sTaskVarName))
					{
						((ArrayList)htPviStructObjectNameListByTaskName[sTaskName]).Add(sTaskVarName);
					}
				}
				else // Nicht Strukturen
				{
					// Force variables are detected by the suffix in the variable name and go to
					// their own table, so they never appear as rows.
					if (sVarName.IndexOf(csForceId) < 0) 
					{//Normale Variablen
						if (sVarName.IndexOf(".") < 0) 
						{//Einfache Variablen
							if (!htPviObjectNameListByTaskName.ContainsKey(sTaskName))
							{
								htPviObjectNameListByTaskName[sTaskName] = new ArrayList();
							}
						
							if (!((ArrayList)htPviObjectNameListByTaskName[sTaskName]).Contains(sTaskVarName))
							{
								((ArrayList)htPviObjectNameListByTaskName[sTaskName]).Add(sTaskVarName);
							}
						}
						else 
						{//StrukturElement
							// The parent key is the TaskVarName up to the first dot with any array
							// index removed. For example "T1/arr[3].val" becomes "T1/arr[3]" and
							// then "T1/arr", which matches the structure's own TaskVarName used
							// when expanding.
							int nStartIdx = sTaskVarName.IndexOf(".");
							string sParrentVarName = sTaskVarName.Substring(0, nStartIdx);
							
							if (sParrentVarName.IndexOf("[") >= 0)
							{
								int nEndIdx = sParrentVarName.IndexOf("[");
								sParrentVarName = sParrentVarName.Substring(0, nEndIdx);
							} 
							
							if (!htPviStructElementObjectNameListByTaskVarName.ContainsKey(sParrentVarName))
							{
								htPviStructElementObjectNameListByTaskVarName[sParrentVarName] = new ArrayList();
							}
						
							if (!((ArrayList)htPviStructElementObjectNameListByTaskVarName[sParrentVarName]).Contains(sTaskVarName))
							{
								((ArrayList)htPviStructElementObjectNameListByTaskVarName[sParrentVarName]).Add(sTaskVarName);
							}
						}
					}
					else 
					{// BuRForce variablen
						if (!htPviForceObjectNameListByTaskName.ContainsKey(sTaskName))
						{
							htPviForceObjectNameListByTaskName[sTaskName] = new ArrayList();
						}
						
						if (!((ArrayList)htPviForceObjectNameListByTaskName[sTaskName]).Contains(sTaskVarName))
						{
							((ArrayList)htPviForceObjectNameListByTaskName[sTaskName]).Add(sTaskVarName);
						}
					}
				}
			}
			
			// Sorting after the loop keeps the row order independent of hashtable enumeration
			// order.
			foreach (string sTaskName in htPviObjectNameListByTaskName.Keys)
			{
				((ArrayList)htPviObjectNameListByTaskName[sTaskName]).Sort();
			}

			foreach (string sTaskName in htPviStructObjectNameListByTaskName.Keys)
			{
				((ArrayList)htPviStructObjectNameListByTaskName[sTaskName]).Sort();
			}

			foreach (string sVarName in htPviStructElementObjectNameListByTaskVarName.Keys)
			{
				((ArrayList)htPviStructElementObjectNameListByTaskVarName[sVarName]).Sort();
			}

			foreach (string sTaskName in htPviForceObjectNameListByTaskName.Keys)
			{
				((ArrayList)htPviForceObjectNameListByTaskName[sTaskName]).Sort();
			}
		}
					
		/// <summary>
		/// Builds one row. An empty task name is shown as "CPU". String types get their length
		/// appended, as in "[20]". Scope "g" becomes GLOBAL, "l" becomes LOCAL, and any other value
		/// shows blank.
		/// </summary>
		private ListViewItem CreateNewListViewItem(string sTaskName, string sVarName, string sVarType, string sVarScope, string sVarLength)
		{
			ListViewItem listViewItem = new ListViewItem();
			
			// Needed so the per-column fonts and colours set below and in InsertStructElements
			// take effect instead of the row style.
			listViewItem.UseItemStyleForSubItems = false;
			listViewItem.Text = "";
			listViewItem.SubItems.Add(sTaskName.Equals("") ? csCPU : sTaskName);			
			listViewItem.SubItems.Add(sVarName);
			
			string sType = PviCom.GetPlcVarTypeByPviVarType(sVarType);
			if (sVarType.Equals("string")) 
			{
				sType += " [" + sVarLength + "]";
			}
			listViewItem.SubItems.Add(sType);
			
			string sScope;
			if (sVarScope.Equals("g")) sScope = "GLOBAL";
			else if (sVarScope.Equals("l")) sScope = "LOCAL";
			else sScope = "";						
			
			listViewItem.SubItems.Add(sScope);
			
			// Structure rows are drawn bold blue in every text column to set them apart from plain
			// variables.
			if (sVarType.Equals("struct"))
			{
				listViewItem.SubItems[1].Font = new Font(listViewItem.Font, listViewItem.Font.Style | FontStyle.Bold);
				listViewItem.SubItems[1].ForeColor = Color.Blue;
				listViewItem.SubItems[2].Font = new Font(listViewItem.Font, listViewItem.Font.Style | FontStyle.Bold);
				listViewItem.SubItems[2].ForeColor = Color.Blue;
				listViewItem.SubItems[3].Font = new Font(listViewItem.Font, listViewItem.Font.Style | FontStyle.Bold);	
				listViewItem.SubItems[3].ForeColor = Color.Blue;
				listViewItem.SubItems[4].Font = new Font(listViewItem.Font, listViewItem.Font.Style | FontStyle.Bold);
				listViewItem.SubItems[4].ForeColor = Color.Blue;
			}							
			
			return listViewItem;
		}

		/// <summary>
		/// Rebuilds all rows from scratch. For each task in sorted order it adds the simple
		/// variables, then the structures, and checks each row found in the matching selection
		/// list. Element rows are added only by InsertStructElements, so a rebuild shows every
		/// structure collapsed.
		/// </summary>
		private void BuildListView()
		{		
			pmListView.BeginUpdate();
			pmListView.Items.Clear();
			pmListView.CheckBoxes = true;			

			foreach (string sTaskName in alTaskNames)
			{
				// Einfache Variablen
				if (htPviObjectNameListByTaskName.ContainsKey(sTaskName))
				{				
					ArrayList alTaskVarNames = (ArrayList)htPviObjectNameListByTaskName[sTaskName];		
					foreach (string sTaskVarName in alTaskVarNames)
					{
						PlcVarProperties plcVarProperties = (PlcVarProperties)htPlcVarPropertiesByTaskVarName[sTaskVarName];
						// Names without registered properties are skipped rather than shown as
						// empty rows.
						if (plcVarProperties != null)
						{
							ListViewItem listViewItem = CreateNewListViewItem(plcVarProperties.TaskName, plcVarProperties.VarName, plcVarProperties.VarType, plcVarProperties.VarScope, plcVarProperties.VarLength);

							listViewItem.Tag = plcVarProperties;							
							if (alSelectedPviTaskVarNames.Contains(sTaskVarName))
							{
								listViewItem.Checked = true;
							}
							pmListView.Items.Add(listViewItem);
						}																
					}				
				}
			
				// Structuren 
				if (htPviStructObjectNameListByTaskName.ContainsKey(sTaskName))
				{
					ArrayList alStructNames = (ArrayList)htPviStructObjectNameListByTaskName[sTaskName];					
					foreach (string sStructTaskVarName in alStructNames)
					{
						PlcVarProperties plcVarProperties = (PlcVarProperties)htPlcVarPropertiesByTaskVarName[sStructTaskVarName];
						if (plcVarProperties != null)
						{
							ListViewItem listViewItem = CreateNewListViewItem(plcVarProperties.TaskName, plcVarProperties.VarName, plcVarProperties.VarType, plcVarProperties.VarScope, plcVarProperties.VarLength);

							listViewItem.Tag = plcVarProperties;							
							if (alSelectedPviStructTaskVarNames.Contains(sStructTaskVarName))
							{
								listViewItem.Checked = true;
							}
							pmListView.Items.Add(listViewItem);
						}						
					}
				}
			}			
			
			// Restores the previous selection. If the list has shrunk below the saved index, it
			// falls back to the first row and resets the saved index to 0.
			if (pmListView.Items.Count > 0) 
			{
				// Letzte Seletkion wiederherstellen ?
				if (pmListView.Items.Count > nLastSelectedIdx)
				{
					pmListView.Items[nLastSelectedIdx].Focused = true;
					pmListView.Items[nLastSelectedIdx].Selected = true;
				}
				else 
				{
					pmListView.Items[0].Selected = true;
					pmListView.Items[0].Focused = true;;
					nLastSelectedIdx = 0;
				}
				
				pmListView.EnsureVisible(nLastSelectedIdx);
				delayedCallbackListViewElementCount.Trigger();
				pmListView.Select();
				pmListView.Focus();
			}
			
			pmListView.EndUpdate();
		}

		/// <summary>
		/// Serializes each entry as "Task,Var,Type,Scope,Length,Count;". GetPlcVarProperties and
		/// GetStroredPviTaskVarNames read this format back.
		/// </summary>
		public string BuildStorageStringFromPlcVarProperties(PlcVarProperties[] plcVarProperties)
		{
			StringBuilder sb = new StringBuilder();
			foreach (PlcVarProperties properties in plcVarProperties)
			{
				sb.Append(properties.TaskName + "," + properties.VarName + "," + properties.VarType + "," + properties.VarScope + "," + properties.VarLength + "," + properties.VarCount + ";");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parses the storage string into properties keyed "Task/Var". Only entries with exactly
		/// six fields are kept. For "T1,a,INT,l,2,1;T1,b;", only "T1/a" is created, and the empty
		/// piece after the last ';' is ignored.
		/// </summary>
		public Hashtable GetPlcVarProperties(string sStorageString)
		{
			Hashtable htPlcVarProperties = new Hashtable();
			string[] sPropeties = sStorageString.Split(new char[]{';'});
			foreach (string sProperty in sPropeties)
			{
				string[] sTokens = sProperty.Split(new char[]{','});
				if (sTokens.Length == 6)
				{
					PlcVarProperties plcVarProperties = new PlcVarProperties(PviCom, sTokens[0], sTokens[1],  sTokens[2], sTokens[3], sTokens[4], sTokens[5]);
					htPlcVarProperties[sTokens[0] + "/" + sTokens[1]] = plcVarProperties;
				}
			}
			return htPlcVarProperties;
		}

		/// <summary>
		/// Returns the "Task/Var" keys of the stored entries in their stored order. Any entry with
		/// three or more fields qualifies, while GetPlcVarProperties needs exactly six.
		/// </summary>
		public ArrayList GetStroredPviTaskVarNames(string sStorageString)
		{
			ArrayList alPviTaskVarNames = new ArrayList();
			string[] sPropeties = sStorageString.Split(new char[]{';'});
			foreach (string sProperty in sPropeties)
			{
				string[] sTokens = sProperty.Split(new char[]{','});
				if (sTokens.Length > 2)
				{
					string sPviTaskVarName = sTokens[0] + "/" + sTokens[1];
					alPviTaskVarNames.Add(sPviTaskVarName);
				}
			}
			return alPviTaskVarNames;
		}
	
		/// <summary>
		/// Inserts one row per element directly below the structure row, in sorted element order.
		/// For a structure at index 4 with three elements, the rows land at 5, 6 and 7. Afterwards
		/// the structure row alone is selected and scrolled into view.
		/// </summary>
		private void InsertStructElements(int nIdxOfListViewItem, string sTaskVarName)
		{
			int nIndex = nIdxOfListViewItem;
			foreach (string sElementTaskVarName in (ArrayList)htPviStructElementObjectNameListByTaskVarName[sTaskVarName]) 
			{
				PlcVarProperties plcVarProperties = (PlcVarProperties)htPlcVarPropertiesByTaskVarName[sElementTaskVarName];
				
				ListViewItem item = CreateNewListViewItem(plcVarProperties.TaskName, csFill + plcVarProperties.VarName, plcVarProperties.VarType, plcVarProperties.VarScope, plcVarProperties.VarLength);
				
				item.Tag = plcVarProperties; 
				item.SubItems[1].ForeColor = Color.DarkBlue;
				item.SubItems[2].ForeColor = Color.DarkBlue;
				item.SubItems[3].ForeColor = Color.DarkBlue;
				item.SubItems[4].ForeColor = Color.DarkBlue;
				// Element rows use the same selection list as plain variables, so a previously
				// chosen element shows as checked.
				if (alSelectedPviTaskVarNames.Contains(sElementTaskVarName))
				{
					item.Checked = true;
				}  
				nIndex++;
				pmListView.Items.Insert(nIndex, item);
			}
			
			foreach (ListViewItem item in pmListView.SelectedItems)
			{
				item.Selected = false;
				item.Focused = false;
			}
			pmListView.Items[nIdxOfListViewItem].Focused = true;
			pmListView.Items[nIdxOfListViewItem].Selected = true;					
			
			pmListView.EnsureVisible(nIdxOfListViewItem);
			delayedCallbackListViewElementCount.Trigger();
		}

		/// <summary>
		/// Fetched from the shared services on first use and cached afterwards.
		/// </summary>
		private PviCom PviCom
		{
			get
			{
				if (_PviCom == null) 
				{
					_PviCom = MF.Services.PviCom;
				}
				return _PviCom;
			}
		}

		/// <summary>
		/// Starts each connection with no structures expanded. Element rows added earlier are
		/// dropped by the next BuildListView.
		/// </summary>
		private void navigationHelper_Connected(object sender, EventArgs e)
		{
			pmListView.ItemCheck += new ItemCheckEventHandler(pmListView_ItemCheck);
			alSelectedPviStructTaskVarNames.Clear();
		}

		/// <summary>
		/// Subscribes to the services' Initialized event, which leads to PerformInit through
		/// LocalServices_Initialized.
		/// </summary>
		private void PageWatchSelect_Load(object sender, System.EventArgs e)
		{
			MF.Services.Initialized += new EventHandler(LocalServices_Initialized);
		}

		/// <summary>
		/// Reloads everything on each activation: navigation caller, button layering, key bindings
		/// and the stored selection, then it issues fresh PLC requests. The list is built here only
		/// if nothing is outstanding. Otherwise the last callback builds it.
		/// </summary>
		private void navigationHelper_Activated(object sender, EventArgs e)
		{
			if ( MF.Services.NavigationController.IsCalledFromOutside() )
			{
				MF.Services.NavigationController.PushCaller();
			}

			// When task buttons act as function keys, the on-screen buttons are sent behind other
			// controls. Otherwise they are brought to the front.
			if (MF.Services.UseTaskButtonsAsFKeys)
			{
				matrixButtonAllOff.SendToBack();
				matrixButtonCancel.SendToBack();
				matrixButtonOK.SendToBack();
				matrixButtonOnOff.SendToBack();
			}
			else 
			{
				matrixButtonAllOff.BringToFront();
				matrixButtonCancel.BringToFront();
				matrixButtonOK.BringToFront();
				matrixButtonOnOff.BringToFront();
			}

			// Errors reading the key properties go to the central handler, and activation goes on
			// with whatever keys were already assigned.
			try 
			{
				NavNode node = navigationHelper.NavNode;
				keyOK =             NavNode.GetKeyDataFromName(node.GetProperty("FKeyOk"));
				keyAllOff =         NavNode.GetKeyDataFromName(node.GetProperty("FKeyAllOff"));
				keyOnOff =          NavNode.GetKeyDataFromName(node.GetProperty("FKeyOnOff"));
				keyCancel =         NavNode.GetKeyDataFromName(node.GetProperty("FKeyCancel"));				
			} 
			catch (Exception ex) 
			{
				MF.Services.HandleException(ex);
			}
			
			// Bereits ausgewählte Variablen werden angezeigt
			string sStorageString = pmDataView.GetValue("BuRWatch[" + sWatchName + "].VariableNames", 0);
			htSelectedPlcVarPropertiesByTaskVarNames = GetPlcVarProperties(sStorageString);
			alSelectedPviTaskVarNames = GetStroredPviTaskVarNames(sStorageString);	
			
			htPviStructObjectsByTaskVarName.Clear();
			// Collects the parent structure of every selected element, using the same rule as
			// BuildSeparatedAndSortedReferenceLists. For example "T1/s[0].x" marks "T1/s". These
			// structures are then resolved while the tasks load.
			foreach (string sPviTaskVarName in alSelectedPviTaskVarNames)
			{
				int nStartIdx = sPviTaskVarName.IndexOf(".");
				if (nStartIdx >= 0)
				{
					string sPviStructTaskVarName = sPviTaskVarName.Substring(0, nStartIdx);
					if (sPviStructTaskVarName.IndexOf("[") >= 0)
					{
						sPviStructTaskVarName = sPviStructTaskVarName.Substring(0, sPviStructTaskVarName.IndexOf("["));
					}
					htPviStructObjectsByTaskVarName[sPviStructTaskVarName] = null;
				}
			}
			
			alTaskNames.Clear();
			// A null result leaves the task list empty, so only the CPU-less case below can build
			// the list.
			string[] sTaskNames = PviCom.GetTaskNamesFromPlc();
			if (sTaskNames != null) 
			{
				foreach (string sTaskName in sTaskNames)
				{
					alTaskNames.Add(sTaskName);
				}
			}			
			alTaskNames.Sort();
			
			htPviObjectNameListByTaskName.Clear();
			htPviStructObjectNameListByTaskName.Clear();
			htPviForceObjectNameListByTaskName.Clear();
			htPviObjectsByTaskVarName.Clear();


			alCreatingTaskNames.Clear();
			alCreatingVarNames.Clear();
			bAllTasksRequested = false;
			bAllVariableRequested = false;


			// Über alle Tasks iterieren
			foreach (string sTaskName in alTaskNames.ToArray())
			{
				// Pending entries are keyed by object name: the CPU object name alone for the
				// empty task, otherwise CPU name + "/" + task. PviTaskObjectCreated matches
				// callbacks against this form.
				string sObjectName = PviCom.pviCpu.ObjectName + (sTaskName.Equals("") ? "" : "/") + sTaskName;				
				alCreatingTaskNames.Add(sObjectName);				
				PviCom.CreateTaskObjects(sTaskName, new PviObjectEventHandler(PviTaskObjectCreated));
			}
			
			// Wenn es keine Tasks und keine anzuzeigenden Variablen gibt, muss die Liste noch baut werden.
			if (alCreatingVarNames.Count == 0 && alCreatingTaskNames.Count == 0)
			{
				BuildSeparatedAndSortedReferenceLists();
				BuildListView();
			}
			else 
			{
				// This must be set only after the loop, so that a task callback that runs during
				// the loop cannot start the build before all tasks have been requested. If every
				// task answered during the loop, PviVarObjectCreated builds it.
				bAllTasksRequested = true;
				bAllVariableRequested = alCreatingTaskNames.Count == 0;
			}
			
			delayedCallbackListViewElementCount.Trigger();
		}

		/// <summary>
		/// Handles one created task object. Callbacks whose object name was not requested are
		/// ignored. For a requested task it registers the task's variables and starts resolving
		/// structures that hold selected elements. After the last task, it builds the list if no
		/// structure request is still open.
		/// </summary>
		private void PviTaskObjectCreated(object sender, PviObjectEventArgs e)
		{
			if (alCreatingTaskNames.Contains(e.PviObject.ObjectName))
			{
				alCreatingTaskNames.Remove(e.PviObject.ObjectName);
				
				string[] sVarNames = PviCom.GetVarNamesFromTask(e.PviObject.TaskName);
				foreach (string sVarName in sVarNames)
				{
					PlcVarProperties plcVarProperties = new PlcVarProperties(PviCom, e.PviObject.ObjectName ,sVarName);
					
					// Only structures needed by the stored selection are resolved now. Others are
					// requested when the user checks them.
					if (plcVarProperties.VarType.Equals("struct") && 
						htPviStructObjectsByTaskVarName.ContainsKey(plcVarProperties.TaskVarName))
					{
						alCreatingVarNames.Add(plcVarProperties.ObjectName);
						if (!PviCom.CreateVarObjects(plcVarProperties, true, new PviObjectEventHandler(PviVarObjectCreated)))
						{
							alCreatingVarNames.Remove(plcVarProperties.ObjectName);
						} 
					}
					
					// The CPU entry (empty task name) keeps only global variables and named tasks
					// keep only locals, so each global is listed once, under CPU.
					if (e.PviObject.TaskName.Equals("") && plcVarProperties.VarScope.Equals("g")
						|| (!e.PviObject.TaskName.Equals("") && plcVarProperties.VarScope.Equals("l")))
					{		
						// Eventuelle Cpu Task und Task -> Globale , Task Task -> Locale Variablen
						htPlcVarPropertiesByTaskVarName[plcVarProperties.TaskVarName] = plcVarProperties;													
					}
				}
			
				if (alCreatingTaskNames.Count == 0 && bAllTasksRequested == true)
				{
					bAllVariableRequested = true;
					if (alCreatingVarNames.Count == 0)
					{
						BuildSeparatedAndSortedReferenceLists();
						BuildListView();					
					}
				}
			}
		}

		/// <summary>
		/// Handles one created structure variable. Only requested object names are processed.
		/// Element names are fetched from the structure object once per structure and registered
		/// under the parent task or CPU object. Then the pending expansion is shown, or the full
		/// list is built if this was the last outstanding request.
		/// </summary>
		private void PviVarObjectCreated(object sender, PviObjectEventArgs e)
		{
			string sPviTaskVarName = e.PviObject.TaskName + "/" + e.PviObject.VarName;
			if (alCreatingVarNames.Contains(e.PviObject.ObjectName))
			{
				alCreatingVarNames.Remove(e.PviObject.ObjectName);
				htPviObjectsByTaskVarName[sPviTaskVarName] = e.PviObject;
			
				// Struct elemente
				if (!htPviStructElementObjectNameListByTaskVarName.ContainsKey(sPviTaskVarName))
				{
					// The cast assumes the created object for a structure is a PviStruct, which
					// holds because only structure variables are requested with this callback.
					string[] sPviObjectNames = PviCom.GetPviObjectNamesFromStruct((PviStruct)htPviObjectsByTaskVarName[sPviTaskVarName]);
					string sParrentPviObjectName = "";
					string sTaskName = e.PviObject.TaskName;
				
					if (sTaskName.Equals(""))
					{
						sParrentPviObjectName = PviCom.pviCpu.ObjectName;
					}
					else
					{
						PviObject parrentPviObject = PviCom.GetPviTaskObject(sTaskName);
						if (parrentPviObject != null)
						{
							sParrentPviObjectName = parrentPviObject.ObjectName;
						}
					}
					// Struct Elemente werden in einem Durchlauf erstellt 
					foreach (string sVarName in sPviObjectNames) 
					{
						PlcVarProperties plcVarProperties = new PlcVarProperties(PviCom , sParrentPviObjectName, sVarName);
						htPlcVarPropertiesByTaskVarName[plcVarProperties.TaskVarName] = plcVarProperties;
					}
					BuildSeparatedAndSortedReferenceLists();
				}
				
				// A pending row index means the user checked this structure, so its elements are
				// inserted under that row instead of rebuilding the whole list.
				if (nListViewItemStructIndex >= 0) 
				{
					InsertStructElements(nListViewItemStructIndex, sPviTaskVarName);
					nListViewItemStructIndex = -1;
				}
				else
				{
					if (alCreatingVarNames.Count == 0 && bAllVariableRequested == true)
					{
						BuildSeparatedAndSortedReferenceLists();
						BuildListView();
					}
				}
			}			
		}

		/// <summary>
		/// Maps the configured function keys to their buttons. Checks run in the order Cancel,
		/// OnOff, AllOff, OK, so if two bindings share a key, the earlier one wins.
		/// </summary>
		private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
		{
			if (e.KeyData == keyCancel) 
			{
				matrixButtonCancel.PerformClick();
			}
			else if (e.KeyData == keyOnOff) 
			{
				matrixButtonOnOff.PerformClick();
			}
			else if (e.KeyData == keyAllOff) 
			{
				matrixButtonAllOff.PerformClick();
			}
			else if (e.KeyData == keyOK) 
			{
				matrixButtonOK.PerformClick();
			}
		}
		
		/// <summary>
		/// Saves the checked plain variables in selection order. It then saves the force companion
		/// of each selected variable that the PLC reports, under the key with the force suffix, and
		/// returns to the caller.
		/// </summary>
		private void matrixButtonOK_Click(object sender, EventArgs e)
		{
			PlcVarProperties[] plcVarProperties = new PlcVarProperties[alSelectedPviTaskVarNames.Count];
			for (int i = 0; i < alSelectedPviTaskVarNames.Count; i++)
			{
				plcVarProperties[i] = (PlcVarProperties)htSelectedPlcVarPropertiesByTaskVarNames[alSelectedPviTaskVarNames[i]];
			}			
			string sStorageString = BuildStorageStringFromPlcVarProperties(plcVarProperties);
			
			pmDataView.CreateSelectorValue("BuRWatch[" + sWatchName + "]");
			pmDataView.SetValue("BuRWatch[" + sWatchName + "].VariableNames", 0, sStorageString);

			ArrayList alSelectedForce = new System.Collections.ArrayList();
			// The force entries follow hashtable enumeration order, not the order of the main
			// selection.
			foreach (PlcVarProperties plcVarPropertiesForce in htSelectedPlcVarPropertiesByTaskVarNames.Values)
			{
				string sTaskVarNameForce;
				// The force name puts the suffix before the last array index. For example
				// "T1/arr[3]" becomes "T1/arr_BuRForce[3]", while "T1/x" becomes "T1/x_BuRForce".
				if (plcVarPropertiesForce.TaskVarName.EndsWith("]"))
				{
					int nLastBracket = plcVarPropertiesForce.TaskVarName.LastIndexOf("[");
					sTaskVarNameForce = plcVarPropertiesForce.TaskVarName.Insert(nLastBracket, csForceId);
				}
				else
				{
					sTaskVarNameForce = plcVarPropertiesForce.TaskVarName + csForceId;
				}
				if (htPlcVarPropertiesByTaskVarName.ContainsKey(sTaskVarNameForce))
				{
					alSelectedForce.Add(htPlcVarPropertiesByTaskVarName[sTaskVarNameForce]);
				}
			}
			PlcVarProperties[] plcVarPropertiesForceArray = new PlcVarProperties[alSelectedForce.Count];
			alSelectedForce.CopyTo(plcVarPropertiesForceArray);
			string sStorageStringForce = BuildStorageStringFromPlcVarProperties(plcVarPropertiesForceArray);
			
			pmDataView.CreateSelectorValue("BuRWatch[" + sWatchName + csForceId + "]");
			pmDataView.SetValue("BuRWatch[" + sWatchName + csForceId + "].VariableNames", 0, sStorageStringForce);
			
			MF.Services.NavigationController.NavigateToCaller();
		}

		/// <summary>
		/// Leaves without writing anything. The next activation reloads the stored selection, which
		/// drops unsaved changes.
		/// </summary>
		private void matrixButtonCancel_Click(object sender, EventArgs e)
		{
			MF.Services.NavigationController.NavigateToCaller();
		}
		
		/// <summary>
		/// Clears only the plain-variable selection. The rebuild collapses all structures, and
		/// structure rows stay checked if they are in alSelectedPviStructTaskVarNames.
		/// </summary>
		private void matrixButtonAllOff_Click(object sender, EventArgs e)
		{
			alSelectedPviTaskVarNames.Clear();
			htSelectedPlcVarPropertiesByTaskVarNames.Clear();
			BuildListView();
		}

		/// <summary>
		/// Flips the check box of each selected row. Every assignment raises ItemCheck, which
		/// updates the selection lists and may expand or collapse structures.
		/// </summary>
		private void matrixButtonOnOff_Click(object sender, EventArgs e)
		{
			if (pmListView.SelectedItems.Count > 0)
			{
				foreach (ListViewItem item in pmListView.SelectedItems)
				{
					if (item.Checked == true)
					{
						item.Checked = false;
					}
					else
					{
						item.Checked = true;
					}
				}
			}
			
			pmListView.Focus();
			// Nach dem fokus darf die element nicht mehr deseletiert werden
			pmListView.Select();
		}

		/// <summary>
		/// e.CurrentValue is the state before the change, so Checked means the row is being
		/// unchecked. The counter alternates, so only every other call does the work, while the
		/// label refresh below runs on every call.
		/// </summary>
		private void pmListView_ItemCheck(object sender, ItemCheckEventArgs e)
		{		
			// WORKAROUND: Veranlasst doppelte ausführung diese Funktion zu überspringen
			if (nItemCheckCount == 0)
			{
				nItemCheckCount = 1;

				ListViewItem item = pmListView.Items[e.Index];
				PlcVarProperties plcVarProperties = (PlcVarProperties)item.Tag;
				string sTaskName = plcVarProperties.TaskName;
				string sVarName = plcVarProperties.VarName;
				string sTaskVarName = plcVarProperties.TaskVarName;
				string sVarType = plcVarProperties.VarType;

				// Es wird abgewählt
				if (e.CurrentValue == CheckState.Checked) 
				{
					// Unchecking a plain variable or element removes it from both selection
					// collections. OK then no longer saves it.
					if (!sVarType.Equals("struct")) // Normale Variable
					{
						if (alSelectedPviTaskVarNames.Contains(sTaskVarName)) 
						{
							alSelectedPviTaskVarNames.Remove(sTaskVarName);
							if (htSelectedPlcVarPropertiesByTaskVarNames.ContainsKey(sTaskVarName))
							{
								htSelectedPlcVarPropertiesByTaskVarNames.Remove(sTaskVarName);
							}
						}						
					}
					else // Struktur
					{
						// Collapsing a structure removes the element rows directly below it, as
						// InsertStructElements puts them, and stops at the first row that is not
						// one of its elements. Removing at the same index each time deletes the next row
						// while the rows after it move up.
						int nIdx = e.Index;
						ArrayList alElementNames = (ArrayList)htPviStructElementObjectNameListByTaskVarName[sTaskVarName];
						int nCount = alElementNames.Count;
						nIdx++;
						for (int i = 0; i < nCount; i++)
						{						
							if (nIdx >= pmListView.Items.Count || !alElementNames.Contains(((PlcVarProperties)pmListView.Items[nIdx].Tag).TaskVarName))
							{
								break;
							}
							pmListView.Items.RemoveAt(nIdx);
						}
						if (alSelectedPviStructTaskVarNames.Contains(sTaskVarName))
						{
							alSelectedPviStructTaskVarNames.Remove(sTaskVarName);
						}
					}
				}
				else // Es wird angewählt
				{					
					if (!sVarType.Equals("struct")) // Normale Variable
					{
						if (!alSelectedPviTaskVarNames.Contains(sTaskVarName)) 
						{
							alSelectedPviTaskVarNames.Add(sTaskVarName);
							htSelectedPlcVarPropertiesByTaskVarNames[sTaskVarName] = plcVarProperties;
						}
					}
					else // Struktur
					{
						// Struktur Element noch nicht aufgelöst?
						if (!htPviStructElementObjectNameListByTaskVarName.ContainsKey(sTaskVarName))
						{							
							PlcVarProperties plcVarPropertiesStruct = (PlcVarProperties)htPlcVarPropertiesByTaskVarName[sTaskVarName];
							alCreatingVarNames.Add(plcVarPropertiesStruct.ObjectName);
							if (!PviCom.CreateVarObjects(plcVarPropertiesStruct, true, new PviObjectEventHandler(PviVarObjectCreated)))
							{
								alCreatingVarNames.Remove(plcVarPropertiesStruct.ObjectName);
							}
							nListViewItemStructIndex = e.Index;														
						}
						else
						{
							InsertStructElements(e.Index, sTaskVarName);
						}
						if (!alSelectedPviStructTaskVarNames.Contains(sTaskVarName))
						{
							alSelectedPviStructTaskVarNames.Add(sTaskVarName);
						}
					}
				}
			}
			else
			{
				nItemCheckCount = 0;
			}
			
			delayedCallbackListViewElementCount.Trigger();
		}

		/// <summary>
		/// Remembers the last selected row so BuildListView can restore it on the next activation.
		/// </summary>
		private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (pmListView.SelectedItems.Count > 0)
			{
				nLastSelectedIdx = pmListView.SelectedItems[pmListView.SelectedItems.Count - 1].Index;
			}
		}

		/// <summary>
		/// Writes the current row count into the title label. It runs after the callback's delay of
		/// 1000 following the last Trigger.
		/// </summary>
		private void delayedCallbackListViewElementCount_Elapsed(object sender, System.EventArgs e)
		{
			this.lblTaskName.Text = "Variablenauswahl    " + pmListView.Items.Count.ToString() + " Elemente";
		}
	}
}
