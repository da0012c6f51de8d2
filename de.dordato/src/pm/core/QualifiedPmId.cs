using System;
using System.Collections.Generic;
using System.Diagnostics;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// A qualified pm id contains pm id and the selector values.
	/// </summary>
	[Serializable]
	public class QualifiedPmId : IComparable
	{

		#region Constructor

		public QualifiedPmId(
			string sPmId, 
			NameValueList properties)
		{
			this.sPmId = sPmId;
			this.properties = (properties == null) 
				? new NameValueList() 
				: CopyProperties(this.sPmId, properties);
			sQualifiedPmId = GetQualifiedPmId(sPmId, this.properties);
			// The id string is rebuilt whenever a property changes. Equals, GetHashCode and
			// CompareTo all use that string, so an instance used as a hash key must not change its
			// properties.
			this.properties.ValueChanged +=
				new EventHandler(properties_ValueChanged);
		}

		public QualifiedPmId(
			string sQualifiedPmId)
		{
			this.sQualifiedPmId = sQualifiedPmId;
			string[] asTmpPmId = GetStringsFromTokenString_Method(sQualifiedPmId, '.');
			sPmId = "";
			this.properties = new NameValueList();
			for (int i=0; i < asTmpPmId.Length; i++)
			{
				if (i > 0)
				{
					sPmId += ".";
				}
				string sPmIdElement = asTmpPmId[i];
				// Only an element ending in "]" counts as indexed. "a[3]" gives the key "a" and
				// the value "3". The key is the dotted path so far, such as "x.a", which matches
				// the keys GetQualifiedPmId looks up.
				if (sPmIdElement.EndsWith("]"))
				{
					int nIntBracketStart = sPmIdElement.IndexOf('[');
					if (nIntBracketStart >= 0)
					{
						string sSelectorValue = 
							sPmIdElement.Substring(
								nIntBracketStart + 1, 
								sPmIdElement.Length - nIntBracketStart - 2);
						string sPropertyKey =
							sPmIdElement.Substring(0, nIntBracketStart);
						sPmId += sPropertyKey;
						properties.PutProperty(sPmId, sSelectorValue);
					}
					else
					{
						sPmId += sPmIdElement;
					}
				}
				else
				{
					sPmId += sPmIdElement;
				}
			}
			properties.ValueChanged +=
				new EventHandler(properties_ValueChanged);
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Returns the simple pm id without indexed nodes.
		/// </summary>
		public string PmId
		{
			[DebuggerStepThrough]
			get { return sPmId; }
		}

		/// <summary>
		/// Returns the PmId of the parent node.
		/// </summary>
		public string ParentPmId
		{
			get
			{
				string sPmIdOfParent = "";
				int nBackslash = PmId.LastIndexOf(".");
				if (nBackslash >= 0)
				{
					sPmIdOfParent = PmId.Substring(0, nBackslash);
				}
				return sPmIdOfParent;
			}
		}

		/// <summary>
		/// Returns the PmId of the next parent node that is indexed.
		/// </summary>
		public string ParentIndexedPmId
		{
			get
			{
				string sParentIndexedPmId = "";
				// The longest key other than PmId itself is the deepest indexed ancestor, because
				// keys are the dotted paths of prefixes. The result is "" when there is none.
				foreach (string sPmIdWithIndex in this.Properties.AllKeys)
				{
					if (sPmIdWithIndex.Length > sParentIndexedPmId.Length
						&& sPmIdWithIndex != this.PmId)
					{
						sParentIndexedPmId = sPmIdWithIndex;
					}
				}
				return sParentIndexedPmId;
			}
		}

		/// <summary>
		/// Returns the qualified PmId of the next parent node that is indexed.
		/// </summary>
		public string ParentIndexedQualifiedPmId
		{
			get
			{
				string sParentIndexedPmId = "";
				string sParentIndexedQualifiedPmId = "";
				foreach (string sPmIdWithIndex in this.Properties.AllKeys)
				{
					if (sPmIdWithIndex.Length > sParentIndexedPmId.Length
						&& sPmIdWithIndex != this.PmId)
					{
						sParentIndexedPmId = sPmIdWithIndex;
					}
				}
				if (sParentIndexedPmId != "")
				{
					sParentIndexedQualifiedPmId = GetQualifiedPmId(
						sParentIndexedPmId,
						this.Properties);
				}
				return sParentIndexedQualifiedPmId;
			}
		}

		/// <summary>
		/// All properties of the selector values and their nodes.
		/// </summary>
		public NameValueList Properties
		{
			[DebuggerStepThrough]
			get { return properties; }
		}

		/// <summary>
		/// Returns all selectors sorted by their ordinary string length.
		/// </summary>
		public string[] SortedSelectorNames
		{
			get
			{
				if (_SortedSelectorNames == null)
				{
					List<string> lst =
						new List<string>(this.Properties.AllKeys);
					lst.Sort(
						delegate(string s1, string s2)
						{
							// Keys of equal length keep no defined order, because List.Sort is not
							// stable.
							return s1.Length.CompareTo(s2.Length);
						});
					_SortedSelectorNames = lst.ToArray();
				}
				return _SortedSelectorNames;
			}
		}

		/// <summary>
		/// Returns all selectors sorted by their ordinary string length.
		/// </summary>
		public string[] GetSelectorsSortedByLength()
		{
			List<string> list = new List<string>();
			list.AddRange(this.Properties.AllKeys);
			// This sort is ordinal alphabetical, not by length, despite the summary.
			list.Sort();
			return list.ToArray();
		}

		#endregion Properties

		#region Public-methods

		/// <summary>
		/// Returns the qualified pm id.
		/// </summary>
		/// <returns>qualified pm id</returns>
		public override string ToString()
		{
			return sQualifiedPmId;
		}

		/// <summary>
		/// Tests if two qualified pm ids are equal.
		/// </summary>
		/// <param name="obj">The other qualified pm id.</param>
		/// <returns>True if pm ids are equal.</returns>
		public override bool Equals(object obj)
		{
			if (obj is QualifiedPmId)
			{
				return ToString().Equals(((QualifiedPmId) obj).ToString());
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the hash code of a qualified pm id.
		/// </summary>
		/// <returns>Hash code of a qualified pm id.</returns>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Compares first the selector names, sorted by increasing string 
		/// length, then the values of the selectors (first as numbers, 
		/// then as strings), at least the complete qualified pm ids. 
		/// </summary>
		/// <param name="oOther">The other instance of a QualifiedPmId 
		/// to be compared.</param>
		/// <returns>-1, if this object is smaller than the other.
		/// 0, if both instances are identical.
		/// +1, if this object is bigger than the other/.</returns>
		public int CompareTo(object oOther)
		{
			QualifiedPmId qpmOther = oOther as QualifiedPmId;
			if (qpmOther == null)
			{
				// A non-QualifiedPmId is compared through its ToString. A null argument throws
				// here.
				return ToString().CompareTo(oOther.ToString());
			}
			else
			{
				// Names are compared pairwise in length order. A numeric value comparison is used
				// only when both values parse as Int32, so "10" sorts after "9". If all shared
				// pairs are equal, the full strings decide.
				for (int i=0; i < SortedSelectorNames.Length; i++)
				{
					if (i < qpmOther.SortedSelectorNames.Length)
					{
						string sNameThis = SortedSelectorNames[i];
						string sNameOther = qpmOther.SortedSelectorNames[i];
						int nIntCompareNames = sNameThis.CompareTo(sNameOther);
						if (nIntCompareNames != 0)
						{
							return nIntCompareNames;
						}
						else
						{
							string sValueThis = Properties[sNameThis];
							string sValueOther = qpmOther.Properties[sNameOther];
							int nIntValueThis;
							int nIntValueOther;
							if (Int32.TryParse(sValueThis, out nIntValueThis)
								&& Int32.TryParse(sValueOther, out nIntValueOther))
							{
								int nIntCompareValues = 
									nIntValueThis.CompareTo(nIntValueOther);
								if (nIntCompareValues != 0)
								{
									return nIntCompareValues;
								}
							}
							else
							{
								int nIntCompareValues = 
									sValueThis.CompareTo(sValueOther);
								if (nIntCompareValues != 0)
								{
									return nIntCompareValues;
								}
							}
						}
					}
					else
					{
						break;
					}
				}
				return ToString().CompareTo(qpmOther.ToString());
			}
		}

		#endregion Public-methods

		#region Static methods

		public static NameValueList CopyProperties(
			string sPmId, 
			NameValueList propertiesSelectors)
		{
			NameValueList properties = new NameValueList();
			if (propertiesSelectors == null)
			{
				return properties;
			}
			string[] asPmIdElements = GetStringsFromTokenString_Method(sPmId, '.');
			string sCheckProperty = "";
			for (int nIntPmIdLevel = 0; nIntPmIdLevel < asPmIdElements.Length; nIntPmIdLevel++)
			{
				if (nIntPmIdLevel > 0)
				{
					sCheckProperty += ".";
				}
				string sPmIdLevel = asPmIdElements[nIntPmIdLevel];// neither indexed nor delta
				sCheckProperty += sPmIdLevel;
				string sSelectorValue = propertiesSelectors.GetProperty(sCheckProperty, null);
				if (sSelectorValue != null)
				{
					properties.PutProperty(sCheckProperty, sSelectorValue);
				}
			}
			return properties;
		}

		public static string GetQualifiedPmId(
			string sPmId, 
			NameValueList propertiesSelectors)
		{
			if (propertiesSelectors == null)
			{
				propertiesSelectors = new NameValueList();
			}
			string[] asPmIdElements = GetStringsFromTokenString_Method(sPmId, '.');
			string sQualifiedPmId = "";
			string sCheckProperty = "";
			for (int i=0; i < asPmIdElements.Length; i++)
			{
				if (i > 0)
				{
					sQualifiedPmId += ".";
					sCheckProperty += ".";
				}
				string sPmIdLevel = asPmIdElements[i];// neither indexed nor delta!!!
				sCheckProperty += sPmIdLevel;
				string sSelectorValue = propertiesSelectors.GetProperty(sCheckProperty, null);
				if (sSelectorValue != null)
				{
					sQualifiedPmId += sPmIdLevel + "[" + sSelectorValue + "]";
				}
				else
				{
					sQualifiedPmId += sPmIdLevel;
				}
			}
			return sQualifiedPmId;
		}

		#endregion Static methods

		#region Private-Methods

		private void properties_ValueChanged(object sender, EventArgs e)
		{
			sQualifiedPmId = QualifiedPmId.GetQualifiedPmId(sPmId, properties);
			_SortedSelectorNames = null;
		}

		#endregion Private-methods

		#region Fields-Private

		private string sPmId;
		private NameValueList properties; // all SelectorNames and their SelectorValues are keys of it
		private string sQualifiedPmId;
		private string[] _SortedSelectorNames = null; 
			// just evaluated by QualifiedPmId.SortedSelectorNames

		#endregion Fields

		public static GetStringsFromTokenString_Delegate GetStringsFromTokenString_Method =
			new GetStringsFromTokenString_Delegate(Parsing.getStringsFromTokenString);

		/// <summary>
		/// Token splitting goes through a replaceable static delegate, so every instance and every
		/// static method uses whatever splitter was assigned last.
		/// </summary>
		public delegate string[] GetStringsFromTokenString_Delegate(string sTokenString, char chSeparator);
	}
}
