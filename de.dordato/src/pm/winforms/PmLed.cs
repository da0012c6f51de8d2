/*
 * A Windows Forms LED control that binds to one data item of a named PmDataView, shows that item's
 * integer value as its LED state, and labels itself with translated text taken from the node's
 * properties. Setting PmDataViewName, PmId, QualifiedPmId, PmAttributes, DoNotTranslate or
 * DataBindingEnabled calls InvalidateReconnect, which runs ConnectPmDataView at once, or defers it
 * to the last EndInit while a BeginInit/EndInit batch is open. ConnectPmDataView resolves the view
 * and node, registers with a translate service and subscribes through a static table keyed by view
 * and bare PmId, whose single dispatcher per view fans updates out to the controls. Incoming items
 * are filtered by qualified id and compared with the last seen values before ReceiveNewValue
 * marshals them to the UI thread, while every paint rebuilds the label and tooltip.
 */
namespace de.dordato.pm.winforms
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Reflection;
	using System.Windows.Forms;
	using de.dordato.interfaces;
	using de.dordato.pm.core;
	using de.dordato.tl;
	using de.dordato.util;
	using de.dordato.winforms;

	public class PmLed : FlexLed, ISupportConnectable, ISupportInitialize, TranslateClient
	{
		/// <summary>
		/// Lets ReceiveNewValue pass ReceiveNewValueInternal to Invoke when it is called from a
		/// thread other than the control's own.
		/// </summary>
		private delegate void ReceiveNewValueFunction(PmDataItem pmDataItem);

		/// <summary>
		/// Label source when PmAutoText is false. It is captured from Text by the parameterless
		/// constructor or by PerformInit, or set through SetNativeNotPmAutoText.
		/// </summary>
		private string sNativeNotPmAutoText = "";
		/// <summary>
		/// Set by the container constructor so that PerformInit copies Text into
		/// sNativeNotPmAutoText once, after the designer has assigned the properties.
		/// </summary>
		private bool bSetNativeText = false;

		// true if the data type of the node is int
		protected bool bDataTypeInt;
		/// <summary>
		/// Chosen in ConnectPmDataView from the view's TranslateServiceName, falling back to the
		/// registry default, and replaced by TranslateLanguageChanged.
		/// </summary>
		private TranslateService translateService;

		public void SetNativeNotPmAutoText(string sNativeNotPmAutoText)
		{
			this.sNativeNotPmAutoText = sNativeNotPmAutoText;
		}

		public PmLed()
		{
			InitializeComponent();

			sNativeNotPmAutoText = this.Text;
		}

		public PmLed(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();

			// Text does not yet hold the designer value here, so capturing it is deferred to
			// PerformInit.
			bSetNativeText = true;
		}

		/// <summary>
		/// Nesting count of BeginInit calls. While it is above zero, reconnects are deferred,
		/// QualifiedPmId assignments go to qualifiedPmIdTmp and OnPaint skips UpdateAppearence.
		/// </summary>
		protected int initializeDepth = 0;
		/// <summary>
		/// Starts true so that the first completed init batch connects even if no property setter
		/// asked for it.
		/// </summary>
		private bool bForceReconnect = true;

		/// <summary>
		/// Outside an init batch it reconnects at once. Inside one it only sets bForceReconnect, so
		/// several property changes lead to a single ConnectPmDataView at the final EndInit. In
		/// design mode it also raises OnResize and ignores any exception.
		/// </summary>
		public void InvalidateReconnect()
		{
			if (initializeDepth < 1)
			{
				ConnectPmDataView();

				if (this.DesignMode)
				{
					try { OnResize(new EventArgs()); }
					catch {}
				}
			}
			else
			{
				bForceReconnect = true;
			}
		}

		/// <summary>
		/// The flag is cleared before ConnectPmDataView is called, so a reconnect requested during
		/// that call is not lost.
		/// </summary>
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (bSetNativeText)
				{
					sNativeNotPmAutoText = Text;
					bSetNativeText = false;
				}

				if (bForceReconnect)
				{
					bForceReconnect = false;
					ConnectPmDataView();
				}
			}
		}

		//
		// Methods of System.ComponentModel.ISupportInitialize
		//
		public void BeginInit()
		{
			initializeDepth++;
		}

		public void EndInit()
		{
			// Any depth of zero or less counts as being outside a batch, because every test uses
			// "< 1" or "<= 0".
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}

		//
		// Methods of de.dordato.interfaces.ISupportConnectable
		//
		public virtual void Disconnect()
		{
			// The private setter calls InvalidateReconnect only on a real change. With binding
			// off, ConnectPmDataView then unregisters the control.
			DataBindingEnabled = false;
		}

		public virtual void Connect()
		{
			DataBindingEnabled = true;
		}

		/// <summary>
		/// Does nothing to the bindings in design mode. With binding on, the first call for a node
		/// looks up the child node for PmId and binds it only if it is a PmNodeDataItem, reading
		/// its access level and int flag, re-applying selectors and subscribing; later calls
		/// re-apply selectors and push the current item. With binding off, it leaves the translate
		/// service and the listener table. In every mode it ends by promoting a pending
		/// qualifiedPmIdTmp.
		/// </summary>
		protected virtual void ConnectPmDataView()
		{
			if (!DesignMode)
			{
				//
				// Datenbindung erzeugen
				//
				if (DataBindingEnabled)
				{
					// Only a null name skips the lookup; the default empty name is still passed to
					// GetPmDataViewByName.
					PmDataView pmDataView_New = _PmDataViewName == null ? null : PmDataView.GetPmDataViewByName(_PmDataViewName);

					if (pmDataView_New != pmDataView)
					{
						// Clearing the cached values makes the first update from the new view
						// count as changed for every element.
						sValuesOld = null;
						pmNodeDataItem = null;
						pmDataView = pmDataView_New;
					}

					if (PmDataView != null)
					{
						// change TranslateServiceName and Message for missing module.
						try
						{
							// If the indexer or AddTranslateClient throws, the catch registers
							// with the registry's DefaultTranslateService instead.
							translateService = TranslateServiceRegistry.Instance[PmDataView.TranslateServiceName];
							translateService.AddTranslateClient(this);
						}
						catch (Exception)
						{
							translateService = TranslateServiceRegistry.Instance.DefaultTranslateService;
							translateService.AddTranslateClient(this);
						}

						// Holen der NodeData
						if (PmNodeDataItem == null)
						{
							PmNode rootNode = pmDataView.RootPmNode;
							if (rootNode != null)
							{
								PmNode node = rootNode.GetChildNode(PmId);
								if (node != null)
								{
									if (node is PmNodeDataItem)
									{
										pmNodeDataItem = (PmNodeDataItem)node;
										nAccessLevelMin = pmNodeDataItem.GetAccessLevel();
										string DataType = pmNodeDataItem.GetProperty("DataType");
										// Exact, case-sensitive comparison; any other DataType
										// value leaves bDataTypeInt false.
										bDataTypeInt = DataType == "int";

										NameValueList selectors = GetSelectors();
										SetSelectors(selectors);

										// Subscribes under the bare PmId, not the qualified id
										// with selectors, so PmData_FromPmDataView must filter on
										// the full QualifiedPmId itself.
										AddPmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);
									}
								}
							}
						}
						else
						{
							// Rebind path with a node already resolved: selectors are reapplied,
							// and the item for them is looked up, or requested and created, and
							// then pushed to the LED.
							NameValueList selectors = GetSelectors();
							SetSelectors(selectors);

							PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(selectors);

							// request of raw value wakes up disconnected members, in case of remote data view
							if (pmDataItem == null)
							{
								PmDataView.GetValues(QualifiedPmId.ToString());
								pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(selectors);
							}
							ReceiveNewValue(pmDataItem);
						}
					}
				}
				else
				{
					if (PmDataView == null)
					{
						// With no view bound, removal is made only from the registry's default
						// service.
						TranslateServiceRegistry.Instance.DefaultTranslateService.RemoveTranslateClient(this);
					}
					else // PmDataView != null
					{
						// reconnect anywhere by new
						try
						{
							translateService = TranslateServiceRegistry.Instance[PmDataView.TranslateServiceName];
							translateService.RemoveTranslateClient(this);
						}
						catch (Exception)
						{
						}

						// Unsubscribing uses the view as the table key, so it must happen before
						// pmDataView is cleared.
						RemovePmDataEventHandler(PmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);

						if (PmNodeDataItem != null)
						{
							pmNodeDataItem = null;
						}
						pmDataView = null;
					}
				}
			}
			// A pending id stored during init becomes the real id only if no real id was set
			// meanwhile. The temporary is cleared in both cases, and this step also runs in design
			// mode.
			if (qualifiedPmIdTmp != null && qualifiedPmId == null)
			{
				qualifiedPmId = qualifiedPmIdTmp;
			}
			qualifiedPmIdTmp = null;
		}
		/// <summary>
		/// Access level of the bound node, read in ConnectPmDataView when the node is first bound.
		/// </summary>
		protected int nAccessLevelMin = 0;

		/// <summary>
		/// Invoke blocks the calling thread until the UI thread has run ReceiveNewValueInternal.
		/// </summary>
		public void ReceiveNewValue(PmDataItem pmDataItem)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ReceiveNewValueFunction(ReceiveNewValueInternal), new object[] { pmDataItem });
			}
			else
			{
				ReceiveNewValueInternal(pmDataItem);
			}
		}

		private void ReceiveNewValueInternal(PmDataItem pmDataItem)
		{
			// Da jede CheckBox die Ereignisse aller CheckBoxen bekommt, wird hier der Absender gefiltert
			if (pmDataItem.QualifiedPmId.Equals(QualifiedPmId))
			{
				// Suppressed only by TranslateLanguageChanged, which refreshes the display without
				// notifying subscribers.
				if (!bDontFireValueChangedEvent)
				{
					OnPmValueChange(new PmDataEventArgs(new PmDataItem[] { pmDataItem }));
				}

				// The LED shows element PmRowsOffset of the item; for example, offset 2 reads the
				// third value. Without a view it is read from the item, otherwise through the
				// view. If the view read throws, the error is raised and the LED is set to 0.
				int ledState = 0;
				if (pmDataView == null)
				{
					ledState = pmDataItem.GetValueInt(PmRowsOffset);
				}
				else
				{
					try
					{
						ledState = PmDataView.GetIntValue(pmDataItem.QualifiedPmId.ToString(), PmRowsOffset);
					}
					catch (Exception e1)
					{
						ErrorHandling.Raise(e1);
					}
				}

				LedState = ledState;
			}
			else
			{
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmEdit(" + PmId + ").ReceiveNewValue() called with PmId='" + pmDataItem.PmId + "'");
			}
		}

		/// <summary>
		/// Stores the new service, repaints so the label is translated again, and pushes the
		/// current value without raising PmValueChange.
		/// </summary>
		void TranslateClient.TranslateLanguageChanged(TranslateService translateService)
		{
			this.translateService = translateService;
			this.Invalidate();
			if (PmDataItem != null && !DesignMode)
			{
				// update the value without firing the ValueChanged event
				bDontFireValueChangedEvent = true;
				ReceiveNewValue(PmDataItem);
				bDontFireValueChangedEvent = false;
			}
		}

		// If a Tl view is asigned to a form, the prefered language should be the Tl view. It's more likaly that the pmView name was asigned than AssingPreferedLanguage()
		string TranslateClient.GetPreferredTranslateServiceName()
		{
			// With no view bound, the property access throws and the empty string is returned.
			try
			{
				return PmDataView.TranslateServiceName;
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Offers exactly one text, the label selected by PmRowsOffset, for translation. Returns an
		/// empty array when there is no label, when the selection yields null or empty, or on any
		/// exception.
		/// </summary>
		TranslateItem[] TranslateClient.GetTranslateItems()
		{
			string nativeText = PmId;

			try
			{
				string sLabel = GetProperty("Label");
				if (sLabel != "")
				{
					// Uses the same selection by PmRowsOffset as GetLabelText, so the text offered
					// here matches the text later translated there.
					nativeText = Parsing.getValFromTokenString(sLabel, _PmRowsOffset);
					if (nativeText != null && nativeText != "")
					{
						return new TranslateItem[] { new TranslateItem(this, nativeText) };
					}
				}
			}
			catch (Exception)
			{
			}
			return new TranslateItem[0];
		}

		/// <summary>
		/// Prefers the registered service. Otherwise it looks up the view's named service, and
		/// returns the input unchanged when there is no view, the lookup yields null, or anything
		/// throws.
		/// </summary>
		protected string Translate(string sNativeText)
		{
			if (translateService != null)
			{
				return translateService.Translate(sNativeText);
			}
			else
			{
				try
				{
					if (pmDataView != null)
					{
						TranslateService service = TranslateServiceRegistry.Instance[pmDataView.TranslateServiceName];
						if (service != null)
						{
							return service.Translate(sNativeText);
						}
					}
				}
				catch
				{
				}

				return sNativeText;
			}

		}

		private bool bDoNotTranslate = false;
		[
		System.ComponentModel.DefaultValue(false),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.Description("If true, label text will not be translated")
		]
		public bool DoNotTranslate
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return bDoNotTranslate;
			}
			set
			{
				// Reconnecting re-registers the translate client; the label itself is re-evaluated
				// on the next paint.
				if (value != bDoNotTranslate)
				{
					bDoNotTranslate = value;
					InvalidateReconnect();
				}
			}
		}

		/// <summary>
		/// Records an attribute for a native text in each Tlx translator that accepts new entries,
		/// always under language "de". Empty texts are skipped.
		/// </summary>
		protected void SetTlTextAttribute(string sNativeText, string sAttributeName, string sAttributeValue)
		{
			// make a list of all translator that allow writing
			if (writableTlxTranslators == null)
			{
				writableTlxTranslators = new List<TlxTranslator>();
				if (translateService is CombinedTranslateService combinedTranslateService)
				{
					foreach (Translator translator in combinedTranslateService.Translators)
					{
						if (translator is TlxTranslator tlxTranslator)
						{
							// Only Tlx data bases that allow new entrys are considered.
							if (tlxTranslator.CreateNewEntryIfNotFound)
							{
								writableTlxTranslators.Add(tlxTranslator);
							}
						}
					}
				}
			}

			// create a new entry in all writable Tlx translators
			if (sNativeText != "")
			{
				foreach (TlxTranslator tlx in writableTlxTranslators)
				{
					tlx.SetAttribute(sNativeText, "de", sAttributeName, sAttributeValue);
				}
			}
		}
		List<TlxTranslator> writableTlxTranslators = null;

		/// <summary>
		/// Changed only through Connect and Disconnect, because the setter is private.
		/// </summary>
		bool _DataBindingEnabled = true;
		[
		System.ComponentModel.DefaultValue(true),
		System.ComponentModel.Browsable(false)
		]
		public bool DataBindingEnabled
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _DataBindingEnabled;
			}
			private set
			{
				if (value != _DataBindingEnabled)
				{
					_DataBindingEnabled = value;
					InvalidateReconnect();
				}
			}
		}

		string _PmDataViewName = "";
		[
		System.ComponentModel.DefaultValue(""),
		System.ComponentModel.Description("The symbolic name of the PmDataView to be used.")
		]
		public string PmDataViewName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _PmDataViewName;
			}
			// Detaches from the old view's listener table and translate service before storing the
			// name, ignoring exceptions in each step. pmDataView itself is replaced later by
			// ConnectPmDataView once the new name resolves to a different view.
			set
			{
				if (_PmDataViewName != value)
				{
					if (pmDataView != null)
					{
						try
						{
							RemovePmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);
						}
						catch
						{
						}
						try
						{
							translateService.RemoveTranslateClient(this);
						}
						catch
						{
						}
					}
					_PmDataViewName = value;
					InvalidateReconnect();
				}
			}
		}

		[
		System.ComponentModel.DefaultValue(""),
		System.ComponentModel.Description("The PM identifier.")
		]
		public string PmId
		{
			get
			{
				return (QualifiedPmId == null ? "" : QualifiedPmId.PmId);
			}
			set
			{
				// A null id is treated like the empty id.
				if (value == null)
				{
					value = "";
				}
				QualifiedPmId qpmid = new QualifiedPmId(value);
				// Only bare ids are accepted here; selector properties have to come through
				// QualifiedPmId or SetSelectors.
				if (qpmid.Properties.AllKeys.Length != 0)
				{
					throw new ApplicationException("Qualified PmId is not allowed!");
				}

				// The first assignment keeps the parsed id as it is. A later different id starts
				// with an empty selector list and forces the node to be looked up again. Assigning
				// the current id does nothing.
				if (qualifiedPmId == null)
				{
					qualifiedPmId = qpmid;

					InvalidateReconnect();
				}
				else if (!value.Equals(qualifiedPmId.PmId))
				{
					// A subscription exists only once a node was bound, so removal is skipped
					// otherwise.
					if (pmDataView != null && pmNodeDataItem != null)
					{
						RemovePmDataEventHandler(pmDataView, qualifiedPmId.PmId, PmData_FromPmDataView);
					}
					qualifiedPmId = new QualifiedPmId(qpmid.PmId, new NameValueList());
					pmNodeDataItem = null;
					InvalidateReconnect();
				}
			}
		}
		QualifiedPmId qualifiedPmId = null;
		QualifiedPmId qualifiedPmIdTmp = null;

		[
		System.ComponentModel.Browsable(false),
		System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)
		]
		public QualifiedPmId QualifiedPmId
		{
			// During an init batch qualifiedPmId is null and the pending value in qualifiedPmIdTmp
			// is returned instead.
			get
			{
				if (qualifiedPmId == null)
				{
					return qualifiedPmIdTmp;
				}
				return qualifiedPmId;
			}
			// Compares by ToString, so ids with equal text count as unchanged. Inside an init
			// batch the value is parked in qualifiedPmIdTmp until ConnectPmDataView promotes it.
			set
			{
				bool bNotEqual = false;

				bNotEqual = (qualifiedPmId == null);

				if (qualifiedPmId != null)
				{
					if (qualifiedPmId.ToString() != value.ToString())
					{
						bNotEqual = true;
					}
				}
				if (bNotEqual)
				{
					sValuesOld = null;
					if (pmDataView != null && pmNodeDataItem != null && QualifiedPmId != null)
					{
						RemovePmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);
					}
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

		/// <summary>
		/// Values in PmAttributes take precedence over the bound node's properties. Returns "" when
		/// PmAttributes lacks the key and no node is bound.
		/// </summary>
		public string GetProperty(string sPropertyName)
		{
			if (PmAttributes != "")
			{
				NameValueList prop = new NameValueList(PmAttributes);
				string val = prop[sPropertyName];
				if (val != null)
				{
					return val;
				}
			}
			if (pmNodeDataItem == null)
			{
				return "";
			}
			return pmNodeDataItem.GetProperty(sPropertyName);
		}

		/// <summary>
		/// Starts from a clone of the node's properties, so overwriting keys with PmAttributes
		/// entries does not change the node.
		/// </summary>
		public NameValueList GetProperties()
		{
			NameValueList nvl;
			if (pmNodeDataItem == null)
			{
				nvl = new NameValueList();
			}
			else
			{
				nvl = pmNodeDataItem.GetPropertiesCloned();
			}
			// Overwrite node properties by control properties.
			NameValueList nvlA = new NameValueList(PmAttributes);
			foreach (string key in nvlA.AllKeys)
			{
				nvl[key] = nvlA[key];
			}

			return nvl;
		}

		[System.ComponentModel.Browsable(false)]
		public PmDataView PmDataView
		{
			get
			{
				return pmDataView;
			}
		}
		protected PmDataView pmDataView = null;

		[System.ComponentModel.Browsable(false)]
		public PmDataItem PmDataItem
		{
			// May return null. On a miss with a view, the values are requested once and the lookup
			// is retried, and the item is created only if SelHlp reports the selector value
			// exists. Without a view it is created directly.
			get
			{
				if (pmNodeDataItem == null)
				{
					return null;
				}
				PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(QualifiedPmId.ToString());

				// Get request of value will refresh PmNodeDataItems in case of remote access

				if (pmDataItem == null)
				{
					// Use value by value 
					if (PmDataView != null)
					{
						PmDataView.GetValues(QualifiedPmId.ToString());
						pmDataItem = pmNodeDataItem.GetPmDataItem(QualifiedPmId.ToString());
						if (pmDataItem == null)
						{
							// Use value, even if it is not explitely requested
							if (PmDataView.SelHlp.ExistsSelectorValue(QualifiedPmId))
							{
								pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
							}
						}
					}
					else
					{
						pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(QualifiedPmId.Properties);
					}
				}

				return pmDataItem;
			}
		}
		[System.ComponentModel.Browsable(false)]
		public PmNodeDataItem PmNodeDataItem
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return pmNodeDataItem;
			}
		}
		protected PmNodeDataItem pmNodeDataItem = null;

		bool bPmAutoText = true;
		[
		System.ComponentModel.DefaultValue(true),
		System.ComponentModel.Description("Label text is automatically filled by PM.")
		]
		public bool PmAutoText
		{
			get
			{
				return bPmAutoText;
			}
			// Turning auto text off clears Text; GetLabelText then falls back to
			// sNativeNotPmAutoText.
			set
			{
				if (value != bPmAutoText)
				{
					bPmAutoText = value;
					if (!bPmAutoText)
					{
						Text = "";
					}
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Reports 1 when no item is available.
		/// </summary>
		public int ArraySize
		{
			get
			{
				if (PmDataItem != null)
				{
					return PmDataItem.ArraySize;
				}
				else
				{
					return 1;
				}
			}
		}


		int _PmRowsOffset = 0;
		public int PmRowsOffset
		{
			get
			{
				return _PmRowsOffset;
			}
			// Negative offsets throw. After raising PmRowsOffsetChanged, the LED is refreshed from
			// the element at the new offset, and any exception is ignored.
			set
			{
				if (_PmRowsOffset != value)
				{
					if (value < 0)
					{
						throw new ArgumentOutOfRangeException("PmRowsOffset", value, "Offset into the parameter array must be 0 or greater");
					}
					_PmRowsOffset = value;
					OnPmRowsOffsetChanged(EventArgs.Empty);
					try
					{
						if (PmDataItem != null)
						{
							ReceiveNewValue(PmDataItem);
						}
					}
					catch
					{
					}
				}
			}
		}
		public event System.EventHandler PmRowsOffsetChanged;
		protected virtual void OnPmRowsOffsetChanged(EventArgs e)
		{
			if (PmRowsOffsetChanged != null)
			{
				PmRowsOffsetChanged(this, e);
			}
		}

		string _PmAttributes = "";
		public string PmAttributes
		{
			get
			{
				return _PmAttributes;
			}
			set
			{
				// A null value is ignored and keeps the previous attributes.
				if (value != _PmAttributes && value != null && !value.Equals(_PmAttributes))
				{
					_PmAttributes = value;
					InvalidateReconnect();
				}
			}
		}

		private bool bDontFireValueChangedEvent = false;

		/// <summary>
		/// Shared by all instances: view, then bare PmId, then the handlers of the controls bound
		/// to that id.
		/// </summary>
		private static Dictionary<PmDataView, Dictionary<string, List<PmDataEventHandler>>> PmDataViewListeners = new Dictionary<PmDataView, Dictionary<string, List<PmDataEventHandler>>>();

		public event PmDataEventHandler PmValueChange
		{
			// A new subscriber immediately receives the current item when one is available.
			add
			{
				_PmValueChange += value;

				PmDataItem pmDataItem = PmDataItem;
				if (pmDataItem != null)
				{
					value(this, new PmDataEventArgs(new PmDataItem[] { PmDataItem }));
				}
			}
			remove
			{
				_PmValueChange -= value;
			}
		}
		private event PmDataEventHandler _PmValueChange;

		protected void OnPmValueChange(PmDataEventArgs e)
		{
			// Without a view, the items are written back into the node before subscribers are
			// notified.
			if (PmDataView == null)
			{
				// forward to PmNodeData
				if (PmNodeDataItem != null)
				{
					foreach (PmDataItem pmDataItem in e.PmDataItems)
					{
						PmNodeDataItem.UpdatePmDataItem(pmDataItem);
					}
				}
			}
			if (_PmValueChange != null)
			{
				_PmValueChange(this, e);
			}
		}

		/// <summary>
		/// Compares each element with sValuesOld and delivers the last matching item that had any
		/// change, at most once per event. For example, old {"1","0"} and new {"1","1"} differ in
		/// element 1, so the item is delivered. A length change resets the cache so every element
		/// counts as changed. An exception for one item is raised and the loop continues.
		/// </summary>
		private void PmData_FromPmDataView(object sender, PmDataEventArgs e)
		{
			PmDataItem MyPmDataItem = null;
			foreach (PmDataItem pmDataItem in e.PmDataItems)
			{
				try
				{
					if (pmDataItem.QualifiedPmId.Equals(QualifiedPmId))
					{
						string[] values = pmDataItem.GetValues();
						if (sValuesOld == null || sValuesOld.Length != values.Length)
						{
							sValuesOld = new string[values.Length];
						}
						for (int i = 0; i < values.Length; i++)
						{
							// check whether value is changed
							if (sValuesOld[i] == null || !values[i].Equals(sValuesOld[i]))
							{
								MyPmDataItem = pmDataItem;
								sValuesOld[i] = values[i];
							}
						}
					}
				}
				catch (Exception e2)
				{
					ErrorHandling.Raise(e2);
				}
			}

			if (MyPmDataItem != null)
			{
				ReceiveNewValue(MyPmDataItem);
			}
		}

		/// <summary>
		/// The first registration for a view attaches the static dispatcher to it with an empty
		/// filter. Later registrations instead fire the node's current items at the new handler at
		/// once, so it starts with the present state. Registering the same handler twice adds it
		/// twice.
		/// </summary>
		private static void AddPmDataEventHandler(PmDataView pmDataView, string sPmId, PmDataEventHandler pmDataEventHandler)
		{
			bool bNewPmDataView = false;
			if (!PmDataViewListeners.TryGetValue(pmDataView, out Dictionary<string, List<PmDataEventHandler>> pmDataViewListenersDictionary))
			{
				pmDataViewListenersDictionary = new Dictionary<string, List<PmDataEventHandler>>();
				PmDataViewListeners[pmDataView] = pmDataViewListenersDictionary;
				bNewPmDataView = true;
			}

			if (!pmDataViewListenersDictionary.TryGetValue(sPmId, out List<PmDataEventHandler> pmDataEventHandlerList))
			{
				pmDataEventHandlerList = new List<PmDataEventHandler>();
				pmDataViewListenersDictionary[sPmId] = pmDataEventHandlerList;
			}
			pmDataEventHandlerList.Add(pmDataEventHandler);

			if (bNewPmDataView)
			{
				pmDataView.AddPmDataEventHandler("", new PmDataEventHandler(PmDataView_PmData));
			}
			else
			{
				WinFormUtils.FireEventSynchronized(pmDataEventHandler, pmDataView, new PmDataEventArgs(pmDataView.GetPmNode(sPmId).GetPmDataItemsForCategory(null)));
			}
		}

		/// <summary>
		/// Empty handler lists and empty view entries are removed. The dispatcher attached to the
		/// view is not detached here.
		/// </summary>
		private static void RemovePmDataEventHandler(PmDataView pmDataView, string sPmId, PmDataEventHandler pmDataEventHandler)
		{
			if (PmDataViewListeners.TryGetValue(pmDataView, out Dictionary<string, List<PmDataEventHandler>> pmDataViewListenersDictionary))
			{
				if (pmDataViewListenersDictionary.TryGetValue(sPmId, out List<PmDataEventHandler> pmDataEventHandlerList))
				{
					pmDataEventHandlerList.Remove(pmDataEventHandler);
					if (pmDataEventHandlerList.Count == 0)
					{
						pmDataViewListenersDictionary.Remove(sPmId);
					}
				}
				if (pmDataViewListenersDictionary.Count == 0)
				{
					PmDataViewListeners.Remove(pmDataView);
				}
			}
		}

		/// <summary>
		/// The sender may be a FilteringPmDataDistributor or the view itself; both map to the view
		/// key. Each item is routed by bare PmId and delivered to each handler as a one-item event
		/// through FireEventSynchronized.
		/// </summary>
		private static void PmDataView_PmData(object sender, PmDataEventArgs e)
		{
			Dictionary<string, List<PmDataEventHandler>> pmDataViewListenersDictionary;
			PmDataView pmDataView = null;

			PmDataView.FilteringPmDataDistributor pmDataViewFilteringPmDataDistributor = sender as PmDataView.FilteringPmDataDistributor;
			if (pmDataViewFilteringPmDataDistributor != null)
			{
				pmDataView = pmDataViewFilteringPmDataDistributor.PmDataView;
			}
			else
			{
				pmDataView = sender as PmDataView;
			}

			if (pmDataView != null)
			{
				if (PmDataViewListeners.TryGetValue(pmDataView, out pmDataViewListenersDictionary))
				{
					foreach (PmDataItem pmDataItem in e.PmDataItems)
					{
						if (pmDataViewListenersDictionary.TryGetValue(pmDataItem.QualifiedPmId.PmId, out List<PmDataEventHandler> pmDataEventHandlerList))
						{
							foreach (PmDataEventHandler pmDataEventHandler in pmDataEventHandlerList)
							{
								WinFormUtils.FireEventSynchronized(pmDataEventHandler, sender, new PmDataEventArgs(new PmDataItem[] { pmDataItem, }));
							}
						}
					}
				}
			}
		}

		public string[] SelectorNames
		{
			get
			{
				// The names are cached at the first read, even when no node is bound yet, in which
				// case the empty array stays cached.
				if (_SelectorNames == null)
				{
					ArrayList list = new ArrayList();
					if (PmNodeDataItem != null)
					{
						// Walks the ancestors from the nearest parent upward. A node counts as a
						// selector when Indexed is "true" or DbTable is non-empty.
						for (PmNode node = PmNodeDataItem.GetParentNode(); node != null; node = node.GetParentNode())
						{
							bool x = node.GetProperty("Indexed") == "true"
							 || node.GetProperty("DbTable") != "";

							if (x)
							{
								// dieser Knoten ist ein Selector
								list.Add(node.PmId);
							}
						}
					}

					_SelectorNames = new string[list.Count];
					list.CopyTo(_SelectorNames);
				}

				return _SelectorNames;
			}
		}

		string[] _SelectorNames = null;
		System.Windows.Forms.ToolTip toolTip = null;

		public void SetSelector(string sSelectorName, string sSelectorValue)
		{
			NameValueList nvlSelectors = new NameValueList();
			nvlSelectors[sSelectorName] = sSelectorValue;

			SetSelectors(nvlSelectors);
		}

		/// <summary>
		/// New selectors are merged over the current ones; for example, {A=1} plus {B=2} gives
		/// {A=1,B=2}, and {A=3} gives {A=3}. An unknown selector name throws only when PmId starts
		/// with it. Without a bound node and view, only the id is updated.
		/// </summary>
		public void SetSelectors(NameValueList nvlSelectors)
		{
			if (PmNodeDataItem != null && PmDataView != null)
			{
				foreach (string sSelectorName in nvlSelectors.AllKeys)
				{
					if (!Utils.StringArrayContains(SelectorNames, sSelectorName))
					{
						if (PmId.StartsWith(sSelectorName))
						{
							throw new ApplicationException("The SelectorName '" + sSelectorName + "' does not refer to an indexed node.");
						}
					}
				}
				// Table-backed nodes always fetch the values from the view, store them in the item
				// and deliver it, but only when the merged id differs from the current one.
				string sDbTable = PmNodeDataItem.GetDbTable();
				if (sDbTable != null && sDbTable != "")
				{
					// varable selectors are in use

					// merge old selectors
					NameValueList nvlMerge = new NameValueList(QualifiedPmId.Properties);
					foreach (string sKey in nvlSelectors.AllKeys)
					{
						nvlMerge[sKey] = nvlSelectors[sKey];
					}
					QualifiedPmId qpmId = new QualifiedPmId(PmId, nvlMerge);
					if (!qpmId.Equals(qualifiedPmId))
					{
						// get selected information from PM-Server
						qualifiedPmId = new QualifiedPmId(PmId, nvlMerge);
						qualifiedPmIdTmp = null;

						PmDataItem pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(nvlMerge);
						pmDataItem.SetValues(pmDataView.GetValues(qpmId.ToString()));

						sValuesOld = null;

						ReceiveNewValue(pmDataItem);
					}
				}
				else
				{
					NameValueList nvlMerge = new NameValueList(QualifiedPmId.Properties);
					foreach (string sKey in nvlSelectors.AllKeys)
					{
						nvlMerge[sKey] = nvlSelectors[sKey];
					}
					QualifiedPmId qpmId = new QualifiedPmId(PmId, nvlMerge);

					PmDataItem pmDataItem = PmNodeDataItem.GetPmDataItem(qpmId.ToString());

					// request of raw value wakes up disconnected members, in case of remote data view
					if (pmDataItem == null)
					{
						PmDataView.GetValues(qpmId.ToString());
						// Unless the view forbids implicit creation, a missing item is created; if
						// none exists, the id still changes but nothing is delivered.
						if (!PmDataView.NoImpliciteCreationOfSelectorValues)
						{
							pmDataItem = PmNodeDataItem.GetOrCreatePmDataItem(nvlMerge);
						}
					}

					if (!qpmId.Equals(qualifiedPmId))
					{
						sValuesOld = null;
						qualifiedPmId = qpmId;
						qualifiedPmIdTmp = null;
						if (pmDataItem != null)
						{
							ReceiveNewValue(pmDataItem);
						}
					}
				}
			}
			else
			{
				NameValueList nvlMerge = new NameValueList(QualifiedPmId.Properties);
				foreach (string sKey in nvlSelectors.AllKeys)
				{
					nvlMerge[sKey] = nvlSelectors[sKey];
				}
				QualifiedPmId qpmId = new QualifiedPmId(PmId, nvlMerge);
				if (!qpmId.Equals(qualifiedPmId))
				{
					sValuesOld = null;
					qualifiedPmId = qpmId;
					qualifiedPmIdTmp = null;
				}
			}
		}

		public NameValueList GetSelectors()
		{
			return (QualifiedPmId.Properties);
		}

		private string[] sValuesOld = null;

		/// <summary>
		/// With auto text, the label comes from the Label property, selected by PmRowsOffset,
		/// falling back to PmId. Otherwise sNativeNotPmAutoText is used at run time and Text in
		/// design mode. Any exception keeps the text reached so far.
		/// </summary>
		public string GetLabelText()
		{
			string sLabel = "";
			if (PmAutoText)
			{
				sLabel = PmId;
				try
				{
					string sLabelTmp = GetProperty("Label");
					if (sLabelTmp != "")
					{
						sLabel = Parsing.getValFromTokenString(sLabelTmp, _PmRowsOffset);

						// Records the untranslated label in the writable Tlx databases with
						// category PmLabel before it is translated.
						SetTlTextAttribute(sLabel, "Category", "PmLabel");

						if (!DoNotTranslate)
						{
							sLabel = Translate(sLabel);
						}
					}
				}
				catch
				{
				}
			}
			else
			{
				if (!DesignMode)
				{
					sLabel = sNativeNotPmAutoText;

					try
					{
						SetTlTextAttribute(sLabel, "Category", "PmLabel");

						if (!DoNotTranslate)
						{
							sLabel = Translate(sLabel);
						}
						else
						{
							// With DoNotTranslate set, the current Text is returned instead of
							// sNativeNotPmAutoText.
							sLabel = Text;
						}
					}
					catch
					{
					}
				}
				else
				{
					sLabel = Text;
				}
			}
			return sLabel;
		}

		/// <summary>
		/// The description is recorded and translated only when a translate service is registered;
		/// otherwise the raw property value is returned.
		/// </summary>
		public string GetDescription()
		{
			string sDescription = GetProperty("Description");

			if (translateService != null)
			{
				SetTlTextAttribute(sDescription, "Category", "PmDescription");

				sDescription = Translate(sDescription);
			}

			return sDescription;
		}

		/// <summary>
		/// Sets the label unless FullSizeImage is on, then builds a tooltip from the description,
		/// the qualified id and the inherited AccessLevel. Errors in the tooltip step are ignored,
		/// and layout is resumed in every case.
		/// </summary>
		private void UpdateAppearence()
		{
			this.SuspendLayout();

			try
			{
				if (!FullSizeImage)
				{
					Text = GetLabelText();
				}

				try
				{
					string tooltipText = GetDescription();
					string accessLevel = pmNodeDataItem == null ? "" : pmNodeDataItem.GetPropertyInherited("AccessLevel");

					tooltipText = tooltipText + " \r\n" + "\r\n(PmId=" + QualifiedPmId + ")" + "\r\n(AccessLevel=" + accessLevel + ")";

					Form form = null;
					Control ctrlSearch = Parent;
					bool bFormFound = false;
					// Finds the nearest Form among the ancestors; a control with no Form above it
					// gets no tooltip.
					while (ctrlSearch != null && !bFormFound)
					{
						form = ctrlSearch as Form;
						if (form != null)
						{
							bFormFound = true;
						}
						else
						{
							ctrlSearch = ctrlSearch.Parent;
						}
					}
					if (form != null)
					{
						do
						{
							// GetFields without binding flags returns only public fields. Every
							// ToolTip found gets the text, and the last one is kept for Dispose.
							// If none is found, the search moves on to ParentForm.
							FieldInfo[] fields = form.GetType().GetFields();
							foreach (FieldInfo fi in fields)
							{
								object o = fi.GetValue(form);
								if (o is ToolTip)
								{
									toolTip = (ToolTip)o;
									toolTip.SetToolTip(this, tooltipText);
								}
							}
							if (toolTip == null)
							{
								form = form.ParentForm;
								if (form == null)
								{
									break;
								}
							}
						}
						while (toolTip == null);
					}
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				this.ResumeLayout();
			}
			StopWatches.Instance.LogTotalTime("PmControlBase.UpdateLayout");
		}

		/// <summary>
		/// Each paint rebuilds the label and tooltip, except during an init batch.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (initializeDepth <= 0)
			{
				UpdateAppearence();
			}
			base.OnPaint(e);
		}

		#region Components
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// After base disposal, the control leaves the shared listener table and its translate
		/// service and clears its tooltip, ignoring any exception.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);

			try
			{
				if (disposing)
				{
					if (pmDataView != null && QualifiedPmId != null)
					{
						RemovePmDataEventHandler(pmDataView, QualifiedPmId.PmId, PmData_FromPmDataView);
					}
					if (translateService != null)
					{
						translateService.RemoveTranslateClient(this);
					}
				}
				if (toolTip != null)
				{
					toolTip.SetToolTip(this, null);
				}
			}
			catch
			{
			}
		}


		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert 
		/// werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#endregion
	}
}
