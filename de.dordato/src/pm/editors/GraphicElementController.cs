/*
 * Keeps a list of graphic figures (curves, lines, polygons, arcs, ellipses, circles) drawn on one
 * control, and shares one GrabberController with them. Grabber events are routed by GUID: grabbers
 * carrying this controller's GUID act on the whole group, others go to the figure whose GUID
 * matches. Each Add method funnels into addFigure, which makes the new figure the selected,
 * focused one and hooks it to the toolbox's focus handlers. Paint draws figures and grabbers, then
 * recomputes the combined bounds and pushes them to the grabber controller. Keyboard moves of the
 * selected grabber speed up while the same command repeats quickly.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace de.dordato.pm.editors
{
	public class GraphicElementController: IDisposable
	{
		/// <summary>
		/// Starts true, so Invalidate does nothing before the first Paint; after Paint clears it,
		/// one Invalidate requests one repaint and further calls are swallowed until the next
		/// Paint.
		/// </summary>
		private bool bInvalidate = true;

		private Control			associatedControl	= null;
		private	GrabberController	grabberController	= null;
		private Editor2D			editor2D			= null;
		private	Control				toolBox				= null;

		/// <summary>
		/// Figures in insertion order, which is both the paint order and the search order used by
		/// Select, Moving and SearchConnectorPoint.
		/// </summary>
		private	ArrayList	alGraphicElements		= new ArrayList();
		/// <summary>
		/// Every GraphicProcessingMode value, in the order Enum.GetValues returns them (sorted by
		/// underlying value); switchToNextMode cycles through this list.
		/// </summary>
		private	ArrayList	alGraphicProcessingModes	= new ArrayList();

		private	bool		bDisposed			= false;

		private bool					_Focus				= false;
		private GraphicProcessingMode	_Mode				= (GraphicProcessingMode)GraphicProcessingMode.enNone;
		private RectangleF				_BoundsF			= RectangleF.Empty;
		private Guid					_GUID				= Guid.NewGuid();

		private	GraphicElement	_SelectedGraphicElement			= null;
		/// <summary>
		/// Previous selection, used by Select and addFigure to take focus away from the figure that
		/// is being replaced.
		/// </summary>
		private	GraphicElement	oldSelectedGraphicElement		= null;

		/// <summary>
		/// Current step size for keyboard grabber moves; calcMoveSpeed resets it to 1 and raises it
		/// by 0.5 per quick repeat.
		/// </summary>
		private float				fSpeedyGonzales		= 1.0f;
		/// <summary>
		/// Starts as a command no move uses, so the first move command always resets the speed to
		/// 1.
		/// </summary>
		private Editor2DCommand		oldMoveCommand		= Editor2DCommand.enExitEditor2D;
		private DateTime			dateTimeStart		= DateTime.Now;
		/// <summary>
		/// Time of the previous move command; calcMoveSpeed compares the gap to it against 250 ms.
		/// </summary>
		private DateTime			dateTimeMeasuring	= DateTime.Now;

		/// <summary>
		/// This event is meant to signal that the graphic element controller starts his operation.
		/// </summary>
		public event EventHandler			StartOperation		= null;

		/// <summary>
		/// This event is meant to signal that the graphic element controller stops his operation.
		/// </summary>
		public event EventHandler			StopOperation		= null;

		/// <summary>
		/// This event gets raised every time the graphic element controller gets the focus. 
		/// </summary>
		public event GrabberEventHandler	GotFocus			= null;

		/// <summary>
		/// This event gets raised every time the graphic element controller loses his focus. 
		/// </summary>
		public event GrabberEventHandler	LostFocus			= null;

		/// <summary>
		/// Default Constructor of GraphicElementController.
		/// </summary>
		public GraphicElementController(Control associatedControl, Editor2D editor2D, Control toolBox)
		{
			this.associatedControl	= associatedControl;
			this.editor2D			= editor2D;
			// The cast throws InvalidCastException unless toolBox is a ToolBox; addFigure and the
			// remove methods cast it to ToolBox again.
			this.toolBox			= (ToolBox)toolBox;

			// all relative CoordinateControler will use GrabberController
			grabberController		= new GrabberController(this.associatedControl, this.editor2D, this);
			// The default grabbers registered under this controller's GUID are the group grabbers
			// that Moving, GotFocus and SwitchMode treat as acting on all figures.
			grabberController.AddDefaultGrabberCollection(GUID);
			grabberController.Moving	+= new GrabberEventHandler(this.grabberController_Moving);
			grabberController.GotFocus	+= new GrabberEventHandler(this.grabberController_GotFocus);
			grabberController.SwitchMode+= new GrabberEventHandler(this.grabberController_SwitchMode);
			grabberController.Select	+= new GrabberEventHandler(this.grabberController_Select);
			grabberController.Deselect	+= new GrabberEventHandler(this.grabberController_Deselect);

			// initialize ArrayList with GraphicProcessingModes
			alGraphicProcessingModes.AddRange(GraphicProcessingMode.GetValues(typeof(GraphicProcessingMode)));
		}

		~GraphicElementController()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The body runs once, guarded by bDisposed: it disposes every figure and detaches the five
		/// handlers added in the constructor.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (!bDisposed)
			{
				if(bDisposing)
				{
					// Release all managed resources here, i.e. call Dispose method of member Objects.
				}
				// Release all unmanaged resources here

				removeAllFigures();

				// unsubscribe from events
				grabberController.Moving	-= new GrabberEventHandler(this.grabberController_Moving);
				// Removing a newly created delegate works because delegates compare equal by
				// target and method, so this detaches the handler added in the constructor.
				grabberController.GotFocus	-= new GrabberEventHandler(this.grabberController_GotFocus);
				grabberController.Deselect	-= new GrabberEventHandler(this.grabberController_Deselect);
				grabberController.Select	-= new GrabberEventHandler(this.grabberController_Select);
				grabberController.SwitchMode-= new GrabberEventHandler(this.grabberController_SwitchMode);
			}
			bDisposed = true;
		}


		/// <summary>
		/// Merges every non-empty figure path into one new path, skipping null or empty ones; Paint
		/// uses it only to obtain the combined bounds.
		/// </summary>
		private GraphicsPath getCombinedFigures()
		{
			GraphicsPath	gp = new GraphicsPath();

			foreach (GraphicElement ge in alGraphicElements)
			{
				GraphicsPath	gpElement = ge.Element;
				if ((gpElement != null) && (gpElement.PointCount > 0))
				{
					gp.AddPath(gpElement, true);
				}
			}
			return gp;
		}

		public void	AddPoint()
		{
			// Acts only when a figure is selected, a grabber is selected and the figure allows
			// point editing; the grabber's point GUID tells the figure which point is meant.
			if ((SelectedGraphicElement != null) && (grabberController.SelectedGrabber != null) && (SelectedGraphicElement.PointEditable))
			{
				SelectedGraphicElement.AddPoint(grabberController.SelectedGrabber.BelongsToPointElementGUID);
			}
		}

		public void	RemovePoint()
		{
			if ((SelectedGraphicElement != null) && (grabberController.SelectedGrabber != null) && (SelectedGraphicElement.PointEditable))
			{
				SelectedGraphicElement.RemovePoint(grabberController.SelectedGrabber.BelongsToPointElementGUID);
			}
		}

		/// <summary>
		/// this function is called by ToolBox class to add a Curve to the GraphicElementController
		/// </summary>
		public void	AddCurve(PointF[] pointsF, float fTension)
		{
			GraphicElementCurve	ge = new GraphicElementCurve(associatedControl, this, grabberController, pointsF, fTension);
			addFigure(ge);
		}

		/// <summary>
		/// this function is called by ToolBox class to add Lines to the GraphicElementController
		/// </summary>
		public void	AddLines(PointF[] pointsF)
		{
			GraphicElementLines	ge = new GraphicElementLines(associatedControl, this, grabberController, pointsF);
			addFigure(ge);
		}

		/// <summary>
		/// this function is called by ToolBox class to add a Polygon to the GraphicElementController
		/// </summary>
		public void	AddPolygon(PointF[] pointsF)
		{
			GraphicElementPolygon	ge = new GraphicElementPolygon(associatedControl, this, grabberController, pointsF);
			addFigure(ge);
		}

		/// <summary>
		/// this function is called by ToolBox class to add an Arc to the GraphicElementController
		/// </summary>
		public void	AddArc(float fX, float fY, float fWidth, float fHeight, float fStartAngle, float fSweepAngle)
		{
			GraphicElementArc	ge = new GraphicElementArc(associatedControl, this, grabberController, fX, fY, fWidth, fHeight, fStartAngle, fSweepAngle);
			addFigure(ge);
		}

		/// <summary>
		/// this function is called by ToolBox class to add an Ellipse to the GraphicElementController
		/// </summary>
		public void	AddEllipse(float fX, float fY, float fWidth, float fHeight)
		{
			GraphicElementEllipse	ge = new GraphicElementEllipse(associatedControl, this, grabberController, fX, fY, fWidth, fHeight);
			addFigure(ge);
		}

		/// <summary>
		/// this function is called by ToolBox class to add a Circle to the GraphicElementController
		/// </summary>
		public void	AddCircle(float fX, float fY, float fRadius)
		{
			GraphicElementCircle	ge = new GraphicElementCircle(associatedControl, this, grabberController, fX, fY, fRadius);
			addFigure(ge);
		}

		public void CloseFigure()
		{
			// Closes only figures that currently have focus; CloseAllFigures closes every one.
			foreach (GraphicElement ge in alGraphicElements)
			{
				if (ge.Focus == true)
				{
					ge.CloseFigure();
				}
			}
		}

		public void CloseAllFigures()
		{
			foreach (GraphicElement ge in alGraphicElements)
			{
				ge.CloseFigure();
			}
		}

		public void	Paint(Graphics g)
		{
			foreach (GraphicElement ge in alGraphicElements)
			{
				ge.Paint(g);
			}
			// Grabbers are painted after the figures so they appear on top.
			grabberController.Paint(g);

			// If the bounds changed, the setter calls Invalidate, which asks for a repaint only
			// when the flag was already false; the flag is then cleared so the next Invalidate
			// requests a repaint.
			BoundsF = getCombinedFigures().GetBounds();

			bInvalidate = false;
		}

		public bool Focus
		{
			get
			{
				return _Focus;
			}
			set
			{
				if (_Focus != value)
				{
					// Chained assignment gives the grabber controller and this controller the same
					// focus value, and only when it changes.
					_Focus = grabberController.Focus = value;
				}
			}
		}

		public GraphicProcessingMode Mode
		{
			get
			{
				return _Mode;
			}
			set
			{
				if (_Mode != value)
				{
					// The grabber controller gets the same mode, and a repaint is requested so the
					// change shows.
					_Mode = grabberController.Mode = value;
					Invalidate();
				}
			}
		}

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
					// Changed bounds go to the grabber controller too, then a repaint is
					// requested.
					this._BoundsF = grabberController.BoundsF = value;
					Invalidate();
				}
			}
		}

		public Guid	GUID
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

		public GraphicElement SelectedGraphicElement
		{
			get
			{
				return _SelectedGraphicElement;
			}
			set
			{
				if (_SelectedGraphicElement != value)
				{
					_SelectedGraphicElement = value;
				}
			}
		}

		private void	grabberController_Moving(object sender, GrabberEventArgs e)
		{
			// A group grabber moves or scales all figures; otherwise every figure whose GUID
			// matches the grabber's owner receives the event, with no early exit.
			if (e.grabber.BelongsToObjectGUID == GUID)
			{
				processGrabberEventArgs(e);
			}
			else
			{
				foreach (GraphicElement ge in alGraphicElements)
				{
					if (ge.GUID == e.grabber.BelongsToObjectGUID)
					{
						ge.ProcessGrabberEvent(e);
					}
				}
			}
		}

		/// <summary>
		/// Event reporting that the CoordinateController got focus.
		/// Forwards Event to system.
		/// </summary>
		private void	grabberController_GotFocus(object sender, GrabberEventArgs e)
		{
			// Only the group's switcher grabber raises GotFocus; focus on any other grabber is not
			// forwarded.
			if ((e.grabber.BelongsToObjectGUID == GUID) && (e.grabber.Usage == GrabberUsage.enSwitcher))
			{
				this.OnGotFocus(e);
			}
		}

		private void	grabberController_SwitchMode(object sender, GrabberEventArgs e)
		{
			if (e.grabber.BelongsToObjectGUID == GUID)
			{
				// bSelectNoMode forces enNone; otherwise the mode advances one step, wrapping
				// around.
				if (e.bSelectNoMode)
				{
					Mode = GraphicProcessingMode.enNone;
				}
				else
				{
					switchToNextMode();
				}
			}
		}

		private void grabberController_Select(object sender, GrabberEventArgs args)
		{
			// Takes the first figure whose GUID matches the grabber's owner; group grabbers or
			// unknown owners match nothing and leave the selection unchanged.
			GraphicElement	geParameter = null;
			foreach (GraphicElement ge in alGraphicElements)
			{
				if (ge.GUID == args.grabber.BelongsToObjectGUID)
				{
					geParameter = ge;
					break;
				}
			}

			if (geParameter == null)
			{
				return;
			}

			oldSelectedGraphicElement = SelectedGraphicElement;

			SelectedGraphicElement = geParameter;
			// The old figure loses focus only if it is a different figure; the new one always gets
			// focus, even when it was already selected.
			if (oldSelectedGraphicElement != null)
			{
				if (oldSelectedGraphicElement.GUID != SelectedGraphicElement.GUID)
				{
					oldSelectedGraphicElement.Focus = false;
				}
			}
			SelectedGraphicElement.Focus = true;
		}

		private void grabberController_Deselect(object sender, GrabberEventArgs args)
		{
		}

		private void	switchToNextMode()
		{
			// Example: with enum values A, B, C and Mode C, the index goes 2 to 3, exceeds 2 and
			// wraps to 0, giving A; a mode missing from the list gives IndexOf -1, which becomes
			// 0.
			int	iModeCount = alGraphicProcessingModes.Count;
			if (iModeCount < 1)
			{
				return;
			}

			int	iCurrentIndex = alGraphicProcessingModes.IndexOf(Mode);
			iCurrentIndex++;
			if (iCurrentIndex > iModeCount - 1)
			{
				iCurrentIndex = 0;
			}
			Mode = (GraphicProcessingMode)alGraphicProcessingModes[iCurrentIndex];
		}

		private void	addFigure(GraphicElement ge)
		{
			// Null is ignored; otherwise the previous selection loses focus and the new figure
			// becomes selected and owned by this controller's GUID.
			if (ge == null)
			{
				return;
			}

			oldSelectedGraphicElement = SelectedGraphicElement;
			if (oldSelectedGraphicElement != null)
			{
				oldSelectedGraphicElement.Focus = false;
			}

			SelectedGraphicElement						= ge;
			ge.BelongsToObjectGUID						= GUID;

			// The toolbox handlers are attached before Focus is set, so a focus event raised by
			// that assignment would reach them.
			ge.GotFocus		+= new EventHandler(((ToolBox)toolBox).GraphicElement_GotFocus);
			ge.LostFocus	+= new EventHandler(((ToolBox)toolBox).GraphicElement_LostFocus);
			ge.Focus		= true;

			// The figure is appended last, so it paints over earlier figures and is found after
			// them in searches.
			alGraphicElements.Add(ge);

			Invalidate();
		}

		public void	MoveGrabber(Editor2DCommand command)
		{
			if ((SelectedGraphicElement != null) && (grabberController.SelectedGrabber != null))
			{
				// The speed is computed for any command, so even a command the switch ignores
				// updates the acceleration state.
				float	fDistance = calcMoveSpeed(command);
				switch (command)
				{
					case Editor2DCommand.enMoveGrabberLeft:
						// Left and up use negative offsets because screen Y grows downward.
						grabberController.SelectedGrabber.Move(-fDistance, 0);
					break;

					case Editor2DCommand.enMoveGraberRight:
						grabberController.SelectedGrabber.Move(fDistance, 0);
					break;

					case Editor2DCommand.enMoveGrabberUp:
						grabberController.SelectedGrabber.Move(0, -fDistance);
					break;

					case Editor2DCommand.enMoveGrabberDown:
						grabberController.SelectedGrabber.Move(0, fDistance);
					break;
				}
			}
		}

		private float	calcMoveSpeed(Editor2DCommand command)
		{
			// Example: the same command repeated with gaps of 250 ms or less gives 1.0, 1.5, 2.0
			// and so on; a longer gap or a different command resets to 1.0.
			DateTime	dateTimeCurrent = DateTime.Now;
			TimeSpan	timeSpan		= dateTimeCurrent.Subtract(dateTimeMeasuring);

			const double	MEASUING_INTERVAL	= 250.0;

			if ((this.oldMoveCommand != command) || (timeSpan.TotalMilliseconds > MEASUING_INTERVAL))
			{
				this.oldMoveCommand	= command;
				fSpeedyGonzales		= 1.0f;
				dateTimeStart		= dateTimeCurrent;
			}
			else
			{
				fSpeedyGonzales += 0.5f;
			}
			// The gap is measured from the previous call, not from the first one, so quick repeats
			// keep accelerating with no upper limit.
			dateTimeMeasuring = dateTimeCurrent;

			return fSpeedyGonzales;
		}

		/// <summary>
		/// removes one single Figure
		/// </summary>
		public void	RemoveFigure(GraphicElement ge)
		{
			// Figures not in the list are ignored; a contained figure loses focus, is detached
			// from the toolbox, disposed, removed, and cleared from the selection when its GUID
			// matches.
			if (alGraphicElements.Contains(ge))
			{
				ge.Focus = false;
				ge.LostFocus -= new EventHandler(((ToolBox)toolBox).GraphicElement_LostFocus);
				ge.GotFocus -= new EventHandler(((ToolBox)toolBox).GraphicElement_GotFocus);

				ge.Dispose();

				alGraphicElements.Remove(ge);

				if ((SelectedGraphicElement != null) && (ge.GUID == SelectedGraphicElement.GUID))
				{
					SelectedGraphicElement = null;
				}
			}
		}

		/// <summary>
		/// removes all figures
		/// </summary>
		private void	removeAllFigures()
		{
			// Detaches and disposes each figure, then empties the list; SelectedGraphicElement is
			// not reset here.
			foreach (GraphicElement ge in alGraphicElements)
			{
				ge.LostFocus -= new EventHandler(((ToolBox)toolBox).GraphicElement_LostFocus);
				ge.GotFocus -= new EventHandler(((ToolBox)toolBox).GraphicElement_GotFocus);

				ge.Dispose();
			}
			alGraphicElements.Clear();
		}

		private void	processGrabberEventArgs(GrabberEventArgs args)
		{
			// The move values are treated as an offset applied to the figures.
			PointF	pointF = new PointF(args.fMoveValueX, args.fMoveValueY);

			switch (args.grabber.Usage)
			{
				case GrabberUsage.enLocate:
					// Moving a group locate grabber shifts every figure by the same offset.
					foreach (GraphicElement ge in alGraphicElements)
					{
						ge.MoveFigure(pointF);
					}
				 break;

				case GrabberUsage.enScale:

					Matrix	ma;

					GrabberPositioning	enGrabberPositioning = args.grabber.Positioning;
					switch (enGrabberPositioning)
					{
						case GrabberPositioning.enTopLeft:
							ma = new Matrix();
							ma.Scale(args.fMoveValueX, args.fMoveValueY);
						break;
					}
				break;
			}

		}

		public void Invalidate()
		{
			// The guard coalesces repeated requests into a single control invalidation per paint
			// cycle.
			if (bInvalidate == false)
			{
				bInvalidate	= true;
				this.associatedControl.Invalidate();
			}
		}


		public PointElement	SearchConnectorPoint(PointElement movedPointElement)
		{
			// Tolerances: a point snaps to another point within 12 units or to a figure within 5
			// units.
			float			fMaxPointToPointSearchDistance				= 12.0f;
			float			fMaxPointToFigureSearchDistance             = 5.0f;

			PointElement	connectedPointElement = null;

			// Figures are asked in list order and the first non-null match wins; with no match the
			// result is null.
			foreach (GraphicElement geQuest in alGraphicElements)
			{
				PointElement searchPointElement = geQuest.SearchConnectorPoint(movedPointElement, fMaxPointToFigureSearchDistance, fMaxPointToPointSearchDistance);
				if (searchPointElement != null)
				{
					connectedPointElement = searchPointElement;
					break;
				}
			}
			return connectedPointElement;
		}
		
		public string	GenerateGraphicsPathString()
		{
			StringBuilder	stringBuilder = new StringBuilder();

			// Strings of all figures are concatenated in list order with no separator.
			foreach (GraphicElement ge in alGraphicElements)
			{
				stringBuilder.Append(ge.GenerateGraphicsPathString());
			}

			return stringBuilder.ToString();
		}

		private void OnStartOperation (EventArgs e)
		{
			if(this.StartOperation != null)
			{
				StartOperation(this, e);
			}
		}
		private void OnStopOperation (EventArgs e)
		{
			if(this.StopOperation != null)
			{
				StopOperation(this, e);
			}
		}

		/// <summary>
		/// Raises GotFocus with this controller as sender, passing on the grabber arguments
		/// received from the grabber controller.
		/// </summary>
		protected virtual void OnGotFocus(GrabberEventArgs e)
		{
			if(GotFocus != null)
			{
				GotFocus(this, e); // Invokes the delegates.
			}
		}

		protected virtual void OnLostFocus(GrabberEventArgs e)
		{
			if(LostFocus != null)
			{
				LostFocus(this, e); // Invokes the delegates.
			}
		}
	}
}
