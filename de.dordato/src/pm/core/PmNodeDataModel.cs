using System;
using System.Collections;
using System.Resources;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// The PmNodeDataModel represents an XML element in the PmModel XML
	/// file with the tag DataModel.
	/// 
	/// <p> One PmNodeDataModel node does not directly corresponds to any PmDataItems.
	/// They are stored in all PmNodeDataItem nodes somewhere in the node tree   
	/// that is spanned by the PmNodeDataModel node.<br>
	/// Therefore, this node is the place for a global status of all the 
	/// PmDataItems.
	/// 
	/// <p> The following properties do not apply to PmNodeDataModel ojects:<br>
	/// - none
	/// 
	/// <p> This node accepts the following properties:<br>
	/// - Name<br>
	/// 
	/// </summary>
	[Serializable]
	public class PmNodeDataModel : PmNode
	{
		/// <summary>
		/// initializes the node
		/// </summary>
		/// <param name="properties">GSD</param>
		public PmNodeDataModel(NameValueList properties) : base(properties)
		{
			this.sName = properties.GetProperty("Name", "");
		}//ctor


		public void ClearSelectors()
		{
			this.htSelectors.Clear();
		}//ClearSelectors


		/// <summary>
		/// This rebuilds the selector list by walking every node reachable from this root through
		/// GetNextNode. Data item nodes with no items get a default created along the way.
		/// </summary>
		public void RefreshSelectors()
		{
			this.htSelectors.Clear();
			
			PmNode nextNode = this;
			
			do{
				if( nextNode is PmNodeDataItem )
				{
					PmDataItem[] arrPmDataItems = ((PmNodeDataItem) nextNode).GetPmDataItems();
					foreach (PmDataItem pmDataItem in arrPmDataItems)
					{
						UpdateSelectors( pmDataItem.QualifiedPmId );
					}				
				}
				nextNode = PmNode.GetNextNode( nextNode );
			} while( nextNode != null );
		}//RefreshSelectors


		public void UpdateSelectors( QualifiedPmId qPmId )
		{
			foreach(string sSelectorName in qPmId.Properties.AllKeys)
			{
				string sSelectorValue = qPmId.Properties[sSelectorName];

				// Empty selector values are never recorded as known values.
				if (!sSelectorValue.Equals(""))
				{
					ArrayList arrSelectorValues = (ArrayList) this.htSelectors[sSelectorName];

					if (arrSelectorValues == null)
					{
						PmNode selectorNode = this.GetChildNode( sSelectorName );
						// Selectors backed by a database table are not tracked. Only this selector
						// is skipped; the remaining selectors of this id are still recorded.
						if(selectorNode.GetDbTable() != "")
						{
							// do NOT use DB values
							continue;
						}
						else
						{
							arrSelectorValues = new ArrayList();
							this.htSelectors[sSelectorName] = arrSelectorValues;
						}
					}
			
					// Values are stored as qualified ids of the selector together with this item's
					// selectors, so the same value under different parent selectors counts
					// separately.
					string sCurrentQualifiedSelectorName = QualifiedPmId.GetQualifiedPmId(sSelectorName, qPmId.Properties);
					if (!arrSelectorValues.Contains(sCurrentQualifiedSelectorName))
					{
						arrSelectorValues.Add(sCurrentQualifiedSelectorName);
					}
				}
			}
		}//UpdateSelectors


		public string[] GetSelectors()
		{
			string[] arrSelectors;
			arrSelectors = new string[this.htSelectors.Keys.Count];
			this.htSelectors.Keys.CopyTo( arrSelectors, 0 );
			// The selector names are returned sorted numerically or alphabetically.
			Utils.SortNumericOrAlphabetic( arrSelectors );
			return( arrSelectors );
		}//GetSelectors


		public string[] GetAllQualifiedSelectors(string sSelectorName)
		{
			string[] retArrStr = new string[0];
			ArrayList arrQualifiedPmIds = (ArrayList) this.htSelectors[sSelectorName];

			if(arrQualifiedPmIds != null)
			{
				retArrStr = new string[arrQualifiedPmIds.Count];
				arrQualifiedPmIds.CopyTo(retArrStr);
			}

			return(retArrStr);
		}//GetAllQualifiedSelectors


		public string[] GetSelectorValues(QualifiedPmId qPmId)
		{
			string[] retArrStr = new string[0];

			ArrayList arrQualifiedPmIds = (ArrayList) this.htSelectors[qPmId.PmId];

			if(arrQualifiedPmIds != null)
			{
				object[] arrObjects = arrQualifiedPmIds.ToArray();
						
				System.Collections.Generic.SortedDictionary<string,string> SortedSelectorNames = new System.Collections.Generic.SortedDictionary<string, string>();

				for(int i = 0; i < arrObjects.Length; i++)
				{
					string sModelQPmId = (string) arrObjects[i];

					QualifiedPmId qModelPmId = new QualifiedPmId(sModelQPmId);

					// search selector
					bool bFound = true;
					// Only selector keys set in qPmId filter the entries; the others act as
					// wildcards.
					for(int j =0 ; j < qPmId.Properties.Count; j++)
					{
						string key =  qPmId.Properties.AllKeys[j];
						string sPropName = qPmId.Properties[key];

						if(sPropName != null)
						{
							if(sPropName != qModelPmId.Properties[key])
							{
								bFound = false;
								break;
							}
						}
					}

					if(bFound)
					{
						string sValue = qModelPmId.Properties[qPmId.PmId];
						// The dictionary removes duplicate values that come from entries differing
						// only in other selectors.
						SortedSelectorNames[sValue] = "";
					}
				}

				retArrStr = new System.Collections.Generic.List<string>(SortedSelectorNames.Keys).ToArray();
				Utils.SortNumericOrAlphabetic( retArrStr );
			}

			return(retArrStr);
		}//GetSelectorValues

		public string[] GetSelectorValues(string sQualifiedSelectorName)
		{
			return( this.GetSelectorValues( new QualifiedPmId( sQualifiedSelectorName ) ) );
		}//GetSelectorValues


		public bool ExistsSelectorValue(QualifiedPmId qPmId)
		{
			ArrayList arrQualifiedPmIds = (ArrayList) this.htSelectors[qPmId.PmId];

			if(arrQualifiedPmIds != null)
			{
				string sNewQPmId = qPmId.ToString();

				return arrQualifiedPmIds.Contains(sNewQPmId);
			}

			return false;
		}//ExistsSelectorValue




		public void RemoveSelectorValue(string sSelectorName, string sSelectorValue)
		{
			QualifiedPmId qModelID = new QualifiedPmId(sSelectorName);
			
			foreach(string key in htSelectors.Keys)
			{
				ArrayList values = (ArrayList)htSelectors[key];

				if (values != null)
				{
					// Any selector name beginning with the given PmId is matched by prefix, not by
					// exact name.
					if (key.StartsWith( qModelID.PmId ) )
					{
						ArrayList currentArrayList = new ArrayList();

						foreach (string sModelQPmId in values)
						{
							QualifiedPmId qPmId = new QualifiedPmId(sModelQPmId);

							if (qPmId.PmId.StartsWith( qModelID.PmId ) )
							{
								string sVal = qPmId.Properties[qModelID.PmId];
								if(sVal ==  sSelectorValue)
								{
									// search selector
									bool bFound = true;
									for(int j =0 ; j < qModelID.Properties.Count; j++)
									{
										string key2 =  qModelID.Properties.AllKeys[j];
										string sPropValue = qPmId.Properties[key2];
										if(sPropValue == null || sPropValue != qModelID.Properties[key2])
										{
											bFound = false;
											break;
										}
									}
									if(bFound)
									{
										currentArrayList.Add(sModelQPmId);
									}
								}
							}
						}

						// Entries are removed after the scan, since the list cannot be changed
						// while it is enumerated.
						foreach (string sVal in currentArrayList)
						{
							values.Remove(sVal);
						}
					}
				}
			}
		}//RemoveSelectorValue


		public override PmNode CreateDeepClone()
		{
			PmNodeDataModel clone = new PmNodeDataModel( (NameValueList) this.properties.Clone() );

			clone.CopyFrom( this);
			return clone;
		}

		protected override void CopyFrom( PmNode srcPmNode )
		{
			base.CopyFrom( srcPmNode );
			PmNodeDataModel src = srcPmNode as PmNodeDataModel;
			this.sName = src.sName;
		}//CopyFrom

		public string Name
		{
			get{ return(this.sName); }
		}

		private string sName = null;
		private Hashtable htSelectors = new Hashtable();
	}//class PmNodeDataModel
}
