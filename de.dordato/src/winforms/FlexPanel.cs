/*
 * Arranges the panel's child controls in a grid of rows and columns, in the order of the Controls
 * collection, and can let the user drag column and row separators to resize them. Setting a layout
 * property calls PerformInit, which runs the nested FlexPanelLayoutEngine through OnLayout unless
 * a BeginInit/EndInit pair is open. The engine splits the client size by the constraint strings
 * and hides leading columns or rows. It then records separator positions and cell rectangles on
 * the panel and moves each control into its cell. The mouse handlers pick the separator under the
 * pointer, and a 50 ms timer started on mouse down feeds pointer movement into ChangeColumnWidth
 * or ChangeRowHeight, which store sizes that later layouts reuse, while OnPaint draws a 3D border
 * around each stored cell rectangle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.util;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Layout;

namespace de.dordato.winforms
{
  /// <summary>
  /// Summary description for FlexPanel.
  /// </summary>
  [ToolboxBitmap(typeof(FlexPanel))]
  public class FlexPanel : System.Windows.Forms.Panel, ISupportInitialize
  {
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// True between BeginInit and EndInit; while it is set, PerformInit does nothing, so a batch of
    /// property sets during initialisation causes one layout at EndInit.
    /// </summary>
    private bool initializing = false;
    /// <summary>
    /// Defaults to one row; zero lets the layout engine derive the row count from ColumnCount and
    /// the number of controls.
    /// </summary>
    private int rowCount = 1;
    /// <summary>
    /// Zero means the layout engine derives the column count, e.g. RowCount 2 with 5 controls gives
    /// (5-1)/2+1 = 3 columns.
    /// </summary>
    private int columnCount = 0;
    private Border3DStyle _Border3DStyle = Border3DStyle.Flat;
    private int borderWidth = 0;
    private int spacing = 0;
    private string horizontalConstraints = "";
    private string verticalConstraints = "";
    private bool bDragColumnsWidth = false;
    private bool bDragRowsHeight = false;
    private bool bFixFirstColumn = false;
    /// <summary>
    /// Number of leading columns hidden by giving them zero width; the layout engine clamps it to
    /// the column count and writes the clamped value back here.
    /// </summary>
    private int nHideColumns = 0;
    private bool bFixFirstRow = false;
    private int nHideRows = 0;

    /// <summary>
    /// Only the ControlsClear/Add/AddRange/Remove wrappers lock on this object, so direct use of
    /// Controls does not take the lock.
    /// </summary>
    public readonly object ControlsSyncRoot = new object();
    private FlexPanelLayoutEngine _FlexPanelLayoutEngine = null;
    /// <summary>
    /// Cell rectangles rebuilt by each layout, one per control in Controls order and 2 pixels
    /// larger than the control on every side; OnPaint draws borders along them, and both places
    /// hold lock(Cells).
    /// </summary>
    private readonly System.Collections.Generic.List<Rectangle> Cells = new System.Collections.Generic.List<Rectangle>();
    /// <summary>
    /// Pixel position of each column's right edge, used by OnMouseMove for hit testing; hidden
    /// columns hold 0, and the array is only filled while DragColumnsWidth is on.
    /// </summary>
    private int[] naColumnSeparator = new int[0]; // own width separators the column
    /// <summary>
    /// Widths kept across layouts while dragging is enabled; after a manual drag they replace the
    /// widths parsed from HorizontalConstraints. They are stored before hidden columns are zeroed,
    /// so a hidden column keeps its width here.
    /// </summary>
    private int[] naWidths = new int[0];
    /// <summary>
    /// One flag per column, cleared on every layout and then set for the columns hidden by
    /// HideColumns.
    /// </summary>
    private bool[] baHideColumns = new bool[0];
    private int nColumnSeparatorIdx = -1; // index of column separator, under mouse (= next index)
    private int[] naRowSeparator = new int[0]; // own width separators the column
    private int[] naHeights = new int[0];
    private bool[] baHideRows = new bool[0];
    private int nRowSeparatorIdx = -1; // index of column row, under mouse (= next index)
    /// <summary>
    /// Previous and current pointer positions in client coordinates; their difference is the delta
    /// passed to ChangeColumnWidth or ChangeRowHeight on each timer tick.
    /// </summary>
    private Point pointMousePosOld = new Point(0, 0);
    private Point pointMousePos = new Point(0, 0);
    /// <summary>
    /// Set by OnMouseDown; lets OnMouseMove restart the timer when a separator is found while the
    /// button is held.
    /// </summary>
    private bool bMouseDown = false;
    /// <summary>
    /// Set by a drag that changed a size; while it is true, layouts reuse the stored widths and
    /// heights and keep the not-visible counts computed from them instead of reparsing the
    /// constraints. ResetLayout clears it.
    /// </summary>
    private bool bWidthOrHeightManuallyModified = false;
    /// <summary>
    /// Polls the pointer while a drag is active; mouse down enables it, and mouse up or its own
    /// tick disables it once the left button is released.
    /// </summary>
    private Timer timerModifyColumnWidth = new Timer();
    /// <summary>
    /// Count of zero-sized columns; each one removes one spacing from the width handed out to the
    /// columns.
    /// </summary>
    private int nNotVisibleColumns = 0;
    private int nNotVisibleRows = 0;

    /// <summary>
    /// construct and initialize
    /// </summary>
    public FlexPanel()
    {
      // OnPaint fills the background itself, and ResizeRedraw repaints the whole panel on resize
      // so the cell borders are redrawn at their new places.
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      // The timer stays off until a mouse-down starts a drag.
      timerModifyColumnWidth.Enabled = false;
      timerModifyColumnWidth.Interval = 50;  // in ms
      timerModifyColumnWidth.Tick += new EventHandler(timerModifyColumnWidth_Tick);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.Size = new System.Drawing.Size(152, 72);
    }

    #region ISupportInitialize-/Exit-Stuff

    /// <summary>
    /// for internal use only
    /// </summary>
    private void PerformInit()
    {
      // Skipped between BeginInit and EndInit; EndInit clears the flag and then calls back here.
      if (initializing)
        return;
      // Any exception from the layout is swallowed, and ResumeLayout still runs so the suspend
      // count stays balanced.
      try {
        SuspendLayout();
        OnLayout(new LayoutEventArgs(this, null));
      } catch (Exception) {

      } finally {
        // ResumeLayout without an argument also performs any layout that was requested while
        // layout was suspended.
        ResumeLayout();
      }
    }

    /// <summary>
    /// see ISupportInitalize
    /// </summary>
    public void BeginInit()
    {
      initializing = true;
    }

    /// <summary>
    /// see ISupportInitalize
    /// </summary>
    public void EndInit()
    {
      initializing = false;
      // Performs the single layout that was held back while initializing was true.
      PerformInit();
    }

    #endregion

    #region Percolate Relevant Properties To Container

    /// <summary>
    /// Set number of rows
    /// </summary>
    [Description("The number of rows on the panel.")]
    public int RowCount
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return rowCount; }
      // Lays out again on every assignment, even when the value is unchanged.
      set { rowCount = value; PerformInit(); }
    }

    /// <summary>
    /// Set number of columns
    /// </summary>
    [Description("The number of columns on the panel.")]
    public int ColumnCount
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return columnCount; }
      set { columnCount = value; PerformInit(); }
    }

    /// <summary>
    /// 3D Borderstyle of sub-areas (panels)
    /// </summary>
    [Category("Appearance"), DefaultValue(typeof(Border3DStyle), "Flat"),
     Description("3D Borderstyle for subpanels. BorderWidth and Spacing must be big enough.")]
    public Border3DStyle Border3DStyle
    {
      get { return _Border3DStyle; }
      // Only the border painting depends on this style, so a repaint is enough and no layout runs.
      set { if (_Border3DStyle != value) { _Border3DStyle = value; Invalidate(); } }
    }

    /// <summary>
    /// Set width of border
    /// </summary>
    [Description("The width of the outer border in pixels.")]
    public int BorderWidth
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return borderWidth; }
      set { borderWidth = value; PerformInit(); }
    }

    /// <summary>
    /// Set width of border between cells
    /// </summary>
    [Description("The space between sub-areas in pixels.")]
    public int Spacing
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return spacing; }
      set { spacing = value; PerformInit(); }
    }

    /// <summary>
    /// Set horizontal sizing constraints
    /// </summary>
    [Description("Sizing constraints of sub-areas; zero or more absolute or relative (% appendix) size values separated by semicolons.")]
    public string HorizontalConstraints
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return horizontalConstraints; }
      // Layout runs only on an actual change; the layout engine derives the not-visible count from
      // this string unless widths were dragged.
      set { if (value != horizontalConstraints) { horizontalConstraints = value; PerformInit(); } }
    }

    /// <summary>
    /// Set vertical sizing constraints
    /// </summary>
    [Description("Sizing constraints of sub-areas; zero or more absolute or relative (% appendix) size values separated by semicolons.")]
    public string VerticalConstraints
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return verticalConstraints; }
      set { if (value != verticalConstraints) { verticalConstraints = value; PerformInit(); } }
    }

    [Description("Enables or disables dragging of columns width."), DefaultValue(false)]
    public bool DragColumnsWidth
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return bDragColumnsWidth; }
      // Turning dragging on makes the next layout capture the parsed widths into naWidths and fill
      // the separator positions used for hit testing.
      set { if (bDragColumnsWidth != value) { bDragColumnsWidth = value; PerformInit(); } }
    }

    [Description("Enables or disables dragging of rows height"), DefaultValue(false)]
    public bool DragRowsHeight
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return bDragRowsHeight; }
      set { if (bDragRowsHeight != value) { bDragRowsHeight = value; PerformInit(); } }
    }

    [Description("If true, first column is always visible."), DefaultValue(false)]
    public bool FixFirstColumn
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return bFixFirstColumn; }
      // Read by the layout engine: when true, hiding starts at the second column, so column 0
      // stays visible.
      set { if (bFixFirstColumn != value) { bFixFirstColumn = value; PerformInit(); } }
    }

    [Description("The number of not visible columns."), DefaultValue(false)]
    public int HideColumns
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return nHideColumns; }
      set
      {
        if (nHideColumns != value)
        {
          nHideColumns = value;
          // Negative counts are stored as 0; counts above the number of columns are clamped later
          // by the layout engine.
          if (nHideColumns < 0) { nHideColumns = 0; }
          PerformInit();
        }
      }
    }

    [Description("If true, first row is always visible."), DefaultValue(false)]
    public bool FixFirstRow
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return bFixFirstRow; }
      set { if (bFixFirstRow != value) { bFixFirstRow = value; PerformInit(); } }
    }

    [Description("The number of not visible rows."), DefaultValue(false)]
    public int HideRows
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return nHideRows; }
      set
      {
        if (nHideRows != value)
        {
          nHideRows = value;
          // Negative counts become 0; the layout engine clamps counts above the row count and
          // leaves the first row visible if FixFirstRow is set.
          if (nHideRows < 0) { nHideRows = 0; }
          PerformInit();
        }
      }
    }
    #endregion


    /// <summary>
    /// discards manual sizing and hidden columns/rows and lays out again
    /// </summary>
    public void ResetLayout()
    {
      // Clearing the flag makes the next layout take widths and heights from the constraint
      // strings again and recount zero entries; the layout is run directly, so it also runs
      // between BeginInit and EndInit.
      bWidthOrHeightManuallyModified = false;
      nHideColumns = 0;
      nHideRows = 0;
      OnLayout(new LayoutEventArgs(this, null));
    }

    /// <summary>
    /// returns the sum of first nIndex elements
    /// </summary>
    private int getSum(int[] nArray, int nIndex)
    {
      // Sums elements 0..nIndex inclusive, so nIndex -1 gives 0; the layout engine uses it for a
      // cell's left edge (column-1) and right edge (column), e.g. widths {50,60,70} give 50 and
      // 110 for column 1.
      int nSum = 0;
      for (int i = 0; i <= nIndex; i++)
        nSum += nArray[i];
      return nSum;
    }
    /// <summary>
    /// returns the sum of the number of spacings for the corresponding width array element
    /// </summary>
    private int getSpacingSum(int[] nArray, int nIndex)
    {
      // Adds one Spacing for each element before nIndex whose width is positive, so a hidden
      // zero-width column adds no gap; with {50,0,70}, Spacing 4 and nIndex 2 the result is 4, not
      // 8.
      int nSum = 0;
      for (int i = 1; i <= nIndex; i++)
        if (nArray[i - 1] > 0)
          nSum += Spacing;
      return nSum;
    }

    /// <summary>
    /// called from mouse move or timer event relevant to column separator under mouse
    /// </summary>
    public int ChangeColumnWidth(int nColumnIndex, int nDeltaX, int nColumnMinWidth)
    {
      // An index out of range returns 0 and changes nothing; with dragging off, the stored width
      // is returned unchanged.
      if ((nColumnIndex >= 0) && (nColumnIndex < naWidths.Length))
      {
        if (bDragColumnsWidth)
        {
          int nTmpWidth = naWidths[nColumnIndex];
          // The width is clamped at the minimum: width 50, delta -45 and minimum 10 give 10, not
          // 5. Only this column's entry changes, so the total width grows or shrinks by the delta.
          if ((naWidths[nColumnIndex] + nDeltaX) >= nColumnMinWidth)
            naWidths[nColumnIndex] += nDeltaX;
          else
            naWidths[nColumnIndex] = nColumnMinWidth;
          if (nTmpWidth != naWidths[nColumnIndex])
          {
            // A relayout runs only when the width really changed; setting the flag makes the
            // layout engine use naWidths, and the zero count taken from them, from now on.
            nNotVisibleColumns = GetNotVisibleColumnOrRowCount(naWidths);
            bWidthOrHeightManuallyModified = true;
            OnLayout(new LayoutEventArgs(this, null));
          }
        }
        return naWidths[nColumnIndex];
      }
      return 0;
    }

    public int[] GetColumnWidthsInPixel()
    {
      // Returns the stored array itself, so changes made by the caller affect later layouts while
      // the manual flag is set.
      return naWidths;
    }

    /// <summary>
    /// called from mouse move or timer event relevant to row separator under mouse 
    /// </summary>
    public int ChangeRowHeight(int nRowIndex, int nDeltaY, int nRowMinHeight)
    {
      // Same scheme as ChangeColumnWidth, applied to naHeights and the row drag flag.
      if ((nRowIndex >= 0) && (nRowIndex < naHeights.Length))
      {
        if (bDragRowsHeight)
        {
          int nTmpHeight = naHeights[nRowIndex];
          if ((naHeights[nRowIndex] + nDeltaY) >= nRowMinHeight)
            naHeights[nRowIndex] += nDeltaY;
          else
            naHeights[nRowIndex] = nRowMinHeight;
          if (nTmpHeight != naHeights[nRowIndex])
          {
            nNotVisibleRows = GetNotVisibleColumnOrRowCount(naHeights);
            bWidthOrHeightManuallyModified = true;
            OnLayout(new LayoutEventArgs(this, null));
          }
        }
        return naHeights[nRowIndex];
      }
      return 0;
    }



    /// <summary>
    /// This method clears all controls in a thread safe environment
    /// </summary>    
    public void ControlsClear()
    {
      // The lock only serializes callers of these four wrappers against each other.
      lock (ControlsSyncRoot)
        this.Controls.Clear();
    }

    /// <summary>
    /// This method add a control in a thread safe environment
    /// </summary>        
    public void ControlsAdd(Control c)
    {
      lock (ControlsSyncRoot)
        this.Controls.Add(c);
    }

    /// <summary>
    /// This method add a range of controls in a thread safe environment
    /// </summary>        
    public void ControlsAddRange(Control[] ac)
    {
      lock (ControlsSyncRoot)
        this.Controls.AddRange(ac);
    }

    /// <summary>
    /// This method removes a control in a thread safe environment
    /// </summary>    
    public void ControlsRemove(Control c)
    {
      lock (ControlsSyncRoot)
        this.Controls.Remove(c);
    }


    /// <summary>
    /// layout engine wrapper
    /// </summary>
    override public LayoutEngine LayoutEngine
    {
      get
      {
        // Created on first access and then reused for every layout of this panel.
        if (_FlexPanelLayoutEngine == null) // Layout engine must be singleten cause of performance
          _FlexPanelLayoutEngine = new FlexPanelLayoutEngine();
        return _FlexPanelLayoutEngine;
      }
    }

    private int GetNotVisibleColumnOrRowCount(string sConstraints)
    {
      // Counts constraint tokens whose value is zero. A % token counts when its number is 0, empty
      // or unparsable, so '0%', '%' and 'x%' all count. An absolute token counts only when it
      // parses as 0, and unparsable ones are ignored, e.g. '100;0;50%;0%' gives 2.
      string[] saConstraints = Parsing.getStringsFromTokenString(sConstraints.Trim(), ';');
      int nWidth;
      int nHideFields = 0;

      foreach (string sConstraint in saConstraints)
        if (sConstraint.EndsWith("%"))
        {
          float fPercentVal = 0;
          string s1 = sConstraint.Substring(0, sConstraint.Length - 1);
          if (s1.Trim().Length > 0)
          {
            // Parsed with the invariant culture, so a fractional percentage must use '.' as its
            // decimal separator.
            try { fPercentVal = float.Parse(s1, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo); }
            catch { }
          }
          if (fPercentVal == 0.0)
            nHideFields++;
        }
        else if (sConstraint != "")
        {
          try
          {
            nWidth = int.Parse(sConstraint);
            if (nWidth == 0)
              nHideFields++;
          }
          catch { }
        }
      return (nHideFields);
    }

    private int GetNotVisibleColumnOrRowCount(int[] naWidthsOrHeights)
    {
      // Counts zero entries; used after a drag, when the stored widths or heights stand in for the
      // constraint strings.
      int nHideFields = 0;
      for (int i = 0; i < naWidthsOrHeights.Length; i++)
        if (naWidthsOrHeights[i] == 0)
          nHideFields++;
      return (nHideFields);
    }

    // Events


    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Hit testing runs only while the timer is off, so once a drag runs, the separator found
      // before the button went down stays the one being moved.
      if ((bDragColumnsWidth == true) || (bDragRowsHeight == true))
      {
        // increase only when timer is off, since actualization is done via timer function
        if (timerModifyColumnWidth.Enabled == false)
          // calc column width only when timer is off
        {
          // Positions are recorded here as well, so the first timer tick measures its delta from
          // the last hover point.
          pointMousePosOld = pointMousePos;
          pointMousePos.X = e.X;
          pointMousePos.Y = e.Y;
          nColumnSeparatorIdx = -1;
          nRowSeparatorIdx = -1;
          if (bDragColumnsWidth == true)
          {
            // A separator is hit when the pointer lies strictly within Spacing pixels of it, so
            // with Spacing 0 nothing is ever hit; the first match wins.
            for (int p = 0; p < naColumnSeparator.Length; p++)
              if ((e.X > (naColumnSeparator[p] - Spacing)) && (e.X < (naColumnSeparator[p] + Spacing)))
              {
                Cursor = Cursors.VSplit;
                nColumnSeparatorIdx = p;
                break;
              }
          }
          if (bDragRowsHeight == true)
          {
            // Rows are checked only if no column separator was hit, so where both meet the column
            // takes precedence.
            if (nColumnSeparatorIdx < 0)
            {
              for (int p = 0; p < naRowSeparator.Length; p++)
                if ((e.Y > (naRowSeparator[p] - Spacing)) && (e.Y < (naRowSeparator[p] + Spacing)))
                {
                  Cursor = Cursors.HSplit;
                  nRowSeparatorIdx = p;
                  break;
                }
            }
          }
          // With no separator under the pointer the arrow cursor returns; otherwise the timer is
          // restarted if the button is already held.
          if ((nColumnSeparatorIdx < 0) && (nRowSeparatorIdx < 0))
          {
            Cursor = Cursors.Arrow;
          }
          else
          {
            // column-/rowIdx found
            // turn on timer if left button is down
            if (bMouseDown == true)
              timerModifyColumnWidth.Enabled = true;
          }
        }
      }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      // Leaving the panel always restores the arrow cursor, even in the middle of a drag.
      Cursor = Cursors.Arrow;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if ((bDragColumnsWidth == true) || (bDragRowsHeight == true))
      {
        // The timer starts on any press, even away from a separator; its ticks then only track the
        // pointer, because both separator indexes are -1.
        bMouseDown = true;
        timerModifyColumnWidth.Enabled = true;
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if ((bDragColumnsWidth == true) || (bDragRowsHeight == true))
      {
        // Ends the drag; the separator indexes stay set until the next mouse move recomputes them.
        bMouseDown = false;
        timerModifyColumnWidth.Enabled = false;
      }
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      using (Brush backgroundBrush = new SolidBrush(BackColor))
      {
        e.Graphics.FillRectangle(backgroundBrush, ClientRectangle);
      }
      base.OnPaint(e);
      // Borders are drawn only for non-flat styles, on the cell rectangles that reach 2 pixels
      // beyond each control, under the same lock the layout engine holds while it rebuilds them.
      if (Border3DStyle != Border3DStyle.Flat)
        lock (Cells)
          foreach (Rectangle r in Cells)
            FlexControlPaint.DrawBorder3D(e.Graphics, r, BackColor, Border3DStyle);
    }

    /// <summary>
    /// Timer function
    /// - resize column width
    /// </summary>
    private void timerModifyColumnWidth_Tick(object sender, EventArgs e)
    {
      // Runs only while exactly the left button is pressed; any other button state ends the drag
      // and stops the timer.
      if (Control.MouseButtons == MouseButtons.Left)
      {
        pointMousePosOld = pointMousePos;
        // Reads the pointer directly, so the separator follows the mouse even when no mouse-move
        // event arrives; the delta is the movement since the previous tick.
        pointMousePos = this.PointToClient(Control.MousePosition);
        // A column drag wins over a row drag, and both use a 10-pixel minimum size.
        if (nColumnSeparatorIdx >= 0)
        {
          int nDeltaX = pointMousePos.X - pointMousePosOld.X;
          if (nDeltaX != 0)
            ChangeColumnWidth(nColumnSeparatorIdx, nDeltaX, 10);
        }
        else if (nRowSeparatorIdx >= 0)
        {
          int nDeltaY = pointMousePos.Y - pointMousePosOld.Y;
          if (nDeltaY != 0)
            ChangeRowHeight(nRowSeparatorIdx, nDeltaY, 10);
        }
      }
      else
      {
        bMouseDown = false;
        timerModifyColumnWidth.Enabled = false;
      }
    }


    // - - - - - - - - - - - - - - - - - - - L A Y O U T   E N G I N E - - - - - - - - - - - - - - - - - - - - 

    public class FlexPanelLayoutEngine : LayoutEngine
    {
      public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
      {
        // Works only on FlexPanel containers; any other container gets a message box.
        FlexPanel panel = container as FlexPanel;
        if (panel != null)
        {
          // With no children nothing is computed, so Cells, the separator positions and the stored
          // widths keep their previous values.
          if (panel.Controls.Count > 0) // you have to check this one - otherwise you get division by zero exceptions
          {
            try
            {
              // Computing cell array size
              int ncols = panel.ColumnCount;
              // A zero ColumnCount is derived from RowCount, e.g. RowCount 2 and 5 controls give
              // (5-1)/2+1 = 3 columns; if both counts are zero, a single column is used.
              if (ncols == 0)
              {
                if (panel.RowCount == 0)
                  ncols = 1;
                else
                  ncols = (panel.Controls.Count - 1) / panel.RowCount + 1;
              }

              int nrows = panel.RowCount;
              // A zero RowCount is derived: all controls go into one column if ColumnCount is also
              // zero, otherwise there are enough rows for the controls in ncols columns.
              if (nrows == 0)
              {
                if (panel.ColumnCount == 0)
                  nrows = panel.Controls.Count;
                else
                  nrows = (panel.Controls.Count - 1) / ncols + 1;
              }
              // Rows are added when the grid is too small: ColumnCount 3 with the default RowCount
              // 1 and 7 controls gives (7-1)/3+1 = 3 rows.
              if (nrows * ncols < panel.Controls.Count)
                nrows = (panel.Controls.Count - 1) / ncols + 1;

              // Split width and height into pieces              
              if (!panel.bWidthOrHeightManuallyModified)
                panel.nNotVisibleColumns = panel.GetNotVisibleColumnOrRowCount(panel.HorizontalConstraints);

              // The available width is the panel width minus both borders and one spacing per gap
              // between visible columns: width 200, border 2, 3 columns, none hidden and spacing 4
              // give 200-4-8 = 188.
              int nWidthDisplay = panel.Width - 2 * panel.BorderWidth - (ncols - panel.nNotVisibleColumns - 1) * panel.Spacing;
              int[] nWidths = Parsing.GetFieldWidthsFromConstraints(nWidthDisplay, ncols, panel.HorizontalConstraints);

              // Once a width has been dragged, the stored widths override the widths parsed from
              // the constraints on every later layout. This lasts until ResetLayout clears the
              // flag or the column count changes.
              if (panel.bDragColumnsWidth == true)
              {
                // When the column count changed, the array is reallocated and refilled from the
                // parsed widths even if the manual flag is set.
                if (panel.bWidthOrHeightManuallyModified == false || panel.naWidths.Length != nWidths.Length)
                {
                  if (panel.naWidths.Length != nWidths.Length)
                    panel.naWidths = new int[nWidths.Length];
                  nWidths.CopyTo(panel.naWidths, 0);
                }
                else
                  panel.naWidths.CopyTo(nWidths, 0);
              }

              // Hidden flags are rebuilt from HideColumns on every layout.
              if (panel.baHideColumns.Length != ncols)
                panel.baHideColumns = new bool[ncols];
              for (int i = 0; i < panel.baHideColumns.Length; i++)
                panel.baHideColumns[i] = false;

              // hide columns
              if (panel.nHideColumns > 0)
              {
                // Hiding covers consecutive columns starting at column 0, or at column 1 with
                // FixFirstColumn: 2 hidden of 3 with the first fixed hides columns 1 and 2, and a
                // request for 5 is clamped to 2 and written back to HideColumns.
                int nFirstColumnTobeHide = 0;
                if (panel.bFixFirstColumn == true)
                  nFirstColumnTobeHide = 1;
                if (panel.nHideColumns > (ncols - nFirstColumnTobeHide))
                  panel.nHideColumns = ncols - nFirstColumnTobeHide;
                for (int p = 0; p < panel.nHideColumns; p++, nFirstColumnTobeHide++)
                {
                  panel.baHideColumns[nFirstColumnTobeHide] = true;
                  // A zero width makes getSpacingSum skip this column's gap, so the hidden column
                  // takes no space and its control gets width 0.
                  nWidths[nFirstColumnTobeHide] = 0;
                }
              }

              if (panel.bDragColumnsWidth == true)
              {
                // Each visible column's separator is the running sum of visible widths plus p
                // spacings; hidden columns get 0.
                panel.naColumnSeparator = new int[nWidths.Length];
                int naColumnSeparatorTmp = 0;
                for (int p = 0; p < panel.naColumnSeparator.Length; p++)
                  if (!panel.baHideColumns[p])
                  {
                    panel.naColumnSeparator[p] = naColumnSeparatorTmp + nWidths[p] + (p * panel.Spacing);
                    naColumnSeparatorTmp += nWidths[p];
                  }
                  else
                    panel.naColumnSeparator[p] = 0;
              }

              if (!panel.bWidthOrHeightManuallyModified)
                panel.nNotVisibleRows = panel.GetNotVisibleColumnOrRowCount(panel.VerticalConstraints);

              // Rows follow the same scheme as columns: available height, parsed heights, stored
              // heights after a drag, hidden leading rows and separator positions.
              int nHeightDisplay = panel.Height - 2 * panel.BorderWidth - (nrows - panel.nNotVisibleRows - 1) * panel.Spacing;
              int[] nHeights = Parsing.GetFieldWidthsFromConstraints(nHeightDisplay, nrows, panel.VerticalConstraints);

              if (panel.bDragRowsHeight == true)
              {
                if (panel.bWidthOrHeightManuallyModified == false || panel.naHeights.Length != nHeights.Length)
                {
                  if (panel.naHeights.Length != nHeights.Length)
                    panel.naHeights = new int[nHeights.Length];
                  nHeights.CopyTo(panel.naHeights, 0);
                }
                else
                  panel.naHeights.CopyTo(nHeights, 0);
              }

              if (panel.baHideRows.Length != nrows)
                panel.baHideRows = new bool[nrows];
              for (int i = 0; i < panel.baHideRows.Length; i++)
                panel.baHideRows[i] = false;

              if (panel.nHideRows > 0)
              {
                int nFirstRowTobeHide = 0;
                if (panel.bFixFirstRow == true)
                  nFirstRowTobeHide = 1;
                if (panel.nHideRows > (nrows - nFirstRowTobeHide))
                  panel.nHideRows = nrows - nFirstRowTobeHide;
                for (int p = 0; p < panel.nHideRows; p++, nFirstRowTobeHide++)
                {
                  panel.baHideRows[nFirstRowTobeHide] = true;
                  nHeights[nFirstRowTobeHide] = 0;
                }
              }

              if (panel.bDragRowsHeight == true)
              {
                panel.naRowSeparator = new int[nHeights.Length];
                int naRowSeparatorTmp = 0;
                for (int p = 0; p < panel.naRowSeparator.Length; p++)
                  if (!panel.baHideRows[p])
                  {
                    panel.naRowSeparator[p] = naRowSeparatorTmp + nHeights[p] + (p * panel.Spacing);
                    naRowSeparatorTmp += nHeights[p];
                  }
                  else
                    panel.naRowSeparator[p] = 0;
              }

              // Compute bounds of display cells

              lock (panel.Cells)
              {
                // Try to preserve Cells if possible
                Rectangle[] lastCells = panel.Cells.ToArray();
                // Set when the current bounds of any control differ from its new cell, so the
                // controls are moved only when something changed.
                bool needsUpdate = false;
                panel.Cells.Clear();

                for (int i = 0; i < panel.Controls.Count; i++)
                {
                  // Controls fill the grid row by row in Controls order, so index 4 with 3 columns
                  // lands in row 1, column 1.
                  int w = i / ncols;
                  int z = i % ncols;
                  int xw = panel.getSum(nWidths, z - 1);
                  int yw = panel.getSum(nWidths, z);
                  int xh = panel.getSum(nHeights, w - 1);
                  int yh = panel.getSum(nHeights, w);
                  int spacingXw = panel.getSpacingSum(nWidths, z);
                  int spacingXh = panel.getSpacingSum(nHeights, w);

                  // Computed so that the border display looks exactly like a windows border
                  // without loosing space.
                  // - x-parameter are relative to lca parent
                  // - Border3dStyleRectangle is relative to itself

                  int nX = panel.BorderWidth + spacingXw + xw;
                  // With widths {50,60,70}, spacing 4 and border 2, column 1 gives x = 2+4+50 = 56
                  // and width 2+4+110-56 = 60; the border and spacing terms cancel in the width.
                  int nWidth = panel.BorderWidth + spacingXw + yw - nX;
                  int nY = panel.BorderWidth + spacingXh + xh;
                  int nHeight = panel.BorderWidth + spacingXh + yh - nY;
                  // The stored cell is the control rectangle grown by 2 pixels per side, leaving
                  // room for the 3D border; SetBounds later shrinks it back.
                  panel.Cells.Add(new Rectangle(nX - 2, nY - 2, nWidth + 4, nHeight + 4));

                  if (panel.Controls[i].Bounds != new Rectangle(nX, nY, nWidth, nHeight))
                    needsUpdate = true;
                }
                if (needsUpdate)
                {
                  // Layout of each child is suspended while all bounds change and resumed
                  // afterwards, so the children's layouts run after every control has its new
                  // bounds.
                  for (int i = 0; i < panel.Controls.Count; i++)
                    panel.Controls[i].SuspendLayout();

                  // Position controls
                  for (int i = 0; i < panel.Controls.Count; i++)
                  {
                    Rectangle r = panel.Cells[i];
                    try
                    {
                      // Removing the 2-pixel margin again gives exactly the rectangle compared
                      // above.
                      panel.Controls[i].SetBounds(r.X + 2, r.Y + 2, r.Width - 4, r.Height - 4);
                    }
                    // when control Autosized is set this code generates an exceptions which I asume is because the control
                    // caused new bounds recalculations to start
                    catch (ArgumentException ex)
                    {
                      // A failed SetBounds is reported only while a debugger is attached;
                      // otherwise it is ignored and the loop moves on to the next control.
                      if (System.Diagnostics.Debugger.IsAttached)
                      {
                        // Builds a path from the outermost parent down to the control, each level
                        // written as Type(Name) and followed by '/', by inserting every ancestor
                        // at the front.
                        string strCurCtrlHierach = panel.Controls[i].GetType()?.ToString() + "(" + panel.Controls[i].Name + ")";
                        Control pnlActCtrl = panel.Controls[i].Parent;
                        while (pnlActCtrl != null)
                        {
                          string strActCtrlInfo = pnlActCtrl.GetType()?.ToString() + "(" + pnlActCtrl.Name + ")" + "/";
                          strCurCtrlHierach = strCurCtrlHierach.Insert(0, strActCtrlInfo);
                          pnlActCtrl = pnlActCtrl.Parent;
                        }
                        ErrorHandling.Raise(ErrorHandling.Level.Error, "FlexPanel.FlexPanel_Layout: SetBounds failed for '" +
                                                                        panel.Controls[i].GetType()?.ToString() + "'" +
                                                                        Environment.NewLine +
                                                                        "Control hierarchy:" + Environment.NewLine +
                                                                        strCurCtrlHierach + Environment.NewLine +
                                                                        "Inner Exeption:" + Environment.NewLine +
                                                                        ex.Message + Environment.NewLine +
                                                                        "Possible Reason: Autosize property is activated");
                      }
                    }
                  }

                  for (int i = 0; i < panel.Controls.Count; i++)
                    panel.Controls[i].ResumeLayout();
                }
              }
            }
            finally
            {
            }
          }
        }
        else
        {
          MessageBox.Show("FlexPanelLayoutEngine used with wrong type!");
        }
        // Returning false tells WinForms that the parent container does not need to lay out again.
        return false;
      }
    }
  }
}
