/*
 * Runs an interactive 2D shape editor that draws on an associated Windows Forms control and
 * exchanges its shapes as a text command string. Activation is possible only after EndInit. It
 * hooks the control's Paint event, opens a ToolBox and can import pending text. Commands reach
 * ProcessCommand, which adds default-sized figures to the selected GraphicElementController or
 * forwards edits to it, then repaints. The controller list is shared state: painting draws every
 * entry, focus handlers keep one entry selected, and reading GraphicsPathString while active
 * serialises all of them in list order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using de.dordato.util;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// Kept out of the designer toolbox. ISupportInitialize lets the designer's BeginInit/EndInit
	/// calls decide when Active may change.
	/// </summary>
	[ToolboxItem(false)]
	public class Editor2D : Component, System.ComponentModel.ISupportInitialize
	{
		/// <summary>
		/// Created in InitializeComponent and disposed in Dispose only when disposing is true.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Exists only while Active is true: built on activation, disposed and nulled on
		/// deactivation, and handed to every controller created in between.
		/// </summary>
		private ToolBox					        toolBox				                = null;										
		
		/// <summary>
		/// Holds every controller made by addGraphicElementController. Its order decides both
		/// drawing order and the order of the serialised text.
		/// </summary>
		private ArrayList						alGraphicElementController			= new ArrayList();

        private bool                            _ComponentIsInitialized             = false;
		private bool							_Active						        = false;
		/// <summary>
		/// Holds either input waiting to be imported or the last text serialised while active, so
		/// the value survives deactivation.
		/// </summary>
		private string							_GraphicsPathString			        = "";
		private Control							_AssociatedControl			        = null;
		private float							_FocusToleranceF	  	            = 5.0F;
		private float							_NoMoveToleranceF			        = 0.0F;
		private SizeF							_GrabberSizeF						= new SizeF(20, 20);
		private SizeF							_GrabberPointSizeF					= new SizeF(15, 15);
		/// <summary>
		/// The controller that receives new figures and ToolBox commands; set by GotFocus, cleared
		/// by LostFocus and by removal.
		/// </summary>
		private GraphicElementController		_SelectedGraphicElementController	= null;

		public Editor2D(System.ComponentModel.IContainer container)
		{
			// Registering with the container lets the container dispose this component together
			// with the rest of its members.
			container.Add(this);
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		public Editor2D()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Runs whether or not disposing is true, detaching and disposing every controller
			// before the base class is disposed.
			removeAllGraphicElementController();

			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#region ISupportInitialize Members

		public void BeginInit()
		{
            // While the flag is false, assignments to Active are dropped, so designer-set
            // properties can't start the editor half configured.
            ComponentIsInitialized = false;
		}

		public void EndInit()
		{
            // From here on Active can switch; the designer sets properties between BeginInit and
            // EndInit.
            ComponentIsInitialized = true;
		}

		#endregion

        [DefaultValue(false)]
        public bool ComponentIsInitialized
        {
            set
            {
                if ( _ComponentIsInitialized != value )
                {
                    _ComponentIsInitialized = value;
                };
            }
            get
            {
                return _ComponentIsInitialized;
            }
        }

        [DefaultValue(false)]
        public bool Active
        {
            set
            {
                // Same-value assignments are ignored, so Paint is never subscribed twice and no
                // second ToolBox is built. Before initialization the assignment is lost silently
                // rather than deferred.
                if ( _Active != value && ComponentIsInitialized )
                {
                    _Active = value;
                    if( _Active == true )
                    {
                        // bei Erstaufruf
                        SelectedGraphicElementController = null;
                        // From now on every repaint of the control draws all controllers.
                        // AssociatedControl must already be set when Active becomes true.
                        AssociatedControl.Paint +=new PaintEventHandler(associatedControl_Paint);

                        // ToolBox erstellen und aktivieren
                        toolBox = new ToolBox(this);
                        toolBox.Activate();
                        toolBox.BringToFront();

                        // Abfragen, ob evtl. schon Daten im GraphicsPathString vorliegen
                        if( _GraphicsPathString.Length > 0 )
                        {
                            // Pending text is only offered when non-empty. OK parses it into
                            // figures; Cancel discards it.
                            if( MessageBox.Show("Es liegen Daten an der Schnittstelle vor, möchten Sie die Daten übernehmen?"
                                ,"Übernehmen"
                                ,MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {
                                generateFiguresFromGraphicsPathString();
                            }
                            else
                            {
                                _GraphicsPathString = "";
                            }
                        }
                    }
                    else
                    {
                        // Clean up !
                        toolBox.Deactivate();
                        // The field is nulled after disposal so the next activation builds a fresh
                        // ToolBox.
                        toolBox.Dispose();
                        toolBox = null;

                        // All figures are dropped here. Their text survives only if it was cached
                        // into _GraphicsPathString by a getter read or by
                        // enGenerateGraphicsPathString while still active.
                        removeAllGraphicElementController();
                        
                        // A new delegate for the same target and method removes the earlier
                        // subscription, because delegates compare equal by target and method.
                        AssociatedControl.Paint -= new PaintEventHandler(associatedControl_Paint);
                        // The repaint now runs without the handler, so the figures disappear from
                        // the control.
                        AssociatedControl.Invalidate();
                        
                    }
                }
            }
            get
            {
                return _Active;
            }
        }

        [DefaultValue("")]
        public string GraphicsPathString
        {
            set
            {
                // Ignored while inactive, for identical text and for empty text, so assigning ""
                // never clears the figures.
                if ( Active && _GraphicsPathString != value && value != "")
                {
                    _GraphicsPathString = value;
                    // Old figures are removed first so the new text replaces them instead of
                    // adding to them; parsing then creates a fresh controller.
                    removeAllGraphicElementController();
                    // Figures parsed before a bad pair may already have been added, hence the
                    // second removal after the error message.
                    if( generateFiguresFromGraphicsPathString() == false)
                    {
                        MessageBox.Show("Fehlerhafte Eingabe im GraphicsPathString!", "Ein Fehler ist aufgetreten", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _GraphicsPathString = "";
                        removeAllGraphicElementController();
                    }
                }
            }
            get
            {
                if( Active )
                {
                    // While active, each read rebuilds the text from the controllers and caches
                    // it, so a read after deactivation returns the last cached value.
                    _GraphicsPathString = generateGraphicsPathString();
                }
                return _GraphicsPathString;
            }
        }

        [DefaultValue(null)]
        public Control AssociatedControl
        {
            set
            {
                if ( _AssociatedControl != value )
                {
                    _AssociatedControl = value;
                };
            }
            get
            {
                return _AssociatedControl;
            }
        }

        [DefaultValue(5.0F)]
        public float FocusToleranceF
        {
            set
            {
                if ( _FocusToleranceF != value )
                {
                    _FocusToleranceF = value;
                };
            }
            get
            {
                return _FocusToleranceF;
            }
        }

        [DefaultValue(0.0F)]
        public float NoMoveToleranceF
        {
            set
            {
                if ( _NoMoveToleranceF != value )
                {
                    _NoMoveToleranceF = value;
                };
            }
            get
            {
                return _NoMoveToleranceF;
            }
        }

		public SizeF GrabberSizeF
		{
			set
			{
				if ( _GrabberSizeF != value )
				{
					_GrabberSizeF = value;
				}
			}
			get
			{
				return _GrabberSizeF;
			}
		}

		public SizeF GrabberPointSizeF
		{
			set
			{
				if ( _GrabberPointSizeF != value )
				{
					_GrabberPointSizeF = value;
				}
			}
			get
			{
				return _GrabberPointSizeF;
			}
		}

        [DefaultValue(null)]
        public GraphicElementController SelectedGraphicElementController
        {
            set
            {
                if ( _SelectedGraphicElementController != value )
                {
                    _SelectedGraphicElementController = value;
                };
            }
            get
            {
                return _SelectedGraphicElementController;
            }
        }

        // interne Verarbeitung der Masken
		public void ProcessCommand(Editor2DCommand command)
		{
			// wenn noch kein GraphicElementController vorhanden, dann erstellen
			if( SelectedGraphicElementController == null )
			{
				// Each command, exit included, first ensures there is a selected controller; a new
				// one gets focus inside addGraphicElementController.
				SelectedGraphicElementController = addGraphicElementController();
			}

			GraphicElementController gec = SelectedGraphicElementController;
			// Only Width and Height are used, so default figures scale with the control's size and
			// ignore its Location.
			RectangleF currentRF = (RectangleF)AssociatedControl.Bounds;

			switch (command)
			{
				case Editor2DCommand.enAddCurve:
				{
					// For 400x300 bounds, the three points are (100,75), (233.33,175) and
					// (300,225).
					PointF[] pointFA = new PointF[3]{   new PointF(currentRF.Width / 4, currentRF.Height / 4)
						,new PointF(currentRF.Width / 4 + currentRF.Width / 3, currentRF.Height / 4 + currentRF.Height / 3)
						,new PointF(currentRF.Width / 4 + (currentRF.Width / 4) * 2, currentRF.Height / 4 + (currentRF.Height / 4) * 2)};

					gec.AddCurve(pointFA, 0.5F);

					break;
				}
				case Editor2DCommand.enAddLine:
				{
					// The same first two points as the curve, e.g. (100,75) to (233.33,175) for
					// 400x300.
					PointF[] pointFArray = new PointF[2]{ new PointF(currentRF.Width / 4, currentRF.Height / 4)
						,new PointF(currentRF.Width / 4 + currentRF.Width / 3, currentRF.Height / 4 + currentRF.Height / 3)};

					gec.AddLines(pointFArray);

					break;
				}
				case Editor2DCommand.enAddArc:
				{
					float x					= currentRF.Width / 4;
					float y					= currentRF.Height / 4;
					float width				= currentRF.Width / 4;
					float height			= currentRF.Height / 4;
					float startAngle		= 90.0F;
					float sweepAngle		= 90.0F;
					// The arc's bounding box is a quarter of the control's size at (W/4,H/4), with
					// a 90-degree start and a 90-degree sweep.
					gec.AddArc(x, y, width, height, startAngle, sweepAngle);

					break;
				}
				case Editor2DCommand.enAddClosedCurve:
				{
					PointF[] pointFArray = new PointF[3]{ new PointF(currentRF.Width / 4, currentRF.Height / 4)
														, new PointF(currentRF.Width / 4 + currentRF.Width / 3, currentRF.Height / 4 + currentRF.Height / 3)
														, new PointF(currentRF.Width / 4 + (currentRF.Width / 4) * 2, currentRF.Height / 4 + (currentRF.Height / 4) * 2)};

					// The same three points as enAddCurve; CloseFigure then closes that figure.
					gec.AddCurve(pointFArray, 0.5F);
					gec.CloseFigure();

					break;
				}
				case Editor2DCommand.enAddEllipse:
				{
					float x					= currentRF.Width / 4;
					float y					= currentRF.Height / 4;
					float width				= currentRF.Width / 4;
					// The height uses H/5, so 400x300 gives a 100x60 box at (100,75).
					float height			= currentRF.Height / 5;

					gec.AddEllipse(x, y, width, height);

					break;
				}
				case Editor2DCommand.enAddCircle:
				{
					float x					= currentRF.Width / 4;
					float y					= currentRF.Height / 4;
					// The radius depends on the width only: a 400-wide control gives 40.
					float radius			= currentRF.Width / 10;

					gec.AddCircle(x, y, radius);

					break;
				}
				case Editor2DCommand.enAddPolygon:
				{
					// For 600x300, the box is (100,50) with size 150x75. The points are
					// (100,87.5), (150,50), (200,50) and (250,87.5): middle left, two top thirds,
					// middle right.
					RectangleF pRectangleF = new RectangleF(currentRF.Width / 6, currentRF.Height / 6, currentRF.Width / 4, currentRF.Height / 4);

					PointF[] pointFArray = new PointF[4]{ new PointF(pRectangleF.Left, pRectangleF.Top + pRectangleF.Height / 2)
							, new PointF(pRectangleF.Left + pRectangleF.Width / 3, pRectangleF.Top)
							, new PointF(pRectangleF.Left + pRectangleF.Width / 3 * 2, pRectangleF.Top)
							, new PointF(pRectangleF.Right, pRectangleF.Top + pRectangleF.Height / 2)};
					gec.AddPolygon(pointFArray);

					break;
				}
				case Editor2DCommand.enAddPoint:
				{
					gec.AddPoint();

					break;
				}
				case Editor2DCommand.enRemovePoint:
				{
					gec.RemovePoint();

					break;
				}
				case Editor2DCommand.enMoveGrabberLeft:
				// All four direction commands are passed on unchanged, so MoveGrabber itself
				// decides the direction from the command.
				case Editor2DCommand.enMoveGraberRight:
				case Editor2DCommand.enMoveGrabberUp:
				case Editor2DCommand.enMoveGrabberDown:
				{
					gec.MoveGrabber(command);

					break;
				}
				case Editor2DCommand.enRemoveFigure:
				{
					// Removes whatever figure the selected controller currently marks as selected.
					gec.RemoveFigure(gec.SelectedGraphicElement);

					break;
				}
				case Editor2DCommand.enCloseAllFigures:
				{
					gec.CloseAllFigures();

					break;
				}
				case Editor2DCommand.enCloseFigure:
				{
					gec.CloseFigure();

					break;
				}
				case Editor2DCommand.enExitEditor2D:
				{
                    // The setter tears down the ToolBox and all controllers; the Invalidate below
                    // still runs afterwards.
                    Active = false;
					
					break;
				}
				case Editor2DCommand.enGenerateGraphicsPathString:
				{
                    // Stored here, so the getter still returns it after the exit command.
                    _GraphicsPathString = generateGraphicsPathString();
					break;
				}
			}
			// Repaints after every command so the change appears at once.
			AssociatedControl.Invalidate();
		}

        // ändert den Modus des fokussierten Grafik-Objektes
		public bool SwitchToMode(GraphicProcessingMode mode)
		{
			// Only the first focused controller in list order gets the mode. Returns false when no
			// controller has focus.
			foreach( GraphicElementController gpc in alGraphicElementController )
			{
				if( gpc.Focus )
				{
					gpc.Mode = mode;
					return true;
				}
			}
			return false;
		}

		private GraphicElementController addGraphicElementController()
		{
			GraphicElementController gpc = new GraphicElementController(AssociatedControl, this, toolBox);
			// Handlers are attached before Focus is set, so a focus event raised by that
			// assignment reaches this editor.
			gpc.GotFocus += new GrabberEventHandler(graphicElementController_GotFocus);
			gpc.LostFocus += new GrabberEventHandler(graphicElementController_LostFocus);
			// The controller is in the list before it receives focus, so the GotFocus loop already
			// sees it.
			alGraphicElementController.Add(gpc);
			// Wenn der GraphicElementController dem Objekt hinzugefügt ist, dann Focus auf diesen lenken.
			gpc.Focus = true;

			return gpc;
		}

		private void removeGraphicElementController(GraphicElementController gpc)
		{
			// Controllers not in the list are ignored.
			if( alGraphicElementController.Contains(gpc) == true )
			{
				// ggf. Fokus entfernen
				if( SelectedGraphicElementController != null )
				{
					// Identity is checked by GUID; a matching selection is cleared so it never
					// refers to a disposed controller.
					if( SelectedGraphicElementController.GUID == gpc.GUID)
					{
						SelectedGraphicElementController = null;
					}
				}
				// Handlers are detached before disposal so the editor keeps no subscription on a
				// disposed controller.
				gpc.GotFocus -= new GrabberEventHandler(graphicElementController_GotFocus);
				gpc.LostFocus -= new GrabberEventHandler(graphicElementController_LostFocus);
				alGraphicElementController.Remove(gpc);
				gpc.Dispose();
			}
		}

		private void removeAllGraphicElementController()
		{
			// The selection is cleared first so it can't point at a controller disposed below.
			SelectedGraphicElementController = null;
			foreach( GraphicElementController gpc in alGraphicElementController )
			{
				gpc.GotFocus -= new GrabberEventHandler(graphicElementController_GotFocus);
				gpc.LostFocus -= new GrabberEventHandler(graphicElementController_LostFocus);
				gpc.Dispose();
			}
			// Cleared after the loop, because an ArrayList can't be changed while foreach
			// enumerates it.
			alGraphicElementController.Clear();
		}

		private string generateGraphicsPathString()
		{
			StringBuilder sb = new StringBuilder();
			foreach( GraphicElementController gpc in alGraphicElementController )
			{
				// Parts are joined without separators, e.g. "Lines(0,0,5,5)Close()". The parser
				// finds each name by the next '(' and needs no delimiter.
				sb.Append(gpc.GenerateGraphicsPathString());
			}
			return sb.ToString();
		}

		// gibt false bei fehlerhafter oder unvollständiger Eingabe zurück
		private bool generateFiguresFromGraphicsPathString()
		{
			// Parsing runs in two passes: first the text is split into alternating name and
			// argument strings, then each pair is replayed.
			string sInput			= _GraphicsPathString;
			ArrayList strings		= new ArrayList();
			int position			= 0;
			int index;

 			// strings aufteilen in Parameter und Komandos
			do
			{
				// A '(' that is missing gives -1, and one right at position means an empty name;
				// both make the whole input fail. "Offset(10,20)Lines(0,0,5,5)" yields "Offset",
				// "10,20", "Lines", "0,0,5,5".
				int indexStartOfKommandArguments	= sInput.IndexOf('(', position);
				if( indexStartOfKommandArguments <= position )
				{
					return false;
				}
				// Arguments end at the first ')' after '(' and can't contain one; a missing ')'
				// fails.
				int indexEndOfKommandArguments		= sInput.IndexOf(')', (indexStartOfKommandArguments+1));
				if( indexEndOfKommandArguments <= indexStartOfKommandArguments )
				{
					return false;
				}
				string sKommand						= sInput.Substring(position, indexStartOfKommandArguments - position);
				string sArguments					= sInput.Substring((indexStartOfKommandArguments+1), (indexEndOfKommandArguments - (indexStartOfKommandArguments+1)));
				strings.Add(sKommand);
				strings.Add(sArguments);
				position							= indexEndOfKommandArguments+1;

				// Skips any non-letter characters, such as spaces or semicolons, until the next
				// name. Trailing non-letters simply end the loop.
				while( position < sInput.Length )
				{
					if ( char.IsLetter( sInput[position] ) )
					{
						break;
					}
					else
					{
						position++;
					}
				}
			} while (position < sInput.Length );

			// Second pass: pairs are read two at a time, and the list always has an even count.
			index				= 0;
			// The offset starts at zero and shifts only later x/y values. Widths, heights, radii,
			// angles and tension are not shifted.
			float offsetX		= 0;
			float offsetY		= 0;

			// Imported figures go into the selected controller, or into a new focused one if none
			// is selected.
			if( SelectedGraphicElementController == null )
			{
				SelectedGraphicElementController = addGraphicElementController();
			}
			GraphicElementController gpc = SelectedGraphicElementController;

			try
			{
			while( index < strings.Count )
			{
				string sKommand		= (string)strings[index++];
				string sArguments	= (string)strings[index++];
				// Only digits, '-', ',' and '.' pass, so spaces or exponent letters reject the
				// whole input. Empty arguments pass, as in "Close()".
				if( validateGraphicsPathStringArguments(sArguments) == false )
				{
					return false;
				}

				string[] arArguments	= Parsing.getStringsFromTokenString( sArguments , ',');

				// Unknown names match no case and are skipped without error.
				switch( sKommand )
				{
					case "Offset":
					{
						offsetX = Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						offsetY = Convert.ToSingle(arArguments[1], CultureInfo.InvariantCulture);
                        break;
					}
					case "Close":
					{
						gpc.CloseFigure();
						break;
					}
                    case "CloseAllFigures":
                    {
                        gpc.CloseAllFigures();
                        break;
                    }
					case "Curve":
					{
						float tensionF	= Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						// The first value is the tension and the rest are x,y pairs. "0.5,1,2,3,4"
						// gives tension 0.5 and (5-1)/2 = 2 points, (1,2) and (3,4) plus the
						// offset; an odd leftover value is dropped.
						PointF[] pointFA = new PointF[  (arArguments.Length - 1) / 2 ];
						int i			= 0;
						while( i < pointFA.Length )
						{
							float x				= offsetX + Convert.ToSingle(arArguments[ 1 + (2 * i) ], CultureInfo.InvariantCulture);
							float y				= offsetY + Convert.ToSingle(arArguments[ 2 + (2 * i) ], CultureInfo.InvariantCulture);
							pointFA [ i ]		= new PointF(x, y);
							i++;
						}
						gpc.AddCurve(pointFA, tensionF);
						break;
					}
					case "ClosedCurve":
					{
						float tensionF	= Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						PointF[] pointFA = new PointF[  (arArguments.Length - 1) / 2 ];
						int i			= 0;
						while( i < pointFA.Length )
						{
							float x				= offsetX + Convert.ToSingle(arArguments[ 1 + (2 * i) ], CultureInfo.InvariantCulture);
							float y				= offsetY + Convert.ToSingle(arArguments[ 2 + (2 * i) ], CultureInfo.InvariantCulture);
							pointFA [ i ]		= new PointF(x, y);
							i++;
						}
						gpc.AddCurve(pointFA, tensionF);
						gpc.CloseFigure();
						break;
					}
					case "Polygon":
					{
						// Every value belongs to a pair. With Offset(10,20), "0,0,5,5" gives
						// (10,20) and (15,25).
						PointF[] pointFA	= new PointF[arArguments.Length / 2 ];
						int i				= 0;
						while( i < pointFA.Length )
						{
							float x				= offsetX + Convert.ToSingle(arArguments[ (2*i) ], CultureInfo.InvariantCulture);
							float y				= offsetY + Convert.ToSingle(arArguments[ 1 + (2*i) ], CultureInfo.InvariantCulture);
							pointFA [ i ]		= new PointF(x, y);
							i++;
						}
						gpc.AddPolygon(pointFA);
						break;
					}
					case "Lines":
					{
						PointF[] pointFA	= new PointF[arArguments.Length / 2 ];
						int i				= 0;
						while( i < pointFA.Length )
						{
							float x				= offsetX + Convert.ToSingle(arArguments[ (2*i) ], CultureInfo.InvariantCulture);
							float y				= offsetY + Convert.ToSingle(arArguments[ 1 + (2*i) ], CultureInfo.InvariantCulture);
							pointFA [ i ]		= new PointF(x, y);
							i++;
						}
						gpc.AddLines(pointFA);
						break;
					}
					case "Ellipse":
					{
						// Only the corner is offset; width and height are used as written.
						float x		= offsetX + Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						float y		= offsetY + Convert.ToSingle(arArguments[1], CultureInfo.InvariantCulture);
						float w		= Convert.ToSingle(arArguments[2], CultureInfo.InvariantCulture);
						float h		= Convert.ToSingle(arArguments[3], CultureInfo.InvariantCulture);
						gpc.AddEllipse(x, y, w, h);
						break;
					}
					case "Arc":
					{
						// Needs six values in the order x, y, width, height, start angle, sweep
						// angle; fewer raise IndexOutOfRangeException.
						float x				= offsetX + Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						float y				= offsetY + Convert.ToSingle(arArguments[1], CultureInfo.InvariantCulture);
						float width			= Convert.ToSingle(arArguments[2], CultureInfo.InvariantCulture);
						float height		= Convert.ToSingle(arArguments[3], CultureInfo.InvariantCulture);
						float startAngle	= Convert.ToSingle(arArguments[4], CultureInfo.InvariantCulture);
						float sweepAngle	= Convert.ToSingle(arArguments[5], CultureInfo.InvariantCulture);
						gpc.AddArc(x, y, width, height, startAngle, sweepAngle);
						break;
					}
					case "Circle":
					{
						float x		= offsetX + Convert.ToSingle(arArguments[0], CultureInfo.InvariantCulture);
						float y		= offsetY + Convert.ToSingle(arArguments[1], CultureInfo.InvariantCulture);
						float r		= Convert.ToSingle(arArguments[2], CultureInfo.InvariantCulture);
						gpc.AddCircle(x, y, r);
						break;
					}
				}
			}
			}
			catch (FormatException)
			{
				// A malformed number, a missing argument or a value outside the float range ends
				// parsing with false. Figures added before the failure stay in the controller.
				return false;
			}
			catch (IndexOutOfRangeException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
			return true;
		}

		private bool validateGraphicsPathStringArguments(string sArgs)
		{
			// Checks characters only, not the shape of the numbers: "1-.2" passes here and fails
			// later in Convert.ToSingle. An empty string returns true.
			string charsAllowed = "-1234567890,.";
			bool validated		= true;
            int index;
			for(index = 0; index < sArgs.Length; index++)
			{
				// Each character starts as invalid and passes only if it matches an allowed one;
				// the first failure stops the scan.
				validated			= false;
				for(int j=0; j< charsAllowed.Length;j++)
				{
					if( sArgs[index] == charsAllowed[j] )
					{
						validated        = true;
						break;
					}
				}
				if( validated == false )
				{
					break;
				}
			}
			return validated;
		}

		/// <summary>
		/// With more than one controller, only the one whose GUID equals the grabber's
		/// BelongsToObjectGUID keeps focus. The sender becomes the selection in every case.
		/// </summary>
		private void graphicElementController_GotFocus(object sender, GrabberEventArgs e)
		{
			// wenn auch anderen Elemente im Array sind, dann Fokus dort entfernen
			if(alGraphicElementController.Count > 1)
			{
				foreach( GraphicElementController gpc in alGraphicElementController )
				{
					if( e.grabber.BelongsToObjectGUID == gpc.GUID )
					{
						gpc.Focus = true;
					}
					else
					{
						gpc.Focus = false;
					}
				}
			}

			SelectedGraphicElementController = (GraphicElementController)sender;
		}

        private void graphicElementController_LostFocus(object sender, GrabberEventArgs e)
        {
            // With no selection, the next ProcessCommand creates a new controller instead of
            // reusing an existing one.
            SelectedGraphicElementController = null;
        }

		// Zeichnet die GraphicObjects wenn der AssociatedControl neu gezeichnet wird
		private void associatedControl_Paint(object sender, PaintEventArgs e)
		{
			// Controllers are drawn in list order onto the Graphics from the paint event, so later
			// ones are drawn over earlier ones.
			foreach( GraphicElementController gpc in alGraphicElementController )
			{
				gpc.Paint(e.Graphics);
			}
		}
	}
}
