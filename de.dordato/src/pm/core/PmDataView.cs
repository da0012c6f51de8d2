/*
 * Keeps a private copy of a PmDataViewport's node tree and offers value access, selector-value
 * handling, transactions, loading and saving, unit systems and change notification on top of it.
 * One of the Init methods must run before anything else. Init deep-clones the viewport's root
 * node, copies every data item into the clone and registers a PmDataViewportClientImpl with the
 * viewport. Local writes go through SetValue. SetValue checks the value, updates the local item,
 * and then either buffers it in an open Transaction or hands it straight to the viewport. Changes
 * coming back from the viewport are matched to FilteringPmDataDistributors by walking up the
 * dot-separated PmId, and each matching distributor passes on only the items it is registered for.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

using de.dordato.util;
using de.dordato.winforms;


namespace de.dordato.pm.core
{
	/// <summary>
	/// Views can be registered by name in a static registry. DeInit, which Dispose calls, breaks
	/// the tree and releases the helpers, the viewport client and all distributors.
	/// </summary>
	[DebuggerDisplay("PmDataViewName={PmDataViewName}")]
	public class PmDataView :
		IDisposable
	{
		/// <summary>
		/// Converts between stored and display strings and checks values. DeInit sets it to null,
		/// so later conversions need a re-initialised view.
		/// </summary>
		protected PmConversion pmConversion;
		/// <summary>
		/// Per-selector index helpers, built lazily through the SelHlp indexer.
		/// </summary>
		private SelectorHelpers _SelHlp;

        /// <summary>
        /// The shared source of data. Each Init overload sets it before Init runs, and it is never
        /// replaced afterwards.
        /// </summary>
        private PmDataViewport pmDataViewport = null;
        /// <summary>
        /// Sequence number handed out by the viewport. Together with the viewport index it forms
        /// sPmDataViewId.
        /// </summary>
        private int nPmDataViewIndex = -1;
		protected string sPmDataViewId = null;
		/// <summary>
		/// Deep clone of the viewport's root node, made in Init. Every value lookup in this class
		/// starts here.
		/// </summary>
		protected PmNodeDataModel pmNodeRoot = null;
		protected string sPmDataViewName = "";
		private string sTranslateServiceName = "";

		protected string sUserName = "Unknown User";
		private int nAccessLevel = 0;
		/// <summary>
		/// Nesting depth of Load calls. IsLoading reports true while it is above zero.
		/// </summary>
		private int nLoadUpDownCnt = 0;
		/// <summary>
		/// Internal so that code outside this class can raise it. Nothing in this class changes it.
		/// </summary>
		internal bool bIsSynchronizing = false;
		private PmDataViewportClientImpl pmDataViewportClientImpl = null;
		protected bool bWriteAccessGranted = false;
		/// <summary>
		/// Stack of selector snapshots. Each PushSelectorValues call pairs with one
		/// PopSelectorValuesAndFireDeletedEvents call, so nested strip operations each compare
		/// against their own starting state.
		/// </summary>
		private Stack<Dictionary<string, SortedDictionary<string, string>>> PrevSelectorValues = new Stack<Dictionary<string, SortedDictionary<string, string>>>();

		/// <summary>
		/// Open transactions keyed by the PmId string passed to BeginTransaction. Every access
		/// happens under lock(this).
		/// </summary>
		private Dictionary<string, Transaction> htTransactionsByPmId = new Dictionary<string, Transaction>();

        /// <summary>
        /// Static, so one switch governs every PmDataView in the process. When it is set, reads
        /// return defaults and writes validate selectors instead of creating data items implicitly.
        /// </summary>
        private static bool _NoImpliciteCreationOfSelectorValues = false;
		/// <summary>
		/// Categories that LoadAll, SaveAll, IsAnyDirty and GetFirstDirtyPmNode skip. LoadExcept
		/// and ResetAll do not consult it.
		/// </summary>
		private StringCollection scExcludedCategories = new StringCollection();
		/// <summary>
		/// Maps a unit-system name to a Hashtable of Unit objects keyed by SIUnitID.
		/// </summary>
		private Hashtable htUnitTablesByUnitSystem = new Hashtable();
		/// <summary>
		/// Starts as "SI". GetCurrentUnit returns null unless units were added under this name.
		/// </summary>
		private string _CurrentUnitSystem = "SI";
		/// <summary>
		/// One distributor per qualified PmId string, shared by every handler registered for that
		/// exact string.
		/// </summary>
		protected readonly Hashtable htFilteringPmDataDistributors = new Hashtable();
		/// <summary>
		/// The same distributors grouped by bare PmId. Distribute uses this grouping for its prefix
		/// walk.
		/// </summary>
		private readonly Dictionary<string, List < FilteringPmDataDistributor >> htFilteringPmDataDistributorListsByPmId = new Dictionary<string, List<FilteringPmDataDistributor>>();
		/// <summary>
		/// Guards distributor creation and removal in AddPmDataEventHandler and
		/// RemovePmDataEventHandler.
		/// </summary>
		private readonly object lockFilteringPmDataDistributors = new object();
		/// <summary>
		/// Holders for string-argument deletion listeners, keyed by the exact PmId or qualified
		/// string they were registered for.
		/// </summary>
		protected Hashtable htPmIdSelectorValueDeletedSEA = new Hashtable();
        /// <summary>
        /// Holders for qualified-id deletion listeners. A key matches any deleted selector whose
        /// PmId or qualified string starts with it.
        /// </summary>
        protected Dictionary<string, PmIdSelectorValueDeletedQEA> htPmIdSelectorValueDeletedQEA = new Dictionary<string, PmIdSelectorValueDeletedQEA>();


        /// <summary>
        /// Static name registry used by PmDataViewName, GetPmDataViewByName and RemoveDataView.
        /// Only PmDataViewNames takes a lock on it.
        /// </summary>
        static Dictionary<string, PmDataView> htPmDataViewByName = new Dictionary<string, PmDataView>();

		/// <summary>
		/// Builds only the helper objects. The view holds no data until InitLocalOnly or an
		/// InitDistributed overload runs.
		/// </summary>
		public PmDataView() {
			pmConversion = new PmConversion(this);
			_SelHlp = new SelectorHelpers(this);
		}

		/// <summary>
		/// Removes the registry entry only when the name still maps to this instance, so another
		/// view that reused the name stays registered.
		/// </summary>
		public void Dispose() {
			if (sPmDataViewName != null && GetPmDataViewByName(sPmDataViewName) == this) {
				htPmDataViewByName.Remove(sPmDataViewName);
			}
			DeInit();
		}


		public event EventHandler DeInitializing;
		protected virtual void OnDeInitializing(EventArgs e) {
			if (DeInitializing != null)
				DeInitializing(this, e);
		}
		/// <summary>
		/// Raises DeInitializing first so listeners still see a complete view. After that it
		/// releases the tree, the conversion, the selector helpers, the viewport client and every
		/// distributor, and clears the name and the id.
		/// </summary>
		public virtual void DeInit() {
			OnDeInitializing(EventArgs.Empty);		
			if( RootPmNode != null) {
				RootPmNode.BreakBondings();
				pmNodeRoot = null;
			}
			if( PmConversion != null) {
				PmConversion.DeInit();
				pmConversion = null;
			}
			if( SelHlp != null) {
				SelHlp.DeInit();
				_SelHlp = null;
			}
			sPmDataViewName = null;
            if (pmDataViewportClientImpl != null) {
                pmDataViewport.RemovePmDataViewportClient(pmDataViewportClientImpl);
                pmDataViewportClientImpl = null;
            }
            foreach (List<FilteringPmDataDistributor> fpdds in htFilteringPmDataDistributorListsByPmId.Values) {
                foreach (FilteringPmDataDistributor fpdd in fpdds) {
                    fpdd.DeInit();
                }
                fpdds.Clear();
            }
            foreach (FilteringPmDataDistributor fpdd in htFilteringPmDataDistributors.Values) {
                fpdd.DeInit();
            }
            htFilteringPmDataDistributors.Clear();
            htFilteringPmDataDistributorListsByPmId.Clear();
			sPmDataViewId = null;

		}
		/// <summary>
		/// Needs pmDataViewport to be set already. The id takes the form
		/// "PmDataViewport[i].PmDataView[n]"; for example, viewport index 0 and view index 3 give
		/// "PmDataViewport[0].PmDataView[3]". The cast in the copy loop requires that every
		/// viewport item's PmId names a PmNodeDataItem in the cloned tree.
		/// </summary>
		protected virtual void Init() {
            nPmDataViewIndex = pmDataViewport.GetAndIncreasePmDataViewIndex();
            sPmDataViewId = @"PmDataViewport[" + pmDataViewport.GetPmDataViewportIndex() + "].PmDataView[" + nPmDataViewIndex + "]";
			pmNodeRoot = (PmNodeDataModel) pmDataViewport.GetPmNode("").CreateDeepClone();
			foreach(PmDataItem pmDataItem in pmDataViewport.GetAllPmDataItems("")) {
				((PmNodeDataItem) RootPmNode.GetChildNode(pmDataItem.PmId)).UpdatePmDataItem(pmDataItem);
			}
			pmDataViewportClientImpl = new PmDataViewportClientImpl(this);
			pmDataViewport.AddPmDataViewportClient(pmDataViewportClientImpl);
		}
		/// <summary>
		/// Creates a new viewport over the given manager, so nothing is shared with other views.
		/// </summary>
		public void InitLocalOnly(PmDataManager pmDataManager) {
			pmDataViewport = new PmDataViewport(pmDataManager);
			Init();
		}
		/// <summary>
		/// Tries to attach to an existing named viewport. If that lookup throws, the exception is
		/// logged and a new viewport is created with the given data model name.
		/// </summary>
		public void InitDistributed(PmFactory pmFactory, string sDataViewportName, string sDataModelName) {
			try {
				pmDataViewport = pmFactory.GetPmDataViewport(sDataViewportName);
			} catch(Exception e) {
				// The failed lookup is recorded rather than rethrown, so the method falls through
				// to creating the viewport.
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.InitDistributed.Exception: " + e.Message);
				pmDataViewport = pmFactory.CreatePmDataViewport(sDataViewportName, sDataModelName, "");
			}
			Init();
		}
		/// <summary>
		/// Attaches to a viewport the caller already holds, so several views can share it.
		/// </summary>
		public void InitDistributed(PmDataViewport pmDataViewport) {
			this.pmDataViewport = pmDataViewport;
			Init();
		}

		public SelectorHelpers SelHlp {
			get { return _SelHlp; }
		}
        /// <summary>gets the Id of this PmDataView</summary>
		public string PmDataViewId {
			get{return sPmDataViewId;}
		}

		/// <summary>
		/// Builds a new view over a cloned viewport and carries over the user, the access level,
		/// the unit tables and each category's current type. The name, excluded categories,
		/// handlers and current unit system are not copied.
		/// </summary>
		public virtual PmDataView GetIsolatedClone() {
			PmDataView pmDataView = new PmDataView();
			pmDataView.pmDataViewport = pmDataViewport.GetClone();
			pmDataView.Init();
			pmDataView.LogOnUser(sUserName, nAccessLevel);
			// Hashtable.Clone is shallow, so the Unit objects themselves stay shared between the
			// two views.
			foreach(string sUnitSystem in htUnitTablesByUnitSystem.Keys) {
				Hashtable htUnits = (Hashtable) htUnitTablesByUnitSystem[sUnitSystem];
				pmDataView.htUnitTablesByUnitSystem.Add(sUnitSystem, htUnits.Clone());
			}
            foreach(string sCategory in this.Categories)
            {
                pmDataView.SetCurrentType(sCategory, this.GetCurrentType(sCategory));
            }
			return pmDataView;
		}

		public event EventHandler AccessDenied;
		protected virtual void OnAccessDenied(EventArgs e) {
			if(AccessDenied != null)
				AccessDenied(this, e);
		}
		/// <summary>
		/// Only stores the name and level. Write access is requested separately, through
		/// RequestWriteAccess or RequestAccess.
		/// </summary>
		public void LogOnUser(string sUserName, int nAccessLevel) {
			this.sUserName = sUserName;
			this.nAccessLevel = nAccessLevel;
		}
		public int AccessLevel {
			get {
				return nAccessLevel;
			}
		}
		/// <summary>
		/// The viewport decides, based on the user name. The result is cached in
		/// bWriteAccessGranted, which RequestAccess and ReleaseWriteAccess depend on.
		/// </summary>
		public virtual bool RequestWriteAccess() {
			bWriteAccessGranted = pmDataViewport.RequestWriteAccess(sUserName);
			return bWriteAccessGranted;
		}
		/// <summary>
		/// Does nothing unless this view currently holds write access, so calling it twice releases
		/// only once.
		/// </summary>
		public virtual void ReleaseWriteAccess() {
			if(bWriteAccessGranted) {
				pmDataViewport.ReleaseWriteAccess();
				bWriteAccessGranted = false;
			}
		}
		public bool RequestAccess(int nLevel) {
			return RequestAccess(nLevel, true);
		}
		/// <summary>
		/// Returns true only when write access is held and nLevel does not exceed the logged-on
		/// level. For example, with level 2, a request for 3 fails and raises AccessDenied unless
		/// bFireIfAccessDenied is false. Write access obtained here stays held even when the level
		/// check fails.
		/// </summary>
		public bool RequestAccess(int nLevel, bool bFireIfAccessDenied) {
			if (!bWriteAccessGranted) {
				RequestWriteAccess();
			}
			if (bWriteAccessGranted && (nLevel <= nAccessLevel)) {
				return true;
			}
			if (bFireIfAccessDenied) {
				OnAccessDenied(EventArgs.Empty);
			}
			return false;
		}

		public static bool NoImpliciteCreationOfSelectorValues {
			get { return _NoImpliciteCreationOfSelectorValues; }
			set { _NoImpliciteCreationOfSelectorValues = value; }
		}

		/// <summary>
		/// Returns a copy of the names taken under the registry lock, so callers can iterate it
		/// while views register or unregister.
		/// </summary>
		public static string[] PmDataViewNames {
			get {
				lock(htPmDataViewByName) {
                    string[] sa = new string[htPmDataViewByName.Keys.Count];
                    htPmDataViewByName.Keys.CopyTo(sa, 0);
                    return sa;
				}
			}
		}
		/// <summary>
		/// Returns null for an unregistered name.
		/// </summary>
		public static PmDataView GetPmDataViewByName(string sPmDataViewName) {
			if (htPmDataViewByName.ContainsKey(sPmDataViewName)) {
				return htPmDataViewByName[sPmDataViewName];
			}
			return null;
		}
		public string PmDataViewName {
			get {
				return sPmDataViewName;
			}
			// If this instance is registered under its current name, the entry is removed and
			// DeInit runs on this view before the new name is stored. A null value leaves the view
			// unregistered.
			set {
				PmDataView pmDataView = GetPmDataViewByName(sPmDataViewName);
				if (pmDataView == this) {
					htPmDataViewByName.Remove(PmDataViewName);
					pmDataView.DeInit();
				}
				sPmDataViewName = value;
				if (sPmDataViewName != null) {
					htPmDataViewByName[sPmDataViewName] = this;
				}
			}
		}
		/// <summary>
		/// Unregisters the named view and runs DeInit on it. An unknown name is ignored.
		/// </summary>
		public static void RemoveDataView(string sPmDataViewName) {
			if (htPmDataViewByName.ContainsKey(sPmDataViewName)) {
				PmDataView rmPmDataView = GetPmDataViewByName(sPmDataViewName);
				htPmDataViewByName.Remove(sPmDataViewName);
				rmPmDataView.DeInit();
			}
		}

		public PmDataViewport PmDataViewport {
			get {
				return pmDataViewport;
			}
		}

		public string TranslateServiceName {
			get {
				return sTranslateServiceName;
			}
			set {
				sTranslateServiceName = value;
			}
		}

		public PmNodeDataModel RootPmNode {
			get {return pmNodeRoot;}
		}
		public PmConversion PmConversion {
			get {return pmConversion;}
		}

		/// <summary>
		/// True only while a Load call on this view is in progress.
		/// </summary>
		public virtual bool IsLoading() {
			return nLoadUpDownCnt > 0;
		}
		public bool IsSynchronizing {
			get { return bIsSynchronizing; }
		}

		/// <summary>
		/// Walks every node reachable from the root through PmNode.GetNextNode. It collects each
		/// distinct non-empty "Category" property, in the order first seen.
		/// </summary>
		public string[] Categories {
			get {
				List<string> myCategories = new List<string>();
				for(PmNode pmNode = RootPmNode; pmNode != null; pmNode = PmNode.GetNextNode(pmNode)) {
					string sCategory = pmNode.GetProperty("Category");
					if(!sCategory.Equals("")) {
						if(!myCategories.Contains(sCategory)) {
							myCategories.Add(sCategory);
						}
					}
				}
                return myCategories.ToArray();
			}
		}

        public virtual string[] GetTypes(string sCategory) {
			return pmDataViewport.GetTypes(sCategory);
		}

        public virtual string GetCurrentType(string sCategory) {
            string sType = pmDataViewport.GetType(sCategory);
            return sType;
        }
        public virtual void SetCurrentType(string sCategory, string sType) {
            pmDataViewport.SetType(sCategory, sType);
		}

        public virtual void DeleteType(string sCategory, string sType) {
            pmDataViewport.DeleteType(sCategory, sType);
        }

		public PmNode GetPmNode(string sPmId) {
			return RootPmNode.GetChildNode(sPmId);
		}

		/// <summary>
		/// Throws for an unknown PmId. A node with a DB table takes its values from the viewport's
		/// database; any other node takes them from the local tree, honouring the id's qualifiers.
		/// </summary>
		public virtual string[] GetSelectorValues(QualifiedPmId qPmId) {
			PmNode pmNode = RootPmNode.GetChildNode(qPmId.PmId);
			if (pmNode == null) {
				throw new ApplicationException("Unknown SelectorName '" + qPmId.ToString() + "' in call to PmDataView.GetSelectorValues().");
			}
			string sDbTable = pmNode.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
				return pmDataViewport.GetDbSelectorValues(sDbTable);
			}
			return RootPmNode.GetSelectorValues(qPmId);
		}
		public virtual string[] GetSelectorValues(string sSelectorName) {
			return GetSelectorValues(new QualifiedPmId(sSelectorName));
		}

		/// <summary>
		/// A DB-backed selector delegates the whole search to the viewport. Otherwise each value of
		/// the selector is tried: element 0 of sPmId's item under that value is matched against the
		/// regular expression. For example, if selector values 1 and 2 hold "abcd" and "xyz", the
		/// pattern "^ab" returns ["1"].
		/// </summary>
		public virtual string[] SearchSelectorsForValue(string sSelectorName, string sPmId, string sSearchPattern) {
			{
				PmNode pmNode = RootPmNode.GetChildNode(sSelectorName);
				if (pmNode == null) {
					throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataView.SearchSelectorsForValue().");
				}
				string sDbTable = pmNode.GetDbTable();
				if (sDbTable != null && sDbTable != "") {
					return pmDataViewport.SearchSelectorsForValue(sSelectorName, sPmId, sSearchPattern);
				}
			}
			// The cast requires sPmId to name a data item; a missing node throws instead.
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(sPmId);
			if (pmNodeDataItem == null) {
				throw new ApplicationException("PmId '" + sPmId + "' not found.");
			}

			List<string> selectorValues = new List<string>();
			string[] asSelectorValues = GetSelectorValues(sSelectorName);

            NameValueList nvlSelectors = new NameValueList();
			foreach(string sSelectorValue in asSelectorValues) {
				nvlSelectors[sSelectorName] = sSelectorValue;
				// GetOrCreatePmDataItem can add an item for every selector value it visits, so a
				// search may enlarge the local tree.
				PmDataItem pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(nvlSelectors);
				string sValue = pmDataItem.GetValue(0);
				if (Regex.IsMatch(sValue, sSearchPattern)) {
					selectorValues.Add(sSelectorValue);
				}
			}
			return selectorValues.ToArray();
		}

		/// <summary>
		/// The qualified id carries the new value under its own PmId, so UpdateSelectors refreshes
		/// the local selector lists for exactly that value after the viewport has created it.
		/// </summary>
		public virtual void CreateSelectorValue(string sSelectorName, string sSelectorValue) {
			QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sSelectorName);
			qualifiedSelectorName.Properties[qualifiedSelectorName.PmId] = sSelectorValue;

			pmDataViewport.CreateSelectorValue(sSelectorName, sSelectorValue);
			RootPmNode.UpdateSelectors(qualifiedSelectorName);
		}

		/// <summary>
		/// Lets the viewport choose the new value, then refreshes local selectors for the
		/// unqualified selector name.
		/// </summary>
		public virtual void CreateSelectorValue(string sSelectorName) {
			QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sSelectorName);
			pmDataViewport.CreateSelectorValue(sSelectorName);
			RootPmNode.UpdateSelectors(qualifiedSelectorName);
		}

		/// <summary>
		/// Forwards the delete only when the value is currently listed, so unknown values cause no
		/// viewport call.
		/// </summary>
		public virtual void DeleteSelectorValue(string sSelectorName, string sSelectorValue) {
			List<string> selectorValues = new List<string>(GetSelectorValues(sSelectorName));
			if (selectorValues.Contains(sSelectorValue)) {
				pmDataViewport.DeleteSelectorValue(sSelectorName, sSelectorValue);
			}
		}
		/// <summary>
		/// Deletes each value from a snapshot taken before the loop and returns how many there
		/// were; for example, 3 listed values return 3.
		/// </summary>
		public virtual int DeleteAllSelectorValues(String sSelectorName) {
			string[] selectorValues = GetSelectorValues(sSelectorName);
			foreach (string sSelectorValue in selectorValues) {
				pmDataViewport.DeleteSelectorValue(sSelectorName, sSelectorValue);
			}
			return selectorValues.Length;
		}

		public virtual void StripSelectorValues(string sSelectorName) {
			pmDataViewport.StripSelectorValues(sSelectorName);
		}

		public virtual void RenameSelectorValue(string sSelectorName, string sSourceSelectorValue, string sDestSelectorValue) {
			pmDataViewport.RenameSelectorValue(sSelectorName, sSourceSelectorValue, sDestSelectorValue);
		}

		public virtual void CopySelectorValue(string sSelectorName, string sSourceSelectorValue, string sDestSelectorValue) {
			pmDataViewport.CopySelectorValue(sSelectorName, sSourceSelectorValue, sDestSelectorValue);
		}
		public virtual void CopySelectorValues(string sSourceSelectorName, string sDestSelectorName, string[] saSelectorValues) {
			pmDataViewport.CopySelectorValues(sSourceSelectorName, sDestSelectorName, saSelectorValues);
		}
        /// <summary>
        /// Stores the item in the first open transaction whose key is a string prefix of the item's
        /// PmId or qualified id, and returns true. The match is plain StartsWith, so key "A" also
        /// matches "AB". Items are keyed by qualified id, so a later item for the same id replaces
        /// an earlier one.
        /// </summary>
        public bool AddPmDataItemsToTransaction(PmDataItem pmDataItem) {
            string sPmId = pmDataItem.PmId;
            string sQualifiedPmId = pmDataItem.QualifiedPmId.ToString();
            lock (this) {
                foreach (string sTransactionPmId in htTransactionsByPmId.Keys) {
                    if (sPmId.StartsWith(sTransactionPmId) || sQualifiedPmId.StartsWith(sTransactionPmId)) {
                        Transaction transaction = htTransactionsByPmId[sTransactionPmId];
                        transaction.PmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
                        return true;
                    }
                }
            }
			return false;
		}

		/// <summary>
		/// Updates only the local tree and fires deletion events; the viewport is not called.
		/// </summary>
		public void LocalDeleteSelectorValue(string sSelectorName, string sSelectorValue) {
			QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sSelectorName);
			DeleteSelectorValueRecursively(qualifiedSelectorName, sSelectorValue);
		}

        /// <summary>
        /// Depth-first: data items below the selector drop the value, and nested nodes are visited
        /// with the qualifiers accumulated so far. Only after all children are done is the value
        /// removed from the root's selector list and the deletion event fired, so nested indexed
        /// selectors report their deletions before the parent does.
        /// </summary>
        private void DeleteSelectorValueRecursively(QualifiedPmId qualifiedSelectorName, string sSelectorValue) {
			PmNode pmNode = RootPmNode.GetChildNode(qualifiedSelectorName.PmId);
			// A null sSelectorValue means every value, so the selector itself is then not added to
			// the qualifiers.
			NameValueList nvlProperties = new NameValueList(qualifiedSelectorName.Properties);
			if (sSelectorValue != null) {
				nvlProperties[qualifiedSelectorName.PmId] = sSelectorValue;
			}
			QualifiedPmId currentQualifiedSelectorName = new QualifiedPmId(qualifiedSelectorName.PmId, nvlProperties);
			foreach(PmNode subPmNode in pmNode.GetChildNodes()) {
				PmNodeDataItem subPmNodeDataItem = subPmNode as PmNodeDataItem;
				if (subPmNodeDataItem != null) {
					// Data items are keyed by the qualified selector name, which includes any
					// outer qualifiers.
					subPmNodeDataItem.DeleteSelectorValue(qualifiedSelectorName.ToString(), sSelectorValue);
				} else {
					QualifiedPmId subPmId = new QualifiedPmId(subPmNode.PmId, currentQualifiedSelectorName.Properties);
					// An indexed child is a nested selector. Each of its values under the current
					// qualification is deleted in turn, and when it has none it is visited once
					// with null so its children are still cleaned.
					if(subPmNode.GetProperty("Indexed") == "true") {
						string[] asSelectorValues = GetSelectorValues(subPmId);
						if (asSelectorValues.Length == 0) {
							DeleteSelectorValueRecursively(subPmId, null);
						} else {
							foreach (string sMySelectorValue in asSelectorValues) {
								DeleteSelectorValueRecursively(subPmId, sMySelectorValue);
							}
						}
					} else {
						// Non-indexed child nodes only group other nodes, so recursion continues
						// with the same qualifiers and no value of their own.
						DeleteSelectorValueRecursively(subPmId, null);
					}
				}
			}
            // Only indexed nodes own selector values. Null or empty values, which come from the
            // group and no-value recursions, fire nothing.
            if (pmNode.GetProperty("Indexed") == "true") {
				if (sSelectorValue != null && sSelectorValue != "") {
					RootPmNode.RemoveSelectorValue(qualifiedSelectorName.ToString(), sSelectorValue);
					FireSelectorValueDeletedEvent(qualifiedSelectorName.ToString(), sSelectorValue);
				}
			}
		}

		/// <summary>
		/// Listeners of the first kind are looked up by the bare PmId and, when qualifiers exist,
		/// also by the full qualified string. Listeners of the second kind match by prefix and
		/// receive the deleted value placed into the qualifiers.
		/// </summary>
		private void FireSelectorValueDeletedEvent(string sQualifiedSelectorName, string sSelectorValue) {
			QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sQualifiedSelectorName);
			PmNode pmNodeSelector = RootPmNode.GetChildNode(qualifiedSelectorName.PmId);
            PmIdSelectorValueDeletedSEA pmIdSelectorValueDeletedSEA = (PmIdSelectorValueDeletedSEA)htPmIdSelectorValueDeletedSEA[qualifiedSelectorName.PmId];
            if (pmIdSelectorValueDeletedSEA != null) {
                pmIdSelectorValueDeletedSEA.OnSelectorValueDeleted(new StringEventArgs(sSelectorValue));
			 }
			// Skips the second lookup when the id has no qualifiers, so the same listener is not
			// notified twice.
			if (qualifiedSelectorName.PmId != qualifiedSelectorName.ToString()) {
                pmIdSelectorValueDeletedSEA = (PmIdSelectorValueDeletedSEA)htPmIdSelectorValueDeletedSEA[qualifiedSelectorName.ToString()];
                if (pmIdSelectorValueDeletedSEA != null) {
                    pmIdSelectorValueDeletedSEA.OnSelectorValueDeleted(new StringEventArgs(sSelectorValue));
                }
			 }

            // Matches are gathered first and fired afterwards, so handlers that change
            // htPmIdSelectorValueDeletedQEA do not disturb the loop over its keys.
            Dictionary<QualifiedPmId, List<string>> htsEventListenerIds = new Dictionary<QualifiedPmId, List<string>>();

            // For example, a listener registered for "A" matches a deleted selector "A.Sel", and
            // its event carries "A.Sel" qualified with that selector equal to the deleted value.
            foreach (string sEventListenerId in htPmIdSelectorValueDeletedQEA.Keys) {
                if (qualifiedSelectorName.PmId.StartsWith(sEventListenerId)
                    || qualifiedSelectorName.ToString().StartsWith(sEventListenerId)) {
                    NameValueList nvlProperties = new NameValueList(qualifiedSelectorName.Properties);
                    nvlProperties.PutProperty(qualifiedSelectorName.PmId, sSelectorValue);
                    QualifiedPmId cqid = new QualifiedPmId(qualifiedSelectorName.PmId, nvlProperties);
                    if (!htsEventListenerIds.ContainsKey(cqid)) {
                        htsEventListenerIds[cqid] = new List<string>();
                    }
                    htsEventListenerIds[cqid].Add(sEventListenerId);
                }
            }
            // Each listener is looked up again by key, and keys removed in the meantime are
            // skipped.
            foreach (QualifiedPmId cqid in htsEventListenerIds.Keys) {
                foreach (string selectorValueDeletedQEAKey in htsEventListenerIds[cqid]) {
                    PmIdSelectorValueDeletedQEA selectorValueDeletedQEA = null;
                    htPmIdSelectorValueDeletedQEA.TryGetValue(selectorValueDeletedQEAKey, out selectorValueDeletedQEA);
                    if (selectorValueDeletedQEA != null) {
                        selectorValueDeletedQEA.OnSelectorValueDeleted(new QualifiedPmIdEventArgs(cqid));
                    }
                }
            }
		}
		/// <summary>
		/// Starts at the selector node and keeps going while the walk stays inside its subtree.
		/// Every data item found is removed, including one on the selector node itself. The
		/// selector node must exist.
		/// </summary>
		public void LocalStripSelectorValues(string sSelectorName) {
			PushSelectorValues();
			PmNode pmNodeSelector = RootPmNode.GetChildNode(sSelectorName);
			PmNode pmNode = pmNodeSelector;
			// A do-while loop, so the selector node is handled even when it is the last node of
			// the walk.
			do {
				if(pmNode is PmNodeDataItem) {
					((PmNodeDataItem) pmNode).RemovePmDataItems();
				}
				pmNode = PmNode.GetNextNode(pmNode);
			} while(pmNode != null && pmNodeSelector.IsParentOf(pmNode));
			PopSelectorValuesAndFireDeletedEvents();
		}
		/// <summary>
		/// Removes the given category's subtree from the local tree and refreshes selector lists.
		/// The snapshot comparison then fires an event for every selector value that vanished.
		/// </summary>
		public void LocalStripSubTree(string sCategory) {
			PushSelectorValues();
			PmNode.StripSubTree(RootPmNode, sCategory);
			RootPmNode.RefreshSelectors();
			PopSelectorValuesAndFireDeletedEvents();
		}
		/// <summary>
		/// Records every current selector value as a key of a SortedDictionary; the values are
		/// empty strings. Pushing onto a stack lets strip operations nest.
		/// </summary>
		private void PushSelectorValues() {
			Dictionary<string, SortedDictionary<string, string>> htSelectors = new Dictionary<string, SortedDictionary<string, string>>();
			foreach (string sSelectorName in RootPmNode.GetSelectors()) {
                SortedDictionary<string, string> sdSelectorValues;
				if (!htSelectors.TryGetValue(sSelectorName, out sdSelectorValues)) {
					// The assignment chain stores the new dictionary and keeps a reference to it
					// for the inner loop.
					sdSelectorValues = htSelectors[sSelectorName] = new SortedDictionary<string, string>();
				}
				foreach (string sSelectorValue in RootPmNode.GetSelectorValues(sSelectorName)) {
					sdSelectorValues[sSelectorValue] = "";
				}
			}
			PrevSelectorValues.Push(htSelectors);
		}
		/// <summary>
		/// Values still present are removed from the popped snapshot, and whatever remains is
		/// reported as deleted. For example, a snapshot {1, 2, 3} with only 1 left fires for 2 and
		/// 3. A selector that vanished entirely fires for all of its old values, because only
		/// current selectors are cleared.
		/// </summary>
		private void PopSelectorValuesAndFireDeletedEvents() {
			Dictionary<string, SortedDictionary<string, string>> htSelectors = PrevSelectorValues.Pop();
			foreach (string sSelectorName in RootPmNode.GetSelectors()) {
				foreach (string sSelectorValue in RootPmNode.GetSelectorValues(sSelectorName)) {
                    SortedDictionary<string, string> sdSelectorValues;
					if (htSelectors.TryGetValue(sSelectorName, out sdSelectorValues)) {
						if (sdSelectorValues.ContainsKey(sSelectorValue)) {
							sdSelectorValues.Remove(sSelectorValue);
						}
					}
				}
			}
			// Each leftover value is passed through the same event routing as
			// LocalDeleteSelectorValue.
			foreach (string sSelectorName in htSelectors.Keys) {
				foreach (string sSelectorValue in htSelectors[sSelectorName].Keys) {
					QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sSelectorName);
					FireSelectorValueDeletedEvent(qualifiedSelectorName.ToString(), sSelectorValue);
				}
			}
			
		}
		public event StringEventHandler BeforeLoad;
		protected virtual void OnBeforeLoad(StringEventArgs e) {
						WinFormUtils.FireEventSynchronized(BeforeLoad, this, e);
		}
		/// <summary>
		/// Internal entry point so code outside this class can raise BeforeLoad.
		/// </summary>
		internal void FireBeforeLoad(StringEventArgs e) {
			OnBeforeLoad(e);
		}
        public event PmDataEventHandler PmDataBeforeDistribution;
		protected virtual void OnPmDataBeforeDistribution(PmDataEventArgs e) {
						WinFormUtils.FireEventSynchronized(PmDataBeforeDistribution, this, e);
		}
		/// <summary>
		/// Copies incoming viewport items into the local tree without raising any events. The cast
		/// requires each item's PmId to name a data-item node.
		/// </summary>
		public void PmData_FromPmDataViewport_SetSilently(object sender, PmDataEventArgs e) {
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataView(" + sPmDataViewName + ").PmData_FromPmDataViewport.UpdatePmDataItem");
			foreach(PmDataItem pmDataItem in e.PmDataItems) {
				PmNodeDataItem pmNodeDataItemClone = (PmNodeDataItem) GetPmNode(pmDataItem.PmId);
				pmNodeDataItemClone.UpdatePmDataItem(pmDataItem);
			}
		}

		/// <summary>
		/// Collects the distributors first, without duplicates, then raises
		/// PmDataBeforeDistribution, then lets each distributor filter and forward the items.
		/// Before-distribution listeners therefore always run ahead of filtered handlers.
		/// </summary>
		public void PmData_FromPmDataViewport_Distribute(object sender, PmDataEventArgs e) {
            List<FilteringPmDataDistributor> filteringPmDataDistributors = new List<FilteringPmDataDistributor>();
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataView(" + sPmDataViewName + ").PmData_FromPmDataViewport.CollectFilteredPmIds");
			foreach(PmDataItem pmDataItem in e.PmDataItems) {
				String sPmId = pmDataItem.PmId;
				bool bBreak = false;
				// Walks up the PmId one dot-segment at a time and checks each prefix. "A.B.C"
				// checks "A.B.C", "A.B", "A" and finally "", so distributors registered for the
				// root receive every change.
				do {
                    List<FilteringPmDataDistributor> distributorsForPmId;
					if (htFilteringPmDataDistributorListsByPmId.TryGetValue(sPmId, out distributorsForPmId)) {
						foreach(FilteringPmDataDistributor filteringPmDataDistributor in distributorsForPmId) {
							if(!filteringPmDataDistributors.Contains(filteringPmDataDistributor))
								filteringPmDataDistributors.Add(filteringPmDataDistributor);
						}
					}
					// After "" has been checked the loop stops; without this test the empty id
					// would be revisited forever.
					if(sPmId != "") {
						int nLastDotIndex = sPmId.LastIndexOf(".");
						if(nLastDotIndex >= 0) {
							sPmId = sPmId.Substring(0, nLastDotIndex);
						} else {
							sPmId = "";
						}
					} else {
						bBreak = true;
					}
				} while(!bBreak);
				
			}
			OnPmDataBeforeDistribution(e);
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataView(" + sPmDataViewName + ").PmData_FromPmDataViewport.FireFilteredEvents.Begin");
			// Each distributor forwards only its own matches and stays silent when none of the
			// items match.
			foreach(FilteringPmDataDistributor filteringPmDataDistributor in filteringPmDataDistributors) {
				filteringPmDataDistributor.PmData_FromPmDataViewport(sender, e);
			}
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataView(" + sPmDataViewName + ").PmData_FromPmDataViewport.FireFilteredEvents.End");
		}
		public virtual string[] GetSelectors() {
            return RootPmNode.GetSelectors();
		}
		public virtual bool IsLoaded(string sCategory) {
			return pmDataViewport.IsLoaded(sCategory);
		}
		public virtual PmNodeDataItem GetFirstDirtyPmNode(string sCategory) {
			return pmDataViewport.GetFirstDirtyPmNode(sCategory);
		}
		/// <summary>
		/// Checks categories in Categories order, skips excluded ones and returns the first dirty
		/// node found, or null when none is dirty.
		/// </summary>
		public virtual PmNodeDataItem GetFirstDirtyPmNode() {
			foreach(string sCategory in Categories) {
				if(!scExcludedCategories.Contains(sCategory)) {
					PmNodeDataItem pmNodeDataItem = pmDataViewport.GetFirstDirtyPmNode(sCategory);
					if(pmNodeDataItem != null) {
						return pmNodeDataItem;
					}
				}
			}
			return null;
		}
		public virtual bool IsDirty(string sCategory) {
			return pmDataViewport.IsDirty(sCategory);
		}
		/// <summary>
		/// Excluded categories are skipped, but object DB tables are always checked afterwards.
		/// </summary>
		public virtual bool IsAnyDirty() {
			foreach(string sCategory in Categories) {
				if(!scExcludedCategories.Contains(sCategory)) {
					if(pmDataViewport.IsDirty(sCategory)) {
						return true;
					}
				}
			}
			if(pmDataViewport.IsAnyObjectDbDirty()) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Transactions nest by counter per PmId. Only the outermost call, the one that takes the
		/// counter to 1, opens a database transaction, and only for a node with a DB table. The
		/// node must exist.
		/// </summary>
		public virtual void BeginTransaction(string sPmId) {
            Transaction transaction = null;
            lock (this) {
                if (!htTransactionsByPmId.TryGetValue(sPmId, out transaction)) {
                    htTransactionsByPmId[sPmId] = transaction = new Transaction();
                }
                transaction.UpDownCounter++;
            }
			// The counter is read outside the lock, after the increment made inside it.
			if (transaction.UpDownCounter == 1) {
                PmNode pmNode = RootPmNode.GetChildNode(sPmId);
				string sDbTable = pmNode.GetDbTable();
				if (sDbTable != null && sDbTable != "") {
					pmDataViewport.BeginDbTransaction(sDbTable);
				}
			}
		}

		/// <summary>
		/// Throws NotSupportedException for DB-backed nodes. Otherwise it returns a copy of the
		/// items collected so far, or an empty array when no transaction is open.
		/// </summary>
		public virtual PmDataItem[] GetPmDataItemsInTransaction(string sPmId) {
            PmNode pmNode = RootPmNode.GetChildNode(sPmId);
			string sDbTable = pmNode.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
				throw new NotSupportedException();
			}
            Transaction transaction = null;
            lock (this) {
                if (htTransactionsByPmId.TryGetValue(sPmId, out transaction)) {
                    List<PmDataItem> pmDataItems = new List<PmDataItem>(transaction.PmDataItems.Values);
                    return pmDataItems.ToArray();
                }
            }
            return new PmDataItem[0];
		}

		/// <summary>
		/// Lowers the nesting counter. Only the commit that reaches zero removes the transaction
		/// and does the work: a DB commit, or one combined event to the viewport holding every
		/// collected item. A commit with no open transaction does nothing.
		/// </summary>
		public virtual void CommitTransaction(string sPmId) {
            Transaction transaction = null;
            lock (this) {
                if (htTransactionsByPmId.TryGetValue(sPmId, out transaction)) {
                    if (transaction.UpDownCounter > 0) {
                        transaction.UpDownCounter--;
                        if (transaction.UpDownCounter == 0) {
                            htTransactionsByPmId.Remove(sPmId);
                        }
                    }
                }
            }
			// transaction is non-null here only if it was found. A zero counter means it was just
			// closed, because closed transactions are removed from the map.
			if (transaction != null && transaction.UpDownCounter == 0) {
                PmNode pmNode = RootPmNode.GetChildNode(sPmId);
				string sDbTable = pmNode.GetDbTable();
				if (sDbTable != null && sDbTable != "") {
					pmDataViewport.CommitDbTransaction(sDbTable);
				} else {
					// An empty item list sends nothing, so a transaction with no changes produces
					// no event.
					List<PmDataItem> pmDataItems = new List<PmDataItem>(transaction.PmDataItems.Values);
					PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems.ToArray());
					if(pmDataEventArgs.PmDataItems.Length > 0)
						pmDataViewport.PmData_FromPmDataView(this, pmDataEventArgs);
				}
			}
		}

		/// <summary>
		/// Drops the transaction whatever its nesting depth. For a non-DB node it sends the
		/// viewport's own current items for each touched qualified id, not the locally changed
		/// ones.
		/// </summary>
		public virtual void CancelTransaction(string sPmId) {
            PmNode pmNode = RootPmNode.GetChildNode(sPmId);
			string sDbTable = pmNode.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
				lock (this) {
					htTransactionsByPmId.Remove(sPmId);
				}
				pmDataViewport.CancelDbTransaction(sDbTable);
			} else {
                Transaction transaction = null;
                lock (this) {
                    if (htTransactionsByPmId.TryGetValue(sPmId, out transaction)) {
                        htTransactionsByPmId.Remove(sPmId);
                    }
                }
				if (transaction != null) {
					List<PmDataItem> pmDataItems = new List<PmDataItem>();
					foreach (PmDataItem pmDataItemInTransaction in transaction.PmDataItems.Values) {
                        // The viewport's node is queried here, not the local clone.
                        PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmDataViewport.GetPmNode(pmDataItemInTransaction.PmId);
                        PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(pmDataItemInTransaction.QualifiedPmId.ToString());
						pmDataItems.Add(pmDataItem);
					}
					if (pmDataItems.Count > 0){
						PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems.ToArray());
						pmDataViewport.PmData_FromPmDataView(this, pmDataEventArgs);
					}
				}
			}
		}

		/// <summary>
		/// When no item exists for the qualified id, GetValues runs first so the item can be
		/// created or filled under the same rules as other reads. The raw value is then formatted
		/// with the node's properties.
		/// </summary>
		public virtual string GetDisplayValue(QualifiedPmId qualifiedPmId, int nIdx) {
            PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)RootPmNode.GetChildNode(qualifiedPmId.PmId);
			if(pmNodeDataItem == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + qualifiedPmId.ToString() + "' not found.");
			}
			PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(qualifiedPmId.ToString());
			if (pmDataItem == null) {
				GetValues(qualifiedPmId.ToString());
				pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
			}
            string sValue = pmDataItem.GetValue(nIdx);
            // pmConversion is used directly, so this call needs a view that has not been through
            // DeInit.
            string sDisplayValue = pmConversion.ToFormattedString(sValue, nIdx, pmNodeDataItem.GetProperties());
            return sDisplayValue;
		}
		public virtual string GetDisplayValue(string sQualifiedPmId, int nIdx) {
			return GetDisplayValue(new QualifiedPmId(sQualifiedPmId), nIdx);
		}

		/// <summary>
		/// Converts the display text to the stored form and writes it through SetValue. Any
		/// exception on that path, including one from SetValue, is logged and rethrown as a
		/// FormatException wrapping the cause.
		/// </summary>
		public virtual void SetDisplayValue(QualifiedPmId qualifiedPmId, int nIdx, string sDisplayValue) {
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(qualifiedPmId.PmId);
			if(pmNodeDataItem == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + qualifiedPmId.ToString() + "' not found.");
			}
			try {
				string sValue = pmConversion.FromFormattedString(sDisplayValue, nIdx, pmNodeDataItem.GetProperties());
				SetValue(qualifiedPmId.ToString(), nIdx, sValue);
			} catch(Exception e) {
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.SetDisplayValue.Exception: " + e.Message);
				throw new FormatException("DisplayValue '" + sDisplayValue + "' has wrong format.", e);
			}
		}

		public virtual void SetDisplayValue(string sQualifiedPmId, int nIdx, string sDisplayValue) {
			SetDisplayValue(new QualifiedPmId(sQualifiedPmId), nIdx, sDisplayValue);
		}

		/// <summary>
		/// DB-backed nodes read from the viewport's database using the first qualifier as the
		/// selector and fall back to the local item when the database returns null. Other nodes
		/// read the local item.
		/// </summary>
		public virtual string GetValue(string sQualifiedPmId, int nIdx) {
			QualifiedPmId qualifiedPmId = new QualifiedPmId(sQualifiedPmId);
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(qualifiedPmId.PmId);
			if(pmNodeDataItem == null) {
				throw new ApplicationException("PmId '" + sQualifiedPmId + "' not found.");
			}
			
			string sDbTable = pmNodeDataItem.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
 				// Properties[0] is the first qualifier's value; DB-backed ids are expected to
 				// carry one.
 				string sSelectorName = qualifiedPmId.Properties[0];
 				string sValue = pmDataViewport.GetDbValue(sDbTable, qualifiedPmId.PmId, sSelectorName, nIdx);
				if(sValue == null) {
					return pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties).GetValue(nIdx);
				} else {
					return sValue;
				}
 			} else {
				PmDataItem pmDataItem;
				// With implicit creation switched off, a missing item yields element nIdx of the
				// node's "DefVal" token string and nothing is created.
				if (NoImpliciteCreationOfSelectorValues) {
					pmDataItem = pmNodeDataItem.GetPmDataItem(sQualifiedPmId);
					if (pmDataItem == null) {
						return Parsing.getValFromTokenString(pmNodeDataItem.GetProperty("DefVal"), nIdx); // Standard Value
					}
				} else {
					pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
				}
				string sValue = pmDataItem.GetValue(nIdx);
				return sValue;
 			}
		}
		/// <summary>
		/// Validates the value first. DB-backed nodes write to the database, mirror the value into
		/// the local item and notify the viewport. Other nodes change the local item only when the
		/// value differs, and then either buffer it in an open transaction or notify the viewport.
		/// Failures surface as FormatException.
		/// </summary>
		public virtual void SetValue(string sQualifiedPmId, int nIdx, string sValue) {
			QualifiedPmId qualifiedPmId = new QualifiedPmId(sQualifiedPmId);
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(qualifiedPmId.PmId);
			if(pmNodeDataItem == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + qualifiedPmId.ToString() + "' not found.");
			}
			
			string sDbTable = pmNodeDataItem.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
				try {
					PmConversion.CheckValue(sValue, nIdx, pmNodeDataItem.GetProperties());
                    string sSelectorName = qualifiedPmId.Properties[0];
					pmDataViewport.SetDbValue(sDbTable, qualifiedPmId.PmId, sSelectorName, nIdx, sValue);
					// The local copy is updated after the database write so that the event sent to
					// the viewport carries the new value.
					PmDataItem pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
					pmDataItem.SetValue(nIdx, sValue);
					PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItem);
					pmDataViewport.PmData_FromPmDataView(this, pmDataEventArgs);
				} catch(Exception e) {
					PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.SetValue1.Exception: " + e.Message);
					throw new FormatException("Value '" + sValue + "' has wrong format.", e);
				}
			} else {
				PmDataEventArgs pmDataEventArgs = null;
				try {
					PmConversion.CheckValue(sValue, nIdx, pmNodeDataItem.GetProperties());
					PmDataItem pmDataItem;
					// A missing item is created only when every selector in the id, shortest
					// first, names an existing value. A selector whose node has an "ArraySize"
					// property is exempt. For example, writing to selector value 5 when only 1 and
					// 2 exist throws unless that selector node has ArraySize.
					if (NoImpliciteCreationOfSelectorValues) {
						pmDataItem = pmNodeDataItem.GetPmDataItem(sQualifiedPmId);
						if (pmDataItem == null) {
                            // Incomplete qualification skips the loop, so the ApplicationException
                            // below is thrown; the outer catch wraps it in a FormatException.
                            bool bQualificationComplete = GetPmNode(qualifiedPmId.PmId).IsQualifiedPmIdComplete(qualifiedPmId);
                            string[] asSelectorsSortedByLength = qualifiedPmId.GetSelectorsSortedByLength();
                            string sCurrentSelectorValue = "";
                            for (int n = 0; n < asSelectorsSortedByLength.Length && bQualificationComplete; n++) {
                                string subPmId = asSelectorsSortedByLength[n];
                                QualifiedPmId subQualifiedPmId = new QualifiedPmId(subPmId, qualifiedPmId.Properties);
                                string[] selectorValues = GetSelectorValues(subQualifiedPmId);
                                sCurrentSelectorValue = qualifiedPmId.Properties.GetProperty(subPmId, "");
                                if (!Utils.StringArrayContains(selectorValues,
                                                               sCurrentSelectorValue)) {
                                    PmNode subPmNode = RootPmNode.GetChildNode(subQualifiedPmId.PmId);
                                    string sArraySize = subPmNode.GetProperties().GetProperty("ArraySize", null);
                                    if (sArraySize == null) {
                                        bQualificationComplete = false;
                                    }
                                }
                            }
                            if (bQualificationComplete) {
                                pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
                            } else {
								throw new ApplicationException("Selector value does not exist in '" + qualifiedPmId.ToString() + "'.");
							}
						}
					} else {
						pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
					}
					// The value is compared with != on strings, so writing the current value again
					// changes nothing and sends no event.
					string sOldValue = pmDataItem.GetValue(nIdx);
					if(sValue != sOldValue) {
						pmDataItem.SetValue(nIdx, sValue);
						String sPmId = qualifiedPmId.PmId;
						String sQualifiedPmIdString = qualifiedPmId.ToString();
						// If several open transaction keys are prefixes of the id, the one
						// enumerated last is used.
						lock(this) {
                            Transaction transaction = null;
							foreach(string transactionPmId in htTransactionsByPmId.Keys) {
								if(sPmId.StartsWith(transactionPmId) || sQualifiedPmIdString.StartsWith(transactionPmId)) {
									transaction = htTransactionsByPmId[transactionPmId];
								}
							}
							// Inside a transaction the item is only buffered; CommitTransaction
							// sends it later.
							if (transaction != null) {
								transaction.PmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
							} else {
								try {
									pmDataEventArgs = new PmDataEventArgs(pmDataItem);
								}
								catch(Exception e1) {
									PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.SetValue2.Exception: " + e1.Message);
									throw new FormatException("An exception occurred in a connected EventHandler.", e1);
								}
							}
						}
					}
				}
				catch(Exception e2) {
					PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.SetValue3.Exception: " + e2.Message);
					throw new FormatException("Value '" + sValue + "' has wrong format.\r\nOriginal Exception: " + e2.Message, e2);
				}
				// The event is sent outside the lock and outside the main try block, so handler
				// failures get their own message and are not reported as a format error.
				if (pmDataEventArgs != null) {
					try {
						pmDataViewport.PmData_FromPmDataView(this, pmDataEventArgs);
					}
					catch(Exception e) {
						PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataView.SetValue4.Exception: " + e.Message);
						throw new FormatException("An exception occurred in a connected EventHandler.", e);
					}
				}
			}
		}

		public int GetIntValue(string sQualifiedPmId, int nIdx) {
			return PmConversion.ToInt(GetValue(sQualifiedPmId, nIdx));
		}
		public void SetIntValue(string sQualifiedPmId, int nIdx, int nVal) {
			SetValue(sQualifiedPmId, nIdx, PmConversion.ToString(nVal));
		}
		/// <summary>
		/// Reads with GetValue and writes the sum with SetValue, so conversion checks, transactions
		/// and events apply as they would to a plain write. The float and double versions below
		/// work the same way.
		/// </summary>
		public void AddIntValue(string sQualifiedPmId, int nIdx, int nVal) {
			SetIntValue(sQualifiedPmId, nIdx, GetIntValue(sQualifiedPmId, nIdx) + nVal);
		}
		public float GetFloatValue(string sQualifiedPmId, int nIdx) {
			return PmConversion.ToFloat(GetValue(sQualifiedPmId, nIdx));
		}
		public void SetFloatValue(string sQualifiedPmId, int nIdx, float fVal) {
			SetValue(sQualifiedPmId, nIdx, PmConversion.ToString(fVal));
		}
		public void AddFloatValue(string sQualifiedPmId, int nIdx, float fVal) {
			SetFloatValue(sQualifiedPmId, nIdx, GetFloatValue(sQualifiedPmId, nIdx) + fVal);
		}
		public double GetDoubleValue(string sQualifiedPmId, int nIdx) {
			return PmConversion.ToDouble(GetValue(sQualifiedPmId, nIdx));
		}
		public void SetDoubleValue(string sQualifiedPmId, int nIdx, double fVal) {
			SetValue(sQualifiedPmId, nIdx, PmConversion.ToString(fVal));
		}
		public void AddDoubleValue(string sQualifiedPmId, int nIdx, double fVal) {
			SetDoubleValue(sQualifiedPmId, nIdx, GetDoubleValue(sQualifiedPmId, nIdx) + fVal);
		}
		/// <summary>
		/// Returns every element of the item. For DB-backed nodes the unqualified item is filled
		/// from the database index by index, and entries where the database returns null keep their
		/// local value.
		/// </summary>
		public virtual string[] GetValues(string sQualifiedPmId) {
			QualifiedPmId qualifiedPmId = new QualifiedPmId(sQualifiedPmId);
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(qualifiedPmId.PmId);
			if (pmNodeDataItem == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + sQualifiedPmId + "' not found.");
			}
			
			string sDbTable = pmNodeDataItem.GetDbTable();
			if (sDbTable != null && sDbTable != "") {
				PmDataItem pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem();
				// Runs once per array element; for example, ArraySize 3 queries the database for
				// indexes 0, 1 and 2.
				for (int i = 0; i < pmDataItem.ArraySize; i++ ) {
					string sValue = pmDataViewport.GetDbValue(sDbTable, qualifiedPmId.PmId, qualifiedPmId.Properties[0], i);
					if (sValue != null) {
						pmDataItem.SetValue(i, sValue);
					}
				}
				return pmDataItem.GetValues();
 			} else {
				PmDataItem pmDataItem;
				// With implicit creation switched off, a missing item yields an array of ArraySize
				// defaults read from "DefVal" and nothing is created.
				if (NoImpliciteCreationOfSelectorValues) {
					pmDataItem = pmNodeDataItem.GetPmDataItem(sQualifiedPmId);
					if (pmDataItem == null) {
						string[] asValues = new string[pmNodeDataItem.ArraySize];
						for (int i = 0; i < pmNodeDataItem.ArraySize; i++) {
							asValues[i] = Parsing.getValFromTokenString(pmNodeDataItem.GetProperty("DefVal"), i); // Standard Value
						}
						return asValues;
					}
				} else {
					pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifiedPmId.Properties);
				}
				return pmDataItem.GetValues();
 			}
		}
		/// <summary>
		/// Wraps all element writes in one transaction on the bare PmId, so changed elements are
		/// collected and sent as a single event at commit.
		/// </summary>
		public virtual void SetValues(string sQualifiedPmId, string[] sValues) {
			QualifiedPmId qualifiedPmId = new QualifiedPmId(sQualifiedPmId);
			BeginTransaction(qualifiedPmId.PmId);
			try {
				for (int i = 0; i < sValues.Length; i ++ ) {
					SetValue(sQualifiedPmId, i, sValues[i]);
				}
			} finally {
				// The commit runs even when a write throws, so elements written before the failure
				// are still sent.
				CommitTransaction(qualifiedPmId.PmId);
			}
		}
		public StringCollection ExcludedCategories {
			get{return scExcludedCategories;}
		}

		/// <summary>
		/// The counter is raised around the viewport call and lowered in finally, so IsLoading is
		/// true during the load and false again even after an exception.
		/// </summary>
		public virtual void Load(string sCategory) {
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataView(" + PmDataViewName + ").Load(" + sCategory + ")");
			nLoadUpDownCnt++;
			try {
				pmDataViewport.Load(sCategory);
			} finally {
				nLoadUpDownCnt--;
			}
		}
		public virtual void ReLoad(string[] saPmIds)
        {
			pmDataViewport.ReLoad(saPmIds);
		}
		/// <summary>
		/// Takes a ';'-separated list; "A;B" loads every category except A and B.
		/// ExcludedCategories is not consulted here.
		/// </summary>
		public virtual void LoadExcept(string sExcludedCategories) {
            string[] saExcludedCategories = Parsing.getStringsFromTokenString(sExcludedCategories, ';');
			ArrayList aExcludedCategories = new ArrayList(saExcludedCategories);
			foreach(string sCategory in Categories) {
				if(!Utils.StringArrayListContains(aExcludedCategories, sCategory)) {
					Load(sCategory);
				}
			}
		}
		/// <summary>
		/// Loads every category not listed in ExcludedCategories.
		/// </summary>
		public virtual void LoadAll(){
			foreach(string sCategory in Categories) {
				if(!scExcludedCategories.Contains(sCategory)) {
					Load(sCategory);
				}
			}
		}
		public virtual void LoadObjectDbTable(String sSelectorName, string sSelectorValue) {
			pmDataViewport.LoadObjectDbTable(sSelectorName, sSelectorValue, sUserName);
		}
		public virtual void SaveObjectDbTable(String sSelectorName) {
			pmDataViewport.SaveObjectDbTable(sSelectorName, sUserName);
		}

		public virtual void Save(string sCategory) {
			pmDataViewport.Save(sCategory, sUserName);
		}

		public void SynchronizeTo(PmDataView targetView) {
			pmDataViewport.SynchronizeTo(targetView);
		}

		/// <summary>
		/// Saves only dirty, non-excluded categories, then saves every object DB table regardless
		/// of category.
		/// </summary>
		public virtual void SaveAll(){
			foreach(string sCategory in Categories) {
				if(!scExcludedCategories.Contains(sCategory)) {
					if (IsDirty(sCategory)) {
						Save(sCategory);
					}
				}
			}
			pmDataViewport.SaveAllObjectDbTables(sUserName);
		}

		/// <summary>
		/// Writes each element's default, taken from DefaultValueString, back through SetValue for
		/// every item under the given selector value. Failures on single elements are swallowed so
		/// the remaining elements are still reset.
		/// </summary>
		public virtual void ResetForSelectorValue(String sSelectorName, String sSelectorValue) {
			QualifiedPmId qualifiedSelectorName = new QualifiedPmId(sSelectorName);
			PmNode pmNode = RootPmNode.GetChildNode(sSelectorName);
			PmDataItem[] pmDataItems = pmNode.GetPmDataItemsForSelectorValue(qualifiedSelectorName, sSelectorValue);
			foreach(PmDataItem pmDataItem in pmDataItems) {
				string sPmId = pmDataItem.PmId;
				string sQualifiedPmId = pmDataItem.QualifiedPmId.ToString();
				PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(sPmId);
				string sDefaultValue = pmNodeDataItem.DefaultValueString;
				int nArraySize = pmNodeDataItem.ArraySize;
				for (int nIdx = 0; nIdx < nArraySize; nIdx++) {
					try {
						SetValue(sQualifiedPmId, nIdx, Parsing.getValFromTokenString(sDefaultValue, nIdx));
					} catch(Exception) {
					}
				}
			}
		}
		/// <summary>
		/// Resets every element of one item to its defaults through SetValue; failing elements are
		/// skipped.
		/// </summary>
		public void ResetDataItem(QualifiedPmId qPmId) {
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(qPmId.PmId);
			string sDefaultValue = pmNodeDataItem.DefaultValueString;
			int nArraySize = pmNodeDataItem.ArraySize;
			for (int nIdx = 0; nIdx < nArraySize; nIdx++) {
				try {
					SetValue(qPmId.ToString(), nIdx, Parsing.getValFromTokenString(sDefaultValue, nIdx));
				} catch(Exception) {
				}
			}
		}
		/// <summary>
		/// Data items are reset directly; other nodes recurse into each child, appending "." and
		/// the child's Id to this id.
		/// </summary>
		public void ResetSubTree(QualifiedPmId qPmId) {
			PmNode pmNode = RootPmNode.GetChildNode(qPmId.PmId);
			PmNodeDataItem pmNodeDataItem = pmNode as PmNodeDataItem;
			if (pmNodeDataItem != null) {
				ResetDataItem(qPmId);
			} else {
				foreach(PmNode pmChildNode in pmNode.GetChildNodes()) {
					ResetSubTree(new QualifiedPmId(qPmId + "." + pmChildNode.Id));
				}
			}
		}

		/// <summary>
		/// Resets every item of the category element by element, skipping elements whose write
		/// fails.
		/// </summary>
		public void Reset(String sCategory) {
			PmDataItem[] pmDataItems = RootPmNode.GetPmDataItemsForCategory(sCategory);
			for (int i = 0; i < pmDataItems.Length; i++) {
				string sPmId = pmDataItems[i].PmId;
				string sQualifiedPmId = pmDataItems[i].QualifiedPmId.ToString();
				PmNodeDataItem pmNodeDataItem = (PmNodeDataItem) RootPmNode.GetChildNode(sPmId);
				string sDefaultValue = pmNodeDataItem.DefaultValueString;
				int nArraySize = pmNodeDataItem.ArraySize;
				for (int nIdx = 0; nIdx < nArraySize; nIdx++) {
					try {
						SetValue(sQualifiedPmId, nIdx, Parsing.getValFromTokenString(sDefaultValue, nIdx));
					} catch(Exception) {
					}
				}
			}
		}
		/// <summary>
		/// Covers every category, including excluded ones.
		/// </summary>
		public void ResetAll() {
			foreach(string sCategory in Categories) {
				Reset(sCategory);
			}
		}
		public bool IsPmIdValid(string sPmId) {
			return IsPmIdValid(new QualifiedPmId(sPmId));
		}

		/// <summary>
		/// Checks each dotted prefix in turn; "A.B.C" checks "A", "A.B" and "A.B.C". Every prefix
		/// must exist, and every indexed prefix must have its qualifier value among its current
		/// selector values.
		/// </summary>
		public bool IsPmIdValid(QualifiedPmId qualifiedPmId) {
			string[] asPmIdSegments = qualifiedPmId.PmId.Split('.');
			string sCurrentPmId = "";
			foreach(string sPmIdSegment in asPmIdSegments) {
				if (sCurrentPmId == "") {
					sCurrentPmId = sPmIdSegment;
				} else {
					sCurrentPmId += "." + sPmIdSegment;
				}
				PmNode pmNode = GetPmNode(sCurrentPmId);
				if (GetPmNode(sCurrentPmId) == null) {
					return false;
				}
                bool bIndexed = pmNode.GetProperties().GetProperty("Indexed", "") == "true";
				if (bIndexed) {
					string[] selectorValues = GetSelectorValues(sCurrentPmId);
					// A missing qualifier is looked up as "---", so it fails unless that string is
					// itself a selector value.
					string sSelectorValue = qualifiedPmId.Properties.GetProperty(sCurrentPmId, "---");
					if(!Utils.StringArrayContains(selectorValues, sSelectorValue)) {
						return false;
					}
				}
			}
			if (GetPmNode(qualifiedPmId.PmId) == null) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// The empty name stands for the standard unit system, so units cannot be added under it or
		/// under null.
		/// </summary>
		public void AddUnit(string sUnitSystem, Unit unit) {
			if(sUnitSystem == null || sUnitSystem == "") {
				throw new ArgumentException("You cannot add units for the standard unit system", "sUnitSystem");
			}
			Hashtable htUnits = (Hashtable) htUnitTablesByUnitSystem[sUnitSystem];
			if (htUnits == null) {
				htUnits = new Hashtable();
				htUnitTablesByUnitSystem[sUnitSystem] = htUnits;
			}
			// A second unit with the same SIUnitID replaces the first within that system.
			htUnits[unit.SIUnitID] = unit;
		}
		/// <summary>
		/// Element 0 is always the empty string for the standard system, followed by every system
		/// that has units; for example, units only under "US" give ["", "US"].
		/// </summary>
		public string[] AvailableUnitSystems {
			get {
				string[] saUnitSystems = new string[htUnitTablesByUnitSystem.Keys.Count + 1];
				saUnitSystems[0] = string.Empty;
				htUnitTablesByUnitSystem.Keys.CopyTo(saUnitSystems, 1);
                return saUnitSystems;
			}
		}
		/// <summary>
		/// Returns null for the standard system, for a system with no units, or for an SI unit with
		/// no entry, meaning no conversion applies.
		/// </summary>
		public Unit GetCurrentUnit(string sSIUnit) {
			Unit unit = null;
			if (CurrentUnitSystem != "") {
				Hashtable htUnits = (Hashtable) htUnitTablesByUnitSystem[_CurrentUnitSystem];
				if (htUnits != null) {
					unit = (Unit) htUnits[sSIUnit];
				}
			}
			return unit;
		}

		public string CurrentUnitSystem {
			get {
				return _CurrentUnitSystem;
			}
			set {
				// Raises PmUnitSystemChanged only when the name actually changes;
				// FirePmUnitSystemChanged raises it unconditionally.
				if (value != _CurrentUnitSystem)
                {
					_CurrentUnitSystem = value;
					OnPmUnitSystemChanged(EventArgs.Empty);
 				}
			}
		}
		public void FirePmUnitSystemChanged()
        {
			OnPmUnitSystemChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Reuses or creates the distributor for the exact qualified string and lists it under the
		/// bare PmId so that Distribute can find it. The handler is then attached, and, when
		/// requested, sent the node's current filtered items straight away.
		/// </summary>
		public void AddPmDataEventHandler(string sQualifiedPmId, PmDataEventHandler pmDataEventHandler, bool bDistributeDataOnce)
        {
			lock (lockFilteringPmDataDistributors)
            {
                // The lookup happens before the node check, but nothing is stored for an unknown
                // PmId.
                FilteringPmDataDistributor filteringPmDataDistributor = (FilteringPmDataDistributor)htFilteringPmDataDistributors[sQualifiedPmId];
				QualifiedPmId qpmid = new QualifiedPmId(sQualifiedPmId);
				PmNode pmNode = RootPmNode.GetChildNode(qpmid.PmId);
				if (pmNode == null) {
					ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + sQualifiedPmId + "' not found.");
				} else {
					if(filteringPmDataDistributor == null) {
						filteringPmDataDistributor = new FilteringPmDataDistributor(this, qpmid);
						htFilteringPmDataDistributors[sQualifiedPmId] = filteringPmDataDistributor;
						if(!htFilteringPmDataDistributorListsByPmId.ContainsKey(qpmid.PmId)) {
                            htFilteringPmDataDistributorListsByPmId[qpmid.PmId] = new List<FilteringPmDataDistributor>();
						}
						if(!htFilteringPmDataDistributorListsByPmId[qpmid.PmId].Contains(filteringPmDataDistributor)) {
							htFilteringPmDataDistributorListsByPmId[qpmid.PmId].Add(filteringPmDataDistributor);
						}
					}
					lock(filteringPmDataDistributor.oLockPmData) {
						filteringPmDataDistributor.PmData += pmDataEventHandler;
					}
					// GetPmDataItemsForCategory(null) on the node supplies its items, and the
					// distributor filters them just as it filters viewport changes.
					if(bDistributeDataOnce) {
						WinFormUtils.FireEventSynchronized(pmDataEventHandler, this,
					                                      new PmDataEventArgs(filteringPmDataDistributor.getFilteredPmDataItems(pmNode.GetPmDataItemsForCategory(null))));
					}
				}
			}
		}
		public void AddPmDataEventHandler(string sQualifiedPmId, PmDataEventHandler pmDataEventHandler) {
			AddPmDataEventHandler(sQualifiedPmId, pmDataEventHandler, true);
		}
		/// <summary>
		/// When the last handler is removed, the distributor is dropped from both maps so
		/// Distribute stops calling it. Unknown ids are ignored.
		/// </summary>
		public void RemovePmDataEventHandler(string sQualifiedPmId, PmDataEventHandler pmDataEventHandler) {
			lock(lockFilteringPmDataDistributors) {
                FilteringPmDataDistributor filteringPmDataDistributor = (FilteringPmDataDistributor)htFilteringPmDataDistributors[sQualifiedPmId];
				if (filteringPmDataDistributor != null) {
					lock (filteringPmDataDistributor.oLockPmData) {
						filteringPmDataDistributor.PmData -= pmDataEventHandler;
						// PmDataEventHandlerCount counts invocation-list entries, so a handler
						// added twice must be removed twice before the distributor is dropped.
						if (filteringPmDataDistributor.PmDataEventHandlerCount == 0) {
							htFilteringPmDataDistributors.Remove(sQualifiedPmId);
							QualifiedPmId qpmid = new QualifiedPmId(sQualifiedPmId);
							htFilteringPmDataDistributorListsByPmId[qpmid.PmId].Remove(filteringPmDataDistributor);
						}
					}
				}
			}
		}
		/// <summary>
		/// Creates the holder for sPmId on first use. FireSelectorValueDeletedEvent finds it only
		/// by exact PmId or exact qualified string.
		/// </summary>
		public void AddSelectorValueDeletedEventHandler(string sPmId, StringEventHandler stringEventHandler) {
            PmIdSelectorValueDeletedSEA pmIdSelectorValueDeletedSEA = (PmIdSelectorValueDeletedSEA)htPmIdSelectorValueDeletedSEA[sPmId];
			PmNode pmNode = RootPmNode.GetChildNode(sPmId);
			if (pmNode == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + sPmId + "' not found.");
			} else {
				if (pmIdSelectorValueDeletedSEA == null) {
					pmIdSelectorValueDeletedSEA = new PmIdSelectorValueDeletedSEA();
					htPmIdSelectorValueDeletedSEA[sPmId] = pmIdSelectorValueDeletedSEA;
				}
				pmIdSelectorValueDeletedSEA.SelectorValueDeleted += stringEventHandler;
			}
		}
		/// <summary>
		/// Detaches the handler, but the holder stays in the map even when it has no handlers left.
		/// </summary>
		public void RemoveSelectorValueDeletedEventHandler(string sPmId, StringEventHandler stringEventHandler) {
            PmIdSelectorValueDeletedSEA pmIdSelectorValueDeletedSEA = (PmIdSelectorValueDeletedSEA)htPmIdSelectorValueDeletedSEA[sPmId];
			if (pmIdSelectorValueDeletedSEA != null) {
				pmIdSelectorValueDeletedSEA.SelectorValueDeleted -= stringEventHandler;
			}
		}
		
		/// <summary>
		/// Registers a prefix listener: FireSelectorValueDeletedEvent calls it for any deleted
		/// selector whose PmId or qualified string starts with sPmId.
		/// </summary>
		public void AddSelectorValueDeletedEventHandler(string sPmId, QualifiedPmIdEventHandler qualifiedPmIdEventHandler) {
            PmIdSelectorValueDeletedQEA pmIdSelectorValueDeletedQEA = null;
			htPmIdSelectorValueDeletedQEA.TryGetValue(sPmId, out pmIdSelectorValueDeletedQEA);
			PmNode pmNode = RootPmNode.GetChildNode(sPmId);
			if (pmNode == null) {
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmId '" + sPmId + "' not found.");
			} else {
				if (pmIdSelectorValueDeletedQEA == null) {
					pmIdSelectorValueDeletedQEA = new PmIdSelectorValueDeletedQEA();
					htPmIdSelectorValueDeletedQEA[sPmId] = pmIdSelectorValueDeletedQEA;
				}
				pmIdSelectorValueDeletedQEA.SelectorValueDeleted += qualifiedPmIdEventHandler;
			}
		}
		/// <summary>
		/// Detaches the handler; unknown ids are ignored.
		/// </summary>
		public void RemoveSelectorValueDeletedEventHandler(string sPmId, QualifiedPmIdEventHandler qualifiedPmIdEventHandler) {
            PmIdSelectorValueDeletedQEA pmIdSelectorValueDeletedQEA = null;
			htPmIdSelectorValueDeletedQEA.TryGetValue(sPmId, out pmIdSelectorValueDeletedQEA);
			if (pmIdSelectorValueDeletedQEA != null) {
				pmIdSelectorValueDeletedQEA.SelectorValueDeleted -= qualifiedPmIdEventHandler;
			}
		}
		/// <summary>
		/// Raised by the CurrentUnitSystem setter and by FirePmUnitSystemChanged.
		/// </summary>
		public event EventHandler PmUnitSystemChanged;
		protected virtual void OnPmUnitSystemChanged(EventArgs e) {
			if(PmUnitSystemChanged != null)
				PmUnitSystemChanged(this, e);
		}



		#region Helper classes


		/// <summary>
		/// Caches one PmSelectorHelper per selector name string. The cache can be dropped by
		/// DeInit, which also releases the helpers it holds.
		/// </summary>
		[DebuggerDisplay("SelectorHelpers: PmDataViewName={this.pmDataView.PmDataViewName}")]
		public class SelectorHelpers {
			private PmDataView pmDataView;
			/// <summary>
			/// Keyed by the full string passed to the indexer, qualifiers included.
			/// </summary>
			internal Dictionary<string, PmSelectorHelper> htPmSelectorHelpers = new Dictionary<string, PmSelectorHelper>();

			internal SelectorHelpers(PmDataView pmDataView) {
				this.pmDataView = pmDataView;
			}
			public void DeInit() {
				foreach (PmSelectorHelper pmSelHlp in htPmSelectorHelpers.Values) {
					pmSelHlp.DeInit();
				}
				pmDataView = null;
			}

			/// <summary>
			/// Builds a helper when none is cached or the cached one is not Initialized. Only
			/// indexed nodes get one, so a non-indexed selector with nothing cached returns null.
			/// </summary>
			public PmSelectorHelper this[string sSelectorName] {
				get {
					QualifiedPmId qPmId = new QualifiedPmId(sSelectorName);
                    PmSelectorHelper pmSelectorHelper = null;
					htPmSelectorHelpers.TryGetValue(sSelectorName, out pmSelectorHelper);
					if (pmSelectorHelper == null || !pmSelectorHelper.Initialized) {
						PmNode pmNode = pmDataView.GetPmNode(qPmId.PmId);
                        if (pmNode.GetProperty("Indexed") == "true") {
							pmSelectorHelper = new PmSelectorHelper();
							pmSelectorHelper.PmDataView = pmDataView;
							pmSelectorHelper.PmNode = pmNode;
                            // When the node's properties are absent, DigitsTotal defaults to 8 and
                            // DigitsDistance to 3.
                            pmSelectorHelper.DigitsTotal = PmConversion.ToInt(pmNode.GetProperties().GetProperty("DigitsTotal", "8"));
                            pmSelectorHelper.DigitsDistance = PmConversion.ToInt(pmNode.GetProperties().GetProperty("DigitsDistance", "3"));
							pmSelectorHelper.Init();
							// Any qualifiers in the name preset the helper's outer selector
							// values.
							if (qPmId.Properties.Count > 0) {
								pmSelectorHelper.PmIdSelectorValues.FromString(qPmId.Properties.ToString());
							}
							htPmSelectorHelpers[sSelectorName] = pmSelectorHelper;
						}
					}
					return pmSelectorHelper;
				}
			}

			/// <summary>
			/// Finds the nearest indexed ancestor of the item's node, starting with its parent. The
			/// helper key is that selector's PmId with the selector itself removed from the item's
			/// qualifiers. The result is the position of the item's value in that helper. An
			/// indexed ancestor must exist.
			/// </summary>
			public int GetIndex(PmDataItem pmDataItem) {
				PmNode pmNode = pmDataView.GetPmNode(pmDataItem.PmId);
				PmNode pmNodeSelectorPmId = pmNode.GetParentNode();
				while (pmNodeSelectorPmId != null) {
                    if (pmNodeSelectorPmId.GetProperty("Indexed") == "true") {
						break;
					}
					pmNodeSelectorPmId = pmNodeSelectorPmId.GetParentNode();
				}
				// Removing the selector's own qualifier makes the helper key depend only on the
				// outer selectors.
				NameValueList nvlProperties = new NameValueList(pmDataItem.QualifiedPmId.Properties);
				nvlProperties.Remove(pmNodeSelectorPmId.PmId);
				QualifiedPmId qpmid = new QualifiedPmId(pmNodeSelectorPmId.PmId, nvlProperties);
				string sPmId = QualifiedPmId.GetQualifiedPmId(pmNodeSelectorPmId.PmId, nvlProperties);
				PmSelectorHelper pmSelectorHelper = this[qpmid.ToString()];
				int nIndex = pmSelectorHelper.GetIndex(pmDataItem.QualifiedPmId.Properties[pmNodeSelectorPmId.PmId]);
				return nIndex;
			}
			
			/// <summary>
			/// Unlike GetIndex, the search starts at the node itself. The result is false when
			/// there are no qualifiers or no indexed node; otherwise it is true when the value's
			/// index lies in [0, Count).
			/// </summary>
			public bool ExistsSelectorValue(QualifiedPmId qualifiedPmId) {
                if (qualifiedPmId.Properties.Count > 0) {
					PmNode pmNode = pmDataView.GetPmNode(qualifiedPmId.PmId);
					PmNode pmNodeSelectorPmId = pmNode;
					while (pmNodeSelectorPmId != null) {
                        if (pmNodeSelectorPmId.GetProperty("Indexed") == "true") {
							break;
						}
						pmNodeSelectorPmId = pmNodeSelectorPmId.GetParentNode();
					}
					if (pmNodeSelectorPmId == null) {
						return false;
					}
					NameValueList nvlProperties = new NameValueList(qualifiedPmId.Properties);
					nvlProperties.Remove(pmNodeSelectorPmId.PmId);
					QualifiedPmId qpmid = new QualifiedPmId(pmNodeSelectorPmId.PmId, nvlProperties);
					string sPmId = QualifiedPmId.GetQualifiedPmId(pmNodeSelectorPmId.PmId, nvlProperties);
					PmSelectorHelper pmSelectorHelper = this[qpmid.ToString()];
					int nIndex = pmSelectorHelper.GetIndex(qualifiedPmId.Properties[pmNodeSelectorPmId.PmId]);
                    return nIndex >= 0 && nIndex < pmSelectorHelper.Count;
				} else {
					return false;
				}
			}
		}


        /// <summary>
        /// State of one open transaction: the nesting depth and the items changed inside it.
        /// </summary>
        class Transaction {
            /// <summary>
            /// Keyed by qualified id string, so repeated writes to one item keep only the latest
            /// item object.
            /// </summary>
            public readonly Dictionary<string, PmDataItem> PmDataItems = new Dictionary<string, PmDataItem>();
            /// <summary>
            /// Raised by BeginTransaction and lowered by CommitTransaction; the transaction closes
            /// when it reaches zero.
            /// </summary>
            public int UpDownCounter = 0;
        }

		/// <summary>
		/// Forwards only those items that fall under its qualified id, to the handlers attached to
		/// its PmData event.
		/// </summary>
		internal class FilteringPmDataDistributor {
			private PmDataView pmDataView;
			private QualifiedPmId qualifiedPmId;
            /// <summary>
            /// The PmId plus a trailing dot, so "A" matches "A" and "A.x" but not "AB". For the
            /// root id it is empty, and every item matches.
            /// </summary>
            private string sPmIdStartPattern;
			internal object oLockPmData = new object();
			public FilteringPmDataDistributor(PmDataView pmDataView, QualifiedPmId qualifiedPmId) {
				this.pmDataView = pmDataView;
				this.qualifiedPmId = qualifiedPmId;
                // The root id needs no dot, since every PmId starts with "".
                if (this.qualifiedPmId.PmId == "") {
                    sPmIdStartPattern = "";
                } else {
                    sPmIdStartPattern = this.qualifiedPmId.PmId + ".";
                }
			}
			public void DeInit() {
				pmDataView = null;
			}
			public PmDataView PmDataView {
				get{return pmDataView;}
			}
			public event PmDataEventHandler PmData;
			protected internal virtual void OnPmData(PmDataEventArgs e) {
						WinFormUtils.FireEventSynchronized(PmData, this, e);
			}
			/// <summary>
			/// Zero when no handler is attached; otherwise the number of invocation-list entries.
			/// </summary>
			public int PmDataEventHandlerCount {
				get {
					if (PmData == null) {
						return 0;
					} else {
						return PmData.GetInvocationList().Length;
					}
				}
			}
			
			/// <summary>
			/// Keeps items at or below the PmId. When the id has qualifiers, an item must also have
			/// compatible selectors, as decided by GetCompatible.
			/// </summary>
			public PmDataItem[] getFilteredPmDataItems(PmDataItem[] pmDataItems) {
				if(qualifiedPmId.Properties.Count > 0) {
					List<PmDataItem> filteredPmDataItems = new List<PmDataItem>();
					foreach(PmDataItem strictlyFilteredPmDataItem in pmDataItems) {
                        if ((strictlyFilteredPmDataItem.PmId.StartsWith(sPmIdStartPattern) || strictlyFilteredPmDataItem.PmId == qualifiedPmId.PmId) 
                            && qualifiedPmId.Properties.GetCompatible(strictlyFilteredPmDataItem.GetSelectors())) {
							filteredPmDataItems.Add(strictlyFilteredPmDataItem);
						}
					}
					return filteredPmDataItems.ToArray();
				} else {
					List<PmDataItem> filteredPmDataItems = new List<PmDataItem>();
					foreach(PmDataItem pmDataItem in pmDataItems) {
						if(pmDataItem.PmId.StartsWith(sPmIdStartPattern) || pmDataItem.PmId == qualifiedPmId.PmId) {
							filteredPmDataItems.Add(pmDataItem);
						}
					}
					return filteredPmDataItems.ToArray();
				}
			}
			
			// Distributor für Events, die aus dem Viewport kommen
			internal void PmData_FromPmDataViewport(object sender, PmDataEventArgs e) {
				// Nothing is raised when the filter leaves no items, so handlers never receive
				// empty events.
				PmDataItem[] filteredPmDataItems = getFilteredPmDataItems(e.PmDataItems);
				if (filteredPmDataItems.Length > 0) {
                    OnPmData(new PmDataEventArgs(filteredPmDataItems));
				}
			}

		}
		/// <summary>
		/// Holds one event for string-argument deletion listeners of a single key.
		/// </summary>
		internal class PmIdSelectorValueDeletedSEA {
			public PmIdSelectorValueDeletedSEA() {
			}
			public event StringEventHandler SelectorValueDeleted;
			internal virtual void OnSelectorValueDeleted(StringEventArgs e) {
				if (SelectorValueDeleted != null)
					SelectorValueDeleted(this, e);
			}
		}
         /// <summary>
         /// Holds one event for qualified-id deletion listeners of a single prefix key.
         /// </summary>
         protected class PmIdSelectorValueDeletedQEA {
			public PmIdSelectorValueDeletedQEA() {
			}
			public event QualifiedPmIdEventHandler SelectorValueDeleted;
			internal virtual void OnSelectorValueDeleted(QualifiedPmIdEventArgs e) {
				if (SelectorValueDeleted != null)
					SelectorValueDeleted(this, e);
			}


		}
		#endregion Helper classes
	}
}
