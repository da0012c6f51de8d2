/*
 * Holds a possibly multi-valued entry: a QualifiedPmId built from an id and a selector list, a
 * string array of values, and a default token string from which missing entries are filled. Values
 * are stored as strings; the typed accessors convert through PmConversion. Resizing through
 * ArraySize keeps existing entries and pads new slots with defaults. A static counter goes up in
 * the constructors and on deserialization and down in the finalizer.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using de.dordato.util;

namespace de.dordato.pm.core
{
	[Serializable]
	public class PmDataItem : IDeserializationCallback
	{
		private string      sDefVal;
		private string[]    sValues         = new string[0];
		private static int  _InstanceCount;
		private QualifiedPmId _QualifiedPmId;

		public PmDataItem(string sPmId, int nArraySize, string sDefVal, NameValueList propertiesSelectors)
		{
			_InstanceCount++;

			_QualifiedPmId = new QualifiedPmId(sPmId, propertiesSelectors);
			// DefVal must be set before ArraySize, because the ArraySize setter takes its padding
			// values from sDefVal.
			DefVal         = sDefVal;
			ArraySize      = nArraySize;
		}

		public PmDataItem()
		{
			_InstanceCount++;
		}

		~PmDataItem()
		{
			_InstanceCount--;
		}

		public static int InstanceCount
		{
			get { return (_InstanceCount); }
		}

		/// <summary>
		/// The clone gets a new NameValueList built from the selectors. Its values come through
		/// SetValues, which allocates a fresh array, so the two items do not share storage.
		/// </summary>
		public PmDataItem GetDeepClone()
		{
			PmDataItem pmDataItemClone = new PmDataItem(this.PmId, this.ArraySize,
			                                            this.DefVal,
														new NameValueList(this.GetSelectors()));

			pmDataItemClone.SetValues(this.GetValues());
			return (pmDataItemClone);
		}

		public string PmId
		{
			[DebuggerStepThrough]
			get { return (_QualifiedPmId.PmId);  }
		}

		public QualifiedPmId QualifiedPmId
		{
			[DebuggerStepThrough]
			get { return (_QualifiedPmId); }
		}

	
		public NameValueList GetSelectors()
		{
			return (_QualifiedPmId.Properties);
		}

		public int ArraySize
		{
			get { return (sValues.Length); }
			// Keeps the first min(old, new) entries and fills each added slot i from token i of
			// sDefVal; shrinking drops trailing values. Example: growing from 2 to 4 keeps values
			// 0 and 1 and takes tokens 2 and 3 of the default.
			set
			{
				//ergänze das Array auf Kosten der Default Werte
				string[] sValues = this.sValues == null ? new string[0] : this.sValues;

				this.sValues = new string [value];

				for (int i = 0; i < value; i++)
				{
					if (i < sValues.Length)
					{
						this.sValues[i] = sValues[i];
					}
					else
					{
						this.sValues[i] = Parsing.getValFromTokenString(this.sDefVal, i);
					}
				}
			}
		}

		/// <summary>
		/// Changing the default does not alter values already stored. It only affects later padding
		/// and GetDefVal.
		/// </summary>
		public string DefVal
		{
			get
			{
				return (this.sDefVal);
			}
			
			set
			{
				this.sDefVal = value;
			}
		}

		public string GetDefVal(int nIdx)
		{
			return (Parsing.getValFromTokenString(this.sDefVal, nIdx));
		}

		/// <summary>
		/// The index must lie within 0 to ArraySize-1; the array is never grown here.
		/// </summary>
		public string GetValue(int nIdx)
		{
			return (sValues[nIdx]);
		}

		public void SetValue(int nIdx, string sVal)
		{
			if (sVal == null)
			{
				throw (new ApplicationException("Value must not be null!"));
			}

			sValues[nIdx] = sVal;
		}

		public int  GetValueInt(int nIdx)
		{
			return (PmConversion.ToInt(sValues[nIdx]));
		}

		public float GetValueFloat(int nIdx)
		{
			return (PmConversion.ToFloat(sValues[nIdx]));
		}

		public double GetValueDouble(int nIdx)
		{
			return (PmConversion.ToDouble(sValues[nIdx]));
		}

		/// <summary>
		/// Typed setters store the PmConversion string form, so the matching GetValue method reads
		/// it back.
		/// </summary>
		public void SetValueInt(int nIdx, int nVal)
		{
			sValues[nIdx] = PmConversion.ToString(nVal);
		}

		public void SetValueFloat(int nIdx, float fVal)
		{
			sValues[nIdx] = PmConversion.ToString(fVal);
		}

		public void SetValueDouble(int nIdx, double fVal)
		{
			sValues[nIdx] = PmConversion.ToString(fVal);
		}


		/// <summary>
		/// Compares element by element with string Equals. A null array, a length mismatch or any
		/// exception, such as a null element in the argument, yields false instead of throwing.
		/// </summary>
		public bool IsSameValues(string[] sValues)
		{
			try
			{
				if (sValues == null || this.sValues == null || sValues.Length != this.sValues.Length)
				{
					return (false);
				}

				for (int i = 0; i < sValues.Length; i++)
				{
					if (!sValues[i].Equals(this.sValues[i]))
					{
						return (false);
					}
				}
				return (true);
			}
			catch
			{
				return (false);
			}
		}


		/// <summary>
		/// Returns the internal array itself, so writes into it change this item directly.
		/// </summary>
		public string[] GetValues()
		{
			return (sValues);
		}
    

		/// <summary>
		/// Allocates a new array of the argument's length, so ArraySize follows the input. A null
		/// element throws ApplicationException.
		/// </summary>
		public void SetValues(string[] sValues)
		{
			this.sValues = new string[sValues.Length];

			for (int i = 0; i < sValues.Length; i++)
			{
				if (sValues[i] == null)
				{
					throw (new ApplicationException("Value must not be null!"));
				}

				this.sValues[i] = sValues[i];
			}
		}

		/// <summary>
		/// Unlike the array overload, this keeps the current ArraySize: decoded values beyond it
		/// are ignored and missing ones take defaults. Example: with ArraySize 3 and two decoded
		/// values, slot 2 gets token 2 of the default.
		/// </summary>
		public void SetValues(string sValues)
		{
			string[] sNewValues = Parsing.DecodeAttributeValues(sValues,0);

			for (int i = 0; i < this.ArraySize; i++)
			{
				if (i < sNewValues.Length)
				{
					this.SetValue(i, sNewValues[i]);
				}
				else
				{
					this.SetValue(i, this.GetDefVal(i));
				}
			}

		}

		/// <summary>
		/// Each value is followed by a semicolon, e.g. "PmDataItem(id)=a;b;".
		/// </summary>
		public override string ToString()
		{
			string strMsg = "PmDataItem(" + _QualifiedPmId.ToString() + ")=";
			foreach (string s in sValues)
			{
				strMsg += s + ";";
			}

			return (strMsg);
		}

		#region IDeserializationCallback Members

		/// <summary>
		/// Deserialization does not run a constructor, so this callback counts the restored
		/// instance; the finalizer still decrements it later.
		/// </summary>
		void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
		{
			_InstanceCount++;
		}

		#endregion
	}
}
