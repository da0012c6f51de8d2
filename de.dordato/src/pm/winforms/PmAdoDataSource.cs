namespace de.dordato.pm.winforms
{
	using System.ComponentModel;
	using de.dordato.pm.core;
	using System;
	using System.Collections;

	public class PmAdoDataSource : Component, IList, ICollection, IEnumerable
	{
		private System.ComponentModel.IContainer components = null;	// required designer component

		#region Fields
		private ArrayList alPmDataRecords = new ArrayList();

		/// <summary>
		/// Starts true so the first outermost EndInit builds the list even if no property changed
		/// inside the block.
		/// </summary>
		private bool bForceReconnect = true;
		/// <summary>
		/// Counts nested BeginInit calls. Two BeginInit calls and one EndInit leave it at 1, so
		/// nothing is rebuilt yet.
		/// </summary>
		private int initializeDepth = 0;

		private string _PmDataViewName = "";
		private string _PmId = "";
		private string _Category = "";
		private bool _Enabled = false;
		#endregion
		#region Constructors, initialization etc.
		public PmAdoDataSource(System.ComponentModel.IContainer container)
		{
			if (components != null)
			{
			}
			container.Add(this);
			InitializeComponent();
		}

		public PmAdoDataSource()
		{
			InitializeComponent();
		}


		// Usage:
		// (De-)initializing has to be enveloped in BeginInit() / EndInit() calls when
		// you modify parameters in your code. In design mode the environment 
		// takes care of that.
		//
		// This mechanism allows to modify/update several properties at once
		// without repeating reconnection after modifying each one. (reconnection
		// leads to scanning thru PmDataView to recreate all DataRecord objects.
		// When code is in BeginInit() ... EndInit() block, then initializeDepth
		// will be greater than 0 and reconnection is postponed (marked with bForceReconnect)
		// until is zero again.)


		private void InitializeComponent()
		{
		}
		#endregion

		#region PM Connection
		protected internal virtual void ConnectPmDataView() 
		{
			// Clearing first means the list ends up empty, not stale, in design mode, while
			// disabled, or when no view of that name is found.
			alPmDataRecords.Clear();

			if (!DesignMode && Enabled)
			{
				PmDataView oDataView = PmDataViewName == null ? null : PmDataView.GetPmDataViewByName(PmDataViewName);
				
				if (oDataView != null)
				{
					// "*" is passed on as null. Any other value, including "", is passed through
					// unchanged.
					PmDataItem[] oItems = oDataView.GetPmNode(PmId).GetPmDataItemsForCategory(_Category.Equals("*")?null:_Category);

					foreach (PmDataItem oItem in oItems)
					{
						// The category is read per item from the root node, so each record carries
						// its own category even when the filter is "*".
						string sCategory = oDataView.RootPmNode.GetChildNode(oItem.PmId).GetCategory();
						string sType = oDataView.GetCurrentType(sCategory);
						// One record per array element. ArraySize 3 gives indices 0, 1 and 2;
						// ArraySize 0 adds none.
						for (int idx=0; idx < oItem.ArraySize; idx++)
						{
							PmDataRecord oDataRecord = new PmDataRecord(oItem, idx, sCategory, sType);
							alPmDataRecords.Add(oDataRecord);
						}
					}
				}
			}
		}

		protected void InvalidateReconnect()
		{
			if (initializeDepth < 1)
			{
				ConnectPmDataView();
			}
			else
			{
				bForceReconnect = true;
			}
		}
		#endregion


		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (bForceReconnect)
				{
					bForceReconnect = false;
					ConnectPmDataView();
				}
			}
		}

		public void BeginInit()
		{
			initializeDepth++;
		}


		public void EndInit()
		{
			initializeDepth--;

			// Only the outermost EndInit rebuilds, and only if a change was flagged meanwhile.
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}

		#region IList methods
		/// <summary>
		/// Object consists of fixed collection of DataRecords
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// This object mustn't be modified outside of the binding framework anyway
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}


		// Not supported. Currently I see no need for synchronizing binding framework with other threads

		/// <summary>
		/// Hack: always returning false to avoid lock situations between binding framework and executing AS task
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public int Count
		{
			get
			{
				return alPmDataRecords.Count;
			}
		}


		public object this[int idx]
		{
			get
			{
				return alPmDataRecords[idx];
			}

			set
			{
				alPmDataRecords[idx] = value;
			}
		}

		public int Add(Object value)
		{
			throw new NotSupportedException();
		}

		public void Insert(int idx, Object value)
		{
			throw new NotSupportedException();
		}

		public void Remove(Object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int idx)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			foreach (Object item in alPmDataRecords)
			{
				if (item.Equals(value))
				{
					return true;
				}
			}

			return false;
		}

		public int IndexOf(object value)
		{
			for (int idx=0; idx < alPmDataRecords.Count; idx++)
			{
				if (alPmDataRecords[idx].Equals(value))
				{
					return idx;
				}
			}
			return -1;
		}

		// This one is needed by RecordManager (IEnumerator) in order to create static binding information on 
		// design time.
		// Implementing a RecordManager that takes IList may be more correct though :(        :)
		public void CopyTo(Array array, int index)
		{
			// Skip on overflow
			for (int idx=0; idx < alPmDataRecords.Count && idx < array.Length - index; idx++)
			{
				array.SetValue(alPmDataRecords[idx], idx + index);
			}
		}

		// ArrayEnum does not implement ICloneable, so I can't take Clone() in order to provide
		// for parallel enumerations. :(
		public IEnumerator GetEnumerator()
		{
			// Any rebuild clears and refills this list, so an enumeration still running afterwards
			// throws InvalidOperationException.
			return alPmDataRecords.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Rebuilds at once, even inside a BeginInit/EndInit block.
		/// </summary>
		public virtual void RefreshData()
		{
			ConnectPmDataView();
		}

		#region Properties

		[Description("The symbolic name of the PmDataView to be used.")]
		public string PmDataViewName
		{
			get
			{
				return _PmDataViewName;
			}

			set
			{
				if (value == null)
				{
					value = "";
				}

				if (!value.Equals(_PmDataViewName))
				{
					_PmDataViewName = value;
					InvalidateReconnect();
				}
			}
		}


		[Description("The PM identifier for the node.")]
		public string PmId
		{
			get
			{
				return _PmId;
			}

			set
			{
				// Null is stored as "" so the Equals calls here and in the rebuild have a string
				// to work on.
				if (value == null)
				{
					value = "";
				}

				if (!value.Equals(_PmId))
				{
					_PmId = value;
					InvalidateReconnect();
				}
			}
		}

		[Description("The parameter category.")]
		public string Category
		{
			get
			{
				return _Category;
			}

			set
			{
				if (value == null)
				{
					value = "";
				}

				if (!value.Equals(_Category))
				{
					_Category = value;
					InvalidateReconnect();
				}
			}
		}


		[Description("Enables data connection.")]
		[DefaultValue(false)]
		public bool Enabled
		{
			get
			{
				return _Enabled;
			}

			set
			{
				// Disabling also rebuilds, which leaves the list empty.
				if (!value.Equals(_Enabled))
				{
					_Enabled = value;
					InvalidateReconnect();
				}
			}
		}
		#endregion		
	}
}
