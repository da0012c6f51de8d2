using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// Summary description for ITouchInput.
	/// </summary>
	public interface ITouchInput
	{
		#region methods

		/// <summary>
		/// This method is used to show the touch input window (protected area) for a reference control.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="bUsePreferredLocation"></param>
		/// <param name="ptPreferredLocation"></param>
		void ActivateFor(Control control, bool bUsePreferredLocation, Point ptPreferredLocation);

		/// <summary>
		/// Passes a key press from the focused control on to the touch input window.
		/// </summary>
		void ProcessKeyPress(KeyPressEventArgs e);

		#endregion methods

		#region properties

		bool Active { get; }

		string Locale { get; set; }

		/// <summary>
		/// Lets callers tell the window's own activation apart from an ordinary focus change.
		/// </summary>
		bool IsActivatingTouchInput { get; }

		bool IsDeActivatingTouchInput { get; }

		#endregion properties
	}
}
