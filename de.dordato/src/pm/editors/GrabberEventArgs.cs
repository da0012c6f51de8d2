namespace de.dordato.pm.editors {
    #region Using Directives
    using System;
    #endregion Using Directives

    /// <summary>
    /// GrabberEventArgs
    /// </summary>
    public class GrabberEventArgs : System.EventArgs {
        /// <summary>
        /// Holds the handle this event is about; the constructors leave it null only when the
        /// caller passes null.
        /// </summary>
        public Grabber grabber = null;
        public bool bFocus = false;
        public float fMoveValueX = 0.0F;
        public float fMoveValueY = 0.0F;
        public bool bSelectNoMode = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="GrabberEventArgs">GrabberEventArgs</see> class.
        /// </summary>
        public GrabberEventArgs(Grabber grabber, bool bFocus, float fMoveValueX, float fMoveValueY) {
            this.grabber = grabber;
            this.bFocus = bFocus;
            this.fMoveValueX = fMoveValueX;
            this.fMoveValueY = fMoveValueY;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrabberEventArgs">GrabberEventArgs</see> class.
        /// </summary>
        public GrabberEventArgs(Grabber grabber, bool bSelectNoMode) {
            this.grabber = grabber;
            this.bSelectNoMode = bSelectNoMode;
        }
    }
}
