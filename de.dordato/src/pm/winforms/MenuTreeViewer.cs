/*
 * A user control that shows a NavNode hierarchy as a tree on the left and, for the selected tree
 * node, that node's name/value properties as rows in a list on the right. Assigning RootNavNode,
 * or changing ShowNonVisibleMenuItems, rebuilds the tree recursively through BuildMenuTreeView.
 * Each tree node keeps only its NavId in Tag, so on selection GetNavNode walks back up the parents
 * and looks the node up again from the root before the list is filled. The expand state chosen by
 * ExpandAll or CollapseAll is reapplied on every rebuild. HorizontalConstraints packs the panel's
 * first column size and the list's column constraint into one semicolon-separated string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.winforms;
using de.dordato.util;

namespace de.dordato.pm.winforms
{
#region Class MenuTreeViewer

	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(MenuTreeViewer))]
	public class MenuTreeViewer : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Root of the shown hierarchy. It stays null until a non-null value is assigned, and every
		/// selection is resolved against it.
		/// </summary>
		private NavNode _RootNavNode;
		/// <summary>
		/// Remembers the last ExpandAll or CollapseAll choice so that BuildMenuTreeView can restore
		/// it after a rebuild.
		/// </summary>
		private bool bExpand = false;
		/// <summary>
		/// When true, nodes whose "Visible" property is not "true" are added as well.
		/// </summary>
		private bool bShowNonVisibleMenuItems = false;
		private FlexPanel flexPanelMenuTreeView;
		private PmListView pmListViewMenuProperties;
		private ColumnHeader columnHeaderPropertyName;
		private ColumnHeader columnHeaderPropertyValue;
		private TreeView treeViewNavigation;
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public MenuTreeViewer()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region from InitializeComponents()
		private void InitializeComponent()
		{
			this.flexPanelMenuTreeView = new de.dordato.winforms.FlexPanel();
			this.treeViewNavigation = new System.Windows.Forms.TreeView();
			this.pmListViewMenuProperties = new PmListView();
			this.columnHeaderPropertyName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderPropertyValue = new System.Windows.Forms.ColumnHeader();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelMenuTreeView)).BeginInit();
			this.flexPanelMenuTreeView.SuspendLayout();
			this.SuspendLayout();
			// 
			// flexPanelMenuTreeView
			// 
			this.flexPanelMenuTreeView.BorderWidth = 0;
			this.flexPanelMenuTreeView.ColumnCount = 2;
			this.flexPanelMenuTreeView.Controls.Add( this.treeViewNavigation );
			this.flexPanelMenuTreeView.Controls.Add( this.pmListViewMenuProperties );
			this.flexPanelMenuTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flexPanelMenuTreeView.HideColumns = 0;
			this.flexPanelMenuTreeView.HideRows = 0;
			this.flexPanelMenuTreeView.HorizontalConstraints = "35%;";
			this.flexPanelMenuTreeView.Location = new System.Drawing.Point(0, 0);
			this.flexPanelMenuTreeView.Name = "flexPanelMenuTreeView";
			this.flexPanelMenuTreeView.RowCount = 1;
			this.flexPanelMenuTreeView.Size = new System.Drawing.Size(300, 169);
			this.flexPanelMenuTreeView.Spacing = 0;
			this.flexPanelMenuTreeView.TabIndex = 3;
			this.flexPanelMenuTreeView.VerticalConstraints = "";
			// 
			// treeViewNavigation
			// 
			this.treeViewNavigation.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left);
			this.treeViewNavigation.Location = new System.Drawing.Point(0, 0);
			this.treeViewNavigation.Name = "treeViewNavigation";
			this.treeViewNavigation.Size = new System.Drawing.Size(105, 169);
			this.treeViewNavigation.TabIndex = 4;
			this.treeViewNavigation.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewNavigation_AfterSelect);
			// 
			// pmListViewMenuProperties
			// 
			this.pmListViewMenuProperties.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.pmListViewMenuProperties.AutoColumnConstraints = "30%;";
			this.pmListViewMenuProperties.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
																										 this.columnHeaderPropertyName,
																										 this.columnHeaderPropertyValue} );
			this.pmListViewMenuProperties.ForeColor = System.Drawing.Color.Black;
			this.pmListViewMenuProperties.FullRowSelect = true;
			this.pmListViewMenuProperties.GridLines = true;
			this.pmListViewMenuProperties.Location = new System.Drawing.Point(105, 0);
			this.pmListViewMenuProperties.MultiSelect = false;
			this.pmListViewMenuProperties.Name = "pmListViewMenuProperties";
			this.pmListViewMenuProperties.Size = new System.Drawing.Size(195, 169);
			this.pmListViewMenuProperties.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.pmListViewMenuProperties.TabIndex = 3;
			this.pmListViewMenuProperties.UseCompatibleStateImageBehavior = false;
			this.pmListViewMenuProperties.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderPropertyName
			// 
			this.columnHeaderPropertyName.Text = "Eigenschaft";
			this.columnHeaderPropertyName.Width = 57;
			// 
			// columnHeaderPropertyValue
			// 
			this.columnHeaderPropertyValue.Text = "Inhalt";
			this.columnHeaderPropertyValue.Width = 134;
			// 
			// MenuTreeViewer
			// 
			this.Controls.Add( this.flexPanelMenuTreeView );
			this.Name = "MenuTreeViewer";
			this.Size = new System.Drawing.Size(300, 169);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelMenuTreeView)).EndInit();
			this.flexPanelMenuTreeView.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		[Browsable(false)]
		public NavNode RootNavNode
		{
			get 
			{
				return _RootNavNode; 
			}

			set 
			{
				// A null assignment is ignored, so the previous root and tree stay in place.
				if( value != null )
				{
					_RootNavNode = value; 
					// Passing a null tree node requests a full rebuild that starts at the top
					// level.
					BuildMenuTreeView( _RootNavNode, null );
				}
			}
		}

		/// <summary>
		/// Joins the panel's first segment with the list's constraints. For example, panel "35%;"
		/// and list "30%;" give "35%" + ";" + "30%;" + ";" = "35%;30%;;".
		/// </summary>
		private string GetHorizonatalConstraints()
		{
			string sConstraints = flexPanelMenuTreeView.HorizontalConstraints;
			string[] items = sConstraints.Split( new char[] { ';' } );
			string item1 = "";
			if( items.Length > 0 ) item1 = items[ 0 ];
			string item2 = this.pmListViewMenuProperties.AutoColumnConstraints;
			return item1 + ";" + item2 + ";";
		}

		private void SetHorizontalConstraints( string sConstraints )
		{
			// Split always yields at least one element, so empty input still sets the panel, to
			// ";". Feeding in "35%;30%;;" sets the panel to "35%;" and the list to "30%".
			string[] items = sConstraints.Split( new char[] { ';' } );
			if( items.Length > 0 ) flexPanelMenuTreeView.HorizontalConstraints = items[ 0 ] + ";";
			if( items.Length > 1 ) pmListViewMenuProperties.AutoColumnConstraints = items[ 1 ];
		}

		[Description("Sizing constraints of sub-areas; zero or more absolute or relative (% appendix) size values separated by semicolons.")]
		public string HorizontalConstraints
		{
			get { return GetHorizonatalConstraints(); }

			set { SetHorizontalConstraints( value ); }
		}

		public void ExpandAll()
		{
			this.treeViewNavigation.ExpandAll();
			bExpand = true;
			// Returns keyboard focus to the tree and scrolls the current selection into view after
			// the tree changes.
			treeViewNavigation.Select();
			treeViewNavigation.Focus();
			if( treeViewNavigation.SelectedNode != null ) treeViewNavigation.SelectedNode.EnsureVisible();
		}

		public void CollapseAll()
		{
			this.treeViewNavigation.CollapseAll();
			bExpand = false;
			treeViewNavigation.Select();
			treeViewNavigation.Focus();
			if( treeViewNavigation.SelectedNode != null ) treeViewNavigation.SelectedNode.EnsureVisible();
		}

		[Browsable(false)]
		public bool ShowNonVisibleMenuItems
		{
			get
			{
				return bShowNonVisibleMenuItems;
			}
			set
			{
				// Rebuilds only on a real change and only once a root has been set.
				if( bShowNonVisibleMenuItems != value )
				{
					bShowNonVisibleMenuItems = value;
					if( _RootNavNode != null )
					{
						BuildMenuTreeView( _RootNavNode, null );
					}
				}
			}
		}

		/// <summary>
		/// Recursive. With rootTreeNode null, it clears the view and adds the children of
		/// rootNavNode at the top level; otherwise it adds them under rootTreeNode. Each level
		/// applies the expand state and selects the first node only at the outermost call.
		/// </summary>
		private void BuildMenuTreeView( NavNode rootNavNode, TreeNode rootTreeNode )
		{
			if( rootTreeNode == null ) treeViewNavigation.Nodes.Clear();
			treeViewNavigation.BeginUpdate();
			NavNode[] navChildNodes = rootNavNode.ChildNodes;
			foreach( NavNode navChildNode in navChildNodes )
			{
				TreeNode treeChildNode = new TreeNode();
				// Copy all properties from navChildNode.
				NameValueList nvlChildNodeProperties = navChildNode.GetPropertiesCloned();
				string sChildNodeText = nvlChildNodeProperties.GetProperty( "Text", "" );
				// Falls back to the NavId when the "Text" property is missing or empty.
				treeChildNode.Text = ( sChildNodeText.Equals( "" ) ? navChildNode.NavId : sChildNodeText );
				// Only the NavId is stored; GetNavNode depends on this to find the NavNode again.
				treeChildNode.Tag = navChildNode.NavId;

				// The comparison is case-sensitive, so "True" counts as hidden. A hidden node's
				// whole subtree is skipped, because recursion happens only inside this branch.
				if( nvlChildNodeProperties.GetProperty("Visible","true") == "true" || bShowNonVisibleMenuItems )
				{
					if( rootTreeNode == null ) treeViewNavigation.Nodes.Add( treeChildNode ); else
						rootTreeNode.Nodes.Add( treeChildNode );
					BuildMenuTreeView( navChildNode, treeChildNode );
				}
			}
			if( bExpand ) ExpandAll(); else CollapseAll();
			treeViewNavigation.EndUpdate();
			if( rootTreeNode == null )
			{
				// Only for root node.
				if( treeViewNavigation.Nodes.Count > 0) treeViewNavigation.SelectedNode = treeViewNavigation.Nodes[ 0 ];

				treeViewNavigation.Select();
				treeViewNavigation.Focus();
			}
		}

		/// <summary>
		/// Collects NavIds from the given node up to its top-level ancestor, then descends from
		/// RootNavNode with "./" + id lookups in reverse order. For node C under B under A, the
		/// list is [C,B,A] and the lookups run A, B, C. Once a lookup returns null, the result
		/// stays null.
		/// </summary>
		private NavNode GetNavNode( TreeNode treeNode )
		{
			TreeNode treeNode2 = treeNode;
			ArrayList alNavId = new ArrayList();
			NavNode ret;

			do
			{
				// This check matters only for a null argument; the list then stays empty and the
				// root itself is returned.
				if( treeNode2 != null )
				{
					string sNavId = (string) treeNode2.Tag;
					alNavId.Add( sNavId );
					treeNode2 = treeNode2.Parent;
				}
			}
			while( treeNode2 != null );
			ret = this.RootNavNode;
			// Traverse the nodes top down.
			for( int i = alNavId.Count - 1; i >= 0; i-- )
			{
				if( ret != null ) ret = ret.GetChildNode( "./" + alNavId[ i ] );
			}
			return ret;
		}

		private void treeViewNavigation_AfterSelect(object sender, TreeViewEventArgs e)
		{
			NavNode navNode = GetNavNode( e.Node );
			if( navNode != null )
			{
				NameValueList nvl = navNode.GetPropertiesCloned();
				string[] sKeys = nvl.AllKeys;
				pmListViewMenuProperties.BeginUpdate();
				// When navNode is null the list is not cleared and keeps the previous node's rows.
				pmListViewMenuProperties.Items.Clear();
				// Adds one row per key, with the name in the first column and the value in the
				// second; ascending Sorting orders the rows by name.
				foreach( string sPropertyName in sKeys )
				{
					ListViewItem lviItem = new ListViewItem();
					string sPropertyValue = nvl.GetProperty( sPropertyName, "" );
					lviItem.Text = sPropertyName;
					lviItem.SubItems.Add( sPropertyValue );
					pmListViewMenuProperties.Items.Add( lviItem );
				}
				pmListViewMenuProperties.EndUpdate();
			}
		}
	}
#endregion
}
