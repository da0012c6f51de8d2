/*
 * Composite WinForms control that shows a label beside a panel of edit fields and binds them to
 * one data item named by PmId. ConnectPmDataView picks the mode. With a named PmDataView, the
 * control finds the matching PmNodeDataItem under the view's root and registers in a static
 * per-view listener table. Without a view, it builds a local PmNodeDataItem from the PmAttributes
 * text. Property setters call InvalidateReconnect and InvalidateResize; inside BeginInit/EndInit
 * they only set flags, and PerformInit runs the deferred work once. Layout and tooltips are
 * rebuilt in OnPaint by UpdateAppearence, and every value change is delivered to subclasses
 * through ReceiveNewValue.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using de.dordato.pm.core;
using de.dordato.util;
using de.dordato.winforms;
using de.dordato.tl;
using de.dordato.interfaces;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// The base class for process mediator controls
	/// </summary>
	[ToolboxItem(false), DefaultProperty("Text"), DefaultEvent("PmUserDataChange")]
	[DebuggerDisplay("{ToString()}")]
	public class PmControlBase 
		: UserControl, TranslateClient, NavOperatable, ISupportConnectable, ISupportInitialize
	{
		/// <summary>DES</summary>
		public static string ApplicationRootPath = null;
		/// <summary>DES</summary>
		public static BorderStyle BorderStyleSelectedDefault = BorderStyle.None;

		/// <summary>
		/// Static access level shared by every control; RequestAccess compares it with
		/// nAccessLevelMin only when no data view is connected.
		/// </summary>
		private static int _CurrentUserAccessLevel = 0;

		/// <summary>DES</summary>
		protected Panel panelContent;
		/// <summary>DES</summary>
		protected Panel panelEditFields;
		/// <summary>DES</summary>
		protected Label pmLabel;

		/// <summary>
		/// Set by ConnectPmDataView and TranslateLanguageChanged; Translate and SetTlTextAttribute
		/// read it, and Dispose unregisters the control from it.
		/// </summary>
		private TranslateService translateService;

		private System.ComponentModel.Container components = null;

		/// <summary>DES</summary>
		protected int initializeDepth = 0;  // use increment/decrement operator with arithmetic assignment operator instead of write/read operation
		/// <summary>
		/// Set by InitControl, so the Load handler calls InitControl only if no connect has done so
		/// already.
		/// </summary>
		private bool bInitControlCalled = false;
		/// <summary>
		/// When true, ReceiveNewValue skips OnPmValueChange; TranslateLanguageChanged sets it
		/// around a re-delivery so a language switch is not reported as a value change.
		/// </summary>
		protected bool bDontFireValueChangedEvent = false;
		/// <summary>
		/// One flag per displayed row; the PmRowsDisplayed setter resizes it, keeping existing
		/// flags and filling new slots with true.
		/// </summary>
		protected bool[] bEnabledRows = new bool[0];
		/// <summary>
		/// Both type flags are derived from the DataType property while connecting: "int" sets
		/// both, while "float" or "double" sets only bDataTypeNumeric.
		/// </summary>
		protected bool bDataTypeInt;
		protected bool bDataTypeNumeric;
		/// <summary>
		/// Both start true, so the first EndInit that brings initializeDepth back to zero performs
		/// a full reconnect and a resize.
		/// </summary>
		private bool bForceResize = true;
		private bool bForceReconnect = true;

		/// <summary>
		/// Built lazily on the first SetTlTextAttribute call from the translateService of that
		/// moment and not rebuilt afterwards.
		/// </summary>
		private List<TlxTranslator> writableTlxTranslators = null;

		// Methods for selection------------------------------------

		/// <summary>DES</summary>
		protected int nIdxNavigation = -1;
		/// <summary>DES</summary>
		protected bool bPmTouchSelected = false;

		/// <summary>
		/// Guards OnNavSelected so repeated NavSelect calls with the same index raise NavSelected
		/// only once.
		/// </summary>
		private bool bSelected = false;

		private string sNavGroupId = "";

		/// <summary>
		/// When set, clicks and key presses are handed to this operator instead of being handled by
		/// NavSelect, NavEnter and NavEscape here.
		/// </summary>
		private NavOperator _NavOperator = null;

		// Attributes for composite control---------------------------------

		private bool _ReadOnly = false;   

		/// <summary>
		/// Help availability is probed once, on the first paint, and cached with the Defined flag.
		/// </summary>
		private bool _HelpAvailable = false;
		private bool _HelpAvailableDefined = false;

		/// <summary>
		/// Every ToolTip that was given the label's text, so Dispose can clear the label's entry on
		/// each of them.
		/// </summary>
		List<ToolTip> alToolTips = new List<ToolTip>();

		private bool _DataBindingEnabled = true;
		private string _PmDataViewName = "";
		private string _PmAttributes = "";
		/// <summary>
		/// The control shows PmRowsDisplayed elements starting at array index PmRowsOffset; display
		/// row i maps to array index PmRowsOffset + i.
		/// </summary>
		private int _PmRowsDisplayed = 1;
		private int _PmRowsOffset = 0;

		/// <summary>
		/// Label share in percent of the content width (horizontal) or height (vertical), kept in
		/// 0..99 by the setter.
		/// </summary>
		private int _LabelSizeRel = 50;
		private int _LabelSizeMin = 0;
		private int _LabelSpacing = 0;
		private int _EditFieldSpacing = 0;
		private BorderStyle _BorderStyleSelected = BorderStyle.None;
		private CompositeAlignment _Alignment = CompositeAlignment.Horizontal_Top_Left;

		/// <summary>
		/// Per-index writability flags stored as boxed bools; GetWriteMask grows the list with true
		/// on demand.
		/// </summary>
		private ArrayList alWriteMask = new ArrayList();

		/// <summary>
		/// Cached result of SelectorNames; InvalidateReconnect and InvalidateResize reset it to
		/// null so the next read rebuilds it.
		/// </summary>
		private string[] _SelectorNames = null;
		/// <summary>
		/// Re-entrancy guard that keeps OnPmValidating from raising PmValidating again while a
		/// handler is still running.
		/// </summary>
		private bool bPmValidating = false;
		/// <summary>
		/// The last ToolTip found on a parent form; the click handler uses its text for the help
		/// popup.
		/// </summary>
		private ToolTip toolTip = null;

		/// <summary>DES</summary>
		protected PmDataView pmDataView = null;

		/// <summary>DES</summary>
		protected PmNodeDataItem  pmNodeDataItem = null;

		/// <summary>DES</summary>
		protected int nAccessLevelMin = 0;

		/// <summary>
		/// qualifiedPmId is the active id; assignments made during BeginInit/EndInit go to
		/// qualifiedPmIdTmp and are promoted at the end of ConnectPmDataView.
		/// </summary>
		private QualifiedPmId qualifiedPmId = null;
		private QualifiedPmId qualifiedPmIdTmp = null;

		/// <summary>
		/// Snapshot of the values last taken from the data view; PmData_FromPmDataView compares
		/// against it to drop unchanged updates.
		/// </summary>
		private string[] sValuesOld = null;

		/// <summary>DES</summary>
		public PmControlBase()
		{
			// Read from the static default at construction time, so changing the default affects
			// only controls created later.
			_BorderStyleSelected = BorderStyleSelectedDefault;

			InitializeComponent();

			// Make sure that control is redrawn after a resize operation.
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// <summary>DES</summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				try
				{
					// Disconnect clears DataBindingEnabled, which reconnects in unbound mode and
					// so removes the listener and translate registrations; any exception is
					// swallowed so disposal continues.
					Disconnect();
				}
				catch {}

				try
				{
					// translateService may still be null if the control never connected; the
					// resulting exception is ignored.
					translateService.RemoveTranslateClient(this);
				}
				catch {}

                // Each collected ToolTip has its label text removed so it no longer refers to this
                // control's label.
                foreach (ToolTip tip in alToolTips)
                {
                    try
                    {
                        tip.SetToolTip(this.pmLabel, null);
                    }
                    catch { }
                }
				
				if( components != null )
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
			this.panelContent = new System.Windows.Forms.Panel();
			this.pmLabel = new System.Windows.Forms.Label();
			this.panelEditFields = new System.Windows.Forms.Panel();
			this.panelContent.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelContent
			// 
			this.panelContent.Controls.Add(this.pmLabel);
			this.panelContent.Controls.Add(this.panelEditFields);
			this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelContent.Location = new System.Drawing.Point(0, 0);
			this.panelContent.Name = "panelContent";
			this.panelContent.Size = new System.Drawing.Size(264, 56);
			this.panelContent.TabIndex = 0;
			// 
			// pmLabel
			// 
			this.pmLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pmLabel.Location = new System.Drawing.Point(0, 0);
			this.pmLabel.Name = "pmLabel";
			this.pmLabel.Size = new System.Drawing.Size(136, 56);
			this.pmLabel.TabIndex = 1;
			this.pmLabel.Text = "PmControlBase";
			this.pmLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.pmLabel.Click += new System.EventHandler(this.this_Click);
			// 
			// panelEditFields
			// 
			this.panelEditFields.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.panelEditFields.Location = new System.Drawing.Point(0, 0);
			this.panelEditFields.Name = "panelEditFields";
			this.panelEditFields.Size = new System.Drawing.Size(264, 56);
			this.panelEditFields.TabIndex = 0;
			this.panelEditFields.Click += new System.EventHandler(this.this_Click);
			// 
			// PmControlBase
			// 
			this.Controls.Add(this.panelContent);
			this.Name = "PmControlBase";
			this.Size = new System.Drawing.Size(264, 56);
			this.Click += new System.EventHandler(this.this_Click);
			this.Load += new System.EventHandler(this.PmControlBase_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.this_KeyDown);
			this.panelContent.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>DES</summary>
		public override string ToString()
		{
			// Used by the DebuggerDisplay attribute, so the debugger shows the type name plus the
			// qualified id when one exists.
			if (QualifiedPmId != null)
				return GetType().Name + "(PmId=" + QualifiedPmId.ToString() + ")";
			else
				return GetType().Name;
		}
		
		/// <summary>DES</summary>
		public void InvalidateReconnect()
		{
			// The node may change with the reconnect, so the cached selector names are dropped
			// first.
			_SelectorNames = null;

			// Outside BeginInit/EndInit the reconnect runs immediately; inside, only
			// bForceReconnect is set and PerformInit does the work later.
			if (initializeDepth < 1)
			{
				ConnectPmDataView();

				// In design mode the layout is forced through OnResize right away; any exception
				// from it is ignored.
				if (DesignMode)
					// force validate layout by using a dirty hack...
					try { OnResize(new EventArgs()); }
					catch {}
			}
			else
				bForceReconnect = true;
		}

		/// <summary>DES</summary>
		public void InvalidateResize()
		{
			_SelectorNames = null;

			// Same deferral rule as InvalidateReconnect, using bForceResize.
			if (initializeDepth < 1)
				try { OnResize(new EventArgs()); }
				catch {}
			else
				bForceResize = true;
		}

		/// <summary>
		/// Runs deferred work once initializeDepth is back below one; each flag is cleared before
		/// its action, so an invalidation raised during the action runs directly instead of being
		/// queued again.
		/// </summary>
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (bForceReconnect)
				{
					bForceReconnect = false;
					ConnectPmDataView();
				}

				if (bForceResize)
				{
					bForceResize = false;
					try { OnResize(new EventArgs()); }
					catch {}
				}
			}
		}

		/// <summary>DES</summary>
		public void BeginInit()
		{
			// Nesting example: BeginInit, BeginInit, EndInit leaves depth 1 and nothing happens;
			// the second EndInit reaches 0 and calls PerformInit.
			++initializeDepth;  // use increment/decrement operator with arithmetic assignment operator instead of write/read operation
		}

		/// <summary>DES</summary>
		public void EndInit()
		{
			--initializeDepth;  // use increment/decrement operator with arithmetic assignment operator instead of write/read operation
			if (initializeDepth < 1)
				PerformInit();
		}

		/// <summary>DES</summary>
		public virtual void Disconnect()
		{
			// The DataBindingEnabled setter only reacts to a real change, so repeated Disconnect
			// calls do nothing further.
			DataBindingEnabled = false;
		}

		/// <summary>DES</summary>
		public virtual void Connect()
		{
			DataBindingEnabled = true;
		}

		/// <summary>DES</summary>
		protected virtual void InitControl()
		{
			// Subclasses override this to build their edit fields; the override is expected to
			// call the base so the Load handler does not call it again.
			bInitControlCalled = true;
		}
		
		/// <summary>DES</summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
		}
		
		/// <summary>DES</summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// In design mode the content panel is disabled whenever the control is re-parented.
			base.OnParentChanged(e);

			// Avoid faulty behaviour of the VisualStudio IDE if
			// a composite control is coopied or pasted:
			// Avoid setting the layout via properties at this time 
			if (this.DesignMode)
				panelContent.Enabled = false;
		}

		/// <summary>DES</summary>
		public virtual void ReceiveNewValue(PmDataItem pmDataItem)
		{
			// Base behaviour only raises PmValueChange; subclasses override this to show the
			// item's values.
			if (!bDontFireValueChangedEvent)
				OnPmValueChange(new PmDataEventArgs(new PmDataItem[] { pmDataItem }));
		}

		/// <summary>DES</summary>
		public virtual void SetMarked(int nIdx, bool bMarked)
		{
		}

		/// <summary>DES</summary>
		protected virtual void SetRowEnabled(int nRow, bool bEnabled)
		{
		}

		/// <summary>DES</summary>
		protected virtual void ConnectPmDataView()
		{
			// Design mode never touches a data view: a local item is built only when no view name
			// is given but PmAttributes are, otherwise the node is cleared.
			if (DesignMode)
			{
				if (this.PmDataViewName == "" && this.PmAttributes != "")
				{
					NameValueList nvl = new NameValueList(this.PmAttributes);

					// An unbound item with no DataType attribute is treated as "String".
					if (nvl.GetProperty("DataType", "").Equals(""))
						nvl["DataType"] = "String";

					InitUnbound(this.PmId, nvl);
				}
				else
					pmNodeDataItem = null;

				InitControl();

				// Pushes the current value of the local item for the present selectors into the
				// control so the designer shows it.
				if (PmNodeDataItem != null)
					ReceiveNewValue(PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties));
			}
			else // Runtime
			{
				if (DataBindingEnabled)
				{
                    // A null view name yields no view, which selects the unbound branch below.
                    PmDataView pmDataViewReq = this._PmDataViewName == null ? null : PmDataView.GetPmDataViewByName(this._PmDataViewName);

                    // Switching to another view drops the node and the old value snapshot so the
                    // lookup below starts fresh for the new view.
                    if (pmDataViewReq != pmDataView)
                    {
                        sValuesOld = null;
                        pmNodeDataItem = null;
                        pmDataView = pmDataViewReq;
                    }
					
					//---------------
					if (PmDataView == null)
					{
						// Add translateService to the DefaultTranslateService.
						translateService = TranslateServiceRegistry.Instance.DefaultTranslateService;
						// Unbound runtime mode registers with the default translate service, since
						// there is no view to name a preferred one.
						TranslateServiceRegistry.Instance.DefaultTranslateService.AddTranslateClient(this);

						NameValueList nvl = new NameValueList(PmAttributes);

						if (nvl.GetProperty("DataType", "").Equals(""))
							nvl["DataType"] = "String";

						// ArraySize defaults to the rows needed: PmRowsDisplayed 3 with
						// PmRowsOffset 2 gives "5"; when the sum is 1 no ArraySize is written.
						if (nvl.GetProperty("ArraySize", "").Equals(""))
							if (this.PmRowsDisplayed + this.PmRowsOffset > 1)
							{
								nvl["ArraySize"] = (this.PmRowsDisplayed + this.PmRowsOffset).ToString();
							}

						string sType = nvl.GetProperty("DataType", "");
						bDataTypeInt = (sType == "int");
						bDataTypeNumeric = (sType == "int") || (sType == "float") || (sType == "double");

						InitUnbound(PmId, nvl);
						InitControl();

						// InitUnbound has just created or reinitialised the node, so
						// PmNodeDataItem is set here.
						ReceiveNewValue(PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties));
					}
					else
					{
						// Tries the view's named translate service first; if the lookup or
						// registration throws, the control falls back to the default service.
						try
						{
							translateService =
								TranslateServiceRegistry.Instance[PmDataView.TranslateServiceName];

							translateService.AddTranslateClient(this);
						}
						catch (Exception)
						{
							translateService = TranslateServiceRegistry.Instance.DefaultTranslateService;
							translateService.AddTranslateClient(this);
						}

						// First connect to this view: the node is looked up by PmId under the
						// view's root; if it is missing or is not a PmNodeDataItem, the control
						// stays without a node.
						if (PmNodeDataItem == null)
						{
		        			PmNode pmRootNode = pmDataView.RootPmNode;
	
							if (pmRootNode != null)
							{
								PmNode pmNode = pmRootNode.GetChildNode(PmId);
								if (pmNode != null)
								{
									if (pmNode is PmNodeDataItem)
									{
										// Do not store any selectors in pmNodeDataItem
										this.pmNodeDataItem = (PmNodeDataItem)pmNode;
										this.nAccessLevelMin = pmNodeDataItem.GetAccessLevel();
		
										string sType = pmNodeDataItem.GetProperty("DataType");
										bDataTypeInt = (sType == "int");
										bDataTypeNumeric = (sType == "int") || (sType == "float") || (sType == "double");


										// Current selectors are read before InitControl and passed
										// back through SetSelectors afterwards, which checks them
										// against SelectorNames and loads the matching item.
										NameValueList selectors = this.GetSelectors();

										InitControl();

										SetSelectors(selectors);

										// Registration is keyed by the plain PmId, so all selector
										// variants of one id share the entry;
										// PmData_FromPmDataView filters by the full qualified id.
										AddPmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);

										// Only items with a Format property follow unit system
										// changes; the disconnect path uses the same test so
										// subscription and removal pair up.
										if (pmNodeDataItem.GetProperty("Format") != "")
											pmDataView.PmUnitSystemChanged += new EventHandler(PmDataView_PmUnitSystemChanged);
									}
								}
							}
						}
						else
						{
							// Node already known (reconnect on the same view): rebuild, reapply
							// selectors and deliver the item for them.
							NameValueList nvlSelectors = GetSelectors();

							InitControl();

							SetSelectors(nvlSelectors);

							PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(nvlSelectors);

							// If the view has no item for these selectors yet, GetValues is asked
							// first and the item is then taken or created from the node.
							if (pmDataItem == null)
							{
								PmDataView.GetValues(QualifiedPmId.ToString());
								pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(nvlSelectors);
							}

							ReceiveNewValue(pmDataItem);
						}
					}
				}
				else
				{
					// Binding disabled: undo the registrations made while enabled.
					if (PmDataView == null)
					{
						try
						{
							if (TranslateServiceRegistry.Instance.DefaultTranslateService != null)
								TranslateServiceRegistry.Instance.DefaultTranslateService.RemoveTranslateClient(this);

						}
						catch (Exception)
						{
						}
					}
					else
					{
						try
						{
							translateService = TranslateServiceRegistry.Instance[PmDataView.TranslateServiceName];
							translateService.RemoveTranslateClient(this);
						}
						catch (Exception)
						{
						}

						// Uses the current PmId, which is the key AddPmDataEventHandler stored the
						// handler under.
						RemovePmDataEventHandler(PmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);

						if (PmNodeDataItem != null)
						{
							if (PmNodeDataItem.GetProperty("Format") != "")
								PmDataView.PmUnitSystemChanged -= new EventHandler(PmDataView_PmUnitSystemChanged);

							this.pmNodeDataItem = null;
						}

						// With both view and node cleared, the value getters fall back to their
						// empty or zero results.
						this.pmDataView = null;
					}
				}
			}

			// Promotes an id that was parked during initialization, now that the connect has run.
			if (qualifiedPmIdTmp != null && qualifiedPmId == null)
				qualifiedPmId = qualifiedPmIdTmp;

			qualifiedPmIdTmp = null;
		}

		/// <summary>DES</summary>
		void TranslateClient.TranslateLanguageChanged(TranslateService translateService)
		{
			// Called by the translate service when the language changes; the new service is
			// stored, the layout redone and a repaint requested so the label is translated again.
			this.translateService = translateService;

			InvalidateResize();
			// The repaint translates the label; Mono's OnResize does not repaint by itself.
			Invalidate();
			// Re-delivering the value lets subclasses re-render translated texts; the flag keeps
			// PmValueChange from firing for an unchanged value.
			if (PmDataItem != null && !DesignMode)
			{
				// Avoid firing the event in InitControl()!
				bDontFireValueChangedEvent = true;
				ReceiveNewValue(PmDataItem);
				bDontFireValueChangedEvent = false;
			}
		}

		/// <summary>DES</summary>
		string TranslateClient.GetPreferredTranslateServiceName()
		{
			try
			{
				// Without a view this throws, and an empty name is returned as "no preference".
				return PmDataView.TranslateServiceName;
			}
			catch(Exception)
			{
				return "";
			}
		}

		/// <summary>DES</summary>
		TranslateItem[] TranslateClient.GetTranslateItems()
		{
			// Takes the token of the Label property that matches PmRowsOffset and returns it as
			// the single translatable item for pmLabel; otherwise, or on a parse error, no items
			// are returned.
			string sPmLabel = PmId;

			try
			{
				string sLabel = GetProperty("Label");
				if (sLabel != "")
				{
					sPmLabel = Parsing.getValFromTokenString(sLabel, _PmRowsOffset);
					if (sPmLabel != null && sPmLabel != "")
						return new TranslateItem[] { new TranslateItem(pmLabel, sPmLabel) };
				}
			}
				// Ignore parsing errors!
			catch(Exception) {}
			return new TranslateItem[0];
		}

		/// <summary>DES</summary>
		protected string Translate(string sNativeText)
		{
			// The "DontTranslate:" prefix is 14 characters long; "DontTranslate:Pump" is returned
			// as "Pump" untranslated.
			if (sNativeText.StartsWith("DontTranslate:"))
				return sNativeText.Substring(14);
			else if (translateService != null)
				return translateService.Translate(sNativeText);
			else
			{
				// No stored service: try the view's named service, and return the text unchanged
				// if that fails or there is no view.
				try
				{
					if (pmDataView != null)
					{
						TranslateService translateService =
							TranslateServiceRegistry.Instance[pmDataView.TranslateServiceName];

						if (translateService != null)
							return translateService.Translate(sNativeText);
					}
				}
				catch {}

				return sNativeText;
			}
		}

		/// <summary>DES</summary>
		protected void SetTlTextAttribute(string sNativeText, string sAttributeName, string sAttributeValue)
		{
			// Collects, from a CombinedTranslateService only, the TlxTranslators that create
			// missing entries; any other service yields an empty list.
			if (writableTlxTranslators == null)
			{
				writableTlxTranslators = new List<TlxTranslator>();

				CombinedTranslateService combTranslateService = translateService as CombinedTranslateService;
				if (combTranslateService != null)
					foreach (Translator translator in combTranslateService.Translators)
					{
						TlxTranslator tlxTranslator = translator as TlxTranslator;
						if (tlxTranslator != null)
							if (tlxTranslator.CreateNewEntryIfNotFound)
								writableTlxTranslators.Add(tlxTranslator);
					}
			}

			// Empty texts are skipped; otherwise each collected translator records the attribute
			// for the text under the language key "de".
			if (sNativeText != "")
				foreach (TlxTranslator translator in writableTlxTranslators)
					translator.SetAttribute(
						sNativeText,
						"de",
						sAttributeName,
						sAttributeValue);
		}

		/// <summary>DES</summary>
		protected void SetIdxNavigation(int value)
		{
			nIdxNavigation = value;
		}

		/// <summary>DES</summary>
		public virtual void NavSelect(int nIdx)
		{
			// Marks the control as selected with the configured border before any event fires.
			panelContent.BorderStyle = BorderStyleSelected;

			// SetIdxNavigation() resets bSelected to false.
			// If PmInteger that shows the real value of a PmEnumeration
			// gets the focus ReturnKey and ArrowKeys would not work, because
			// NavSelect() is called in ReceiveNewValue() with the same nIdx.
			if (nIdxNavigation != nIdx)
			{
				SetIdxNavigation(nIdx);
				bSelected = false;
			}

			// NavSelected fires only on the transition into the selected state, or after the index
			// changed.
			if (!bSelected)
			{
				bSelected = true;
				OnNavSelected(EventArgs.Empty);
			}
		}

		/// <summary>DES</summary>
		public virtual void NavDeSelect()
		{
			// Deselecting only resets the border and the flag; no event is raised.
			panelContent.BorderStyle = BorderStyle.None;

			if (bSelected)
			{
				bSelected = false;
			}
		}

		/// <summary>DES</summary>
		public virtual void NavEnter()
		{
		}

		/// <summary>DES</summary>
		public virtual bool NavEscape()
		{
			return false;
		}

		/// <summary>DES</summary>
		public virtual string NavGroupId
		{
			get
			{
				return sNavGroupId;
			}
			set
			{
				if (sNavGroupId != value)
				{
					sNavGroupId = value;
				}
			}
		}

		/// <summary>DES</summary>
		public virtual bool NavIsReadOnly()
		{
			// Read-only when ReadOnly is set, the control is disabled, or no displayed row is
			// writable; with 2 rows at offset 3 it checks array indices 3 and 4.
			if (ReadOnly ||  ! this.Enabled)
				return true;
			else
			{
				bool bReadOnly = true;
				for (int i = 0; i < PmRowsDisplayed; i++)
					if (IsWritable(PmRowsOffset + i))
					{
						bReadOnly = false;
						break;
					}				
				return bReadOnly;
			}
		}

		/// <summary>DES</summary>
		public virtual bool NavIsWritable(int nIdx)
		{
			// nIdx is a display row, so the offset is added before checking the write mask.
			if (ReadOnly)
				return false;
			else
				return IsWritable(PmRowsOffset + nIdx);
		}

		/// <summary>DES</summary>
		public virtual bool NavIsEditing()
		{
			return false;
		}

		/// <summary>DES</summary>
		public virtual int NavGetSelectedIndex()
		{
			// Converts the navigation row into an array index: offset 4, row 1, 3 rows gives 5;
			// row 3 or -1 gives -1.
			if ((nIdxNavigation >= 0) && (nIdxNavigation < PmRowsDisplayed))
				return PmRowsOffset + nIdxNavigation;
			else
				return -1;
		}

		/// <summary>DES</summary>
		public virtual int NavGetFieldIndexOffset()
		{
			return PmRowsOffset;
		}

		/// <summary>DES</summary>
		public virtual Control NavEditField(int nIdx)
		{
			return null;
		}

		/// <summary>DES</summary>
		public virtual void NavInvalidate()
		{
			// Requests both a reconnect and a layout pass; both are deferred while initializing.
			InvalidateReconnect();
			InvalidateResize();
		}
		
		/// <summary>DES</summary>
		[Browsable(false)]
		public NavOperator NavOperator
		{
			get
			{
				return _NavOperator;
			}
			set
			{
				// NavOperatorRemoving fires before the field is cleared and NavOperatorAdded after
				// it is set; replacing one operator directly by another raises neither.
				if (_NavOperator != value)
				{
					if (value == null)
						OnNavOperatorRemoving(EventArgs.Empty);

					_NavOperator = value;

					if (value != null)
						OnNavOperatorAdded(EventArgs.Empty);
				}
			}
		}

		/// <summary>DES</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Layout is recomputed on every paint except while initializing, so property changes
			// take effect on the next repaint.
			if (initializeDepth <= 0)
				UpdateAppearence();
			base.OnPaint(e);
		}

		/// <summary>DES</summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}
		
		/// <summary>DES</summary>
		public string GetLabelText()
		{
			// Starts from PmId, so without a Label property the id is shown; a parse exception
			// keeps whatever value was assigned before it.
			string sPmLabel = PmId;

			try
			{
				string sLabel = GetProperty("Label");
				if (sLabel != "")
				{
					sPmLabel = Parsing.getValFromTokenString(sLabel, _PmRowsOffset);
					// The token "<empty>" hides the label; a "DontTranslate:" token is shown
					// without its prefix; any other text is registered as a PmLabel entry and
					// translated.
					if (sPmLabel == "<empty>")
						sPmLabel = "";
					else if (sPmLabel.StartsWith("DontTranslate:"))
						sPmLabel = sPmLabel.Substring(14);
					else
					{
						SetTlTextAttribute(sPmLabel, "Category", "PmLabel");
						sPmLabel = Translate(sPmLabel);
					}
				}
			}
				// Ignore parsing errors! (RefField may be 'invalid' if target uses Parsing syntax)
			catch(Exception) {}

			return sPmLabel;
		}

		/// <summary>DES</summary>
		public string GetDescription()
		{
			// The description is registered and translated only once a translate service is known;
			// before that the raw text is returned.
			string sDescription = GetProperty("Description");

			if (translateService != null)
			{
				SetTlTextAttribute(sDescription, "Category", "PmDescription");
				sDescription = Translate(sDescription);
			}

			return sDescription;
		}

		/// <summary>DES</summary>
		public bool HelpAvailable
		{
			get
			{
				return _HelpAvailable;
			}
		}

		private void UpdateAppearence()
		{
			// Asks the help handlers once whether they would handle help for this control (third
			// argument true) and caches their Handled answer as HelpAvailable.
			if (!_HelpAvailableDefined)
			{
				PmControlHelpRequestedEventArgs eventArgs = new PmControlHelpRequestedEventArgs(this, "", true);
				OnPmControlHelpRequested(eventArgs);
				_HelpAvailable = eventArgs.Handled;
				_HelpAvailableDefined = true;
			}

			this.SuspendLayout();

			// Times the layout pass; LogTotalTime at the end reports it.
			StopWatches.Instance.Reset("PmControlBase.UpdateLayout");
				
			// The alignment name is lowercased and split on '_': Vertical_Middle_Center gives
			// "vertical", "middle", "center"; only "vertical" and "reverse" steer the bounds
			// below.
			string sAlignment = _Alignment.ToString().ToLower();
			ArrayList alAlignmentTokens = new ArrayList(sAlignment.Split('_'));
			
			try
			{
				// set label text and text alignment
				string sLabel = GetLabelText();
				if (alAlignmentTokens.Contains("vertical"))
				{
					// Example: content height 56 and LabelSizeRel 50 give 28 pixels; with
					// LabelSizeMin 40 the label gets 40.
					int nLabelSize = LabelSizeRel * panelContent.Height / 100;
					if (nLabelSize < LabelSizeMin)
						nLabelSize = LabelSizeMin;

					if (alAlignmentTokens.Contains("reverse"))
					{
						// Reverse puts the label under the edit fields; otherwise the label is on
						// top.
						pmLabel.SetBounds(
							0, 
							panelContent.Height - nLabelSize, 
							panelContent.Width, 
							nLabelSize);
						
						panelEditFields.SetBounds(
							0, 
							0, 
							panelContent.Width, 
							panelContent.Height - nLabelSize);
					}
					else
					{
						pmLabel.SetBounds(
							0, 
							0, 
							panelContent.Width, 
							nLabelSize);

						panelEditFields.SetBounds(
							0, 
							nLabelSize, 
							panelContent.Width, 
							panelContent.Height - nLabelSize);
					}

					// Edit fields are stacked evenly: height 100, 3 fields, spacing 5 gives height
					// (100-10)/3 = 30 and tops 0, 35, 70; Math.Max keeps a single field from
					// dividing by zero.
					int nControls = panelEditFields.Controls.Count;
					if (nControls > 0)
					{
						int nControlHeight = (panelEditFields.Height - (nControls-1) * EditFieldSpacing) / nControls;
						int nControlHeightSpaceSum = panelEditFields.Height - nControlHeight;
						for (int i=0; i<nControls; ++i) 
						{
							// The collection is walked backwards, so the last control in Controls
							// gets the first slot.
							Control control = panelEditFields.Controls[nControls-1-i];
							control.Dock = DockStyle.None; // We need finite bounds - avoid podging layout effects!
							int nControlTop = i * nControlHeightSpaceSum / Math.Max(1,nControls-1);
							control.SetBounds(
								0,
								nControlTop,
								panelEditFields.Width,
								nControlHeight);
						}
					}
				}
				else
				{
					// Horizontal layout uses width: content width 264 and LabelSizeRel 50 give a
					// 132 pixel label.
					int nLabelSize = LabelSizeRel * panelContent.Width / 100;
					if (nLabelSize < LabelSizeMin)
						nLabelSize = LabelSizeMin;

					// Reverse puts the label on the right and the edit fields on the left.
					if (alAlignmentTokens.Contains("reverse"))
					{
						pmLabel.SetBounds(
							panelContent.Width - nLabelSize, 
							0, 
							nLabelSize, 
							panelContent.Height);

						panelEditFields.SetBounds(
							0, 
							0, 
							panelContent.Width - nLabelSize, 
							panelContent.Height);
					}
					else
					{
						pmLabel.SetBounds(
							0, 
							0, 
							nLabelSize, 
							panelContent.Height);

						panelEditFields.SetBounds(
							nLabelSize, 
							0, 
							panelContent.Width - nLabelSize, 
							panelContent.Height);
					}

					int nControls = panelEditFields.Controls.Count;
					if (nControls > 0)
					{
						// Same spreading as the vertical case but across the width: width 200, 2
						// fields, spacing 10 gives widths 95 at left 0 and 105.
						int nControlWidth = (panelEditFields.Width - (nControls-1) * EditFieldSpacing) / nControls;
						int nControlWidthSpaceSum = panelEditFields.Width - nControlWidth;

						for (int i=0; i<nControls; ++i) 
						{
							Control control = panelEditFields.Controls[nControls-1-i];
							control.Dock = DockStyle.None; // We need finite bounds - avoid podging layout effects!
							int nControlLeft = i * nControlWidthSpaceSum / Math.Max(1,nControls-1);
							control.SetBounds(
								nControlLeft,
								0,
								nControlWidth,
								panelEditFields.Height);
						}
					}
				}
					
				// Orders the two children inside the content panel depending on whether the
				// alignment is reversed.
				if (alAlignmentTokens.Contains("reverse"))
				{
					panelContent.Controls.SetChildIndex(panelEditFields, 0); // editfield moves to bottom
					panelContent.Controls.SetChildIndex(pmLabel, 1);		 // label moves to top			
				}
				else
				{
					panelContent.Controls.SetChildIndex(pmLabel, 0);		 // label moves to bottom
					panelContent.Controls.SetChildIndex(panelEditFields, 1); // editfield moves to top
				}

				// A colon is added only to a non-empty label and only for the alignments below
				// that append it; the Reverse and vertical Center ones show the bare text.
				string sColon = sLabel.Equals("") ? "" : ":";

				if (_Alignment.Equals(CompositeAlignment.Horizontal_Top_Left))
				{
					pmLabel.TextAlign = ContentAlignment.TopLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Top_Center))
				{
					// The Center variants of horizontal alignment right-align the label text
					// towards the edit fields.
					pmLabel.TextAlign = ContentAlignment.TopRight;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Top_Reverse))
				{
					pmLabel.TextAlign = ContentAlignment.TopLeft;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Middle_Left))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Middle_Center))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleRight;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Middle_Reverse))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleLeft;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Bottom_Left))
				{
					pmLabel.TextAlign = ContentAlignment.BottomLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Bottom_Center))
				{
					pmLabel.TextAlign = ContentAlignment.BottomRight;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Horizontal_Bottom_Reverse))
				{
					pmLabel.TextAlign = ContentAlignment.BottomLeft;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Top_Left))
				{
					pmLabel.TextAlign = ContentAlignment.TopLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Top_Center))
				{
					pmLabel.TextAlign = ContentAlignment.TopCenter;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Top_Right))
				{
					pmLabel.TextAlign = ContentAlignment.TopRight;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Middle_Left))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Middle_Center))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleCenter;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Middle_Right))
				{
					pmLabel.TextAlign = ContentAlignment.MiddleRight;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Bottom_Left))
				{
					pmLabel.TextAlign = ContentAlignment.BottomLeft;
					sLabel += sColon;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Bottom_Center))
				{
					pmLabel.TextAlign = ContentAlignment.BottomCenter;
				}
				else if (_Alignment.Equals(CompositeAlignment.Vertical_Bottom_Right))
				{
					pmLabel.TextAlign = ContentAlignment.BottomRight;
					sLabel += sColon;
				}

				pmLabel.Text = sLabel;

				// Set label ToolTipp to the description -----------------------
				try
				{
					// The tooltip text is the description followed by the qualified PmId and the
					// inherited access level.
					string sDescription = GetDescription();
					string sAccessLevel = pmNodeDataItem == null ? "" : pmNodeDataItem.GetPropertyInherited("AccessLevel");
					sDescription += " \r\n\r\n" +
						"(PmId=" + QualifiedPmId + ")\r\n" +
						"(AccessLevel=" + sAccessLevel + ")";
						
					// Scans the public fields of the parent form by reflection and gives the text
					// to every ToolTip found; if none, it climbs ParentForm until one is found or
					// no parent remains.
					Form parentForm = this.ParentForm;
					if (parentForm != null)
					{
						do
						{
							FieldInfo[]	fieldInfos;

							fieldInfos = parentForm.GetType().GetFields();
							foreach(FieldInfo fieldInfo in fieldInfos)
							{
								object oToolTip = fieldInfo.GetValue(parentForm);
								if(oToolTip is ToolTip)
								{
									toolTip = ((ToolTip)oToolTip);
									toolTip.SetToolTip(pmLabel, sDescription);
									alToolTips.Add(toolTip);
								}
							}

							// Because toolTip keeps the value found on an earlier paint, later
							// paints stop after the first form.
							if (toolTip == null)
							{
								parentForm = parentForm.ParentForm;
								if (parentForm == null)
									break;
							}
						}
						while(toolTip == null);
					}
				}
					// Do not stop, if adding a tool tip fails; -------------------
					// Parent form may not have a ToolTip member variable.
				catch (Exception) {}
			}
			finally
			{
				// ResumeLayout sits in finally so a failure in the layout code does not leave
				// layout suspended.
				this.ResumeLayout();
			}
			StopWatches.Instance.LogTotalTime("PmControlBase.UpdateLayout");
		}

		/// <summary>DES</summary>
		protected override void OnFontChanged(EventArgs e)
		{
			// Every nested control takes the control's font, so edit fields follow font changes
			// made on the composite.
			base.OnFontChanged(e);

			// Generic handling of control fonts -----------------
			foreach (Control control in WinFormUtils.GetAllControls(this))
				control.Font = this.Font;
		}


		/// <summary>DES</summary>
		public string GetValue(int nIdx)
		{
			// Reads through the view with the full qualified id when connected, else from the
			// local item for the current selectors; no node or any exception gives "".
			try
			{
				if (pmDataView != null)
					return pmDataView.GetValue(QualifiedPmId.ToString(), nIdx);
				else if (PmNodeDataItem != null)
					return PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties).GetValue(nIdx);
				else
					return "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>DES</summary>
		public int GetIntValue(int nIdx)
		{
			// Same routing as GetValue; missing data or an exception gives 0.
			try
			{
				if (pmDataView != null)
					return pmDataView.GetIntValue(QualifiedPmId.ToString(), nIdx);
				else if (PmNodeDataItem != null)
					return PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties).GetValueInt(nIdx);
			}
			catch
			{
			}
			return 0;
		}

		/// <summary>DES</summary>
		public float GetFloatValue(int nIdx)
		{
			try
			{
				if (pmDataView != null)
					return pmDataView.GetFloatValue(QualifiedPmId.ToString(), nIdx);
				else if (PmNodeDataItem != null)
					return PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties).GetValueFloat(nIdx);
				else
					return 0;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>DES</summary>
		public double GetDoubleValue(int nIdx)
		{
			try
			{
				if (pmDataView != null)
					return pmDataView.GetDoubleValue(QualifiedPmId.ToString(), nIdx);
				else if (PmNodeDataItem != null)
					return PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties).GetValueDouble(nIdx);
				else
					return 0;
			}
			catch
			{
				return 0;
			}
		}
		
		/// <summary>DES</summary>
		public void ResetValue(int nIdx)
		{
			// The default is the nIdx token of the node's DefVal property; PmNodeDataItem must be
			// set, otherwise this throws.
			if (DataBindingEnabled)
			{
				string sDefault = Parsing.getValFromTokenString(PmNodeDataItem.GetProperty("DefVal"), nIdx);

				if (pmDataView != null)
				{
					pmDataView.SetValue(QualifiedPmId.ToString(), nIdx, sDefault);
				}
				else
				{
					// Without a view the local item is changed and ReceiveNewValue is called
					// directly, since no view will report the change.
					PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
					pmDataItem.SetValue(nIdx, sDefault);
					ReceiveNewValue(pmDataItem);
				}
			}
		}

		/// <summary>DES</summary>
		public void SetValue(int nIdx, string sValue)
		{
			// Writes are dropped while binding is disabled; the routing matches ResetValue.
			if (DataBindingEnabled)
			{
				if (pmDataView != null)
				{
					pmDataView.SetValue(QualifiedPmId.ToString(), nIdx, sValue);
				}
				else
				{
					PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
					pmDataItem.SetValue(nIdx, sValue);
					ReceiveNewValue(pmDataItem);
				}
			}
		}

		/// <summary>DES</summary>
		public void SetIntValue(int nIdx, int nValue)
		{
			if (DataBindingEnabled)
			{
				if (pmDataView != null)
				{
					pmDataView.SetIntValue(QualifiedPmId.ToString(), nIdx, nValue);
				}
				else
				{
					PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
					// Local items store text, so the number is converted with PmConversion before
					// storing.
					pmDataItem.SetValue(nIdx, PmConversion.ToString(nValue));
					ReceiveNewValue(pmDataItem);
				}
			}
		}

		/// <summary>DES</summary>
		public void SetFloatValue(int nIdx, float fValue)
		{
			if (DataBindingEnabled)
			{
				if (pmDataView != null)
				{
					pmDataView.SetFloatValue(QualifiedPmId.ToString(), nIdx, fValue);
				}
				else
				{
					PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
					pmDataItem.SetValue(nIdx, PmConversion.ToString(fValue));
					ReceiveNewValue(pmDataItem);
				}
			}
		}
		
		/// <summary>DES</summary>
		[DefaultValue(true),Browsable(false)]
		public bool DataBindingEnabled
		{
			[DebuggerStepThrough]
			get
			{
				return _DataBindingEnabled;
			}
			// Private: only Connect and Disconnect change it, and each real change triggers a
			// reconnect and a layout pass.
			private set
			{
				if (value != _DataBindingEnabled)
				{
					_DataBindingEnabled = value;
					InvalidateReconnect();
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		public string PmDataViewName
		{
			[DebuggerStepThrough]
			get
			{
				return _PmDataViewName;
			}
			set
			{
				if (_PmDataViewName != value)
				{
					// Before switching, the control leaves the old view's listener table and
					// translate service; failures there are ignored so the new name is still
					// stored.
					if (pmDataView != null)
					{
						try
						{
							RemovePmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);
						}
						catch {}
						try
						{
							translateService.RemoveTranslateClient(this);
						}
						catch {}
					}
					_PmDataViewName = value;
					InvalidateReconnect();
					InvalidateResize();
				}
			}
		}

		/// <summary>DES</summary>
		public string PmId
		{
			get
			{
				return QualifiedPmId == null ? "" : QualifiedPmId.PmId;
			}
			set
			{
				// Null is treated as "". Ids carrying selectors are rejected; selectors must go
				// through SetSelectors.
				if (value == null)
					value = "";

				QualifiedPmId cQualifiedPmId = new QualifiedPmId(value);

                if (cQualifiedPmId.Properties.AllKeys.Length != 0)
                {
                    throw new ApplicationException("Qualified PmId is not allowed!");
                }

				// First assignment stores the id; a different id removes the old listener, starts
				// with an empty selector list and drops the node; the same id changes nothing and
				// keeps the selectors.
				if (qualifiedPmId == null)
				{
					qualifiedPmId = cQualifiedPmId;
					InvalidateReconnect();
				}
				else if (!value.Equals(qualifiedPmId.PmId))
				{
					if (pmDataView != null && pmNodeDataItem != null)
						RemovePmDataEventHandler(pmDataView, qualifiedPmId.PmId, PmData_FromPmDataView);
					qualifiedPmId = new QualifiedPmId(cQualifiedPmId.PmId, new NameValueList());
					pmNodeDataItem = null;

					InvalidateReconnect();
				}
			}
		}

		/// <summary>DES</summary>
		public string PmVersion
		{
			get
			{
				return de.dordato.util.Version.CurrentVersion;
			}
		}
		
		/// <summary>DES</summary>
		public string PmAttributes
		{
			get
			{
				return _PmAttributes;
			}
			set
			{
				// Null and unchanged texts are ignored; any other change triggers a reconnect and
				// a layout pass.
				if (value != _PmAttributes && value != null && !value.Equals(_PmAttributes))
				{
					_PmAttributes = value;
					InvalidateReconnect();
					InvalidateResize();
				}
			}
		}

		/// <summary>DES</summary>
		[Browsable(false)]
		public int ArraySize
		{
			get
			{
				// Falls back to the displayed row count while no item is available.
				if (PmDataItem != null)
					return PmDataItem.ArraySize;
				else
					return PmRowsDisplayed;
			}
		}
		
		/// <summary>DES</summary>
		[DefaultValue(1), Description("The number of edit fields displayed.")]
		public int PmRowsDisplayed
		{
			get
			{
				return _PmRowsDisplayed;
			}
			set
			{
				if (_PmRowsDisplayed != value)
				{
					// Example: rows 2 with flags [true, false] set to 4 gives [true, false, true,
					// true]; 0 rows is allowed and gives an empty array.
					if (value < 0)
						throw new ArgumentOutOfRangeException("PmRowsDisplayed", value, "The number of edit fields displayed must be 0 or greater");

					_PmRowsDisplayed = value;

					bool[] bNewEnabledRows = new bool[_PmRowsDisplayed];
					for (int i = 0; i < bNewEnabledRows.Length; ++i)
						if (i < bEnabledRows.Length)
							bNewEnabledRows[i] = bEnabledRows[i];
						else
							bNewEnabledRows[i] = true;
					bEnabledRows = bNewEnabledRows;

					InvalidateReconnect();
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		public int PmRowsOffset
		{
			get
			{
				return _PmRowsOffset;
			}
			set
			{
				if (_PmRowsOffset != value)
				{
					if (value < 0)
						throw new ArgumentOutOfRangeException("PmRowsOffset", value, "Offset into the parameter array must be 0 or greater");
					
					// A new offset is announced, NavSelected is raised, and the value is delivered
					// again so the shown rows move; exceptions from the delivery are ignored.
					_PmRowsOffset = value;
					OnPmRowsOffsetChanged(EventArgs.Empty);

					OnNavSelected(EventArgs.Empty);

					try
					{
						if (PmDataItem != null)
							ReceiveNewValue(PmDataItem);
					}
					catch 
					{
					}
				}
			}
		}

		/// <summary>DES</summary>
		public event EventHandler PmRowsOffsetChanged;

		/// <summary>DES</summary>
		protected virtual void OnPmRowsOffsetChanged(EventArgs e)
		{
			if (PmRowsOffsetChanged != null)
				PmRowsOffsetChanged(this, e);
		}

		/// <summary>DES</summary>
		public void SetPmRowEnabled(int nRow, bool bEnabled)
		{
			// nRow must be below PmRowsDisplayed or the array access throws before the subclass
			// hook runs.
			bEnabledRows[nRow] = bEnabled;
			SetRowEnabled(nRow, bEnabled);
		}
		
		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(50), Description("The relative label size in percent.")]
		public int LabelSizeRel
		{
			get
			{
				return _LabelSizeRel;
			}
			set
			{
				if (_LabelSizeRel != value)
				{
					// Capped at 99 so the edit field panel keeps a share of the space.
					if (value < 0 || value > 99)
						throw new ArgumentOutOfRangeException("LabelSizeRel", value, "Relative label size in percent must be between 0 and 99");

					_LabelSizeRel = value;
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(0), Description("The minimum label size in pixels.")]
		public int LabelSizeMin
		{
			get
			{
				return _LabelSizeMin;
			}
			set
			{
				if (_LabelSizeMin != value)
				{
					if (value < 0)
						throw new ArgumentOutOfRangeException("LabelSizeMin", value, "Minimum label size in pixels must be 0 or greater");

					_LabelSizeMin = value;
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(0), Description("The spacing between label and edit fields in pixels.")]
		public int LabelSpacing
		{
			get
			{
				return _LabelSpacing;
			}
			set
			{
				if (_LabelSpacing != value)
				{
					if (value < 0)
						throw new ArgumentOutOfRangeException("LabelSpacing", value, "The spacing between label and edit fields in pixels must be 0 or greater");
					_LabelSpacing = value;
					InvalidateResize();
				}
			}
		}

		/// <summary>DES</summary>
		[Browsable(false)]
		public Label Label
		{
			get
			{
				return pmLabel;
			}
		}

		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(0), Description("The spacing between edit fields in pixels.")]
		public int EditFieldSpacing
		{
			get
			{
				return _EditFieldSpacing;
			}
			set
			{
				if (_EditFieldSpacing != value)
				{
					if (value < 0)
						throw new ArgumentOutOfRangeException("EditFieldSpacing", value, "The spacing between edit fields in pixels must be 0 or greater");
					_EditFieldSpacing = value;
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(BorderStyle.None), Description("The border style of the composite control when selected.")]
		public BorderStyle BorderStyleSelected
		{
			get
			{
				return _BorderStyleSelected;
			}
			set
			{
				if (value != _BorderStyleSelected)
				{
					_BorderStyleSelected = value;
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		[Category("Appearance"), DefaultValue(CompositeAlignment.Horizontal_Top_Left), Description("The alignment of the composite control.")]
		public CompositeAlignment Alignment
		{
			get
			{
				return _Alignment;
			}
			set
			{
				if (value != _Alignment)
				{
					_Alignment = value;
					InvalidateResize();
				}
			}
		}

		/// <summary>DES</summary>
		public bool ReadOnly
		{
			get
			{
				return _ReadOnly;
			}
			set
			{
				if (_ReadOnly != value)
				{
					_ReadOnly = value;
					// Making the control read-only also deselects it.
					if (value)
						NavDeSelect();
					InvalidateResize();
				}
			}
		}
		
		/// <summary>DES</summary>
		public bool GetWriteMask(int nIdx)
		{
			// Negative indices are never writable; indices past the end grow the list with true:
			// count 0 and nIdx 2 adds three entries and returns true.
			int nCount = alWriteMask.Count;
			if (nIdx < 0)
			{
				return false;
			}
			else if (nIdx < nCount)
			{
				return (bool)alWriteMask[nIdx];
			}
			else
			{
				for (int i=nCount-1; i<nIdx; ++i)
					alWriteMask.Add(true);
				return true;
			}
		}
		
		/// <summary>DES</summary>
		public virtual Color GetBackColorEdit(int nIdx)
		{
			// Colour follows IsWritable; callers pass an array index, not a display row.
			if (IsWritable(nIdx))
				return NavigationController.BackColorEditNormal;
			else
				return NavigationController.BackColorEditReadOnly;
		}
		
		/// <summary>DES</summary>
		public void SetValue(int a_Idx, string a_Val, bool a_bFromUser)
		{
			SetValue(a_Idx, a_Val);
		}
		
		/// <summary>DES</summary>
		public void SetWriteMask(int nIdx, bool value)
		{
			// GetWriteMask runs first so the list is grown far enough for the indexer assignment
			// below.
			bool bOld = GetWriteMask(nIdx);
			if (bOld != value)
			{
				alWriteMask[nIdx] = value;
				InvalidateResize();
			}
		}

		/// <summary>DES</summary>
		public bool IsWritable(int nIdx)
		{
            /* Do not allow to write into a selector name (e.g. here var1 of a control refering to Data.Peak[10].var1)
             * if the current selection does not refer to an index. (PmDataView->PmDataItem;PmGroup->PmGroupItem)
             * like WriteMask for db pk */
            if (SelectorNames.Length > 0)
            {
                // Each selector name must have a non-empty value in the current selectors; only
                // then do ReadOnly and the write mask decide.
                NameValueList selectors = QualifiedPmId.Properties;
                foreach (string sSelectorName in SelectorNames)
                {
                    if (selectors.GetProperty(sSelectorName, "") == "")
                        return false;
                }//foreach selectors
                return !_ReadOnly && GetWriteMask(nIdx);
            }//if selectorNames
            return !_ReadOnly && GetWriteMask(nIdx);
		}

		/// <summary>DES</summary>
		public string[] SelectorNames
		{
			get
			{
				// Built by walking from the node's parent up to the root and collecting the ids of
				// nodes marked Indexed="true" or having a DbTable, nearest first; without a node
				// the result is an empty array.
				if (_SelectorNames == null)
				{
					List<string> Names = new List<string>();

					if (PmNodeDataItem != null)
					{
						PmNode node = PmNodeDataItem.GetParentNode();
						while (node != null)
						{
							if (node.GetProperty("Indexed") == "true" || node.GetProperty("DbTable") != "")
								Names.Add(node.PmId);
							node = node.GetParentNode();
						}
					}

					_SelectorNames = new string[Names.Count];
					Names.CopyTo(_SelectorNames);
				}

				return _SelectorNames;
			}
		}
		
		/// <summary>DES</summary>
		public static int CurrentUserAccessLevel
		{
			get
			{
				return _CurrentUserAccessLevel;
			}
			set
			{
				_CurrentUserAccessLevel = value;
			}
		}

		/// <summary>DES</summary>
		public static event EventHandler AccessDenied;

		/// <summary>DES</summary>
		protected virtual void OnAccessDenied(EventArgs e)
		{
			if (AccessDenied != null)
				AccessDenied(this, e);
		}

		/// <summary>DES</summary>
		public static event EventHandler<PmControlHelpRequestedEventArgs> PmControlHelpRequested;

		/// <summary>DES</summary>
		protected virtual void OnPmControlHelpRequested(PmControlHelpRequestedEventArgs e)
		{
			// Static event shared by all controls, raised through
			// WinFormUtils.FireEventSynchronized.
			WinFormUtils.FireEventSynchronized(PmControlHelpRequested, this, e);
		}
		
		/// <summary>
		/// Static table PmDataView to PmId to handler list; each view gets one subscription to
		/// PmDataView_PmData, which routes its items to the controls registered for their PmId.
		/// </summary>
		private static Dictionary<PmDataView, Dictionary<string, List<PmDataEventHandler>>> PmDataViewListeners =
			new Dictionary<PmDataView, Dictionary<string, List<PmDataEventHandler>>>();

		private static void AddPmDataEventHandler(
			PmDataView pmDataView,
			string sPmId,
			PmDataEventHandler pmDataEventHandler)
		{
			Dictionary<string, List<PmDataEventHandler>> pmDataListeners;
			bool bNew = false;
			// The first registration for a view creates its table and subscribes once with an
			// empty filter.
			if (!PmDataViewListeners.TryGetValue(pmDataView, out pmDataListeners))
			{
				pmDataListeners = new Dictionary<string,List<PmDataEventHandler>>();
				PmDataViewListeners[pmDataView] = pmDataListeners;
				bNew = true;
			}

			List<PmDataEventHandler> handlers;
			if (!pmDataListeners.TryGetValue(sPmId, out handlers))
			{
				handlers = new List<PmDataEventHandler>();
				pmDataListeners[sPmId] = handlers;
			}
			handlers.Add(pmDataEventHandler);

			// For an already subscribed view, the new handler is sent the node's current items
			// right away.
			if (bNew)
				pmDataView.AddPmDataEventHandler("", PmDataView_PmData);
			else
				WinFormUtils.FireEventSynchronized(
					pmDataEventHandler,
					pmDataView,
					new PmDataEventArgs(pmDataView.GetPmNode(sPmId).GetPmDataItemsForCategory(null)));
		}

		private static void RemovePmDataEventHandler(
			PmDataView pmDataView,
			string sPmId,
			PmDataEventHandler pmDataEventHandler)
		{
			Dictionary<string, List<PmDataEventHandler>> pmDataListeners;
			// Removes the handler and drops PmId and view entries that become empty.
			if (PmDataViewListeners.TryGetValue(pmDataView, out pmDataListeners))
			{
				List<PmDataEventHandler> handlers;
				if (pmDataListeners.TryGetValue(sPmId, out handlers))
				{
					handlers.Remove(pmDataEventHandler);
					if (handlers.Count == 0)
						pmDataListeners.Remove(sPmId);
				}
				if (pmDataListeners.Count == 0)
					PmDataViewListeners.Remove(pmDataView);
			}
		}

		private static void PmDataView_PmData(object sender, PmDataEventArgs e)
		{
			Dictionary<string, List<PmDataEventHandler>> pmDataListeners;

			// The sender may be a FilteringPmDataDistributor; its PmDataView is used for the table
			// lookup, while the original sender is passed on.
			PmDataView.FilteringPmDataDistributor fltFilter =
				sender as PmDataView.FilteringPmDataDistributor;
			PmDataView pmDataView;
			if (fltFilter != null)
				pmDataView = fltFilter.PmDataView;
			else
				pmDataView = sender as PmDataView;

			if (pmDataView != null)
				if (PmDataViewListeners.TryGetValue(pmDataView, out pmDataListeners))
				{
					// Each item is routed by its plain PmId and sent alone, so a handler receives
					// one-item event args.
					foreach (PmDataItem pmDI in e.PmDataItems)
					{
						List<PmDataEventHandler> handlers;
						if (pmDataListeners.TryGetValue(pmDI.QualifiedPmId.PmId, out handlers))
							foreach (PmDataEventHandler h in handlers)
								WinFormUtils.FireEventSynchronized(h, sender, new PmDataEventArgs(new PmDataItem[] { pmDI }));
					}
				}
		}

		/// <summary>DES</summary>
		public event PmDataEventHandler PmValueChange
		{
			add
			{
				// A new subscriber is called immediately with the current item, if any, so it need
				// not wait for the next change.
				_PmValueChange += value;
				PmDataItem pmDataItem = this.PmDataItem;
				if (pmDataItem != null)
					value(this, new PmDataEventArgs(new PmDataItem[] { this.PmDataItem }));
			}
			remove
			{
				_PmValueChange -= value;
			}
		}
		private event PmDataEventHandler _PmValueChange;

		/// <summary>DES</summary>
		protected void OnPmValueChange(PmDataEventArgs e)
		{
			// In unbound mode the changed items are written back into the local node before
			// subscribers run.
			if (PmDataView == null)
			{
				if (PmNodeDataItem != null)
					foreach (PmDataItem pmDataItemUpd in e.PmDataItems)
						PmNodeDataItem.UpdatePmDataItem(pmDataItemUpd);
			}

			if (_PmValueChange != null)					// PmValueChange transformed to event _PmValueChange
				_PmValueChange(this, e);
		}
		
		/// <summary>DES</summary>
		public event PmDataChangingEventHandler PmValidating;
		
		/// <summary>DES</summary>
		protected void OnPmValidating(PmDataChangingEventArgs e)
		{
			// Unbound values are checked with PmConversion.CheckValue against the node's
			// properties; any exception, including a missing node, cancels the change.
			if (PmDataView == null)
			{
				try
				{
					PmConversion.CheckValue(e.NewValue, e.Idx, PmNodeDataItem.GetProperties());
				}
				catch
				{
					e.Cancel = true;
				}
			}

			// Caveat: Do not remove the marker "bPmValidating" wihtout to check asynchronous invokes!		
			// Needed, because of a bug in VisualC# .NET Version 1.1 and Version 7.1:
			// Operations in Event handler 'PmValidating' change assigned values more than once!
			if (!bPmValidating)
			{
				// Set before and cleared after the handlers, so a PmValidating raised from inside
				// a handler is skipped.
				bPmValidating = true;

				if (PmValidating != null)
					PmValidating(this, e);

				bPmValidating = false;
			}
		}

		/// <summary>DES</summary>
		public event PmDataEventHandler PmValidated;
		
		/// <summary>DES</summary>
		protected void OnPmValidated(PmDataEventArgs e)
		{
			if (PmValidated != null)
				PmValidated(this, e);
		}

		/// <summary>DES</summary>
		public event EventHandler NavSelected;

		/// <summary>DES</summary>
		protected virtual void OnNavSelected(EventArgs e)
		{
			if (NavSelected != null)
				NavSelected(this, e);
		}

		/// <summary>DES</summary>
		public event EventHandler NavOperatorAdded;

		/// <summary>DES</summary>
		protected virtual void OnNavOperatorAdded(EventArgs e)
		{
			if (NavOperatorAdded != null)
				NavOperatorAdded(this, e);
		}

		/// <summary>DES</summary>
		public event EventHandler NavOperatorRemoving;

		/// <summary>DES</summary>
		protected virtual void OnNavOperatorRemoving(EventArgs e)
		{
			if (NavOperatorRemoving != null)
				NavOperatorRemoving(this, e);
		}

		/// <summary>DES</summary>
		public event KeyEventHandler SpecialKeyPressed;

		/// <summary>DES</summary>
		protected virtual void OnSpecialKeyPressed(KeyEventArgs e)
		{
			if (SpecialKeyPressed != null)
				SpecialKeyPressed(this, e);
		}
		
		private void PmControlBase_Load(object sender, EventArgs e)
		{
			// Using default designer names for queried application parameter
			if (DesignMode)
			{
				// In the designer an empty PmId defaults to the component's site name.
				if (PmId == null || PmId.Equals(""))
					PmId = this.Site.Name;
			}

			// Ensures the edit fields exist even when no connect has built them yet.
			if (!bInitControlCalled)
				InitControl();
		}

		private void this_Click(object sender, EventArgs e)
		{
			// Selection by click is skipped in the designer, for read-only controls and while
			// touch selection is active; otherwise row 0 is selected via the operator or directly.
			if (!DesignMode)
			{
				if (!ReadOnly)
				{
					if (!bPmTouchSelected)
					{
						SetIdxNavigation(0);

						if (NavOperator != null)
							NavOperator.NavControlWasSelected(this);
						else
							NavSelect(nIdxNavigation);
					}
				}

				// Do not show help, if help feature is not available.-------
				if (this.toolTip != null)
				{
					// Help goes to the handlers first with the label's tooltip text; only if none
					// handles it is a non-empty text shown as a popup at the control's top-left
					// corner.
					string sDescription = toolTip.GetToolTip(pmLabel);

					PmControlHelpRequestedEventArgs eventArgs = new PmControlHelpRequestedEventArgs(this, sDescription, false);
					OnPmControlHelpRequested(eventArgs);

					if (!eventArgs.Handled)
					{
						if (sDescription != null && sDescription != "")
						{
							Help.ShowPopup(this.ParentForm, sDescription, PointToScreen(Point.Empty));
						}
					}
				}
			}
		}
		
		private void this_KeyDown(object sender, KeyEventArgs e) 
		{
			// Navigation keys are announced through SpecialKeyPressed before the key is routed
			// further.
			if (e.KeyData == Keys.Return || e.KeyData == Keys.Home || e.KeyData == Keys.End
				|| e.KeyData == Keys.Next || e.KeyData == Keys.Prior 
				|| e.KeyData == Keys.Left || e.KeyData == Keys.Right || e.KeyData == Keys.Up || e.KeyData == Keys.Down)
			{
				OnSpecialKeyPressed(e);
			}
			// With an operator it handles all keys; without one, Return and Escape act only when
			// the current row is writable.
			if (NavOperator != null)
				NavOperator.NavKeyDown(this, e.KeyData);
			else
			{
				if (NavIsWritable(nIdxNavigation))
				{
					if (e.KeyData == Keys.Return || e.KeyData == Keys.Return)
					{
						NavEnter();
					}
					else if (e.KeyData == Keys.Escape)
					{
						NavEscape();
					}
				}
			}
		}

		/// <summary>DES</summary>
		public void InitUnbound(string sPmId, NameValueList properties)
		{
			// Writes PmId into the caller's list; a node with the same id is reinitialised in
			// place, otherwise a new node replaces it.
			properties.PutProperty("PmId", sPmId);

			if (pmNodeDataItem == null || pmNodeDataItem.PmId != sPmId)
				pmNodeDataItem = new PmNodeDataItem(properties);
			else
				pmNodeDataItem.Init(properties);

			nAccessLevelMin = pmNodeDataItem.GetAccessLevel();
		}

		/// <summary></summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public QualifiedPmId QualifiedPmId
		{
			get
			{
				// Returns the parked id while the active one is still unset during initialization.
				if (qualifiedPmId == null)
					// this could happen inside Init for 
					return qualifiedPmIdTmp;
				else
					return qualifiedPmId;
			}
			set
			{
				// A reconnect happens on the first assignment or when the string form differs; an
				// equal id is ignored.
				bool bReconnect = false;
				bReconnect = qualifiedPmId == null;

				if (qualifiedPmId != null && qualifiedPmId.ToString() != value.ToString())
					bReconnect = true;

				if (bReconnect)
				{
					sValuesOld = null;
					// The listener is removed under the old id before the id is replaced.
					if (pmDataView != null && pmNodeDataItem != null && QualifiedPmId != null)
						RemovePmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);

					// Inside BeginInit/EndInit the id is parked and the active one cleared;
					// ConnectPmDataView promotes it later.
					if (initializeDepth <= 0)
					{
						qualifiedPmId = value;
						qualifiedPmIdTmp = null;
					}
					else
					{
						qualifiedPmId = null;
						qualifiedPmIdTmp = value;
					}

					pmNodeDataItem = null;
					InvalidateReconnect();
				}
			}
		}

		/// <summary>DES</summary>
		public bool IsDataTypeInt()
		{
			return bDataTypeInt;
		}

		/// <summary>DES</summary>
		public bool IsDataTypeNumeric()
		{
			return bDataTypeNumeric;
		}

		/// <summary>DES</summary>
		public bool RequestAccess()
		{
			if (pmDataView == null)
			{
				// Unbound controls compare the static user level with the node's minimum and raise
				// AccessDenied on failure; bound controls let the view decide.
				if (CurrentUserAccessLevel >= nAccessLevelMin)
					return true;
				else
				{
					OnAccessDenied(EventArgs.Empty);
					return false;
				}
			}
			else
				return pmDataView.RequestAccess(nAccessLevelMin);
		}

		/// <summary>DES</summary>
		[Browsable(false)]
		public PmDataView PmDataView
		{
			get
			{
				return pmDataView;
			}
		}

		/// <summary>DES</summary>
		[Browsable(false)]
		public PmDataItem PmDataItem
		{
			get
			{
				if (pmNodeDataItem == null)
					return null;
				else
				{
					// Looks up the item for the full qualified id; if it is missing, a bound
					// control asks the view to load values and looks again.
					PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(QualifiedPmId.ToString());
					if (pmDataItem == null)
						if (PmDataView != null)
						{
							PmDataView.GetValues(QualifiedPmId.ToString());

							pmDataItem = pmNodeDataItem.GetPmDataItem(QualifiedPmId.ToString());

							// Create default value for valid selector values w/o any property value
							// Needed for SelectorParsing (valid selector name and value must have a pmDataItem)
							if (pmDataItem == null)
							{
								// A bound item is created only if the selector value exists in the
								// view; unbound controls always get one created.
								if (PmDataView.SelHlp.ExistsSelectorValue(QualifiedPmId))
									pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
							}
						}
						else
							pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);

					return pmDataItem;
				}
			}
		}

		/// <summary>DES</summary>
		[Browsable(false)]
		public PmNodeDataItem PmNodeDataItem
		{
			[DebuggerStepThrough]
			get
			{
				return pmNodeDataItem;
			}
		}

		/// <summary>DES</summary>
		public void SetSelector(string sSelectorName, string sSelectorValue)
		{
			// Convenience wrapper that applies one selector through SetSelectors.
			NameValueList selectors = new NameValueList();
			selectors[sSelectorName] = sSelectorValue;
			SetSelectors(selectors);
		}

		/// <summary>DES</summary>
		public string GetSelector(string sSelectorName)
		{
			return QualifiedPmId.Properties[sSelectorName];
		}

		/// <summary>DES</summary>
		public void SetSelectors(NameValueList nvlSelectors)
		{
			if (PmNodeDataItem != null && PmDataView != null)
			{
				// A key that is not a selector name is rejected only when PmId starts with it:
				// PmId "Data.Peak.var1" with key "Data" throws if "Data" is not indexed.
				foreach (string sPmId in nvlSelectors.AllKeys)
					if (!Utils.StringArrayContains(SelectorNames, sPmId))
					{
						if (PmId.StartsWith(sPmId))
							throw new ApplicationException("The SelectorName '" + sPmId + "' does not refer to an indexed node.");
					}

				// DbTable nodes: the merged selectors form a new id; on a change the item is
				// created, filled from the view and delivered.
				string sDbTable = PmNodeDataItem.GetDbTable();
				if (sDbTable != null && sDbTable != "")
				{
					NameValueList selectors = new NameValueList(QualifiedPmId.Properties);

					foreach (string sSelectorName in nvlSelectors.AllKeys)
						selectors[sSelectorName] = nvlSelectors[sSelectorName];

					QualifiedPmId qualifiedPmId = new QualifiedPmId(PmId, selectors);
					if (!qualifiedPmId.Equals(this.qualifiedPmId))
					{
						this.qualifiedPmId = new QualifiedPmId(PmId, selectors);
						this.qualifiedPmIdTmp = null;
						PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(selectors);
						pmDataItem.SetValues(pmDataView.GetValues(qualifiedPmId.ToString()));
						sValuesOld = null;
						ReceiveNewValue(pmDataItem);
					}
				}
				else
				{
					// Other nodes: the item is looked up, loaded via GetValues if absent, and
					// created only when the view allows implicit creation.
					NameValueList selectors = new NameValueList(QualifiedPmId.Properties);

					foreach (string sSelectorName in nvlSelectors.AllKeys)
						selectors[sSelectorName] = nvlSelectors[sSelectorName];

					QualifiedPmId qualifiedPmId = new QualifiedPmId(PmId, selectors);

					PmDataItem pmDataItem = PmNodeDataItem.GetPmDataItem(qualifiedPmId.ToString());
					if (pmDataItem == null)
					{
						PmDataView.GetValues(qualifiedPmId.ToString());
						if (!PmDataView.NoImpliciteCreationOfSelectorValues)
							pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(selectors);
					}

					// The id switches and the item is delivered only if the selectors changed and
					// an item exists.
					if (!qualifiedPmId.Equals(this.qualifiedPmId))
					{
						sValuesOld = null;
						this.qualifiedPmId = qualifiedPmId;
						this.qualifiedPmIdTmp = null;
						if (pmDataItem != null)
							ReceiveNewValue(pmDataItem);
					}
				}
				InvalidateResize();
			}
			else
			{
				// Without a view or node only the id is updated; no value is delivered.
				NameValueList selectors = new NameValueList(QualifiedPmId.Properties);

				foreach (string sSelectorName in nvlSelectors.AllKeys)
					selectors[sSelectorName] = nvlSelectors[sSelectorName];

				QualifiedPmId qualifiedPmId = new QualifiedPmId(PmId, selectors);
				if (!qualifiedPmId.Equals(this.qualifiedPmId))
				{
					sValuesOld = null;
					this.qualifiedPmId = qualifiedPmId;
					this.qualifiedPmIdTmp = null;
				}
			}
		}

		/// <summary>DES</summary>
		public NameValueList GetSelectors()
		{
			return QualifiedPmId.Properties;
		}

		/// <summary>DES</summary>
		public string GetProperty(string sPropertyName)
		{
			// PmAttributes override node properties; the attribute text is parsed again on every
			// call.
			if (PmAttributes != "")
			{
				NameValueList nvl = new NameValueList(PmAttributes);

				string sAttr = nvl[sPropertyName];
				if (sAttr != null)
					return sAttr;
			}
			if (pmNodeDataItem == null)
				return "";
			else
				return pmNodeDataItem.GetProperty(sPropertyName);
		}

		/// <summary>DES</summary>
		public NameValueList GetProperties()
		{
			// Starts from a clone of the node properties and overlays every PmAttributes entry, so
			// attributes win.
			NameValueList properties;
			if (pmNodeDataItem == null)
				properties = new NameValueList();
			else
				properties = pmNodeDataItem.GetPropertiesCloned();

			NameValueList nvlPmAttributes = new NameValueList(PmAttributes);

			foreach (string sAttributeName in nvlPmAttributes.AllKeys)
				properties[sAttributeName] = nvlPmAttributes[sAttributeName];

			return properties;
		}

		/// <summary>DES</summary>
		public void SetProperty(string sPropertyName, string sPropertyValue)
		{
			// The merged list, node properties included, is written back as PmAttributes, which
			// reconnects if the text changed; a null value removes the entry and DataType cannot
			// be changed.
			NameValueList nvl = GetProperties();

			if (sPropertyValue != null)
			{
				if (sPropertyName == "DataType")
					throw new ApplicationException("PmControlBase.SetProperty: Modification of 'DataType' property is not allowed for bounded controls");

				nvl.PutProperty(sPropertyName, sPropertyValue);
			}
			else
				if (nvl[sPropertyName] != null)
					nvl.Remove(sPropertyName);

			PmAttributes = nvl.ToString();
		}
		
		/// <summary>DES</summary>
		public void SetProperties(string sProperties)
		{
			// Same merge as SetProperty for several entries; a DataType key aborts before
			// PmAttributes is written.
			NameValueList nvl = GetProperties();

			NameValueList nvlProperties = new NameValueList(sProperties);

			foreach (string sPropertyName in nvlProperties.AllKeys)
			{
				if (sPropertyName == "DataType")
					throw new ApplicationException("PmControlBase.SetProperty: Modification of 'DataType' property is not allowed for bounded controls");
				nvl[sPropertyName] = nvlProperties[sPropertyName];
			}

			PmAttributes = nvl.ToString();
		}

		private void PmData_FromPmDataView(object sender, PmDataEventArgs e)
		{
			PmDataItem pmDataItemActual = null;

			foreach (PmDataItem pmDataItem in e.PmDataItems)
			{
				try
				{
					// Only items with exactly this qualified id, selectors included, are
					// considered.
					if (pmDataItem.QualifiedPmId.Equals(QualifiedPmId))
					{
						string[] values = pmDataItem.GetValues();

						// A first call or a length change starts a new snapshot, so every element
						// counts as changed.
						if (sValuesOld == null || sValuesOld.Length != values.Length)
							sValuesOld = new string[values.Length];

						for (int i=0; i<values.Length; i++)
						{
							// Example: snapshot ["1","2"] and new ["1","3"] updates index 1 and
							// delivers the item; identical values deliver nothing.
							if (sValuesOld[i] == null || !values[i].Equals(sValuesOld[i]))
							{
                                pmDataItemActual = pmDataItem;
								sValuesOld[i] = values[i];
							}
						}
					}
				}
				catch(Exception exc)
				{
					// Errors for one item are reported through ErrorHandling and the loop carries
					// on with the next.
					ErrorHandling.Raise(
						exc);
				}
			}
			// At most one delivery per event: the last item that had a changed value.
			if (pmDataItemActual != null)
				ReceiveNewValue(pmDataItemActual);
		}

		private void PmDataView_PmUnitSystemChanged(object sender, EventArgs e)
		{
			// Re-delivers the current value so subclasses can format it for the new unit system.
			if (PmDataItem != null && !DesignMode)
				ReceiveNewValue(PmDataItem);
		}
	}
}
