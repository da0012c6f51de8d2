using System;
using System.ComponentModel;
using de.dordato.pm.core;
using de.dordato.util;
using de.dordato.interfaces;
using de.dordato.tl;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Describes a table over an indexed PM node for PmListView and PmEditListView: one row per
	/// selector value of Selector, one column per entry of PmIds.
	/// Example: Selector "User" and PmIds { "User.FullName", "User.AccessLevel" } give one row
	/// per user, with the values of "User[admin].FullName" and so on. A column PmId may end with
	/// ":n" to show the array element n of the item ("User.Keys:2"); without it, element 0 is
	/// shown. Selector may itself be qualified by the selector values of the nodes above it
	/// ("Recipe[A].Step").
	/// </summary>
	[ToolboxItem(true)]
	public class PmDataSelector : Component
	{
		#region Fields
		private string _PmDataViewName = "";
		private string _Selector = "";
		private string[] _PmIds = new string[0];
		private string[] _UserDefinedSelectorValues = null;
		#endregion

		#region Constructors
		public PmDataSelector(System.ComponentModel.IContainer container)
		{
			container.Add(this);
		}

		public PmDataSelector()
		{
		}
		#endregion

		#region Properties
		[Description("The symbolic name of the PmDataView to be used.")]
		[DefaultValue("")]
		public string PmDataViewName
		{
			get
			{
				return _PmDataViewName;
			}
			set
			{
				_PmDataViewName = (value == null) ? "" : value;
			}
		}

		[Description("The PmId of the indexed node whose selector values make the rows.")]
		[DefaultValue("")]
		public string Selector
		{
			get
			{
				return _Selector;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (!value.Equals(_Selector))
				{
					_Selector = value;
					OnSelectorChanged(EventArgs.Empty);
				}
			}
		}

		[Description("The PmIds of the columns, below the selector node. 'PmId:n' shows the array element n.")]
		public string[] PmIds
		{
			get
			{
				return _PmIds;
			}
			set
			{
				if (value == null)
				{
					value = new string[0];
				}
				// The lists compare the array they got before with this one by reference, so the
				// array is kept as it is given.
				if (value != _PmIds)
				{
					_PmIds = value;
					OnPmIdsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The rows in this order instead of all selector values, e.g. sorted or filtered by a
		/// list. Null shows all selector values of Selector again.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(null)]
		public string[] UserDefinedSelectorValues
		{
			get
			{
				return _UserDefinedSelectorValues;
			}
			set
			{
				if (value != _UserDefinedSelectorValues)
				{
					_UserDefinedSelectorValues = value;
					OnUserDefinedSelectorValuesChanged(EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Events
		public event EventHandler SelectorChanged;
		protected virtual void OnSelectorChanged(EventArgs e)
		{
			if (SelectorChanged != null)
				SelectorChanged(this, e);
		}

		public event EventHandler PmIdsChanged;
		protected virtual void OnPmIdsChanged(EventArgs e)
		{
			if (PmIdsChanged != null)
				PmIdsChanged(this, e);
		}

		public event EventHandler UserDefinedSelectorValuesChanged;
		protected virtual void OnUserDefinedSelectorValuesChanged(EventArgs e)
		{
			if (UserDefinedSelectorValuesChanged != null)
				UserDefinedSelectorValuesChanged(this, e);
		}
		#endregion

		#region Methods
		/// <summary>
		/// The selector values of the rows: UserDefinedSelectorValues if set, else all selector
		/// values of Selector in the view. Without a view or a Selector there are no rows. The
		/// caller gets its own array and may sort it.
		/// </summary>
		public string[] GetSelectorValues()
		{
			if (_UserDefinedSelectorValues != null)
			{
				return (string[]) _UserDefinedSelectorValues.Clone();
			}
			PmDataView pmDataView = GetPmDataView();
			if (pmDataView == null || _Selector == "")
			{
				return new string[0];
			}
			return pmDataView.GetSelectorValues(_Selector);
		}

		/// <summary>
		/// The values of one row, one per entry of PmIds. Values of nodes with "Items" are given
		/// as their (translated) item texts.
		/// </summary>
		public string[] GetData(string sSelectorValue)
		{
			return GetData(sSelectorValue, false);
		}

		/// <summary>
		/// The values of one row, one per entry of PmIds. With bRawValues the values are given as
		/// stored in the view; otherwise values of nodes with "Items" are given as their
		/// (translated) item texts. Without a view every value is "".
		/// </summary>
		public string[] GetData(string sSelectorValue, bool bRawValues)
		{
			string[] saValues = new string[_PmIds.Length];
			PmDataView pmDataView = GetPmDataView();
			if (pmDataView == null)
			{
				for (int i = 0; i < saValues.Length; i++)
				{
					saValues[i] = "";
				}
				return saValues;
			}

			// The selector value is added to the selector values Selector already carries.
			QualifiedPmId qpiSelector = new QualifiedPmId(_Selector + "[" + sSelectorValue + "]");
			TranslateService translateService = null;
			if (!bRawValues)
			{
				translateService = GetTranslateService(pmDataView);
			}
			for (int i = 0; i < _PmIds.Length; i++)
			{
				string sPmId = "";
				int nIdx = GetPmIdAndIndex(_PmIds[i], ref sPmId);
				string sValue = pmDataView.GetValue(QualifiedPmId.GetQualifiedPmId(sPmId, qpiSelector.Properties), nIdx);
				if (!bRawValues)
				{
					PmNodeDataItem pmNodeDataItem = pmDataView.GetPmNode(sPmId) as PmNodeDataItem;
					if (pmNodeDataItem != null && pmNodeDataItem.GetProperty("Items") != "")
					{
						sValue = PmConversion.ReplaceValueByItem(pmNodeDataItem, sValue, translateService);
					}
				}
				saValues[i] = sValue;
			}
			return saValues;
		}

		/// <summary>
		/// The position of sPmId in PmIds, or -1.
		/// </summary>
		public int GetColumnIndex(string sPmId)
		{
			return Array.IndexOf(_PmIds, sPmId);
		}

		/// <summary>
		/// The column headers: entry 0 for the selector column, then one per entry of PmIds. Each
		/// is the node's "Label" (for "PmId:n" the n-th label token), translated; without a label
		/// it is the PmId.
		/// </summary>
		public string[] GetColumnLabels()
		{
			string[] saLabels = new string[_PmIds.Length + 1];
			PmDataView pmDataView = GetPmDataView();
			TranslateService translateService = (pmDataView == null) ? null : GetTranslateService(pmDataView);

			saLabels[0] = GetLabel(pmDataView, translateService, new QualifiedPmId(_Selector).PmId, 0, _Selector);
			for (int i = 0; i < _PmIds.Length; i++)
			{
				string sPmId = "";
				int nIdx = GetPmIdAndIndex(_PmIds[i], ref sPmId);
				saLabels[i + 1] = GetLabel(pmDataView, translateService, sPmId, nIdx, sPmId);
			}
			return saLabels;
		}

		/// <summary>
		/// The PmId without a trailing ":n" array index: "User.Keys:2" gives "User.Keys".
		/// </summary>
		public string GetPmIdWithoutIndex(string sPmIdAndIndex)
		{
			string sPmId = "";
			GetPmIdAndIndex(sPmIdAndIndex, ref sPmId);
			return sPmId;
		}

		/// <summary>
		/// Splits "PmId:n" into the PmId (returned in sPmId) and the array index n (the return
		/// value). Without ":n" the index is 0.
		/// </summary>
		public int GetPmIdAndIndex(string sPmIdAndIndex, ref string sPmId)
		{
			int nColon = sPmIdAndIndex.IndexOf(":");
			if (nColon >= 0)
			{
				sPmId = sPmIdAndIndex.Substring(0, nColon);
				return PmConversion.ToInt(sPmIdAndIndex.Substring(nColon + 1));
			}
			sPmId = sPmIdAndIndex;
			return 0;
		}

		private PmDataView GetPmDataView()
		{
			return PmDataView.GetPmDataViewByName(_PmDataViewName);
		}

		private static TranslateService GetTranslateService(PmDataView pmDataView)
		{
			// The view's translate service, falling back to the default one.
			TranslateService translateService = null;
			if (pmDataView.TranslateServiceName != null)
			{
				translateService = TranslateServiceRegistry.Instance[pmDataView.TranslateServiceName];
			}
			if (translateService == null)
			{
				translateService = TranslateServiceRegistry.Instance.DefaultTranslateService;
			}
			return translateService;
		}

		private static string GetLabel(PmDataView pmDataView, TranslateService translateService, string sPmId, int nIdx, string sDefault)
		{
			PmNode pmNode = (pmDataView == null) ? null : pmDataView.GetPmNode(sPmId);
			if (pmNode == null)
			{
				return sDefault;
			}
			string sLabel = pmNode.GetProperty("Label");
			if (sLabel == "")
			{
				return sDefault;
			}
			sLabel = Parsing.getValFromTokenString(sLabel, nIdx);
			if (sLabel == null || sLabel == "")
			{
				return sDefault;
			}
			// Same conventions as the label of a PmControlBase.
			if (sLabel == "<empty>")
			{
				return "";
			}
			if (sLabel.StartsWith("DontTranslate:"))
			{
				return sLabel.Substring(14);
			}
			if (translateService != null)
			{
				return translateService.Translate(sLabel);
			}
			return sLabel;
		}
		#endregion
	}
}
