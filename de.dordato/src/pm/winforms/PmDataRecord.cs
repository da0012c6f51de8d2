/*
 * Pairs a PmDataItem with one element index and a category and type string, and exposes them as
 * read-only properties. Value is read through GetValue on every access rather than stored.
 */
using System;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.pm.core;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Represents a data item.
	/// </summary>
	public class PmDataRecord
	{
		private PmDataItem pmDataItem;
		private int nIdx;
		private string sCategory;
		private string sType;

		public PmDataRecord( PmDataItem pmDataItem, int nIdx, string sCategory, string sType )
		{
			this.pmDataItem = pmDataItem;
			this.nIdx = nIdx;
			this.sCategory = sCategory;
			this.sType = sType;
		}
		
		public string Category { get { return sCategory; } }

		public string Type { get { return sType; } }

		public string PmId { get { return pmDataItem.PmId; } }

		public string DefVal { get { return pmDataItem.DefVal; } }
		
		public int ArraySize { get { return pmDataItem.ArraySize; } }

		public int Idx { get { return nIdx; } }

		public string Value { get { return pmDataItem.GetValue( nIdx ); } }

		public override string ToString()
		{
			// For PmId "A", index 2 and value "5", this returns "A[2]=5".
			return PmId + "[" + Idx.ToString() + "]=" + Value;
		}
	}
}
