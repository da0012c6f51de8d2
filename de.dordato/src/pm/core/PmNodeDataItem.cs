using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// The PmNodeDataItem represents an XML element in the PmModel XML
	/// file with the tag DataItem.
	/// 
	/// <p> One PmNodeDateItem object contains all
	/// PmDataItem objects with the ID defined in the xml element.<br>
	/// The PmDataItem object (and therefore value) is selected by giving
	/// the corresponding NameValueList.
	/// 
	/// <p> Since a PmNodeDataItem object can describe more than
	/// one PmDataItem object the is an additional HashTable containing all
	/// the additionally needed PmDataItem objects.<br>
	/// The following properties do not apply to PmDataItem objects:<br>
	/// - Indexed<br>
	/// 
	/// <p> This node accepts the following properties:<br>
	/// - comment<br>
	/// - ArraySize<br>
	/// - Category<br>
	/// - DataType<br>
	/// - DefVal<br>
	/// - Default<br>
	/// - EmptySelectorAllowed<br>
	/// - Name<br>
	/// - PmId<br>
	/// - Transient<br>
	/// - OpcLoadingTransaction<br>
	/// - OpcLoadingTransactionOrder
	/// </summary>
	[Serializable]
	public class PmNodeDataItem : PmNode, IDeserializationCallback
	{
		private int nArraySize;
		private string sDataType;
		[NonSerialized]
		private Hashtable htPmDataItems = null;

		public event EventHandler PmSelectorChanged;

		protected virtual void OnPmSelectorChanged(System.EventArgs e)
		{
			if (null != PmSelectorChanged)
			{
				PmSelectorChanged(this, e);
			}
		}//OnPmSelectorChanged

		/// <summary>
		/// Initializes the node
		/// </summary>
		/// <param name="properties">GSD</param>
		public PmNodeDataItem(NameValueList properties) : base(properties)
		{
			this.Init(properties);
		}//ctor

		public void Init(NameValueList properties)
		{
			foreach(string key in properties.AllKeys)
			{
				this.properties[key] = properties[key];
			}

			// PmId
			string sPrevPmId = this.PmId;

			// own default value
			PmDataItem defaultPmDataItem = this.GetPmDataItem( new NameValueList() );

			// ArraySize
			try
			{
				// A non-numeric ArraySize falls back to 1 instead of failing construction.
				this.nArraySize = Convert.ToInt32( this.properties.GetProperty( "ArraySize", "1" ) );
			}
			catch(Exception exc)
			{
				this.nArraySize = 1;
			}

			// DataType
			this.sDataType = this.properties.GetProperty("DataType", "String");
			// Only these four type names are accepted, and the comparison is case-sensitive.
			if (this.sDataType != "String" &&
				this.sDataType != "int" &&
				this.sDataType != "float" &&
				this.sDataType != "double" )
			{
				throw new ApplicationException("Unknown DataType '" + this.sDataType + "' in PmDataItem '" + this.PmId + "'!");
			}

			// Indexed - not allowed for PmDataItem
			if(properties["Indexed"] == "true")
			{
				ErrorHandling.Raise(ErrorHandling.Level.Error, "PmDataItem '" + this.PmId + "' has Indexed=\"true\"; this is allowed for PmNodes only.");
			}

			if (defaultPmDataItem != null)
			{
				// The default item is keyed by the bare PmId captured before the properties were
				// merged, so removing it here lets a changed PmId or ArraySize take effect when
				// the default is recreated below.
				this.htPmDataItems.Remove(sPrevPmId);
				PmDataItem newDefaultPmDataItem = this.GetOrCreatePmDataItem(new NameValueList());

				// synchronize default
				int nLastEntryIdx = Math.Min(newDefaultPmDataItem.ArraySize, defaultPmDataItem.ArraySize);
				for(int i = 0; i < nLastEntryIdx; i++)
				{
					newDefaultPmDataItem.SetValue(i, defaultPmDataItem.GetValue(i) );
				}
			}
		}//Init


		/// <summary>
		/// Removes the PmDataItem with the given selectors from the dataline
		/// </summary>
		/// <param name="nvlSelectors">given selectors</param>
		public void RemovePmDataItem(NameValueList nvlSelectors)
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			string sQPmId = QualifiedPmId.GetQualifiedPmId( this.PmId, nvlSelectors );
			this.htPmDataItems.Remove(sQPmId);
		}//RemovePmDataItem


		/// <summary>
		/// Removes all the PmDataItems from the dataline
		/// </summary>
		public void RemovePmDataItems()
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			this.htPmDataItems.Clear();
		}//RemovePmDataItems


		public PmDataItem[] GetPmDataItems()
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			int nCount = this.htPmDataItems.Count;

			if (nCount > 0)
			{
				PmDataItem[] arrPmDataItems = new PmDataItem[nCount];

				int i = 0;
				IEnumerator en = this.htPmDataItems.Values.GetEnumerator();
				while (en.MoveNext())
				{
					arrPmDataItems[i++] = (PmDataItem)en.Current;
				}

				return arrPmDataItems;
			}
			else
			{
				// With no stored items, a default item is created and stored, so this call never
				// returns an empty array and it can mark the node dirty.
				return new PmDataItem[] { this.GetOrCreatePmDataItem() };
			}
		}//GetPmDataItems


		/// <summary>
		/// An item is only complete if it carries a selector value for this node and for every
		/// ancestor marked Indexed="true".
		/// </summary>
		private bool ExistAllSelectorValues(PmDataItem pmDataItem)
		{
			for (PmNode node = this; null != node; node = node.GetParentNode())
			{
				if ("true" == node.GetProperty("Indexed"))
				{
					if (null == pmDataItem.QualifiedPmId.Properties.GetProperty(node.PmId, null))
					{
						return false;
					}
				}
			}
			return true;
		}

		public PmDataItem[] GetPmDataItems(NameValueList nvlSelectors)
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			ArrayList arrPmDataItems = new ArrayList();
			PmDataItem[] pmDataItems;

			// Items are returned only if they match the given selectors and also define every
			// indexed ancestor's selector.
			foreach(PmDataItem pmDI in this.htPmDataItems.Values)
			{
				if (nvlSelectors.GetCompatible( pmDI.QualifiedPmId.Properties ) )
				{
					if (ExistAllSelectorValues(pmDI))
					{
						arrPmDataItems.Add(pmDI);
					}
				}
			}

			pmDataItems = new PmDataItem[arrPmDataItems.Count];
			arrPmDataItems.CopyTo(pmDataItems);

			return pmDataItems;
		}//GetPmDataItems


		public PmDataItem GetPmDataItem(NameValueList nvlSelectors)
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			string sQPmId = QualifiedPmId.GetQualifiedPmId( this.PmId, nvlSelectors );
			PmDataItem pmDataItem = (PmDataItem)this.htPmDataItems[sQPmId];

			return pmDataItem;
		}//GetPmDataItem


		public PmDataItem GetPmDataItem( string sQualifiedPmId)
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			if( sQualifiedPmId == null)
			{
				// A null id stands for the default item, which is keyed by the bare PmId.
				sQualifiedPmId = this.PmId;
			}
			
			PmDataItem pmDataItem = (PmDataItem)this.htPmDataItems[sQualifiedPmId];
			return pmDataItem;
		}//GetPmDataItem


		public PmDataItem GetOrCreatePmDataItem()
		{
			return this.GetOrCreatePmDataItem(new NameValueList());
		}//GetOrCreatePmDataItem


		public PmDataItem GetOrCreatePmDataItem(NameValueList nvlSelectors)
		{
			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			string sQPmId = "";
			sQPmId = QualifiedPmId.GetQualifiedPmId( this.PmId, nvlSelectors );
			PmDataItem pmDataItem = (PmDataItem)this.htPmDataItems[sQPmId];

			// create new if not exists.
			if (pmDataItem == null)
			{
				// New items start with DefVal in every slot and with this node's current
				// ArraySize.
				pmDataItem = new PmDataItem(this.PmId, this.nArraySize, this.properties.GetProperty( "DefVal", "" ), nvlSelectors );
				this.htPmDataItems[sQPmId] = pmDataItem;
				// The new item is already in the table, so this call only compares values and
				// registers its selectors with the root. It does not mark the node dirty.
				this.UpdatePmDataItem(pmDataItem);
			}
			return pmDataItem;
		}//GetOrCreatePmDataItem


		internal void SwapPmDataItems(NameValueList nvlSelectors1, NameValueList nvlSelectors2)
		{
			if( this.htPmDataItems == null)
			{
				// nothing to do.
				return;
			}

			ArrayList arrPmDataItems1 = new ArrayList();
			ArrayList arrPmDataItems2 = new ArrayList();
			PmDataItem pmDataItem = null;

			foreach (PmDataItem pmDI in this.htPmDataItems.Values)
			{
				int pmDICount = 0;

				if (nvlSelectors1.GetCompatible( pmDI.QualifiedPmId.Properties ) )
				{
					arrPmDataItems1.Add(pmDI);
					pmDICount++;
				}

				if (nvlSelectors2.GetCompatible( pmDI.QualifiedPmId.Properties ) )
				{
					arrPmDataItems2.Add(pmDI);
					pmDICount++;
				}

				// An item matching both selector sets would have nowhere to go, so the swap is
				// refused before the table is modified.
				if(pmDICount > 1)
				{
					throw new System.ApplicationException("The PmDataItem with qualified PmId '" + pmDI.QualifiedPmId.ToString()
						+ "' is compatible to the selector value '" + nvlSelectors1.ToString() + "' as well as '"
						+ nvlSelectors2.ToString() + "'. Swapping is not possible.");
				}
			}


			// prepare for swapping
			for(int i  = 0; i < arrPmDataItems1.Count; i++)
			{
				pmDataItem = (PmDataItem)arrPmDataItems1[i];
				this.htPmDataItems.Remove(pmDataItem.QualifiedPmId.ToString());
			}

			for(int i  = 0; i < arrPmDataItems2.Count; i++)
			{
				pmDataItem = (PmDataItem)arrPmDataItems2[i];
				this.htPmDataItems.Remove(pmDataItem.QualifiedPmId.ToString());
			}


			// Swapping 1: arrPmDataItems1
			for(int i = 0; i < arrPmDataItems1.Count; i++)
			{
				pmDataItem = (PmDataItem)arrPmDataItems1[i];

				// swap
				foreach(string sKey in pmDataItem.QualifiedPmId.Properties.AllKeys)
				{
					// Only selector keys present in the target set are rewritten. Other selectors
					// keep their values, and the key is rebuilt from the changed QualifiedPmId.
					if(nvlSelectors2[sKey] != null)
					{
						pmDataItem.QualifiedPmId.Properties[sKey] = nvlSelectors2[sKey];
					}
				}
				this.htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
			}


			// Swapping 2: arrPmDataItems2
			for(int i = 0; i < arrPmDataItems2.Count; i++)
			{
				pmDataItem = (PmDataItem)arrPmDataItems2[i];

				// swap
				foreach(string sKey in pmDataItem.QualifiedPmId.Properties.AllKeys)
				{
					if(nvlSelectors1[sKey] != null)
					{
						pmDataItem.QualifiedPmId.Properties[sKey] = nvlSelectors1[sKey];
					}
				}

				this.htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
			}
		}





		/// <summary>
		/// Updates the value of a PmDataItem by replacing it with a new PmDataItem
		/// </summary>
		/// <param name="pmDataItem"></param>
		/// <returns></returns>
		public bool UpdatePmDataItem(PmDataItem pmDataItem)
		{
			bool bValueChanged = false;

			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			string sQPmId = pmDataItem.QualifiedPmId.ToString();
			PmDataItem pmDataItemOld = (PmDataItem)this.htPmDataItems[sQPmId];

			if (pmDataItemOld != null)
			{
				string [] arrValues_new = pmDataItem.GetValues();

				if (! pmDataItemOld.IsSameValues(arrValues_new)) // if dataItem exists already
				{
					// value has changed
					// -> update value
					// -> leave other property values such as min or max untouched!!
					bValueChanged = true;

					// Only the values are copied into the stored instance. The caller's object is
					// not stored, and other data on the stored item is kept.
					pmDataItemOld.SetValues(arrValues_new);

					if( this.GetPropertyInherited("Transient") != "true" )
					{
						// Despite its name, this flag is true when some selector value is empty,
						// and in that case the change is not marked dirty.
						bool bAll_Selectors_defined = false;
						if( this.GetPropertyInherited("EmptySelectorAllowed") != "true" )
						{
							NameValueList nvlSelectors = pmDataItem.QualifiedPmId.Properties;
							foreach(string key in nvlSelectors.AllKeys)
							{
								if(nvlSelectors[key] == "")
								{
									bAll_Selectors_defined = true;
									break;
								}
							}
						}

						if(bAll_Selectors_defined == false)
						{
							this.MarkDirty(this.GetCategory(), true);
						}
					}
				}
				else // if dataItem exists already and value is the same as before
				{
					// value has not changed
					// nothing to do here
				}
			}
			else
			{
				// add new pmDataItem
				bValueChanged = true;

				try
				{
					// A clone is stored, so later changes to the caller's object do not reach the
					// table. If cloning fails, the error is raised and the item is not added.
					this.htPmDataItems[sQPmId] = pmDataItem.GetDeepClone();
				}
				catch(Exception exc)
				{
					ErrorHandling.Raise(exc);
				}

				if( this.GetPropertyInherited("Transient") != "true" )
				{
					bool bAll_Selectors_defined = false;
					// Unlike the update path above, empty selectors suppress dirty marking here
					// even when EmptySelectorAllowed is true.
					NameValueList nvlSelectors = pmDataItem.QualifiedPmId.Properties;
					foreach(string key in nvlSelectors.AllKeys)
					{
						if(nvlSelectors[key] == "")
						{
							bAll_Selectors_defined = true;
							break;
						}
					}

					if(bAll_Selectors_defined == false)
					{
						this.MarkDirty(this.GetCategory(), true);
					}	
				}
			}

			PmNode rootNode = this.RootNode;

			if (rootNode is PmNodeDataModel)
			{
				PmNodeDataModel modelNode = (PmNodeDataModel) rootNode;
				// Every stored or updated item reports its selector values to the root model, so
				// the root's selector list grows with the data.
				modelNode.UpdateSelectors(pmDataItem.QualifiedPmId);
			}
				
			return bValueChanged;
		}//UpdatePmDataItem


		public int ArraySize
		{
			get { return(this.nArraySize); }
		}

		public string DataType
		{
			get { return(this.sDataType); }
		}


		public string DefaultValueString
		{
			get { return(this.properties.GetProperty( "DefVal", "" )); }
		}


		/// <summary>
		/// PmDataItem with the GSD properties as a node on its own.<br>
		/// This node ist just an bookmark and cannot be applied to any controller.
		/// </summary>
		/// <returns></returns>
		public override PmNode CreateDeepClone()
		{
			PmNodeDataItem clone = new PmNodeDataItem( (NameValueList) this.properties.Clone() );

			clone.CopyFrom( this );
			return clone;
		}

		protected override void CopyFrom( PmNode srcPmNode )
		{
			base.CopyFrom( srcPmNode );

			PmNodeDataItem src = srcPmNode as PmNodeDataItem;

			this.nArraySize = src.nArraySize;
			this.sDataType = src.sDataType;

			// The clone starts with no data items, no parent and no subscribers, and it is not
			// dirty. Only the definition is copied.
			this.htPmDataItems = null;
			this.bDirty = false;
			this.pmNodeParent = null;
			this.PmSelectorChanged = null;
		}//CopyFrom

		/// <summary>
		/// The item table is not serialized, so after deserialization it is rebuilt lazily. Parent
		/// links and event handlers are dropped here as well.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender) 
		{
			this.bDirty = false;
			this.pmNodeParent = null;
			this.PmSelectorChanged = null;
		}

		public void DeleteSelectorValue(string sQualifiedSelectorName, string sSelectorValue)
		{
			QualifiedPmId qPmIdSelector = new QualifiedPmId(sQualifiedSelectorName);
			string sSelectorName = qPmIdSelector.PmId;
			ArrayList arrPmDataItemIDsToRemove = new ArrayList();

			if( this.htPmDataItems == null)
			{
				// lazy initialisation of htPmDataItems
				this.htPmDataItems = new Hashtable();
			}

			foreach(string pmDataItemID in this.htPmDataItems.Keys)
			{
				try
				{
					PmDataItem pmDataItem = (PmDataItem) this.htPmDataItems[pmDataItemID];
					NameValueList pmDataItemSelectors = pmDataItem.GetSelectors();
					string sPmDataItemSelectorValue = pmDataItemSelectors[sSelectorName];
					if (sPmDataItemSelectorValue == sSelectorValue)
					{
						bool bToRemove = true;
						// The qualifiers of the selector name act as a filter: only items that
						// agree on every qualifier it sets are removed.
						foreach(string sKey in pmDataItemSelectors.AllKeys)
						{
							string sPropValue = qPmIdSelector.Properties[sKey];
							if(sPropValue != null)
							{
								if(sPropValue != pmDataItemSelectors[sKey])
								{
									bToRemove = false;
									break;
								}
							}
						}
						if(bToRemove)
						{
							arrPmDataItemIDsToRemove.Add(pmDataItemID);
						}
					}
				}
				catch (Exception exc)
				{
				}
			}

			// Keys are collected first and removed after enumerating, because removing from a
			// Hashtable while enumerating it throws.
			if (arrPmDataItemIDsToRemove.Count > 0)
			{
				foreach(string sKey in arrPmDataItemIDsToRemove)
				{
					 this.htPmDataItems.Remove(sKey);
					 this.MarkDirty(null,true);
				}
			}
		}


	}//PmNodeDataItem
}
