using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// Node of a diagnostic tree (FormDiagTree): a caption, the object shown for it in Tag, and
	/// child nodes.
	/// </summary>
	public class DiagNode : NodeBase
	{
		private string _Text = "";

		public DiagNode()
		{
		}

		public string Text
		{
			get { return _Text; }
			set { _Text = value; }
		}

		public void AddNode(DiagNode diagNode)
		{
			Add(diagNode);
		}
	}
}
