/*
 * Keeps a private deep copy of the PmDataManager's node tree and moves data between that tree, the
 * manager's storage and DbTables, and a list of registered PmDataViewportClient objects. Data
 * comes in from the manager (Load, ReLoad, LoadObjectDbTable) or from a view
 * (PmData_FromPmDataView) and is written into the matching PmNodeDataItem nodes. Clients are then
 * notified in two passes: every client gets SetSilently first, and only then does any client get
 * Distribute. Selector-value operations change the tree or a DbTable and notify clients the same
 * way, sometimes leaving out items a client takes into its own transaction. The client list, the
 * set of loaded categories and the category-to-type map are shared by all methods and guarded by
 * locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using de.dordato.util;



namespace de.dordato.pm.core
{
	public class PmDataViewport: MarshalByRefObject
	{
		/// <summary>
		/// Shared by all instances. The constructor post-increments it, so the first viewport gets
		/// index 0, the next 1, and so on.
		/// </summary>
		private static int nPmDataViewportIndexStatic;
		/// <summary>
		/// This instance's number from the static counter. Read by GetPmDataViewportIndex and built
		/// into the text from GetPmDataViewportId.
		/// </summary>
		private int nPmDataViewportIndex;
		/// <summary>
		/// Supplies the template tree, category data, types and DbTables. SynchronizeTo refuses to
		/// run unless the source and target viewports hold the same manager instance.
		/// </summary>
		private PmDataManager pmDataManager;
		/// <summary>
		/// Root of this viewport's own cloned tree. Every lookup, load, dirty flag and selector
		/// change here goes through this copy, not through the manager's model.
		/// </summary>
		private PmNodeDataModel pmNodeRoot;


		/// <summary>
		/// Counter handed out by GetAndIncreasePmDataViewIndex, starting at 0.
		/// </summary>
		private int nPmDataViewIndex = 0;
		/// <summary>
		/// Registered clients. Add, remove and most notification loops take lock(this) around it.
		/// </summary>
		private ArrayList alPmDataViewportClients = new ArrayList();
		/// <summary>
		/// Categories loaded at least once by Load or ReLoad. Each is added only if absent, and
		/// nothing here removes one, so IsLoaded stays true after the first load.
		/// </summary>
		private StringCollection scLoadedCategories = new StringCollection();
		/// <summary>
		/// Maps a category to its type. GetType returns "" for a category with no entry, and
		/// SetType marks the category dirty when the type changes.
		/// </summary>
		private NameValueList htTypes = new NameValueList();


		/// <summary>
		/// Clones the manager's model and completes the whole tree, passing a null category,
		/// instead of one category as Load and ReLoad do. A failure is logged under "MatrixConfig"
		/// and passed to ErrorHandling.Raise.
		/// </summary>
		public PmDataViewport(PmDataManager pmDataManager)
		{
			// Post-increment: this instance takes the current static value and the next instance
			// gets one more.
			nPmDataViewportIndex = nPmDataViewportIndexStatic++;
			this.pmDataManager = pmDataManager;

			try
			{
				// A deep clone, so item values and dirty flags set through this viewport land in
				// its own tree.
				pmNodeRoot = (PmNodeDataModel)this.pmDataManager.PmNodeDataModel.CreateDeepClone();
				PmNode.CompleteSubTree(pmNodeRoot, null, new NameValueList());
			}
			catch (Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataViewport.PmDataViewport.Exception: " + e.Message);
				ErrorHandling.Raise(e);
			}
		}


		/// <summary>
		/// Builds a new viewport on the same manager, so the copy starts from a fresh clone of the
		/// manager's model with a new index. This viewport's loaded data, clients, types and view
		/// counter are not carried over.
		/// </summary>
		public PmDataViewport GetClone()
		{
			PmDataViewport pmDataViewportClone = new PmDataViewport(pmDataManager);
			return pmDataViewportClone;
		}


		public int GetPmDataViewportIndex()
		{
			return nPmDataViewportIndex;
		}

		/// <summary>
		/// Returns the current value, then increments it: the first call returns 0, the second 1.
		/// </summary>
		public int GetAndIncreasePmDataViewIndex()
		{
			return nPmDataViewIndex++;
		}

		/// <summary>
		/// Takes the same lock(this) that the Load and selector notification loops hold, so a
		/// client can't be added while one of those loops enumerates the list.
		/// </summary>
		public void AddPmDataViewportClient(PmDataViewportClient pmDataViewportClient)
		{
			lock (this)
			{
				alPmDataViewportClients.Add(pmDataViewportClient);
			}
		}

		public void RemovePmDataViewportClient(PmDataViewportClient pmDataViewportClient)
		{
			lock (this)
			{
				alPmDataViewportClients.Remove(pmDataViewportClient);
			}
		}

		/// <summary>
		/// Applies items coming from a view to this tree, then forwards the same event args to
		/// every registered client. Each item is wrapped on its own, so a cast or lookup failure
		/// for one item is handed to ErrorHandling.Raise for that item only.
		/// </summary>
		public void PmData_FromPmDataView(object sender, PmDataEventArgs e)
		{
			ArrayList alCopyOfPmDataViewportClients;
			PmNodeDataItem pmNodeDataItem;

			// Update each PmDataItem
			foreach (PmDataItem pmDataItem in e.PmDataItems)
			{
				try
				{
					// The cast assumes the PmId names a data node; a missing node or a node of
					// another type throws here and lands in the catch.
					pmNodeDataItem = (PmNodeDataItem)GetPmNode(pmDataItem.PmId);
					pmNodeDataItem.UpdatePmDataItem(pmDataItem);
				}
				catch (Exception exception)
				{
					ErrorHandling.Raise(exception);
				}
			}

			// Distribute the notification to all the PmDataViewportClients registered
			object syncRoot = alPmDataViewportClients.SyncRoot;
			// Copies the list under its SyncRoot and then runs callbacks on the copy outside any
			// lock. A client that registers or unregisters during a callback therefore can't break
			// the enumeration with a modified-collection error.
			lock (syncRoot)
			{
				alCopyOfPmDataViewportClients = (ArrayList)alPmDataViewportClients.Clone();
			}
			// All clients get SetSilently before any client gets Distribute, so by the time
			// Distribute runs every client already holds the new values.
			foreach (PmDataViewportClient pmDataViewportClient in alCopyOfPmDataViewportClients)
			{
				pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, e);
			}
			foreach (PmDataViewportClient pmDataViewportClient in alCopyOfPmDataViewportClients)
			{
				pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, e);
			}
		}

		public bool RequestWriteAccess(string sUserName)
		{
			return true;
		}

		public void ReleaseWriteAccess()
		{
		}


		/// <summary>
		/// Finds a node anywhere under the root by PmId. Some callers check for null and others
		/// cast the result directly.
		/// </summary>
		public PmNode GetPmNode(string sPmId)
		{
			return pmNodeRoot.GetChildNode(sPmId);
		}



		public bool IsLoaded(string sCategory)
		{
			return scLoadedCategories.Contains(sCategory);
		}

		/// <summary>
		/// Returns null both when the category was never loaded and when no data node of that
		/// category is dirty. It walks the whole tree from the root in GetNextNode order and
		/// returns the first match in that order.
		/// </summary>
		public PmNodeDataItem GetFirstDirtyPmNode(string sCategory)
		{
			if (!IsLoaded(sCategory))
			{
				return null;
			}

			for (PmNode pmNode = pmNodeRoot; pmNode != null; pmNode = PmNode.GetNextNode(pmNode))
			{
				if (pmNode is PmNodeDataItem && sCategory.Equals(pmNode.GetCategory()))
				{
					if (pmNode.IsDirty())
					{
						return (PmNodeDataItem)pmNode;
					}
				}
			}
			return null;
		}


		/// <summary>
		/// An unloaded category counts as dirty and returns true. GetFirstDirtyPmNode instead
		/// returns null for the same case. Otherwise it does the same walk and returns true at the
		/// first dirty data node of the category.
		/// </summary>
		public bool IsDirty(string sCategory)
		{
			if (!IsLoaded(sCategory))
			{
				return true;
			}

			for (PmNode pmNode = pmNodeRoot; pmNode != null; pmNode = PmNode.GetNextNode(pmNode))
			{
				if (pmNode is PmNodeDataItem && sCategory.Equals(pmNode.GetCategory()))
				{
					if (pmNode.IsDirty())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the DbTables held by the manager, not this viewport's tree. Returns true at the
		/// first dirty table and false when the manager names no tables.
		/// </summary>
		public bool IsAnyObjectDbDirty()
		{
			foreach (string sObjectDbTableName in pmDataManager.GetObjectDbTableNames())
			{
				if (pmDataManager.GetObjectDbTable(sObjectDbTableName).IsDirty())
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Throws for an unknown PmId. It passes a null category to GetPmDataItemsForCategory, and
		/// SynchronizeTo calls it with the root's PmId to collect items for both viewports.
		/// </summary>
		public PmDataItem[] GetAllPmDataItems(string sPmId)
		{
			PmNode pmNode = GetPmNode(sPmId);
			if (pmNode == null)
			{
				throw new Exception("Node with PmId '" + sPmId + "' not found.");
			}
			return pmNode.GetPmDataItemsForCategory(null);
		}

		/// <summary>
		/// Replaces one category's data and returns the items for that category as they stand after
		/// completion. Under lock(this) it asks every client to strip the category, strips its own
		/// subtree, refreshes selectors, and fetches the items from the manager with the current
		/// type. It then writes each item into its node, completes the subtree, and re-reads the
		/// category from the tree. Finally it sends BeforeLoad, SetSilently and Distribute to every
		/// client, clears the dirty flag and records the category as loaded. Each phase's elapsed
		/// time goes into its own StatisticalValues slot.
		/// </summary>
		public PmDataItem[] Load(string sCategory)
		{
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ")");
			StatisticalValues sv = StatisticalValues.Instance;
			StopWatch stopWatch = new StopWatch();
			// Clients that throw are collected here and removed only after the loop, because
			// removing from alPmDataViewportClients while enumerating it would break the
			// enumerator.
			ArrayList alRemove = new ArrayList();
			lock (this)
			{
				// Notify PmDataViewportClients that the Category is about to be loaded
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					try
					{
						pmDataViewportClient.LocalStripSubTree(sCategory);
					}
					catch (Exception exception)
					{
						// A client that fails to strip is dropped from the list and gets no later
						// notifications for this load.
						alRemove.Add(pmDataViewportClient);
						ErrorHandling.Raise(exception);
					}
				}
				foreach (PmDataViewportClient pmDataViewportClient in alRemove)
				{
					alPmDataViewportClients.Remove(pmDataViewportClient);
				}


				// Strip the Category PmNode subtree
				PmNode.StripSubTree(pmNodeRoot, sCategory);
				sv["PmDataViewport.Load.StripSubTree"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());


				// Refresh the PmDataViewport
				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ").RefreshSelectors");
				pmNodeRoot.RefreshSelectors();
				sv["PmDataViewport.Load.RefreshSelectors"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());


				// Load the Category
				string sType = GetType(sCategory);
				// Uses the type stored by SetType, or "" when none was set.
				PmDataItem[] pmDataItems = pmDataManager.Load(sCategory, sType);
				sv["PmDataViewport.Load.Load"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ").UpdatePmDataItem.Begin");
				foreach (PmDataItem pmDataItem in pmDataItems)
				{
					// UpdatePmDataItem throws for a PmId with no data node. That exception leaves
					// Load inside the lock, after the strip, so the category is neither marked
					// clean nor recorded as loaded.
					UpdatePmDataItem(pmDataItem);
				}
				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ").UpdatePmDataItem.End");
				sv["PmDataViewport.Load.UpdatePmDataItem"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ").CompleteSubTree.Begin");
				PmNode.CompleteSubTree(pmNodeRoot, sCategory, new NameValueList());
				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataViewport.Load(" + sCategory + ").CompleteSubTree.End");
				sv["PmDataViewport.Load.CompleteSubTree"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
				// Re-read from the tree so the return value and the events carry the completed
				// subtree, not only the raw items from the manager.
				pmDataItems = pmNodeRoot.GetPmDataItemsForCategory(sCategory);


				// Notify PmDataViewportClients about that they must load the Category now
				alRemove.Clear();
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					try
					{
						pmDataViewportClient.BeforeLoad(this, new StringEventArgs(sCategory));
					}
					catch (Exception exception)
					{
						//Remove the pmDataViewportClient
						alRemove.Add(pmDataViewportClient);
						ErrorHandling.Raise(exception);
					}
				}
				// SetSilently and Distribute are separate full passes, as in
				// PmData_FromPmDataView. A client that fails in several passes is queued several
				// times.
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					try
					{
						pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, new PmDataEventArgs(pmDataItems));
					}
					catch (Exception exception)
					{
						//Remove the pmDataViewportClient
						alRemove.Add(pmDataViewportClient);
						ErrorHandling.Raise(exception);
					}
				}
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					try
					{
						pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, new PmDataEventArgs(pmDataItems));
					}
					catch (Exception exception)
					{
						//Remove the pmDataViewportClient
						alRemove.Add(pmDataViewportClient);
						ErrorHandling.Raise(exception);
					}
				}
				// ArrayList.Remove removes the first match and does nothing when the item is
				// absent, so duplicate entries from several failing passes cause no error.
				foreach (PmDataViewportClient pmDataViewportClient in alRemove)
				{
					alPmDataViewportClients.Remove(pmDataViewportClient);
				}


				//remember Category as "loaded"
				pmNodeRoot.MarkDirty(sCategory, false);
				if (!scLoadedCategories.Contains(sCategory))
				{
					scLoadedCategories.Add(sCategory);
				}


				sv["PmDataViewport.Load.Fire"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
				sv["PmDataViewport.Load"].AddValue(stopWatch.MillisecondsSinceCreation);
				return pmDataItems;
			}
		}

		/// <summary>
		/// Refreshes only the given PmIds. For example, ids from categories C1 and C2 give two
		/// fetches from the manager, but only items whose PmId is in saPmIds are written into the
		/// tree. Nothing is stripped first, so other items keep their in-memory values. Unlike
		/// Load, client exceptions are not caught, and lock(this) covers only the notification.
		/// </summary>
		public void ReLoad(string[] saPmIds)
		{
			ArrayList alCategories = new ArrayList();
			foreach (string s in saPmIds)
			{
				PmNode pm = GetPmNode(s);
				string cat = pm.GetCategory();
				// Collects each category once, so ids that share a category cause one fetch.
				if (!Utils.StringArrayListContains(alCategories, cat))
				{
					alCategories.Add(cat);
				}
			}

			foreach (string sCategory in alCategories)
			{
				pmNodeRoot.RefreshSelectors();

				string sType = GetType(sCategory);
				PmDataItem[] pmDataItems = pmDataManager.Load(sCategory, sType);
				PmDataItem[] pmDataItemCollection;
				if (saPmIds != null)
				{
					ArrayList alPmDataItems = new ArrayList();
					ArrayList alPmIds = new ArrayList(saPmIds);
					foreach (PmDataItem pmDataItem in pmDataItems)
					{
						// Filtering is by plain PmId, so every fetched item with that PmId is
						// applied, whatever its selector qualifiers.
						if (Utils.StringArrayListContains(alPmIds, pmDataItem.PmId))
						{
							alPmDataItems.Add(pmDataItem);
						}
					}
					pmDataItemCollection = new PmDataItem[alPmDataItems.Count];
					alPmDataItems.CopyTo(pmDataItemCollection);
				}
				else
				{
					pmDataItemCollection = pmDataItems;
				}

				for (int i = 0; i < pmDataItemCollection.Length; i++)
				{
					UpdatePmDataItem(pmDataItemCollection[i]);
				}

				PmNode.CompleteSubTree(pmNodeRoot, sCategory, new NameValueList());

				// The event carries the whole category, not only the refreshed ids.
				pmDataItems = pmNodeRoot.GetPmDataItemsForCategory(sCategory);
				lock (this)
				{
					foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
					{
						pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, new PmDataEventArgs(pmDataItems));
					}
					foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
					{
						pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, new PmDataEventArgs(pmDataItems));
					}
				}

				//remember Category as "loaded"
				pmNodeRoot.MarkDirty(sCategory, false);
				if (!scLoadedCategories.Contains(sCategory))
				{
					scLoadedCategories.Add(sCategory);
				}
			}

			return;
		}

		/// <summary>
		/// Writes the category's non-transient items to the manager with the current type and user
		/// name, then clears the dirty flags. If the manager's Save throws, MarkDirty is not
		/// reached and the category stays dirty. Clients get no event.
		/// </summary>
		public void Save(string sCategory, string sUserName)
		{
			StatisticalValues sv = StatisticalValues.Instance;
			StopWatch stopWatch = new StopWatch();

			// Save all the Data
			PmDataItem[] pmDataItems = pmNodeRoot.GetNonTransientPmDataItemsForCategory(sCategory);
			sv["PmDataViewport.Save.GetPmDataItemsForCategory"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
			pmDataManager.Save(pmDataItems, sCategory, GetType(sCategory), sUserName);
			sv["PmDataViewport.Save.Save"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());
			sv["PmDataViewport.Save"].AddValue(stopWatch.MillisecondsSinceCreation);


			//remember the Category as "saved"
			pmNodeRoot.MarkDirty(sCategory, false);
		}


		/// <summary>
		/// Saves every DbTable the manager names, one after another in the order the names are
		/// returned.
		/// </summary>
		public void SaveAllObjectDbTables(string sUserName)
		{
			foreach (string sObjectDbTableName in pmDataManager.GetObjectDbTableNames())
			{
				pmDataManager.GetObjectDbTable(sObjectDbTableName).Save();
			}
		}

		/// <summary>
		/// Reloads one selector value from the selector node's DbTable into this tree. It walks
		/// from the selector node through its descendants, gets or creates the item qualified by
		/// {selector name: value}, and compares each array index with the table. Example: ArraySize
		/// 3, table gives "5", null, "7" and the item holds "5", "2", "7". Index 1 differs, and the
		/// null is replaced by the item's default, written back to the table and set on the item.
		/// Only items with a change are updated in their node and sent to clients.
		/// </summary>
		public void LoadObjectDbTable(string sSelectorName, string sSelectorValue, string sUserName)
		{
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);

			ObjectDbTable objectDbTable = pmDataManager.GetObjectDbTable(pmNodeSelector.GetDbTable());
			objectDbTable.Load();

			PmNode pmNode = pmNodeSelector;
			NameValueList qualifier = new NameValueList();
			qualifier[sSelectorName] = sSelectorValue;

			ArrayList alPmDataItems = new ArrayList();
			while (true)
			{
				if (pmNode is PmNodeDataItem)
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
					PmDataItem pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(qualifier);

					bool bChanged = false;
					for (int nIdx = 0; nIdx < pmNodeDataItem.ArraySize; nIdx++)
					{
						try
						{
							string sValue = objectDbTable.GetValue(sSelectorValue, pmNodeDataItem.PmId, nIdx);
							// Both sides are typed string, so != compares contents, not
							// references.
							if (sValue != pmDataItem.GetValue(nIdx))
							{
								if (sValue == null)
								{
									sValue = pmDataItem.GetDefVal(nIdx);
									objectDbTable.SetValue(sSelectorValue, pmNodeDataItem.PmId, nIdx, sValue);
								}
								pmDataItem.SetValue(nIdx, sValue);
								bChanged = true;
							}
						}
						catch
						{
							PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataViewport.LoadObjectDbTable.Exception");
							bChanged = true;
							break;
						}
					}
					//It may happen that no value was different, in this case we don't have to send a event
					if (bChanged)
					{
						//Update the node (for faster reading)
						pmNodeDataItem.UpdatePmDataItem(pmDataItem);

						//Add the pmDataItem to the collection
						alPmDataItems.Add(pmDataItem);
					}
				}

				// The walk ends at the first node that is not under the selector. Only descendants
				// reached before that point in GetNextNode order are visited, and the selector
				// node itself is checked first.
				pmNode = PmNode.GetNextNode(pmNode);
				if (pmNode == null || !pmNodeSelector.IsParentOf(pmNode))
				{
					break;
				}
			}

			//Transform ArrayList to PmDataItem[]
			PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
			alPmDataItems.CopyTo(pmDataItems);
			PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems);

			// Sent without transaction filtering, unlike the CreateSelectorValue overloads.
			lock (this)
			{
				//Distribute the event
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, pmDataEventArgs);
				}
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, pmDataEventArgs);
				}
			}
		}

		/// <summary>
		/// Saves only the DbTable that the named selector node points to.
		/// </summary>
		public void SaveObjectDbTable(string sSelectorName, string sUserName)
		{
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			pmDataManager.GetObjectDbTable(pmNodeSelector.GetDbTable()).Save();
		}


		/// <summary>
		/// Begin, cancel and commit are forwarded to the manager for the named DbTable. This
		/// viewport keeps no transaction state of its own.
		/// </summary>
		public void BeginDbTransaction(string sDbTable)
		{
			pmDataManager.BeginDbTransaction(sDbTable);
		}

		public void CancelDbTransaction(string sDbTable)
		{
			pmDataManager.CancelDbTransaction(sDbTable);
		}

		public void CommitDbTransaction(string sDbTable)
		{
			pmDataManager.CommitDbTransaction(sDbTable);
		}

		/// <summary>
		/// Reads straight from the manager's DbTable for one PmId, selector value and array index,
		/// bypassing this viewport's tree.
		/// </summary>
		public string GetDbValue(string sDbTable, string sPmId, string sSelectorValue, int nIdx)
		{
			string sValue = pmDataManager.GetDbValue(sDbTable, sPmId, sSelectorValue, nIdx);
			return sValue;
		}

		public void SetDbValue(string sDbTable, string sPmId, string sSelectorValue, int nIdx, string sValue)
		{
			pmDataManager.SetDbValue(sDbTable, sPmId, sSelectorValue, nIdx, sValue);
		}

		public string[] GetDbSelectorValues(string sDbTable)
		{
			return pmDataManager.GetDbSelectorValues(sDbTable);
		}

		public string[] SearchSelectorsForValue(string sSelectorName, string sPmId, string sSearchPattern)
		{
			return pmDataManager.SearchSelectorsForValue(sSelectorName, sPmId, sSearchPattern);
		}


		/// <summary>
		/// Makes the target view's viewport match this one in three phases. It deletes qualified
		/// selectors that exist only in the target, then creates selector values that exist only
		/// here, then copies differing item values. Both viewports must share one manager or an
		/// ApplicationException is thrown. bIsSynchronizing is set on the target for the whole run
		/// and cleared in finally, even when a phase throws.
		/// </summary>
		public void SynchronizeTo(PmDataView targetView)
		{
			PmDataView targetPmDataView = targetView;

			if (pmDataManager != targetPmDataView.PmDataViewport.pmDataManager)
			{
				throw new ApplicationException("Synchronizing DataView to '" + targetPmDataView.PmDataViewName + "' is not allowed, because the PmDataManager is not the same!");
			}

			try
			{
				targetPmDataView.bIsSynchronizing = true;
				PmNode sync_pm = pmNodeRoot;
				PmNode target_pm = targetPmDataView.PmDataViewport.pmNodeRoot;

				//Build Selector to Delete List
				ArrayList alSelectorToDelete = new ArrayList();
				// For each selector name, collects every qualified selector the target has that
				// this viewport lacks. Only the target side is searched, so this phase only
				// deletes.
				foreach (string sSelectorName in pmNodeRoot.GetSelectors()) //Iterate all Selectors
				{
					string[] saSync = pmNodeRoot.GetAllQualifiedSelectors(sSelectorName);
					string[] saTarget = targetPmDataView.PmDataViewport.pmNodeRoot.GetAllQualifiedSelectors(sSelectorName);
					foreach (string sFormerSelector in saTarget)
					{
						if (!Utils.StringArrayContains(saSync, sFormerSelector))
						{
							alSelectorToDelete.Add(sFormerSelector);
						}
					}
				}
				//Delete Selector
				alSelectorToDelete.Sort();
				for (int i = alSelectorToDelete.Count - 1; i >= 0; i--)
				{
					string sQualifiedSelector = (string)alSelectorToDelete[i];
					QualifiedPmId qPmIdSelector = new QualifiedPmId(sQualifiedSelector);
					// The selector name is the text before the last "[". For a string "A[b]", n is
					// 1 and sSelector is "A". The value is read from the parsed properties under
					// the selector's PmId, with "" if missing.
					int n = sQualifiedSelector.LastIndexOf("[");
					string sSelector = sQualifiedSelector.Substring(0, n);
					string sValue = qPmIdSelector.Properties.GetProperty(qPmIdSelector.PmId, "");
					targetPmDataView.PmDataViewport.DeleteSelectorValue(sSelector, sValue);
				}

				//Create the Selector for the PmNodeDataItem
				sync_pm = pmNodeRoot;
				target_pm = targetPmDataView.PmDataViewport.pmNodeRoot;
				PmDataItem[] pmDataItemsSync = GetAllPmDataItems(sync_pm.PmId);
				// Both SortedLists are used only for their sorted, distinct keys, so the values
				// are empty strings.
				SortedList<string, string> slistSync = new SortedList<string, string>();
				foreach (PmDataItem pmDataItem in pmDataItemsSync)
				{
					slistSync[pmDataItem.QualifiedPmId.ParentIndexedQualifiedPmId] = "";
				}
				PmDataItem[] pmDataItemsTarget = targetPmDataView.PmDataViewport.GetAllPmDataItems(target_pm.PmId);
				SortedList<string, string> slistTarget = new SortedList<string, string>();
				foreach (PmDataItem pmDataItem in pmDataItemsTarget)
				{
					slistTarget[pmDataItem.QualifiedPmId.ParentIndexedQualifiedPmId] = "";
				}
				int n2 = 0;
				// Merge of two sorted key lists: n2 moves along the target only on an exact match.
				// Example: source {a,b,c}, target {a,c}. i=0 matches a and n2 becomes 1. i=1
				// compares b with c, so b is created. i=2 matches c. Keys only in the target are
				// never created or removed here.
				for (int i = 0; i < slistSync.Count; i++)
				{
					if (n2 < slistTarget.Count) //Search the corresponding item in the TargetList
					{
						if (slistSync.Keys[i] != slistTarget.Keys[n2])
						{
							targetPmDataView.PmDataViewport.CreateSelectorValue(slistSync.Keys[i]);
						}
						else //Reached the same SelectorValue in the targetList
						{
							n2++;
						}
					}
					else //New Data in syncViewPort -> Create
					{
						targetPmDataView.PmDataViewport.CreateSelectorValue(slistSync.Keys[i]);
					}
				}

				//Select all PmDataItems
				sync_pm = pmNodeRoot;
				target_pm = targetPmDataView.PmDataViewport.pmNodeRoot;
				pmDataItemsSync = GetAllPmDataItems(sync_pm.PmId);
				string sSyncValue = "";
				string sTargetValue = "";
				//Change all Values
				List<PmDataItem> alChangedPmDataItem = new List<PmDataItem>();
				// For each source item and array index, the value is copied only if the target has
				// the node, the node accepts the full qualified PmId, and an item exists under
				// that exact qualified string. A failure anywhere in one item goes to
				// ErrorHandling.Raise, and the loop moves on to the next item.
				foreach (PmDataItem pmDataItem in pmDataItemsSync)
				{
					try
					{
						for (int i = 0; i < pmDataItem.ArraySize; i++)
						{
							string sQualifiedPmId = pmDataItem.QualifiedPmId.ToString();
							PmNode pmNode = targetPmDataView.PmDataViewport.GetPmNode(pmDataItem.QualifiedPmId.PmId);
							if (pmNode != null)
							{
								if (pmNode.IsQualifiedPmIdComplete(pmDataItem.QualifiedPmId))
								{
									sSyncValue = pmDataItem.GetValue(i);
									PmDataItem pmDataItemTarget = ((PmNodeDataItem)pmNode).GetPmDataItem(sQualifiedPmId);
									if (pmDataItemTarget != null)
									{
										sTargetValue = pmDataItemTarget.GetValue(i);
										if (sSyncValue != sTargetValue)
										{
											pmDataItemTarget.SetValue(i, sSyncValue);
											alChangedPmDataItem.Add(pmDataItem);
										}
									}
								}
							}
						}
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}

				//Notify everybody
				lock (this)
				{
					// Notifies the target viewport's clients, not this viewport's, with this
					// viewport as sender. Items a client takes into its transaction are left out
					// of its event, and clients with nothing left get neither call.
					Dictionary<PmDataViewportClient, PmDataEventArgs> dict = new Dictionary<PmDataViewportClient, PmDataEventArgs>();
					foreach (PmDataViewportClient pmDataViewportClient in targetPmDataView.PmDataViewport.alPmDataViewportClients)
					{
						PmDataItem[] pmDataItems = RemovePmDataItemsForTransaction(pmDataViewportClient, alChangedPmDataItem.ToArray());
						if (pmDataItems.Length > 0)
						{
							PmDataEventArgs e = new PmDataEventArgs(pmDataItems);
							dict[pmDataViewportClient] = e;
							pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, e);
						}
					}
					foreach (PmDataViewportClient pmDataViewportClient in targetPmDataView.PmDataViewport.alPmDataViewportClients)
					{
						if (dict.ContainsKey(pmDataViewportClient))
						{
							PmDataEventArgs e = dict[pmDataViewportClient];
							pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, e);
						}
					}
				}
			}
			finally
			{
				targetPmDataView.bIsSynchronizing = false;
			}
		}


		public string[] GetTypes(string sCategory)
		{
			return pmDataManager.GetTypes(sCategory);
		}

		public void DeleteType(string sCategory, string sType)
		{
			pmDataManager.DeleteType(sCategory, sType);
		}

		/// <summary>
		/// Creates one selector value under a qualified selector name. First it looks upward for
		/// the nearest ancestor with property Indexed == "true". That ancestor's own value must
		/// appear in the qualified name's properties, or an ApplicationException is thrown, and it
		/// is created first by a recursive call, so outer levels exist before inner ones. Then
		/// every data node under the selector gets a missing item created and marked dirty. When
		/// the selector has a DbTable, all values of each item are also written to it.
		/// </summary>
		public void CreateSelectorValue(string sQualifiedSelectorName, string sSelectorValue)
		{
			QualifiedPmId qPmIdSelector = new QualifiedPmId(sQualifiedSelectorName);
			string sSelectorName = qPmIdSelector.PmId;
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			PmNode pmNodeSub = pmNodeSelector;

			if (pmNodeSub == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.CreateSelectorValue().");
			}
			PmNode pmNodeIndexedParent = pmNodeSelector.GetParentNode();

			for (; pmNodeIndexedParent != null; pmNodeIndexedParent = pmNodeIndexedParent.GetParentNode())
			{
				if (pmNodeIndexedParent.GetProperty("Indexed") == "true")
				{
					string sIndex = qPmIdSelector.Properties[pmNodeIndexedParent.PmId];
					if (sIndex == null)
					{
						throw new ApplicationException("CreateSelectorValue(" + sQualifiedSelectorName + "," + sSelectorValue + ") called, but no selector value for node '" + pmNodeIndexedParent.PmId + "' is specified.");
					}
					QualifiedPmId qPmIdIndexed = new QualifiedPmId(pmNodeIndexedParent.PmId, qPmIdSelector.Properties);
					CreateSelectorValue(qPmIdIndexed.ToString(), sIndex);
					// Only the nearest indexed ancestor is handled here. Ancestors further up are
					// handled by the recursive call's own search.
					break;
				}
			}

			String sDbTable = pmNodeSelector.GetDbTable();
			ArrayList alPmDataItems = new ArrayList();
			while (true)
			{
				if (pmNodeSub is PmNodeDataItem)
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNodeSub;
					NameValueList nvSelectors = qPmIdSelector.Properties;
					nvSelectors[sSelectorName] = sSelectorValue;
					PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(nvSelectors);
					if (pmDataItem == null)
					{
						//Details: Adding a new SelectorValue only adds one "empty" PmDataItem
						pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(nvSelectors);
						alPmDataItems.Add(pmDataItem);
						pmNodeDataItem.MarkDirty(null, true);
					}
					// The DbTable write runs for existing items as well as new ones, so the table
					// ends up with the in-memory values for this selector value.
					if (sDbTable != null && sDbTable != "")
					{
						for (int i = 0; i < pmDataItem.ArraySize; i++)
						{
							pmDataManager.SetDbValue(sDbTable, pmNodeDataItem.PmId, sSelectorValue, i, pmDataItem.GetValue(i));
						}
					}
				}
				pmNodeSub = PmNode.GetNextNode(pmNodeSub);
				if (pmNodeSub == null || !pmNodeSelector.IsParentOf(pmNodeSub))
				{
					break;
				}
			}

			PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
			alPmDataItems.CopyTo(pmDataItems);

			// Only newly created items are sent. If every item already existed, each client's
			// filtered array is empty and no client is called.
			lock (this)
			{
				StopWatches.Instance.Reset("PmDataViewport.CreateSelectorValue.Event");

				//Items held in a client's transaction are not sent to that client
				Dictionary<PmDataViewportClient, PmDataEventArgs> dict = new Dictionary<PmDataViewportClient, PmDataEventArgs>();
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					PmDataItem[] pmDataItems2 = RemovePmDataItemsForTransaction(pmDataViewportClient, pmDataItems);
					if (pmDataItems2.Length > 0)
					{
						PmDataEventArgs e = new PmDataEventArgs(pmDataItems2);
						dict[pmDataViewportClient] = e;
						pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, e);
					}
				}
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					if (dict.ContainsKey(pmDataViewportClient))
					{
						PmDataEventArgs e = dict[pmDataViewportClient];
						pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, e);
					}
				}

				StopWatches.Instance.LogTotalTime("PmDataViewport.CreateSelectorValue.Event");
			}
		}

		/// <summary>
		/// Parses the string form and uses the overload below, which reads the new value from the
		/// name's own properties.
		/// </summary>
		public void CreateSelectorValue(string sQualifiedSelectorName)
		{
			CreateSelectorValue(new QualifiedPmId(sQualifiedSelectorName));
		}

		/// <summary>
		/// The new value must be stored in the properties under the selector's own PmId, for
		/// example selector "S" with property S set to "v1". Unlike the two-argument overload, it
		/// handles no indexed ancestor and writes nothing to a DbTable.
		/// </summary>
		public void CreateSelectorValue(QualifiedPmId qPmIdSelector)
		{
			string sSelectorValue = qPmIdSelector.Properties[qPmIdSelector.PmId];
			if (sSelectorValue == null || sSelectorValue == "")
			{
				throw new ApplicationException("sQualifiedSelectorName '" + qPmIdSelector.ToString() + "' must contain the new selector value.");
			}
			string sSelectorName = qPmIdSelector.PmId;
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			PmNode pmNodeSub = pmNodeSelector;

			if (pmNodeSub == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.CreateSelectorValue().");
			}

			ArrayList alPmDataItems = new ArrayList();
			while (true)
			{
				if (pmNodeSub is PmNodeDataItem)
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNodeSub;
					NameValueList nvSelectors = qPmIdSelector.Properties;
					PmDataItem pmDataItem = pmNodeDataItem.GetPmDataItem(nvSelectors);
					if (pmDataItem == null)
					{
						//Details: Adding a new SelectorValue only adds one "empty" PmDataItem
						pmDataItem = pmNodeDataItem.GetOrCreatePmDataItem(nvSelectors);
						alPmDataItems.Add(pmDataItem);
						pmNodeDataItem.MarkDirty(null, true);
					}
				}
				pmNodeSub = PmNode.GetNextNode(pmNodeSub);
				if (pmNodeSub == null || !pmNodeSelector.IsParentOf(pmNodeSub))
				{
					break;
				}
			}
			PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
			alPmDataItems.CopyTo(pmDataItems);

			lock (this)
			{
				//Items held in a client's transaction are not sent to that client
				Dictionary<PmDataViewportClient, PmDataEventArgs> dict = new Dictionary<PmDataViewportClient, PmDataEventArgs>();
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					PmDataItem[] pmDataItems2 = RemovePmDataItemsForTransaction(pmDataViewportClient, pmDataItems);
					if (pmDataItems2.Length > 0)
					{
						PmDataEventArgs e = new PmDataEventArgs(pmDataItems2);
						dict[pmDataViewportClient] = e;
						pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, e);
					}
				}
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					if (dict.ContainsKey(pmDataViewportClient))
					{
						PmDataEventArgs e = dict[pmDataViewportClient];
						pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, e);
					}
				}
			}
		}

		/// <summary>
		/// Asks the client, item by item, whether it takes the item into its transaction. True
		/// means the item is left out of the result. Order is kept, and the result may be empty.
		/// The call has an effect on the client, so it is not just a check.
		/// </summary>
		private PmDataItem[] RemovePmDataItemsForTransaction(PmDataViewportClient pmDataViewPortClient, PmDataItem[] pmDataItems)
		{
			//Filter Events for Transactions!
			ArrayList alPmDataItems = new ArrayList();
			foreach (PmDataItem pmDataItem in pmDataItems)
			{
				if (!pmDataViewPortClient.AddPmDataItemsToTransaction(pmDataItem))
				{
					alPmDataItems.Add(pmDataItem);
				}
			}
			PmDataItem[] cleanedPmDataItems = new PmDataItem[alPmDataItems.Count];
			alPmDataItems.CopyTo(cleanedPmDataItems);

			return cleanedPmDataItems;
		}

		/// <summary>
		/// For a DbTable-backed selector, only the manager's table is changed: the tree is not
		/// touched and clients are not told. Otherwise the value is removed from every data node
		/// under the selector and from the root's selector list, and then each client deletes it
		/// locally.
		/// </summary>
		public void DeleteSelectorValue(string sSelectorName, string sSelectorValue)
		{
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			if (pmNodeSelector == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.DeleteSelectorValue().");
			}
			string sDbTable = pmNodeSelector.GetDbTable();
			if (sDbTable != null && sDbTable != "")
			{
				pmDataManager.DeleteDbSelectorValue(sDbTable, sSelectorValue);
			}
			else
			{
				// pmNode keeps the selector as the fixed subtree root, while pmNodeSelector
				// becomes the moving cursor for the walk.
				PmNode pmNode = pmNodeSelector;
				//delete PmDataItems
				while (true)
				{
					if (pmNodeSelector is PmNodeDataItem)
					{
						((PmNodeDataItem)pmNodeSelector).DeleteSelectorValue(sSelectorName, sSelectorValue);
					}
					pmNodeSelector = PmNode.GetNextNode(pmNodeSelector);
					if (pmNodeSelector == null || !pmNode.IsParentOf(pmNodeSelector))
					{
						break;
					}
				}

				//delete SelectorValue
				pmNodeRoot.RemoveSelectorValue(sSelectorName, sSelectorValue);

				lock (this)
				{
					foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
					{
						pmDataViewportClient.LocalDeleteSelectorValue(sSelectorName, sSelectorValue);
					}
				}
			}
		}

		/// <summary>
		/// Removes all items from every data node under the selector, including the selector node
		/// itself, then tells each client to strip locally. There is no DbTable branch, and no
		/// dirty flag is set.
		/// </summary>
		public void StripSelectorValues(string sSelectorName)
		{
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			PmNode pmNodeSub = pmNodeSelector;
			if (pmNodeSub == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.StripSelectorValues().");
			}
			while (true)
			{
				if (pmNodeSub is PmNodeDataItem)
				{
					((PmNodeDataItem)pmNodeSub).RemovePmDataItems();
				}
				pmNodeSub = PmNode.GetNextNode(pmNodeSub);
				if (pmNodeSub == null || !pmNodeSelector.IsParentOf(pmNodeSub))
				{
					break;
				}
			}
			lock (this)
			{
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					pmDataViewportClient.LocalStripSelectorValues(sSelectorName);
				}
			}
		}

		/// <summary>
		/// For a DbTable-backed selector, the manager renames the value in the table. Otherwise the
		/// rename is done as copy plus delete: matching items are copied with the destination
		/// value, written into their nodes and sent to clients, and then the source value is
		/// deleted. Clients therefore see the new items before the deletion reaches them.
		/// </summary>
		public void RenameSelectorValue(string sQualifiedSelectorName, string sSourceSelectorValue, string sDestSelectorValue)
		{
			QualifiedPmId qPmIdSelector = new QualifiedPmId(sQualifiedSelectorName);
			string sSelectorName = qPmIdSelector.PmId;
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			if (pmNodeSelector == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.RenameSelectorValue().");
			}
			string sDbTable = pmNodeSelector.GetDbTable();
			if (sDbTable != null && sDbTable != "")
			{
				pmDataManager.RenameDbSelectorValue(sDbTable, sSourceSelectorValue, sDestSelectorValue);
			}
			else
			{
				PmDataItem[] pmDataItemsSrc = pmNodeSelector.GetPmDataItemsForSelectorValue(qPmIdSelector, sSourceSelectorValue);

				//Build a collection with changed PmDataItems
				ArrayList alPmDataItems = new ArrayList();
				foreach (PmDataItem pmDataItem in pmDataItemsSrc) //Iterate through the aggregated list
				{
					//Check if PmDataItem is in the collection of aggregated list
					bool bAggregated = true;
					// An item matches only if it carries the same value for every property in the
					// qualified name. One differing property excludes it from the rename.
					foreach (string sSelector in qPmIdSelector.Properties.AllKeys)
					{
						string sSelectorValue2 = qPmIdSelector.Properties[sSelector];
						if (pmDataItem.QualifiedPmId.Properties[sSelector] != sSelectorValue2)
						{
							bAggregated = false;
							break;
						}
					}

					if (bAggregated)
					{
						PmNode pmNode = pmNodeRoot.GetChildNode(pmDataItem.PmId);

						NameValueList nvSelectors = new NameValueList(pmDataItem.GetSelectors());
						nvSelectors[sSelectorName] = sDestSelectorValue;

						//Add DataItem to the collection
						PmDataItem pmDataItemNew = new PmDataItem(pmDataItem.PmId, pmDataItem.ArraySize, pmDataItem.DefVal, nvSelectors);
						pmDataItemNew.SetValues(pmDataItem.GetValues());
						alPmDataItems.Add(pmDataItemNew);

						PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)GetPmNode(pmDataItemNew.PmId);
						pmNodeDataItem.UpdatePmDataItem(pmDataItemNew);
					}

				}
				//Transform ArrayList to PmDataItem[]
				PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
				alPmDataItems.CopyTo(pmDataItems);
				PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems);

				//Fire PmDataEvent
				lock (this)
				{
					foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
					{
						pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, pmDataEventArgs);
					}
					foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
					{
						pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, pmDataEventArgs);
					}
				}

				DeleteSelectorValue(sQualifiedSelectorName, sSourceSelectorValue);
			}
		}

		/// <summary>
		/// Works like RenameSelectorValue without the final delete. DbTable-backed selectors are
		/// rejected with NotSupportedException. Items whose node has the inherited property
		/// DontCopy set to "true" are not copied.
		/// </summary>
		public void CopySelectorValue(string sQualifiedSelectorName, string sSourceSelectorValue, string sDestSelectorValue)
		{
			QualifiedPmId qPmIdSelector = new QualifiedPmId(sQualifiedSelectorName);
			string sSelectorName = qPmIdSelector.PmId;
			PmNode pmNodeSelector = pmNodeRoot.GetChildNode(sSelectorName);
			if (pmNodeSelector == null)
			{
				throw new ApplicationException("Unknown SelectorName '" + sSelectorName + "' in call to PmDataViewport.CopySelectorValue().");
			}
			string sDbTable = pmNodeSelector.GetDbTable();
			if (sDbTable != null && sDbTable != "")
			{
				throw new NotSupportedException("Copying selector values stored in DbTable '" + sDbTable + "' is not supported in PmDataViewport.CopySelectorValue().");
			}
			PmDataItem[] pmDataItemsSrc = pmNodeSelector.GetPmDataItemsForSelectorValue(qPmIdSelector, sSourceSelectorValue);

			//Build a collection with changed PmDataItems
			ArrayList alPmDataItems = new ArrayList();
			foreach (PmDataItem pmDataItemSrc in pmDataItemsSrc)
			{
				//Check if PmDataItem is in the collection of aggregated list
				bool bAggregated = true;
				foreach (string sSelector in qPmIdSelector.Properties.AllKeys)
				{
					string sSelectorValue2 = qPmIdSelector.Properties[sSelector];
					if (pmDataItemSrc.QualifiedPmId.Properties[sSelector] != sSelectorValue2)
					{
						bAggregated = false;
						break;
					}
				}

				if (bAggregated)
				{


					PmNode pmNodeItemSrc = pmNodeRoot.GetChildNode(pmDataItemSrc.PmId);
					string sDontCopy = pmNodeItemSrc.GetPropertyInherited("DontCopy");

					if (sDontCopy != "true")
					{
						NameValueList nvSelectors = new NameValueList(pmDataItemSrc.GetSelectors());
						nvSelectors[sSelectorName] = sDestSelectorValue;

						//Add DataItem to the collection
						PmDataItem pmDataItemNew = new PmDataItem(pmDataItemSrc.PmId, pmDataItemSrc.ArraySize, pmDataItemSrc.DefVal, nvSelectors);
						pmDataItemNew.SetValues(pmDataItemSrc.GetValues());
						alPmDataItems.Add(pmDataItemNew);

						PmNodeDataItem pmNodeDataItemNew = (PmNodeDataItem)GetPmNode(pmDataItemNew.PmId);
						pmNodeDataItemNew.UpdatePmDataItem(pmDataItemNew);
					}
				}
			}
			//Transform ArrayList to PmDataItem[]
			PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
			alPmDataItems.CopyTo(pmDataItems);
			PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems);


			//Fire PmDataEvent
			lock (this)
			{
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, pmDataEventArgs);
				}
				foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
				{
					pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, pmDataEventArgs);
				}
			}
		}

		/// <summary>
		/// Copies each listed selector value from one selector subtree to another. Target PmIds are
		/// made by swapping the name prefix: with source "Src", dest "Dst" and node "Src.a", the
		/// target is "Dst" + "Src.a".Substring(3) = "Dst.a". Each index is read from the source
		/// DbTable or item and written to the destination DbTable or item. Targets with no node are
		/// skipped.
		/// </summary>
		public void CopySelectorValues(string sSourceSelectorName, string sDestSelectorName, string[] saSelectorValues)
		{
			PmNode pmNodeSelectorSrc = pmNodeRoot.GetChildNode(sSourceSelectorName);
			if (pmNodeSelectorSrc == null)
			{
				throw new ApplicationException("Unknown SourceSelectorName '" + sSourceSelectorName + "' in call to PmDataViewport.CopySelectorValues().");
			}
			string sSourceDbTable = pmNodeSelectorSrc.GetDbTable();
			PmNode pmNodeSelectorDest = pmNodeRoot.GetChildNode(sDestSelectorName);
			if (pmNodeSelectorDest == null)
			{
				throw new ApplicationException("Unknown DestSelectorName '" + sDestSelectorName + "' in call to PmDataViewport.CopySelectorValues().");
			}
			string sDestDbTable = pmNodeSelectorDest.GetDbTable();
			NameValueList nvSrcSelectors = new NameValueList();
			NameValueList nvDestSelectors = new NameValueList();
			ArrayList alPmDataItems = new ArrayList();
			foreach (string sSelectorValue in saSelectorValues)
			{
				// Creates the destination value first, which sends its own event for the new empty
				// items before any values are copied.
				CreateSelectorValue(sDestSelectorName, sSelectorValue);
				nvSrcSelectors[sSourceSelectorName] = sSelectorValue;
				nvDestSelectors[sDestSelectorName] = sSelectorValue;
				PmNode p = pmNodeSelectorSrc;
				while (true)
				{
					// GetNextNode is called before the descendant test, so the source selector
					// node itself is skipped, unlike the other subtree walks here.
					p = PmNode.GetNextNode(p);
					if (!pmNodeSelectorSrc.IsParentOf(p))
					{
						break;
					}
					if (p is PmNodeDataItem)
					{
						PmNodeDataItem pmNodeDataItemSrc = (PmNodeDataItem)p;
						string sPmIdDest = sDestSelectorName + pmNodeDataItemSrc.PmId.Substring(sSourceSelectorName.Length);
						PmNodeDataItem pmNodeDataItemDest = (PmNodeDataItem)pmNodeRoot.GetChildNode(sPmIdDest);
						if (pmNodeDataItemDest != null)
						{
							for (int i = 0; i < pmNodeDataItemSrc.ArraySize; i++)
							{
								string sValue;
								if (sSourceDbTable != null && sSourceDbTable != "")
								{
									sValue = pmDataManager.GetDbValue(sSourceDbTable, p.PmId, sSelectorValue, i);
								}
								else
								{
									sValue = pmNodeDataItemSrc.GetOrCreatePmDataItem(nvSrcSelectors).GetValue(i);
								}
								if (sDestDbTable != null && sDestDbTable != "")
								{
									pmDataManager.SetDbValue(sDestDbTable, pmNodeDataItemDest.PmId, sSelectorValue, i, sValue);
								}
								else
								{
									PmDataItem pmDataItemDest = pmNodeDataItemDest.GetOrCreatePmDataItem(nvDestSelectors);
									pmDataItemDest.SetValue(i, sValue);
									// Each destination item is added to the event list once, at
									// index 0, while all its indices are still written.
									if (i == 0)
									{
										alPmDataItems.Add(pmDataItemDest);
									}
									pmNodeDataItemDest.UpdatePmDataItem(pmDataItemDest);
								}
							}
						}
					}
				}
				if (alPmDataItems.Count > 0)
				{
					PmDataItem[] pmDataItems = new PmDataItem[alPmDataItems.Count];
					alPmDataItems.CopyTo(pmDataItems);
					PmDataEventArgs pmDataEventArgs = new PmDataEventArgs(pmDataItems);
					lock (this)
					{
						foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
						{
							pmDataViewportClient.PmData_FromPmDataViewport_SetSilently(this, pmDataEventArgs);
						}
						foreach (PmDataViewportClient pmDataViewportClient in alPmDataViewportClients)
						{
							pmDataViewportClient.PmData_FromPmDataViewport_Distribute(this, pmDataEventArgs);
						}
					}
				}
			}
		}

		/// <summary>
		/// Throws when the PmId names no node or a node that is not a data node, so a caller's loop
		/// stops at the first unknown id.
		/// </summary>
		private void UpdatePmDataItem(PmDataItem pmDataItem)
		{
			PmNodeDataItem pmNodeDataItem = pmNodeRoot.GetChildNode(pmDataItem.PmId) as PmNodeDataItem;
			if (pmNodeDataItem != null)
			{
				pmNodeDataItem.UpdatePmDataItem(pmDataItem);
			}
			else
				throw new Exception("PmDataViewport: No PmNode with PmId=" + pmDataItem.PmId + " found.");
		}

		/// <summary>
		/// For index 3 this gives "PmDataViewport[3]".
		/// </summary>
		private string GetPmDataViewportId()
		{
			return "PmDataViewport[" + nPmDataViewportIndex.ToString() + "]";
		}


		public string GetType(string sCategory)
		{
			return htTypes.GetProperty(sCategory, "");
		}

		/// <summary>
		/// Compares with Object.Equals, so null values are handled. Only a real change stores the
		/// type and marks the category dirty, which makes IsDirty return true. Setting "A" when "A"
		/// is already stored changes nothing.
		/// </summary>
		public void SetType(string sCategory, string sType)
		{
			lock (htTypes)
			{
				string sOldType = htTypes[sCategory];
				if (!Object.Equals(sType, sOldType))
				{
					htTypes[sCategory] = sType;
					pmNodeRoot.MarkDirty(sCategory, true);
				}
			}
		}
	}
}
