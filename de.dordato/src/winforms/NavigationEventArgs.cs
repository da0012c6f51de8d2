/*
 * Carries the arrow direction of a navigation request, as one of the four DIRECTION_ constants,
 * and lets handlers answer through NavInfluence, which starts at Continue.
 */
using System;

namespace de.dordato.winforms {
	public class NavigationEventArgs:System.EventArgs {
		public const int DIRECTION_RIGHT = 1;
		public const int DIRECTION_LEFT = 2;
		public const int DIRECTION_UP = 3;
		public const int DIRECTION_DOWN = 4;
		public enum NavToDo { Continue, Cancel, Repeat };
		NavToDo _NavInfluence = NavToDo.Continue;
		int nDirection = 0;
		public NavigationEventArgs( int nDirection ) {
			this.nDirection = nDirection;
		}
		public NavToDo NavInfluence {
			// Once set, the value cannot go back to Continue. Trying to do so throws, so a handler
			// cannot undo an earlier Cancel or Repeat.
			set { 
				if ( value == NavToDo.Continue ) {
					throw new ApplicationException( "Not allowed set of 'NavInfluence' property to 'Continue' in 'de.dordato.winforms.NavigationEventArgs.cs'" );
				}
				_NavInfluence = value;
			}
			get { return _NavInfluence; }
		}
		public int Direction { 
			get { return nDirection; }
		}
	}
}
