using System;

using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.pm.winforms;
using de.dordato.winforms;
using de.dordato.util;

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// IAT implementation of a NavigationViewer. Used in the IAT for the 
  /// Matrix window navigation.
  /// </summary>
  [
    ToolboxItem(true), 
    ToolboxBitmap(typeof(MatrixNavigationViewer))
  ]
  public class MatrixNavigationViewer : System.Windows.Forms.UserControl
  {
    private System.Windows.Forms.TreeView treeViewNavigation;
    private de.dordato.pm.winforms.PmListView pmListViewMenuProperties;
    private System.Windows.Forms.ColumnHeader columnHeaderPropertyName;
    private System.Windows.Forms.ColumnHeader columnHeaderPropertyValue;
    private bool bShowNonVisibleMenuItems = false;
    private NavNode _RootNavNode = null;
    private System.ComponentModel.Container components = null;


    /// <summary>
    /// Standard c'tor
    /// </summary>
    public MatrixNavigationViewer()
    {
      InitializeComponent();
    }

    #region Cleanup
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			this.treeViewNavigation = new System.Windows.Forms.TreeView();
			this.pmListViewMenuProperties = new de.dordato.pm.winforms.PmListView();
			this.columnHeaderPropertyName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderPropertyValue = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// treeViewNavigation
			// 
			this.treeViewNavigation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.treeViewNavigation.Location = new System.Drawing.Point(0, 0);
			this.treeViewNavigation.Name = "treeViewNavigation";
			this.treeViewNavigation.Size = new System.Drawing.Size(192, 360);
			this.treeViewNavigation.TabIndex = 0;
			this.treeViewNavigation.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewNavigation_AfterSelect);
			// 
			// pmListViewMenuProperties
			// 
			this.pmListViewMenuProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pmListViewMenuProperties.AutoColumnConstraints = "30%;";
			this.pmListViewMenuProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																																this.columnHeaderPropertyName,
																																																this.columnHeaderPropertyValue});
			this.pmListViewMenuProperties.ForeColor = System.Drawing.Color.Black;
			this.pmListViewMenuProperties.FullRowSelect = true;
			this.pmListViewMenuProperties.GridLines = true;
			this.pmListViewMenuProperties.Location = new System.Drawing.Point(192, 0);
			this.pmListViewMenuProperties.MultiSelect = false;
			this.pmListViewMenuProperties.Name = "pmListViewMenuProperties";
			this.pmListViewMenuProperties.Size = new System.Drawing.Size(448, 360);
			this.pmListViewMenuProperties.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.pmListViewMenuProperties.TabIndex = 2;
			this.pmListViewMenuProperties.UseCompatibleStateImageBehavior = false;
			this.pmListViewMenuProperties.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderPropertyName
			// 
			this.columnHeaderPropertyName.Text = "Eigenschaft";
			this.columnHeaderPropertyName.Width = 133;
			// 
			// columnHeaderPropertyValue
			// 
			this.columnHeaderPropertyValue.Text = "Inhalt";
			this.columnHeaderPropertyValue.Width = 311;
			// 
			// MatrixNavigationViewer
			// 
			this.Controls.Add(this.pmListViewMenuProperties);
			this.Controls.Add(this.treeViewNavigation);
			this.Name = "MatrixNavigationViewer";
			this.Size = new System.Drawing.Size(640, 360);
			this.ResumeLayout(false);

		}
    #endregion

    /// <summary>
    /// Gets or sets the nav node at wich the menu shall be based 
    /// on.
    /// </summary>
    [Browsable(false)]
    public NavNode RootNavNode
    {
      get
      {
        return _RootNavNode;
      }
      set
      {
        // A null assignment is ignored, so the previous root and the tree built from it stay in
        // place.
        if (value != null)
        {
          _RootNavNode = value;
          BuildMenuTreeView(_RootNavNode, null);
        }
      }
    }


    /// <summary>
    /// Indicates whether or not we shall show non visible menu items.
    /// </summary>
    [Browsable(false)]
    public bool ShowNonVisibleMenuItems
    {
      get
      {
        return bShowNonVisibleMenuItems;
      }
      set
      {
        // The tree is rebuilt only when the flag actually changes, and only once a root has been
        // set.
        if (bShowNonVisibleMenuItems != value)
        {
          bShowNonVisibleMenuItems = value;
          if (_RootNavNode != null)
          {
            BuildMenuTreeView(_RootNavNode, null);
          }
        }
      }
    }


    /// <summary>
    /// Builds the menu tree view recursively.
    /// </summary>
    /// <param name="rootNavNode">Root nav node to start with.</param>
    /// <param name="rootTreeNode">Root tree node to start with.</param>
    private void BuildMenuTreeView(NavNode rootNavNode, TreeNode rootTreeNode)
    {
      // A null tree node marks the top-level call, so the tree is cleared once rather than at
      // every level of the recursion.
      if (rootTreeNode == null)
      {  // Only at first call (not for recursive calls)
        treeViewNavigation.Nodes.Clear();
      }
  
      treeViewNavigation.BeginUpdate();
      
      NavNode[] navNodes = rootNavNode.ChildNodes;
      foreach (NavNode navNode in navNodes)
      {
        TreeNode treeNode = new TreeNode();
        NameValueList properties = navNode.GetPropertiesCloned();

        string strText = properties.GetProperty("Text", "");
        // Entries with an empty or missing Text property are shown by their NavId.
        treeNode.Text = (strText.Equals("") ? navNode.NavId : strText);

        // The Tag must hold the NavId alone, because GetNavNode rebuilds the lookup path from the
        // Tags.
        treeNode.Tag = navNode.NavId;
      
        // A hidden entry is skipped together with its whole subtree, unless hidden entries are
        // shown.
        if (properties.GetProperty("Visible", "true") == "true"  ||
            bShowNonVisibleMenuItems)
        {
          if (rootTreeNode == null)
          {
            treeViewNavigation.Nodes.Add(treeNode);
          }
          else
          {
            rootTreeNode.Nodes.Add(treeNode);
          }

          BuildMenuTreeView(navNode, treeNode);
        }
      }

      treeViewNavigation.EndUpdate();

      if (rootTreeNode == null)
      { // Only at first call (not for recursive calls)
        // Selecting the first node raises AfterSelect, which fills the property list. An empty
        // tree leaves the list unchanged.
        if (treeViewNavigation.Nodes.Count > 0)
        {
          treeViewNavigation.SelectedNode = treeViewNavigation.Nodes[0];
        }
        treeViewNavigation.Select();
        treeViewNavigation.Focus();
      }
    }


    /// <summary>
    /// Gets the nav node for the specified treeview node.
    /// </summary>
    /// <param name="treeNode">Tree view node where we looking for the nav node for</param>
    /// <returns>Nav node that belongs to the treeview node.</returns>
    private NavNode GetNavNode(TreeNode treeNode)
    {
      TreeNode node = treeNode;

      ArrayList alNavIds = new ArrayList();
      // The NavIds are collected from the selected node up to the top, so the list is leaf-first.
      // For A > B > C it holds C, B, A.
      do
      {
        if (node != null)
        {
          string strNavId = (string) node.Tag;
          alNavIds.Add(strNavId);
          
          node = node.Parent;
        }
      } while (node != null);

      
      NavNode navNode = RootNavNode;
      // The list is walked in reverse to resolve from the root down: "./A", then "./B", then
      // "./C". Once a lookup returns null, the result stays null.
      for (int i = alNavIds.Count-1; i >= 0; i--)
      {
        if (navNode != null)
        {
          navNode = navNode.GetChildNode("./" + alNavIds[i]);
        }
      }

      return navNode;
    }


    /// <summary>
    /// Event handler get called when the user selects another tree view node.
    /// </summary>
    private void treeViewNavigation_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      NavNode navNode = GetNavNode(e.Node);
      // An unresolved node leaves the previous properties on display.
      if (navNode != null)
      {
        NameValueList properties = navNode.GetPropertiesCloned();
        string[] propertyNames = properties.AllKeys;

        pmListViewMenuProperties.BeginUpdate();
        pmListViewMenuProperties.Items.Clear();
        foreach (string propertyName in propertyNames)
        {
          ListViewItem listViewItem = new ListViewItem();
          string itemValue = properties.GetProperty(propertyName, "");
          listViewItem.Text = propertyName;
          listViewItem.SubItems.Add(itemValue);

          pmListViewMenuProperties.Items.Add(listViewItem);
        }
        pmListViewMenuProperties.EndUpdate();
      }
    }
  }
}
