/*
 * Shows a DiagNode hierarchy as a tree, and the object attached to the selected node in a property
 * grid beside it. SetDiagNode rebuilds the tree from a root by recursive copying, and the
 * selection handler reads each tree node's Tag to choose what the grid displays.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
	{
	/// <summary>
	/// Structure view of the stationsmatrix..
	/// </summary>
	public class FormDiagTree : System.Windows.Forms.Form
		{
		private System.Windows.Forms.TreeView treeView;
		private de.dordato.winforms.FlexResize flexResize1;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		/// <summary>
		/// Required designer variable..
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor..
		/// </summary>
		public FormDiagTree()
			{
			//
			// Required for Windows Form Designer support..
			//
			InitializeComponent();
			}

		/// <summary>
		/// Clean up any resources being used..
		/// </summary>
		protected override void Dispose(bool disposing)
			{
			if (disposing)
				{
				if (components != null) 
					{
					components.Dispose();
					}
				}
			base.Dispose(disposing);
			}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify..
		/// </summary>
		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			this.treeView = new System.Windows.Forms.TreeView();
			this.flexResize1 = new de.dordato.winforms.FlexResize(this.components);
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			((System.ComponentModel.ISupportInitialize)(this.flexResize1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.HideSelection = false;
			this.treeView.Location = new System.Drawing.Point(12, 12);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(345, 429);
			this.treeView.TabIndex = 0;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			// 
			// flexResize1
			// 
			this.flexResize1.ParentForm = this;
			// 
			// propertyGrid
			// 
			this.propertyGrid.Location = new System.Drawing.Point(363, 12);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(321, 429);
			this.propertyGrid.TabIndex = 1;
			// 
			// FormDiagTree
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(696, 453);
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.treeView);
			this.Name = "FormDiagTree";
			this.Text = "FormDiagTree";
			((System.ComponentModel.ISupportInitialize)(this.flexResize1)).EndInit();
			this.ResumeLayout(false);

			}
		#endregion


		/// <summary>
		/// Update..
		/// </summary>
		public void SetDiagNode(DiagNode dnRoot)
			{
			this.treeView.BeginUpdate();
			// Each call replaces the whole previous tree with one new root node, which AddDiagNode
			// then fills from dnRoot.
			this.treeView.Nodes.Clear();
			this.treeView.Nodes.Add(new TreeNode());
			AddDiagNode(this.treeView.Nodes[0],dnRoot);
			this.treeView.ExpandAll();
			this.treeView.EndUpdate();
			}


		/// <summary>
		/// Recurses once per DiagNode, so the recursion depth equals the depth of the hierarchy.
		/// </summary>
		void AddDiagNode(TreeNode treeNode, DiagNode diagNode)
			{
			treeNode.Text = diagNode.Text;
			// Stores the DiagNode's Tag, not the DiagNode itself, so the selection handler
			// receives that Tag.
			treeNode.Tag = diagNode.Tag;
			foreach (DiagNode dnChild in diagNode.ChildNodes)
				{
				TreeNode tnChild = new TreeNode();
				treeNode.Nodes.Add(tnChild);
				AddDiagNode(tnChild, dnChild);
				}
			}


		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
			{
			if (this.treeView.SelectedNode!=null)
				{
				DiagNode diagNode = this.treeView.SelectedNode.Tag as DiagNode;
				object o = (this.treeView.SelectedNode.Tag);
				// A Tag that is itself a DiagNode is unwrapped one level. Any other Tag, null
				// included, goes to the grid unchanged.
				if (diagNode!=null)
					{
					o = diagNode.Tag;
					}
				this.propertyGrid.SelectedObject = o;
				}
			}
		}
	}
