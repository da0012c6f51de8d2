/*
 * Draws a small handle on a WinForms control and turns the control's mouse events into a
 * three-state handle (enNone, enFocused, enSelected) that can be dragged within a paint area. The
 * constructor hooks MouseDown, MouseMove and MouseUp on the control. Those handlers act only while
 * Active: they hit-test with isFocusable, change Status, and for a dragged selected handle clamp
 * the delta in evaluateMoveValue before Move applies it. Every Status change passes through
 * fireFocusEvents, which raises GotFocus, LostFocus, Select and Deselect and can store a different
 * status than the one requested. Setters call Invalidate, and the next Paint rebuilds any missing
 * pen or brush and re-places the handle around BoundsF according to Positioning.
 */
namespace de.dordato.pm.editors
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Handle state lives in the fields below and is shared by the mouse handlers, Paint and the
    /// property setters; the GrabberController is read only for ActiveSwitcher, when a switcher
    /// handle is released.
    /// </summary>
    public class Grabber : IDisposable
    {
        /// <summary>
        /// Control whose mouse events drive this handle and which Invalidate asks to repaint; it
        /// must be non-null, because the constructor subscribes to it at once and Dispose
        /// unsubscribes from it.
        /// </summary>
        private Control associatedControl = null;
        private bool bDisposed = false;
        /// <summary>
        /// Starts true so the first Paint creates the pens that begin as null and computes
        /// LocationF; Invalidate sets it again and Paint clears it at its end.
        /// </summary>
        private bool bInvalidate = true;
        /// <summary>
        /// True only between a MouseDown inside the focus area of a selected handle and the next
        /// MouseUp; MouseMove drags the handle only while it is set.
        /// </summary>
        private bool bMoving = false;
        /// <summary>
        /// Records whether the MouseDown in enFocused hit the handle, so MouseUp selects only a
        /// handle that was both pressed on and released without moving.
        /// </summary>
        private bool bOnGotFocus = false;
        /// <summary>
        /// Set when a switcher handle is pressed outside its focus area; MouseUp then raises
        /// SwitchMode with the flag true and clears it again.
        /// </summary>
        private bool bOnSwitchToNone = false;
        private Guid _BelongsToObjectGUID = Guid.Empty;
        private Guid _BelongsToPointElementGUID = Guid.NewGuid();
        private Guid _GUID = Guid.NewGuid();
        private GrabberController grabberController = null;
        private GrabberPositioning _Positioning = GrabberPositioning.enFree;
        private GrabberStatus _Status = GrabberStatus.enNone;
        private GrabberUsage _Usage;
        /// <summary>
        /// Extra pixels added on every side of the handle by isFocusable; a 9x9 handle with the
        /// default 5 is hit anywhere in a 19x19 area.
        /// </summary>
        private float _FocusToleranceF = 5f;
        /// <summary>
        /// Gap between BoundsF and the handle for the edge positions computed in
        /// calcGrabberGeometric.
        /// </summary>
        private float _MarginF = 5f;
        /// <summary>
        /// Per-axis distance by which press and release may differ and still count as a click; at
        /// the default 0, any one-pixel difference counts as a move.
        /// </summary>
        private float _NoMoveToleranceF = 0f;
        private float _PenWidthF = 1f;
        /// <summary>
        /// The normal brush and pen start filled in, while the focus, selection and point pens
        /// start null and are created by the first Paint. The color and width setters dispose and
        /// null these objects so Paint rebuilds them with the new values.
        /// </summary>
        private Brush drawBrushNormal = new SolidBrush(Color.FromKnownColor(KnownColor.Black));
        private Brush drawBrushPoint = new SolidBrush(Color.FromKnownColor(KnownColor.Green));
        private Color _PenColorFocus = Color.FromKnownColor(KnownColor.Red);
        private Color _PenColorNormal = Color.FromKnownColor(KnownColor.Black);
        private Color _PenColorPoint = Color.FromKnownColor(KnownColor.Green);
        private Color _PenColorSelection = Color.FromKnownColor(KnownColor.Red);
        private Pen drawPenFocus = null;
        private Pen drawPenNormal = new Pen(Brushes.Black, (float) 1f);
        private Pen drawPenPoint = null;
        private Pen drawPenSelection = null;
        /// <summary>
        /// Press point, kept unchanged for the whole drag, so MouseUp in enSelected can tell a
        /// click from a drag after ptMouseOriginF has followed the mouse.
        /// </summary>
        private PointF ptMouseOriginBackupF;
        /// <summary>
        /// Last mouse reference point; in enSelected, MouseMove resets it after each step, so each
        /// drag delta is incremental.
        /// </summary>
        private PointF ptMouseOriginF;
        /// <summary>
        /// Rectangle of the object the handle belongs to; calcGrabberGeometric and
        /// evaluateMoveValue measure from it.
        /// </summary>
        private RectangleF _BoundsF = RectangleF.Empty;
        /// <summary>
        /// Size of the drawing area inside which evaluateMoveValue keeps the handle, or, for
        /// enLocate, the whole bounds.
        /// </summary>
        private SizeF _PaintAreaSizeF = SizeF.Empty;
        private SizeF _SizeF = new SizeF(9f, 9f);
        private bool _Active = false;
        private bool _GlueFocus = false;
        /// <summary>
        /// Top-left of the handle before OffsetF is added. PointF.Empty (0,0) tells
        /// calcGrabberGeometric that a free enLocate or enRotate handle has not been placed yet and
        /// should be centered.
        /// </summary>
        private PointF _LocationF = PointF.Empty;
        /// <summary>
        /// Added to LocationF for drawing and hit testing only; evaluateMoveValue clamps LocationF
        /// without it.
        /// </summary>
        private PointF _OffsetF = new PointF(0f, 0f);

        /// <summary>
        /// Raised by fireFocusEvents when a transition leaves enSelected.
        /// </summary>
        public event GrabberEventHandler Deselect;

        /// <summary>
        /// Raised before a handle enters enFocused from enNone; a handler that sets bFocus to false
        /// on the args keeps the handle in enNone.
        /// </summary>
        public event GrabberEventHandler GotFocus;

        /// <summary>
        /// Raised when a focused or selected handle is asked to go to enNone.
        /// </summary>
        public event GrabberEventHandler LostFocus;

        /// <summary>
        /// Raised by Move with the requested delta; handlers may change fMoveValueX and
        /// fMoveValueY, and the values left in the args are what Move applies.
        /// </summary>
        public event GrabberEventHandler Moving;

        /// <summary>
        /// Raised when a focused handle moves to enSelected.
        /// </summary>
        public event GrabberEventHandler Select;

        /// <summary>
        /// Raised on mouse release for enSwitcher handles while the controller's ActiveSwitcher is
        /// true.
        /// </summary>
        public event GrabberEventHandler SwitchMode;

        /// <summary>
        /// Stores the collaborators and sets usage, positioning and owner id through their
        /// properties, then subscribes to the control's mouse events. The handle stays inert until
        /// Active is set to true.
        /// </summary>
        public Grabber(Control control, GrabberController grabberController, GrabberUsage usage, GrabberPositioning positioning, Guid belongsToObjectGUID)
        {
            this.associatedControl = control;
            this.grabberController = grabberController;
            this.Usage = usage;
            this.Positioning = positioning;
            this.BelongsToObjectGUID = belongsToObjectGUID;
            this.associatedControl.MouseDown += new MouseEventHandler(this.associatedControl_MouseDown);
            this.associatedControl.MouseUp += new MouseEventHandler(this.associatedControl_MouseUp);
            this.associatedControl.MouseMove += new MouseEventHandler(this.associatedControl_MouseMove);
        }

        /// <summary>
        /// Runs Dispose(false), which skips the pens and brushes but still removes the mouse
        /// handlers.
        /// </summary>
        ~Grabber()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Only prepares for MouseUp and MouseMove and never changes Status itself. In enNone the
        /// press is ignored; in enFocused the handler remembers where the press happened and
        /// whether it hit the handle; in enSelected it arms a drag when the press is inside the
        /// focus area.
        /// </summary>
        private void associatedControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (this._Active)
            {
                bool focusable = this.isFocusable(e.X, e.Y);
                switch (this.Status)
                {
                    case GrabberStatus.enNone:
                        return;

                    case GrabberStatus.enFocused:
                        // Stored so MouseUp can measure whether the mouse moved between press and
                        // release.
                        this.ptMouseOriginF = new PointF((float) e.X, (float) e.Y);
                        // Non-switchers, and switchers pressed on the handle, record the hit in
                        // bOnGotFocus. A switcher pressed elsewhere instead marks a possible
                        // switch back, and its bOnGotFocus keeps its previous value.
                        if ((this.Usage != GrabberUsage.enSwitcher) || focusable)
                        {
                            if (focusable)
                            {
                                this.bOnGotFocus = true;
                            }
                            else
                            {
                                this.bOnGotFocus = false;
                            }
                        }
                        else
                        {
                            this.bOnSwitchToNone = true;
                        }
                        return;

                    case GrabberStatus.enSelected:
                        // Both origins start at the press point: ptMouseOriginF then tracks the
                        // drag, and ptMouseOriginBackupF keeps the press point for the click test
                        // in MouseUp.
                        this.ptMouseOriginF = this.ptMouseOriginBackupF = new PointF((float) e.X, (float) e.Y);
                        if (focusable)
                        {
                            this.bMoving = true;
                        }
                        else
                        {
                            this.bMoving = false;
                        }
                        break;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Hovering changes enNone to enFocused when the mouse enters the focus area and back when
        /// it leaves, unless GlueFocus holds the focus. A selected handle with an armed drag is
        /// moved by the clamped mouse delta. Status assignments go through fireFocusEvents, so a
        /// GotFocus handler can keep the handle at enNone.
        /// </summary>
        private void associatedControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._Active)
            {
                bool focusable = this.isFocusable(e.X, e.Y);
                switch (this.Status)
                {
                    case GrabberStatus.enNone:
                        this.Status = focusable ? GrabberStatus.enFocused : GrabberStatus.enNone;
                        return;

                    case GrabberStatus.enFocused:
                        if (!this.GlueFocus)
                        {
                            this.Status = focusable ? GrabberStatus.enFocused : GrabberStatus.enNone;
                        }
                        return;

                    case GrabberStatus.enSelected:
                        if (this.bMoving)
                        {
                            // Example: with origin (100,100) and the mouse now at (104,97), the
                            // raw delta is (4,-3), which evaluateMoveValue may shorten so the
                            // handle stays inside its limits.
                            PointF moveValue = this.evaluateMoveValue((float) (e.X - this.ptMouseOriginF.X), (float) (e.Y - this.ptMouseOriginF.Y));
                            this.Move(moveValue.X, moveValue.Y);
                            // Resetting the origin makes the next delta relative to this event;
                            // without it, every event would move the handle by the whole distance
                            // since the press.
                            this.ptMouseOriginF = new PointF((float) e.X, (float) e.Y);
                        }
                        return;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Finishes what MouseDown started. A click (a release within NoMoveToleranceF of the
        /// reference point) selects a focused handle that was pressed on, or returns a selected
        /// non-switcher to enFocused or enNone; for switchers it raises SwitchMode instead.
        /// </summary>
        private void associatedControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (this._Active)
            {
                bool focusable = this.isFocusable(e.X, e.Y);
                // Compared with ptMouseOriginF, which is the press point or the last drag point;
                // with tolerance 0, a press at (10,10) and a release at (10,11) count as moved.
                bool moved = (Math.Abs((float) (this.ptMouseOriginF.X - e.X)) > this.NoMoveToleranceF) || (Math.Abs((float) (this.ptMouseOriginF.Y - e.Y)) > this.NoMoveToleranceF);
                switch (this.Status)
                {
                    case GrabberStatus.enNone:
                        return;

                    case GrabberStatus.enFocused:
                        // Switchers never become selected here; they only report a click, either
                        // on the handle (args flag false) or outside it after a press outside
                        // (flag true).
                        if (this.Usage == GrabberUsage.enSwitcher)
                        {
                            if (this.grabberController.ActiveSwitcher)
                            {
                                GrabberEventArgs switchArgs = null;
                                if (focusable && !moved)
                                {
                                    switchArgs = new GrabberEventArgs(this, false);
                                }
                                else if (!focusable && !moved && this.bOnSwitchToNone)
                                {
                                    switchArgs = new GrabberEventArgs(this, true);
                                    this.bOnSwitchToNone = false;
                                }
                                if (switchArgs != null)
                                {
                                    this.OnSwitchMode(switchArgs);
                                }
                            }
                        }
                        else if (this.bOnGotFocus && !moved)
                        {
                            // Reached only when the press hit the handle and the release did not
                            // move; the change passes through fireFocusEvents, which raises
                            // Select.
                            this.Status = GrabberStatus.enSelected;
                        }
                        return;

                    case GrabberStatus.enSelected:
                        if (this.Usage != GrabberUsage.enSwitcher)
                        {
                            // Measured from the press point, not from the last drag point, so a
                            // drag that ends where it began also counts as a click and drops the
                            // selection.
                            if ((Math.Abs((float) (this.ptMouseOriginBackupF.X - e.X)) <= this.NoMoveToleranceF) && (Math.Abs((float) (this.ptMouseOriginBackupF.Y - e.Y)) <= this.NoMoveToleranceF))
                            {
                                // Released on the handle gives enFocused and elsewhere enNone;
                                // either way fireFocusEvents raises Deselect.
                                this.Status = focusable ? GrabberStatus.enFocused : GrabberStatus.enNone;
                            }
                        }
                        // Cleared for every selected handle, switchers included, so the next press
                        // must arm a new drag.
                        this.bMoving = false;
                        this.bOnGotFocus = false;
                        return;
                }
            }
        }

        /// <summary>
        /// Sets LocationF (and, for switchers, SizeF) from BoundsF, Positioning and, for enFree,
        /// Usage; both coordinates are rounded up with Math.Ceiling. Paint calls it only while
        /// bInvalidate is set. Example with BoundsF (100,50,200,100), SizeF 9x9 and MarginF 5:
        /// enTopLeft gives (86,36) and enTopRight (306,36); enBottomCenter gives x = 100 + 191/2 =
        /// 195.5, rounded up to 196, and y = 150 + 6 = 156.
        /// </summary>
        private void calcGrabberGeometric()
        {
            float x = 0f;
            float y = 0f;
            switch (this.Positioning)
            {
                case GrabberPositioning.enTopLeft:
                    // Left and top positions subtract margin plus handle size, so the handle ends
                    // MarginF away from the edge; right and bottom positions add MarginF + 1 to
                    // the far edge.
                    x = this.BoundsF.Left - (this.MarginF + this.SizeF.Width);
                    y = this.BoundsF.Top - (this.MarginF + this.SizeF.Height);
                    break;

                case GrabberPositioning.enTopCenter:
                    x = this.BoundsF.Left + ((this.BoundsF.Width - this.SizeF.Width) / 2f);
                    y = this.BoundsF.Top - (this.MarginF + this.SizeF.Height);
                    break;

                case GrabberPositioning.enTopRight:
                    x = (this.BoundsF.Left + this.BoundsF.Width) + (this.MarginF + 1f);
                    y = this.BoundsF.Top - (this.MarginF + this.SizeF.Height);
                    break;

                case GrabberPositioning.enMiddleLeft:
                    x = this.BoundsF.Left - (this.MarginF + this.SizeF.Width);
                    y = this.BoundsF.Top + ((this.BoundsF.Height - this.SizeF.Height) / 2f);
                    break;

                case GrabberPositioning.enMiddleCenter:
                    x = this.BoundsF.Left + ((this.BoundsF.Width - this.SizeF.Width) / 2f);
                    y = this.BoundsF.Top + ((this.BoundsF.Height - this.SizeF.Height) / 2f);
                    break;

                case GrabberPositioning.enMiddleRight:
                    x = (this.BoundsF.Left + this.BoundsF.Width) + (this.MarginF + 1f);
                    y = this.BoundsF.Top + ((this.BoundsF.Height - this.SizeF.Height) / 2f);
                    break;

                case GrabberPositioning.enBottomLeft:
                    x = this.BoundsF.Left - (this.MarginF + this.SizeF.Width);
                    y = (this.BoundsF.Top + this.BoundsF.Height) + (this.MarginF + 1f);
                    break;

                case GrabberPositioning.enBottomCenter:
                    x = this.BoundsF.Left + ((this.BoundsF.Width - this.SizeF.Width) / 2f);
                    y = (this.BoundsF.Top + this.BoundsF.Height) + (this.MarginF + 1f);
                    break;

                case GrabberPositioning.enBottomRight:
                    x = (this.BoundsF.Left + this.BoundsF.Width) + (this.MarginF + 1f);
                    y = (this.BoundsF.Top + this.BoundsF.Height) + (this.MarginF + 1f);
                    break;

                // Free handles keep a location they already have: enLocate and enRotate are
                // centered on BoundsF only while LocationF is still empty, and enPoint never gets
                // a computed location.
                case GrabberPositioning.enFree:
                    switch (this.Usage)
                    {
                        case GrabberUsage.enLocate:
                            if (this.LocationF.IsEmpty)
                            {
                                x = this.BoundsF.Left + ((this.BoundsF.Width - this.SizeF.Width) / 2f);
                                y = this.BoundsF.Top + ((this.BoundsF.Height - this.SizeF.Height) / 2f);
                            }
                            else
                            {
                                return;
                            }
                            break;

                        case GrabberUsage.enRotate:
                            if (this.LocationF.IsEmpty)
                            {
                                x = this.BoundsF.Left + ((this.BoundsF.Width - this.SizeF.Width) / 2f);
                                y = this.BoundsF.Top + ((this.BoundsF.Height - this.SizeF.Height) / 2f);
                            }
                            else
                            {
                                return;
                            }
                            break;

                        case GrabberUsage.enSwitcher:
                            // A switcher handle covers the whole bounds, so its hit area in
                            // isFocusable is the bounds grown by FocusToleranceF.
                            this.SizeF = this.BoundsF.Size;
                            x = this.BoundsF.Left;
                            y = this.BoundsF.Top;
                            break;

                        case GrabberUsage.enPoint:
                            return;
                    }
                    break;
            }
            // Goes through the LocationF setter, which invalidates only on change, so recomputing
            // the same bounds in a later Paint does not request another repaint.
            this.LocationF = new PointF((float) Math.Ceiling((double) x), (float) Math.Ceiling((double) y));
        }

        /// <summary>
        /// Frees the drawing objects and unhooks the control, then stops the finalizer from doing
        /// it again.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// bDisposed makes repeated calls do nothing. Pens and brushes are disposed only on the
        /// Dispose() path, while the mouse handlers are removed on both paths; afterwards Paint
        /// throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!this.bDisposed)
            {
                if (bDisposing)
                {
                    if (this.drawBrushNormal != null)
                    {
                        this.drawBrushNormal.Dispose();
                    }
                    if (this.drawBrushPoint != null)
                    {
                        this.drawBrushPoint.Dispose();
                    }
                    if (this.drawPenNormal != null)
                    {
                        this.drawPenNormal.Dispose();
                    }
                    if (this.drawPenFocus != null)
                    {
                        this.drawPenFocus.Dispose();
                    }
                    if (this.drawPenSelection != null)
                    {
                        this.drawPenSelection.Dispose();
                    }
                    if (this.drawPenPoint != null)
                    {
                        this.drawPenPoint.Dispose();
                    }
                }
                // Removing a newly created delegate for the same method unsubscribes the one added
                // in the constructor, because delegates compare equal by target and method.
                this.associatedControl.MouseDown -= new MouseEventHandler(this.associatedControl_MouseDown);
                this.associatedControl.MouseUp -= new MouseEventHandler(this.associatedControl_MouseUp);
                this.associatedControl.MouseMove -= new MouseEventHandler(this.associatedControl_MouseMove);
            }
            this.bDisposed = true;
        }

        /// <summary>
        /// Clamps a requested mouse delta so that LocationF plus the delta stays within [min, max]
        /// on each axis, and returns the allowed delta. Every usage except enLocate ends with the
        /// default range, from 1 up to PaintAreaSizeF minus SizeF. enLocate replaces it with limits
        /// that keep the whole BoundsF inside the paint area.
        /// </summary>
        private PointF evaluateMoveValue(float fX, float fY)
        {
            float maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
            float maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
            float minX = 1f;
            float minY = 1f;
            float x = fX;
            float y = fY;
            float aspectRatio = this.BoundsF.Width / this.BoundsF.Height;
            switch (this.Usage)
            {
                case GrabberUsage.enLocate:
                    // Example for enLocate with BoundsF (10,20,100,50), LocationF (55,41), SizeF
                    // 9x9 and a 400x300 area: minX = 45 lets the bounds' left edge reach 0 (delta
                    // -10), and maxX = 400 - (110 - 50.5) = 340.5 caps the delta at 285.5, leaving
                    // the right edge at 395.5.
                    minX = this.LocationF.X - this.BoundsF.X;
                    maxX = this.PaintAreaSizeF.Width - (this.BoundsF.Right - (this.LocationF.X - (this.SizeF.Width / 2f)));
                    minY = this.LocationF.Y - this.BoundsF.Y;
                    maxY = this.PaintAreaSizeF.Height - (this.BoundsF.Bottom - (this.LocationF.Y - (this.SizeF.Height / 2f)));
                    break;

                case GrabberUsage.enScale:
                    switch (this.Positioning)
                    {
                        case GrabberPositioning.enTopLeft:
                            minX = 1f;
                            maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
                            minY = 1f;
                            maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
                            break;

                        case GrabberPositioning.enTopCenter:
                            // A top-center scale handle drops the horizontal part of the delta, so
                            // it can only be dragged vertically.
                            x = 0f;
                            minX = 1f;
                            maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
                            minY = 1f;
                            maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
                            break;

                        case GrabberPositioning.enTopRight:
                            minX = 1f;
                            maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
                            minY = 1f;
                            maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
                            break;

                        case GrabberPositioning.enMiddleLeft:
                            minX = 1f;
                            maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
                            minY = 1f;
                            maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
                            break;

                        case GrabberPositioning.enMiddleCenter:
                        case GrabberPositioning.enMiddleRight:
                        case GrabberPositioning.enBottomLeft:
                        case GrabberPositioning.enBottomCenter:
                        case GrabberPositioning.enBottomRight:
                            break;
                    }
                    break;

                case GrabberUsage.enRotate:
                    switch (this.Positioning)
                    {
                        case GrabberPositioning.enTopLeft:
                        case GrabberPositioning.enTopCenter:
                        case GrabberPositioning.enTopRight:
                        case GrabberPositioning.enMiddleLeft:
                        case GrabberPositioning.enMiddleCenter:
                        case GrabberPositioning.enMiddleRight:
                        case GrabberPositioning.enBottomLeft:
                        case GrabberPositioning.enBottomCenter:
                        case GrabberPositioning.enBottomRight:
                            break;
                    }
                    break;

                case GrabberUsage.enPoint:
                    minX = 1f;
                    maxX = this.PaintAreaSizeF.Width - this.SizeF.Width;
                    minY = 1f;
                    maxY = this.PaintAreaSizeF.Height - this.SizeF.Height;
                    break;
            }
            // Example with the default range in a 400x300 area and a 9x9 handle at X 388: a delta
            // of +10 targets 398, is clamped to 391 and is returned as +3.
            x = Math.Max((float) (this.LocationF.X + x), minX);
            x = Math.Min(x, maxX);
            y = Math.Max((float) (this.LocationF.Y + y), minY);
            y = Math.Min(y, maxY);
            return new PointF(x - this.LocationF.X, y - this.LocationF.Y);
        }

        /// <summary>
        /// Decides the status that the Status setter stores and raises the matching events. Leaving
        /// enFocused for enSelected raises Select. Any step out of enSelected raises Deselect,
        /// preceded by LostFocus when the target is enNone. Moving from enFocused to enNone raises
        /// LostFocus.
        /// </summary>
        private GrabberStatus fireFocusEvents(GrabberStatus oldStatus, GrabberStatus newStatus)
        {
            GrabberStatus status = GrabberStatus.enNone;
            switch (oldStatus)
            {
                case GrabberStatus.enNone:
                    if (newStatus != GrabberStatus.enFocused)
                    {
                        status = newStatus;
                    }
                    else
                    {
                        GrabberEventArgs gotFocusArgs = new GrabberEventArgs(this, true, 0f, 0f);
                        this.OnGotFocus(gotFocusArgs);
                        // This is the only step a handler can refuse: if GotFocus sets bFocus to
                        // false, status keeps its initial enNone and the handle stays unfocused.
                        if (gotFocusArgs.bFocus)
                        {
                            status = newStatus;
                        }
                    }
                    return status;

                case GrabberStatus.enFocused:
                    if (newStatus != GrabberStatus.enNone)
                    {
                        status = newStatus;
                    }
                    else
                    {
                        GrabberEventArgs lostFocusArgs = new GrabberEventArgs(this, true, 0f, 0f);
                        this.OnLostFocus(lostFocusArgs);
                        if (lostFocusArgs.bFocus)
                        {
                            status = newStatus;
                        }
                    }
                    if (status == GrabberStatus.enSelected)
                    {
                        GrabberEventArgs selectArgs = new GrabberEventArgs(this, true, 0f, 0f);
                        this.OnSelect(selectArgs);
                    }
                    return status;

                case GrabberStatus.enSelected:
                    if (newStatus != GrabberStatus.enNone)
                    {
                        status = newStatus;
                    }
                    else
                    {
                        GrabberEventArgs unselectArgs = new GrabberEventArgs(this, true, 0f, 0f);
                        this.OnLostFocus(unselectArgs);
                        if (unselectArgs.bFocus)
                        {
                            status = newStatus;
                        }
                    }
                    if (status != GrabberStatus.enSelected)
                    {
                        GrabberEventArgs deselectArgs = new GrabberEventArgs(this, true, 0f, 0f);
                        this.OnDeselect(deselectArgs);
                    }
                    return status;
            }
            return status;
        }

        /// <summary>
        /// Hit test in control coordinates: the drawn rectangle (LocationF plus OffsetF, size
        /// SizeF) grown by FocusToleranceF on each side. Example: LocationF (86,36), no offset, 9x9
        /// and tolerance 5 give a 19x19 rectangle at (81,31); RectangleF.Contains includes the left
        /// and top edges but not x = 100 or y = 50.
        /// </summary>
        private bool isFocusable(int nUserPosX, int nUserPosY)
        {
            RectangleF focusArea = new RectangleF((this.LocationF.X + this.OffsetF.X) - this.FocusToleranceF, (this.LocationF.Y + this.OffsetF.Y) - this.FocusToleranceF, this.SizeF.Width + (this.FocusToleranceF * 2f), this.SizeF.Height + (this.FocusToleranceF * 2f));
            return focusArea.Contains(new PointF((float) nUserPosX, (float) nUserPosY));
        }

        /// <summary>
        /// Marks the geometry and drawing objects for rebuild at the next Paint; the control is
        /// asked to repaint only while the handle is Active.
        /// </summary>
        public void Invalidate()
        {
            this.bInvalidate = true;
            if (this.Active)
            {
                this.associatedControl.Invalidate();
            }
        }

        /// <summary>
        /// Shifts the handle by a delta without clamping it here; the mouse path clamps it in
        /// evaluateMoveValue before calling this.
        /// </summary>
        public void Move(float fX, float fY)
        {
            GrabberEventArgs e = new GrabberEventArgs(this, false, fX, fY);
            this.OnMoving(e);
            // Reads the delta back from the args so that changes made by Moving handlers take
            // effect.
            this.LocationF = new PointF(this.LocationF.X + e.fMoveValueX, this.LocationF.Y + e.fMoveValueY);
        }

        /// <summary>
        /// Each On* method raises its event only when a handler is attached; all handlers receive
        /// the same args object, so later handlers see changes made by earlier ones.
        /// </summary>
        private void OnDeselect(GrabberEventArgs e)
        {
            if (this.Deselect != null)
            {
                this.Deselect(this, e);
            }
        }

        private void OnGotFocus(GrabberEventArgs e)
        {
            if (this.GotFocus != null)
            {
                this.GotFocus(this, e);
            }
        }

        private void OnLostFocus(GrabberEventArgs e)
        {
            if (this.LostFocus != null)
            {
                this.LostFocus(this, e);
            }
        }

        private void OnMoving(GrabberEventArgs e)
        {
            if (this.Moving != null)
            {
                this.Moving(this, e);
            }
        }

        private void OnSelect(GrabberEventArgs e)
        {
            if (this.Select != null)
            {
                this.Select(this, e);
            }
        }

        private void OnSwitchMode(GrabberEventArgs e)
        {
            if (this.SwitchMode != null)
            {
                this.SwitchMode(this, e);
            }
        }

        /// <summary>
        /// Draws the handle for its Usage at LocationF plus OffsetF, then a frame for its status.
        /// While bInvalidate is set, it first recreates any pen or brush that a setter disposed and
        /// reruns calcGrabberGeometric, so the drawing objects match the current colors and width
        /// before use.
        /// </summary>
        public void Paint(Graphics g)
        {
            if (this.bDisposed)
            {
                throw new ObjectDisposedException(base.GetType().FullName, "Objekt bereits disposed");
            }
            if (this.bInvalidate)
            {
                if (this.drawBrushNormal == null)
                {
                    this.drawBrushNormal = new SolidBrush(this.PenColorNormal);
                }
                if (this.drawPenPoint == null)
                {
                    this.drawPenPoint = new Pen(this.PenColorPoint, this.PenWidthF);
                }
                if (this.drawBrushPoint == null)
                {
                    this.drawBrushPoint = new SolidBrush(this.PenColorPoint);
                }
                if (this.drawPenNormal == null)
                {
                    this.drawPenNormal = new Pen(this.PenColorNormal, this.PenWidthF);
                }
                if (this.drawPenFocus == null)
                {
                    this.drawPenFocus = new Pen(this.PenColorFocus, this.PenWidthF);
                    // Dotted, so the frame of a focused handle can be told apart from the solid
                    // selection frame.
                    this.drawPenFocus.DashStyle = DashStyle.Dot;
                }
                if (this.drawPenSelection == null)
                {
                    this.drawPenSelection = new Pen(this.PenColorSelection, this.PenWidthF);
                }
                this.calcGrabberGeometric();
            }
            PointF origin = new PointF(this.LocationF.X + this.OffsetF.X, this.LocationF.Y + this.OffsetF.Y);
            // A third of the height, rounded up; with the default 9x9 handle it is 3, which places
            // a 3x3 dot at offset 3, the middle of the rotate circle.
            float thickness = (float) Math.Ceiling((double) (this.SizeF.Height / 3f));
            switch (this.Usage)
            {
                case GrabberUsage.enLocate:
                {
                    // enLocate draws a box with a crosshair; DrawLines joins each array's points
                    // in order, giving two strokes one pixel apart, linked by a short diagonal, in
                    // each direction.
                    PointF[] verticalPoints = new PointF[4];
                    PointF[] horizontalPoints = new PointF[4];
                    // For a handle 9 wide at origin X 86: ceil(86 + 4.5 - 1) = 90, so the vertical
                    // strokes sit at x 90 and 91.
                    float x1 = (float) Math.Ceiling((double) ((origin.X + (this.SizeF.Width / 2f)) - 1f));
                    float x2 = x1 + 1f;
                    float y1 = origin.Y;
                    float y2 = y1 + this.SizeF.Height;
                    float y3 = 0f;
                    verticalPoints[0] = new PointF(x1, y1);
                    verticalPoints[1] = new PointF(x1, y2);
                    verticalPoints[2] = new PointF(x2, y1);
                    verticalPoints[3] = new PointF(x2, y2);
                    x1 = origin.X;
                    x2 = origin.X + this.SizeF.Width;
                    y1 = (float) Math.Ceiling((double) ((origin.Y + (this.SizeF.Height / 2f)) - 1f));
                    y2 = y1 + 1f;
                    y3 = y2 + 1f;
                    horizontalPoints[0] = new PointF(x1, y1);
                    horizontalPoints[1] = new PointF(x2, y1);
                    horizontalPoints[2] = new PointF(x1, y2);
                    horizontalPoints[3] = new PointF(x2, y2);
                    g.DrawRectangle(this.drawPenNormal, origin.X, origin.Y, this.SizeF.Width, this.SizeF.Height);
                    g.DrawLines(this.drawPenNormal, verticalPoints);
                    g.DrawLines(this.drawPenNormal, horizontalPoints);
                    break;
                }
                case GrabberUsage.enRotate:
                    g.DrawEllipse(this.drawPenNormal, origin.X, origin.Y, this.SizeF.Width, this.SizeF.Height);
                    g.FillEllipse(this.drawBrushNormal, origin.X + thickness, origin.Y + thickness, thickness, thickness);
                    break;

                case GrabberUsage.enScale:
                    g.FillRectangle(this.drawBrushNormal, origin.X, origin.Y, this.SizeF.Width, this.SizeF.Height);
                    break;

                case GrabberUsage.enPoint:
                    g.FillEllipse(this.drawBrushPoint, origin.X, origin.Y, this.SizeF.Width, this.SizeF.Height);
                    break;
            }
            switch (this.Status)
            {
                case GrabberStatus.enNone:
                    break;

                case GrabberStatus.enFocused:
                    // The frame starts 2 px outside the handle and is 3 px larger, so for a 9x9
                    // handle at (86,36) it spans 84 to 96 by 34 to 46.
                    g.DrawRectangle(this.drawPenFocus, origin.X - 2f, origin.Y - 2f, this.SizeF.Width + 3f, this.SizeF.Height + 3f);
                    break;

                case GrabberStatus.enSelected:
                    g.DrawRectangle(this.drawPenSelection, origin.X - 2f, origin.Y - 2f, this.SizeF.Width + 3f, this.SizeF.Height + 3f);
                    break;
            }
            // Cleared last, so the geometry set during this Paint is not recomputed until a setter
            // invalidates again.
            this.bInvalidate = false;
        }

        /// <summary>
        /// The identifiers let owners tell handles and their objects apart; this class only stores
        /// them.
        /// </summary>
        public Guid BelongsToObjectGUID
        {
            get
            {
                return this._BelongsToObjectGUID;
            }
            set
            {
                if (this._BelongsToObjectGUID != value)
                {
                    this._BelongsToObjectGUID = value;
                }
            }
        }

        public Guid BelongsToPointElementGUID
        {
            get
            {
                return this._BelongsToPointElementGUID;
            }
            set
            {
                if (this._BelongsToPointElementGUID != value)
                {
                    this._BelongsToPointElementGUID = value;
                }
            }
        }

        /// <summary>
        /// Changing it invalidates; while it is false, the mouse handlers ignore all input and
        /// Invalidate does not reach the control.
        /// </summary>
        public bool Active
        {
            get
            {
                return this._Active;
            }
            set
            {
                if (this._Active != value)
                {
                    this._Active = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// A change invalidates, so the next Paint re-places edge-positioned handles around the new
        /// bounds; a free enLocate or enRotate handle that already has a location stays where it
        /// is.
        /// </summary>
        public RectangleF BoundsF
        {
            get
            {
                return this._BoundsF;
            }
            set
            {
                if (this._BoundsF != value)
                {
                    this._BoundsF = value;
                    this.Invalidate();
                }
            }
        }

        public float FocusToleranceF
        {
            get
            {
                return this._FocusToleranceF;
            }
            set
            {
                this._FocusToleranceF = value;
            }
        }

        /// <summary>
        /// While true, MouseMove keeps an enFocused handle focused even after the mouse leaves the
        /// hit area.
        /// </summary>
        public bool GlueFocus
        {
            get
            {
                return this._GlueFocus;
            }
            set
            {
                this._GlueFocus = value;
            }
        }

        public Guid GUID
        {
            get
            {
                return this._GUID;
            }
            set
            {
                if (this._GUID != value)
                {
                    this._GUID = value;
                }
            }
        }

        /// <summary>
        /// Only a real change invalidates, which keeps calcGrabberGeometric from requesting repaint
        /// after repaint during Paint.
        /// </summary>
        public PointF LocationF
        {
            get
            {
                return this._LocationF;
            }
            set
            {
                if (this._LocationF != value)
                {
                    this._LocationF = value;
                    this.Invalidate();
                }
            }
        }

        public float MarginF
        {
            get
            {
                return this._MarginF;
            }
            set
            {
                if (this._MarginF != value)
                {
                    this._MarginF = value;
                    this.Invalidate();
                }
            }
        }

        public float NoMoveToleranceF
        {
            get
            {
                return this._NoMoveToleranceF;
            }
            set
            {
                if (this._NoMoveToleranceF != value)
                {
                    this._NoMoveToleranceF = value;
                }
            }
        }

        public PointF OffsetF
        {
            get
            {
                return this._OffsetF;
            }
            set
            {
                if (this._OffsetF != value)
                {
                    this._OffsetF = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Unlike the layout setters around it, it does not invalidate; the new position is applied
        /// at the first Paint after some other invalidation.
        /// </summary>
        public GrabberPositioning Positioning
        {
            get
            {
                return this._Positioning;
            }
            set
            {
                if (this._Positioning != value)
                {
                    this._Positioning = value;
                }
            }
        }

        /// <summary>
        /// Disposing and nulling the pen makes Paint create it again with the new color, and the
        /// Invalidate call ensures Paint runs that creation block.
        /// </summary>
        public Color PenColorFocus
        {
            get
            {
                return this._PenColorFocus;
            }
            set
            {
                if (this._PenColorFocus != value)
                {
                    this._PenColorFocus = value;
                    if (this.drawPenFocus != null)
                    {
                        this.drawPenFocus.Dispose();
                        this.drawPenFocus = null;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The normal color is shared by the outline pen and the fill brush, so both are rebuilt.
        /// </summary>
        public Color PenColorNormal
        {
            get
            {
                return this._PenColorNormal;
            }
            set
            {
                if (this._PenColorNormal != value)
                {
                    this._PenColorNormal = value;
                    if (this.drawPenNormal != null)
                    {
                        this.drawPenNormal.Dispose();
                        this.drawPenNormal = null;
                    }
                    if (this.drawBrushNormal != null)
                    {
                        this.drawBrushNormal.Dispose();
                        this.drawBrushNormal = null;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The point color is shared by the point pen and the point brush, so both are rebuilt.
        /// </summary>
        public Color PenColorPoint
        {
            get
            {
                return this._PenColorPoint;
            }
            set
            {
                if (this._PenColorPoint != value)
                {
                    this._PenColorPoint = value;
                    if (this.drawPenPoint != null)
                    {
                        this.drawPenPoint.Dispose();
                        this.drawPenPoint = null;
                    }
                    if (this.drawBrushPoint != null)
                    {
                        this.drawBrushPoint.Dispose();
                        this.drawBrushPoint = null;
                    }
                    this.Invalidate();
                }
            }
        }

        public Color PenColorSelection
        {
            get
            {
                return this._PenColorSelection;
            }
            set
            {
                if (this._PenColorSelection != value)
                {
                    this._PenColorSelection = value;
                    if (this.drawPenSelection != null)
                    {
                        this.drawPenSelection.Dispose();
                        this.drawPenSelection = null;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Rebuilds the focus, normal and selection pens; drawPenPoint is not disposed here and
        /// keeps the width it was created with.
        /// </summary>
        public float PenWidthF
        {
            get
            {
                return this._PenWidthF;
            }
            set
            {
                if (this._PenWidthF != value)
                {
                    this._PenWidthF = value;
                    if (this.drawPenFocus != null)
                    {
                        this.drawPenFocus.Dispose();
                        this.drawPenFocus = null;
                    }
                    if (this.drawPenNormal != null)
                    {
                        this.drawPenNormal.Dispose();
                        this.drawPenNormal = null;
                    }
                    if (this.drawPenSelection != null)
                    {
                        this.drawPenSelection.Dispose();
                        this.drawPenSelection = null;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Sets the drag limits that evaluateMoveValue applies.
        /// </summary>
        public SizeF PaintAreaSizeF
        {
            get
            {
                return this._PaintAreaSizeF;
            }
            set
            {
                if (this._PaintAreaSizeF != value)
                {
                    this._PaintAreaSizeF = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Drives the drawn shape, the hit area and the clamping; for switchers,
        /// calcGrabberGeometric overwrites it with the bounds size.
        /// </summary>
        public SizeF SizeF
        {
            get
            {
                return this._SizeF;
            }
            set
            {
                if (this._SizeF != value)
                {
                    this._SizeF = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Stores what fireFocusEvents returns, which differs from the assigned value when a
        /// GotFocus handler refuses focus; read Status back after setting it if the result matters.
        /// </summary>
        public GrabberStatus Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                if (this._Status != value)
                {
                    this._Status = this.fireFocusEvents(this._Status, value);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Selects the shape Paint draws, the placement rule for enFree and the clamping rule in
        /// evaluateMoveValue.
        /// </summary>
        public GrabberUsage Usage
        {
            get
            {
                return this._Usage;
            }
            set
            {
                if (this._Usage != value)
                {
                    this._Usage = value;
                    this.Invalidate();
                }
            }
        }
    }
}
