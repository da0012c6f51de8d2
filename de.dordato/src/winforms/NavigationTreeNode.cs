/*
 * A tree node that links a Navigatable, shows its Designation as text, and can walk its own
 * subtree in preorder.
 */
using System;
using System.Windows.Forms;

namespace de.dordato.winforms {
	public class NavigationTreeNode:TreeNode {
		Navigatable _Navigatable = null;
		public NavigationTreeNode():base() {
		}
		public NavigationTreeNode( Navigatable navigatable ):base() {
			_Navigatable = navigatable;
		}
		public virtual Navigatable Navigatable {
			get { return _Navigatable; }
			set { _Navigatable = value; }
		}
		public virtual void Update() {
			this.Text = _Designation;
		}
		public virtual void UpdateChildren() {
			foreach ( TreeNode childNode in this.Nodes ) {
				if ( childNode is NavigationTreeNode ) {
					( (NavigationTreeNode) childNode ).Update();
				}
			}
		}

		private string _Designation;
		public virtual string Designation {
			get { return _Designation; }
			set { 
				// Nothing happens when the old and new values are both null or are equal. Any
				// change, including to or from null, refreshes the text.
				if ( _Designation != null || value != null ) {
					if ( _Designation == null || !_Designation.Equals( value ) ) {
						_Designation = value;
						this.Update();
					}
				}
			}
		}
		/// <summary>
		/// Returns the next node in preorder without leaving this node's subtree. From child A with
		/// child A1 it returns A1; from A1 it climbs to A's next sibling; after the last descendant
		/// it returns null.
		/// </summary>
		public TreeNode NextTreeNode( TreeNode treeNode ) {
			TreeNode t = treeNode.FirstNode;
			if ( t == null ) {
				if ( treeNode != this ) {
					t = treeNode.NextNode;
					if ( t == null ) {
						while ( true ) {
							t = treeNode.Parent;
							if ( t == null ) {
								break;
							}
							if ( t == this ) {
								t = null;
								break;
							}
							treeNode = t;

							t = t.NextNode;
							if ( t != null ) {
								break;
							}
						}
					}
				}
			}
			return t;
		}
		bool _Translate = false;
		public bool Translate {
			get { return _Translate; }
			set {
				if ( value != _Translate ) {
					_Translate = value;
					this.Update();
				}
			}
		}
	}
}
