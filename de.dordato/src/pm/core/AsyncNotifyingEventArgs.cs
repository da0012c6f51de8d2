using System;
using System.Collections.Generic;

using System.Diagnostics;

namespace de.dordato.pm.core
{
	/// <summary>
	/// EventArg class that carries a copy of a qualified PmId
	/// </summary>
	[Serializable]
	public class QualifiedPmIdEventArgs : EventArgs
	{
		private QualifiedPmId qualifiedPmId;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="qualifiedPmId">PmId that is copied into the event args.</param>
		public QualifiedPmIdEventArgs(QualifiedPmId qualifiedPmId)
		{
			// Making copy of qualifiedPmId
			this.qualifiedPmId = new QualifiedPmId(qualifiedPmId.ToString());
		}

		/// <summary>
		/// Getter
		/// </summary>
		public QualifiedPmId QualifiedPmId
		{
			[DebuggerStepThrough]
			get
			{
				return qualifiedPmId;
			}
		}
	}

	/// <summary>
	/// EventArg class for loaded PM data of an unknown type
	/// </summary>
	[Serializable]
	[DebuggerDisplay("UnknownPmDataLoadedEventArgs({QualifiedPmId.ToString()}={Value})")]
	public class UnknownPmDataLoadedEventArgs : EventArgs
	{
		private QualifiedPmId qualifiedPmId;
		private string sType;
		private string sCategory;
		private string sValue;
		private string[] saValues = null;

		public PmDataItem ConvertedPmDataItem = null;
		/// <summary>
		/// The list reference is fixed, but any holder of these args can add or remove items.
		/// </summary>
		public readonly List<PmDataItem> ConvertedPmDataItems = new List<PmDataItem>();

		/// <summary>
		/// constructor
		/// </summary>
		public UnknownPmDataLoadedEventArgs(string sType, string sCategory, QualifiedPmId qualifiedPmId, string sValue)
		{
			// Unlike QualifiedPmIdEventArgs, the id is kept as passed, not copied.
			this.qualifiedPmId = qualifiedPmId;
			this.sType = sType;
			this.sCategory = sCategory;
			this.sValue = sValue;
		}

		public QualifiedPmId QualifiedPmId
		{
			get
			{
				return qualifiedPmId;
			}
		}

		public string Type
		{
			get
			{
				return sType;
			}
		}

		public string Category
		{
			get
			{
				return sCategory;
			}
		}

		public string Value
		{
			get
			{
				return sValue;
			}
		}

		/// <summary>
		/// returns the values of the pmid
		/// </summary>
		/// <returns></returns>
		public string[] GetValues()
		{
			// Decoded on the first call and cached, so every later call returns the same array
			// instance and changes a caller makes to it show up in later results.
			if (saValues == null)
			{
				// An empty value yields a single empty entry instead of going through the decoder.
				if (sValue != "")
				{
					saValues = de.dordato.util.Parsing.DecodeAttributeValues(sValue);
				}
				else
				{
					saValues = new string[] { "" };
				}
			}
			return saValues;
		}
	}
}
