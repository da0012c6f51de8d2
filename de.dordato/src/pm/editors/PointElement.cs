using System;
using System.Drawing;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// A single point with its own grabber in the shared grabber controller. The grabber stays
	/// registered until Dispose.
	/// </summary>
	public class PointElement: IDisposable
	{
		private	GrabberController	grabberController	= null;
		private	Grabber				grabber				= null;
		private bool				bInvalidate			= true;
		private	bool				bDisposed			= false;

		private PointF	_LocationF				= PointF.Empty;
		private PointF	_OffsetF				= PointF.Empty;
		private Guid	_GUID					= Guid.NewGuid();
		private	bool	_IsConnected			= false;
		private Color	_PointConnectorColor	= Color.FromArgb(128, 200, 100, 200);

		SolidBrush		pointConnectorBrush		= new SolidBrush(Color.FromArgb(128, 200, 100, 200));

		private bool	_ShowConnector			= false;


		public PointElement(GrabberController grabberController, PointF pointF, Guid belongsToObjectGUID)
		{
			this.grabberController	= grabberController;

			LocationF = pointF;

			// The grabber receives the GUID value the point has at this moment. Setting GUID later
			// does not update the grabber.
			grabber = this.grabberController.AddGrabber(GrabberUsage.enPoint, GrabberPositioning.enFree, pointF, belongsToObjectGUID, GUID);
		}

		~PointElement()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The grabber is removed on both paths. The brush is disposed only on the Dispose path.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (!bDisposed)
			{
				if(bDisposing)
				{
					// Release all managed resources here, i.e. call Dispose method of member Objects.

					if (pointConnectorBrush != null)
					{
						pointConnectorBrush.Dispose();
					}
				}
				// Release all unmanaged resources here

				grabberController.RemoveGrabber(grabber);
			}
			bDisposed = true;
		}


		public PointF	LocationF
		{
			get
			{
				return _LocationF;
			}
			set
			{
				_LocationF = value;
			}
		}

		/// <summary>
		/// this property defines the offsetF that is used to draw the grabber in the center of the point.
		/// </summary>
		public PointF OffsetF
		{
			get
			{
				return _OffsetF;
			}
			set
			{
				if (_OffsetF != value)
				{
					_OffsetF		= value;

					grabber.OffsetF	= _OffsetF;		// connect the offsetsF
					Invalidate();
				}
			}
		}

		/// <summary>
		/// this property defines the GUID that is used to identify the PointElement.
		/// </summary>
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

		/// <summary>
		/// this property defines is the state of a PointElement: connected/unconnected
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return this._IsConnected;
			}
			set
			{
				this._IsConnected = value;
			}
		}

		public Color PointConnectorColor
		{
			get
			{
				return this._PointConnectorColor;
			}
			set
			{
				if (this._PointConnectorColor != value)
				{
					// OR-ing with int.MinValue sets the top bit, so alpha is always 128 while the
					// red, green and blue values are kept. For example, FromArgb(255,10,20,30) is
					// stored as (128,10,20,30).
					this._PointConnectorColor	= Color.FromArgb(int.MinValue | value.R << 16 | value.G << 8 | value.B);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// this property defines the switch to STOP/GO the display of the point connector.
		/// </summary>
		public bool ShowConnector
		{
			get
			{
				return this._ShowConnector;
			}
			set
			{
				this._ShowConnector = value;
			}
		}

		public void Invalidate()
		{
			bInvalidate = true;
		}

		/// <summary>
		/// this function paints all necessary grafical contents for the PointElement
		/// </summary>
		public void	Paint(Graphics g)
		{
			// The brush is rebuilt from the current color only after an Invalidate. The flag
			// starts true, so the first paint builds it.
			if (bInvalidate)
			{
				if (pointConnectorBrush != null)
				{
					pointConnectorBrush.Dispose();
				}
				pointConnectorBrush	= new SolidBrush(PointConnectorColor);
			}
	
			if (ShowConnector)
			{
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;
				// The disc starts 3 units left of and above LocationF and is 6 units larger than
				// the grabber. A 6x6 grabber at (10,10) gives a 12x12 disc at (7,7).
				g.FillEllipse(pointConnectorBrush, LocationF.X - (2/*point connector offset left*/ + 1/*case ...1/2*/), LocationF.Y - (2/*point connector offset top*/ + 1/*case ...1/2*/), grabber.SizeF.Width + 6/*point connector offset width*/, grabber.SizeF.Height + 6/*point connector offset height*/);
			}

			bInvalidate	= false;
		}
		
		/// <summary>
		/// this public function moves the point by defined X and Y values. 
		/// The bMoveGrabber switch allows to move the grabber too.
		/// </summary>
		public void	Move(float fX, float fY, bool bMoveGrabber)
		{
			// LocationF always moves, but the grabber follows only when the flag is set. Otherwise
			// the two diverge until a later move syncs them.
			LocationF = new PointF(LocationF.X + fX, LocationF.Y + fY);
			if (bMoveGrabber)
			{
				grabber.LocationF = LocationF;
			}
		}

		/// <summary>
		/// this public function moves the point by defined X and Y values. 
		/// The bMoveGrabber switch allows to move the grabber too.
		/// </summary>
		public void	Move(PointF pointF, bool bMoveGrabber)
		{
			Move(pointF.X, pointF.Y, bMoveGrabber);
		}
		
		/// <summary>
		/// this function moves the point to a defined location. 
		/// The bMoveGrabber switch allows to move the grabber too.
		/// </summary>
		public void	MoveToLocation(PointF pointF, bool bMoveGrabber)
		{
			LocationF = pointF;
			if (bMoveGrabber)
			{
				grabber.LocationF = LocationF;
			}
		}

		/// <summary>
		/// this function gives back the distance between the PointElement and another PointF
		/// </summary>
		public float GetPointDistanceTo(PointF fPointA)
		{
			PointF	fPointB = LocationF;	// PointElement PointF B !!!
			
			// formula for calculating the distance between two points 
			return (float)Math.Sqrt( Math.Pow(fPointA.X - fPointB.X, 2) + Math.Pow(fPointA.Y - fPointB.Y, 2));
		}
	}
}
