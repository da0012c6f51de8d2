/*
 * Carries one NavNode to event and callback handlers, such as AfterAddNode for the node just
 * inserted and InitEventHandler for the node being set up.
 */
using System;
using System.Diagnostics;

namespace de.dordato.winforms
{
	//*****************************************************************************
	//************************* NavNodeEventArgs **********************************
	//*****************************************************************************
	
  /// <summary>
	/// Event arguments carrying the NavNode an event refers to.
  /// </summary>
	public class NavNodeEventArgs : EventArgs
	{
		/// <summary>
		/// Assigned only in the constructor and exposed read-only; a null argument is stored as
		/// given.
		/// </summary>
		private NavNode _NavNode;

		[DebuggerStepThrough]
		public NavNodeEventArgs (NavNode navNode)
		{
			_NavNode = navNode;
		}

		public NavNode NavNode
		{
			[DebuggerStepThrough]
			get
			{
				return _NavNode;
			}
		}
	}
}
