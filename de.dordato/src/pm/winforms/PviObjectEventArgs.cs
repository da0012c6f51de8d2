/*
 * Event argument that carries one PviObject, set in the constructor and exposed read-only through
 * the PviObject property.
 */
using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PviObjectEventArgs.
	/// </summary>
	public class PviObjectEventArgs : System.EventArgs
	{
		private PviObject pviObject;

		public PviObjectEventArgs(PviObject pviObject)
		{
			this.pviObject = pviObject;
		}

		public PviObject PviObject
		{
			get {return pviObject;}
		}
	}
}
