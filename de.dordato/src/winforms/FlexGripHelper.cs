/*
 * Lets the user drag a window or other control by pressing the mouse on a handle control and
 * moving it. The Control setter hooks the handle's mouse events; MouseDown records the screen
 * position of the cursor and the target's location, and MouseMove shifts the target by the
 * cursor's movement since then. MouseUp and MouseLeave end the drag. The target is ParentToMove,
 * or else the outermost Form among the handle's ancestors.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.interfaces;

namespace de.dordato.winforms {
	/// <summary>
	/// Summary description for FlexGripHelper.
	/// </summary>
	public class FlexGripHelper : System.ComponentModel.Component {
		private System.Windows.Forms.Control _Control = null;
		private System.Windows.Forms.Control _ParentToMove = null;
		/// <summary>
		/// True from a qualifying MouseDown until MouseUp or MouseLeave; MouseMove moves the target
		/// only while it is set.
		/// </summary>
		private bool bGripped = false;
		private Point ptFormStartLocation = Point.Empty;
		private Point ptMouseStartLocation = Point.Empty;
		private System.ComponentModel.IContainer components = null;


		// ***********************************************************************
		// *************** Initialization/Release ********************
		// ***********************************************************************


		public FlexGripHelper() {
			InitializeComponent();
		}

		public FlexGripHelper( IContainer container ) {
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add( this );
			InitializeComponent();
		}




		[
		DefaultValue(null)
		] public Control Control {
			get { return _Control; }
			set {
				// Handlers are removed from the old handle before being added to the new one, so a
				// handle that is replaced no longer moves anything.
				if( value != _Control) {
					if( _Control != null ) {
						_Control.MouseDown	-= new MouseEventHandler(Control_MouseDown);
						_Control.MouseUp	-= new MouseEventHandler(Control_MouseUp);
						_Control.MouseLeave	-= new EventHandler(Control_MouseLeave);
						_Control.MouseMove	-= new MouseEventHandler(Control_MouseMove);
					}
					_Control = value;
					if( _Control != null ) {
						_Control.MouseDown	+= new MouseEventHandler(Control_MouseDown);
						_Control.MouseUp	+= new MouseEventHandler(Control_MouseUp);
						_Control.MouseLeave	+= new EventHandler(Control_MouseLeave);
						_Control.MouseMove	+= new MouseEventHandler(Control_MouseMove);
					}
				}
			}
		}

		[
		DefaultValue(null)
		] public Control ParentToMove {
			get { return _ParentToMove; }
			set {
				_ParentToMove = value;
			}
		}

		/// <summary>
		/// Walks up to the root and keeps the last Form seen, so nested forms yield the outermost
		/// one; the handle itself is not checked, and with no Form ancestor the result is null and
		/// nothing moves.
		/// </summary>
		private Control GetParentToMove( Control control ) {
				if( ParentToMove == null ) {
					Control form = null;
					Control item = control;
					while( item.Parent != null ) {
						item = item.Parent;
						if( item is Form )
							form = (Form)item;
					}
					return form;
				} else {
					return ParentToMove;
				}
		}


		private void Control_MouseDown(object sender, MouseEventArgs e) {
			// Screen coordinates are used so that the offset stays correct while the handle moves
			// along with its target.
			ptMouseStartLocation = Control.PointToScreen( e.Location );
			Control ctrlToMove = GetParentToMove(Control);
			if( ctrlToMove != null ) {
				Form form = ctrlToMove as Form;
				// A minimized or maximized form is not gripped, since moving it would have no
				// meaning; any mouse button starts a drag.
				if( form == null || form.WindowState == FormWindowState.Normal ) {
					ptFormStartLocation = ctrlToMove.Location;
					bGripped = true;
				}
			}
		}

		private void Control_MouseUp(object sender, MouseEventArgs e) {
			bGripped = false;
		}

		private void Control_MouseLeave(object sender, EventArgs e) {
			bGripped = false;
		}

		private void Control_MouseMove(object sender, MouseEventArgs e) {
			if( bGripped ) {
				Control ctrlToMove = GetParentToMove(Control);
				if( ctrlToMove != null ) {
					Form form = ctrlToMove as Form;
					if( form == null || form.WindowState == FormWindowState.Normal ) {
						// Example: press at screen (100,100) with the target at (50,40), move to
						// (130,90): the delta is (30,-10) and the target goes to (80,30).
						Point ptAbsCurLoc = Control.PointToScreen( e.Location );
						int nDeltaX = ptAbsCurLoc.X-ptMouseStartLocation.X;
						int nDeltaY = ptAbsCurLoc.Y-ptMouseStartLocation.Y;
						ctrlToMove.Location = new Point( ptFormStartLocation.X+nDeltaX, ptFormStartLocation.Y+nDeltaY );
					}
				}
			}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
