using System.Resources;
using System.Windows.Forms;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// StateEnter method type.
	/// </summary>
	public delegate void StateMachineCycleMethod(StateMachine stateMachine);
}
