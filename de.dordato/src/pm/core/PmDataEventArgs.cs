/*
 * Event data holding an array of PmDataItem objects, so handlers always receive an array even when
 * one item is passed in.
 */
using System;
using System.Diagnostics;

namespace de.dordato.pm.core
{
	[Serializable]
	public class PmDataEventArgs : EventArgs
	{
		private PmDataItem[] _PmDataItems;

		public PmDataEventArgs(PmDataItem[] pmDataItems)
		{
			_PmDataItems = pmDataItems;
		}

		/// <summary>
		/// Wraps the single item in a one-element array.
		/// </summary>
		public PmDataEventArgs(PmDataItem pmDataItem)
			: this(new PmDataItem[] { pmDataItem })
		{
		}

		public PmDataItem[] PmDataItems
		{
			[DebuggerStepThrough]
			get { return (_PmDataItems); }
		}
	}
}
