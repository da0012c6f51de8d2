using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.pm.editors
{
    /// <summary>
    /// The GrabberController class serves as an interface between the
    /// Grabber class and the application. The Grabber class is used
    /// for implementing a sophisticated editor functionality of the
    /// 'Pm Editor2D' class.
    /// </summary>
	public class GrabberController : IDisposable
	{
        #region Fields
        /// <summary>
        /// This control is the parent of every grabber created here, supplies their paint area size
        /// and is invalidated whenever the mode changes.
        /// </summary>
        private Control             associatedControl           = null;

        private GraphicElementController graphicElementController = null;

        private Editor2D            editor2D                    = null;

        /// <summary>
        /// Holds every grabber this controller owns, in creation order. Each one keeps the
        /// controller's handlers attached until RemoveGrabber or RemoveAllGrabber detaches them and
        /// disposes it.
        /// </summary>
        private ArrayList           alGrabber                   = new ArrayList();

        /// <summary>
        /// Holds the non-switcher grabbers that were granted focus. While it holds any entry the
        /// switcher is inactive, and ActiveSwitcher becomes true again only when the last entry is
        /// removed.
        /// </summary>
        private ArrayList           alFocusedGrabber            = new ArrayList();

        private bool                bDisposed                   = false;

        /// <summary>
        /// Starts at enNone, so switchToMode first runs when a different mode is assigned.
        /// Assigning enNone at the start does nothing.
        /// </summary>
        private GraphicProcessingMode   _Mode                   = GraphicProcessingMode.enNone;

        /// <summary>
        /// Only the focus handlers below and RemoveAllGrabber change this, besides the public setter.
        /// The setter has no effect on any grabber.
        /// </summary>
        private bool                _ActiveSwitcher             = true;

        private bool                _Focus                      = false;

        private RectangleF          _BoundsF                    = RectangleF.Empty;

        private Grabber             _SelectedGrabber            = null;

        /// <summary>
        /// grabber_Deselect raises Deselect only while this is false. grabber_Select sets it to
        /// true when it has already raised Deselect for the grabber it replaces.
        /// </summary>
        private bool                bGrabberDeselected          = false;
        #endregion

        #region Event-Handler
        public event GrabberEventHandler GotFocus   = null;

        public event GrabberEventHandler LostFocus  = null;

        /// <summary>
        /// Moving, SwitchMode, Select and Deselect re-raise the grabbers' events with this
        /// controller as the sender.
        /// </summary>
        public event GrabberEventHandler Moving     = null;

        public event GrabberEventHandler SwitchMode = null;

        public event GrabberEventHandler Select     = null;

        public event GrabberEventHandler Deselect   = null;
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Create a new grabber controller and save a reference to
        /// the Pm Editor2d control together with a reference to the controller itself.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="editor2D"></param>
        /// <param name="graphicElementController"></param>
        public GrabberController(Control control, Editor2D editor2D, GraphicElementController graphicElementController)
        {
            // These references are only stored. Dispose releases the grabbers and nothing else.
            this.associatedControl          = control;
            this.editor2D                   = editor2D;
            this.graphicElementController   = graphicElementController;
        }

        /// <summary>
        /// Finalises this instance.
        /// </summary>
        ~GrabberController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the object. This is the entry point provided to the user.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the object. This is the actual Dispose method which is
        /// either called by the Dispose method above indicated via the
        /// parameter bDisposing, or by the destructor, if the object
        /// is disposed implicitly due to garbage collection.
        /// </summary>
        /// <param name="bDisposing"></param>
        protected virtual void Dispose(bool bDisposing)
        {
            // This guard keeps a second Dispose call, or the finalizer after Dispose, from
            // releasing the grabbers again.
            if (!bDisposed)
            {
                if (bDisposing)
                {
                }

                // Release all current grabbers.
                RemoveAllGrabber();
            }
            bDisposed = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Add a new grabber to grabber collection.
        /// 
        /// The logic, usage and the graphic layout of a grabber is defined by the parameter usage.
        /// The location or point of operation of a grabber is given by the parameter location.
        /// All grabbers can be associated with a grabber/connector point by setting the parameter
        /// belongsToPointElementGUID.
        /// </summary>
        /// <param name="usage"></param>
        /// <param name="positioning"></param>
        /// <param name="locationF"></param>
        /// <param name="belongsToPointElementGUID"></param>
        public Grabber AddGrabber(GrabberUsage usage, GrabberPositioning positioning, PointF locationF, Guid belongsToObjectGUID, Guid belongsToPointElementGUID)
        {
            // The grabber gets this controller and the owning object's GUID. ProcessGrabberEvent
            // in a graphic element matches that GUID against its own.
            Grabber grabber = new Grabber(associatedControl, this, usage, positioning, belongsToObjectGUID);

            // Register event handler for the new grabber.
            grabber.Moving      += new GrabberEventHandler(grabber_Moving);
            // Every handler attached here must be detached in both RemoveGrabber and
            // RemoveAllGrabber.
            grabber.GotFocus    += new GrabberEventHandler(grabber_GotFocus);
            grabber.LostFocus   += new GrabberEventHandler(grabber_LostFocus);
            grabber.Select      += new GrabberEventHandler(grabber_Select);
            grabber.Deselect    += new GrabberEventHandler(grabber_Deselect);
            
            // Set some specific properties.
            grabber.PaintAreaSizeF          = (SizeF)associatedControl.Size;
            grabber.LocationF               = locationF;
            grabber.BelongsToPointElementGUID = belongsToPointElementGUID;
            // Both tolerances are taken from editor2D when the grabber is created.
            grabber.FocusToleranceF         = editor2D.FocusToleranceF;
            grabber.NoMoveToleranceF        = editor2D.NoMoveToleranceF;


            // Switcher, point and locate grabbers start active. Rotate and scale grabbers keep the
            // grabber's own initial Active state until a mode is applied. A switcher gets no SizeF
            // here.
            switch(grabber.Usage)
            {
                case GrabberUsage.enSwitcher:
                    grabber.Active                  = true;
                    grabber.GlueFocus               = true;
                    // SwitchMode is hooked only for switchers, and the remove methods unhook it
                    // under the same condition.
                    grabber.SwitchMode              += new GrabberEventHandler(grabber_SwitchMode);
                    break;
                case GrabberUsage.enPoint:
                    grabber.Active                  = true;
                    grabber.SizeF                   = editor2D.GrabberPointSizeF;
                    break;
                case GrabberUsage.enLocate:
                    grabber.Active                  = true;
                    grabber.SizeF                   = editor2D.GrabberSizeF;
                    break;
                default:
                    grabber.SizeF                   = editor2D.GrabberSizeF;
                    break;
            }

            // Grabbers are appended unconditionally, so adding the same usage and positioning
            // twice gives two grabbers. GetRotateAxis then uses the first one.
            alGrabber.Add(grabber);

            return grabber;
        }

        /// <summary>
        /// Convenience method:
        /// Adds all grabbers with the parameters: (enLocate, enMiddleCenter), (enSwitcher, enFree),
        /// (enRotate, enTopLeft), (enRotate, enTopRight), (enRotate, enBottomLeft), (enRotate, enBottomRight),
        /// (enRotate, enFree) and (enScale, enTopLeft), (enScale, enTopCenter), (enScale, enTopRight),
        /// (enScale, enMiddleLeft), (enScale, enMiddleRight), (enScale, enBottomLeft),
        /// (enScale, enBottomCenter), (enScale, enBottomRight) to the grabber collection.
        /// 
        /// The grabber locations will not be correctly, because they are not initialised in this way.
        /// They have to be corrected after each method call by calling 'Grabber.RefreshLocation()'.
        /// </summary>
        public void AddDefaultGrabberCollection(Guid belongsToObjectGUID)
        {
            // All 15 grabbers start at (0,0): 1 locate, 1 switcher, 5 rotate and 8 scale.
            // Guid.Empty ties none of them to a point element.
            PointF defaultLocation = new PointF(0, 0);

            this.AddGrabber(GrabberUsage.enLocate,  GrabberPositioning.enMiddleCenter,  defaultLocation, belongsToObjectGUID, Guid.Empty);

            this.AddGrabber(GrabberUsage.enSwitcher,GrabberPositioning.enFree,          defaultLocation, belongsToObjectGUID, Guid.Empty);

            this.AddGrabber(GrabberUsage.enRotate,  GrabberPositioning.enTopLeft,       defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enRotate,  GrabberPositioning.enTopRight,      defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enRotate,  GrabberPositioning.enBottomLeft,    defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enRotate,  GrabberPositioning.enBottomRight,   defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enRotate,  GrabberPositioning.enFree,          defaultLocation, belongsToObjectGUID, Guid.Empty);

            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enTopLeft,       defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enTopCenter,     defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enTopRight,      defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enMiddleLeft,    defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enMiddleRight,   defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enBottomLeft,    defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enBottomCenter,  defaultLocation, belongsToObjectGUID, Guid.Empty);
            this.AddGrabber(GrabberUsage.enScale,   GrabberPositioning.enBottomRight,   defaultLocation, belongsToObjectGUID, Guid.Empty);
        }


        /// <summary>
        /// Remove the given grabber to grabber collection.
        /// </summary>
        /// <param name="grabber"></param>
        public void RemoveGrabber(Grabber grabber)
        {
            // First set grabber status to 'enNone'.
            grabber.Status      = GrabberStatus.enNone;

            // Then deactivate the grabber.
            grabber.Active      = false;

            // Grabbers are compared by GUID. Clearing the selection through the property raises no
            // Deselect event.
            if(this.SelectedGrabber != null && grabber.GUID == this.SelectedGrabber.GUID)
            {
                this.SelectedGrabber    = null;
            }

            // Unregister event handler for the specified grabber.
            if(grabber.Usage == GrabberUsage.enSwitcher)
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                grabber.SwitchMode  -= new GrabberEventHandler(grabber_SwitchMode);
            }
            grabber.Moving      -= new GrabberEventHandler(grabber_Moving);
            grabber.GotFocus    -= new GrabberEventHandler(grabber_GotFocus);
            grabber.LostFocus   -= new GrabberEventHandler(grabber_LostFocus);
            grabber.Select      -= new GrabberEventHandler(grabber_Select);
            grabber.Deselect    -= new GrabberEventHandler(grabber_Deselect);

            // Destroy grabber system ressources.
            grabber.Dispose();

            // Remove grabber from loacal collection.
            this.alGrabber.Remove(grabber);
        }

        /// <summary>
        /// Remove all grabbers from the grabber collection.
        /// </summary>
        public void RemoveAllGrabber()
        {
            // The list is not changed inside the loop and is cleared only afterwards, because
            // changing an ArrayList during foreach throws.
            foreach(Grabber grabber in this.alGrabber)
            {
                // Unregister event handler for the specified grabber.
                if(grabber.Usage == GrabberUsage.enSwitcher)
                {
                    grabber.SwitchMode  -= new GrabberEventHandler(grabber_SwitchMode);
                }
                grabber.Moving      -= new GrabberEventHandler(grabber_Moving);
                grabber.GotFocus    -= new GrabberEventHandler(grabber_GotFocus);
                grabber.LostFocus   -= new GrabberEventHandler(grabber_LostFocus);
                grabber.Select      -= new GrabberEventHandler(grabber_Select);
                grabber.Deselect    -= new GrabberEventHandler(grabber_Deselect);
                
                // Destroy grabber system ressources.
                grabber.Dispose();
            }

            // Destroy local grabber collection.
            this.alGrabber.Clear();

            // No grabber remains focused, so the switcher becomes active again.
            this.alFocusedGrabber.Clear();
            this.ActiveSwitcher     = true;
        }

        /// <summary>
        /// Paint all activated grabbers.
        /// </summary>
        /// <param name="g"></param>
        public void Paint(Graphics g)
        {
            foreach(Grabber grabber in this.alGrabber)
            {
                // Only active grabbers are drawn. AddGrabber and switchToMode decide which
                // grabbers are active.
                if(grabber.Active)
                {
                    grabber.Paint(g);
                }
            }
        }

        /// <summary>
        /// Get the rotate axis for the grapher controller.
        /// The axis is represented by the location of the
        /// grabber with positioning 'enFree'.
        /// </summary>
        /// <returns></returns>
        public PointF GetRotateAxis()
        {
            foreach(Grabber grabber in this.alGrabber)
            {
                // The first rotate grabber with free positioning supplies the axis.
                if(grabber.Usage == GrabberUsage.enRotate && grabber.Positioning == GrabberPositioning.enFree)
                {
                    return grabber.LocationF;
                }
            }

            // With no such grabber the result is (0,0), which looks the same as an axis at the
            // origin.
            return new PointF();
        }
        #endregion


        #region Properties
        /// <summary>
        /// Get/Set the current editing mode.
        /// </summary>
        public GraphicProcessingMode Mode
        {
            get
            {
                return this._Mode;
            }
            set
            {
                // switchToMode and the repaint run only when the mode actually changes.
                if(this._Mode != value)
                {
                    this._Mode = value;

                    // The control is invalidated after the grabbers are switched, so the repaint
                    // sees the new Active states.
                    this.switchToMode(this._Mode);

                    // Call the Paint() method of the associated control.
                    associatedControl.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the activating status of the switcher.
        /// </summary>
        public bool ActiveSwitcher
        {
            get
            {
                return this._ActiveSwitcher;
            }
            set
            {
                this._ActiveSwitcher = value;
            }
        }

        /// <summary>
        /// Get/Set if grabber have focus.
        /// </summary>
        public bool Focus
        {
            get
            {
                return this._Focus;
            }
            set
            {
                if(this._Focus != value)
                {
                    this._Focus = value;

                    // Set grabber status.
                    foreach(Grabber grabber in this.alGrabber)
                    {
                        // Only the first switcher in the list gets the new status, and the loop
                        // ends there. Other grabbers are not touched.
                        if(grabber.Usage == GrabberUsage.enSwitcher)
                        {
                            if(this._Focus)
                            {
                                grabber.Status      = GrabberStatus.enFocused;
                            }
                            else
                            {
                                grabber.Status      = GrabberStatus.enNone;
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set the bounds of the render area in pixel format.
        /// </summary>
        public RectangleF BoundsF
        {
            get
            {
                return this._BoundsF;
            }
            set
            {
                // RectangleF compares by value, so an identical rectangle pushes nothing. Grabbers
                // added after the last change keep their own bounds until BoundsF changes again.
                if(this._BoundsF != value)
                {
                    this._BoundsF   = value;

                    this.refreshGrabberBounds();
                }
            }
        }

        /// <summary>
        /// Get/Set the selected grabber.
        /// </summary>
        public Grabber SelectedGrabber
        {
            get
            {
                return _SelectedGrabber;
            }
            set
            {
                // The setter raises no events. Select and Deselect are raised only from the
                // grabber handlers below.
                if(_SelectedGrabber != value)
                {
                    _SelectedGrabber    = value;
                }
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Switch the logic of the grabber collection to the mode
        /// which is given by the argument.
        /// </summary>
        /// <param name="mode"></param>
        private void switchToMode(GraphicProcessingMode mode)
        {
            // The result is the same for every mode. Locate, point and switcher grabbers become
            // active, and rotate and scale grabbers inactive. Any usage not listed is deactivated.
            foreach(Grabber grabber in this.alGrabber)
            {
                bool bActivateGrabber = false;

                switch(grabber.Usage)
                {
                    case GrabberUsage.enLocate:
                        bActivateGrabber = true;
                        break;
                    case GrabberUsage.enPoint:
                        bActivateGrabber = true;
                        break;
                    case GrabberUsage.enRotate:
                        break;
                    case GrabberUsage.enScale:
                        break;
                    case GrabberUsage.enSwitcher:
                        bActivateGrabber = true;
                        break;
                }

                grabber.Active      = bActivateGrabber;
            }
        }


        private void refreshGrabberBounds()
        {
            foreach(Grabber grabber in this.alGrabber)
            {
                grabber.BoundsF     = this.BoundsF;
            }
        }
        #endregion

        #region Event-Handler for reflected events of nested objects
        private void grabber_GotFocus(object sender, GrabberEventArgs e)
        {
            bool bFocus     = false;

            Grabber grabberSender   = (Grabber)sender;

            // Focus on a switcher is neither tracked nor decided here, and e.bFocus is left as the
            // grabber set it.
            if(grabberSender.Usage != GrabberUsage.enSwitcher)
            {
                // Check if has to be focused.
                if(alFocusedGrabber.Count > 0)
                {
                    bFocus      = true;

                    foreach(Grabber grabber in alFocusedGrabber)
                    {
                        RectangleF rc1  = new RectangleF(grabber.LocationF, grabber.SizeF);
                        RectangleF rc2  = new RectangleF(e.grabber.LocationF, e.grabber.SizeF);

                        // Overlapping rectangles deny focus. RectangleF.IntersectsWith treats
                        // touching edges as no overlap: (0,0,10,10) and (10,0,10,10) do not
                        // intersect.
                        if(rc1.IntersectsWith(rc2))
                        {
                            bFocus      = false;
                            break;
                        }
                    }
                }
                else
                {
                    bFocus      = true;
                }

                // The decision goes back to the raising grabber through e.bFocus. A granted focus
                // also deactivates the switcher.
                if(bFocus)
                {
                    // Set focus.
                    e.bFocus                = true;

                    // Deactivate switcher.
                    this.ActiveSwitcher     = false;

                    // Save focused grabber reference.
                    this.alFocusedGrabber.Add(e.grabber);
                }
                else
                {
                    e.bFocus                = false;
                }
            }
        }


        private void grabber_LostFocus(object sender, GrabberEventArgs e)
        {
            Grabber grabber             = (Grabber)sender;

            // Switchers never enter the focused list, so losing their focus changes nothing here.
            if(grabber.Usage != GrabberUsage.enSwitcher)
            {
                // Remove grabber from list of focused grabbers.
                this.alFocusedGrabber.Remove(grabber);

                // The switcher becomes active again only when no grabber holds focus.
                if(this.alFocusedGrabber.Count == 0)
                {
                    this.ActiveSwitcher     = true;
                }
            }
        }


        private void grabber_SwitchMode(object sender, GrabberEventArgs e)
        {
            // Reflect event to next level.
            this.OnSwitchMode(e);
        }

        private void grabber_Moving(object sender, GrabberEventArgs e)
        {
            // Reflect event to next level.
            this.OnMoving(e);
        }


        private void grabber_Select(object sender, GrabberEventArgs args)
        {
            // The previous selection is reported as deselected before the new one is selected, so
            // subscribers see Deselect and then Select.
            if(this.SelectedGrabber != null)
            {
                this.OnDeselect(new GrabberEventArgs(this.SelectedGrabber, true, 0f, 0f));

                this.SelectedGrabber        = null;

                this.bGrabberDeselected     = true;
            }
            else
            {
                this.bGrabberDeselected     = false;
            }

            this.SelectedGrabber    = args.grabber;

            this.OnSelect(args);
        }
        private void grabber_Deselect(object sender, GrabberEventArgs args)
        {
            // Deselect is raised at most once until the next Select resets the flag, and only when
            // grabber_Select did not already raise it.
            if(!this.bGrabberDeselected)
            {
                this.SelectedGrabber        = null;

                this.OnDeselect(args);

                this.bGrabberDeselected     = true;
            }
        }
        #endregion

        #region Method to raise grabber events.
        /// <summary>
        /// Raise the 'GotFocus'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnGotFocus(GrabberEventArgs e)
        {
            // These raisers are private. Subscribers receive grabber events only through the
            // handlers above.
            if(this.GotFocus != null)
            {
                this.GotFocus(this, e);
            }
        }

        /// <summary>
        /// Raise the 'LostFocus'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnLostFocus(GrabberEventArgs e)
        {
            if(this.LostFocus != null)
            {
                this.LostFocus(this, e);
            }
        }

        /// <summary>
        /// Raise the 'Moving'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnMoving(GrabberEventArgs e)
        {
            if(this.Moving != null)
            {
                this.Moving(this, e);
            }
        }

        /// <summary>
        /// Raise the 'SwitchMode'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnSwitchMode(GrabberEventArgs e)
        {
            if(this.SwitchMode != null)
            {
                this.SwitchMode(this, e);
            }
        }

        /// <summary>
        /// Raise the 'Select'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnSelect(GrabberEventArgs e)
        {
            if(this.Select != null)
            {
                this.Select(this, e);
            }
        }

        /// <summary>
        /// Raise the 'Deselect'-Event.
        /// </summary>
        /// <param name="e"></param>
        private void OnDeselect(GrabberEventArgs e)
        {
            if(this.Deselect != null)
            {
                this.Deselect(this, e);
            }
        }
        #endregion
	}
}
