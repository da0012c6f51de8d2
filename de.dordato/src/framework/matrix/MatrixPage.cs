using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// Page that supports the auto scaling of all child controls. The MatrixClient
  /// uses this control for the content panel.
  /// </summary>
  [
    ProvideProperty("AutoScale", typeof(Control)),
    ToolboxItem(false)
  ]
  public class MatrixPage : UserControl, IExtenderProvider
  {
    #region Private members
    /// <summary>
    /// Indicates that we are in the construction of this page. 
    /// This is important to get the correct size in OnCreateControl for auto scaling of controls.
    /// </summary>
    private bool bConstructionInProgress = true;

    /// <summary>
    /// Original size of this control
    /// </summary>
    private Size originalSize = Size.Empty;

    /// <summary>
    /// HashTable for holding all controls and their original size.
    /// </summary>
    private Hashtable htOriginalControlBounds = new Hashtable();

    /// <summary>
    /// ArrayList for holding all contols that shall not be auto scaled.
    /// </summary>
    private ArrayList alNonAutoScaleControls = new ArrayList();

    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    #endregion


    #region C'tors/Dtors

    /// <summary>
    /// Standard c'tor
    /// </summary>
    public MatrixPage()
    {
      InitializeComponent();
      // Size changes made during InitializeComponent must not be taken as the original size. Only
      // size changes after this point count.
      bConstructionInProgress = false;
    }

    #endregion 
    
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


    #region Private methods

    /// <summary>
    /// Gets called when the control and all child controls are fully initialized.
    /// Now we are able to get the prefered original size for correct scaling in OnSizeChanged.
    /// </summary>
    protected override void OnCreateControl()
    {
      if (!this.DesignMode)
      {          
        // The original size is captured only once, by whichever comes first: this method or
        // OnSizeChanged. All later scaling is relative to it.
        if (!bConstructionInProgress &&
             originalSize == Size.Empty)
        {
          originalSize = this.Size;
        }
      }
      
      base.OnCreateControl ();
    }
  
    /// <summary>
    /// Adds the control, if it is auto scalable, to 
    /// the htOriginalControlBounds-Hashtable.
    /// </summary>
    /// <param name="control">Control that shall be added to the hashtable.</param>
    private void AddControlToHashtable(Control control)
    {
      if (IsAutoScalableType (control))
      {
        // The bounds are recorded when the control is added. Re-adding a control overwrites its
        // entry. A later change to its anchor or dock is not re-evaluated.
        htOriginalControlBounds[control] = control.Bounds;
      }
    }


    /// <summary>
    /// Removes the control from the htOriginalControlBounds-Hashtable.
    /// </summary>
    /// <param name="control">Control to remove from the hashtable.</param>
    private void RemoveControlFromHashtable(Control control)
    {
      if (htOriginalControlBounds.ContainsKey(control))
      {
        htOriginalControlBounds.Remove(control);
      }
    }
    #endregion

    #region Public methods

    #region Controls support
    /// <summary>
    /// Gets called when a new control is added to this page. We have to note all auto scalable 
    /// controls inside this page to be able to resize it dynamically at runtime.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);
      if (!this.DesignMode)
      {
        AddControlToHashtable(e.Control);
        // OnControlAdded is raised only for direct children, so nested controls that already exist
        // are registered here. Controls added to a child afterwards are not tracked.
        Control[] allChildControls = WinFormUtils.GetAllControls(e.Control);
        foreach (Control childControl in allChildControls)
        {
          AddControlToHashtable(childControl);
        }

      }
    }

    /// <summary>
    /// Gets called when a control is removed from this page.
    /// </summary>
    protected override void OnControlRemoved(ControlEventArgs e)
    {
      base.OnControlRemoved (e);

      if (!this.DesignMode)
      {
        RemoveControlFromHashtable(e.Control);
        // Nested controls are dropped along with their container, so no bounds are kept for
        // controls that have left the page.
        Control[] allChildControls = WinFormUtils.GetAllControls(e.Control);
        foreach (Control childControl in allChildControls)
        {
          RemoveControlFromHashtable(childControl);
        }
      }
    }

    /// <summary>
    /// This event gets called when this control is resized. Then we are able to
    /// adjust all auto scalable child controls.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged (e);

      if (!bConstructionInProgress &&
          originalSize == Size.Empty)
      {
        originalSize = this.Size;
      }

      // The positive-size check prevents a division by zero before the original size is known.
      if (!this.DesignMode &&
          originalSize.Width > 0 &&
          originalSize.Height > 0)
      {
        foreach (Control control in htOriginalControlBounds.Keys)
        {
          if (! alNonAutoScaleControls.Contains(control))
          {
            Rectangle originalConrolBounds = (Rectangle) htOriginalControlBounds[control];
            Rectangle newControlBounds = new Rectangle();;

            // Each resize scales from the recorded bounds, not the current ones, so truncation
            // errors do not build up. Multiplying before dividing keeps integer precision. For
            // example, X = 101 with the width going from 400 to 600 gives 60600 / 400 = 151.
            newControlBounds.X = originalConrolBounds.X * Size.Width/originalSize.Width;
            newControlBounds.Width= originalConrolBounds.Width * Size.Width/originalSize.Width;
            newControlBounds.Y = originalConrolBounds.Y * Size.Height/originalSize.Height;
            newControlBounds.Height= originalConrolBounds.Height * Size.Height/originalSize.Height;

            control.Bounds = newControlBounds;
          }
        }
      }
    }
    #endregion

    #region IExtenderProvider implementation

    /// <summary>
    /// Gets the Auto Scale Property
    /// </summary>
    /// <param name="control">Control, wich Auto scale property we want to get</param>
    /// <returns>Returns whether auto scale is set to true or false.</returns>
    public bool GetAutoScale(Control control)
    {
      // Any control that was never set to false reports true.
      return (! alNonAutoScaleControls.Contains(control));
    }

    /// <summary>
    /// Sets the auto scale property for the specified control.
    /// </summary>
    /// <param name="control">Control to set the property for.</param>
    /// <param name="value">Set auto scale on to on/off (false).</param>
    public void SetAutoScale(Control control, bool value)
    {
      // The opt-out list is kept free of duplicates. A control that is set to false keeps whatever
      // bounds it last had.
      if (value &&
          alNonAutoScaleControls.Contains(control))
      {
        alNonAutoScaleControls.Remove(control);
      }
      else if (!value &&
               ! alNonAutoScaleControls.Contains(control))
      {
        alNonAutoScaleControls.Add(control);
      }
    }


    /// <summary>
    /// Can extend function 
    /// </summary>
    /// <param name="extendee">Extendee control</param>
    /// <returns>Returns whether or not we can extend this control</returns>
    bool IExtenderProvider.CanExtend(Object extendee)
    {
      // TabPages are excluded here, as they are in IsAutoScalableType.
      if (extendee is TabPage)
      {
        return false;
      }
      else if (extendee is Control)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    #endregion    
    
    #endregion

    #region Private methods

    /// <summary>
    /// Determines whether a control is auto scalabale or not.
    /// </summary>
    /// <param name="control">The control that shall be checked.</param>
    /// <returns>True if control is auto scalable.</returns>
    private bool IsAutoScalableType(Control control)
    {
      if (control != null)
      {
        if (control is TabPage)
        {
          return false;
        }

        Control currentControl = control;
        
        while (true)
        {

          // The control and each of its ancestors below this page must use the default Top|Left
          // anchor and no Dock. Otherwise it is left to its own layout.
          if (currentControl.Anchor != (AnchorStyles.Top | AnchorStyles.Left))
          {
            return false;
          }
          else if (currentControl.Dock != DockStyle.None)
          {
            return false;
          }

          currentControl = currentControl.Parent;

          // The walk stops at this page, so the page's own anchor and dock are never checked.
          if (currentControl == null || this == currentControl)
          {
            break;
          }
          else
          {
            // Anything inside a FlexPanel is left out of scaling.
            if (currentControl is FlexPanel)
            {
              return false;
            }
          }
        }
        return true;
      }
      else return false;
    }
    
    #endregion
    
    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.Name = "MatrixPage";
    }

    #endregion

  }
}
