/*
 * Editor page for performance-monitor configurations. Each configuration read from
 * PerformanceMonitors.Instance is stored as the Tag of a row in listView_Instances. Each of its
 * counters is a Function stored as the Tag of a row in listView_Counters; the Function's Name is
 * the counter ID and its Arguments hold category, counter name, instance, value type and factor,
 * in that order. Editor change handlers write straight into these tagged objects and set
 * bValuesChanged; nothing reaches disk until SaveConfiguration runs. The nInternalCaused counter
 * is raised around every programmatic fill so the change handlers can tell user edits from echoes
 * of the code's own SetValue calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using de.dordato.pm.core;
using de.dordato.util;


namespace de.dordato.framework.matrix
{
    public partial class UctlPerformanceMonitorSettings : SubPage
    {
        /// <summary>
        /// Index of the last instance row the user selected. UpdateControls uses it to restore the
        /// selection after a reload, and falls back to row 0 when it is -1 or out of range.
        /// </summary>
        int nLastSelectedIndex_Instance = -1;
        /// <summary>
        /// System.Diagnostics categories fetched on each page activation; only their names are
        /// used, through alCategoryNames.
        /// </summary>
        List<PerformanceCounterCategory> alCategories = new List<PerformanceCounterCategory>();
        /// <summary>
        /// Sorted category names offered by the category editor.
        /// listView_Counters_SelectedIndexChanged treats a stored category as valid only if it
        /// appears here, so this list must be refreshed (in navigationHelper_Activated) before
        /// counters are shown.
        /// </summary>
        List<string> alCategoryNames = new List<string>();

        /// <summary>
        /// Nesting counter for programmatic updates. Every PmValueChange/PmValidating handler acts
        /// only while it is &lt;= 0. Each ++ must be matched by a -- on every path, or all user
        /// edits are silently ignored from then on.
        /// </summary>
        int nInternalCaused = 0;
        /// <summary>
        /// True once any edit has been written into a tagged configuration object and not yet saved
        /// or reloaded. It gates the Load and Save buttons and is exposed through ValuesChanged.
        /// </summary>
        bool bValuesChanged = false;

        // For selection after add or rename
        string sCounterIdToSelect = "";

        #region constructor

        /// <summary>
        /// Builds the controls. All event wiring, including the navigationHelper
        /// Connected/Activated/DeActivated handlers, is done in InitializeComponent.
        /// </summary>
        public UctlPerformanceMonitorSettings()
        {
            InitializeComponent();
        }

        #endregion

        #region navigationHelper eventhandlers

        // Connected event
        private void navigationHelper_Connected(object sender, EventArgs e)
        {
            #region Init code goes here.

            // Subscribes once, on connection rather than on each activation, so the handlers are
            // not attached again every time the page is entered.
            MF.Services.FontsChanged += new EventHandler(Services_FontsChanged);
            MF.Services.DesignChanged += new EventHandler(Services_DesignChanged);


            #endregion

            return;
        }


        // Activated event. Will be raised every time when entering this page.
        private void navigationHelper_Activated(object sender, EventArgs e)
        {
            // Raised so that the SetValue call on the category editor below does not reach
            // pmEdit_CounterCategory_PmValueChange and overwrite a counter's stored category.
            nInternalCaused++;

            alCategories.Clear();
            // The category list is rebuilt on every activation, so categories installed while the
            // page was away show up the next time it is entered.
            alCategories.AddRange(PerformanceMonitors.GetAllPerformanceCounterCategories());
            alCategoryNames.Clear();
            foreach (PerformanceCounterCategory cat in alCategories)
            {
                alCategoryNames.Add(cat.CategoryName);
            }
            alCategoryNames.Sort();
            // An empty item list is replaced by a single empty entry, so the editor always has at
            // least one selectable item.
            if (alCategoryNames.Count == 0)
            {
                alCategoryNames.Add("");
            }

            // DynamicItems is replaced between BeginInit and EndInit, the same pattern used for
            // every dynamic item list on this page.
            pmEdit_CounterCategory.BeginInit();
            pmEdit_CounterCategory.DynamicItems = alCategoryNames.ToArray();
            pmEdit_CounterCategory.EndInit();
            // Placeholder text shown until a counter row is selected and
            // listView_Counters_SelectedIndexChanged sets the real category.
            pmEdit_CounterCategory.SetValue(0, "Invalid Category");


            // Decremented before UpdateControls. That method selects an instance row, and the
            // resulting selection handler manages the counter itself.
            nInternalCaused--;

            // Reloads every configuration from file. Unsaved edits made during an earlier visit to
            // the page are therefore discarded when the page is entered again.
            UpdateControls();

            return;
        }


        // DeActivated event. Will be raised every time when leaving this page.
        private void navigationHelper_DeActivated(object sender, EventArgs e)
        {
            return;
        }

        #endregion

        #region PM VPlay eventhandlers

        void Services_DesignChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Re-applies the shared smaller text font to the whole instance box whenever the
        /// application's fonts change.
        /// </summary>
        void Services_FontsChanged(object sender, EventArgs e)
        {
            this.flexBox_InstanceData.Font = MF.Services.SmallerTextFont;
        }

        #endregion

        #region public members and methods

        /// <summary>
        /// Lets the host ask whether the tagged configurations differ from the last load or save,
        /// for example before leaving the page.
        /// </summary>
        public bool ValuesChanged
        {
            get { return bValuesChanged; }
        }

        #endregion


        #region private methods

        /// <summary>
        /// Returns the names of all counters of the selected instance, read from its config's
        /// Counters rather than from the list view, sorted ordinally by List.Sort. With no instance
        /// selected it returns an empty list. Used both for display order and for uniqueness checks
        /// when adding or renaming.
        /// </summary>
        private List<string> GetSortedCounterIds()
        {
            List<string> alCounterIds = new List<string>();
            if (listView_Instances.SelectedIndices.Count > 0)
            {
                ListViewItem lvi = listView_Instances.SelectedItems[0];
                PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)lvi.Tag;
                foreach (Function function in pmConfig.Counters.ToArray())
                {
                    alCounterIds.Add(function.Name);
                }
            }
            alCounterIds.Sort();

            return alCounterIds;
        }



        /// <summary>
        /// Writes every configuration in list-view order, including instances that were not edited,
        /// in one SaveToFile call. Only the objects in the Tags are saved, so any edit must already
        /// have been written into them.
        /// </summary>
        public void SaveConfiguration()
        {
            List<PerformanceMonitorConfig> alConfig = new List<PerformanceMonitorConfig>();
            foreach (ListViewItem lvi in listView_Instances.Items) 
            {
                alConfig.Add((PerformanceMonitorConfig)lvi.Tag);
            }

            PerformanceMonitors.Instance.SaveToFile(alConfig.ToArray());

            // Cleared only after SaveToFile returns; if that call throws, the page still reports
            // unsaved changes.
            bValuesChanged = false;
        }



        /// <summary>
        /// Rebuilds the selected instance's FunctionList from the counter rows' Tags, in row order,
        /// and assigns it to the config. This matters after a rename, where the row's Tag is
        /// replaced by a new Function that the config does not yet hold. For argument edits, it
        /// re-collects the same Function objects that were changed in place.
        /// </summary>
        private void UpdateCounter() 
        {
            if (listView_Instances.SelectedIndices.Count > 0)
            {
                FunctionList flCounters = new FunctionList();
                foreach (ListViewItem lvi in listView_Counters.Items)
                {
                    flCounters.AddFunction((Function)lvi.Tag);
                }
                
                ((PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag).Counters = flCounters;
            }
        }


        /// <summary>
        /// Loads the distinct counter names of a category into the name editor and selects
        /// sCounterName. A name that is not in the category shows the marker "Invalid counter", and
        /// an empty name selects the empty entry.
        /// </summary>
        private void FillCounterNames(string sCategoryName, string sCounterName)
        {
            PerformanceCounter[] pcCounter = PerformanceMonitors.GetAllPerformanceCounter(sCategoryName);
            List<string> alNames = new List<string>();
            foreach (PerformanceCounter pc in pcCounter)
            {
                // Names are de-duplicated because the counters are collected with their names;
                // each name appears once in the editor.
                if (!alNames.Contains(pc.CounterName))
                {
                    alNames.Add(pc.CounterName);
                }
            }
            alNames.Sort();
            // A category without counters gets a single empty entry so the editor is never left
            // without items.
            if (alNames.Count == 0)
            {
                alNames.Add("");
            }

            pmEdit_CounterName.BeginInit();
            pmEdit_CounterName.DynamicItems = alNames.ToArray();
            pmEdit_CounterName.EndInit();
            if (sCounterName != "")
            {
                if (alNames.Contains(sCounterName))
                {
                    pmEdit_CounterName.SetValue(0, sCounterName);
                }
                else
                {
                    pmEdit_CounterName.SetValue(0, "Invalid counter");
                }
            }
            else
            {
                pmEdit_CounterName.SetValue(0, "");
            }

        }

        /// <summary>
        /// Loads the instance names of a category into the instance editor and selects
        /// sInstanceName, using the same placeholder and "Invalid instance" marker rules as
        /// FillCounterNames. If the category cannot be found, only the marker text is set and the
        /// previous item list stays.
        /// </summary>
        private void FillCounterInstanceNames(string sCategoryName, string sInstanceName)
        {
            PerformanceCounterCategory pcc = PerformanceMonitors.GetPerformanceCounterCategory(sCategoryName);
            if (pcc != null)
            {
                List<string> alInstances = new List<string>(pcc.GetInstanceNames());
                alInstances.Sort();
                // Single-instance categories report no instance names, so they end up with just
                // the empty entry, which is also the value to store for them.
                if (alInstances.Count == 0)
                {
                    alInstances.Add("");
                }

                pmEdit_CounterInstanz.BeginInit();
                pmEdit_CounterInstanz.DynamicItems = alInstances.ToArray();
                pmEdit_CounterInstanz.EndInit();
                if (sInstanceName != "")
                {
                    if (alInstances.Contains(sInstanceName))
                    {
                        pmEdit_CounterInstanz.SetValue(0, sInstanceName);
                    }
                    else
                    {
                        pmEdit_CounterInstanz.SetValue(0, "Invalid instance");
                    }
                }
                else
                {
                    pmEdit_CounterInstanz.SetValue(0, "");
                }

            }
            else
            {
                pmEdit_CounterInstanz.SetValue(0, "category not found");
            }
        }
        
        /// <summary>
        /// Shows the counter's type followed by a blank line and its help text. An empty counter
        /// name leaves the box blank, and an unknown name shows "Counter not found".
        /// </summary>
        private void FillCounterDescription(string sCategoryName, string sCounterName)
        {
            textBox_Description.Clear();

            if (sCounterName != "")
            {
                PerformanceCounter pc = PerformanceMonitors.GetPerformanceCounter(sCategoryName, sCounterName);
                if (pc != null)
                {
                    textBox_Description.AppendText("Counter-Typ: " + pc.CounterType.ToString() + Environment.NewLine);
                    textBox_Description.AppendText(Environment.NewLine);
                    textBox_Description.AppendText(pc.CounterHelp);
                }
                else
                {
                    textBox_Description.AppendText("Counter not found");

                }
            }
        }



        /// <summary>
        /// Rebuilds the counter list in sorted ID order. The IDs come from the selected instance,
        /// and the Functions are looked up in the passed config, so callers pass the selected
        /// instance's config. Afterwards it selects the row named by sCounterIdToSelect, or else
        /// the first row, and that selection fills the counter editors.
        /// </summary>
        private void FillListViewCounter(PerformanceMonitorConfig performanceMonitorConfig)
        {
            listView_Counters.Items.Clear();
            listView_Counters.SuspendLayout();

            foreach (string sCounterId in GetSortedCounterIds()) 
            {
                // There should be 1 function for each counter id, but check it here.
                Function[] functions = performanceMonitorConfig.Counters.GetFunctionsByName(sCounterId);
                // Only the first Function with the ID is used, and an ID with no matching Function
                // gets no row.
                if (functions.Length > 0)
                {
                    ListViewItem lviNew = new ListViewItem(sCounterId);
                    lviNew.Tag = functions[0];
                    listView_Counters.Items.Add(lviNew);
                }
            }
            listView_Counters.ResumeLayout();


            // An empty list selects nothing, so listView_Counters_SelectedIndexChanged is not
            // raised and the counter editors keep their previous state.
            if (listView_Counters.Items.Count > 0)
            {
                if (sCounterIdToSelect != "")
                {
                    foreach (ListViewItem lvi in listView_Counters.Items)
                    {
                        if (((Function)lvi.Tag).Name == sCounterIdToSelect)
                        {
                            lvi.Selected = true;
                        }
                    }
                }
                else
                {
                    listView_Counters.Items[0].Selected = true;
                }
            }
            // Reset on every call, so a requested selection applies to one rebuild only.
            sCounterIdToSelect = "";
        }

        
        /// <summary>
        /// Reloads all configurations from file, replacing every Tag object, so any unsaved edits
        /// are discarded and bValuesChanged is cleared. It then enables or disables the instance
        /// editors and buttons depending on whether any configuration exists, and reselects an
        /// instance row; that selection raises listView_Instances_SelectedIndexChanged, which fills
        /// the editors and the counter list.
        /// </summary>
        private void UpdateControls()
        {
            try
            {
                // The counter editors start disabled; they are enabled again only when a counter
                // row gets selected.
                pmEdit_CounterCategory.Enabled = false;
                pmEdit_CounterName.Enabled = false;
                pmEdit_CounterInstanz.Enabled = false;
                pmEdit_CounterValueType.Enabled = false;

                PerformanceMonitorConfig[] performanceMonitorConfigs = PerformanceMonitors.Instance.ReadFromFile();

                bValuesChanged = false;

                listView_Instances.SuspendLayout();
                listView_Instances.Items.Clear();
                foreach (PerformanceMonitorConfig performanceMonitorConfig in performanceMonitorConfigs)
                {
                    ListViewItem lviNew = new ListViewItem(performanceMonitorConfig.Name);
                    lviNew.Tag = performanceMonitorConfig;
                    listView_Instances.Items.Add(lviNew);
                }
                listView_Instances.ResumeLayout();


                if (listView_Instances.Items.Count > 0)
                {
                    pmEdit_Enabled.Enabled = true;
                    pmEdit_AutoStopAfterMaxValues.Enabled = true;
                    pmEdit_CodeMarkerActive.Enabled = true;
                    pmEdit_AutoStartWithAppStart.Enabled = true;
                    pmEdit_CycleTime.Enabled = true;
                    pmEdit_MaxValues.Enabled = true;
                    pmEdit_FileDepth.Enabled = true;
                    pmEdit_FileType.Enabled = true;
                    flexButton_Load.Enabled = true;
                    flexButton_Save.Enabled = true;
                    flexButton_AddCounter.Enabled = true;
                    flexButton_RemoveCounter.Enabled = true;

                    // Example: if row 2 was selected last and the file now holds only two
                    // configurations, index 2 is out of range, so row 0 is selected instead.
                    if (nLastSelectedIndex_Instance > -1 && nLastSelectedIndex_Instance < listView_Instances.Items.Count)
                    {
                        listView_Instances.Items[nLastSelectedIndex_Instance].Selected = true;
                    }
                    else
                    {
                        listView_Instances.Items[0].Selected = true;
                    }

                }
                else
                {
                    // Forgotten index, so a later reload with configurations present starts at row
                    // 0.
                    nLastSelectedIndex_Instance = -1;
                    
                    pmEdit_Enabled.Enabled = false;
                    pmEdit_AutoStopAfterMaxValues.Enabled = false;
                    pmEdit_AutoStartWithAppStart.Enabled = false;
                    pmEdit_CodeMarkerActive.Enabled = false;
                    pmEdit_CycleTime.Enabled = false;
                    pmEdit_MaxValues.Enabled = false;
                    pmEdit_FileDepth.Enabled = false;
                    pmEdit_FileType.Enabled = false;
                    flexButton_Load.Enabled = false;
                    flexButton_Save.Enabled = false;
                    flexButton_AddCounter.Enabled = false;
                    flexButton_RemoveCounter.Enabled = false;
                }


            }
            catch (Exception exc)
            {
                // Any failure while reading or filling, including from ReadFromFile, is passed to
                // the application's exception handler instead of propagating out of the activation
                // or button handler.
                MF.Services.HandleException(exc);
            }
        }
        #endregion


        #region Eventhandlers

        private void listView_Instances_SelectedIndexChanged(object sender, EventArgs e)
        {
            //derzeit nur 1 Selektion unterstützt
            if (listView_Instances.SelectedIndices.Count > 0)
            {
                // Suppresses the change handlers while the selected configuration's values are
                // pushed into the editors; without it every SetIntValue below could be written
                // back and mark the page as changed.
                nInternalCaused++;

                // Remembered so UpdateControls can reselect the same row after a reload.
                nLastSelectedIndex_Instance = listView_Instances.SelectedIndices[0];
                ListViewItem lvi = listView_Instances.SelectedItems[0];
                PerformanceMonitorConfig pm_Instance = (PerformanceMonitorConfig)lvi.Tag;

                // Boolean settings are shown through 0/1 item editors (Aus/Ein); the matching
                // change handlers turn any value above 0 back into true.
                pmEdit_Enabled.SetIntValue(0, pm_Instance.Enabled ? 1 : 0);
                pmEdit_AutoStopAfterMaxValues.SetIntValue(0, pm_Instance.AutoStopAfterMaxValues ? 1 : 0);
                pmEdit_AutoStartWithAppStart.SetIntValue(0, pm_Instance.AutoStartWithAppStart ? 1 : 0);
                pmEdit_CodeMarkerActive.SetIntValue(0, pm_Instance.CodeMarkerActive ? 1 : 0);
                pmEdit_CycleTime.SetIntValue(0, pm_Instance.CycleTime);
                pmEdit_MaxValues.SetIntValue(0, pm_Instance.MaxValues);
                pmEdit_FileDepth.SetIntValue(0, pm_Instance.FileDepth);
                int n = 0;
                // The file-type editor offers only csv, with value 0, so every stored FileType,
                // csv or not, is shown as index 0.
                if (pm_Instance.FileType == "csv")
                {
                    n = 0;
                }
                pmEdit_FileType.SetIntValue(0, n);


                // Repopulates the counter list for this instance while the counter is still
                // raised, so selecting its first counter cannot write anything back.
                FillListViewCounter(pm_Instance);


                nInternalCaused--;

            }
            else
            {
                // Defaults shown when no instance is selected. No suppression is needed here
                // because every change handler also requires a selected instance before it writes
                // anything.
                pmEdit_Enabled.SetIntValue(0, 0);
                pmEdit_AutoStopAfterMaxValues.SetIntValue(0, 1);
                pmEdit_AutoStartWithAppStart.SetIntValue(0, 0);
                pmEdit_CycleTime.SetIntValue(0, 1000);
                pmEdit_MaxValues.SetIntValue(0, 1000);
                pmEdit_CodeMarkerActive.SetIntValue(0, 1);
                pmEdit_FileDepth.SetIntValue(0, 10);
                pmEdit_FileType.SetIntValue(0, 0);
            }

        }



        /// <summary>
        /// Fills the counter editors from the selected Function, which is expected to carry five
        /// arguments: category, counter name, instance, value type and factor. When the category is
        /// known, the name, instance and description lists are loaded from the system; otherwise
        /// they are reduced to a single empty entry. Finally it enables the editors, the factor
        /// editor only for RawValue.
        /// </summary>
        private void listView_Counters_SelectedIndexChanged(object sender, EventArgs e)
        {
            //derzeit nur 1 Selektion unterstützt
            if (listView_Counters.SelectedIndices.Count > 0)
            {
                // Raised so the SetValue calls below, including those inside the Fill helpers, do
                // not write into the Function being displayed.
                nInternalCaused++;

                ListViewItem lvi = listView_Counters.SelectedItems[0];
                Function function = (Function)lvi.Tag;

                string sCategory = function.Arguments[0];
                string sName = function.Arguments[1];
                string sInstance = function.Arguments[2];
                string sValueType = function.Arguments[3];
                string sValueFactor = function.Arguments[4];
                float fValueFactor = 1.0f;
                // Parsed with the invariant culture, matching the "1.0" text used for new
                // counters, so the decimal point is a dot regardless of the UI locale.
                float.TryParse(sValueFactor, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fValueFactor);


                // Counters stored without a value type are shown as RawValue, the editor's
                // default, which also enables the factor editor below.
                if (sValueType == "")
                {
                    sValueType = "RawValue";
                }

                pmEdit_CounterId.SetValue(0, function.Name);
                PerformanceCounterCategory cat = null;
                // A category is accepted only if it was in the list loaded at the last activation;
                // otherwise the category editor shows a marker and the dependent lists are cleared
                // in the else branch.
                if (alCategoryNames.Contains(sCategory))
                {
                    pmEdit_CounterCategory.SetValue(0, sCategory);

                    cat = PerformanceMonitors.GetPerformanceCounterCategory(sCategory);
                }
                else
                {
                    pmEdit_CounterCategory.SetValue(0, "Invalid Category");
                }

                if (cat != null)
                {
                    FillCounterNames(sCategory, sName);
                    FillCounterInstanceNames(sCategory, sInstance);
                    FillCounterDescription(sCategory, sName);
                    pmEdit_CounterValueType.SetValue(0, sValueType);
                    pmEdit_CounterValueFactor.SetFloatValue(0, fValueFactor);
                }
                else
                {
                    pmEdit_CounterName.BeginInit();
                    pmEdit_CounterName.DynamicItems = new string[] { "" };
                    pmEdit_CounterName.EndInit();
                    pmEdit_CounterName.SetValue(0, "");

                    pmEdit_CounterInstanz.BeginInit();
                    pmEdit_CounterInstanz.DynamicItems = new string[] { "" };
                    pmEdit_CounterInstanz.EndInit();
                    pmEdit_CounterInstanz.SetValue(0, "");

                    
                    textBox_Description.Clear();

                    pmEdit_CounterValueType.SetValue(0, "RawValue");
                    pmEdit_CounterValueFactor.SetFloatValue(0, 1.0f);
                }

                // Decremented before the Enabled changes, which do not set values and need no
                // suppression.
                nInternalCaused--;

                pmEdit_CounterId.Enabled = true;
                pmEdit_CounterCategory.Enabled = true;
                pmEdit_CounterName.Enabled = true;
                pmEdit_CounterInstanz.Enabled = true;
                pmEdit_CounterValueType.Enabled = true;
                // The factor editor is enabled only for RawValue, the same rule
                // pmEdit_CounterValueType_PmValueChange applies after a change.
                pmEdit_CounterValueFactor.Enabled = (sValueType == "RawValue");
            }
            else 
            {
                pmEdit_CounterId.Enabled = false;
                pmEdit_CounterCategory.Enabled = false;
                pmEdit_CounterName.Enabled = false;
                pmEdit_CounterInstanz.Enabled = false;
                pmEdit_CounterValueType.Enabled = false;
                pmEdit_CounterValueFactor.Enabled = false;
            }
        }


        /// <summary>
        /// Adds a counter with the first free ID of the form NewCounter_NNN to the selected
        /// instance. For example, with NewCounter_001 and NewCounter_003 present, NewCounter_002 is
        /// chosen. The new Function gets empty category, name and instance, value type RawValue and
        /// factor "1.0", and is added to both the config and the list view.
        /// </summary>
        private void flexButton_AddCounter_Click(object sender, EventArgs e)
        {
            if (listView_Instances.SelectedIndices.Count > 0)
            {
                nInternalCaused++;

                PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                List<string> alCounterIds = GetSortedCounterIds();
                int counter = 1;
                string baseId = "";
                // The loop ends because the counter grows until it reaches a name that is not yet
                // used.
                while (baseId == "")
                {
                    if (!alCounterIds.Contains("NewCounter_" + counter.ToString("000")))
                    {
                        baseId = "NewCounter_" + counter.ToString("000");
                    }
                    else 
                    {
                        counter++;
                    }
                }
 
                ListViewItem lviNew = new ListViewItem(baseId);
                List<string> alArguments = new List<string>();
                alArguments.Add("");
                alArguments.Add("");
                alArguments.Add("");
                alArguments.Add("RawValue");
                alArguments.Add("1.0");
                Function functionNew = new Function(baseId, alArguments.ToArray());
                pmConfig.Counters.AddFunction(functionNew);
                lviNew.Tag = functionNew;
                // The row is appended at the end rather than at its sorted position; sorted order
                // returns on the next FillListViewCounter.
                listView_Counters.Items.Add(lviNew);
                listView_Counters.ResumeLayout();

                // Selecting the new row raises listView_Counters_SelectedIndexChanged, which shows
                // its empty arguments in the editors.
                lviNew.Selected = true;

                bValuesChanged = true;

                nInternalCaused--;
            }
        }

        /// <summary>
        /// Deletes the selected counter of the selected instance after an OK/Cancel confirmation.
        /// Nothing changes on Cancel.
        /// </summary>
        private void flexButton_RemoveCounter_Click(object sender, EventArgs e)
        {
            if (listView_Instances.SelectedIndices.Count > 0)
            {
                ListViewItem lviInstance = listView_Instances.SelectedItems[0];
                PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)lviInstance.Tag;

                if (listView_Counters.SelectedIndices.Count > 0)
                {
                    // Raised around the dialog and the removal so the editor refresh triggered by
                    // reselecting the instance does not write values back.
                    nInternalCaused++;

                    ListViewItem lviCounter = listView_Counters.SelectedItems[0];

                    string separatorText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
                    string messageText = 
                        MF.Services.TranslateServiceGeneral.Translate("Soll der ausgewählte Leistungsindikator tatsächlich gelöscht werden!");

                    FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
                    messageBox.MessageBoxText = messageText;
                    messageBox.MessageBoxTitle = separatorText;
                    messageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
                    messageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Warning;
                    System.Windows.Forms.DialogResult dr = messageBox.ShowDialogUsingTaskBar(this);
                    if (dr == System.Windows.Forms.DialogResult.OK)
                    {
                        bValuesChanged = true;

                        Function function = (Function)lviCounter.Tag;
                        // The counter is removed from both the list view and the config's
                        // FunctionList, so no UpdateCounter call is needed. The instance
                        // deselect/reselect below raises listView_Instances_SelectedIndexChanged
                        // twice, and the second time rebuilds the counter list and selects its
                        // first row.
                        listView_Counters.Items.Remove(lviCounter);
                        pmConfig.Counters.RemoveFunction(function);

                        // irgend ein selected ist immer
                        // Deshalb hier Trick
                        lviInstance.Selected = false;
                        lviInstance.Selected = true;
                    }

                    nInternalCaused--;
                }

            }
        }



         /// <summary>
         /// Each instance-level handler below follows the same pattern: it ignores programmatic
         /// changes, requires a selected instance, writes the editor value into that instance's
         /// tagged config and marks the page as changed. For 0/1 settings, any value above 0 counts
         /// as on.
         /// </summary>
         private void pmEdit_Enabled_PmValueChange(object sender, PmDataEventArgs e)
        {
            // Skipped while nInternalCaused is positive, which is the case while a selection
            // handler is loading values into the editors.
            if (nInternalCaused <= 0)
            {
                if (listView_Instances.SelectedIndices.Count > 0)
                {
                    PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                    pmConfig.Enabled = e.PmDataItems[0].GetValueInt(0) > 0;
                    bValuesChanged = true;
                }
            }
        }

         /// <summary>
         /// Stores the edited value as an int. The editor's attributes allow 1 to 10000, with a
         /// default of 100.
         /// </summary>
         private void pmEdit_MaxValues_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.MaxValues = e.PmDataItems[0].GetValueInt(0);
                     bValuesChanged = true;
                 }
             }
         }
         
         /// <summary>
         /// Cycle time in milliseconds. The editor's attributes allow 1 to 10000, with a default of
         /// 1000.
         /// </summary>
         private void pmEdit_CycleTime_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.CycleTime = e.PmDataItems[0].GetValueInt(0);
                     bValuesChanged = true;
                 }
             }
         }

         private void pmEdit_AutoStopAfterMaxValues_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.AutoStopAfterMaxValues = e.PmDataItems[0].GetValueInt(0) > 0;
                     bValuesChanged = true;
                 }
             }
         }

         private void pmEdit_CodeMarkerActive_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.CodeMarkerActive = e.PmDataItems[0].GetValueInt(0) > 0;
                     bValuesChanged = true;
                 }
             }
         }

         private void pmEdit_AutoStartWithAppStart_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.AutoStartWithAppStart = e.PmDataItems[0].GetValueInt(0) > 0;
                     bValuesChanged = true;
                 }
             }
         }

         /// <summary>
         /// Number of files. The editor's attributes allow 1 to 100, with a default of 10.
         /// </summary>
         private void pmEdit_FileDepth_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.FileDepth = e.PmDataItems[0].GetValueInt(0);
                     bValuesChanged = true;
                 }
             }
         }

         /// <summary>
         /// Unlike the other handlers, this one stores the editor value as a string through
         /// GetValue, not GetValueInt.
         /// </summary>
         private void pmEdit_FileType_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;
                     pmConfig.FileType = e.PmDataItems[0].GetValue(0);
                     bValuesChanged = true;
                 }
             }
         }


         #region Funktionsparameter

         /// <summary>
         /// Runs before a new counter ID is accepted and cancels the change if another counter of
         /// this instance already has that ID, or if the ID contains a character that is not a
         /// letter, digit or underscore.
         /// </summary>
         private void pmEdit_CounterId_PmValidating(object sender, PmDataChangingEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     // Gleiche IDs dürfen nicht vorkommen
                     bool gleicheVorhanden = GetSortedCounterIds().Contains(e.NewValue);

                     // Es dürfen keine Sonderzeichen vorkommen
                     Regex regex = new Regex(@"\W");
                     // \W matches any character outside letters, digits and underscore, so "Cpu
                     // Load" is rejected because of its space, while "Cpu_Load" passes.
                     bool sonderZeichenVorhanden = regex.IsMatch(e.NewValue);

                     // When cancelled, the PmValueChange handler below is not expected to run, so
                     // duplicate IDs never reach the config.
                     e.Cancel = gleicheVorhanden || sonderZeichenVorhanden;
                 }
             }
         }

         /// <summary>
         /// Renames the selected counter by replacing its Function with a new one that has the new
         /// name and a copy of the old argument array. UpdateCounter then puts the new object into
         /// the config, and FillListViewCounter re-sorts the rows and reselects the renamed counter
         /// through sCounterIdToSelect.
         /// </summary>
         private void pmEdit_CounterId_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         Function functionOld = (Function)listView_Counters.SelectedItems[0].Tag;
                         Function functionNew = new Function(e.PmDataItems[0].GetValue(0), functionOld.Arguments.ToArray());
                         listView_Counters.SelectedItems[0].Tag = functionNew;
                         sCounterIdToSelect = functionNew.Name;

                         bValuesChanged = true;

                         // Must run before FillListViewCounter, which looks up row Functions by
                         // name in the config; otherwise the new name would not be found there.
                         UpdateCounter();
                         FillListViewCounter(pmConfig);


                     }
                 }
             }
         }

         /// <summary>
         /// Stores the new category in argument 0. It then reloads the name and instance lists for
         /// that category with nothing selected and clears the description, so the user picks a
         /// counter from the new category.
         /// </summary>
         private void pmEdit_CounterCategory_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         string sCategory = e.PmDataItems[0].GetValue(0);
                         Function function = (Function)listView_Counters.SelectedItems[0].Tag;
                         function.Arguments[0] = sCategory;
                         bValuesChanged = true;

                         UpdateCounter();

                         FillCounterNames(sCategory, "");
                         FillCounterInstanceNames(sCategory, "");
                         FillCounterDescription(sCategory, "");
                     }
                 }
             }
         }

         /// <summary>
         /// Stores the counter name in argument 1 and shows that counter's description for the
         /// stored category.
         /// </summary>
         private void pmEdit_CounterName_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         Function function = (Function)listView_Counters.SelectedItems[0].Tag;
                         function.Arguments[1] = e.PmDataItems[0].GetValue(0);
                         bValuesChanged = true;

                         UpdateCounter();

                         FillCounterDescription(function.Arguments[0], function.Arguments[1]);
                     }
                 }
             }
         }

         /// <summary>
         /// Stores the instance name in argument 2; for single-instance categories this is the
         /// empty entry.
         /// </summary>
         private void pmEdit_CounterInstanz_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         Function function = (Function)listView_Counters.SelectedItems[0].Tag;
                         function.Arguments[2] = e.PmDataItems[0].GetValue(0);
                         bValuesChanged = true;

                         UpdateCounter();
                     }
                 }
             }
         }
         

         /// <summary>
         /// Stores the value type in argument 3, which is RawValue or NextValue from the editor's
         /// items, and enables the factor editor only for RawValue.
         /// </summary>
         private void pmEdit_CounterValueType_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         Function function = (Function)listView_Counters.SelectedItems[0].Tag;
                         function.Arguments[3] = e.PmDataItems[0].GetValue(0);
                         bValuesChanged = true;

                         UpdateCounter();
                         
                         pmEdit_CounterValueFactor.Enabled = (function.Arguments[3] == "RawValue");
                     }
                 }
             }
         }


         /// <summary>
         /// Stores the factor in argument 4 as text. listView_Counters_SelectedIndexChanged parses
         /// that text with the invariant culture when the counter is shown again.
         /// </summary>
         private void pmEdit_CounterValueFactor_PmValueChange(object sender, PmDataEventArgs e)
         {
             if (nInternalCaused <= 0)
             {
                 if (listView_Instances.SelectedIndices.Count > 0)
                 {
                     PerformanceMonitorConfig pmConfig = (PerformanceMonitorConfig)listView_Instances.SelectedItems[0].Tag;

                     if (listView_Counters.SelectedIndices.Count > 0)
                     {
                         Function function = (Function)listView_Counters.SelectedItems[0].Tag;
                         function.Arguments[4] = e.PmDataItems[0].GetValue(0);
                         bValuesChanged = true;

                         UpdateCounter();
                     }
                 }
             }
         }

         #endregion

         #endregion


         /// <summary>
         /// Discards unsaved edits by reloading from file after confirmation. With no unsaved
         /// changes the button does nothing, since the shown data already matches the last load or
         /// save.
         /// </summary>
         private void flexButton_Load_Click(object sender, EventArgs e)
         {
             if (bValuesChanged == true)
             {
                 #region askUser

                 string separatorText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
                 string messageText = MF.Services.TranslateServiceGeneral.Translate("Wenn die bestehende Konfiguration erneut geladen wird, gehen alle Änderungen verloren!");
                 messageText += Environment.NewLine;
                 messageText += Environment.NewLine;
                 messageText += MF.Services.TranslateServiceGeneral.Translate("Fortfahren?");

                 FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
                 messageBox.MessageBoxText = messageText;
                 messageBox.MessageBoxTitle = separatorText;
                 messageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
                 messageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Warning;
                 System.Windows.Forms.DialogResult dr = messageBox.ShowDialogUsingTaskBar(this);

                 #endregion

                 if (dr == System.Windows.Forms.DialogResult.OK)
                 {
                     UpdateControls();
                 }
             }
         }

         /// <summary>
         /// Saves after confirmation, but only when there are unsaved changes; otherwise the click
         /// has no effect.
         /// </summary>
         private void flexButton_Save_Click(object sender, EventArgs e)
         {
             if (bValuesChanged == true)
             {
                 #region askUser

                 string separatorText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
                 string messageText = MF.Services.TranslateServiceGeneral.Translate("Soll die geänderte Konfiguration gespeichert werden?");
                 messageText = messageText + " " + MF.Services.TranslateServiceGeneral.Translate("Die bestehende Konfirguration wird dann überschrieben?");
                 messageText += Environment.NewLine;
                 messageText += Environment.NewLine;
                 messageText += MF.Services.TranslateServiceGeneral.Translate("Fortfahren?");

                 FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
                 messageBox.MessageBoxText = messageText;
                 messageBox.MessageBoxTitle = separatorText;
                 messageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
                 messageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Warning;
                 System.Windows.Forms.DialogResult dr = messageBox.ShowDialogUsingTaskBar(this);

                 #endregion

                 if (dr == System.Windows.Forms.DialogResult.OK)
                 {
                     SaveConfiguration();
                 }
             }

         }

         /// <summary>
         /// Always asks for confirmation. On OK it saves every configuration, whether or not
         /// anything changed, then calls PerformanceMonitors.Instance.ReInit and reloads the page
         /// from file. The extra sentence saying the configuration will be saved is added to the
         /// message only when there are unsaved changes.
         /// </summary>
         private void flexButton_ReInit_Click(object sender, EventArgs e)
         {
            #region askUser

            string separatorText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
            string messageText = MF.Services.TranslateServiceGeneral.Translate("Soll der Leistungmonitor mit den neuen Einstellungen neu initialisiert werden?");
            messageText = messageText + " " + MF.Services.TranslateServiceGeneral.Translate("Laufende Leistungsmonitore werden dann gestoppt!");

            if (bValuesChanged == true)
            {
                messageText = messageText + " " + MF.Services.TranslateServiceGeneral.Translate("Die geänderte Konfiguration wird gespeichert!");
            }
            messageText += Environment.NewLine;
            messageText += Environment.NewLine;
            messageText += MF.Services.TranslateServiceGeneral.Translate("Fortfahren?");

            FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
            messageBox.MessageBoxText = messageText;
            messageBox.MessageBoxTitle = separatorText;
            messageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
            messageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Warning;
            System.Windows.Forms.DialogResult dr = messageBox.ShowDialogUsingTaskBar(this);

            #endregion

             if (dr == System.Windows.Forms.DialogResult.OK)
             {
                 // Saving before ReInit lets the reinitialisation work from the configuration that
                 // was just written.
                 SaveConfiguration();

                 PerformanceMonitors.Instance.ReInit();

                 // Reload afterwards so the page shows what was saved and bValuesChanged is
                 // cleared again.
                 UpdateControls();
             }

         }

    }
}
