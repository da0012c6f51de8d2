/*
 * A TreeView whose NavigationTreeNodes drive navigation. Selecting a node asks the old navigatable
 * to deactivate and the new one to activate, then shows the new one's control in
 * NavigatableContainer and activates it. treeNodeSelected keeps the last selection for the next
 * deactivation check. bInSelectOperation is true while a deactivation or activation triggered by a
 * selection change runs.
 */
using System;
using System.Windows.Forms;

namespace de.dordato.winforms {
	public class NavigationTreeView:TreeView {
		protected Control _NavigatableContainer = null;
		bool bInSelectOperation = false;
		protected TreeNode treeNodeSelected = null;
		public NavigationTreeView():base() {
		}
		public Control NavigatableContainer {
			get { return _NavigatableContainer; }
			set { _NavigatableContainer = value; }
		}
		/// <summary>
		/// Walks the whole tree in preorder and keeps each non-null navigatable once, in order of
		/// first appearance.
		/// </summary>
		public Navigatable[] Navigatables() {
			System.Collections.ArrayList navigatables = new System.Collections.ArrayList();
			if ( this.Nodes.Count > 0 ) {
				TreeNode node = this.Nodes[0];
				do {
					if ( node is NavigationTreeNode ) {
						Navigatable navigatable = ( (NavigationTreeNode) node ).Navigatable;
						if ( navigatable != null && !navigatables.Contains( navigatable ) ) {
							navigatables.Add( navigatable );
						}
					}
					node = NextTreeNode( node );
				} while ( node != null );
			}
			Navigatable[] navigatableArray = new Navigatable[navigatables.Count];
			for ( int n = 0; n < navigatableArray.Length; ++n ) {
				navigatableArray[n] = (Navigatable) navigatables[n];
			}
			return navigatableArray;
		}
		public void UpdateAllNodes() {
			if ( Nodes.Count > 0 ) {
				TreeNode treeNode = Nodes[0];
				do {
					if ( treeNode is NavigationTreeNode ) {
						( (NavigationTreeNode) treeNode ).Update();
					}
					treeNode = NextTreeNode( treeNode );
				} while ( treeNode != null );
			}
		}
		public bool isInSelectOperation() {
			return this.bInSelectOperation;
		}
		/// <summary>
		/// The node being selected has to allow activation and the node being left deactivation;
		/// either refusal keeps the old selection.
		/// </summary>
		protected override void OnBeforeSelect( TreeViewCancelEventArgs e ) {
			// Other handlers run first, and a cancel from them skips the navigation checks.
			base.OnBeforeSelect( e );
			if ( e.Cancel ) {
				return;
			}
			NavigationTreeNode ntNew = e.Node as NavigationTreeNode;
			// Activation is asked before deactivation. When the new node refuses, the old node's
			// DeActivating listeners are never asked.
			if ( ntNew != null && ntNew.Navigatable != null && !ntNew.Navigatable.NavigationHelper.CanActivate() ) {
				e.Cancel = true;
				return;
			}
			if ( treeNodeSelected is NavigationTreeNode ) {
				NavigationTreeNode nt = (NavigationTreeNode) treeNodeSelected;
				Navigatable navigatable = nt.Navigatable;
				if ( navigatable != null ) {
					if ( !navigatable.NavigationHelper.CanDeActivate() ) {
						e.Cancel = true;
						return;
					}
					// For a form, focus moves from its active control to the next control before
					// the deactivation.
					if ( navigatable is Form ) {
						Form form = (Form) navigatable;
						Control activeControl = form.ActiveControl;
						form.SelectNextControl( activeControl, true, false, false, true );
					}
					this.bInSelectOperation = true;
					navigatable.NavigationHelper.DeActivate();
					this.bInSelectOperation = false;
				}
			}
		}
		/// <summary>
		/// Nodes without a navigatable are still stored as the current selection, so the next
		/// OnBeforeSelect has no navigatable to deactivate.
		/// </summary>
		protected override void OnAfterSelect( TreeViewEventArgs e ) {
			TreeNode node = e.Node;
			if ( node is NavigationTreeNode ) {
				NavigationTreeNode nt = (NavigationTreeNode) node;
				Navigatable navigatable = nt.Navigatable;
				if ( navigatable != null ) {
					this.bInSelectOperation = true;
					if ( NavigatableContainer != null ) {
						if ( navigatable is Control ) {
							Control control = (Control) navigatable;
							control.Dock = DockStyle.Fill;
							NavigatableContainer.Controls.Clear();
							NavigatableContainer.Controls.Add( control );
						} else {
							NavigatableContainer.Controls.Clear();
						}
					}
					navigatable.NavigationHelper.Activate();
					this.bInSelectOperation = false;
				}
			}
			this.treeNodeSelected = node;
			base.OnAfterSelect( e );
		}
		/// <summary>
		/// One preorder step over the whole tree: the first child, else the next sibling, else the
		/// next sibling of the nearest ancestor that has one. Returns null after the last node.
		/// </summary>
		public static TreeNode NextTreeNode( TreeNode treeNode ) {
			TreeNode t = treeNode.FirstNode;
			if ( t == null ) {
				try {
					t = treeNode.NextNode;
				} catch ( System.NullReferenceException ) {
					t = null;
				}
				if ( t == null ) {
					while ( true ) {
						t = treeNode.Parent;
						if ( t == null ) {
							break;
						}
						treeNode = t;
						try {
							t = t.NextNode;
						} catch ( Exception ) {
							t = null;
							break;
						}
						if ( t != null ) {
							break;
						}
					}
				}
			}
			return t;
		}
		/// <summary>
		/// A null parentNode adds the node at root level. The helper is connected with the node's
		/// Tag when that is a NavNode, otherwise with null.
		/// </summary>
		public NavigationTreeNode AddNavigatable( Navigatable navigatable, TreeNode parentNode ) {
			NavigationTreeNode addedNode = new NavigationTreeNode( navigatable );
			if ( parentNode == null ) {
				this.Nodes.Add( addedNode );
			} else {
				parentNode.Nodes.Add( addedNode );
			}
			addedNode.Navigatable.NavigationHelper.Connect( ( addedNode.Tag is NavNode ) ? (NavNode) addedNode.Tag : null );
			return addedNode;
		}
	}
}
