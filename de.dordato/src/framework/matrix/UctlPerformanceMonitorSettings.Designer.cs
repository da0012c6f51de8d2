using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
    partial class UctlPerformanceMonitorSettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) { 
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region component designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.listView_Instances = new System.Windows.Forms.ListView();
            this.columnHeader_Instance = new System.Windows.Forms.ColumnHeader();
            this.flexBox_InstanceData = new de.dordato.winforms.FlexBox();
            this.flexButton_ReInit = new de.dordato.winforms.FlexButton();
            this.flexButton_Save = new de.dordato.winforms.FlexButton();
            this.flexButton_Load = new de.dordato.winforms.FlexButton();
            this.flexBox_Counters = new de.dordato.winforms.FlexBox();
            this.flexLabel_Description = new de.dordato.winforms.FlexLabel();
            this.textBox_Description = new System.Windows.Forms.TextBox();
            this.flexButton_RemoveCounter = new de.dordato.winforms.FlexButton();
            this.listView_Counters = new System.Windows.Forms.ListView();
            this.columnHeader_Counters = new System.Windows.Forms.ColumnHeader();
            this.flexButton_AddCounter = new de.dordato.winforms.FlexButton();
            this.pmEdit_CounterId = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CounterValueFactor = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CounterValueType = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CounterInstanz = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CounterName = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CounterCategory = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_FileType = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CycleTime = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_FileDepth = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_AutoStartWithAppStart = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_AutoStopAfterMaxValues = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_MaxValues = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_CodeMarkerActive = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit_Enabled = new de.dordato.pm.winforms.PmEdit();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.flexBox_InstanceData.SuspendLayout();
            this.flexBox_Counters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterValueFactor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterValueType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterInstanz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterCategory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_FileType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CycleTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_FileDepth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_AutoStartWithAppStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_AutoStopAfterMaxValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_MaxValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CodeMarkerActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_Enabled)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
            // 
            // listView_Instances
            // 
            this.listView_Instances.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Instance});
            this.listView_Instances.FullRowSelect = true;
            this.listView_Instances.GridLines = true;
            this.listView_Instances.HideSelection = false;
            this.listView_Instances.Location = new System.Drawing.Point(8, 24);
            this.listView_Instances.MultiSelect = false;
            this.listView_Instances.Name = "listView_Instances";
            this.listView_Instances.Size = new System.Drawing.Size(137, 97);
            this.listView_Instances.TabIndex = 0;
            this.winFormTranslator.SetTranslate(this.listView_Instances, true);
            this.listView_Instances.UseCompatibleStateImageBehavior = false;
            this.listView_Instances.View = System.Windows.Forms.View.Details;
            this.listView_Instances.SelectedIndexChanged += new System.EventHandler(this.listView_Instances_SelectedIndexChanged);
            // 
            // columnHeader_Instance
            // 
            this.columnHeader_Instance.Text = "Instanz";
            this.columnHeader_Instance.Width = 200;
            // 
            // flexBox_InstanceData
            // 
            this.flexBox_InstanceData.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.flexBox_InstanceData.Controls.Add(this.flexButton_ReInit);
            this.flexBox_InstanceData.Controls.Add(this.flexButton_Save);
            this.flexBox_InstanceData.Controls.Add(this.flexButton_Load);
            this.flexBox_InstanceData.Controls.Add(this.flexBox_Counters);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_FileType);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_CycleTime);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_FileDepth);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_AutoStartWithAppStart);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_AutoStopAfterMaxValues);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_MaxValues);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_CodeMarkerActive);
            this.flexBox_InstanceData.Controls.Add(this.pmEdit_Enabled);
            this.flexBox_InstanceData.Controls.Add(this.listView_Instances);
            this.flexBox_InstanceData.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBox_InstanceData.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBox_InstanceData.Location = new System.Drawing.Point(3, 3);
            this.flexBox_InstanceData.Name = "flexBox_InstanceData";
            this.flexBox_InstanceData.Size = new System.Drawing.Size(624, 344);
            this.flexBox_InstanceData.TabIndex = 1;
            this.flexBox_InstanceData.Text = "Instanzdaten";
            this.winFormTranslator.SetTranslate(this.flexBox_InstanceData, true);
            // 
            // flexButton_ReInit
            // 
            this.flexButton_ReInit.DisplaySubNavigationIcon = false;
            this.flexButton_ReInit.Location = new System.Drawing.Point(501, 315);
            this.flexButton_ReInit.Name = "flexButton_ReInit";
            this.flexButton_ReInit.Size = new System.Drawing.Size(120, 24);
            this.flexButton_ReInit.TabIndex = 3;
            this.flexButton_ReInit.Text = "Neu intitialisieren";
            this.winFormTranslator.SetTranslate(this.flexButton_ReInit, true);
            this.flexButton_ReInit.UseVisualStyleBackColor = true;
            this.flexButton_ReInit.Click += new System.EventHandler(this.flexButton_ReInit_Click);
            // 
            // flexButton_Save
            // 
            this.flexButton_Save.DisplaySubNavigationIcon = false;
            this.flexButton_Save.Location = new System.Drawing.Point(375, 315);
            this.flexButton_Save.Name = "flexButton_Save";
            this.flexButton_Save.Size = new System.Drawing.Size(120, 24);
            this.flexButton_Save.TabIndex = 3;
            this.flexButton_Save.Text = "Speichern";
            this.winFormTranslator.SetTranslate(this.flexButton_Save, true);
            this.flexButton_Save.UseVisualStyleBackColor = true;
            this.flexButton_Save.Click += new System.EventHandler(this.flexButton_Save_Click);
            // 
            // flexButton_Load
            // 
            this.flexButton_Load.DisplaySubNavigationIcon = false;
            this.flexButton_Load.Location = new System.Drawing.Point(249, 315);
            this.flexButton_Load.Name = "flexButton_Load";
            this.flexButton_Load.Size = new System.Drawing.Size(120, 24);
            this.flexButton_Load.TabIndex = 3;
            this.flexButton_Load.Text = "Laden";
            this.winFormTranslator.SetTranslate(this.flexButton_Load, true);
            this.flexButton_Load.UseVisualStyleBackColor = true;
            this.flexButton_Load.Click += new System.EventHandler(this.flexButton_Load_Click);
            // 
            // flexBox_Counters
            // 
            this.flexBox_Counters.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.flexBox_Counters.Controls.Add(this.flexLabel_Description);
            this.flexBox_Counters.Controls.Add(this.textBox_Description);
            this.flexBox_Counters.Controls.Add(this.flexButton_RemoveCounter);
            this.flexBox_Counters.Controls.Add(this.listView_Counters);
            this.flexBox_Counters.Controls.Add(this.flexButton_AddCounter);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterId);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterValueFactor);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterValueType);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterInstanz);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterName);
            this.flexBox_Counters.Controls.Add(this.pmEdit_CounterCategory);
            this.flexBox_Counters.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBox_Counters.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBox_Counters.Location = new System.Drawing.Point(3, 127);
            this.flexBox_Counters.Name = "flexBox_Counters";
            this.flexBox_Counters.Size = new System.Drawing.Size(618, 185);
            this.flexBox_Counters.TabIndex = 2;
            this.flexBox_Counters.Text = "Leistungsindikatoren";
            this.winFormTranslator.SetTranslate(this.flexBox_Counters, true);
            // 
            // flexLabel_Description
            // 
            this.flexLabel_Description.AutoSize = true;
            this.flexLabel_Description.Location = new System.Drawing.Point(376, 7);
            this.flexLabel_Description.Name = "flexLabel_Description";
            this.flexLabel_Description.Size = new System.Drawing.Size(72, 13);
            this.flexLabel_Description.TabIndex = 5;
            this.flexLabel_Description.Text = "Beschreibung";
            this.winFormTranslator.SetTranslate(this.flexLabel_Description, true);
            // 
            // textBox_Description
            // 
            this.textBox_Description.Location = new System.Drawing.Point(379, 25);
            this.textBox_Description.Multiline = true;
            this.textBox_Description.Name = "textBox_Description";
            this.textBox_Description.ReadOnly = true;
            this.textBox_Description.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Description.Size = new System.Drawing.Size(234, 155);
            this.textBox_Description.TabIndex = 4;
            // 
            // flexButton_RemoveCounter
            // 
            this.flexButton_RemoveCounter.DisplaySubNavigationIcon = false;
            this.flexButton_RemoveCounter.Location = new System.Drawing.Point(74, 156);
            this.flexButton_RemoveCounter.Name = "flexButton_RemoveCounter";
            this.flexButton_RemoveCounter.Size = new System.Drawing.Size(68, 24);
            this.flexButton_RemoveCounter.TabIndex = 3;
            this.flexButton_RemoveCounter.Text = "Entfernen";
            this.winFormTranslator.SetTranslate(this.flexButton_RemoveCounter, true);
            this.flexButton_RemoveCounter.UseVisualStyleBackColor = true;
            this.flexButton_RemoveCounter.Click += new System.EventHandler(this.flexButton_RemoveCounter_Click);
            // 
            // listView_Counters
            // 
            this.listView_Counters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Counters});
            this.listView_Counters.FullRowSelect = true;
            this.listView_Counters.GridLines = true;
            this.listView_Counters.HideSelection = false;
            this.listView_Counters.Location = new System.Drawing.Point(5, 24);
            this.listView_Counters.MultiSelect = false;
            this.listView_Counters.Name = "listView_Counters";
            this.listView_Counters.Size = new System.Drawing.Size(137, 129);
            this.listView_Counters.TabIndex = 0;
            this.winFormTranslator.SetTranslate(this.listView_Counters, true);
            this.listView_Counters.UseCompatibleStateImageBehavior = false;
            this.listView_Counters.View = System.Windows.Forms.View.Details;
            this.listView_Counters.SelectedIndexChanged += new System.EventHandler(this.listView_Counters_SelectedIndexChanged);
            // 
            // columnHeader_Counters
            // 
            this.columnHeader_Counters.Text = "Leistungsindikatoren";
            this.columnHeader_Counters.Width = 200;
            // 
            // flexButton_AddCounter
            // 
            this.flexButton_AddCounter.DisplaySubNavigationIcon = false;
            this.flexButton_AddCounter.Location = new System.Drawing.Point(5, 156);
            this.flexButton_AddCounter.Name = "flexButton_AddCounter";
            this.flexButton_AddCounter.Size = new System.Drawing.Size(68, 24);
            this.flexButton_AddCounter.TabIndex = 3;
            this.flexButton_AddCounter.Text = "Hinzufügen";
            this.winFormTranslator.SetTranslate(this.flexButton_AddCounter, true);
            this.flexButton_AddCounter.UseVisualStyleBackColor = true;
            this.flexButton_AddCounter.Click += new System.EventHandler(this.flexButton_AddCounter_Click);
            // 
            // pmEdit_CounterId
            // 
            this.pmEdit_CounterId.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_CounterId.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterId.LabelSizeRel = 60;
            this.pmEdit_CounterId.Location = new System.Drawing.Point(148, 5);
            this.pmEdit_CounterId.Name = "pmEdit_CounterId";
            this.pmEdit_CounterId.NavGroupId = "";
            this.pmEdit_CounterId.NavOperator = null;
            this.pmEdit_CounterId.PmAttributes = "Label=\"ID\";DataType=\"String\";DefVal=\"\";Description=\"ID des Leistungsindikators\"";
            this.pmEdit_CounterId.PmDataViewName = "";
            this.pmEdit_CounterId.PmId = "pmEdit_CounterId";
            this.pmEdit_CounterId.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterId.PmRowsOffset = 0;
            this.pmEdit_CounterId.ReadOnly = false;
            this.pmEdit_CounterId.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_CounterId.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterId.TabIndex = 1;
            this.pmEdit_CounterId.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterId_PmValueChange);
            this.pmEdit_CounterId.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEdit_CounterId_PmValidating);
            // 
            // pmEdit_CounterValueFactor
            // 
            this.pmEdit_CounterValueFactor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_CounterValueFactor.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterValueFactor.LabelSizeRel = 60;
            this.pmEdit_CounterValueFactor.Location = new System.Drawing.Point(148, 158);
            this.pmEdit_CounterValueFactor.Name = "pmEdit_CounterValueFactor";
            this.pmEdit_CounterValueFactor.NavGroupId = "";
            this.pmEdit_CounterValueFactor.NavOperator = null;
            this.pmEdit_CounterValueFactor.PmAttributes = "Label=\"Faktor\";DataType=\"float\";DefVal=\"1.0\";Description=\"Faktor, mit dem der Rohwert beim Schreiben der Datei multipliziert wird\"";
            this.pmEdit_CounterValueFactor.PmDataViewName = "";
            this.pmEdit_CounterValueFactor.PmId = "pmEdit_CounterValueFactor";
            this.pmEdit_CounterValueFactor.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterValueFactor.PmRowsOffset = 0;
            this.pmEdit_CounterValueFactor.ReadOnly = false;
            this.pmEdit_CounterValueFactor.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_CounterValueFactor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterValueFactor.TabIndex = 1;
            this.pmEdit_CounterValueFactor.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterValueFactor_PmValueChange);
            // 
            // pmEdit_CounterValueType
            // 
            this.pmEdit_CounterValueType.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_CounterValueType.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterValueType.LabelSizeRel = 60;
            this.pmEdit_CounterValueType.Location = new System.Drawing.Point(148, 138);
            this.pmEdit_CounterValueType.Name = "pmEdit_CounterValueType";
            this.pmEdit_CounterValueType.NavGroupId = "";
            this.pmEdit_CounterValueType.NavOperator = null;
            this.pmEdit_CounterValueType.PmAttributes = "Label=\"Wertetyp\";DataType=\"String\";DefVal=\"RawValue\";Items=\"RawValue;NextValue;\";";
            this.pmEdit_CounterValueType.PmDataViewName = "";
            this.pmEdit_CounterValueType.PmId = "pmEdit_CounterInstanz";
            this.pmEdit_CounterValueType.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterValueType.PmRowsOffset = 0;
            this.pmEdit_CounterValueType.ReadOnly = false;
            this.pmEdit_CounterValueType.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_CounterValueType.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterValueType.TabIndex = 1;
            this.pmEdit_CounterValueType.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterValueType_PmValueChange);
            // 
            // pmEdit_CounterInstanz
            // 
            this.pmEdit_CounterInstanz.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Middle_Left;
            this.pmEdit_CounterInstanz.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterInstanz.LabelSizeRel = 45;
            this.pmEdit_CounterInstanz.Location = new System.Drawing.Point(148, 100);
            this.pmEdit_CounterInstanz.Name = "pmEdit_CounterInstanz";
            this.pmEdit_CounterInstanz.NavGroupId = "";
            this.pmEdit_CounterInstanz.NavOperator = null;
            this.pmEdit_CounterInstanz.PmAttributes = "Label=\"Instanz\";DataType=\"String\";DefVal=\"\";";
            this.pmEdit_CounterInstanz.PmDataViewName = "";
            this.pmEdit_CounterInstanz.PmId = "pmEdit_CounterInstanz";
            this.pmEdit_CounterInstanz.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterInstanz.PmRowsOffset = 0;
            this.pmEdit_CounterInstanz.ReadOnly = false;
            this.pmEdit_CounterInstanz.Size = new System.Drawing.Size(200, 36);
            this.pmEdit_CounterInstanz.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterInstanz.TabIndex = 1;
            this.pmEdit_CounterInstanz.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterInstanz_PmValueChange);
            // 
            // pmEdit_CounterName
            // 
            this.pmEdit_CounterName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Middle_Left;
            this.pmEdit_CounterName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterName.LabelSizeRel = 45;
            this.pmEdit_CounterName.Location = new System.Drawing.Point(148, 62);
            this.pmEdit_CounterName.Name = "pmEdit_CounterName";
            this.pmEdit_CounterName.NavGroupId = "";
            this.pmEdit_CounterName.NavOperator = null;
            this.pmEdit_CounterName.PmAttributes = "Label=\"Leistungsindikator\";DataType=\"String\";DefVal=\"\";";
            this.pmEdit_CounterName.PmDataViewName = "";
            this.pmEdit_CounterName.PmId = "pmEdit_StopMode";
            this.pmEdit_CounterName.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterName.PmRowsOffset = 0;
            this.pmEdit_CounterName.ReadOnly = false;
            this.pmEdit_CounterName.Size = new System.Drawing.Size(200, 36);
            this.pmEdit_CounterName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterName.TabIndex = 1;
            this.pmEdit_CounterName.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterName_PmValueChange);
            // 
            // pmEdit_CounterCategory
            // 
            this.pmEdit_CounterCategory.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Middle_Left;
            this.pmEdit_CounterCategory.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CounterCategory.LabelSizeRel = 45;
            this.pmEdit_CounterCategory.Location = new System.Drawing.Point(148, 24);
            this.pmEdit_CounterCategory.Name = "pmEdit_CounterCategory";
            this.pmEdit_CounterCategory.NavGroupId = "";
            this.pmEdit_CounterCategory.NavOperator = null;
            this.pmEdit_CounterCategory.PmAttributes = "Label=\"Kategorie\";DataType=\"String\";DefVal=\"\";";
            this.pmEdit_CounterCategory.PmDataViewName = "";
            this.pmEdit_CounterCategory.PmId = "pmEdit_CounterCategory";
            this.pmEdit_CounterCategory.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CounterCategory.PmRowsOffset = 0;
            this.pmEdit_CounterCategory.ReadOnly = false;
            this.pmEdit_CounterCategory.Size = new System.Drawing.Size(200, 36);
            this.pmEdit_CounterCategory.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CounterCategory.TabIndex = 1;
            this.pmEdit_CounterCategory.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CounterCategory_PmValueChange);
            // 
            // pmEdit_FileType
            // 
            this.pmEdit_FileType.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_FileType.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_FileType.LabelSizeRel = 78;
            this.pmEdit_FileType.Location = new System.Drawing.Point(382, 44);
            this.pmEdit_FileType.Name = "pmEdit_FileType";
            this.pmEdit_FileType.NavGroupId = "";
            this.pmEdit_FileType.NavOperator = null;
            this.pmEdit_FileType.PmAttributes = "Label=\"Dateityp\";DataType=\"int\";DefVal=\"0\";ItemValues=\"0;\";Items=\"csv;\";DontT" +
                "ranslateItems=\"true\";";
            this.pmEdit_FileType.PmDataViewName = "";
            this.pmEdit_FileType.PmId = "pmEdit_FileType";
            this.pmEdit_FileType.PmMiniTouchKeyboardActive = false;
            this.pmEdit_FileType.PmRowsOffset = 0;
            this.pmEdit_FileType.ReadOnly = false;
            this.pmEdit_FileType.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_FileType.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_FileType.TabIndex = 1;
            this.pmEdit_FileType.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_FileType_PmValueChange);
            // 
            // pmEdit_CycleTime
            // 
            this.pmEdit_CycleTime.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_CycleTime.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CycleTime.LabelSizeRel = 78;
            this.pmEdit_CycleTime.Location = new System.Drawing.Point(151, 64);
            this.pmEdit_CycleTime.Name = "pmEdit_CycleTime";
            this.pmEdit_CycleTime.NavGroupId = "";
            this.pmEdit_CycleTime.NavOperator = null;
            this.pmEdit_CycleTime.PmAttributes = "Label=\"Zykluszeit [ms]\";DataType=\"int\";DefVal=\"1000\";MaxVal=\"10000\";MinVal=\"1\"" +
                ";";
            this.pmEdit_CycleTime.PmDataViewName = "";
            this.pmEdit_CycleTime.PmId = "pmEdit_CycleTime";
            this.pmEdit_CycleTime.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CycleTime.PmRowsOffset = 0;
            this.pmEdit_CycleTime.ReadOnly = false;
            this.pmEdit_CycleTime.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_CycleTime.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CycleTime.TabIndex = 1;
            this.pmEdit_CycleTime.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CycleTime_PmValueChange);
            // 
            // pmEdit_FileDepth
            // 
            this.pmEdit_FileDepth.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_FileDepth.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_FileDepth.LabelSizeRel = 78;
            this.pmEdit_FileDepth.Location = new System.Drawing.Point(382, 24);
            this.pmEdit_FileDepth.Name = "pmEdit_FileDepth";
            this.pmEdit_FileDepth.NavGroupId = "";
            this.pmEdit_FileDepth.NavOperator = null;
            this.pmEdit_FileDepth.PmAttributes = "Label=\"Anzahl Dateien\";DataType=\"int\";DefVal=\"10\";MaxVal=\"100\";MinVal=\"1\";";
            this.pmEdit_FileDepth.PmDataViewName = "";
            this.pmEdit_FileDepth.PmId = "pmEdit_FileDepth";
            this.pmEdit_FileDepth.PmMiniTouchKeyboardActive = false;
            this.pmEdit_FileDepth.PmRowsOffset = 0;
            this.pmEdit_FileDepth.ReadOnly = false;
            this.pmEdit_FileDepth.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_FileDepth.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_FileDepth.TabIndex = 1;
            this.pmEdit_FileDepth.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_FileDepth_PmValueChange);
            // 
            // pmEdit_AutoStartWithAppStart
            // 
            this.pmEdit_AutoStartWithAppStart.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_AutoStartWithAppStart.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_AutoStartWithAppStart.LabelSizeRel = 78;
            this.pmEdit_AutoStartWithAppStart.Location = new System.Drawing.Point(151, 104);
            this.pmEdit_AutoStartWithAppStart.Name = "pmEdit_AutoStartWithAppStart";
            this.pmEdit_AutoStartWithAppStart.NavGroupId = "";
            this.pmEdit_AutoStartWithAppStart.NavOperator = null;
            this.pmEdit_AutoStartWithAppStart.PmAttributes = "Label=\"Autostart mit App-Start\";DataType=\"int\";DefVal=\"1\";ItemValues=\"0;1;\";Ite" +
                "ms=\"Aus;Ein;\";";
            this.pmEdit_AutoStartWithAppStart.PmDataViewName = "";
            this.pmEdit_AutoStartWithAppStart.PmId = "pmEdit_AutoStartWithAppStart";
            this.pmEdit_AutoStartWithAppStart.PmMiniTouchKeyboardActive = false;
            this.pmEdit_AutoStartWithAppStart.PmRowsOffset = 0;
            this.pmEdit_AutoStartWithAppStart.ReadOnly = false;
            this.pmEdit_AutoStartWithAppStart.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_AutoStartWithAppStart.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_AutoStartWithAppStart.TabIndex = 1;
            this.pmEdit_AutoStartWithAppStart.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_AutoStartWithAppStart_PmValueChange);
            // 
            // pmEdit_AutoStopAfterMaxValues
            // 
            this.pmEdit_AutoStopAfterMaxValues.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_AutoStopAfterMaxValues.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_AutoStopAfterMaxValues.LabelSizeRel = 78;
            this.pmEdit_AutoStopAfterMaxValues.Location = new System.Drawing.Point(151, 84);
            this.pmEdit_AutoStopAfterMaxValues.Name = "pmEdit_AutoStopAfterMaxValues";
            this.pmEdit_AutoStopAfterMaxValues.NavGroupId = "";
            this.pmEdit_AutoStopAfterMaxValues.NavOperator = null;
            this.pmEdit_AutoStopAfterMaxValues.PmAttributes = "Label=\"Autostop nach Anzahl Werten\";DataType=\"int\";DefVal=\"1\";ItemValues=\"0;1;\"" +
                ";Items=\"Aus;Ein;\";";
            this.pmEdit_AutoStopAfterMaxValues.PmDataViewName = "";
            this.pmEdit_AutoStopAfterMaxValues.PmId = "pmEdit_AutoStopAfterMaxValues";
            this.pmEdit_AutoStopAfterMaxValues.PmMiniTouchKeyboardActive = false;
            this.pmEdit_AutoStopAfterMaxValues.PmRowsOffset = 0;
            this.pmEdit_AutoStopAfterMaxValues.ReadOnly = false;
            this.pmEdit_AutoStopAfterMaxValues.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_AutoStopAfterMaxValues.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_AutoStopAfterMaxValues.TabIndex = 1;
            this.pmEdit_AutoStopAfterMaxValues.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_AutoStopAfterMaxValues_PmValueChange);
            // 
            // pmEdit_MaxValues
            // 
            this.pmEdit_MaxValues.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_MaxValues.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_MaxValues.LabelSizeRel = 78;
            this.pmEdit_MaxValues.Location = new System.Drawing.Point(151, 44);
            this.pmEdit_MaxValues.Name = "pmEdit_MaxValues";
            this.pmEdit_MaxValues.NavGroupId = "";
            this.pmEdit_MaxValues.NavOperator = null;
            this.pmEdit_MaxValues.PmAttributes = "Label=\"Anzahl Werte\";DataType=\"int\";DefVal=\"100\";MaxVal=\"10000\";MinVal=\"1\";";
            this.pmEdit_MaxValues.PmDataViewName = "";
            this.pmEdit_MaxValues.PmId = "pmEdit_MaxValues";
            this.pmEdit_MaxValues.PmMiniTouchKeyboardActive = false;
            this.pmEdit_MaxValues.PmRowsOffset = 0;
            this.pmEdit_MaxValues.ReadOnly = false;
            this.pmEdit_MaxValues.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_MaxValues.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_MaxValues.TabIndex = 1;
            this.pmEdit_MaxValues.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_MaxValues_PmValueChange);
            // 
            // pmEdit_CodeMarkerActive
            // 
            this.pmEdit_CodeMarkerActive.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_CodeMarkerActive.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_CodeMarkerActive.LabelSizeRel = 78;
            this.pmEdit_CodeMarkerActive.Location = new System.Drawing.Point(382, 64);
            this.pmEdit_CodeMarkerActive.Name = "pmEdit_CodeMarkerActive";
            this.pmEdit_CodeMarkerActive.NavGroupId = "";
            this.pmEdit_CodeMarkerActive.NavOperator = null;
            this.pmEdit_CodeMarkerActive.PmAttributes = "Label=\"Code-Marker Zähler\";DataType=\"int\";DefVal=\"0\";ItemValues=\"0;1;\";Items=\"A" +
                "us;Ein\";Description=\"Inkrementiert einen internen Zähler, wenn ein CodeMarker vo" +
                "m Anwendungsprogramm gesetzt wird\";";
            this.pmEdit_CodeMarkerActive.PmDataViewName = "";
            this.pmEdit_CodeMarkerActive.PmId = "pmEdit_CodeMarkerActive";
            this.pmEdit_CodeMarkerActive.PmMiniTouchKeyboardActive = false;
            this.pmEdit_CodeMarkerActive.PmRowsOffset = 0;
            this.pmEdit_CodeMarkerActive.ReadOnly = false;
            this.pmEdit_CodeMarkerActive.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_CodeMarkerActive.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_CodeMarkerActive.TabIndex = 1;
            this.pmEdit_CodeMarkerActive.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_CodeMarkerActive_PmValueChange);
            // 
            // pmEdit_Enabled
            // 
            this.pmEdit_Enabled.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
            this.pmEdit_Enabled.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
            this.pmEdit_Enabled.LabelSizeRel = 78;
            this.pmEdit_Enabled.Location = new System.Drawing.Point(151, 24);
            this.pmEdit_Enabled.Name = "pmEdit_Enabled";
            this.pmEdit_Enabled.NavGroupId = "";
            this.pmEdit_Enabled.NavOperator = null;
            this.pmEdit_Enabled.PmAttributes = "Label=\"Monitor-Instanz\";DataType=\"int\";DefVal=\"0\";ItemValues=\"0;1;\";Items=\"Aus" +
                ";Ein\";";
            this.pmEdit_Enabled.PmDataViewName = "";
            this.pmEdit_Enabled.PmId = "pmEdit_Enabled";
            this.pmEdit_Enabled.PmMiniTouchKeyboardActive = false;
            this.pmEdit_Enabled.PmRowsOffset = 0;
            this.pmEdit_Enabled.ReadOnly = false;
            this.pmEdit_Enabled.Size = new System.Drawing.Size(200, 20);
            this.pmEdit_Enabled.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEdit_Enabled.TabIndex = 1;
            this.pmEdit_Enabled.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_Enabled_PmValueChange);
            // 
            // UctlPerformanceMonitorSettings
            // 
            this.Controls.Add(this.flexBox_InstanceData);
            this.Name = "UctlPerformanceMonitorSettings";
            this.Size = new System.Drawing.Size(630, 350);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.flexBox_InstanceData.ResumeLayout(false);
            this.flexBox_Counters.ResumeLayout(false);
            this.flexBox_Counters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterValueFactor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterValueType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterInstanz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CounterCategory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_FileType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CycleTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_FileDepth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_AutoStartWithAppStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_AutoStopAfterMaxValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_MaxValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_CodeMarkerActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEdit_Enabled)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ListView listView_Instances;
        private FlexBox flexBox_InstanceData;
        private de.dordato.pm.winforms.PmEdit pmEdit_CycleTime;
        private de.dordato.pm.winforms.PmEdit pmEdit_AutoStopAfterMaxValues;
        private de.dordato.pm.winforms.PmEdit pmEdit_Enabled;
        private ColumnHeader columnHeader_Instance;
        private ListView listView_Counters;
        private de.dordato.pm.winforms.PmEdit pmEdit_FileType;
        private de.dordato.pm.winforms.PmEdit pmEdit_FileDepth;
        private de.dordato.pm.winforms.PmEdit pmEdit_MaxValues;
        private FlexBox flexBox_Counters;
        private FlexButton flexButton_Save;
        private FlexButton flexButton_Load;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterCategory;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterInstanz;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterName;
        private FlexButton flexButton_RemoveCounter;
        private FlexButton flexButton_AddCounter;
        private FlexLabel flexLabel_Description;
        private TextBox textBox_Description;
        private ColumnHeader columnHeader_Counters;
        private FlexButton flexButton_ReInit;
        private de.dordato.pm.winforms.PmEdit pmEdit_AutoStartWithAppStart;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterValueType;
        private de.dordato.pm.winforms.PmEdit pmEdit_CodeMarkerActive;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterValueFactor;
        private de.dordato.pm.winforms.PmEdit pmEdit_CounterId;
    }
}
