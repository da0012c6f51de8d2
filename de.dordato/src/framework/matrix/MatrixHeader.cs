/*
 * Implements a three-row header control for the matrix framework. It shows machine type, serial
 * number, current type, logo, date/time, navigation position and user through explicit Header
 * members, and keeps the licence id and current type in fields. The top, middle and bottom rows
 * each have an application control slot whose width is a percentage of the middle flex panel's
 * width, set through the AppControl properties. Colors and fonts follow change events raised by
 * MF.Services and by the message display. Clicks on the user label, navigation label and logo lead
 * into navigation features.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.framework.matrix;

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// Matrix header
  /// </summary>
  [ToolboxItem(false)]
  public partial class MatrixHeader : System.Windows.Forms.UserControl, Header, de.dordato.interfaces.NonTranslatable
  {
    #region Fields


    /// <summary>
    /// Only stored and returned by Header.MatrixLicenceId; nothing here displays it.
    /// </summary>
    private string _MatrixLicenceId = "";
    /// <summary>
    /// Raw value of Header.CurrentType; the label shows it with an extra trailing space whenever it
    /// is non-empty.
    /// </summary>
    private string _HeaderCurrentType = "";

    /// <summary>
    /// Slot widths as percentages of flexPanelHeaderMiddle's width, clamped to 0..50 by the width
    /// setters; 0 collapses the slot, and AppControl_Add turns 0 into 20.
    /// </summary>
    private int nAppControlMiddleWidth = 0;
    private int nAppControlBottomWidth = 0;
    private int nAppControlTopWidth = 0;

    #endregion


    #region Constructors


    /// <summary>
    /// Constructor.
    /// </summary>
    public MatrixHeader()
    {
      InitializeComponent();

      // All three widths start at 0, so these calls shrink the slots from their designer width of
      // 5 pixels to 0 pixels.
      SetAppControlWidth(panelAppControlTop, nAppControlTopWidth);
      SetAppControlWidth(panelAppControlMiddle, nAppControlMiddleWidth);
      SetAppControlWidth(panelAppControlBottom, nAppControlBottomWidth);

      // Later changes to design colors and fonts are pushed into this header through these
      // handlers.
      MF.Services.DesignChanged += new EventHandler(this.localServices_DesignChanged);
      MF.Services.FontsChanged += new EventHandler(this.localServices_FontsChanged);

      messageDisplayMain.MessageAppearanceChanged += new EventHandler(this.messageDisplayMain_MessageAppearanceChanged);

      // The stored type is still empty here, so this clears the designer placeholder text and
      // resets the label colors.
      HeaderCurrentTypeReset();
    }


    #endregion


    #region .NET Component Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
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

    #endregion


    #region Header Members


    /// <summary>
    /// User
    /// </summary>
    string Header.User
    {
      // The Header text members read and write the label texts directly, so the labels themselves
      // are the only storage.
      get { return labelHeaderUser.Text; }
      set { labelHeaderUser.Text = value; }
    }


    string Header.DateTime
    {
      get { return labelHeaderDateTime.Text; }
      set { labelHeaderDateTime.Text = value; }
    }


    string Header.NavigationPosition
    {
      get { return labelHeaderNavigationPosition.Text; }
      set { labelHeaderNavigationPosition.Text = value; }
    }


    string Header.MachineType
    {
      get { return labelHeaderMachineType.Text; }
      set { labelHeaderMachineType.Text = value; }
    }


    string Header.SerialNr
    {
      get { return labelHeaderSerialNr.Text; }
      set { labelHeaderSerialNr.Text = value; }
    }


    string Header.MatrixLicenceId
    {
      get{return _MatrixLicenceId;}
      set{_MatrixLicenceId = value;}
    }


    string Header.CurrentType
    {
      get { return _HeaderCurrentType; }
      set
      {
        _HeaderCurrentType = value;
        // A null value does not match the empty string and takes the else branch, so the label
        // shows a single space.
        if (_HeaderCurrentType == "")
        {
          HeaderCurrentTypeReset();
        }
        else
        {
          // Foreground and background are swapped so a non-empty type stands out against the
          // header colors.
          labelHeaderCurrentType.BackColor = MF.Services.HeaderForegroundColor;
          labelHeaderCurrentType.ForeColor = MF.Services.HeaderBackgroundColor;

          labelHeaderCurrentType.Text = _HeaderCurrentType + " ";
        }
      }
    }
    private void HeaderCurrentTypeReset()
    {
      // Color.Empty makes the label take on its parent's colors again.
      labelHeaderCurrentType.BackColor = System.Drawing.Color.Empty;
      labelHeaderCurrentType.ForeColor = System.Drawing.Color.Empty;
      labelHeaderCurrentType.Text = _HeaderCurrentType;
    }


    System.Drawing.Image Header.Logo
    {
      get { return pictureBoxLogo.Image; }
      set { pictureBoxLogo.Image = value; }
    }

    
    public de.dordato.messaging.MessageDisplay MessageDisplayMain
    {
      get { return messageDisplayMain; }
      set
      {
        // Only the field is reassigned; the control already placed in flexPanelHeaderMiddle and
        // the constructor's event subscription stay as they are.
        if (messageDisplayMain != value)
        {
          messageDisplayMain = value;
        }
      }
    }


    public int AppControlMiddleWidth
    {
      get { return nAppControlMiddleWidth; }
      set
      {
        // Clamps the input, so 80 becomes 50 and -5 becomes 0.
        int nWidthInPercent = System.Math.Max(0, System.Math.Min(50, value));
        if (nWidthInPercent != nAppControlMiddleWidth)
        {
          nAppControlMiddleWidth = nWidthInPercent;
          // The middle slot is sized through the flex panel's column constraint rather than a
          // pixel width: 30 gives "70%;" for the message display, and the second column gets the
          // rest.
          flexPanelHeaderMiddle.HorizontalConstraints = (100 - nAppControlMiddleWidth).ToString() + "%;";
          flexPanelHeaderMiddle.Invalidate();
        }
      }
    }


    public Control AppControlMiddle
    {
      get { return _AppControlMiddle; }
      set
      {
        // Passing null removes the hosted control and collapses the slot; a control is added with
        // at least 20 percent.
        if (value != null)
        {
          _AppControlMiddle = value;
          AppControl_Add(panelAppControlMiddle, value, ref nAppControlMiddleWidth);
          flexPanelHeaderMiddle.HorizontalConstraints = (100 - nAppControlMiddleWidth).ToString() + "%;";
          flexPanelHeaderMiddle.Invalidate();
        }
        else
        {
          AppControl_Remove(panelAppControlMiddle);
          _AppControlMiddle = null;
        }
      }
    }
    private Control _AppControlMiddle;


    public Control AppControlBottom
    {
      get { return _AppControlBottom; }
      set
      {
        if (value != null)
        {
          _AppControlBottom = value;
          AppControl_Add(panelAppControlBottom, value, ref nAppControlBottomWidth);
        }
        else
        {
          AppControl_Remove(panelAppControlBottom);
          _AppControlBottom = null;
        }
      }
    }
    private Control _AppControlBottom;

    public int AppControlBottomWidth
    {
      get { return nAppControlBottomWidth; }
      set
      {
        // The top and bottom slots get a pixel width from SetAppControlWidth, unlike the middle
        // slot.
        int nWidthInPercent = System.Math.Max(0, System.Math.Min(50, value));
        if (nWidthInPercent != nAppControlBottomWidth)
        {
          nAppControlBottomWidth = nWidthInPercent;
          SetAppControlWidth(panelAppControlBottom, nWidthInPercent);
        }
      }
    }


    public Control AppControlTop
    {
      get { return _AppControlTop; }
      set
      {
        if (value != null)
        {
          _AppControlTop = value;
          AppControl_Add(panelAppControlTop, value, ref nAppControlTopWidth);
        }
        else
        {
          AppControl_Remove(panelAppControlTop);
          _AppControlTop = null;
        }
      }
    }
    private Control _AppControlTop;


    public int AppControlTopWidth
    {
      get { return nAppControlTopWidth; }
      set
      {
        int nWidthInPercent = System.Math.Max(0, System.Math.Min(50, value));
        if (nWidthInPercent != nAppControlTopWidth)
        {
          nAppControlTopWidth = nWidthInPercent;
          SetAppControlWidth(panelAppControlTop, nWidthInPercent);
        }
      }
    }


    #endregion


    #region Methods


    /// <summary>
    /// Gives a 0 width the default of 20 percent through the ref argument, so the caller's field is
    /// updated, then puts the control in the panel in place of any earlier one.
    /// </summary>
    private void AppControl_Add(Panel panel, Control control, ref int nWidth)
    {
      if (nWidth == 0)
      {
        nWidth = 20;
      }
      SetAppControlWidth(panel, nWidth);

      // remove the old panel
      if (panel.Controls.Count > 0)
      {
        // Each slot holds one control, so the child at index 0 is the one being replaced.
        panel.Controls.RemoveAt(0);
      }
      panel.Controls.Add(control);
      control.Dock = DockStyle.Fill;
      control.Location = new Point(0, 0);
    }


    private void AppControl_Remove(Panel panel)
    {
      // Resets the pixel width only; the stored percentage keeps its value, so the next
      // AppControl_Add reapplies it.
      SetAppControlWidth(panel, 0);
      // remove the old panel
      if (panel.Controls.Count > 0)
      {
        panel.Controls.RemoveAt(0);
      }
    }


    private void SetAppControlWidth(Panel panel, int nWidthInPercent)
    {
      // Every slot is scaled against the middle flex panel's width; at 616 pixels and 20 percent,
      // integer math gives 616*20/100 = 123 pixels.
      int nMaxWidth = flexPanelHeaderMiddle.Size.Width;
      panel.Width = nMaxWidth * nWidthInPercent / 100;
    }


    private void localServices_DesignChanged(object sender, EventArgs e)
    {
      this.BackColor = MF.Services.HeaderBackgroundColor;
      this.ForeColor = MF.Services.HeaderForegroundColor;

      // The swapped colors of a shown type have to be reapplied, because they were copied from the
      // old design colors.
      if (_HeaderCurrentType != "")
      {
        labelHeaderCurrentType.BackColor = MF.Services.HeaderForegroundColor;
        labelHeaderCurrentType.ForeColor = MF.Services.HeaderBackgroundColor;
      }
    }


    private void localServices_FontsChanged(object sender, EventArgs e)
    {
      this.Font = MF.Services.HeaderNormalFont;
      // Title labels get the title font; other children keep inheriting the header's normal font.
      labelHeaderMachineType.Font = MF.Services.HeaderTitleFont;
      labelHeaderSerialNr.Font = MF.Services.HeaderTitleFont;
      labelHeaderCurrentType.Font = MF.Services.HeaderTitleFont;
      messageDisplayMain.Font = MF.Services.MessageDisplayFont;
    }


    private void panelHeaderTop_Resize(object sender, EventArgs e)
    {
      try
      {
        // Keeps the logo's aspect ratio at the row height: a 64x38 image in a 19-pixel row gives
        // 19*64/38 = 32 pixels. Any exception, such as from a missing image, leaves the width
        // unchanged.
        Size size = pictureBoxLogo.Image.Size;
        pictureBoxLogo.Width = panelHeaderTop.Height * size.Width / size.Height;
      }
      catch (System.Exception)
      {
      }
    }


    private void messageDisplayMain_MessageAppearanceChanged(object sender, System.EventArgs e)
    {
      // Same swap as in Header.CurrentType, but using the colors of the message currently shown.
      if (_HeaderCurrentType != "")
      {
        labelHeaderCurrentType.BackColor = messageDisplayMain.CurrentMessageAppearance.HeaderForeColor;
        labelHeaderCurrentType.ForeColor = messageDisplayMain.CurrentMessageAppearance.HeaderBackColor;
      }
    }


    private void labelHeaderUser_Click(object sender, System.EventArgs e)
    {
      try
      {
        // The log-on submenu opens only if the task bar is enabled and neither the node nor any
        // ancestor has Enabled set to "false". Any exception is swallowed.
        de.dordato.winforms.NavNode navNode = MF.Services.NavigationController.GetNavNodeByNavId("UserLogOn");

        de.dordato.winforms.NavNode currentNode = navNode;
        bool noAccess = !MF.Services.MatrixTaskBar.Enabled;
        while (currentNode != null)
        {
          if (currentNode.GetProperty("Enabled") == "false")
          {
            noAccess = true;
          }
          currentNode = currentNode.ParentNode;
        }

        if (!noAccess)
        {
          MF.Services.MatrixTaskBar.ShowSubMenu(navNode);
        }
      }
      catch
      {
      }
    }


    private void labelHeaderNavigationPosition_Click(object sender, System.EventArgs e)
    {
      // The label is passed as the sender, with the controller's current node as the starting
      // point for navigating up.
      MatrixTaskBar.PopupFunctionNavigateUp(labelHeaderNavigationPosition, 
        new de.dordato.winforms.NavNodeEventArgs(MF.Services.NavigationController.CurrentNode));
    }


    private void pictureBoxLogo_MouseClick(object sender, MouseEventArgs e)
    {
      // Only a right click on the logo opens the navigation diagnostics.
      if (e.Button == MouseButtons.Right)
      {
        MF.Services.ShowNavigationDiagnostics();
      }
    }


    #endregion
  }
}
