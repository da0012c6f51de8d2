/*
 * Event arguments carrying one object, set at construction and exposed read-only as Tag.
 */
using System;
using System.Diagnostics;

namespace de.dordato.util
{

	public class ObjectEventArgs: EventArgs
	{
		public ObjectEventArgs(object oTag)
		{
			_Tag = oTag;
		}

		private object _Tag;
		public object Tag {
			[DebuggerStepThrough]
			get {
				return _Tag;
			}
		}
	}
}
