/*
 * Shows a watch list of PLC variables read through the PVI service, listing each variable's task,
 * name, data type, scope, force status and live value, and lets the user add, remove, reorder and
 * force entries. When the page is activated it reads its function-key bindings, locates its
 * WatchSelect and WatchForce child pages, and calls BuildPviObjectList. That method reads the
 * stored variable and force-variable lists for the current watch name and gets, connects or
 * creates a PVI object for each entry. Objects that answer later are tracked in
 * alCreatingVarNames, and PviVarObjectCreated redraws the list through WriteListView once the last
 * one has arrived. Value and force updates reach their rows through ReceivedNewValue handlers that
 * look rows up by a "task/variable" key, and on deactivation a changed order or removal is written
 * back to the setup data.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using de.dordato.framework;
using de.dordato.winforms;
using de.dordato.util;
using de.dordato.pm.winforms;
using de.dordato.pm.core;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Summary description for PageWatch.
    /// </summary>
    /// 
    [ToolboxItem(false)]
    public class PageWatch : Page
    {
        private PmListView listViewIoList;
        private System.Windows.Forms.ColumnHeader columnHeaderTaskName;
        private System.Windows.Forms.ColumnHeader columnHeaderVarName;
        private System.Windows.Forms.ColumnHeader columnHeaderDataType;
        private System.Windows.Forms.ColumnHeader columnHeaderScope;
        private System.Windows.Forms.ColumnHeader columnHeaderForce;
        private System.Windows.Forms.ColumnHeader columnHeaderValue;
        private MatrixButton matrixButtonAddParam;
        private MatrixButton matrixButtonDeleteParam;
        private MatrixButton matrixButtonMoveParamUp;
        private MatrixButton matrixButtonForce;
        private MatrixButton matrixButtonMoveParamDown;
        private MatrixButton matrixButtonForceReset;
        private MatrixButton matrixButtonFinish;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Child pages resolved in navigationHelper_Activated. pageWatchSelect also parses and
        /// builds the stored variable-name strings, so it must be set before BuildPviObjectList or
        /// the deactivation save runs.
        /// </summary>
        private PageWatchSelect pageWatchSelect;
        private PageWatchForce pageWatchForce;
        /// <summary>
        /// Stays null when the menu has no WatchForce child; matrixButtonForce_Click then does
        /// nothing.
        /// </summary>
        private NavNode navNodeWatchSelect;
        private NavNode navNodeWatchForce;
        /// <summary>
        /// Suffix that pairs a name with its force counterpart. Watch "A" keeps its force variables
        /// under "A_BuRForce", and variable "Main/Speed" is paired with "Main/Speed_BuRForce".
        /// </summary>
        private const string csForceId = "_BuRForce";
        /// <summary>
        /// Shown in the task column when a variable's task name is empty.
        /// </summary>
        private const string csCPU = "CPU";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Set to true only by the Finish button. It decides whether deactivation asks to save and
        /// whether value handlers are detached. Add, Force and every key press reset it, so moving
        /// to a child page keeps the subscriptions alive.
        /// </summary>
        private bool bLeavePage = false;

        /// <summary>
        /// Every binding stays Keys.None until navigationHelper_Activated reads it from the page's
        /// navigation node properties.
        /// </summary>
        private Keys keyOk = Keys.None;
        private Keys keyForce = Keys.None;
        private Keys keyMoveParamUp = Keys.None;
        private Keys keyMoveParamDown = Keys.None;        
        private Keys keyAddParam = Keys.None;
        private Keys keyDeleteParam = Keys.None;
        private Keys keyResetForce = Keys.None;

        /// <summary>
        /// Value objects keyed by "task/variable". WriteListView draws a row only for names it
        /// finds here.
        /// </summary>
        private Hashtable htPviObjectsByTaskVarName = new Hashtable();
        /// <summary>
        /// Force objects keyed by their force name, for example "Main/Speed_BuRForce".
        /// </summary>
        private Hashtable htPviForceObjectsByTaskVarName = new Hashtable();
        /// <summary>
        /// Maps a "task/variable" name to its row so the ReceivedNewValue handlers can find the row
        /// to update. For force rows, the force name and the force object itself are also mapped to
        /// that row.
        /// </summary>
        private Hashtable htListViewItemsByTaskVarName = new Hashtable();
        /// <summary>
        /// Set by move and delete; tells navigationHelper_DeActivating to rewrite the stored lists
        /// from the current rows.
        /// </summary>
        private bool bChanged = false;
        /// <summary>
        /// Stored variable names in saved order; this order decides the row order in WriteListView.
        /// </summary>
        private ArrayList alSelectedPviTaskVarNames = new ArrayList();
        private Hashtable htSelectedPlcVarPropertiesByTaskVarName = new Hashtable();
        private Hashtable htSelectedForcePlcVarPropertiesByTaskVarName = new Hashtable();

        /// <summary>
        /// Object names whose connect or create request has not yet been answered through
        /// PviVarObjectCreated.
        /// </summary>
        private ArrayList alCreatingVarNames = new ArrayList();
        /// <summary>
        /// Row index remembered on deactivation and reselected by WriteListView.
        /// </summary>
        private int nSelectedItemIdx = 0;
        /// <summary>
        /// Stays false while BuildPviObjectList is still issuing requests, so an answer that
        /// arrives mid-loop, when the pending list may briefly be empty, cannot draw a partial
        /// list.
        /// </summary>
        private bool bAllPviObjectsRequested = false;

        public PageWatch()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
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


        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewIoList = new PmListView();
            this.columnHeaderTaskName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderVarName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDataType = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderScope = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderForce = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.matrixButtonAddParam = new MatrixButton();
            this.matrixButtonDeleteParam = new MatrixButton();
            this.matrixButtonMoveParamUp = new MatrixButton();
            this.matrixButtonForce = new MatrixButton();
            this.matrixButtonMoveParamDown = new MatrixButton();
            this.matrixButtonForceReset = new MatrixButton();
            this.matrixButtonFinish = new MatrixButton();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
            this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
            // 
            // listViewIoList
            // 
            this.listViewIoList.AutoColumnConstraints = "14%;34%;13%;10%;4%";
            this.listViewIoList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTaskName,
            this.columnHeaderVarName,
            this.columnHeaderDataType,
            this.columnHeaderScope,
            this.columnHeaderForce,
            this.columnHeaderValue});
            this.listViewIoList.ForeColor = System.Drawing.Color.Black;
            this.listViewIoList.FullRowSelect = true;
            this.listViewIoList.GridLines = true;
            this.listViewIoList.Location = new System.Drawing.Point(0, 0);
            this.listViewIoList.MultiSelect = false;
            this.listViewIoList.Name = "listViewIoList";
            this.listViewIoList.Size = new System.Drawing.Size(640, 344);
            this.listViewIoList.TabIndex = 7;
            this.winFormTranslator.SetTranslate(this.listViewIoList, true);
            this.listViewIoList.UseCompatibleStateImageBehavior = false;
            this.listViewIoList.View = System.Windows.Forms.View.Details;
            this.listViewIoList.SelectedIndexChanged += new System.EventHandler(this.listViewIoList_SelectedIndexChanged);
            // 
            // columnHeaderTaskName
            // 
            this.columnHeaderTaskName.Text = "Task";
            this.columnHeaderTaskName.Width = 89;
            // 
            // columnHeaderVarName
            // 
            this.columnHeaderVarName.Text = "Name";
            this.columnHeaderVarName.Width = 216;
            // 
            // columnHeaderDataType
            // 
            this.columnHeaderDataType.Text = "Datentyp";
            this.columnHeaderDataType.Width = 82;
            // 
            // columnHeaderScope
            // 
            this.columnHeaderScope.Text = "Bereich";
            this.columnHeaderScope.Width = 63;
            // 
            // columnHeaderForce
            // 
            this.columnHeaderForce.Text = "Force";
            this.columnHeaderForce.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderForce.Width = 25;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Wert";
            this.columnHeaderValue.Width = 161;
            // 
            // matrixButtonAddParam
            // 
            this.matrixButtonAddParam.DisplaySubNavigationIcon = false;
            this.matrixButtonAddParam.Location = new System.Drawing.Point(8, 352);
            this.matrixButtonAddParam.Name = "matrixButtonAddParam";
            this.matrixButtonAddParam.Size = new System.Drawing.Size(80, 24);
            this.matrixButtonAddParam.TabIndex = 8;
            this.matrixButtonAddParam.Text = "Hinzufügen";
            this.winFormTranslator.SetTranslate(this.matrixButtonAddParam, true);
            this.matrixButtonAddParam.Click += new System.EventHandler(this.matrixButtonAddParam_Click);
            // 
            // matrixButtonDeleteParam
            // 
            this.matrixButtonDeleteParam.DisplaySubNavigationIcon = false;
            this.matrixButtonDeleteParam.Location = new System.Drawing.Point(96, 352);
            this.matrixButtonDeleteParam.Name = "matrixButtonDeleteParam";
            this.matrixButtonDeleteParam.Size = new System.Drawing.Size(80, 24);
            this.matrixButtonDeleteParam.TabIndex = 8;
            this.matrixButtonDeleteParam.Text = "Entfernen";
            this.winFormTranslator.SetTranslate(this.matrixButtonDeleteParam, true);
            this.matrixButtonDeleteParam.Click += new System.EventHandler(this.matrixButtonDeleteParam_Click);
            // 
            // matrixButtonMoveParamUp
            // 
            this.matrixButtonMoveParamUp.DisplaySubNavigationIcon = false;
            this.matrixButtonMoveParamUp.Location = new System.Drawing.Point(184, 352);
            this.matrixButtonMoveParamUp.Name = "matrixButtonMoveParamUp";
            this.matrixButtonMoveParamUp.Size = new System.Drawing.Size(64, 24);
            this.matrixButtonMoveParamUp.TabIndex = 8;
            this.matrixButtonMoveParamUp.Text = "Auf";
            this.winFormTranslator.SetTranslate(this.matrixButtonMoveParamUp, true);
            this.matrixButtonMoveParamUp.Click += new System.EventHandler(this.matrixButtonMoveParamUp_Click);
            // 
            // matrixButtonForce
            // 
            this.matrixButtonForce.DisplaySubNavigationIcon = false;
            this.matrixButtonForce.Location = new System.Drawing.Point(328, 352);
            this.matrixButtonForce.Name = "matrixButtonForce";
            this.matrixButtonForce.Size = new System.Drawing.Size(72, 24);
            this.matrixButtonForce.TabIndex = 8;
            this.matrixButtonForce.Text = "Force";
            this.winFormTranslator.SetTranslate(this.matrixButtonForce, true);
            this.matrixButtonForce.Click += new System.EventHandler(this.matrixButtonForce_Click);
            // 
            // matrixButtonMoveParamDown
            // 
            this.matrixButtonMoveParamDown.DisplaySubNavigationIcon = false;
            this.matrixButtonMoveParamDown.Location = new System.Drawing.Point(256, 352);
            this.matrixButtonMoveParamDown.Name = "matrixButtonMoveParamDown";
            this.matrixButtonMoveParamDown.Size = new System.Drawing.Size(64, 24);
            this.matrixButtonMoveParamDown.TabIndex = 8;
            this.matrixButtonMoveParamDown.Text = "Ab";
            this.winFormTranslator.SetTranslate(this.matrixButtonMoveParamDown, true);
            this.matrixButtonMoveParamDown.Click += new System.EventHandler(this.matrixButtonMoveParamDown_Click);
            // 
            // matrixButtonForceReset
            // 
            this.matrixButtonForceReset.DisplaySubNavigationIcon = false;
            this.matrixButtonForceReset.Location = new System.Drawing.Point(408, 352);
            this.matrixButtonForceReset.Name = "matrixButtonForceReset";
            this.matrixButtonForceReset.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonForceReset.TabIndex = 9;
            this.matrixButtonForceReset.Text = "Force Rücksetzen";
            this.winFormTranslator.SetTranslate(this.matrixButtonForceReset, true);
            this.matrixButtonForceReset.Click += new System.EventHandler(this.matrixButtonForceReset_Click);
            // 
            // matrixButtonFinish
            // 
            this.matrixButtonFinish.DisplaySubNavigationIcon = false;
            this.matrixButtonFinish.Location = new System.Drawing.Point(520, 352);
            this.matrixButtonFinish.Name = "matrixButtonFinish";
            this.matrixButtonFinish.Size = new System.Drawing.Size(64, 24);
            this.matrixButtonFinish.TabIndex = 8;
            this.matrixButtonFinish.Text = "Ende";
            this.winFormTranslator.SetTranslate(this.matrixButtonFinish, true);
            this.matrixButtonFinish.Click += new System.EventHandler(this.matrixButtonFinish_Click);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(0, 344);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(632, 40);
            this.panel1.TabIndex = 10;
            // 
            // PageWatch
            // 
            this.Controls.Add(this.matrixButtonForceReset);
            this.Controls.Add(this.matrixButtonAddParam);
            this.Controls.Add(this.listViewIoList);
            this.Controls.Add(this.matrixButtonDeleteParam);
            this.Controls.Add(this.matrixButtonMoveParamUp);
            this.Controls.Add(this.matrixButtonForce);
            this.Controls.Add(this.matrixButtonMoveParamDown);
            this.Controls.Add(this.matrixButtonFinish);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PageWatch";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Walks from the current navigation node up through its parents and returns the first
        /// non-empty WatchName property, so a name set on any ancestor menu node applies here. For
        /// example, a page node without the property whose parent has "A" yields "A". Reaching the
        /// top with no name throws ApplicationException.
        /// </summary>
        private string getWatchName()
        {
            NavNode navNode = MF.Services.NavigationController.CurrentNode;
            string watchName = "";
            do
            {
                if (navNode != null)
                {
                    string name = navNode.GetProperty("WatchName");   // specific
                    if (name.Equals(""))
                    {
                        navNode = navNode.ParentNode;
                    }
                    else
                    {
                        watchName = name;
                    }
                }
                else
                {
                    throw new ApplicationException("No watchname ist specified in menustructur !");
                }
            } while (watchName.Equals(""));
            return watchName;
        }

        /// <summary>
        /// Reloads both object tables from the stored lists. Each variable and its force partner is
        /// taken from an existing connected object, connected if it exists unconnected, or newly
        /// created. Asynchronous requests are counted and recorded as pending, and the list is
        /// drawn either right away or by PviVarObjectCreated after the last answer.
        /// </summary>
        private void BuildPviObjectList()
        {
            try
            {
                // Number of connect or create requests that will answer through
                // PviVarObjectCreated.
                int nRequestCounter = 0;
                bAllPviObjectsRequested = false;
                htPviObjectsByTaskVarName.Clear();
                htPviForceObjectsByTaskVarName.Clear();
                PmDataView pmDataViewSetup = MF.Services.PmDataViewForSetup;

                string swWatchName = getWatchName();
                // Storage key of the force list, for example watch "A" gives "A_BuRForce".
                string swForceName = swWatchName + csForceId;

                // get storaged pvi object list
                string watchNames = pmDataViewSetup.GetValue("BuRWatch[" + swWatchName + "].VariableNames",
                    0);

                // fill hashtable htSelectedPlcVarPropertiesByTaskVarName with storaged PlcVarProperties of PviVariables
                htSelectedPlcVarPropertiesByTaskVarName = pageWatchSelect.GetPlcVarProperties(watchNames);
                // Row order comes from this list, while the property table above supplies each
                // entry's details.
                alSelectedPviTaskVarNames = pageWatchSelect.GetStroredPviTaskVarNames(watchNames);

                // get storaged pvi force object list
                string watchNamesForce = pmDataViewSetup.GetValue("BuRWatch[" + swForceName + "].VariableNames",
                    0);

                // fill hashtable htSelectedForcePlcVarPropertiesByTaskVarName with storaged PlcVarProperties of PviForceVariables
                htSelectedForcePlcVarPropertiesByTaskVarName = pageWatchSelect.GetPlcVarProperties(watchNamesForce);

                // create pvi objects, connect to PVI and write to list view
                foreach (PlcVarProperties pp in htSelectedPlcVarPropertiesByTaskVarName.Values)
                {
                    string taskName = pp.TaskName;
                    string plcVarName = pp.VarName;
                    // An existing connected object is preferred, then an unconnected one; a new
                    // object is created only when neither exists.
                    PviObject pviVar = MF.Services.PviCom.GetPviObject(taskName, plcVarName);
                    if (pviVar == null)
                    {
                        pviVar = MF.Services.PviCom.GetNotConnectedPviObject(taskName, plcVarName);
                    }
                    if (pviVar != null)
                    {
                        // An unconnected object is connected asynchronously; its table entry and
                        // value handler are added later in PviVarObjectCreated.
                        if (!pviVar.Connected)
                        {
                            alCreatingVarNames.Add(pviVar.ObjectName);
                            MF.Services.PviCom.ConnectPviObject(pviVar, new PviObjectEventHandler(PviVarObjectCreated));
                            nRequestCounter++;
                        }
                        else
                        {
                            // The presence check builds the "task/variable" form while the store
                            // uses TaskVarName, so both must have the same form for the check to
                            // prevent a second handler.
                            if (!htPviObjectsByTaskVarName.ContainsKey(taskName + "/" + plcVarName))
                            {
                                htPviObjectsByTaskVarName[pp.TaskVarName] = pviVar;
                                pviVar.ReceivedNewValue += new PviObjectEventHandler(PviObject_ReceivedNewValue);
                            }
                        }
                    }
                    else
                    {
                        // The pending entry and count are added before the call and rolled back
                        // when CreateVarObjects returns false, so a failed create never leaves the
                        // list waiting for an answer that will not come.
                        alCreatingVarNames.Add(pp.ObjectName);
                        nRequestCounter++;
                        if (!MF.Services.PviCom.CreateVarObjects(pp, true, new PviObjectEventHandler(PviVarObjectCreated)))
                        {
                            alCreatingVarNames.Remove(pp.ObjectName);
                            nRequestCounter--;
                        }
                    }

                    // create force object
                    string forcetaskVarName;
                    // An array element keeps its index after the suffix: "Main/Arr[3]" becomes
                    // "Main/Arr_BuRForce[3]", while "Main/Speed" becomes "Main/Speed_BuRForce".
                    // WriteListView derives the name the same way, and the two must match.
                    if (pp.TaskVarName.EndsWith("]"))
                    {
                        int idx = pp.TaskVarName.LastIndexOf("[");
                        forcetaskVarName = pp.TaskVarName.Insert(idx, csForceId);
                    }
                    else
                    {
                        forcetaskVarName = pp.TaskVarName + csForceId;
                    }

                    // A force object is set up only when the force list stores a variable under
                    // the derived name.
                    if (htSelectedForcePlcVarPropertiesByTaskVarName.ContainsKey(forcetaskVarName))
                    {
                        PlcVarProperties forcePlcVarProperties = (PlcVarProperties)htSelectedForcePlcVarPropertiesByTaskVarName[forcetaskVarName];
                        string taskNameForce = forcePlcVarProperties.TaskName;
                        string plcVarNameForce = forcePlcVarProperties.VarName;
                        PviObject forceVar = MF.Services.PviCom.GetPviObject(taskNameForce, plcVarNameForce);
                        if (forceVar == null)
                        {
                            forceVar = MF.Services.PviCom.GetNotConnectedPviObject(taskNameForce, plcVarNameForce);
                        }
                        if (forceVar != null)
                        {
                            if (!forceVar.Connected)
                            {
                                alCreatingVarNames.Add(forceVar.ObjectName);
                                MF.Services.PviCom.ConnectPviObject(forceVar, new PviObjectEventHandler(PviVarObjectCreated));
                                nRequestCounter++;
                            }
                            else
                            {
                                if (!htPviForceObjectsByTaskVarName.ContainsKey(taskNameForce + "/" + plcVarNameForce))
                                {
                                    htPviForceObjectsByTaskVarName[forcePlcVarProperties.TaskVarName] = forceVar;
                                    forceVar.ReceivedNewValue += new PviObjectEventHandler(PviForceObject_ReceivedNewValue);
                                }
                                // The table entry is refreshed every time, but the handler is
                                // attached only on first insertion, so repeated builds do not
                                // stack handlers.
                                htPviForceObjectsByTaskVarName[forcePlcVarProperties.TaskVarName] = forceVar;
                            }
                        }
                        else
                        {
                            alCreatingVarNames.Add(forcePlcVarProperties.ObjectName);
                            nRequestCounter++;
                            if (!MF.Services.PviCom.CreateVarObjects(forcePlcVarProperties, true, new PviObjectEventHandler(PviVarObjectCreated)))
                            {
                                alCreatingVarNames.Remove(forcePlcVarProperties.ObjectName);
                                nRequestCounter--;
                            }
                        }
                    }
                }
                // When requests are outstanding the flag now allows PviVarObjectCreated to draw;
                // if every answer already arrived during the loop, no further callback will come,
                // so the list is drawn here. With no requests at all, everything is already in the
                // tables.
                if (nRequestCounter > 0)
                {
                    bAllPviObjectsRequested = true;
                    if (alCreatingVarNames.Count == 0)
                    {
                        WriteListView();
                    }
                }
                else
                {
                    WriteListView();
                }

            }
            catch (Exception exc)
            {
                // Any failure is passed to ErrorHandling.Raise instead of propagating out of the
                // activation handler.
                ErrorHandling.Raise(exc);
            }
        }

        /// <summary>
        /// Rebuilds every row in stored order from objects already in htPviObjectsByTaskVarName and
        /// re-registers each row in htListViewItemsByTaskVarName. It then requests fresh values,
        /// which the ReceivedNewValue handlers write into the value and force cells. BeginUpdate
        /// and EndUpdate bracket the rebuild so the list repaints once.
        /// </summary>
        private void WriteListView()
        {
            try
            {
                listViewIoList.BeginUpdate();
                listViewIoList.HideSelection = false;
                listViewIoList.Items.Clear();
                htListViewItemsByTaskVarName.Clear();

                foreach (string selectedTaskVarName in alSelectedPviTaskVarNames)
                {
                    ListViewItem listViewItem = new ListViewItem();
                    // Must be false, otherwise the force cell's BackColor would be ignored and the
                    // row's style used instead.
                    listViewItem.UseItemStyleForSubItems = false;
                    PviWatchObject pviWatchObject = new PviWatchObject();
                    // An entry missing from the table (object not created or not answered) gives
                    // null here and is skipped.
                    PviObject pviObj = (PviObject)htPviObjectsByTaskVarName[selectedTaskVarName];
                    if (pviObj == null)
                    {
                        continue;
                    }

                    listViewItem.Tag = pviWatchObject;

                    string task = pviObj.TaskName;
                    string variableName = pviObj.VarName;
                    string datatype = "";
                    string length = "";
                    string scope = "";
                    // VarType is read as space-separated name=value pairs. The "VT" entry is
                    // mapped to a PLC type name and, for STRING, "VL" is appended, for example
                    // "STRING [80]".
                    NameValueList typeList = new NameValueList(pviObj.VarType, ' ');
                    datatype = MF.Services.PviCom.GetPlcVarTypeByPviVarType(typeList.GetProperty("VT", ""));
                    if (datatype.Equals("STRING"))
                    {
                        length = typeList.GetProperty("VL", "");
                        datatype = datatype + " [" + length + "]";
                    }
                    scope = pviObj.VarScope;
                    // A PVI object without a scope takes it from the stored properties as "SC="
                    // plus the stored scope, and the value is written back to the object for later
                    // builds.
                    if (scope.Equals(""))
                    {
                        PlcVarProperties tagProp = (PlcVarProperties)htSelectedPlcVarPropertiesByTaskVarName[selectedTaskVarName];
                        if (tagProp != null)
                        {
                            if (!tagProp.VarScope.Equals(""))
                            {
                                scope = "SC=" + tagProp.VarScope;
                                pviObj.VarScope = scope;
                            }
                        }
                    }
                    // Only "SC=g" and "SC=l" are translated; any other scope string is shown as it
                    // is.
                    if (scope.Equals("SC=g"))
                    {
                        scope = "GLOBAL";
                    }
                    else if (scope.Equals("SC=l"))
                    {
                        scope = "LOCAL";
                    }
                    listViewItem.Text = task.Equals("") ? csCPU : task;
                    listViewItem.SubItems.Add(variableName);
                    listViewItem.SubItems.Add(datatype);
                    listViewItem.SubItems.Add(scope);

                    // Force designation
                    string force = "";
                    // The force column holds no text; its background colour shows the force state.
                    listViewItem.SubItems.Add(force);

                    pviWatchObject.PviObject = pviObj;
                    // The row is registered and its value cell is added before the value read is
                    // requested, so PviObject_ReceivedNewValue can find the row and write into
                    // SubItems[5].
                    htListViewItemsByTaskVarName[selectedTaskVarName] = listViewItem;

                    string forcetaskVarName;
                    if (selectedTaskVarName.EndsWith("]"))
                    {
                        int idx = selectedTaskVarName.LastIndexOf("[");
                        forcetaskVarName = selectedTaskVarName.Insert(idx, csForceId);
                    }
                    else
                    {
                        forcetaskVarName = selectedTaskVarName + csForceId;
                    }

                    if (htPviForceObjectsByTaskVarName.ContainsKey(forcetaskVarName))
                    {
                        // Only a PviBool force object is linked. Otherwise a message is shown, the
                        // row keeps no force object, and the Force buttons stay disabled for it.
                        if (htPviForceObjectsByTaskVarName[forcetaskVarName] is PviBool)
                        {
                            PviBool pviForceObj = (PviBool)htPviForceObjectsByTaskVarName[forcetaskVarName];
                            // The force name key lets PviForceObject_ReceivedNewValue, which
                            // builds "task/variable" from the force object, colour this row.
                            htListViewItemsByTaskVarName[pviForceObj] = listViewItem;
                            htListViewItemsByTaskVarName[forcetaskVarName] = listViewItem;

                            pviWatchObject.PviForceObject = pviForceObj;

                            pviForceObj.ReadNewValue();
                            // Green until the first force value arrives;
                            // PviForceObject_ReceivedNewValue switches it to red when the force
                            // flag is true.
                            listViewItem.SubItems[4].BackColor = Color.Green;       // Force Status
                            force = "";
                        }
                        else
                        {
                            MessageBox.Show("Force-Variable " + forcetaskVarName + " ist nicht vom Typ 'BOOL'!");
                        }
                    }
                    listViewItem.SubItems[4].Text = force;      // Force Wert
                    listViewItem.SubItems.Add("");              // Variablen-Wert
                    pviObj.ReadNewValue();

                    listViewIoList.Items.Add(listViewItem);
                }
                listViewIoList.Select();
                listViewIoList.Focus();
                if (listViewIoList.Items.Count > 0)
                {
                    // A remembered index past the end falls back to the first row, for example
                    // saved index 5 with 3 rows selects row 0.
                    if (!(nSelectedItemIdx < listViewIoList.Items.Count))
                    {
                        nSelectedItemIdx = 0;
                    }
                    listViewIoList.Items[nSelectedItemIdx].Focused = true;
                    listViewIoList.Items[nSelectedItemIdx].Selected = true;
                    listViewIoList.EnsureVisible(nSelectedItemIdx);
                }
                listViewIoList.EndUpdate();
            }
            catch (Exception exc)
            {
                ErrorHandling.Raise(exc);
            }
        }


        #region NavigationHelper

        /// <summary>
        /// Refuses activation when no PVI interface exists. It shows a notice dialog bound to the
        /// page's FKeyOk key and sets e.Cancel.
        /// </summary>
        private void navigationHelper_Activating(object sender, CancelEventArgs e)
        {
            if (MF.Services.PviCom == null)
            {
                PageMessageBox pageMessageBox = new PageMessageBox();
                pageMessageBox.MessageBoxButtons = MessageBoxButtons.OK;
                pageMessageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                pageMessageBox.MessageBoxTitle = "Achtung!";
                pageMessageBox.MessageBoxText = "Die PVI-Schnittstelle ist nicht aktiviert!";
                try
                {
                    // If the key name cannot be read, the exception is reported and keyOk keeps
                    // its previous value.
                    keyOk = NavNode.GetKeyDataFromName(navigationHelper.NavNode.GetProperty("FKeyOk"));
                }
                catch (Exception exc)
                {
                    MF.Services.HandleException(exc);
                }
                pageMessageBox.FKeyAssignment = keyOk.ToString();
                MF.Services.MatrixTaskBar.NavigationController.ShowDialogBegin(pageMessageBox, null);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Prepares the page each time it is shown: records the caller, sets button z-order, reads
        /// key bindings, resolves the child pages, and rebuilds the object list when PVI is
        /// available.
        /// </summary>
        private void navigationHelper_Activated(object sender, System.EventArgs e)
        {
            if (MF.Services.NavigationController.IsCalledFromOutside())
            {
                MF.Services.NavigationController.PushCaller();
            }

            // panel1 covers the strip from (0,344) to (632,384), and the buttons sit at y=352 with
            // x up to 584. Sending them to the back hides them behind the panel when the task bar
            // buttons act as function keys.
            if (MF.Services.UseTaskButtonsAsFKeys)
            {
                matrixButtonAddParam.SendToBack();
                matrixButtonDeleteParam.SendToBack();
                matrixButtonFinish.SendToBack();
                matrixButtonForce.SendToBack();
                matrixButtonForceReset.SendToBack();
                matrixButtonMoveParamDown.SendToBack();
                matrixButtonMoveParamUp.SendToBack();
            }
            else
            {
                matrixButtonAddParam.BringToFront();
                matrixButtonDeleteParam.BringToFront();
                matrixButtonFinish.BringToFront();
                matrixButtonForce.BringToFront();
                matrixButtonForceReset.BringToFront();
                matrixButtonMoveParamDown.BringToFront();
                matrixButtonMoveParamUp.BringToFront();
            }

            try
            {
                NavNode navNodePage = navigationHelper.NavNode;

                // function keys
                keyOk = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyOk"));
                // Each binding comes from a node property; one failing property skips the ones
                // after it, which keep their earlier values.
                keyForce = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyForce"));
                keyResetForce = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyResetForce"));
                keyMoveParamUp = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyMoveParamUp"));
                keyMoveParamDown = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyMoveParamDown"));
                keyAddParam = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyAddParam"));
                keyDeleteParam = NavNode.GetKeyDataFromName(navNodePage.GetProperty("FKeyDeleteParam"));

            }
            catch (Exception exc)
            {
                MF.Services.HandleException(exc);
            }

            // The WatchSelect child is required, because its page is cast and used without a null
            // check.
            navNodeWatchSelect = MF.Services.NavigationController.GetNavNodeByFullNavId(
                                                                navigationHelper.NavNode.FullNavId + "/WatchSelect");
            pageWatchSelect = (PageWatchSelect)navNodeWatchSelect.Navigatable;

            navNodeWatchForce = MF.Services.NavigationController.GetNavNodeByFullNavId(
                                                                navigationHelper.NavNode.FullNavId + "/WatchForce");
            // The WatchForce child is optional.
            if (navNodeWatchForce != null)
            {
                pageWatchForce = (PageWatchForce)navNodeWatchForce.Navigatable;
            }

            if (MF.Services.PviCom != null)
            {
                BuildPviObjectList();
            }
        }

        /// <summary>
        /// Maps the configured function keys to button clicks, so a key behaves like its button.
        /// The first matching key in this order wins if two properties name the same key.
        /// </summary>
        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            bLeavePage = false;

            if (e.KeyData == keyResetForce)
            {       
                matrixButtonForceReset.PerformClick();
            }
            else if (e.KeyData == keyAddParam)
            {
                matrixButtonAddParam.PerformClick();
            }
            else if (e.KeyData == keyDeleteParam)
            {
                matrixButtonDeleteParam.PerformClick();
            }
            else if (e.KeyData == keyMoveParamUp)
            {
                matrixButtonMoveParamUp.PerformClick();
            }
            else if (e.KeyData == keyMoveParamDown)
            {
                matrixButtonMoveParamDown.PerformClick();
            }
            else if (e.KeyData == keyForce)
            {
                matrixButtonForce.PerformClick();
            }
            else if (e.KeyData == keyOk)
            {
                matrixButtonFinish.PerformClick();
            }
        }

        /// <summary>
        /// Before the page is left, writes the current rows back as the stored watch and force
        /// lists when they changed. If the setup data is dirty and the user pressed Finish, it asks
        /// whether to save. It also remembers the selected row for the next WriteListView.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, CancelEventArgs e)
        {
            if (MF.Services.PviCom != null)
            {
                if (bChanged)
                {
                    ArrayList alWatchVariables = new ArrayList();
                    ArrayList alForceVariables = new ArrayList();

                    // The stored lists are rebuilt from the rows in their current order. Rows
                    // whose properties cannot be found are dropped, and so are deleted rows, which
                    // no longer exist.
                    foreach (ListViewItem item in listViewIoList.Items)
                    {
                        string task = ((PviWatchObject)item.Tag).PviObject.TaskName;
                        string varName = ((PviWatchObject)item.Tag).PviObject.VarName;
                        // The key is rebuilt from the object as "task/variable", which must match
                        // the keys GetPlcVarProperties produced.
                        PlcVarProperties pp = (PlcVarProperties)htSelectedPlcVarPropertiesByTaskVarName[task + "/" + varName];
                        if (pp != null)
                        {
                            alWatchVariables.Add(pp);
                        }
                        if (((PviWatchObject)item.Tag).PviForceObject != null)
                        {
                            string taskForce = ((PviWatchObject)item.Tag).PviForceObject.TaskName;
                            string varNameForce = ((PviWatchObject)item.Tag).PviForceObject.VarName;
                            PlcVarProperties ppforce = (PlcVarProperties)htSelectedForcePlcVarPropertiesByTaskVarName[taskForce + "/" + varNameForce];
                            if (ppforce != null)
                            {
                                alForceVariables.Add(ppforce);
                            }
                        }
                    }
                    PlcVarProperties[] pvpWatch = new PlcVarProperties[alWatchVariables.Count];
                    alWatchVariables.CopyTo(pvpWatch);
                    string strVariableNamesWatch = pageWatchSelect.BuildStorageStringFromPlcVarProperties(pvpWatch);
                    MF.Services.PmDataViewForSetup.SetValue("BuRWatch[" + getWatchName() + "].VariableNames", 0, strVariableNamesWatch);

                    PlcVarProperties[] pvpForce = new PlcVarProperties[alForceVariables.Count];
                    alForceVariables.CopyTo(pvpForce);
                    string strVariableNamesForce = pageWatchSelect.BuildStorageStringFromPlcVarProperties(pvpForce);
                    // The literal "_BuRForce" here must stay equal to csForceId used when loading.
                    MF.Services.PmDataViewForSetup.SetValue("BuRWatch[" + getWatchName() + "_BuRForce].VariableNames", 0, strVariableNamesForce);
                    bChanged = false;
                }
                // Only leaving through Finish prompts. The dialog's Yes, No and Cancel results are
                // handled in processDialogResultIsDirty.
                if (MF.Services.PmDataViewForSetup.IsDirty("BuRWatch") && bLeavePage)
                {
                    PageMessageBox pageMessageBox = new PageMessageBox();
                    pageMessageBox.MessageBoxButtons = MessageBoxButtons.YesNoCancel;
                    pageMessageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                    pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Die Watch-Konfiguration wurde geändert!");
                    pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Vor dem Verlassen speichern?");
                    pageMessageBox.FKeyAssignment = "F10;F9;F6";
                    MF.Services.NavigationController.ShowDialogBegin(pageMessageBox,
                        new de.dordato.winforms.DialogResultHandler(processDialogResultIsDirty));
                }

                if (listViewIoList.SelectedItems.Count > 0)
                {
                    nSelectedItemIdx = listViewIoList.SelectedItems[0].Index;
                }
            }
        }

        /// <summary>
        /// Yes saves the "BuRWatch" setup data and No reloads it, dropping the unsaved edits; each
        /// ends the dialog with false. Any other result ends it with true.
        /// </summary>
        private void processDialogResultIsDirty(DialogResult dialogResult)
        {
            if (dialogResult.Equals(DialogResult.Yes))
            {
                MF.Services.PmDataViewForSetup.Save("BuRWatch");
                MF.Services.NavigationController.ShowDialogEnd(false);
            }
            else if (dialogResult.Equals(DialogResult.No))
            {
                MF.Services.PmDataViewForSetup.Load("BuRWatch");
                MF.Services.NavigationController.ShowDialogEnd(false);
            }
            else
            {
                MF.Services.NavigationController.ShowDialogEnd(true);
            }
        }

        /// <summary>
        /// Only after Finish are the value handlers detached; navigating to a child page keeps them
        /// so values still update on return.
        /// </summary>
        private void navigationHelper_DeActivated(object sender, EventArgs e)
        {
            if (bLeavePage) 
                foreach (PviObject obj in htPviObjectsByTaskVarName.Values)
                {
                    obj.ReceivedNewValue -= new PviObjectEventHandler(PviObject_ReceivedNewValue);
                }
        }

        #endregion


        #region EventHandler

        /// <summary>
        /// Completes one pending connect or create request. The object is filed as a force object
        /// when its variable name contains csForceId and as a value object otherwise, keyed by
        /// "task/variable", and its update handler is attached once. Objects not in the pending
        /// list are not filed, but a draw check still follows.
        /// </summary>
        private void PviVarObjectCreated(object sender, PviObjectEventArgs e)
        {
            string taskName = e.PviObject.TaskName + "/" + e.PviObject.VarName;
            if (alCreatingVarNames.Contains(e.PviObject.ObjectName))
            {
                alCreatingVarNames.Remove(e.PviObject.ObjectName);
                if (e.PviObject.VarName.IndexOf(csForceId) >= 0)
                {
                    if (!htPviForceObjectsByTaskVarName.ContainsKey(taskName))
                    {
                        htPviForceObjectsByTaskVarName[taskName] = e.PviObject;
                        e.PviObject.ReceivedNewValue += new PviObjectEventHandler(PviForceObject_ReceivedNewValue);
                    }
                }
                else
                {
                    if (!htPviObjectsByTaskVarName.ContainsKey(taskName))
                    {
                        htPviObjectsByTaskVarName[taskName] = e.PviObject;
                        e.PviObject.ReceivedNewValue += new PviObjectEventHandler(PviObject_ReceivedNewValue);
                    }
                }
            }
            // Drawing waits until BuildPviObjectList has finished requesting and the last pending
            // answer has arrived.
            if (bAllPviObjectsRequested && alCreatingVarNames.Count == 0)
            {
                WriteListView();
            }
        }

        /// <summary>
        /// The only place bLeavePage becomes true, so only this path triggers the save prompt and
        /// handler removal.
        /// </summary>
        private void matrixButtonFinish_Click(object sender, EventArgs e)
        {
            bLeavePage = true;
            MF.Services.NavigationController.NavigateToCaller();
        }

        /// <summary>
        /// Writes false to every force object in the table, not just the selected row's. Objects
        /// whose name lacks the force suffix are skipped before the PviBool cast.
        /// </summary>
        private void matrixButtonForceReset_Click(object sender, EventArgs e)
        {
            // force execution
            if (MF.Services.PviCom != null)
            {

                foreach (PviObject o in htPviForceObjectsByTaskVarName.Values)
                {
                    if (o.VarName.IndexOf(csForceId) >= 0)
                    {
                        ((PviBool)o).setVal(false);
                    }
                }
                listViewIoList.Select();
                listViewIoList.Focus();
            }
        }

        /// <summary>
        /// Opens the force page for the selected row. This requires the WatchForce child, access at
        /// its level, and a force object on the row; both objects are handed to PageWatchForce
        /// before navigating.
        /// </summary>
        private void matrixButtonForce_Click(object sender, EventArgs e)
        {
            bLeavePage = false;

            // link to force page
            if (MF.Services.PviCom != null)
            {
                if (navNodeWatchForce != null && MF.Services.PmDataViewForSetup.RequestAccess(navNodeWatchForce.GetAccessLevel()))
                {
                    if (pageWatchForce != null)
                    {
                        if (listViewIoList.SelectedItems.Count > 0)
                        {
                            PviWatchObject watchObj = (PviWatchObject)listViewIoList.SelectedItems[0].Tag;
                            if (watchObj.PviForceObject != null)
                            {
                                pageWatchForce.PviVariable = watchObj.PviObject;
                                pageWatchForce.PviForceVariable = watchObj.PviForceObject;
                                MF.Services.NavigationController.NavigateTo(navNodeWatchForce.FullNavId, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected row one place down by removing and reinserting it, for example index
        /// 2 of 5 goes to 3. The last row does not move, and bChanged marks the new order for
        /// saving.
        /// </summary>
        private void matrixButtonMoveParamDown_Click(object sender, EventArgs e)
        {
            if (MF.Services.PviCom != null)
            {
                if (listViewIoList.SelectedIndices.Count > 0)
                {
                    int idx = listViewIoList.SelectedIndices[0];
                    if (idx < (listViewIoList.Items.Count - 1))
                    {
                        ListViewItem item = listViewIoList.SelectedItems[0];
                        listViewIoList.Items.RemoveAt(idx);
                        listViewIoList.Items.Insert(idx + 1, item);
                        listViewIoList.SelectedItems[0].Focused = true;
                        bChanged = true;
                    }
                    listViewIoList.Select();
                    listViewIoList.Focus();
                }
            }
        }

        /// <summary>
        /// Mirror of the move-down case: row 0 does not move, and any other row goes to idx - 1.
        /// </summary>
        private void matrixButtonMoveParamUp_Click(object sender, EventArgs e)
        {
            if (MF.Services.PviCom != null)
            {
                if (listViewIoList.SelectedIndices.Count > 0)
                {
                    int idx = listViewIoList.SelectedIndices[0];
                    if (idx > 0)
                    {
                        ListViewItem item = listViewIoList.SelectedItems[0];
                        listViewIoList.Items.RemoveAt(idx);
                        listViewIoList.Items.Insert(idx - 1, item);
                        listViewIoList.SelectedItems[0].Focused = true;
                        bChanged = true;
                    }
                    listViewIoList.Select();
                    listViewIoList.Focus();
                }
            }
        }

        /// <summary>
        /// Opens the WatchSelect page after an access check and passes it the current watch name;
        /// rows are rebuilt from storage on the next activation.
        /// </summary>
        private void matrixButtonAddParam_Click(object sender, EventArgs e)
        {
            bLeavePage = false;

            // link to PageWatchSelect ... with add
            if (MF.Services.PviCom != null)
            {
                if (MF.Services.PmDataViewForSetup.RequestAccess(navNodeWatchSelect.GetAccessLevel()))
                {
                    pageWatchSelect.WatchName = getWatchName();
                    MF.Services.NavigationController.NavigateTo(navNodeWatchSelect.FullNavId, false);
                }
            }
        }

        /// <summary>
        /// Removes only the row; the object tables keep their entries, and storage is rewritten on
        /// deactivation. Selection stays at the same index or moves to the new last row, for
        /// example deleting index 3 of 4 selects index 2.
        /// </summary>
        private void matrixButtonDeleteParam_Click(object sender, EventArgs e)
        {
            if (MF.Services.PviCom != null)
            {
                if (listViewIoList.SelectedItems.Count > 0)
                {
                    int idx = listViewIoList.SelectedItems[0].Index;
                    listViewIoList.SelectedItems[0].Remove();
                    bChanged = true;
                    if (listViewIoList.Items.Count > 0)
                    {
                        if (!(idx < listViewIoList.Items.Count))
                        {
                            idx = listViewIoList.Items.Count - 1;
                        }
                        listViewIoList.Items[idx].Focused = true;
                        listViewIoList.Items[idx].Selected = true;
                    }
                    listViewIoList.Select();
                    listViewIoList.Focus();
                }
            }
        }

        /// <summary>
        /// Writes the new value as text into column 5 of the row registered for "task/variable".
        /// Updates for objects without a row are ignored.
        /// </summary>
        private void PviObject_ReceivedNewValue(object sender, PviObjectEventArgs e)
        {
            ListViewItem item = (ListViewItem)htListViewItemsByTaskVarName[e.PviObject.TaskName + "/" + e.PviObject.VarName];
            if (item != null)
            {
                item.SubItems[5].Text = e.PviObject.GetValString();
            }
        }

        /// <summary>
        /// Colours the force cell from the boolean force value: red when forced, green when not.
        /// </summary>
        private void PviForceObject_ReceivedNewValue(object sender, PviObjectEventArgs e)
        {
            ListViewItem item2 = (ListViewItem)htListViewItemsByTaskVarName[e.PviObject.TaskName + "/" + e.PviObject.VarName];
            if (item2 != null)
            {
                bool bForceVal = ((PviBool)e.PviObject).getVal();
                if (!bForceVal)
                {
                    item2.SubItems[4].BackColor = Color.Green;       // Force Status
                }
                else
                {
                    item2.SubItems[4].BackColor = Color.Red;     // Force Status
                }
            }
        }

        #endregion

        /// <summary>
        /// Enables Delete, Up and Down whenever a row is selected. Force and Force Reset are
        /// enabled only when that row has a force object.
        /// </summary>
        private void listViewIoList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (listViewIoList.SelectedItems.Count > 0)
            {
                PviWatchObject pwo = listViewIoList.SelectedItems[0].Tag as PviWatchObject;
                if (pwo != null && pwo.PviForceObject != null)
                {
                    matrixButtonForce.Enabled = true;
                    matrixButtonForceReset.Enabled = true;
                }
                else
                {
                    matrixButtonForce.Enabled = false;
                    matrixButtonForceReset.Enabled = false;
                }
                matrixButtonDeleteParam.Enabled = true;
            }
            else {
                matrixButtonDeleteParam.Enabled = false;
                matrixButtonForce.Enabled = false;
                matrixButtonForceReset.Enabled = false;
            } 
            matrixButtonMoveParamDown.Enabled = matrixButtonMoveParamUp.Enabled = matrixButtonDeleteParam.Enabled;
        }
    }
}
