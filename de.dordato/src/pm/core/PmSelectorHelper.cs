using System;
using System.Diagnostics;
using System.Collections;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.pm.core
{
	[DebuggerDisplay("PmSelectorHelper: QualifiedPmId={SelectorName}")]
	public class PmSelectorHelper : IDisposable
	{
		#region Constructor+Destructor

		public PmSelectorHelper()
		{
		}

		#endregion

		#region Public-Methods

		/// <summary>
		/// Implements the IDisposable interface. Calls DeInit.
		/// </summary>
		public void Dispose()
		{
			this.DeInit();
		}

		/// <summary>
		/// Reset, so the PmDataView can be freed or the PmSelectorHelper is different from its normal use. 
		/// </summary>
		public void DeInit()
		{
			// The handlers are removed by a new delegate over the same method. Delegate equality
			// lets this remove the ones added in Init. DeInit reads PmDataView and PmNode, so both
			// must still be set.
			this.PmDataView.RemoveSelectorValueDeletedEventHandler(
				this.PmNode.PmId, 
				new StringEventHandler(PmDataView_SelectorValueDeleted));
			this.PmDataView.RemovePmDataEventHandler(
				this.PmNode.PmId, 
				new PmDataEventHandler(PmDataView_PmData));
			_PmDataView = null;
			_PmNode = null;
			bInitialized = false;
		}

		/// <summary>
		/// Initializes PmSelectorHelper and the PmDataView. 
		/// </summary>
		public void Init()
		{
			if (this.PmDataView == null)
			{
				throw new ApplicationException("PmDataView is null!");
			}
			if (this.PmNode == null)
			{
				throw new ApplicationException("PmNode is null!");
			}
			if (this.PmNode.GetProperty("Indexed") != "true")
			{
				throw new ApplicationException(
					"The PmNode '" + this.PmNode.PmId + "' is not indexed.");
			}
			// A DigitsDistance that is not smaller than DigitsTotal would make nUpperLimit zero or
			// negative, so no spaced value could fit.
			if (DigitsDistance >= DigitsTotal)
			{
				throw new ApplicationException(
					"DigitsDistance is not smaller than DigitsTotal!");
			}
			this.PmDataView.AddSelectorValueDeletedEventHandler(
				this.PmNode.PmId, 
				new StringEventHandler(PmDataView_SelectorValueDeleted));
			this.PmDataView.AddPmDataEventHandler(
				this.PmNode.PmId, 
				new PmDataEventHandler(PmDataView_PmData), false);
			// The selector name depends on the parent selector values. A change there rebuilds the
			// name and drops the cached list.
			PmIdSelectorValues.ValueChanged += 
				new EventHandler(PmIdSelectorValues_ValueChanged);
			_SelectorName = new QualifiedPmId(this.PmNode.PmId, PmIdSelectorValues);
			// This is the spacing between selector values that a reorganize lays out.
			// DigitsDistance 3 gives 1000. DigitsDistance 0 gives 1, which switches every method
			// to the dense, renumbering branch (nDistance < 2).
			nDistance = (int)Math.Round(Math.Pow(10, _DigitsDistance));
			// nUpperLimit is the highest multiple of nDistance that fits in DigitsTotal digits.
			// With the defaults 8 and 3 it is 100000000 - 1000 = 99999000. Swap parks a value
			// there for a moment.
			nUpperLimit = (int)Math.Round(Math.Pow(10, _DigitsTotal)) - nDistance;
			// The format is DigitsTotal zeros, so every value gets the same width and string order
			// matches numeric order. With 8 digits, 1500 becomes "00001500".
			sSelectorValueFormat = "";
			for (int i=0; i < DigitsTotal; i++)
			{
				sSelectorValueFormat += "0";
			}
			bInitialized = true;
		}

		/// <summary>
		/// Called when <see cref="ReorganizeSelectors"/> has been done or <see cref="Remove(string)"/> has removed 
		/// certain unupdatable selectors.
		/// </summary>
		public event EventHandler Reorganized;

		/// <summary>
		/// Raises the <see cref="Reorganized"/> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> event data.</param>
		public void OnReorganized(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(Reorganized, this, e);
		}

		/// <summary>
		///   <p>Is true, after calling <see cref="Init"/>, else is false.</p>
		/// </summary>
		public bool Initialized
		{
			get { return bInitialized; }
		}

		/// <summary>
		/// The list is cached and read from PmDataView on first use. Setting
		/// alSelectorValuesInternal to null makes the next read fetch it again. The cache is
		/// assumed to stay in the order PmDataView returns, and index-based methods rely on that
		/// order.
		/// </summary>
		private ArrayList alSelectorValues
		{
			get
			{
				if (alSelectorValuesInternal == null)
				{
					alSelectorValuesInternal = new ArrayList(
						PmDataView.GetSelectorValues(SelectorName.ToString()));
				}
				return alSelectorValuesInternal;
			}
		}

		/// <summary>
		/// Renew the refined list of SelectorValues. Call it, if you need to see the actual state.
		/// </summary>
		public void Refresh()
		{
			alSelectorValuesInternal = null;
		}

		/// <summary>
		///   <p>The PmDataView is used to work with Pm data.</p>
		/// </summary>
		public PmDataView PmDataView
		{
			[DebuggerStepThrough]
			get { return _PmDataView; }
			set
			{
				if (value != _PmDataView)
				{
					if (bInitialized)
					{
						throw new ApplicationException("Not allowed after Init().");
					}
					_PmDataView = value;
				}
			}
		}

		/// <summary>
		///   <p>The node the PmSelectorHelper should work whith.</p>
		/// </summary>
		public PmNode PmNode
		{
			[DebuggerStepThrough]
			get { return _PmNode; }
			set
			{
				if (value != _PmNode)
				{
					if (bInitialized)
					{
						throw new ApplicationException("Not allowed after Init().");
					}
					_PmNode = value;
				}
			}
		}

		/// <summary>
		///   <p>The selector values of the parent node.</p>
		/// </summary>
		public NameValueList PmIdSelectorValues
		{
			[DebuggerStepThrough]
			get { return _PmIdSelectorValues; }
		}

		/// <summary>
		///   <p>The name of the selector managed by this class.</p>
		/// <p>Must be read only for users because it is initialized in Init().</p>
		/// </summary>
		public QualifiedPmId SelectorName
		{
			[DebuggerStepThrough]
			get { return _SelectorName; }
		}

		/// <summary>
		///   <p>The digit number of all new selector values.</p>
		/// </summary>
		public int DigitsTotal
		{
			[DebuggerStepThrough]
			get { return _DigitsTotal; }
			set
			{
				if (value != _DigitsTotal)
				{
					if (bInitialized)
					{
						throw new ApplicationException("Not allowed after Init().");
					}
					if ((value < 2) || (value > 9))
					{
						throw new ApplicationException("Illegal value");
					}
					_DigitsTotal = value;
				}
			}
		}

		/// <summary>
		///   <p>The number of digits inside every selector value must exist as free space.</p>
		/// </summary>
		public int DigitsDistance
		{
			[DebuggerStepThrough]
			get { return _DigitsDistance; }
			set
			{
				if (value != _DigitsDistance)
				{
					if (bInitialized)
					{
						throw new ApplicationException("Not allowed after Init().");
					}
					if ((value < 0) || (value > 9))
					{
						throw new ApplicationException("Illegal value");
					}
					_DigitsDistance = value;
				}
			}
		}

		/// <summary>
		///   <p>Count of all selector values of SelectorName.</p>
		///   <p>Same as <c>SelectorValues.Length</c>.</p>
		/// </summary>
		public int Count
		{
			[DebuggerStepThrough]
			get { return alSelectorValues.Count; }
		}

		/// <summary>
		///   <p>The list of all selector values of SelectorName as a string array.</p>
		/// </summary>
		public string[] SelectorValues
		{
			[DebuggerStepThrough]
			get
			{
				string[] asSelectorValues = new string[alSelectorValues.Count];
				alSelectorValues.CopyTo(asSelectorValues);
				return asSelectorValues;
			}
		}

		/// <summary>
		/// <p>Returns true, if a SelectorValue exists.</p>
		/// </summary>
		/// <param name="sSelectorValue">Selector value to be checked.</param>
		/// <returns>True, if the selector value exists, else false.</returns>
		public bool ExistsSelectorValue(string sSelectorValue)
		{
			return Utils.StringArrayListContains(alSelectorValues, sSelectorValue);
		}

		/// <summary>
		/// <p>Adds a new selector value with maximum distance to all other, but at least<br></br>
		/// <c>nDistance</c> before other.<br></br></p>
		/// </summary>
		/// <returns>Returns the new SelectorValue.</returns>
		public string Add()
		{
			int nIntToAdd;
			if (Count < 1)
			{
				if (nDistance < 2)
				{
					nIntToAdd = 0;
				}
				else
				{
					nIntToAdd = nDistance;
				}
			}
			else
			{
				if (nDistance < 2)
				{
					// In dense mode the values are 0..Count-1, so the next free value is Count.
					nIntToAdd = Count;
				}
				else
				{
					// This rounds the last value down to a multiple of nDistance and then adds two
					// steps. With last = 3000 and distance 1000: (2999 / 1000 + 2) * 1000 = 4000.
					// With last = 3500: (3499 / 1000 + 2) * 1000 = 5000. The new value always ends
					// up at least one full nDistance above the last one.
					nIntToAdd = ((GetIntFromSelectorValue(
						GetSelectorValue(Count - 1)) 
						- 1) / nDistance + 2) * nDistance;
				}
			}

			// While the counter is above zero, the event handlers ignore notices caused by this
			// class's own changes. They would otherwise drop the cache in the middle of an update.
			// Every increment must be matched by a decrement.
			nSelectorChangeByInternalCause++;
			string sSelectorValue = GetSelectorValueFromInt(nIntToAdd);
			alSelectorValues.Add(sSelectorValue);
			PmDataView.CreateSelectorValue(
				SelectorName.ToString(),
				sSelectorValue);
			nSelectorChangeByInternalCause--;
			return sSelectorValue;
		}

		/// <summary>
		/// <p>Removes all selector values.</p>
		/// </summary>
		public void RemoveAll()
		{
			while (Count > 0)
			{
				Remove(Count - 1);
			}
		}

		/// <summary>
		/// <p>Removes a selector value from a data folder.</p>
		/// </summary>
		/// <param name="nIndex">The index inside of the selector values array.</param>
		/// <returns>The selector value before which the removed selector value was inserted. If the index point to the last selector value in the base directory, null will be returned.</returns>
		public string Remove(int nIndex)
		{
			return Remove(GetSelectorValue(nIndex));
		}

		/// <summary>
		/// <p>Removes a selector value from a data folder.</p>
		/// </summary>
		/// <param name="sSelectorValue">The selector value to be removed.</param>
		/// <returns>The selector value before which the removed selector value was inserted. If the index point to the last selector value in the base directory, null will be returned.</returns>
		public string Remove(string sSelectorValue)
		{
			int nIntSelectorValueToBeRemoved = GetIndex(sSelectorValue);
			if ((nIntSelectorValueToBeRemoved >= 0)
				&& (nIntSelectorValueToBeRemoved < Count))
			{
				nSelectorChangeByInternalCause++;
				alSelectorValues.RemoveAt(nIntSelectorValueToBeRemoved);
				PmDataView.DeleteSelectorValue(
					SelectorName.ToString(),
					sSelectorValue);
				// In dense mode the values must stay contiguous. Each later value is renamed one
				// step down to close the gap, which changes the names of existing entries.
				// Reorganized is raised so that holders of old names can re-read them.
				if (nDistance < 2)
				{
					for(
						int nIntCounter = nIntSelectorValueToBeRemoved; 
						nIntCounter < Count; 
						nIntCounter++)
					{
						PmDataView.RenameSelectorValue(
							SelectorName.ToString(),
							GetSelectorValueFromInt(nIntCounter + 1),
							GetSelectorValueFromInt(nIntCounter));
						alSelectorValues[nIntCounter] = 
							GetSelectorValueFromInt(nIntCounter);
					}
					OnReorganized(EventArgs.Empty);
				}
				nSelectorChangeByInternalCause--;
				// The entry that followed the removed one now sits at the same index. It is null
				// when the last entry was removed.
				if (nIntSelectorValueToBeRemoved < Count)
				{
					string sSelectorValueNextAfterRemoved = 
						GetSelectorValue(nIntSelectorValueToBeRemoved);
					return sSelectorValueNextAfterRemoved;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// <p>Insert a selector value at an <c>nIndex</c> position in the group of selector values.</p>
		/// <p>Thereby all selector values from <c>nIndex</c> on are moved down one position.<br></br></p>
		/// </summary>
		/// <returns>Returns the new selector value.</returns>
		public string Insert(int nIndex)
		{
			return Insert(GetSelectorValue(nIndex));
		}

		/// <summary>
		/// <p>Insert a selector value before a given selector value in the group of selector values.</p>
		/// <p>Thereby all selector values from <c>nIndex</c> on are moved down one position.<br></br></p>
		/// </summary>
		/// <returns>Returns the new selector value.</returns>
		public string Insert(string sSelectorValue)
		{
			if (sSelectorValue == null)
			{
				return Add();
			}
			else
			{
				int nIntSelectorValue = GetIndex(sSelectorValue);
				if ((nIntSelectorValue >= 0)
					&& (nIntSelectorValue < Count))
				{
					if (nDistance < 2)
					{
						int nIntLastIndex = Count;
						// The cache gets one more slot for the highest new value. The loop renames
						// from the top down, so each target name is free when its rename runs.
						alSelectorValues.Add(GetSelectorValueFromInt(nIntLastIndex));
						for(
							int nIntCounter = nIntLastIndex - 1; 
							nIntCounter >= nIntSelectorValue; 
							nIntCounter--)
						{
							PmDataView.RenameSelectorValue(
								SelectorName.ToString(),
								GetSelectorValueFromInt(nIntCounter),
								GetSelectorValueFromInt(nIntCounter + 1));
						}
						string sReturn = GetSelectorValueFromInt(nIntSelectorValue);
						PmDataView.CreateSelectorValue(
							SelectorName.ToString(),
							sReturn);
						OnReorganized(EventArgs.Empty);
						return sReturn;
					}
					else
					{
						int nIntSelectorValueBefore;
						if (nIntSelectorValue > 0)
						{
							nIntSelectorValueBefore = GetIntFromSelectorValue(
								GetSelectorValue(nIntSelectorValue - 1));
						}
						else
						{
							nIntSelectorValueBefore = 0;
						}
						int nIntSelectorValueCurrent = GetIntFromSelectorValue(
							sSelectorValue);
						// No whole number lies strictly between the neighbours, so all values are
						// respaced to (i + 1) * nDistance with a gap at the insert position. The
						// gap is created as the new value.
						if (nIntSelectorValueCurrent - nIntSelectorValueBefore < 2)
						{
							nSelectorChangeByInternalCause++;
							int[] anIntTmp = new int[Count + 1];
							string[] asTmp = new string[anIntTmp.Length];
								// The same as alSelectorValues, but with intercalation of an additional value.
							for(int nIntCounter1 = 0; nIntCounter1 < anIntTmp.Length; nIntCounter1++)
							{
								anIntTmp[nIntCounter1] = (nIntCounter1 + 1) * nDistance;
								if (nIntCounter1 < nIntSelectorValue)
								{
									asTmp[nIntCounter1] = GetSelectorValue(nIntCounter1);
								}
								else if (nIntCounter1 == nIntSelectorValue)
								{
									asTmp[nIntCounter1] = null;
								}
								else
								{
									asTmp[nIntCounter1] = GetSelectorValue(nIntCounter1 - 1);
								}
							}
							string sReturn2 = null;
								// The new selector value to be returned by the function.
							int nCounter = 0; 
								// A fail trap for eternal renaming of selector values in a crash case.
							ArrayList alTmp = new ArrayList(asTmp);
								// Required for altering the sequence in asTmp without altering the sequence of the old and the new sternal.
							do
							{
								int nItemsOK = 0; 
									// Number of those items which must be modified because their index 
									// 	in alTmp doesn't correspond with their value in anIntTmp 
									// 	and therefore must be assigned to another element in anIntTmp. 
								for(int nIntCounter2 = anIntTmp.Length - 1; nIntCounter2 >= 0; nIntCounter2--)
								{
									if (alTmp.Contains(GetSelectorValueFromInt(anIntTmp[nIntCounter2])))
									{
										nItemsOK++;
									}
									else
									{
										if (anIntTmp[nIntCounter2] > -1)
										{
											if (alTmp[nIntCounter2] == null)
											{
												sReturn2 = GetSelectorValueFromInt(anIntTmp[nIntCounter2]);
												PmDataView.CreateSelectorValue(
													SelectorName.ToString(),
													sReturn2);
												anIntTmp[nIntCounter2] = -1;
											}
											else
											{
												PmDataView.RenameSelectorValue(
													SelectorName.ToString(),
													(string)alTmp[nIntCounter2],
													GetSelectorValueFromInt(anIntTmp[nIntCounter2]));
												alTmp[nIntCounter2] = null;
												anIntTmp[nIntCounter2] = -1;
											}
										}
									}
								}
								if (nItemsOK == 0)
								{
									break;
								}
							} while (++nCounter < anIntTmp.Length);
							// After the renames the cache is read again from PmDataView rather
							// than patched.
							alSelectorValues.Clear();
							alSelectorValues.AddRange(PmDataView.GetSelectorValues(
								SelectorName.ToString()));
							nSelectorChangeByInternalCause--;
							OnReorganized(EventArgs.Empty);
							return sReturn2;
						}
						else
						{
							nSelectorChangeByInternalCause++;
							// A midpoint between the neighbours leaves no renames at all. Between
							// 1000 and 2000 this gives 1500. Before the first entry (at 1000) the
							// lower bound is 0, which gives 500.
							int nIntToAdd = 
								(nIntSelectorValueBefore + nIntSelectorValueCurrent) / 2;
							string sSelectorValueNew = GetSelectorValueFromInt(nIntToAdd);
							alSelectorValues.Insert(nIntSelectorValue, sSelectorValueNew);
							PmDataView.CreateSelectorValue(
								SelectorName.ToString(),
								sSelectorValueNew);
							nSelectorChangeByInternalCause--;
							return sSelectorValueNew;
						}
					}
				}
				else
				{
					throw new ApplicationException(
						"SelectorValue '" + sSelectorValue + "' not found.");
				}
			}
		}

		/// <summary>
		///   <p>Reorganizes all selector values of SelectorName from numeric low to high in the group of selector values.</p>
		/// </summary>
		/// <remarks>
		///   <p>Thereby all selector values get (nIntCounter + 1) * nDistance as new identifier,<br></br>
		///   where nIntCounter is the position inside the group of selector values.</p>
		/// </remarks>
		public void ReorganizeSelectors()
		{
			// The list is refreshed first so the new numbering works from PmDataView's current
			// state and not from a stale cache.
			nSelectorChangeByInternalCause++;
			Refresh();
			int[] anIntTmp = new int[Count];
			string[] asTmp = new string[anIntTmp.Length];
				// The same as alSelectorValues, but without intercalation of an additional value.
			for(int nIntCounter = 0; nIntCounter < anIntTmp.Length; nIntCounter++)
			{
				anIntTmp[nIntCounter] = (nIntCounter + 1) * nDistance;
				asTmp[nIntCounter] = GetSelectorValue(nIntCounter);
			}
			int nCounter = 0; 
				// A fail trap for eternal renaming of selector values in a crash case. 
			ArrayList alTmp = new ArrayList(asTmp); 
				// Required for altering the sequence in asTmp without altering the sequence of the old and the new sternal.
			do
			{
				int nItemsOK = 0; 
					// Number of those items which must be modified because their index 
					// 	in alTmp doesn't correspond with their value in anIntTmp 
					// 	and therefore must be assigned to another element in anIntTmp. 
				for(int nIntCounter = anIntTmp.Length - 1; nIntCounter >= 0; nIntCounter--)
				{
					if (alTmp.Contains(GetSelectorValueFromInt(anIntTmp[nIntCounter])))
					{
						nItemsOK++;
					}
					else
					{
						if (anIntTmp[nIntCounter] > -1)
						{
							PmDataView.RenameSelectorValue(
								SelectorName.ToString(),
								(string)alTmp[nIntCounter],
								GetSelectorValueFromInt(anIntTmp[nIntCounter]));
							alTmp[nIntCounter] = null;
							anIntTmp[nIntCounter] = -1;
						}
					}
				}
				if (nItemsOK == 0)
				{
					break;
				}
			} while (++nCounter < anIntTmp.Length);
			alSelectorValues.Clear();
			alSelectorValues.AddRange(PmDataView.GetSelectorValues(SelectorName.ToString()));
			nSelectorChangeByInternalCause--;
			OnReorganized(EventArgs.Empty);
		}

		/// <summary>
		/// Copies all values of the PM with parent node SelectorName and selector value nSourceIndex to the
		/// nDestIndex position inside SelectorName.
		/// </summary>
		/// <param name="nSourceIndex">Index inside the group of selector values of the selector value acting as source.</param>
		/// <param name="nDestIndex">Index inside the actual group of selector values of the selector value acting as destination.</param>
		public void Copy(int nSourceIndex, int nDestIndex)
		{
			Copy(GetSelectorValue(nSourceIndex), GetSelectorValue(nDestIndex));
		}

		/// <summary>
		/// Copies all values of the PM with parent node SelectorName and selector value sSourceSelectorValue
		/// to the position before sDestSelectorValue inside SelectorName.
		/// </summary>
		/// <param name="sSourceSelectorValue">Value of the selector value acting as source.</param>
		/// <param name="sDestSelectorValue">Value of the selector value acting as destination.</param>
		public void Copy(string sSourceSelectorValue, string sDestSelectorValue)
		{
			nSelectorChangeByInternalCause++;
			int nIntSourceEntryIndex = GetIndex(sSourceSelectorValue);
			int nIntDestEntryIndex = GetIndex(sDestSelectorValue);
			// Insert shifts entries at or after the destination index up by one. A source before
			// the destination keeps its index. A source at or after it moves to index + 1, which
			// is why the next branch reads source + 1.
			Insert(GetSelectorValue(nIntDestEntryIndex));
			if (nIntDestEntryIndex > nIntSourceEntryIndex)
			{
				PmDataView.CopySelectorValue(
					SelectorName.ToString(),
					GetSelectorValue(nIntSourceEntryIndex),
					GetSelectorValue(nIntDestEntryIndex));
			}
			else
			{
				PmDataView.CopySelectorValue(
					SelectorName.ToString(),
					GetSelectorValue(nIntSourceEntryIndex + 1),
					GetSelectorValue(nIntDestEntryIndex));
			}
			nSelectorChangeByInternalCause--;
			// Insert may have renumbered entries, so the cache is dropped.
			alSelectorValuesInternal = null;
		}

		/// <summary>
		/// Moves all values of the PM with parent node SelectorName and selector value nSourceIndex to the
		/// nDestIndex position inside SelectorName.
		/// </summary>
		/// <param name="nSourceIndex">Index inside the group of selector values of the selector value acting as source.</param>
		/// <param name="nDestIndex">Index inside the actual group of selector values of the selector value acting as destination.</param>
		public void Move(int nSourceIndex, int nDestIndex)
		{
			Move(GetSelectorValue(nSourceIndex), GetSelectorValue(nDestIndex));
		}

		/// <summary>
		/// Moves all values of the PM with parent node SelectorName and selector value sSourceSelectorValue
		/// to the position before sDestSelectorValue inside SelectorName.
		/// </summary>
		/// <param name="sSourceSelectorValue">Value of the selector value acting as source.</param>
		/// <param name="sDestSelectorValue">Value of the selector value acting as destination.</param>
		public void Move(string sSourceSelectorValue, string sDestSelectorValue)
		{
			int nIntSourceEntryIndex = GetIndex(sSourceSelectorValue);
			int nIntDestEntryIndex = GetIndex(sDestSelectorValue);
			// When moving up the list, the Copy inserts before the source, so the original is now
			// at source + 1. When moving down, the source index is unchanged.
			if (nIntDestEntryIndex < nIntSourceEntryIndex)
			{
				Copy(
					GetSelectorValue(nIntSourceEntryIndex), 
					GetSelectorValue(nIntDestEntryIndex));
				Remove(GetSelectorValue(nIntSourceEntryIndex + 1));
			}
			else if (nIntDestEntryIndex > nIntSourceEntryIndex)
			{
				Copy(
					GetSelectorValue(nIntSourceEntryIndex), 
					GetSelectorValue(nIntDestEntryIndex));
				Remove(GetSelectorValue(nIntSourceEntryIndex));
			}
		}

		/// <summary>
		/// Swaps all values of selectors with parent node SelectorName and selector value nSourceIndex and
		/// nDestIndex.
		/// </summary>
		/// <param name="nSourceIndex">Index inside the group of selector values of the selector value acting as source.</param>
		/// <param name="nDestIndex">Index inside the actual group of selector values of the selector value acting as destination.</param>
		public void Swap(int nSourceIndex, int nDestIndex)
		{
			Swap(GetSelectorValue(nSourceIndex), GetSelectorValue(nDestIndex));
		}

		/// <summary>
		/// Swaps all values of selectors with parent node SelectorName and selector value sSourceSelectorValue
		/// and sDestSelectorValue.
		/// </summary>
		/// <param name="sSourceSelectorValue">Value of the selector value acting as source.</param>
		/// <param name="sDestSelectorValue">Value of the selector value acting as destination.</param>
		public void Swap(string sSourceSelectorValue, string sDestSelectorValue)
		{
			nSelectorChangeByInternalCause++;
			// The values go through a temporary name, because a direct rename would clash with the
			// existing value. The temporary name nUpperLimit must not already be in use.
			string sIntSwap = GetSelectorValueFromInt(nUpperLimit);
			PmDataView.RenameSelectorValue(
				SelectorName.ToString(),
				sDestSelectorValue,
				sIntSwap);
			PmDataView.RenameSelectorValue(
				SelectorName.ToString(),
				sSourceSelectorValue,
				sDestSelectorValue);
			PmDataView.RenameSelectorValue(
				SelectorName.ToString(),
				sIntSwap,
				sSourceSelectorValue);
			OnReorganized(EventArgs.Empty);
			nSelectorChangeByInternalCause--;
			alSelectorValuesInternal = null;
		}

		/// <summary>
		/// <p>Returns the selector value of a given index in the group of selector values in a data folder.</p>
		/// <p>Returns null, when the index is higher than existing selector values in a data folder.</p>
		/// </summary>
		public string GetSelectorValue(int nIndex)
		{
			// A negative index is not caught here, so the ArrayList indexer throws for it.
			if (nIndex < Count)
			{
				return (string)alSelectorValues[nIndex];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// <p>Returns the index of a given selector value in a group of selector values in a data folder.</p>
		/// <p>Returns Count, when the selector value is null. Returns -1, when the selector value isn't inside the group.</p>
		/// </summary>
		public int GetIndex(string sSelectorValue)
		{
			// A null value maps to Count, which means "past the end". Insert(null) and
			// Remove(null) depend on this.
			int nIndexOfSelectorValue = (sSelectorValue == null) 
				? Count 
				: alSelectorValues.IndexOf(sSelectorValue);
			return nIndexOfSelectorValue;
		}

		/// <summary>
		/// <p>Returns a PM Id based on another PM Id and the current selector structure.</p>
		/// </summary>
		public string GetQualifiedPmId(string sSelectorValue, string sSubPmId)
		{
			if (sSubPmId == null)
			{
				return SelectorName + "["
					+ sSelectorValue + "]";
			}
			else
			{
				return SelectorName + "["
					+ sSelectorValue + "]." + sSubPmId;
			}
		}

		/// <summary>
		/// <p>Returns a PM Id based on another PM Id and the current selector structure.</p>
		/// </summary>
		public string GetQualifiedPmId(int nIndex, string sSubPmId)
		{
			string sQualifiedSelectorId = SelectorName + "["
				+ GetSelectorValue(nIndex) + "]." + sSubPmId;
			return sQualifiedSelectorId;
		}

		#endregion Public-Methods

		#region Private-Methods

		private int GetIntFromSelectorValue(string sSelectorValue)
		{
			return PmConversion.ToInt(sSelectorValue);
		}

		private string GetSelectorValueFromInt(int nSelectorValue)
		{
			return nSelectorValue.ToString(sSelectorValueFormat);
		}

		private void PmDataView_SelectorValueDeleted(object o, StringEventArgs e)
		{
			if (nSelectorChangeByInternalCause < 1)
			{
				alSelectorValuesInternal = null;
			}
		}

		private void PmDataView_PmData(object o, PmDataEventArgs e)
		{
			if (nSelectorChangeByInternalCause < 1)
			{
				if (alSelectorValuesInternal != null)
				{
					foreach (PmDataItem pms in e.PmDataItems)
					{
						// Data for a selector value not in the cache means the set of values
						// changed from outside, so the cache is dropped.
						string sSelectorValue = pms.QualifiedPmId.Properties.GetProperty(SelectorName.PmId, null);
						if (sSelectorValue != null)
						{
							if (!alSelectorValuesInternal.Contains(sSelectorValue))
							{
								alSelectorValuesInternal = null;
								break;
							}
						}
					}
				}
			}
		}

		private void PmIdSelectorValues_ValueChanged(object sender, EventArgs e)
		{
			_SelectorName = new QualifiedPmId(this.PmNode.PmId, PmIdSelectorValues);
			alSelectorValuesInternal = null;
		}

		#endregion Private-Methods

		#region Fields-Private

		private bool bInitialized = false;
		
		private int nUpperLimit = 0;
		private int nDistance = 0;
		private string sSelectorValueFormat = null;

		private ArrayList alSelectorValuesInternal = null;
			// for internal use only, if the PmDataView will be changed.
			// Use alSelectorValues for read only!

		private PmDataView _PmDataView = null;
		private PmNode _PmNode = null;
		private NameValueList _PmIdSelectorValues = new NameValueList();
		private QualifiedPmId _SelectorName = null;

		private int _DigitsTotal = 8;
		private int _DigitsDistance = 3;

		private int nSelectorChangeByInternalCause = 0;

		#endregion Fields-Private
	}
}
