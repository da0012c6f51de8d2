using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace de.dordato.pm.editors
{
    /// <summary>
    /// The base class for each graphic element.
    /// </summary>
	public class GraphicElement : IDisposable
	{
        #region Fields
        // Associated control for refreshing purposes.
        protected Control               associatedControl               = null;

        /// <summary>
        /// Every PointElement created by AddPoint receives this controller.
        /// </summary>
        protected GrabberController     grabberController               = null;

        // Associated GraphicElementController for accessing 
        // other graphic elements (e.g. if closed shape will 
        // be translated).
        protected GraphicElementController graphicElementController    = null;

        /// <summary>
        /// List order is the point order of the shape. AddPoint(Guid) inserts right after its
        /// source point. Points are disposed when they are removed.
        /// </summary>
        private ArrayList               alPointElements                 = new ArrayList();

        private bool                    bDisposed                       = false;

        /// <summary>
        /// This starts true, so the first Paint creates the pens. drawPen stays null until then.
        /// </summary>
        protected bool                  bInvalidate                     = true;

        // The general graphic object drawing pen.
        protected Pen                   drawPen                         = null;

        private bool                    _PointEditable                  = false;  

        private bool                    _Highlight                      = false;

        /// <summary>
        /// Each instance gets a fresh GUID. Point elements take the value current at their
        /// creation, so a later change does not reach them.
        /// </summary>
        private Guid                    _GUID                           = Guid.NewGuid();

        private Guid                    _BelongsToObjectGUID            = Guid.Empty;

        private float                   _PenWidthF                      = 1.0F;

        private Color                   _PenColorNormal                 = Color.FromKnownColor(KnownColor.Blue);

        private Pen                     drawPenNormal                   = null;

        private Color                   _PenColorHighlight              = Color.FromKnownColor(KnownColor.Cyan);

        private Pen                     drawPenHighlight                = null;

        private PointF                  _LocationF                      = PointF.Empty;

        /// <summary>
        /// The path is null until it is assigned. Paint draws it, and an explicit Dispose releases
        /// the path current at that time.
        /// </summary>
        private GraphicsPath             _Element                        = null;

        private bool                    _IsClosed                       = false;

        private bool                    _Focus                          = false;
        #endregion

        #region Event-Handler
        public event EventHandler GotFocus      = null;

        public event EventHandler LostFocus     = null;
        #endregion

        #region Construction/Destruction
        public GraphicElement(Control associatedControl, GraphicElementController graphicElementController, GrabberController grabberController)
        {
            this.associatedControl          = associatedControl;
            this.graphicElementController   = graphicElementController;
            this.grabberController          = grabberController;
        } // End method 'GraphicElement'

        /// <summary>
        /// Finalises this instance.
        /// </summary>
        ~GraphicElement()
        {
            Dispose( false );
        }

        /// <summary>
        /// Release ressources if desired.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        } // End method 'Dispose'

        /// <summary>
        /// Dispose the object. This is the actual Dispose method which is
        /// either called by the Dispose method above indicated via the
        /// parameter bDisposing, or by the destructor, if the object is
        /// disposed implicitly due to garbage collection.
        /// </summary>
        /// <param name="bDisposing"></param>
        protected virtual void Dispose( bool bDisposing )
        {
            // The path and the pens are released only through Dispose(true). Point elements are
            // removed on both paths.
            if( !bDisposed )
            {
                if( bDisposing )
                {
                    // Release the graphic path and the pens.
                    if(Element != null)
                    {
                        Element.Dispose();
                    }
                    if(this.drawPenNormal != null)
                    {
                        this.drawPenNormal.Dispose();
                    }
                    if(this.drawPenHighlight != null)
                    {
                        this.drawPenHighlight.Dispose();
                    }
                }

                // Release all point elements.
                RemoveAllPoints();
            }

            //Note disposing has been done.
            bDisposed = true;
        } // End method 'Dispose'

        /// <summary>
        /// Mark the graphic element for repainting and invalidate the associated control.
        /// </summary>
        protected virtual void Invalidate()
        {
            // The flag makes the next Paint rebuild both pens, so color, width and highlight
            // changes take effect there.
            this.bInvalidate    = true;
            this.associatedControl.Invalidate();
        } // End method 'Invalidate'
        #endregion



        /// <summary>
        /// Analyse grabber event arguments from grabber controller to determin if the
        /// graphic element has to proceed event by own defined methods.
        /// </summary>
        /// <param name="args"></param>
        public virtual void ProcessGrabberEvent(GrabberEventArgs args)
        {
            // Null arguments are ignored. Only grabbers whose BelongsToObjectGUID equals this
            // element's GUID are handled.
            if(args != null)
            {
                if(args.grabber.BelongsToObjectGUID == this.GUID)
                {
                    PointElement pointElement;

                    // Only point grabbers move anything. Events from other usages of this element
                    // still trigger a repaint.
                    switch(args.grabber.Usage)
                    {
                        case GrabberUsage.enPoint:                            
                            pointElement     = this.SearchPointElement(args.grabber.BelongsToPointElementGUID);

                            if(pointElement == null)
                            {
                                // An unknown point GUID returns without invalidating.
                                return;
                            }

                            pointElement.Move(args.fMoveValueX, args.fMoveValueY, false);

                            // Check if associated grabber connected with a connector point (e.g. from another
                            // REGULAR in case of mode matrix) and align the grabber to the connector.
                            PointElement connectorPoint = this.graphicElementController.SearchConnectorPoint(pointElement);

                            // The point snaps to the connector only on the transition to
                            // connected. Later moves while connected are not snapped again. It is
                            // marked unconnected once no connector is found.
                            if(connectorPoint != null && pointElement.IsConnected == false)
                            {
                                pointElement.MoveToLocation(connectorPoint.LocationF, true);
                                pointElement.IsConnected     = true;
                            }
                            else if(pointElement.IsConnected == true && connectorPoint == null)
                            {
                                pointElement.IsConnected     = false;
                            }
                            break;
                    }

                    this.Invalidate();
                }
            }
        } // End method 'ProcessGrabberEvent'


        #region Public Properties
        /// <summary>
        /// Get/Set if all of the point elements associated with this graphic
        /// element are alignable resp. can be moved by grabber.
        /// </summary>
        public bool PointEditable
        {
            get
            {
                return _PointEditable;
            }
            set
            {
                // The value is only stored. Nothing in this class reads it.
                if(_PointEditable != value)
                {
                    _PointEditable      = value;
                }
            }
        }

        /// <summary>
        /// Get/Set highlighting of the graphic element, comes in effect
        /// if it is focused (object picking).
        /// </summary>
        public bool Highlight
        {
            get
            {
                return this._Highlight;
            }
            set
            {
                if(this._Highlight != value)
                {
                    this._Highlight = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the GUID of the graphic element.
        /// </summary>
        public Guid GUID
        {
            get
            {
                return _GUID;
            }
            set
            {
                if(_GUID != value)
                {
                    _GUID   = value;
                }
            }
        }


        public Guid BelongsToObjectGUID
        {
            get
            {
                return this._BelongsToObjectGUID;
            }
            set
            {
                if(this._BelongsToObjectGUID != value)
                {
                    this._BelongsToObjectGUID   = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the pen width for all graphic objects.
        /// </summary>
        public float PenWidthF
        {
            get
            {
                return _PenWidthF;
            }
            set
            {
                if(_PenWidthF != value)
                {
                    _PenWidthF      = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the pen color for all graphic objects.
        /// </summary>
        public Color PenColorNormal
        {
            get
            {
                return _PenColorNormal;
            }
            set
            {
                if(_PenColorNormal != value)
                {
                    _PenColorNormal = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the pen color for all graphic objects.
        /// </summary>
        public Color PenColorHighlight
        {
            get
            {
                return _PenColorHighlight;
            }
            set
            {
                if(_PenColorHighlight != value)
                {
                    _PenColorHighlight  = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the location of the graphic element.
        /// </summary>
        public PointF LocationF
        {
            get
            {
                return _LocationF;
            }
            set
            {
                if(_LocationF != value)
                {
                    _LocationF      = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the graphic path of the graphic element.
        /// </summary>
        public GraphicsPath Element
        {
            get
            {
                return _Element;
            }
            set
            {
                if(_Element != value)
                {
                    _Element    = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set closed status of the graphic element.
        /// </summary>
        public bool Closed
        {
            get
            {
                return _IsClosed;
            }
            set
            {
                // This only sets the flag. The path itself is closed in Paint or CloseFigure.
                if(_IsClosed != value)
                {
                    _IsClosed   = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set focus on the graphic element, e.g. for object pick.
        /// </summary>
        public bool Focus
        {
            get
            {
                return _Focus;
            }
            set
            {
                if(_Focus != value)
                {
                    _Focus = value;

                    // Highlight is updated before the event is raised, so handlers already see the
                    // highlighted state.
                    if(_Focus)
                    {
                        this.Highlight  = true;

                        this.OnGotFocus(System.EventArgs.Empty);
                    }
                    else
                    {
                        this.Highlight  = false;

                        this.OnLostFocus(System.EventArgs.Empty);
                    }

                    this.Invalidate();
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Paint the graphic element.
        /// </summary>
        /// <param name="g"></param>
        virtual public void Paint(Graphics g)
        {
            // Pens are rebuilt only after an invalidation, and the old pens are disposed first.
            // Between rebuilds drawPen keeps its last choice. Example: with PenWidthF 2 both pens
            // are created 2 wide.
            if(this.bInvalidate)
            {
                // Create pens.
                if(this.drawPenNormal != null)
                {
                    this.drawPenNormal.Dispose();
                }
                this.drawPenNormal  = new Pen(PenColorNormal, PenWidthF);

                if(this.drawPenHighlight != null)
                {
                    this.drawPenHighlight.Dispose();
                }
                this.drawPenHighlight   = new Pen(PenColorHighlight, PenWidthF);

                // Set system default pen.
                this.drawPen        = (Highlight ? this.drawPenHighlight : this.drawPenNormal);
            }

            // Paint set of point elements.
            foreach(PointElement pointElement in this.alPointElements)
            {
                // Point elements are painted before the shape, so the shape is drawn over them.
                pointElement.Paint(g);
            }


            // Draw shape.
            g.DrawPath(this.drawPen , this.Element);

            // Finalise closed shape if necessary.
            if(this.Closed)
            {
                // The path is closed after drawing, so a closing segment added here appears from
                // the next Paint on.
                this.Element.CloseFigure();
            }

            this.bInvalidate    = false;
        } // End method 'Paint'


        /// <summary>
        /// The point is appended, carries this element's GUID and does not trigger a repaint.
        /// </summary>
        virtual public PointElement AddPoint(PointF pointF)
        {
            PointElement pointElement   = new PointElement(this.grabberController, pointF, this.GUID);
            this.alPointElements.Add(pointElement);

            return pointElement;
        }

        virtual public void AddPoint(Guid pointElementGUID)
        {
            PointElement    sourcePointElement  = this.SearchPointElement(pointElementGUID);
            // The new point goes right after its source and is offset by 30 on both axes. Example:
            // a source at index 2 and (100,50) gives a new point at index 3 and (130,80).
            int             indexOfSource       = this.alPointElements.IndexOf(sourcePointElement);

            // Place new element with a little offset from the source point.
            PointF  location    = new PointF(sourcePointElement.LocationF.X + 30, sourcePointElement.LocationF.Y + 30);
            
            PointElement    newPointElement     = new PointElement(this.grabberController, location, this.GUID);
            
            // The compound assignment yields the incremented index.
            this.alPointElements.Insert(indexOfSource += 1, newPointElement);

            this.Invalidate();
        }

        virtual public void RemovePoint(Guid pointElementGUID)
        {
            PointElement    pointElement    = this.SearchPointElement(pointElementGUID);

            // Remove point element.
            this.alPointElements.Remove(pointElement);

            // Release point element system ressources.
            pointElement.Dispose();

            this.Invalidate();
        }

        /// <summary>
        /// Remove all associated point elements.
        /// </summary>
        virtual public void RemoveAllPoints()
        {
            // Every point is disposed before the list is cleared, and the list is not changed
            // inside the loop.
            foreach(PointElement pointElement in this.alPointElements)
            {
                // Release point element system ressources.
                pointElement.Dispose();
            }

            // Clear point element collection.
            this.alPointElements.Clear();
        }

        /// <summary>
        /// Search the point element with the given GUID.
        /// </summary>
        /// <param name="pointElementGUID"></param>
        /// <returns></returns>
        virtual public PointElement SearchPointElement(Guid pointElementGUID)
        {
            // The first point with a matching GUID is returned, or null if none matches.
            foreach(PointElement pointElement in this.alPointElements)
            {
                if(pointElement.GUID == pointElementGUID)
                {
                    return pointElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the locations of all point elements.
        /// </summary>
        /// <returns></returns>
        virtual public PointF[] GetPointData()
        {
            // The locations are copied in list order. An empty list gives a zero-length array.
            PointF[]    pf  = new PointF[this.alPointElements.Count];

            for(int n = 0; n < this.alPointElements.Count; n++)
            {
                pf[n]   = ((PointElement)this.alPointElements[n]).LocationF;
            }

            return pf;
        }

        /// <summary>
        /// The moved point itself is skipped. At or below the small distance a point becomes
        /// connected, its connector is hidden and it is returned. Above that, up to the large
        /// distance, its connector is shown. Beyond that it is hidden. Example: with 5 and 20, a
        /// distance of 3 snaps, 12 shows the connector and 25 hides it.
        /// </summary>
        public PointElement SearchConnectorPoint(PointElement movedPointElement, float fSmallDistance, float fLargeDistance)
        {
            PointElement    retVal  = null;

            foreach(PointElement pointElement in this.alPointElements)
            {
                if(pointElement.GUID == movedPointElement.GUID)
                {
                    continue;
                }

                float   fDist   = pointElement.GetPointDistanceTo(movedPointElement.LocationF);

                // A connected point is skipped, whatever its distance, and scanning goes on with
                // the next point. At or beyond the large distance that
                // point is disconnected.
                if(pointElement.IsConnected)
                {
                    if(fDist >= fLargeDistance)
                    {
                        pointElement.IsConnected    = false;
                    }

                    continue;
                }

                if(fDist <= fSmallDistance)
                {
                    pointElement.ShowConnector  = false;

                    pointElement.IsConnected    = true;

                    retVal  = pointElement;

                    break;
                }
                else if(fDist <= fLargeDistance)
                {
                    pointElement.ShowConnector  = true;
                }
                else
                {
                    pointElement.ShowConnector  = false;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Move all point elements by the given value.
        /// </summary>
        /// <param name="moveValueF"></param>
        virtual public void MoveFigure(PointF moveValueF)
        {
            // Every point shifts by the same delta, and a single repaint follows.
            foreach(PointElement pointElement in this.alPointElements)
            {
                pointElement.Move(moveValueF, true);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Close figure.
        /// </summary>
        virtual public void CloseFigure()
        {
            this.Element.CloseFigure();
            this.Closed = true;
        }

        virtual public void ScaleFigure(Matrix matrix)
        {

        }

        virtual public void RotateFigure(Matrix matrix)
        {

        }

        virtual public string GenerateGraphicsPathString()
        {
            // The string always starts with ";". A closed element gives ";Close();".
            string retVal   = ";";

            if(this.Closed)
            {
                retVal         += "Close();";
            }

            return retVal;
        }
        #endregion

        virtual protected void createFigure()
        {

        }

        #region Method to raise graphic element events.
        /// <summary>
        /// Raise the 'GotFocus'-Event.
        /// </summary>
        /// <param name="e"></param>
        virtual protected void OnGotFocus(System.EventArgs e)
        {
            // This is raised from the Focus setter after Highlight has been updated.
            if(this.GotFocus != null)
            {
                this.GotFocus(this, e);
            }
        }

        /// <summary>
        /// Raise the 'LostFocus'-Event.
        /// </summary>
        /// <param name="e"></param>
        virtual protected void OnLostFocus(System.EventArgs e)
        {
            if(this.LostFocus != null)
            {
                this.LostFocus(this, e);
            }
        }
        #endregion


    } // End class 'GraphicElement'
}
