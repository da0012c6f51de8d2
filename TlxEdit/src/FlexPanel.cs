/*
 * Lays out a panel's child controls in a grid, filling each row left to right in the order of the
 * Controls collection. Every property setter, child add or remove, and resize, layout, style or
 * right-to-left change calls updateLayout, which recomputes all child bounds from the current
 * settings. The semicolon-separated constraint strings give each column width or row height as
 * pixels or as a percentage of the space left after the border and spacing. Entries that are
 * missing, cannot be parsed or are below 1 share the leftover space evenly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TlxEdit
{
  /// <summary>
  /// Summary description for FlexPanel.
  /// </summary>
  public class FlexPanel : System.Windows.Forms.Panel
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Besides naming and sizing the panel, InitializeComponent subscribes the four event handlers
    /// that trigger relayout.
    /// </summary>
    public FlexPanel()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }

    #region Component Designer generated code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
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

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        this.Name = "FlexPanel";
            this.Size = new System.Drawing.Size(152, 72);
            this.RightToLeftChanged += new System.EventHandler(this.FlexPanel_RightToLeftChanged);
            this.StyleChanged += new System.EventHandler(this.FlexPanel_StyleChanged);
            this.Resize += new System.EventHandler(this.FlexPanel_Resize);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.FlexPanel_Layout);

    }
    #endregion

    public int RowCount
    {
      get {
        return rowCount;
      }
      set {
        rowCount = value;
        updateLayout();
      }
    }

    public int ColumnCount
    {
      get {
        return columnCount;
      }
      set {
        columnCount = value;
        updateLayout();
      }
    }

    public int BorderWidth
    {
      get {
        return borderWidth;
      }
      set {
        borderWidth = value;
        updateLayout();
      }
    }

    public int Spacing
    {
      get {
        return spacing;
      }
      set {
        spacing = value;
        updateLayout();
      }
    }

    /// <summary>
    /// HorizontalConstraints
    /// z.B. "40;70%;100"
    /// </summary>
    public string HorizontalConstraints
    {
      get {
        return horizontalConstraints;
      }
      set {
        horizontalConstraints = value;
        updateLayout();
      }
    }

    /// <summary>
    /// VerticalConstraints
    /// z.B. "40;70%;100"
    /// </summary>
    public string VerticalConstraints
    {
      get {
        return verticalConstraints;
      }
      set {
        verticalConstraints = value;
        updateLayout();
      }
    }

    /// <summary>
    /// Entry i of sConstraints sizes field i. For example, 300 pixels, 3 fields and "40;50%" give
    /// 40 and 150; field 2 has no entry, so it gets the remaining 300-40-150 = 110.
    /// </summary>
    private int[] getFieldWidths(
      int nTotalWidth, int nFields, string sConstraints)
    {
      int[] aWidths = new int[nFields];
      // An empty string splits into one empty entry, which fails to parse, so every field becomes
      // an open field.
      string[] aConstraints = sConstraints.Split(';');
      int nRemainingWidth = nTotalWidth;
      int nRemainingFields = 0;
      for (int i=0; i<aWidths.Length; i++)
      {
        aWidths[i] = 0;
        try
        {
          if (i<aConstraints.Length)
          {
            if (aConstraints[i].EndsWith("%"))
            {
              double nPercent = double.Parse(
                aConstraints[i].Substring(0, aConstraints[i].Length-1));
              // Percentages are taken of the whole available size, not of what is left after the
              // fixed fields.
              aWidths[i] = (int)(nTotalWidth * nPercent / 100.0);
            }
            else
            {
              int nWidth = int.Parse(aConstraints[i]);
              aWidths[i] = nWidth;
            }
          }
        }
        catch (Exception) {}
        // Zero, negative and unparsable entries are all treated as open fields and counted for the
        // even split.
        if (aWidths[i] < 1)
        {
          aWidths[i] = 0;
          nRemainingFields++;
        }
        nRemainingWidth -= aWidths[i];
      }
      for (int i=0; i<aWidths.Length; i++)
      {
        if (aWidths[i] < 1)
        {
          aWidths[i] = nRemainingWidth / nRemainingFields;
        }
      }
      return aWidths;
    }

    /// <summary>
    /// Sums entries 0 through nIndex inclusive, so nIndex of -1 yields 0. That is the offset of the
    /// first column or row.
    /// </summary>
    private int getSum(int[] nArray, int nIndex)
    {
      int nSum = 0;
      for (int i=0; i<=nIndex; i++)
      {
        nSum += nArray[i];
      }
      return nSum;
    }

    protected void updateLayout()
    {
      // With no children there is nothing to position.
      if (Controls.Count > 0)
      {
        int nColumns = ColumnCount;
        if (nColumns == 0)
        {
          if (RowCount == 0)
          {
            nColumns = 1;
          }
          else
          {
            // Derives the column count by rounding up. For example, 5 controls with RowCount 2
            // give 4/2+1 = 3 columns.
            nColumns = (Controls.Count-1) / RowCount + 1;
          }
        }
        int nRows = RowCount;
        if (nRows == 0)
        {
          if (ColumnCount == 0)
          {
            // With neither count set, the controls stack in a single column.
            nRows = Controls.Count;
          }
          else
          {
            nRows = (Controls.Count-1) / nColumns + 1;
          }
        }
        // If both counts are set but too small, rows are added. For example, 7 controls in 3
        // columns with RowCount 2 become 3 rows.
        nRows = Math.Max(nRows, (Controls.Count-1) / nColumns + 1);
        // Two borders and one spacing gap between each pair of columns are removed before the
        // widths are shared out.
        int nTotalWidth = Width - (2*BorderWidth) - ((nColumns-1)*Spacing);
        int[] aColumnWidths = getFieldWidths(
          nTotalWidth, nColumns, HorizontalConstraints);
        int nTotalHeight = Height - (2*BorderWidth) - ((nRows-1)*Spacing);
        int[] aRowHeights = getFieldWidths(
          nTotalHeight, nRows, VerticalConstraints);
        for (int i=0; i<Controls.Count; i++)
        {
          // nRows is raised above so that every control's row index lies within aRowHeights.
          int nRow = i / nColumns;
          int nCol = i % nColumns;
          int nX = BorderWidth + nCol*Spacing + getSum(aColumnWidths, nCol-1);
          int nY = BorderWidth + nRow*Spacing + getSum(aRowHeights, nRow-1);
          // The width is the column's end minus its start, so it equals the column width. For
          // example, with border 2, spacing 4 and widths [40,150], column 1 starts at 46 and is
          // 150 wide.
          int nWidth = BorderWidth + nCol*Spacing + getSum(aColumnWidths, nCol) - nX;
          int nHeight = BorderWidth + nRow*Spacing + getSum(aRowHeights, nRow) - nY;
          Controls[i].SetBounds(nX, nY, nWidth, nHeight);
        }
      }
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded (e);
      updateLayout();
    }
    protected override void OnControlRemoved(ControlEventArgs e)
    {
      base.OnControlRemoved (e);
      updateLayout();
    }

    private void FlexPanel_StyleChanged(object sender, System.EventArgs e)
    {
      this.updateLayout();
    }

    private void FlexPanel_Layout(object sender, LayoutEventArgs e)
    {
      this.updateLayout();
    }

    private void FlexPanel_Resize(object sender, System.EventArgs e)
    {
      this.updateLayout();
    }

    private void FlexPanel_RightToLeftChanged(object sender, System.EventArgs e)
    {
      this.updateLayout();
    }

    /// <summary>
    /// These defaults, one row and no fixed column count, place every control side by side in a
    /// single row.
    /// </summary>
    private int rowCount = 1;
    private int columnCount = 0;
    private int borderWidth = 0;
    private int spacing = 0;
    private string horizontalConstraints = "";
    private string verticalConstraints = "";

  }
}
