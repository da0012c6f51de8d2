/*
 * Filters the entries of a LogListView and lets the user build, save and load those filters. The
 * control hooks the view's FilteringEntry event and drops entries whose verbosity is above
 * LogVerbosity or that match no line of FilterCriteria. Lines of FilterCriteria are alternatives
 * and the arguments inside a line must all hold; they are drawn as labels in
 * flowLayoutPanelFilter, edited through the context menus or pmEditFunctionArgument, and stored in
 * the setup data view under "System.Logging[SelectorValue].Filter[name]" with a channel list. A
 * thread pool job reads the loaded days, collects function names and values for the "add"
 * submenus, and raises LogAnalysisCompleted when done; nLogAnalysisState under oLockLogAnalysis
 * decides whether a job starts, reruns or stops. LogListView and LogChannelNames must be set
 * before Start, which does one-time setup and then loads the filter named in pmEditFilterName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using de.dordato.util;

namespace de.dordato.logging
{
    /// <summary>
    /// User control that sits above a LogListView; it owns no log data itself and only decides,
    /// entry by entry, what the assigned view keeps.
    /// </summary>
    public class LogFilter : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Holds the name of the current stored filter; its encoded value is the key inside
        /// "Filter[...]" for every load, save and delete.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEditFilterName;

        /// <summary>
        /// The view being filtered; the LogListView setter keeps the FilteringEntry subscription on
        /// exactly the assigned view.
        /// </summary>
        LogListView _LogListView = null;
        /// <summary>
        /// All channels offered in the channel menu; also the fallback channel set when a stored
        /// filter has no channel filter.
        /// </summary>
        string[] _LogChannelNames = null;
        /// <summary>
        /// Key placed inside "System.Logging[...]" for every setup path this control reads or
        /// writes.
        /// </summary>
        string _SelectorValue = "All";
        /// <summary>
        /// Starts as the list parsed from an empty string; while it has no lines CheckLogEntry lets
        /// every entry through that passes the verbosity check.
        /// </summary>
        de.dordato.util.FunctionList _FilterCriteria = de.dordato.util.FunctionList.FromString("");

        /// <summary>
        /// Set once by Start and never cleared, so Stop followed by Start does not subscribe the
        /// handlers a second time.
        /// </summary>
        bool bInitialized = false;
        /// <summary>
        /// Set by Start and cleared by Stop; while false, changing LogListView or the display depth
        /// does not start an analysis.
        /// </summary>
        private bool bStarted = false;

        private de.dordato.winforms.FlexMenu flexMenuFilters;
        private System.Windows.Forms.MenuItem menuItemFilters_AddFilter;
        private System.Windows.Forms.MenuItem menuItemFilters_RemoveFilter;
        private System.Windows.Forms.MenuItem menuItemFilters_EditFilter;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelFilter;


        #region Log analysis

        // state is one of these:

        /// <summary>
        /// Enough data analyzed.
        /// No new job scheduled.
        /// </summary>
        const int nsAnalyzed = 2;

        /// <summary>
        /// Analysis job is running.
        /// </summary>
        const int nsAnalyzing = 1;

        /// <summary>
        /// No analysis job is running.
        /// A new job may be scheduled.
        /// </summary>
        const int nsIdle = 0;

        /// <summary>
        /// Analysis job is running.
        /// A new job is scheduled when it has finished.
        /// </summary>
        const int nsFilterAdded = 3;

        /// <summary>
        /// Transitions: UpdateLogAnalysis moves Idle to Analyzing; InvalidateLogAnalysis moves
        /// Analyzed to Idle and Analyzing to FilterAdded; a finished job moves FilterAdded back to
        /// Analyzing and requeues itself, or Analyzing to Analyzed; a failed job sets Idle.
        /// </summary>
        private int nLogAnalysisState = nsIdle;
        /// <summary>
        /// Guards every read and write of nLogAnalysisState, both on the UI thread and in the pool
        /// job.
        /// </summary>
        private object oLockLogAnalysis = new object();

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Result of the last finished analysis: function name to a sorted list of seen values. The
        /// job swaps in a whole new dictionary instead of changing this one.
        /// </summary>
        private Dictionary<string, List<string>> functionArgsByNames = new Dictionary<string, List<string>>();
        /// <summary>
        /// Dictionary being filled by the running job; it becomes functionArgsByNames once the job
        /// has read all entries.
        /// </summary>
        private Dictionary<string, List<string>> collectedFunctionArgsByNames = new Dictionary<string, List<string>>();
        #endregion
        /// <summary>
        /// Editor for one filter argument; StartEditFilter loads the selected argument into it and
        /// its PmValidated handler writes the result back.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEditFunctionArgument;
        private de.dordato.pm.winforms.PmEdit pmEditDisplayDepthDays;
        private de.dordato.winforms.FlexButton flexButtonExtendFilter;
        private de.dordato.winforms.FlexButton flexButtonChannels;
        private de.dordato.winforms.FlexMenu flexMenuChannels;
        protected de.dordato.pm.winforms.PmMiniTouchKeyboardController pmMiniTouchKeyboardController;
        private de.dordato.winforms.FlexButton flexButtonClearFilter;
        private de.dordato.winforms.FlexPanel flexPanelMain;
        private de.dordato.winforms.FlexPanel flexPanelHeader;
        private de.dordato.winforms.FlexPanel flexPanelDetails;
        private de.dordato.winforms.FlexPanel flexPanelDetailsHeader;
        private de.dordato.winforms.FlexPanel flexPanelDetailsFilter;
        private de.dordato.winforms.FlexButton flexButtonDeleteFilterName;
        private System.Windows.Forms.ImageList imageListExtentFilter;
        private de.dordato.pm.winforms.PmEdit pmEditVerbosity;
        private de.dordato.pm.winforms.PmEdit pmEditWriteVerbosity;
        private de.dordato.winforms.FlexButton flexButtonSaveAs;
        #region Filter logic

        /// <summary>
        /// Reentrancy guard for RefreshContent, which sets PM values whose change events could lead
        /// back into it.
        /// </summary>
        bool bIsInRefreshContent = false;

        /// <summary>
        /// Filter line behind the label last pressed; null after a press on the empty panel, in
        /// which case adding a value starts a new line.
        /// </summary>
        Function selectedFilterLine = null;
        /// <summary>
        /// Argument index inside selectedFilterLine; -1 when an OR label or the empty panel was
        /// pressed, so editing and removing are unavailable.
        /// </summary>
        int selectedFilterArgumentIndex = -1;
        #endregion


        #region Constructor

        public LogFilter()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Right-clicking the empty filter area opens the same menu that every label gets in
            // RefreshContent.
            flowLayoutPanelFilter.ContextMenu = flexMenuFilters;
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout: flexPanelMain stacks the header row (write verbosity, display days, filter name,
        /// clear, expand) over the details row (verbosity, channels, delete, save as, label panel);
        /// pmEditFunctionArgument is added straight to the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogFilter));
            this.imageListExtentFilter = new System.Windows.Forms.ImageList(this.components);
            this.flexPanelMain = new de.dordato.winforms.FlexPanel();
            this.flexPanelHeader = new de.dordato.winforms.FlexPanel();
            this.pmEditWriteVerbosity = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDisplayDepthDays = new de.dordato.pm.winforms.PmEdit();
            this.pmEditFilterName = new de.dordato.pm.winforms.PmEdit();
            this.flexButtonClearFilter = new de.dordato.winforms.FlexButton();
            this.flexButtonExtendFilter = new de.dordato.winforms.FlexButton();
            this.flexPanelDetails = new de.dordato.winforms.FlexPanel();
            this.flexPanelDetailsHeader = new de.dordato.winforms.FlexPanel();
            this.pmEditVerbosity = new de.dordato.pm.winforms.PmEdit();
            this.flexPanelDetailsFilter = new de.dordato.winforms.FlexPanel();
            this.flexButtonChannels = new de.dordato.winforms.FlexButton();
            this.flexMenuChannels = new de.dordato.winforms.FlexMenu();
            this.flexButtonDeleteFilterName = new de.dordato.winforms.FlexButton();
            this.flexButtonSaveAs = new de.dordato.winforms.FlexButton();
            this.flowLayoutPanelFilter = new System.Windows.Forms.FlowLayoutPanel();
            this.pmEditFunctionArgument = new de.dordato.pm.winforms.PmEdit();
            this.flexMenuFilters = new de.dordato.winforms.FlexMenu();
            this.menuItemFilters_AddFilter = new System.Windows.Forms.MenuItem();
            this.menuItemFilters_RemoveFilter = new System.Windows.Forms.MenuItem();
            this.menuItemFilters_EditFilter = new System.Windows.Forms.MenuItem();
            this.pmMiniTouchKeyboardController = new de.dordato.pm.winforms.PmMiniTouchKeyboardController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
            this.flexPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeader)).BeginInit();
            this.flexPanelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditWriteVerbosity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisplayDepthDays)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFilterName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetails)).BeginInit();
            this.flexPanelDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetailsHeader)).BeginInit();
            this.flexPanelDetailsHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditVerbosity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetailsFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFunctionArgument)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            // 
            // imageListExtentFilter
            // 
            this.imageListExtentFilter.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListExtentFilter.ImageStream")));
            this.imageListExtentFilter.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListExtentFilter.Images.SetKeyName(0, "OpenExtensionBelow.png");
            this.imageListExtentFilter.Images.SetKeyName(1, "CloseExtensionBelow.png");
            // 
            // flexPanelMain
            // 
            this.flexPanelMain.BorderWidth = 0;
            this.flexPanelMain.ColumnCount = 1;
            this.flexPanelMain.Controls.Add(this.flexPanelHeader);
            this.flexPanelMain.Controls.Add(this.flexPanelDetails);
            this.flexPanelMain.HideColumns = 0;
            this.flexPanelMain.HideRows = 0;
            this.flexPanelMain.HorizontalConstraints = "";
            this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
            this.flexPanelMain.Name = "flexPanelMain";
            this.flexPanelMain.RowCount = 2;
            this.flexPanelMain.Size = new System.Drawing.Size(693, 163);
            this.flexPanelMain.Spacing = 0;
            this.flexPanelMain.TabIndex = 4;
            this.flexPanelMain.VerticalConstraints = "20%;";
            // 
            // flexPanelHeader
            // 
            this.flexPanelHeader.BorderWidth = 4;
            this.flexPanelHeader.ColumnCount = 5;
            this.flexPanelHeader.Controls.Add(this.pmEditWriteVerbosity);
            this.flexPanelHeader.Controls.Add(this.pmEditDisplayDepthDays);
            this.flexPanelHeader.Controls.Add(this.pmEditFilterName);
            this.flexPanelHeader.Controls.Add(this.flexButtonClearFilter);
            this.flexPanelHeader.Controls.Add(this.flexButtonExtendFilter);
            this.flexPanelHeader.HideColumns = 0;
            this.flexPanelHeader.HideRows = 0;
            this.flexPanelHeader.HorizontalConstraints = "30%;15%;45%;";
            this.flexPanelHeader.Location = new System.Drawing.Point(0, 0);
            this.flexPanelHeader.Name = "flexPanelHeader";
            this.flexPanelHeader.RowCount = 1;
            this.flexPanelHeader.Size = new System.Drawing.Size(693, 32);
            this.flexPanelHeader.Spacing = 4;
            this.flexPanelHeader.TabIndex = 0;
            this.flexPanelHeader.VerticalConstraints = "";
            // 
            // pmEditWriteVerbosity
            // 
            this.pmEditWriteVerbosity.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditWriteVerbosity.LabelSizeRel = 70;
            this.pmEditWriteVerbosity.Location = new System.Drawing.Point(4, 4);
            this.pmEditWriteVerbosity.Name = "pmEditWriteVerbosity";
            this.pmEditWriteVerbosity.NavGroupId = "";
            this.pmEditWriteVerbosity.NavOperator = null;
            this.pmEditWriteVerbosity.PmAttributes = "";
            this.pmEditWriteVerbosity.PmDataViewName = "SetupView";
            this.pmEditWriteVerbosity.PmId = "System.Logging.WriteVerbosity";
            this.pmEditWriteVerbosity.PmMiniTouchKeyboardActive = false;
            this.pmEditWriteVerbosity.PmRowsOffset = 0;
            this.pmEditWriteVerbosity.ReadOnly = false;
            this.pmEditWriteVerbosity.Size = new System.Drawing.Size(200, 24);
            this.pmEditWriteVerbosity.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditWriteVerbosity.TabIndex = 3;
            this.pmEditWriteVerbosity.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditWriteVerbosity_PmValueChange);
            // 
            // pmEditDisplayDepthDays
            // 
            this.pmEditDisplayDepthDays.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDisplayDepthDays.LabelSizeRel = 70;
            this.pmEditDisplayDepthDays.Location = new System.Drawing.Point(208, 4);
            this.pmEditDisplayDepthDays.Name = "pmEditDisplayDepthDays";
            this.pmEditDisplayDepthDays.NavGroupId = "";
            this.pmEditDisplayDepthDays.NavOperator = null;
            this.pmEditDisplayDepthDays.PmAttributes = "";
            this.pmEditDisplayDepthDays.PmDataViewName = "SetupView";
            this.pmEditDisplayDepthDays.PmId = "System.Logging.DisplayDepthDays";
            this.pmEditDisplayDepthDays.PmMiniTouchKeyboardActive = false;
            this.pmEditDisplayDepthDays.PmRowsOffset = 0;
            this.pmEditDisplayDepthDays.ReadOnly = false;
            this.pmEditDisplayDepthDays.Size = new System.Drawing.Size(100, 24);
            this.pmEditDisplayDepthDays.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDisplayDepthDays.TabIndex = 0;
            this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditDisplayDepthDays, true);
            this.pmEditDisplayDepthDays.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditDisplayDepthDays_PmValueChange);
            // 
            // pmEditFilterName
            // 
            this.pmEditFilterName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditFilterName.LabelSizeRel = 30;
            this.pmEditFilterName.Location = new System.Drawing.Point(312, 4);
            this.pmEditFilterName.Name = "pmEditFilterName";
            this.pmEditFilterName.NavGroupId = "";
            this.pmEditFilterName.NavOperator = null;
            this.pmEditFilterName.PmAttributes = "";
            this.pmEditFilterName.PmDataViewName = "SetupView";
            this.pmEditFilterName.PmId = "System.Logging.CurrentFilter";
            this.pmEditFilterName.PmMiniTouchKeyboardActive = false;
            this.pmEditFilterName.PmRowsOffset = 0;
            this.pmEditFilterName.ReadOnly = false;
            this.pmEditFilterName.Size = new System.Drawing.Size(301, 24);
            this.pmEditFilterName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditFilterName.TabIndex = 0;
            this.pmEditFilterName.PmValidated += new de.dordato.pm.core.PmDataEventHandler(this.pmEditFilterName_PmValidated);
            this.pmEditFilterName.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditFilterName_PmValueChange);
            // 
            // flexButtonClearFilter
            // 
            this.flexButtonClearFilter.DisplaySubNavigationIcon = false;
            this.flexButtonClearFilter.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonClearFilter.Image")));
            this.flexButtonClearFilter.Location = new System.Drawing.Point(617, 4);
            this.flexButtonClearFilter.Name = "flexButtonClearFilter";
            this.flexButtonClearFilter.Size = new System.Drawing.Size(34, 24);
            this.flexButtonClearFilter.TabIndex = 1;
            this.flexButtonClearFilter.UseVisualStyleBackColor = true;
            this.flexButtonClearFilter.Click += new System.EventHandler(this.flexButtonClearFilter_Click);
            // 
            // flexButtonExtendFilter
            // 
            this.flexButtonExtendFilter.DisplaySubNavigationIcon = false;
            this.flexButtonExtendFilter.ImageIndex = 0;
            this.flexButtonExtendFilter.ImageList = this.imageListExtentFilter;
            this.flexButtonExtendFilter.Location = new System.Drawing.Point(655, 4);
            this.flexButtonExtendFilter.Name = "flexButtonExtendFilter";
            this.flexButtonExtendFilter.Size = new System.Drawing.Size(34, 24);
            this.flexButtonExtendFilter.TabIndex = 1;
            this.flexButtonExtendFilter.UseVisualStyleBackColor = true;
            this.flexButtonExtendFilter.Click += new System.EventHandler(this.flexButtonExtendFilter_Click);
            // 
            // flexPanelDetails
            // 
            this.flexPanelDetails.BorderWidth = 0;
            this.flexPanelDetails.ColumnCount = 1;
            this.flexPanelDetails.Controls.Add(this.flexPanelDetailsHeader);
            this.flexPanelDetails.Controls.Add(this.flowLayoutPanelFilter);
            this.flexPanelDetails.HideColumns = 0;
            this.flexPanelDetails.HideRows = 0;
            this.flexPanelDetails.HorizontalConstraints = "";
            this.flexPanelDetails.Location = new System.Drawing.Point(0, 32);
            this.flexPanelDetails.Name = "flexPanelDetails";
            this.flexPanelDetails.RowCount = 2;
            this.flexPanelDetails.Size = new System.Drawing.Size(693, 131);
            this.flexPanelDetails.Spacing = 0;
            this.flexPanelDetails.TabIndex = 0;
            this.flexPanelDetails.VerticalConstraints = "25%";
            // 
            // flexPanelDetailsHeader
            // 
            this.flexPanelDetailsHeader.BorderWidth = 4;
            this.flexPanelDetailsHeader.ColumnCount = 5;
            this.flexPanelDetailsHeader.Controls.Add(this.pmEditVerbosity);
            this.flexPanelDetailsHeader.Controls.Add(this.flexPanelDetailsFilter);
            this.flexPanelDetailsHeader.Controls.Add(this.flexButtonChannels);
            this.flexPanelDetailsHeader.Controls.Add(this.flexButtonDeleteFilterName);
            this.flexPanelDetailsHeader.Controls.Add(this.flexButtonSaveAs);
            this.flexPanelDetailsHeader.HideColumns = 0;
            this.flexPanelDetailsHeader.HideRows = 0;
            this.flexPanelDetailsHeader.HorizontalConstraints = "30%;";
            this.flexPanelDetailsHeader.Location = new System.Drawing.Point(0, 0);
            this.flexPanelDetailsHeader.Name = "flexPanelDetailsHeader";
            this.flexPanelDetailsHeader.RowCount = 1;
            this.flexPanelDetailsHeader.Size = new System.Drawing.Size(693, 32);
            this.flexPanelDetailsHeader.Spacing = 4;
            this.flexPanelDetailsHeader.TabIndex = 0;
            this.flexPanelDetailsHeader.VerticalConstraints = "";
            // 
            // pmEditVerbosity
            // 
            this.pmEditVerbosity.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditVerbosity.LabelSizeRel = 70;
            this.pmEditVerbosity.Location = new System.Drawing.Point(4, 4);
            this.pmEditVerbosity.Name = "pmEditVerbosity";
            this.pmEditVerbosity.NavGroupId = "";
            this.pmEditVerbosity.NavOperator = null;
            this.pmEditVerbosity.PmAttributes = "";
            this.pmEditVerbosity.PmDataViewName = "SetupView";
            this.pmEditVerbosity.PmId = "System.Logging.Filter.Verbosity";
            this.pmEditVerbosity.PmMiniTouchKeyboardActive = false;
            this.pmEditVerbosity.PmRowsOffset = 0;
            this.pmEditVerbosity.ReadOnly = false;
            this.pmEditVerbosity.Size = new System.Drawing.Size(200, 24);
            this.pmEditVerbosity.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditVerbosity.TabIndex = 3;
            this.pmEditVerbosity.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditVerbosity_PmValueChange);
            // 
            // flexPanelDetailsFilter
            // 
            this.flexPanelDetailsFilter.BorderWidth = 0;
            this.flexPanelDetailsFilter.ColumnCount = 0;
            this.flexPanelDetailsFilter.HideColumns = 0;
            this.flexPanelDetailsFilter.HideRows = 0;
            this.flexPanelDetailsFilter.HorizontalConstraints = "";
            this.flexPanelDetailsFilter.Location = new System.Drawing.Point(208, 4);
            this.flexPanelDetailsFilter.Name = "flexPanelDetailsFilter";
            this.flexPanelDetailsFilter.RowCount = 1;
            this.flexPanelDetailsFilter.Size = new System.Drawing.Size(117, 24);
            this.flexPanelDetailsFilter.Spacing = 0;
            this.flexPanelDetailsFilter.TabIndex = 0;
            this.flexPanelDetailsFilter.VerticalConstraints = "";
            // 
            // flexButtonChannels
            // 
            this.flexButtonChannels.DisplaySubNavigationIcon = false;
            this.flexButtonChannels.Location = new System.Drawing.Point(329, 4);
            this.flexButtonChannels.Name = "flexButtonChannels";
            this.flexButtonChannels.PopDownMenu = this.flexMenuChannels;
            this.flexButtonChannels.Size = new System.Drawing.Size(117, 24);
            this.flexButtonChannels.TabIndex = 1;
            this.flexButtonChannels.Text = "Kanäle";
            this.flexButtonChannels.UseVisualStyleBackColor = true;
            // 
            // flexMenuChannels
            // 
            this.flexMenuChannels.BackColor = System.Drawing.SystemColors.Menu;
            this.flexMenuChannels.Font = new System.Drawing.Font("Arial Unicode MS", 10F);
            this.flexMenuChannels.ForeColor = System.Drawing.SystemColors.MenuText;
            this.flexMenuChannels.GrayedBackColor = System.Drawing.SystemColors.GrayText;
            this.flexMenuChannels.GrayedForeColor = System.Drawing.SystemColors.GrayText;
            this.flexMenuChannels.Height = 35;
            this.flexMenuChannels.SelectedBackColor = System.Drawing.SystemColors.Highlight;
            this.flexMenuChannels.SelectedForeColor = System.Drawing.SystemColors.HighlightText;
            // 
            // flexButtonDeleteFilterName
            // 
            this.flexButtonDeleteFilterName.DisplaySubNavigationIcon = false;
            this.flexButtonDeleteFilterName.Location = new System.Drawing.Point(450, 4);
            this.flexButtonDeleteFilterName.Name = "flexButtonDeleteFilterName";
            this.flexButtonDeleteFilterName.Size = new System.Drawing.Size(117, 24);
            this.flexButtonDeleteFilterName.TabIndex = 2;
            this.flexButtonDeleteFilterName.Text = "Filter löschen";
            this.flexButtonDeleteFilterName.UseVisualStyleBackColor = true;
            this.flexButtonDeleteFilterName.Click += new System.EventHandler(this.flexButtonDeleteFilterName_Click);
            // 
            // flexButtonSaveAs
            // 
            this.flexButtonSaveAs.DisplaySubNavigationIcon = false;
            this.flexButtonSaveAs.Location = new System.Drawing.Point(571, 4);
            this.flexButtonSaveAs.Name = "flexButtonSaveAs";
            this.flexButtonSaveAs.Size = new System.Drawing.Size(118, 24);
            this.flexButtonSaveAs.TabIndex = 1;
            this.flexButtonSaveAs.Text = "Speichern unter..";
            this.flexButtonSaveAs.UseVisualStyleBackColor = true;
            this.flexButtonSaveAs.Click += new System.EventHandler(this.flexButtonSaveAs_Click);
            // 
            // flowLayoutPanelFilter
            // 
            this.flowLayoutPanelFilter.AutoScroll = true;
            this.flowLayoutPanelFilter.BackColor = System.Drawing.SystemColors.Window;
            this.flowLayoutPanelFilter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.flowLayoutPanelFilter.Location = new System.Drawing.Point(0, 32);
            this.flowLayoutPanelFilter.MinimumSize = new System.Drawing.Size(80, 10);
            this.flowLayoutPanelFilter.Name = "flowLayoutPanelFilter";
            this.flowLayoutPanelFilter.Size = new System.Drawing.Size(693, 99);
            this.flowLayoutPanelFilter.TabIndex = 3;
            // 
            // pmEditFunctionArgument
            // 
            this.pmEditFunctionArgument.Location = new System.Drawing.Point(205, 4);
            this.pmEditFunctionArgument.Name = "pmEditFunctionArgument";
            this.pmEditFunctionArgument.NavGroupId = "";
            this.pmEditFunctionArgument.NavOperator = null;
            this.pmEditFunctionArgument.PmAttributes = "DataType=String;Label=Filter-Ausdruck;";
            this.pmEditFunctionArgument.PmDataViewName = "";
            this.pmEditFunctionArgument.PmId = "FunctionArgument";
            this.pmEditFunctionArgument.PmMiniTouchKeyboardActive = false;
            this.pmEditFunctionArgument.PmRowsOffset = 0;
            this.pmEditFunctionArgument.ReadOnly = false;
            this.pmEditFunctionArgument.Size = new System.Drawing.Size(193, 27);
            this.pmEditFunctionArgument.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditFunctionArgument.TabIndex = 0;
            this.pmEditFunctionArgument.PmValidated += new de.dordato.pm.core.PmDataEventHandler(this.pmEditFunctionArgument_PmValidated);
            // 
            // flexMenuFilters
            // 
            this.flexMenuFilters.BackColor = System.Drawing.SystemColors.Menu;
            this.flexMenuFilters.Font = new System.Drawing.Font("Arial Unicode MS", 10F);
            this.flexMenuFilters.ForeColor = System.Drawing.SystemColors.MenuText;
            this.flexMenuFilters.GrayedBackColor = System.Drawing.SystemColors.GrayText;
            this.flexMenuFilters.GrayedForeColor = System.Drawing.SystemColors.GrayText;
            this.flexMenuFilters.Height = 35;
            this.flexMenuFilters.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFilters_AddFilter,
            this.menuItemFilters_RemoveFilter,
            this.menuItemFilters_EditFilter});
            this.flexMenuFilters.SelectedBackColor = System.Drawing.SystemColors.Highlight;
            this.flexMenuFilters.SelectedForeColor = System.Drawing.SystemColors.HighlightText;
            this.flexMenuFilters.Popup += new System.EventHandler(this.flexMenuFilters_Popup);
            // 
            // menuItemFilters_AddFilter
            // 
            this.menuItemFilters_AddFilter.Index = 0;
            this.menuItemFilters_AddFilter.Text = "Filter hinzufügen";
            // 
            // menuItemFilters_RemoveFilter
            // 
            this.menuItemFilters_RemoveFilter.Index = 1;
            this.menuItemFilters_RemoveFilter.Text = "Filter entfernen";
            // 
            // menuItemFilters_EditFilter
            // 
            this.menuItemFilters_EditFilter.Index = 2;
            this.menuItemFilters_EditFilter.Text = "Filter bearbeiten";
            this.menuItemFilters_EditFilter.Click += new System.EventHandler(this.menuItemFilters_EditFilter_Click);
            // 
            // LogFilter
            // 
            this.Controls.Add(this.flexPanelMain);
            this.Controls.Add(this.pmEditFunctionArgument);
            this.Name = "LogFilter";
            this.Size = new System.Drawing.Size(693, 163);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
            this.flexPanelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeader)).EndInit();
            this.flexPanelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pmEditWriteVerbosity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisplayDepthDays)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFilterName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetails)).EndInit();
            this.flexPanelDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetailsHeader)).EndInit();
            this.flexPanelDetailsHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pmEditVerbosity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelDetailsFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFunctionArgument)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region LogService Event subscription
        /// <summary>
        /// Applies the stored write verbosity once the control loads, and again each time the set
        /// of channels changes, so newly added channels get it too.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            RefreshWriteVerbosity();

            // With no MF.Services neither the verbosity nor the subscription is set up.
            if (de.dordato.framework.matrix.MF.Services != null)
            {
                de.dordato.framework.matrix.MF.Services.LogService.LogChannelsChanged += new System.EventHandler(LogService_LogChannelsChanged);
            }
        }

        void LogService_LogChannelsChanged(object sender, EventArgs e)
        {
            RefreshWriteVerbosity();
        }

        /// <summary>
        /// Reads the integer at "System.Logging[SelectorValue].WriteVerbosity" (0 when absent) and
        /// puts it on every channel of the log service, not only on the channels this view shows.
        /// </summary>
        void RefreshWriteVerbosity()
        {
            if (de.dordato.framework.matrix.MF.Services != null)
            {
                LogVerbosity verbosity = (LogVerbosity)de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.GetIntValue("System.Logging[" + this.SelectorValue + "].WriteVerbosity", 0);
                foreach (string logChannelName in de.dordato.framework.matrix.MF.Services.LogService.LogChannelNames)
                {
                    de.dordato.framework.matrix.MF.Services.LogService[logChannelName].WriteVerbosity = verbosity;
                }
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// LogListView
        /// </summary>
        public LogListView LogListView
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _LogListView; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                // Assigning the same view again does nothing, so the handler is never attached
                // twice.
                if (value != _LogListView)
                {
                    if (_LogListView != null)
                    {
                        // Detaches from the old view so it stops asking this control about its
                        // entries.
                        _LogListView.FilteringEntry -= LogListView_FilteringEntry;
                    }
                    _LogListView = value;
                    if (_LogListView != null)
                    {
                        _LogListView.FilteringEntry += LogListView_FilteringEntry;
                    }
                    // The new view can have other channels or days, so the collected values are
                    // marked stale, and a new job is queued only while started.
                    InvalidateLogAnalysis();
                    if (bStarted)
                    {
                        UpdateLogAnalysis();
                    }
                }
            }
        }

        /// <summary>
        /// Called by the view for each entry; an entry that fails CheckLogEntry is marked for
        /// removal.
        /// </summary>
        void LogListView_FilteringEntry(object sender, LogEntryFilterEventArgs e)
        {
            if (!CheckLogEntry(e.LogEntry))
            {
                e.SetRemove();
            }
        }

        /// <summary>
        /// The names of the log channels to select.
        /// </summary>
        [Description("Die Namen der LogChannels, die zur Auswahl stehen sollen."), DefaultValue(null)]
        public string[] LogChannelNames
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _LogChannelNames; }
            // Only stores the array; RefreshSelectableItems builds the channel menu from it and
            // ProcessFilterNameInput falls back to it, so it must be set before either runs.
            set
            {
                if (value != _LogChannelNames)
                {
                    _LogChannelNames = value;
                }
            }
        }

        /// <summary>
        /// SelectorValue
        /// </summary>
        public string SelectorValue
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _SelectorValue; }
            // Storing a new value rebinds nothing; Start binds the PM controls to the value
            // present on its first call.
            set
            {
                if (value != _SelectorValue)
                {
                    _SelectorValue = value;
                }
            }
        }

        public de.dordato.util.FunctionList FilterCriteria
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _FilterCriteria; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                // The setter does not redraw; callers call RefreshContent after assigning.
                if (!object.Equals(value, _FilterCriteria))
                {
                    _FilterCriteria = value;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Requires LogListView to be set, since the first start reads and writes its properties.
        /// </summary>
        public void Start()
        {
            if (!bInitialized)
            {
                // One-time part: creates the selector entry, binds the PM controls to it,
                // subscribes to touch input and analysis completion, then draws the labels.
                bInitialized = true;
                de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.CreateSelectorValue("System.Logging", SelectorValue);
                de.dordato.pm.winforms.WinFormPmUtils.SetSelectorForAllPmControls(this, "System.Logging", SelectorValue);
                de.dordato.framework.matrix.MF.Services.FormMain.PmTouchInputMgr.Finished += pmTouchInputMgr_Finished;
                LogAnalysisCompleted += LogFilter_LogAnalysisCompleted;
                RefreshContent();
            }

            if (!bStarted)
            {
                bStarted = true;
                // The display depth is set on the view before the analysis runs, because
                // RunLogAnalysis derives its start date from DaysToLoad.
                int nDays = pmEditDisplayDepthDays.GetIntValue(0);
                this.LogListView.DaysToLoad = nDays;

                // With bSaveIsActive false this loads the filter and channels stored under the
                // current name.
                ProcessFilterNameInput();
                UpdateLogAnalysis();
                RefreshSize();
            }
        }

        /// <summary>
        /// Only clears the flag; subscriptions stay and a job already running still finishes and
        /// raises its event.
        /// </summary>
        public void Stop()
        {
            bStarted = false;
        }

        /// <summary>
        /// Idle and FilterAdded stay as they are; Analyzed returns to Idle so the next
        /// UpdateLogAnalysis runs, and Analyzing becomes FilterAdded so the running job queues one
        /// more run.
        /// </summary>
        public void InvalidateLogAnalysis()
        {
            lock (oLockLogAnalysis)
            {
                if (nLogAnalysisState == nsAnalyzed)
                {
                    nLogAnalysisState = nsIdle;
                }
                else if (nLogAnalysisState == nsAnalyzing)
                {
                    nLogAnalysisState = nsFilterAdded;
                }
            }
        }

        /// <summary>
        /// Queues a job only from Idle; while a job runs, or after Analyzed, a call has no effect,
        /// so callers call InvalidateLogAnalysis first when data changed.
        /// </summary>
        public void UpdateLogAnalysis()
        {
            lock (oLockLogAnalysis)
            {
                if (nLogAnalysisState == nsIdle)
                {
                    nLogAnalysisState = nsAnalyzing;
                    // The view passed here is the one the job reads, even if LogListView is
                    // replaced meanwhile.
                    ThreadPool.QueueUserWorkItem(RunLogAnalysis, this.LogListView);
                }
            }
        }

        #endregion

        #region Analysis job implementation

        public event EventHandler LogAnalysisCompleted;

        void RunLogAnalysis(object oArgs)
        {
            try
            {
                LogListView logListView = oArgs as LogListView;

                // A new dictionary is filled on each run, so it reflects only the entries of the
                // current days and channels.
                collectedFunctionArgsByNames = new Dictionary<string, List<string>>();
                // With no view the job publishes an empty dictionary and ends normally.
                if (logListView != null)
                {
                    LogReader logReader = new LogReader();
                    // Starts at midnight today minus DaysToLoad: with 3 days on any day, reading
                    // starts at 00:00 three days back, with no end limit.
                    logReader.StartDateTime = DateTime.Today.AddDays(-logListView.DaysToLoad);
                    logReader.EndDateTime = DateTime.MaxValue;
                    de.dordato.util.StopWatches.Instance.Reset("LogFilter.RunLogAnalysis.ProcessLogEntries");
                    // ProcessLogEntries hands each entry of the given channels to ReceiveLogEntry
                    // on this pool thread.
                    logReader.ProcessLogEntries(logListView.LogService, logListView.LogChannelNames, ReceiveLogEntry);
                    de.dordato.util.StopWatches.Instance.LogTotalTime("LogFilter.RunLogAnalysis.ProcessLogEntries");
                }
                // Swapping the reference publishes the whole result at once; readers take a local
                // copy of the reference before use.
                functionArgsByNames = collectedFunctionArgsByNames;

                lock (oLockLogAnalysis)
                {
                    // An invalidation during this run asks for a new one with the same view, so
                    // data changed mid-run is read again.
                    if (nLogAnalysisState == nsFilterAdded)
                    {
                        nLogAnalysisState = nsAnalyzing;
                        ThreadPool.QueueUserWorkItem(RunLogAnalysis, logListView);
                    }
                    else
                    {
                        nLogAnalysisState = nsAnalyzed;
                        // Only the last run of a chain raises LogAnalysisCompleted, which Start
                        // wires to RefreshSelectableItems.
                        de.dordato.winforms.WinFormUtils.FireEventSynchronized(LogAnalysisCompleted, this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed job returns to Idle so a later UpdateLogAnalysis can try again; no
                // completion event is raised.
                lock (oLockLogAnalysis)
                {
                    nLogAnalysisState = nsIdle;
                }
                de.dordato.framework.matrix.MF.Services.HandleException(ex);
            }
        }

        private void ReceiveLogEntry(object sender, LogEntryEventArgs e)
        {
            // Runs on a thread pool thread and writes collectedFunctionArgsByNames without taking
            // oLockLogAnalysis; readers on the UI thread see it only once it is complete and
            // assigned to functionArgsByNames.
            foreach (Function func in e.LogEntry.Content.ToArray())
            {
                // Every function name seen gets an entry, even when it has no arguments.
                if (!collectedFunctionArgsByNames.ContainsKey(func.Name))
                {
                    collectedFunctionArgsByNames[func.Name] = new List<string>();
                }
                foreach (string arg in func.Arguments)
                {
                    // The list stays sorted: BinarySearch returns the complement of the insertion
                    // point when absent, and -1 - loc equals that point. With ["a","c"] and "b" it
                    // returns -2, so "b" goes to index 1; a value already present is skipped.
                    int loc = collectedFunctionArgsByNames[func.Name].BinarySearch(arg);
                    if (loc < 0)
                    {
                        collectedFunctionArgsByNames[func.Name].Insert(-1 - loc, arg);
                    }
                    // The loop stops after its first pass, so only the first argument of each
                    // content function is collected.
                    break;
                }
            }
        }
        #endregion

        #region Filter implementation

        /// <summary>
        /// Turns a pattern where "?" is one character and "*" any run into an anchored regex; for
        /// example "Mot*.?" gives "^Mot.*\..$", which matches "Motor.1".
        /// </summary>
        private string RegexFromWildcard(string sWildcard)
        {
            string sRegex = sWildcard;
            // Backslashes are doubled before any escape is added; otherwise the backslashes added
            // below would be doubled too.
            sRegex = sRegex.Replace("\\", "\\\\"); // has to be replaced first
            sRegex = sRegex.Replace("^", "\\^");
            sRegex = sRegex.Replace("[", "\\[");
            sRegex = sRegex.Replace("]", "\\]");
            sRegex = sRegex.Replace("$", "\\$");
            sRegex = sRegex.Replace("|", "\\|");
            sRegex = sRegex.Replace("+", "\\+");
            sRegex = sRegex.Replace("(", "\\(");
            sRegex = sRegex.Replace(")", "\\)");
            sRegex = sRegex.Replace("{", "\\{");
            sRegex = sRegex.Replace("}", "\\}");
            // Literal dots are escaped before "?" and "*" are turned into dots, so the dots those
            // produce stay wildcards.
            sRegex = sRegex.Replace(".", "\\.");
            sRegex = sRegex.Replace("?", ".");
            sRegex = sRegex.Replace("*", ".*");
            sRegex = "^" + sRegex + "$";
            return sRegex;
        }

        public bool CheckLogEntry(LogEntry logEntry)
        {
            // Verbosity is checked before any criteria: an entry more verbose than LogVerbosity is
            // hidden whatever the filter says.
            if (logEntry.LogVerbosity > LogVerbosity)
            {
                return false;
            }
            else
            {
                if (FilterCriteria.Count < 1)
                {
                    return true;
                }
                else
                {
                    bool bMatches = false;
                    // The lines are alternatives: the first line that matches accepts the entry,
                    // and when no line matches it is hidden.
                    foreach (Function filterLine in FilterCriteria.ToArray())
                    {
                        // Within a line every argument must match (AND); an argument names a
                        // content function and lists wildcard patterns for its values. The
                        // patterns of one argument are alternatives (OR): a value must match one
                        // of them and none of the negated ones.
                        bool bMatchesAll = true;
                        for (int i = 0; i < filterLine.Arguments.Count; i++)
                        {
                            string sArgument = filterLine.Arguments[i];
                            // Each stored argument is parsed again: its name is a content function
                            // of the entry and its arguments are the patterns.
                            Function arg = Function.FromString(sArgument);
                            // The entry's own function of that name supplies the values to test.
                            Function func = logEntry.Content[arg.Name];
                            if (func != null)
                            {
                                // Every value of the entry's function is tested; one failing value
                                // is enough to fail the line.
                                foreach (string sCurrentValueToCheck in func.Arguments)
                                {
                                    bool bHasPattern = false;
                                    bool bMatchesPattern = false;
                                    foreach (string sRegexToCheck in arg.Arguments)
                                    {
                                        if (sRegexToCheck.StartsWith("!"))
                                        {
                                            // A match of a negated pattern rejects the line; the
                                            // break leaves only the pattern loop, and bMatchesAll
                                            // stays false. Example: patterns "X*" and "!X2" accept
                                            // value X1, reject X2 and reject Y1.
                                            if (Regex.IsMatch(sCurrentValueToCheck, RegexFromWildcard(sRegexToCheck.Substring(1))))
                                            {
                                                bMatchesAll = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // An argument with no patterns at all never sets
                                            // bHasPattern, so then the entry only needs to contain
                                            // that function.
                                            bHasPattern = true;
                                            if (Regex.IsMatch(sCurrentValueToCheck, RegexFromWildcard(sRegexToCheck)))
                                            {
                                                bMatchesPattern = true;
                                            }
                                        }
                                    }
                                    // A value must match one of the plain patterns; with only
                                    // negated patterns, not being rejected is enough.
                                    if (bHasPattern && !bMatchesPattern)
                                    {
                                        bMatchesAll = false;
                                    }
                                }
                            }
                            else
                            {
                                // An entry without the named function fails this line.
                                bMatchesAll = false;
                                break;
                            }
                        }
                        if (bMatchesAll)
                        {
                            bMatches = true;
                            break;
                        }
                    }
                    return bMatches;
                }
            }
        }

        /// <summary>
        /// Rebuilds from FilterCriteria and the current filter name: channel check marks, the PM
        /// bindings of the filter controls, the list of filter names and the label panel.
        /// </summary>
        private void RefreshContent()
        {
            if (!bIsInRefreshContent)
            {
                bIsInRefreshContent = true;
                try
                {
                    if (de.dordato.framework.matrix.MF.Services != null)
                    {
                        List<string> chanelNames = new List<string>();
                        // A view without channel names leaves every channel unchecked.
                        if (this.LogListView.LogChannelNames != null)
                        {
                            chanelNames.AddRange(this.LogListView.LogChannelNames);
                        }
                        foreach (MenuItem menuItem in flexMenuChannels.MenuItems)
                        {
                            menuItem.Checked = chanelNames.Contains(menuItem.Text);
                        }

                        // Binds the filter PM controls, such as pmEditVerbosity, to the currently
                        // named filter.
                        de.dordato.pm.winforms.WinFormPmUtils.SetSelectorForAllPmControls(this, "System.Logging.Filter", GetFilterSelectorValue());
                        // read current value detached from automatic reloading
                        string sCurrentValue = pmEditFilterName.GetValue(0);
                        pmEditFilterName.DynamicItems = de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.GetSelectorValues("System.Logging[" + this.SelectorValue + "].Filter");
                        // Puts the value read before back after the choice list was replaced.
                        pmEditFilterName.SetValue(0, sCurrentValue);

                        flowLayoutPanelFilter.SuspendLayout();
                        flowLayoutPanelFilter.Controls.Clear();
                        // Removing before adding keeps exactly one handler on the panel across
                        // repeated refreshes.
                        flowLayoutPanelFilter.MouseDown -= new MouseEventHandler(this.labelFunction_MouseDown);
                        flowLayoutPanelFilter.MouseDown += new MouseEventHandler(this.labelFunction_MouseDown);
                        foreach (Function func in FilterCriteria.ToArray())
                        {
                            bool bIsFirst = true;
                            // Every line but the first is preceded by an OR label; its index -1
                            // selects the line but no argument.
                            if (flowLayoutPanelFilter.Controls.Count > 0)
                            {
                                Label labelOr = new Label();
                                labelOr.Tag = new object[] { func, -1 };
                                labelOr.ContextMenu = flexMenuFilters;
                                labelOr.MouseDown += new MouseEventHandler(this.labelFunction_MouseDown);
                                labelOr.AutoSize = true;
                                labelOr.Margin = new Padding(3);
                                labelOr.BackColor = Color.FromArgb(0, 200, 50);
                                labelOr.Text = "OR";
                                flowLayoutPanelFilter.Controls.Add(labelOr);
                            }
                            // Each argument becomes one label, with an AND label between two
                            // arguments.
                            for (int i = 0; i < func.Arguments.Count; i++)
                            {
                                string sArg = func.Arguments[i];
                                if (!bIsFirst)
                                {
                                    Label labelAnd = new Label();
                                    // An AND label carries the index of the argument after it, so
                                    // pressing it selects that argument.
                                    labelAnd.Tag = new object[] { func, i };
                                    labelAnd.ContextMenu = flexMenuFilters;
                                    labelAnd.MouseDown += new MouseEventHandler(this.labelFunction_MouseDown);
                                    labelAnd.AutoSize = true;
                                    labelAnd.Margin = new Padding(3);
                                    labelAnd.BackColor = Color.FromArgb(255, 120, 0);
                                    labelAnd.Text = "AND";
                                    flowLayoutPanelFilter.Controls.Add(labelAnd);
                                }
                                Label labelFunk = new Label();
                                labelFunk.Tag = new object[] { func, i };
                                labelFunk.ContextMenu = flexMenuFilters;
                                labelFunk.MouseDown += new MouseEventHandler(this.labelFunction_MouseDown);
                                // Only argument labels open the editor on double-click.
                                labelFunk.DoubleClick += labelFunction_DoubleClick;
                                labelFunk.AutoSize = true;
                                labelFunk.Margin = new Padding(3);
                                labelFunk.BackColor = Color.FromArgb(230, 230, 230);
                                labelFunk.Text = sArg;
                                flowLayoutPanelFilter.Controls.Add(labelFunk);
                                bIsFirst = false;
                            }
                            if (flowLayoutPanelFilter.Controls.Count > 0)
                            {
                                // The last label of each line ends its row, so every line starts
                                // on a new row of the panel.
                                flowLayoutPanelFilter.SetFlowBreak(flowLayoutPanelFilter.Controls[flowLayoutPanelFilter.Controls.Count - 1], true);
                            }
                        }
                        flowLayoutPanelFilter.ResumeLayout();
                        this.LogListView.RefreshList();
                    }
                }
                finally
                {
                    bIsInRefreshContent = false;
                }
            }
        }

        private void menuItemFilters_EditFilter_Click(object sender, EventArgs e)
        {
            StartEditFilter();
        }

        private void flexMenuFilters_Popup(object sender, EventArgs e)
        {
            // Editing needs an argument label; with the panel or an OR label selected the item is
            // disabled.
            menuItemFilters_EditFilter.Enabled = selectedFilterLine != null && selectedFilterArgumentIndex >= 0;
        }

        private void labelFunction_DoubleClick(object sender, EventArgs e)
        {
            StartEditFilter();
        }

        private void StartEditFilter()
        {
            if (selectedFilterLine != null && selectedFilterArgumentIndex >= 0)
            {
                // Loads the selected argument text into the editor and sends an Enter keystroke to
                // it; the result comes back through pmEditFunctionArgument_PmValidated.
                pmEditFunctionArgument.SetValue(0, selectedFilterLine.Arguments[selectedFilterArgumentIndex]);
                pmEditFunctionArgument.Focus();
                SendKeys.Send("\r");
            }
        }

        private void pmEditFunctionArgument_PmValidated(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            // Does nothing unless an argument is selected, so validations of the editor at other
            // times are ignored.
            if (selectedFilterLine != null && selectedFilterArgumentIndex >= 0)
            {
                try
                {
                    string s = pmEditFunctionArgument.GetValue(0);
                    if (s == "")
                    {
                        // remove filter line
                        selectedFilterLine.RemoveArgument(selectedFilterLine.Arguments[selectedFilterArgumentIndex]);
                        // A line that lost its last argument is dropped from the criteria, and the
                        // selection is cleared with it.
                        if (selectedFilterLine.Arguments.Count < 1)
                        {
                            FilterCriteria.RemoveFunction(selectedFilterLine);
                            selectedFilterLine = null;
                        }
                    }
                    else
                    {
                        // Parsing and printing the input again stores it in the same form as other
                        // arguments; a parse error goes to HandleException and nothing is saved.
                        Function f = Function.FromString(s);
                        selectedFilterLine.Arguments[selectedFilterArgumentIndex] = f.ToString();
                    }
                    SaveFilter();
                    RefreshContent();
                }
                catch (Exception ex)
                {
                    de.dordato.framework.matrix.MF.Services.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Labels carry [line, index] in Tag from RefreshContent; a press on the panel itself,
        /// which is no Label, clears the selection.
        /// </summary>
        private void labelFunction_MouseDown(object sender, MouseEventArgs e)
        {
            Label lbl = sender as Label;
            if (lbl != null)
            {
                object[] objects = lbl.Tag as object[];
                selectedFilterLine = objects[0] as Function;
                selectedFilterArgumentIndex = (int)objects[1];
            }
            else
            {
                selectedFilterLine = null;
                selectedFilterArgumentIndex = -1;
            }
            // The remove submenu depends on the selection, so the menus are rebuilt on every
            // press.
            RefreshSelectableItems();
        }

        private void RefreshSelectableItems()
        {
            de.dordato.util.StopWatches.Instance.Reset("LogFilter.RefreshSelectableItems");

            menuItemFilters_AddFilter.MenuItems.Clear();
            // A local copy of the reference keeps the whole build on one dictionary even if the
            // job swaps in a new one meanwhile.
            Dictionary<string, List<string>> argsByNames = functionArgsByNames;
            string[] funcnames = new string[argsByNames.Keys.Count];
            argsByNames.Keys.CopyTo(funcnames, 0);
            Array.Sort(funcnames);
            foreach (string funcname in funcnames)
            {
                MenuItem menuItemFuncName = new MenuItem(funcname);
                menuItemFilters_AddFilter.MenuItems.Add(menuItemFuncName);
                // "*" always comes first under each function name, before its collected values.
                MenuItem menuItemFuncNameStar = new MenuItem("*");
                menuItemFuncName.MenuItems.Add(menuItemFuncNameStar);
                menuItemFuncNameStar.Click += new EventHandler(MenuItemFilters_AddFilter_Click);
                foreach (string argval in argsByNames[funcname])
                {
                    MenuItem menuItemFuncValue = new MenuItem(argval);
                    menuItemFuncName.MenuItems.Add(menuItemFuncValue);
                    menuItemFuncValue.Click += new EventHandler(MenuItemFilters_AddFilter_Click);
                    // The count includes "*", so at most 19 values are listed: a function with 30
                    // values shows "*" and its first 19 values in sorted order.
                    if (menuItemFuncName.MenuItems.Count >= 20)
                    {
                        break;
                    }
                }
            }

            menuItemFilters_RemoveFilter.MenuItems.Clear();
            if (selectedFilterLine != null)
            {
                // An OR label or an index out of range leaves the remove submenu empty.
                if (selectedFilterArgumentIndex < 0
                    || selectedFilterArgumentIndex >= selectedFilterLine.Arguments.Count)
                {
                }
                else
                {
                    Function function = Function.FromString(selectedFilterLine.Arguments[selectedFilterArgumentIndex]);
                    MenuItem menuItemFilterLineArg = new MenuItem(function.Name);
                    // The submenu item keeps the parsed argument in Tag; the remove handler reads
                    // it from the child's Parent.
                    menuItemFilterLineArg.Tag = function;
                    menuItemFilters_RemoveFilter.MenuItems.Add(menuItemFilterLineArg);

                    MenuItem menuItemFilterLineArgFuncAll = new MenuItem(de.dordato.framework.matrix.MF.Services.TranslateServiceGeneral.Translate("Alles"),
                                                    new EventHandler(MenuItemFilters_RemoveFilter_SingleArgument_Click));
                    // Each pattern item below carries its text instead, which the handler uses to
                    // remove that pattern alone.
                    menuItemFilterLineArgFuncAll.Tag = null; // means "All"
                    menuItemFilterLineArg.MenuItems.Add(menuItemFilterLineArgFuncAll);

                    menuItemFilterLineArg.MenuItems.Add("-");
                    foreach (string s in function.Arguments)
                    {
                        MenuItem menuItemFilterLineArgFunc = new MenuItem(s,
                                                        new EventHandler(MenuItemFilters_RemoveFilter_SingleArgument_Click));
                        menuItemFilterLineArgFunc.Tag = (string)s;
                        menuItemFilterLineArg.MenuItems.Add(menuItemFilterLineArgFunc);
                    }
                }
            }

            // The view's channel list must not be null here, since the list is built from it to
            // set the check marks.
            List<string> channelnames = new List<string>(this.LogListView.LogChannelNames);
            flexMenuChannels.MenuItems.Clear();
            foreach (string sChannelName in this.LogChannelNames)
            {
                MenuItem menuItemChannel = new MenuItem(sChannelName, new EventHandler(MenuItemChannels_Click));
                menuItemChannel.Checked = channelnames.Contains(sChannelName);
                flexMenuChannels.MenuItems.Add(menuItemChannel);
            }

            de.dordato.util.StopWatches.Instance.LogTotalTime("LogFilter.RefreshSelectableItems");
        }

        private void LogFilter_LogAnalysisCompleted(object sender, EventArgs e)
        {
            RefreshSelectableItems();
        }

        private string GetFilterSelectorValue()
        {
            // The name is encoded by Parsing.EncodeAttributeValues, and that encoded form is what
            // goes between the brackets of "Filter[...]".
            return de.dordato.util.Parsing.EncodeAttributeValues(new string[] { pmEditFilterName.GetValue(0) });
        }

        private string GetNonEmptyFilterPmId()
        {
            string sFilterSelectorValue = GetFilterSelectorValue();
            // Without a real name, changes go to a filter named "New Filter", which is created and
            // shown in the name edit.
            if (sFilterSelectorValue == "" || sFilterSelectorValue == "New Filter")
            {
                sFilterSelectorValue = "New Filter";
                // create filter value
                de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.CreateSelectorValue("System.Logging[" + this.SelectorValue + "].Filter", sFilterSelectorValue);
                pmEditFilterName.SetValue(0, sFilterSelectorValue);
            }
            // For SelectorValue "All" and encoded name N the result is
            // "System.Logging[All].Filter[N]"; callers append ".FunctionFilters" or
            // ".ChannelFilter".
            return "System.Logging[" + SelectorValue + "].Filter[" + sFilterSelectorValue + "]";
        }
        #endregion

        #region Button events

        #region Save/save as filter handling
        private void flexButtonSaveAs_Click(object sender, EventArgs e)
        {
            // Clears the choice list so a new name can be typed, then opens the editor the same
            // way StartEditFilter does.
            pmEditFilterName.DynamicItems = null;
            bSaveIsActive = true;
            pmEditFilterName.Focus();
            SendKeys.Send("\r");
        }

        private void SaveFilter()
        {
            // Writes the criteria under the current filter, or under "New Filter" when no name is
            // set.
            de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.SetValue(GetNonEmptyFilterPmId() + ".FunctionFilters", 0, this.FilterCriteria.ToString());
        }

        /// <summary>
        /// Set by flexButtonSaveAs_Click; the next ProcessFilterNameInput clears it and creates a
        /// filter instead of loading one.
        /// </summary>
        private bool bSaveIsActive = false;

        /// <summary>
        /// Runs when a name was entered, touch input finished, the filter was cleared or deleted,
        /// and on Start.
        /// </summary>
        private void ProcessFilterNameInput()
        {
            string sFilterSelectorValue = GetFilterSelectorValue();
            if (bSaveIsActive)
            {
                // Cleared before the name check, so after a rejected name the next input loads
                // again.
                bSaveIsActive = false;
                List<string> lFilterSelectorValues = new List<string>(de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.GetSelectorValues("System.Logging[" + this.SelectorValue + "].Filter"));
                // A save must use a new name; existing names, the empty name and "New Filter" only
                // show a notice.
                if (lFilterSelectorValues.Contains(sFilterSelectorValue) || sFilterSelectorValue == "" || sFilterSelectorValue == "New Filter")
                {
                    de.dordato.framework.matrix.MF.Services.ShowMessageBox(de.dordato.framework.matrix.MF.Services.TranslateServiceGeneral.Translate("Hinweis"), de.dordato.framework.matrix.MF.Services.TranslateServiceGeneral.Translate("Der Name ist bereits vorhanden. Wählen Sie einen anderen Namen."));
                }
                else
                {
                    de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.CreateSelectorValue("System.Logging[" + this.SelectorValue + "].Filter", sFilterSelectorValue);
                    de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.SetValue("System.Logging[" + this.SelectorValue + "].Filter[" + sFilterSelectorValue + "].FunctionFilters", 0, FilterCriteria.ToString());
                    Function channelFilter = new Function("ChannelFilter", this.LogListView.LogChannelNames);
                    // The name is now set and not "New Filter", so this writes the channel list
                    // under the new filter.
                    de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.SetValue(GetNonEmptyFilterPmId() + ".ChannelFilter", 0, channelFilter.ToString());
                    // The new filter takes over the unsaved work, so the temporary "New Filter"
                    // entry is removed.
                    de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.DeleteSelectorValue("System.Logging[" + this.SelectorValue + "].Filter", "New Filter");
                }
                RefreshContent();
            }
            else
            {
                string sChannelFunction = de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.GetValue("System.Logging[" + this.SelectorValue + "].Filter[" + sFilterSelectorValue + "].ChannelFilter", 0);
                string[] sOldLogChannelNames = this.LogListView.LogChannelNames;
                // An empty channel filter means all offered channels.
                if (sChannelFunction != "")
                {
                    Function function = Function.FromString(sChannelFunction);
                    this.LogListView.LogChannelNames = function.Arguments.ToArray();
                }
                else
                {
                    this.LogListView.LogChannelNames = LogChannelNames;
                }

                // object.Equals on two arrays is true only for the same instance or when both are
                // null, so this compares array instances, not their contents.
                if (!object.Equals(this.LogListView.LogChannelNames, sOldLogChannelNames))
                {
                    InvalidateLogAnalysis();
                    UpdateLogAnalysis();
                }

                string sFunctionFilters = de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.GetValue("System.Logging[" + this.SelectorValue + "].Filter[" + sFilterSelectorValue + "].FunctionFilters", 0);
                // The criteria from the store replace the current ones completely before they are
                // redrawn.
                FilterCriteria = FunctionList.FromString(sFunctionFilters);
                RefreshContent();
            }
        }

        private void pmEditFilterName_PmValidated(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            ProcessFilterNameInput();
        }
        #endregion

        private void pmTouchInputMgr_Finished(object sender, EventArgs e)
        {
            // Finishing touch input is handled like validating the name edit.
            ProcessFilterNameInput();
        }

        private void MenuItemChannels_Click(object sender, EventArgs e)
        {
            List<string> channelNames = new List<string>(this.LogListView.LogChannelNames);

            MenuItem menuItem = (MenuItem)sender;
            string value = menuItem.Text;

            // The menu check mark stands for membership, so a press toggles both the channel and
            // its mark.
            if (menuItem.Checked)
            {
                // remove
                channelNames.Remove(value);
                menuItem.Checked = false;
            }
            else
            {
                // add
                channelNames.Add(value);
                menuItem.Checked = true;
            }
            this.LogListView.LogChannelNames = channelNames.ToArray();
            Function channelFilter = new Function("ChannelFilter", channelNames.ToArray());
            // The new channel set is stored with the current filter at once, without Save as.
            de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.SetValue(GetNonEmptyFilterPmId() + ".ChannelFilter", 0, channelFilter.ToString());

            // The collected values depend on the channels, so the analysis is marked stale before
            // a new run is requested.
            InvalidateLogAnalysis();
            RefreshContent();
            UpdateLogAnalysis();
        }

        private void MenuItemFilters_AddFilter_Click(object sender, EventArgs e)
        {
            // With a selected line the value is added to it (AND); without one a new line is
            // appended (OR).
            Function filterLine = selectedFilterLine;
            FunctionList existingArguments = new FunctionList();
            if (filterLine != null)
            {
                foreach (string sArgument in filterLine.Arguments)
                {
                    existingArguments.AddFunction(Function.FromString(sArgument));
                }
            }
            else
            {
                // The new line starts with one empty argument, which Load below removes before the
                // chosen value is added.
                filterLine = new Function("FunctionFilter", "");
                FilterCriteria.AddFunction(filterLine);
            }

            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The clicked item is "*" or a value under a function-name item, so the parent's
                // text is the function name.
                MenuItem menuItemParent = menuItem.Parent as MenuItem;
                string sFunctionName = menuItemParent.Text;
                string sFunctionValue = menuItem.Text;
                // A function already in the line gets one more pattern, an alternative for its
                // values; otherwise it is added as another condition. Example: a line with A(p)
                // and value v under A gives A with p and v, while v under B adds B(v).
                if (existingArguments[sFunctionName] != null)
                {
                    existingArguments[sFunctionName].AddArgument(sFunctionValue);
                }
                else
                {
                    existingArguments.AddFunction(new Function(sFunctionName, sFunctionValue));
                }
                // Load clears the arguments but keeps the same object, which FilterCriteria and
                // the selection still refer to.
                filterLine.Load("FunctionFilter", new string[] { });
                foreach (Function func in existingArguments.ToArray())
                {
                    filterLine.AddArgument(func.ToString());
                }
            }

            SaveFilter();
            RefreshContent();
        }

        private void MenuItemFilters_RemoveFilter_SingleArgument_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                Function menuItemFuncName = menuItem.Parent.Tag as Function;
                string sFunctionValue = menuItem.Tag as string;
                // A null Tag is the "all" item: the whole argument is removed, matched by its
                // printed text.
                if (sFunctionValue == null)
                {
                    // remove all
                    selectedFilterLine.RemoveArgument(menuItemFuncName.ToString());
                    if (selectedFilterLine.Arguments.Count < 1)
                    {
                        FilterCriteria.RemoveFunction(selectedFilterLine);
                    }
                }
                else
                {
                    // remove single argument
                    menuItemFuncName.RemoveArgument(sFunctionValue);
                    // The line is rebuilt in order: the edited function replaces its old version,
                    // or is dropped when no patterns remain.
                    FunctionList newarguments = new FunctionList();
                    for (int i = 0; i < selectedFilterLine.Arguments.Count; i++)
                    {
                        Function f = Function.FromString(selectedFilterLine.Arguments[i]);
                        if (f.Name == menuItemFuncName.Name)
                        {
                            if (menuItemFuncName.Arguments.Count > 0)
                            {
                                newarguments.AddFunction(menuItemFuncName);
                            }
                        }
                        else
                        {
                            newarguments.AddFunction(f);
                        }
                    }
                    string[] sarguments = new string[newarguments.Count];
                    for (int i = 0; i < sarguments.Length; i++)
                    {
                        sarguments[i] = newarguments[i].ToString();
                    }
                    selectedFilterLine.Load(selectedFilterLine.Name, sarguments);
                }
            }
            // The selection is cleared after every removal, so the next add without a new press
            // starts a new line.
            selectedFilterLine = null;
            SaveFilter();
            RefreshContent();
        }
        #endregion

        private void pmEditDisplayDepthDays_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            // Before Start or after Stop, display depth changes are not passed to the view.
            if (bStarted)
            {
                int nDays = pmEditDisplayDepthDays.GetIntValue(0);
                this.LogListView.DaysToLoad = nDays;
                InvalidateLogAnalysis();
                // When the view is not started the analysis stays stale and runs on the next
                // UpdateLogAnalysis.
                if (this.LogListView.IsStarted)
                {
                    RefreshContent();
                    UpdateLogAnalysis();
                }
            }
        }

        private void flexButtonClearFilter_Click(object sender, EventArgs e)
        {
            // Clearing the name and then loading takes the filter and channels stored for an empty
            // name.
            pmEditFilterName.SetValue(0, "");
            ProcessFilterNameInput();
        }


        private void flexButtonExtendFilter_Click(object sender, EventArgs e)
        {
            flexButtonExtendFilter.ButtonSelected = !flexButtonExtendFilter.ButtonSelected;
            // Image 0 shows the closed state and image 1 the open one.
            flexButtonExtendFilter.ImageIndex = flexButtonExtendFilter.ButtonSelected ? 1 : 0;
            RefreshSize();
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RefreshSize();
        }

        private void RefreshSize()
        {
            // The main panel always spans the full width; only the height depends on the expand
            // state.
            flexPanelMain.Width = this.ClientSize.Width;
            if (flexButtonExtendFilter.ButtonSelected)
            {
                flexPanelMain.VerticalConstraints = "20%;";
                // Expanded, the height reaches 3 px below the label panel, measured in screen
                // coordinates from the top of this control.
                this.Height = flowLayoutPanelFilter.PointToScreen(new Point(0, flowLayoutPanelFilter.Height + 3)).Y - this.PointToScreen(new Point(0, 0)).Y;
            }
            else
            {
                // Collapsed, the details row gets 0%, and the height ends 3 px below the expand
                // button: with the control at screen y 100 and a 24 px button at y 104 the height
                // is 31.
                flexPanelMain.VerticalConstraints = "20%;0%";
                this.Height = flexButtonExtendFilter.PointToScreen(new Point(0, flexButtonExtendFilter.Height + 3)).Y - this.PointToScreen(new Point(0, 0)).Y;
            }
        }

        private void flexButtonDeleteFilterName_Click(object sender, EventArgs e)
        {
            // The name is read before the edit is cleared, since that value is the one to delete.
            string sFilterSelectorValue = GetFilterSelectorValue();
            pmEditFilterName.SetValue(0, "");
            de.dordato.framework.matrix.MF.Services.PmDataViewForSetup.DeleteSelectorValue("System.Logging[" + this.SelectorValue + "].Filter", sFilterSelectorValue);
            ProcessFilterNameInput();
        }

        private void pmEditFilterName_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            string sFilterSelectorValue = GetFilterSelectorValue();
            bool bFilterNameIsNotEmpty = sFilterSelectorValue != "";
        }

        private void pmEditWriteVerbosity_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            RefreshWriteVerbosity();
        }

        private void pmEditVerbosity_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            // Takes the first value of the changed item and casts it to LogVerbosity.
            this.LogVerbosity = (LogVerbosity)e.PmDataItems[0].GetValueInt(0);
        }

        /// <summary>
        /// Default threshold until the verbosity editor reports a value.
        /// </summary>
        LogVerbosity _LogVerbosity = LogVerbosity.Normal;

        /// <summary>
        /// The maximum verbosity of log events to display.
        /// </summary>
        public LogVerbosity LogVerbosity
        {
            get { return _LogVerbosity; }
            // Only the verbosity editor sets this; a change is passed to the view and
            // LogVerbosityChanged is raised, while an equal value does nothing.
            private set
            {
                if (value != _LogVerbosity)
                {
                    _LogVerbosity = value;
                    if (this.LogListView != null)
                    {
                        this.LogListView.LogVerbosity = value;
                    }
                    OnLogVerbosityChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler LogVerbosityChanged;

        protected virtual void OnLogVerbosityChanged(EventArgs e)
        {
            // Raised through WinFormUtils.FireEventSynchronized, the same helper used for
            // LogAnalysisCompleted.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(LogVerbosityChanged, this, e);
        }
    }
}
