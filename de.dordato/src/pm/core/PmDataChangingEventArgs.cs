/*
 * Event data for a value that is about to change: the item's qualified id, the array index and the
 * proposed new value, all read-only.
 */
using System;

namespace de.dordato.pm.core
{
	[Serializable]
	public class PmDataChangingEventArgs : EventArgs
	{
		/// <summary>
		/// The only member a handler can write; it starts out false.
		/// </summary>
		public bool Cancel = false;
		private QualifiedPmId _QualifiedPmId;
		private int           _Idx;
		private string        _NewValue;

		public PmDataChangingEventArgs(QualifiedPmId qualifiedPmId, int nIdx, string sNewValue)
		{
			_QualifiedPmId = qualifiedPmId;
			_Idx           = nIdx;
			_NewValue      = sNewValue;
		}

		public QualifiedPmId QualifiedPmId
		{
			get { return (_QualifiedPmId); }
		}

		public int Idx
		{
			get { return (_Idx); }
		}

		public string NewValue
		{
			get { return (_NewValue); }
		}
	}
}
