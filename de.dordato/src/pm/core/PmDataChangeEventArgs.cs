/*
 * Event data that carries one PmDataChange, exposed through a read-only property.
 */
using System;

namespace de.dordato.pm.core
{
	[Serializable]
	public class PmDataChangeEventArgs : EventArgs
	{
		private PmDataChange _PmDataChange;

		public PmDataChangeEventArgs(PmDataChange pmDataChange)
		{
			_PmDataChange = pmDataChange;
		}

		public PmDataChange PmDataChange
		{
			get
			{
				return (_PmDataChange);
			}
		}
	}
}
