using System;
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Each PmNode has a unique <see cref="string"/>: the Id. 
	/// Except for a root node, each PmNode is connected to a parent PmNode. 
	/// Each PmNode contains a list of named properties. 
	/// These properties may contain PM specific properties as well as application specific information. 
	/// PM operations interprete the PM specific information.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("{ToString()}")]
	public class PmNode
	{
		/// <summary>
		/// PmNode.
		/// </summary>
		/// <param name="properties"></param>
		public PmNode(NameValueList properties)
		{
			this.properties   = properties; 
			this.sId          = properties.GetProperty("PmId", ""); 
			this.sPmId        = this.sId;
		}
		/// <summary>
		///  Returns the PmId and the number of children.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "PmNode(" + this.PmId + ") + " +
				this.childNodes.Length + " children";
		}

		/// <summary>
		/// Property Id 
		/// </summary>
		public string Id
		{
			get { return sId; }
		}
		/// <summary>
		/// Property PmId 
		/// </summary>
		public string PmId
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return sPmId;}
		}
		/// <summary>
		/// Member GetChildNodes 
		/// </summary>
		/// <returns></returns>
		public PmNode[] GetChildNodes()
		{
			return childNodes;
		}
		/// <summary>
		/// Member AddNode 
		/// </summary>
		/// <param name="pmNode"></param>
		public void AddNode(PmNode pmNode)
		{
			// A PmNodeDataValue added to a PmNodeDataSet is always appended, even if a child with
			// the same Id already exists; every other add merges into an existing child with a
			// matching Id.
			if (!(this is PmNodeDataSet && pmNode is PmNodeDataValue))
				foreach (PmNode pmNodeExisting in childNodes)
				{
					// Two data sets only merge when Id, inherited category and "Type" all match,
					// so data sets with equal Id but different category or type live side by side.
					if (pmNode is PmNodeDataSet && pmNodeExisting is PmNodeDataSet) 
					{
						if (pmNodeExisting.Id.Equals(pmNode.Id) &&
							pmNodeExisting.GetCategory().Equals(pmNode.GetCategory()) &&
							pmNodeExisting.GetProperty("Type").Equals(pmNode.GetProperty("Type")))
						{
							// On a merge the incoming node itself is dropped; only its children
							// are moved, recursively merging further down, and the method returns
							// before the array grows.
							foreach (PmNode pmNodeChild in pmNode.childNodes)
							{
								pmNodeExisting.AddNode(pmNodeChild);
							}
							return;
						}
					}				
					else
					{ 
						if (pmNodeExisting.Id.Equals(pmNode.Id))
						{
							foreach (PmNode pmNodeChild in pmNode.childNodes)
							{
								pmNodeExisting.AddNode(pmNodeChild);
							}
							return;
						}
					}
				}

			// copy array members, add new node
			int iLength  = childNodes.Length + 1;
			// The child array is replaced by a copy one slot longer, so each add costs O(n) and
			// callers holding the old array from GetChildNodes keep seeing the previous children.
			PmNode[] pmNodeArr = new PmNode[iLength];
			childNodes.CopyTo(pmNodeArr,0);
			pmNodeArr[iLength-1] = pmNode;
			childNodes = pmNodeArr;

			// build up linked list
			if (iLength > 1)
			{
				// nextSibling links the children in array order; GetNextNode relies on this chain,
				// so the previous last child must point to the new one.
				childNodes[iLength-2].nextSibling = childNodes[iLength-1];
			}

			// SetParentNode runs after the node is in the array, which lets it recompute PmIds of
			// the new node's own children.
			childNodes[iLength-1].nextSibling = null;

			// bonding
			pmNode.SetParentNode(this);
		}

		/// <summary>
		/// Member IsQualifiedPmIdComplete 
		/// </summary>
		/// <param name="qualifiedPmId"></param>
		/// <returns></returns>
		public bool IsQualifiedPmIdComplete(QualifiedPmId qualifiedPmId)
		{
			bool bResult = true;
			if (PmId == qualifiedPmId.PmId)
			{
				for (PmNode pmNode = this; pmNode != null; pmNode = pmNode.GetParentNode())
				{
					if (pmNode.GetProperty("Indexed") == "true")
					{
						// Every indexed node on the path from this node to the root needs a
						// non-empty selector under its own PmId in the qualified id; one missing
						// or empty selector makes the id incomplete.
						string sSelectorValue = qualifiedPmId.Properties[pmNode.PmId];
						if (sSelectorValue == null)
						{
							bResult = false;
							break;
						}
						if (sSelectorValue == "")
						{
							bResult = false;
							break;
						}
					}
				}
			}
			else
			{
				// The check only makes sense for this node's own PmId, so a mismatching qualified
				// id is treated as a caller error.
				throw new ApplicationException("The PmNode PmId '" + this.PmId + 
					"' does not match the PmId '" + qualifiedPmId.PmId + "' of the QualifiedPmId.");
			}
			return bResult;
		}

		/// <summary>
		/// Member SetParentNode 
		/// </summary>
		/// <param name="pmNodeParent"></param>
		public virtual void SetParentNode(PmNode pmNodeParent)
		{
			this.pmNodeParent = pmNodeParent;

			// PmId stays equal to Id when there is no parent, when the parent is neither a
			// PmNodeDataFile nor a PmNodeDataSet, or when the parent is a PmNodeDataModel;
			// otherwise it is prefixed with the parent's PmId and a dot, e.g. parent "A.B" and Id
			// "C" give "A.C"-style paths such as "A.B.C".
			if (!(this.pmNodeParent != null &&
				!(this.pmNodeParent is PmNodeDataFile || 
				  this.pmNodeParent is PmNodeDataSet)) ||
				  this.pmNodeParent is PmNodeDataModel)
			{
				sPmId = sId;
			}
			else
			{
				// Children are re-parented here so their PmIds pick up the new prefix; in the
				// other branch they keep whatever PmId they already have.
				sPmId = this.pmNodeParent.PmId + '.' + sId;
				PmNode[] childrenArr = GetChildNodes();
				for (int i = 0; i < childrenArr.Length; i++)
				{
					childrenArr[i].SetParentNode(this);
				}			
			}
		}
		/// <summary>
		/// Member GetParentNode 
		/// </summary>
		/// <returns></returns>
		public PmNode GetParentNode()
		{
			return pmNodeParent;
		}
		/// <summary>
		/// Property RootNode 
		/// </summary>
		public PmNode RootNode 
		{
			get 
			{ 
				PmNode pmNodeCurr = this;
				while(true)
				{
					PmNode pmNodeParent = pmNodeCurr.GetParentNode();
					if (pmNodeParent == null)
					{
						return pmNodeCurr;
					}
					pmNodeCurr = pmNodeParent;
				} 
			}
		}

		/// <summary>
		/// Does this node contain the passed node as a (recursive) child?
		/// </summary>
		/// <param name="pmNode">Subject node.</param>
		/// <returns>True, iff pmNode is a child of this node or any descendant node.</returns>
		public bool IsParentOf(PmNode pmNode)
		{
			// Starts from the parent of pmNode, so a node is never reported as its own parent; a
			// null pmNode gives false.
			while (pmNode != null)
			{
				pmNode = pmNode.GetParentNode();
				if (pmNode == this)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null if not found.
		/// </summary>
		/// <param name="sPmId"></param>
		/// <returns></returns>
		public PmNode GetChildNode(string sPmId)
		{
			// speed up the common case
			if (sPmId.Equals(""))
				return this;

			// Index brackets are stripped through QualifiedPmId so only the dotted path is used
			// for the lookup.
			if (sPmId.IndexOf('[') >= 0)
			{
				sPmId = new QualifiedPmId(sPmId).PmId;
			}

			PmNode pmNodeCurr = this;
			string[] valArr  = sPmId.Split(new char[]{'.'});
			int iValCount;

			if (sId == null  ||  sId.Equals(""))
			{
				iValCount = 0;
			}
			else
			{
				// start the search at the node in the val array where the node IDs of this node and the search string match
				iValCount = 0;
				// The path may start above this node; the search skips segments until this node's
				// Id is found and returns null if it never appears, e.g. "A.B.C" searched from
				// node "B" continues with "C".
				while (!sId.Equals(valArr[iValCount]))
				{
					if (++iValCount >= valArr.Length)
					{
						return null;
					}
				}
				++iValCount;
			}

			for (; iValCount < valArr.Length; ++iValCount)
			{
				// find the next sub node
				PmNode[] childrenArr = pmNodeCurr.GetChildNodes();
				pmNodeCurr = null;
				for (int i = 0; i < childrenArr.Length; i++)
				{
					// Children are matched on Id, not PmId, one path segment per level; the first
					// child with a matching Id wins.
					if (childrenArr[i].sId.Equals(valArr[iValCount]))
					{
						pmNodeCurr = childrenArr[i];
						break;
					}
				}
				if (pmNodeCurr == null)
				{
					return null;
				}
			}
			return pmNodeCurr;
		}

		/// <summary>
		/// Member GetNextSibling 
		/// </summary>
		/// <returns></returns>
		public PmNode GetNextSibling()
		{
			return nextSibling;
		}
		
		/// <summary>
		/// A "dfs" style navigation throug the nodes.
		/// </summary>
		/// <param name="pmNode">
		/// De Node, van waaruit verder wordt gewandeld tot een hierarchisch
		/// gezien hoger gelegen Node (waarbij de eerst voorkomende Node als
		/// resultaat wordt meegegeven) i.p.v. Formula, wordt 'alles' 
		/// teruggegeven dat niet binnen de recursie ligt.
		/// </param>
		/// <returns>
		/// Eerst bepaald deze methode of het meegegeven pmNode kinderen heeft,
		/// bijvoorbeeld Value's binnen Formula's; ValueText's binnen Ranges, etc. 
		/// Als bijvoorbeeld de eerste, meegegeven Node een kind heeft,
		/// dan wordt die Node als resultaat meegegeven. Het meegegeven kind
		/// wordt dan de nieuwe pmNode en het proces wordt herhaaldt.
		/// </returns>
		public static PmNode GetNextNode(PmNode pmNode)
		{
			// Depth-first pre-order: first child, else next sibling, else the next sibling of the
			// nearest ancestor that has one; null after the last node of the whole tree.
			PmNode[] childrenArr = pmNode.GetChildNodes();
            if (childrenArr.Length != 0)
            {
                return childrenArr[0];
            }

            // see if we can skip over recursion
            PmNode pmNodeNext;
            try
            {
                pmNodeNext = pmNode.GetNextSibling();
            }
            catch (NullReferenceException)
            {
                PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmNode.GetNextNode.Exception");
                pmNodeNext = null;
            }
            // Climbing continues past the node a traversal started from, so callers bound their
            // loops with IsParentOf rather than relying on a null result.
            if (pmNodeNext == null)
            {
                // fall back to recursion. 	
                do
                {
                    pmNodeNext = pmNode.GetParentNode();
                    if (pmNodeNext == null) // end recursion
                    {
                        break;
                    }
                    pmNode = pmNodeNext;
                    pmNodeNext = pmNodeNext.GetNextSibling();
                }
                while (pmNodeNext == null);
            }
            return pmNodeNext;
        }

		[NonSerialized]
		private string sInheritedCategory = null;
		/// <summary>
		/// Member GetCategory 
		/// </summary>
		/// <returns></returns>
		public string GetCategory()
		{
			// Inherited values are cached on first use and never reset here, so a later
			// re-parenting or property change up the tree is not reflected in them.
			if (sInheritedCategory == null)
			{
				sInheritedCategory = GetPropertyInherited("Category");
			}
			return sInheritedCategory;
		}

		[NonSerialized]
		private string sInheritedDbTable = null;
		/// <summary>
		/// Member GetDbTable 
		/// </summary>
		/// <returns></returns>
		public string GetDbTable()
		{
			if (sInheritedDbTable == null)
			{
				sInheritedDbTable = GetPropertyInherited("DbTable");
			}
			return sInheritedDbTable;
        }

		[NonSerialized]
		private bool bInheritedDontProtocolChanges = false;
		[NonSerialized]
		private bool bInheritedDontProtocolChangesValid = false;
		/// <summary>
		/// Should the changes of this PmNode be protocoled?
		/// </summary>
		/// <returns></returns>
		public bool GetDontProtocolChanges()
		{
			// A separate flag marks the cached bool valid because false is both the default and a
			// real result.
			if (!bInheritedDontProtocolChangesValid)
			{
				bInheritedDontProtocolChanges = GetPropertyInherited("DontProtocolChanges").Equals("true");
				bInheritedDontProtocolChangesValid = true;
			}
			return bInheritedDontProtocolChanges;
		}
		/// <summary>
		/// Member GetProperty 
		/// </summary>
		/// <param name="sPropertyName"></param>
		/// <returns></returns>
		public string GetProperty(string sPropertyName)
		{
			return properties.GetProperty(sPropertyName, "");
		}
		/// <summary>
		/// Member GetPropertyInherited 
		/// </summary>
		/// <param name="sPropertyName"></param>
		/// <returns></returns>
		public string GetPropertyInherited(string sPropertyName)
		{
			PmNode pmNode = this;

			do
			{
				// Null is passed as the default so that an explicitly empty property still stops
				// the search at this node; only an absent property falls through to the parent.
				string sResult = pmNode.properties.GetProperty(sPropertyName, null);
				if (sResult != null)
				{
					return sResult;
				}
				pmNode = pmNode.GetParentNode();
			}
			while (pmNode != null);

			// With no value anywhere up to the root the result is the empty string, never null.
			return "";
		}
		/// <summary>
		/// Member PutProperty 
		/// </summary>
		/// <param name="sPropertyName"></param>
		/// <param name="sPropertyValue"></param>
		public void PutProperty(string sPropertyName, string sPropertyValue)
		{
			properties.PutProperty(sPropertyName, sPropertyValue);
		}
		/// <summary>
		/// Member GetProperties 
		/// </summary>
		/// <returns></returns>
		public NameValueList GetProperties()
		{
			return properties;
		}
		/// <summary>
		/// Member GetPropertiesCloned 
		/// </summary>
		/// <returns></returns>
		public NameValueList GetPropertiesCloned()
		{
			return (NameValueList)properties.Clone();
		}
		[NonSerialized]
		private int nAccessLevel = -1;
		/// <summary>
		/// Member GetAccessLevel 
		/// </summary>
		/// <returns></returns>
		public int GetAccessLevel()
		{
			try
			{
				// Evaluated on every call; the field only keeps the last result. An absent or
				// non-numeric level counts as 0.
				string acc = GetPropertyInherited("AccessLevel");
				if (acc == "") 
				{
					nAccessLevel = 0;
				}
				else
				{
					nAccessLevel = Convert.ToInt32(acc);									
				}
			}
			catch (System.Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmNode.GetAccessLevel.Exception: "+e.Message);
				nAccessLevel = 0;
			}
			return nAccessLevel;
		}
		/// <summary>
		/// Member GetUpdateModeExplicit 
		/// </summary>
		/// <returns></returns>
		public bool GetUpdateModeExplicit()
		{
			string sUpdateMode = GetProperty("UpdateMode");
			// Comparison ignores case; any other value, including empty, defers to the parent, and
			// a root without a setting means implicit.
			if (String.Compare(sUpdateMode, "Explicit", true) == 0)
			{
				return true;
			}
			else if (String.Compare(sUpdateMode, "Implicit", true) == 0)
			{
				return false;
			}
			else
			{
				PmNode pmNodeParent = GetParentNode();
				if (pmNodeParent == null) 
				{
					return false;
				}
				else
				{
					return pmNodeParent.GetUpdateModeExplicit();
				}
			}
		}
		/// <summary>
		/// Member IsDirty 
		/// </summary>
		/// <returns></returns>
		public bool IsDirty()
		{
			return bDirty;
		}
		/// <summary>
		/// Nur wenn true gesetzt wird, werden evt. Elternelemente mit gemarkt.
		/// </summary>
		/// <param name="sCategory"></param>
		/// <param name="bDirty"></param>
		public void MarkDirty(string sCategory, bool bDirty)
		{
			// Setting dirty propagates upward to every ancestor of the matching category (all
			// ancestors when sCategory is null); clearing propagates downward to all descendants
			// instead.
			if (bDirty)
			{
				for (PmNode pmNodeParent = this;
					pmNodeParent != null;
					pmNodeParent = pmNodeParent.GetParentNode())
				{
					if (sCategory == null || 
						sCategory.Equals(pmNodeParent.GetCategory()))
					{
						pmNodeParent.bDirty = bDirty;
					}
				}
			}
			else
			{
				if (sCategory == null || 
					sCategory.Equals(GetCategory()))
				{
					this.bDirty = false;
				}
				PmNode[] childrenArr = GetChildNodes();
				for (int i = 0; i < childrenArr.Length; i++)
				{
					childrenArr[i].MarkDirty(sCategory, false);
				}
			}
		}
		/// <summary>
		///  Method GetPmDataItemsForSelectorValue.
		/// </summary>
		/// <param name="qualifiedPmId"></param>
		/// <param name="sSelectorValue"></param>
		/// <returns></returns>
		public PmDataItem[] GetPmDataItemsForSelectorValue(QualifiedPmId qualifiedPmId, string sSelectorValue)
		{
			ArrayList itemAL = new ArrayList();
			PmNode pmNode = this;
			// The do/while visits this node first, then walks depth-first until GetNextNode leaves
			// this subtree.
			do
			{
				if (pmNode is PmNodeDataItem)
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
					PmDataItem[] pmDataItemArr = pmNodeDataItem.GetPmDataItems();
					foreach (PmDataItem pmDataItem in pmDataItemArr)
					{
						// Collects existing items whose selector for this node's PmId equals the
						// value, then makes sure an item for the exact selector combination from
						// the qualified id exists, creating and adding it if missing.
						if (pmDataItem.GetSelectors()[PmId] == sSelectorValue)
						{
							itemAL.Add(pmDataItem);
						}
					}

					NameValueList selectors = new NameValueList(qualifiedPmId.Properties);
					selectors[PmId] = sSelectorValue;
					PmDataItem pmDataItem1 = pmNodeDataItem.GetPmDataItem(selectors);
					if (pmDataItem1 == null)
					{
						pmDataItem1 = pmNodeDataItem.GetOrCreatePmDataItem(selectors);
						itemAL.Add(pmDataItem1);
					}
				}
				pmNode = PmNode.GetNextNode(pmNode);
			}
			while (IsParentOf(pmNode));

			PmDataItem[] itemArr = new PmDataItem[itemAL.Count];
			for (int i=0; i<itemArr.Length; i++)
			{
				itemArr[i] = (PmDataItem)itemAL[i];
			}
			return itemArr;
		}
		/// <summary>
		/// Method GetPmDataItemsForCategory.
		/// </summary>
		/// <param name="sCategory"></param>
		/// <returns></returns>
		public PmDataItem[] GetPmDataItemsForCategory(string sCategory)
		{
			ArrayList itemAL = new ArrayList();
			PmNode pmNode = this;
			do
			{
				if (pmNode is PmNodeDataItem pmNodeDataItem)
				{
                    if (sCategory == null || pmNode.GetCategory().Equals(sCategory))
                    {
                        itemAL.AddRange(pmNodeDataItem.GetPmDataItems());
                    }
                }
				pmNode = PmNode.GetNextNode(pmNode);
			}
			while (IsParentOf(pmNode));

			PmDataItem[] itemArr = new PmDataItem[itemAL.Count];
			itemAL.CopyTo(itemArr);
			return itemArr;
		}
		/// <summary>
		/// Method GetNonTransientPmDataItemsForCategory.
		/// </summary>
		/// <param name="sCategory"></param>
		/// <returns></returns>
		public PmDataItem[] GetNonTransientPmDataItemsForCategory(string sCategory)
		{
			ArrayList itemAL = new ArrayList();
			PmNode pmNode = this;
			do
			{
				if (pmNode is PmNodeDataItem)
				{
					if (sCategory == null || pmNode.GetCategory().Equals(sCategory))
					{
						if (!pmNode.GetPropertyInherited("Transient").Equals("true"))
						{
							// Only nodes without an inherited DbTable are collected, in addition
							// to the category and Transient filters.
							if (pmNode.GetDbTable() == "")
							{
								PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
								foreach (PmDataItem pmDataItem in pmNodeDataItem.GetPmDataItems())
								{
									itemAL.Add(pmDataItem);
								}
							}
						}
					}
				}
				pmNode = PmNode.GetNextNode(pmNode);
			}
			while (IsParentOf(pmNode));

			PmDataItem[] itemArr = new PmDataItem[itemAL.Count];
			for (int i=0; i<itemArr.Length; i++)
			{
				itemArr[i] = (PmDataItem)itemAL[i];
			}
			return itemArr;
		}
		/// <summary>
		/// Completes the subtree by creating the missing DataItems. 
		/// </summary>
		/// <param name="pmNodeStart">
		/// The root node, where the completition shall start.
		/// </param>
		/// <param name="sCategory">
		/// Is only used for DataItems.
		/// </param>
		/// <param name="nvlSelectors">
		/// </param>
		/// <remarks>
		/// Why implemented this way:
		/// <para>- GetChildNodes() and autocreation of DataItems makes resurion more difficult.</para>
		/// <para>- GetNextNode() doesn't know about Selectors and multidimensional data models</para>
		/// <para>=> implement specific complete algorithm instead of using Queries.</para>
		/// <para>Another approach, which operates top-down through the PmTree, would complete a higher level with 
		/// default values, every time the function is called => is not applicable.</para> 
		/// </remarks>
		public static void CompleteSubTree(PmNode pmNodeStart, string sCategory, NameValueList nvlSelectors)
		{
			PmNode pmNode = pmNodeStart;
			// The root must be a PmNodeDataModel; any other root makes this cast throw.
			PmNodeDataModel pmNodeDataModelRoot = (PmNodeDataModel)pmNodeStart.RootNode;

			do
			{	
				// An indexed node is expanded once per selector value reported by the root data
				// model; each child subtree is completed with that value added under the node's
				// PmId.
				if (nvlSelectors != null && pmNode.GetProperty("Indexed").Equals("true"))
				{
					QualifiedPmId qualifiedPmId = new QualifiedPmId(pmNode.PmId, nvlSelectors);
					string[] sSelectorValueArr = pmNodeDataModelRoot.GetSelectorValues(qualifiedPmId);
					// The selector list is cloned so values set for this index never leak into the
					// caller's list or sibling subtrees.
					NameValueList nvlSelectorsOfIndexedNode = (NameValueList)nvlSelectors.Clone();
					for (int i=0; i < sSelectorValueArr.Length; i++)
					{
						nvlSelectorsOfIndexedNode.PutProperty(pmNode.PmId, sSelectorValueArr[i]);
						PmNode[] childArr = pmNode.GetChildNodes();
						for (int j=0; j<childArr.Length; j++)
						{
							CompleteSubTree(childArr[j], sCategory, nvlSelectorsOfIndexedNode);
						}
					}
					// Children were handled by the recursion above, so traversal skips the indexed
					// node's subtree: next sibling, or climbing until a sibling is found or the
					// walk leaves pmNodeStart.
					for (PmNode pmNodeParent = pmNode; ; ) 
					{
						PmNode pmNodeNextSibling = pmNodeParent.GetNextSibling();
						if (pmNodeNextSibling == null)
						{
							pmNodeParent = pmNodeParent.GetParentNode();
							if (!pmNodeStart.IsParentOf(pmNodeParent))
							{
								pmNode = pmNodeParent;
								break;
							}
						}
						else 
						{
							pmNode = pmNodeNextSibling;
							break;
						}
					}
				} 
				else
				{
					if (pmNode is PmNodeDataItem)
					{
						if (sCategory == null || pmNode.GetCategory().Equals(sCategory))
						{
							PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
							pmNodeDataItem.GetOrCreatePmDataItem(nvlSelectors);
						}
					}
					pmNode = PmNode.GetNextNode(pmNode);
				}
			}
			while (pmNodeStart.IsParentOf(pmNode));
		}

		/// <summary>
		/// Removes all appearences of PmDataItem's in this node recursively,
		/// which are of the current category.
		/// </summary>
		/// <param name="pmNodeStart"></param>
		/// <param name="sCategory"></param>
		public static void StripSubTree(PmNode pmNodeStart, string sCategory)
		{
			PmNode pmNode = pmNodeStart;
			do
			{	
				if (pmNode is PmNodeDataItem)
				{
					if (sCategory == null || pmNode.GetCategory().Equals(sCategory))
					{
						PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
						pmNodeDataItem.RemovePmDataItems();
					}
				}
				pmNode = PmNode.GetNextNode(pmNode);
			}
			while (pmNodeStart.IsParentOf(pmNode));			
		}
		public PmNode CloneBySerializing()
		{
			StopWatches.Instance.Reset("PmNode.CloneBySerializing");
			try
			{
				// The serialized copy lacks parent, sibling links and dirty state because those
				// fields are NonSerialized; RefreshBondings rebuilds them.
				PmNode clone = (PmNode)Utils.CloneBySerializing(this);
				clone.RefreshBondings();
				return clone;
			}
			catch (Exception e)
			{
				// On failure the error is reported and null is returned, so callers must check the
				// result.
				ErrorHandling.Raise(e);
				return null;
			}
			finally
			{
				StopWatches.Instance.LogTotalTime("PmNode.CloneBySerializing");
			}
		}

		public virtual PmNode CreateDeepClone()
		{
			PmNode clone = new PmNode((NameValueList)this.properties.Clone());
			clone.CopyFrom(this);
			return clone;
		}
		protected virtual void CopyFrom(PmNode srcPmNode)
		{
			// Cached inherited values are copied as they are, so the clone keeps them even after
			// being placed under a different parent.
			this.bInheritedDontProtocolChanges  = srcPmNode.bInheritedDontProtocolChanges;
			this.bInheritedDontProtocolChangesValid = srcPmNode.bInheritedDontProtocolChangesValid;
			this.nAccessLevel            = srcPmNode.nAccessLevel;
			this.sId                     = srcPmNode.sId;
			this.sInheritedCategory      = srcPmNode.sInheritedCategory;
			this.sInheritedDbTable       = srcPmNode.sInheritedDbTable;
			this.sPmId                   = srcPmNode.sPmId;

			PmNode[] childNodeArr = srcPmNode.childNodes;
			foreach (PmNode childNode in childNodeArr)
			{
				// Children are cloned recursively and attached via AddNode, which sets their
				// parent to the clone and rebuilds sibling links.
				this.AddNode(childNode.CreateDeepClone());
			}
		}

		void RefreshBondings()
		{
			this.bDirty = false;
			this.pmNodeParent = null;
			PmNode[] sourceChildNodes = this.childNodes;
			// Children are re-added one by one through AddNode so sibling links, parents and PmIds
			// are rebuilt; each child is refreshed first so its own subtree is rebound before it
			// is attached.
			this.childNodes = new PmNode[0];
			for (int i = 0; i < sourceChildNodes.Length; i++)
			{
				sourceChildNodes[i].RefreshBondings();
				this.AddNode(sourceChildNodes[i]);
			}
		}


		/// <summary>
		///  Method BreakBondings.
		///  These values are set:
		///  - childNodes become new PmNode[0].
		///  - pmNodeParent becomes null.
		///  - nextSibling becomes null.
		///  </summary>
		///  <remarks>
		///  Break Bondings is needed to prevent memory leaks, because C# keeps references on objects, 
		///  even if they are not used any more. Before such an object can be deleted by the garbage 
		///  collector, all references have to be deleted. 
		///  
		///  This cleanup is needed for child objects and other objects that the current object is referenced to.
		///  For example, if matrixModel and configChangeVisualizer call 'matrixConfig.RemoveChildNode(pmNodeCopied);',
		///  where pmNodeCopied is 'this', then 'matrixConfig' doesn't reference this node any more. But 
		///  configChangeVisualizer still references the node (through a property). 'matrixModel' doesn't anymore,
		///  because reference is deleted there.
		///  
		///  For each child object, BreakBondings() is called recursively.
		///  </remarks>
		public void BreakBondings()
		{
			// Children are detached first, recursively, so the whole subtree loses its parent and
			// sibling references.
			for (int i = 0; i < this.childNodes.Length; i++)
			{
				this.childNodes[i].BreakBondings();
			}
			this.childNodes = new PmNode[0];
			this.pmNodeParent = null;  
			this.nextSibling = null;
		}

        [NonSerialized]
        protected PmNode pmNodeParent = null;
        [NonSerialized]
        protected bool bDirty = false;

        protected NameValueList properties;
        protected string sId;
        protected string sPmId;

        [NonSerialized]
        private PmNode nextSibling = null;
        private PmNode[] childNodes = new PmNode[0];
	}
	[Serializable]
	public class PmNodeConstraint : PmNode
	{
		private string sOperator;
		private string sOperand;
		public PmNodeConstraint(NameValueList properties) : base(properties)
		{
			this.sOperator     = properties.GetProperty("Operator", "");
			this.sOperand      = properties.GetProperty("Operand", "");
		}

		public string Operator
		{
			get { return sOperator; }
		}
		public string Operand
		{
			get { return sOperand; }
		}
		public bool GetFulfilled(int nIdx, string sValue)
		{
			PmNode[] pmNodeArr = this.GetChildNodes();
			// A leaf constraint compares the value to a limit; a constraint with children combines
			// them with And or Or.
			if (pmNodeArr.Length < 1)
			{
				float limitValue;
				float sampleValue;
				QualifiedPmId qualifiedPmId = new QualifiedPmId(sOperand);
				// The operand is first tried as a node path from the root; only when no node
				// matches is it read as a literal token list indexed by nIdx.
				PmNode pmNodeOperand = this.RootNode.GetChildNode(qualifiedPmId.PmId);
				if (pmNodeOperand != null)
				{
					if (pmNodeOperand is PmNodeDataItem)
					{
						PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNodeOperand;
						// A node operand always uses value index 0 of its data item, whatever nIdx
						// is.
						string sOperandValue = pmNodeDataItem.GetOrCreatePmDataItem().GetValue(0);
						limitValue  = PmConversion.ToFloat(sOperandValue); 
						sampleValue = PmConversion.ToFloat(sValue); 
					}
					else
					{
						throw new Exception("Constraint '" + this.sPmId + "' refers to a PmNode which is not a PmDataItem.");
					}					
				}
				else
				{
					try
					{
						limitValue  = PmConversion.ToFloat(Parsing.getValFromTokenString(sOperand, nIdx));
						sampleValue = PmConversion.ToFloat(sValue);
					}
					catch (Exception)
					{
						throw new Exception("Constraint '" + this.sPmId + "': Operand is not a number.");
					}
				}
				// Limits are inclusive: a value equal to the limit passes. Unknown operators on a
				// leaf always pass.
				if (sOperator.Equals("LowerLimit"))
				{
					if (sampleValue < limitValue) return false;
				}
				else if (sOperator.Equals("UpperLimit"))
				{
					if (sampleValue > limitValue) return false;
				}
			}
			else if (String.Compare(sOperator,"And",true) == 0)
			{
				for (int i = 0; i < pmNodeArr.Length; i++)
				{
					if (!((PmNodeConstraint)pmNodeArr[i]).GetFulfilled(nIdx, sValue)) return false;
				}
			}
			else
			{
				if (String.Compare(sOperator,"Or",true) == 0)
				{
					for (int i = 0; i < pmNodeArr.Length; i++)
					{
						if (((PmNodeConstraint)pmNodeArr[i]).GetFulfilled(nIdx, sValue)) return true;
					}
					return false;
				}				
			}
			// An empty And and unknown operators with children fall through to true.
			return true;
		}

		public override PmNode CreateDeepClone()
		{
			PmNodeConstraint clone = new PmNodeConstraint((NameValueList)this.properties.Clone());
			clone.CopyFrom(this);
			return clone;
		}
		protected override void CopyFrom(PmNode srcPmNode)
		{
			base.CopyFrom(srcPmNode);
			PmNodeConstraint srcPmNodeConstraint = srcPmNode as PmNodeConstraint;
			this.sOperand = srcPmNodeConstraint.sOperand;
			this.sOperator = srcPmNodeConstraint.sOperator;
		}
	}

	[Serializable]
	public class PmNodeDataFile : PmNode
	{
		public PmNodeDataFile(NameValueList properties) : base(properties)
		{
			// A data file contributes no Id, and children of a data file take its empty PmId as
			// prefix.
			sId = "";
			sPmId = "";
		}

		public override PmNode CreateDeepClone()
		{
			PmNodeDataFile clone = new PmNodeDataFile((NameValueList)this.properties.Clone());
			clone.CopyFrom(this);
			return clone;
		}
		protected override void CopyFrom(PmNode srcPmNode)
		{
			base.CopyFrom(srcPmNode);
		}
	}
}
