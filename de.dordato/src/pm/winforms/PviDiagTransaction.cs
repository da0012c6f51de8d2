/*
 * A diagnostics control that shows the PVI objects in a PviPmXfer's current transaction, along
 * with the transaction's state and identifier, and lets the user abort it. A 200 ms timer drives
 * the display. On each tick it fetches the object list and rebuilds the list view when the count
 * has changed; otherwise it rewrites the row texts in place. It then refreshes the state and
 * identifier fields. PviPmXfer must be assigned before the timer is switched on through
 * TimerRefreshActivated, because a tick without it throws, which switches the timer off and raises
 * the error.
 */
namespace de.dordato.pm.winforms
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// Diagnose Control for transactions (COM-Objects).<br/>
	/// </summary>
	[ToolboxBitmap(typeof(PviCom))]
	[ToolboxItem(true)]
	public class PviDiagTransaction : System.Windows.Forms.UserControl  , de.dordato.interfaces.NonTranslatable  ,ISupportInitialize
	{

    #region Members

		/// <summary>
		/// Owns the refresh timer, the translator and the resize helper, so disposing it in Dispose
		/// also stops and releases the timer.
		/// </summary>
		private System.ComponentModel.IContainer components;

    PmEdit pmEditPviObjectCnt;

    PmListView pmListViewPviObjects;

    private de.dordato.winforms.FlexBox flexBoxPviObjects;

    private de.dordato.winforms.FlexBox flexBoxTransactionState;

    PmEdit pmEditIdentifier;

    PmEdit pmEditTransactionState;

    de.dordato.winforms.FlexButton flexButtonAbortTransaction;

    private System.Windows.Forms.Timer timerRefresh;

    private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;

    private de.dordato.winforms.FlexResize flexResize;



    /// <summary>
    /// Defines how often the Initialize method is called, before calling PerformInit.
    /// </summary>
    /// <remarks>
    /// This depth is increased by each BeginInit call and decreased by each EndInit call.
    /// When this value reaches 0, the PerformInit method is called.
    /// </remarks>
    private int initializeDepth = 0;

    private PviCom pviCom = null;


    private PviPmXfer pviPmXfer = null;

    /// <summary>
    /// Row count from the last rebuild; each tick compares the new array length against it to
    /// choose between rebuilding and updating in place. It starts at 0, so an empty first result
    /// leaves the list untouched.
    /// </summary>
    private int nPviObjectCnt = 0;

		#endregion

    #region Constructors


		/// <summary>
		/// The refresh timer is left disabled here; nothing is shown until TimerRefreshActivated is
		/// set to true.
		/// </summary>
		public PviDiagTransaction()
		{
			InitializeComponent();
		}



    #endregion

    #region Dispose

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

    #endregion


    #region ISupportInitialize - Implementation

    /// <summary>
    /// Performs initialization, when all Components are added to the Parent.
    /// </summary>
    /// <remarks>
    /// This method is only called when the initializeDepth reaches 0.
    /// </remarks>
    /// <seealso cref="BeginInit"/>
    /// <seealso cref="EndInit"/>
    private void PerformInit()
    {
			// Perform only when initializeDepth is lower than 1.
      if (this.initializeDepth < 1)
			{
      }

		}


		/// <summary>
		/// Starts the initialization of this component.
		/// </summary>
		/// <remarks>
		/// Each call increases the counter for initializing.
		/// </remarks>
		public void BeginInit()
		{
      // Nested BeginInit/EndInit pairs raise and lower the depth, so PerformInit runs only when
      // the outermost pair closes. For example, two BeginInit calls reach depth 2, and only the
      // second EndInit brings it below 1.
      this.initializeDepth++;
		}


		/// <summary>
		/// Ends the initialization of this component.
		/// </summary>
    /// <remarks>
    /// When all parents are initiated, the control will run his last initialization command.
    /// </remarks>
		public void EndInit()
		{
      // Decrease initializeDepth.
      this.initializeDepth--;

      // All parents are initialized.
      if (this.initializeDepth < 1)
			{
				PerformInit();
      }
    }

    #endregion
        






    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.flexBoxPviObjects = new de.dordato.winforms.FlexBox();
      this.pmListViewPviObjects = new de.dordato.pm.winforms.PmListView();
      this.pmEditPviObjectCnt = new de.dordato.pm.winforms.PmEdit();
      this.flexBoxTransactionState = new de.dordato.winforms.FlexBox();
      this.pmEditIdentifier = new de.dordato.pm.winforms.PmEdit();
      this.flexButtonAbortTransaction = new de.dordato.winforms.FlexButton();
      this.pmEditTransactionState = new de.dordato.pm.winforms.PmEdit();
      this.timerRefresh = new System.Windows.Forms.Timer(this.components);
      this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
      this.flexResize = new de.dordato.winforms.FlexResize(this.components);
      this.flexBoxPviObjects.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPviObjectCnt)).BeginInit();
      this.flexBoxTransactionState.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditIdentifier)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditTransactionState)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
      this.SuspendLayout();
      // 
      // flexBoxPviObjects
      // 
      this.flexBoxPviObjects.Controls.Add(this.pmListViewPviObjects);
      this.flexBoxPviObjects.Controls.Add(this.pmEditPviObjectCnt);
      this.flexBoxPviObjects.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.flexBoxPviObjects.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
      this.flexBoxPviObjects.Location = new System.Drawing.Point(8, 8);
      this.flexBoxPviObjects.Name = "flexBoxPviObjects";
      this.flexBoxPviObjects.Size = new System.Drawing.Size(424, 368);
      this.flexBoxPviObjects.TabIndex = 0;
      this.flexBoxPviObjects.Text = "PVI-Objekte in der Transaktionsliste";
      this.winFormTranslator.SetTranslate(this.flexBoxPviObjects, true);
      // 
      // pmListViewPviObjects
      // 
      this.pmListViewPviObjects.ForeColor = System.Drawing.Color.Black;
      this.pmListViewPviObjects.FullRowSelect = true;
      this.pmListViewPviObjects.GridLines = true;
      this.pmListViewPviObjects.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.pmListViewPviObjects.Location = new System.Drawing.Point(8, 32);
      this.pmListViewPviObjects.Name = "pmListViewPviObjects";
      this.pmListViewPviObjects.Size = new System.Drawing.Size(408, 328);
      this.pmListViewPviObjects.TabIndex = 2;
      this.winFormTranslator.SetTranslate(this.pmListViewPviObjects, true);
      this.pmListViewPviObjects.UseCompatibleStateImageBehavior = false;
      this.pmListViewPviObjects.View = System.Windows.Forms.View.Details;
      // 
      // pmEditPviObjectCnt
      // 
      this.pmEditPviObjectCnt.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Centered;
      this.pmEditPviObjectCnt.EditFieldBorderStyle = System.Windows.Forms.BorderStyle.None;
      this.pmEditPviObjectCnt.LabelSizeRel = 80;
      this.pmEditPviObjectCnt.Location = new System.Drawing.Point(312, 16);
      this.pmEditPviObjectCnt.Name = "pmEditPviObjectCnt";
      this.pmEditPviObjectCnt.NavGroupId = "";
      this.pmEditPviObjectCnt.NavOperator = null;
      this.pmEditPviObjectCnt.PmAttributes = "Label=\"Anzahl\";DefVal=\"0\";DataType=\"int\"";
      this.pmEditPviObjectCnt.PmDataViewName = "";
      this.pmEditPviObjectCnt.PmId = "pmEdit1";
      this.pmEditPviObjectCnt.PmMiniTouchKeyboardActive = false;
      this.pmEditPviObjectCnt.PmRowsOffset = 0;
      this.pmEditPviObjectCnt.ReadOnly = true;
      this.pmEditPviObjectCnt.Size = new System.Drawing.Size(104, 16);
      this.pmEditPviObjectCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditPviObjectCnt.TabIndex = 1;
      // 
      // flexBoxTransactionState
      // 
      this.flexBoxTransactionState.Controls.Add(this.pmEditIdentifier);
      this.flexBoxTransactionState.Controls.Add(this.flexButtonAbortTransaction);
      this.flexBoxTransactionState.Controls.Add(this.pmEditTransactionState);
      this.flexBoxTransactionState.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.flexBoxTransactionState.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
      this.flexBoxTransactionState.Location = new System.Drawing.Point(440, 8);
      this.flexBoxTransactionState.Name = "flexBoxTransactionState";
      this.flexBoxTransactionState.Size = new System.Drawing.Size(192, 368);
      this.flexBoxTransactionState.TabIndex = 1;
      this.flexBoxTransactionState.Text = "Transaktions-Status";
      this.winFormTranslator.SetTranslate(this.flexBoxTransactionState, true);
      // 
      // pmEditIdentifier
      // 
      this.pmEditIdentifier.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Top_Left;
      this.pmEditIdentifier.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
      this.pmEditIdentifier.EditFieldBorderStyle = System.Windows.Forms.BorderStyle.None;
      this.pmEditIdentifier.Location = new System.Drawing.Point(8, 32);
      this.pmEditIdentifier.Name = "pmEditIdentifier";
      this.pmEditIdentifier.NavGroupId = "";
      this.pmEditIdentifier.NavOperator = null;
      this.pmEditIdentifier.PmAttributes = "Label=\"Identifier\";DefVal=\"\";DataType=\"String\"";
      this.pmEditIdentifier.PmDataViewName = "";
      this.pmEditIdentifier.PmId = "pmEdit1";
      this.pmEditIdentifier.PmMiniTouchKeyboardActive = false;
      this.pmEditIdentifier.PmRowsOffset = 0;
      this.pmEditIdentifier.ReadOnly = true;
      this.pmEditIdentifier.Size = new System.Drawing.Size(176, 40);
      this.pmEditIdentifier.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditIdentifier.TabIndex = 1;
      // 
      // flexButtonAbortTransaction
      // 
      this.flexButtonAbortTransaction.DisplaySubNavigationIcon = false;
      this.flexButtonAbortTransaction.Location = new System.Drawing.Point(8, 320);
      this.flexButtonAbortTransaction.Name = "flexButtonAbortTransaction";
      this.flexButtonAbortTransaction.Size = new System.Drawing.Size(176, 40);
      this.flexButtonAbortTransaction.TabIndex = 0;
      this.flexButtonAbortTransaction.Text = "Transaktion abbrechen";
      this.winFormTranslator.SetTranslate(this.flexButtonAbortTransaction, true);
      this.flexButtonAbortTransaction.Click += new System.EventHandler(this.flexButtonAbortTransaction_Click);
      // 
      // pmEditTransactionState
      // 
      this.pmEditTransactionState.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Top_Left;
      this.pmEditTransactionState.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
      this.pmEditTransactionState.EditFieldBorderStyle = System.Windows.Forms.BorderStyle.None;
      this.pmEditTransactionState.Location = new System.Drawing.Point(8, 72);
      this.pmEditTransactionState.Name = "pmEditTransactionState";
      this.pmEditTransactionState.NavGroupId = "";
      this.pmEditTransactionState.NavOperator = null;
      this.pmEditTransactionState.PmAttributes = "Label=\"Transaktionsstatus\";DefVal=\"\";DataType=\"String\"";
      this.pmEditTransactionState.PmDataViewName = "";
      this.pmEditTransactionState.PmId = "pmEdit1";
      this.pmEditTransactionState.PmMiniTouchKeyboardActive = false;
      this.pmEditTransactionState.PmRowsOffset = 0;
      this.pmEditTransactionState.ReadOnly = true;
      this.pmEditTransactionState.Size = new System.Drawing.Size(176, 40);
      this.pmEditTransactionState.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditTransactionState.TabIndex = 1;
      // 
      // timerRefresh
      // 
      this.timerRefresh.Interval = 200;
      this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
      // 
      // winFormTranslator
      // 
      this.winFormTranslator.ParentForm = this;
      this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
      // 
      // flexResize
      // 
      this.flexResize.ParentForm = this;
      // 
      // PviDiagTransaction
      // 
      this.Controls.Add(this.flexBoxTransactionState);
      this.Controls.Add(this.flexBoxPviObjects);
      this.Name = "PviDiagTransaction";
      this.Size = new System.Drawing.Size(640, 384);
      this.flexBoxPviObjects.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPviObjectCnt)).EndInit();
      this.flexBoxTransactionState.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pmEditIdentifier)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditTransactionState)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
      this.ResumeLayout(false);

    }




		[Browsable(false)]
		public PviCom PviCom
		{
			get
			{
				return pviCom;
			}

			set
			{
				pviCom = value;
			}

		}


		[Browsable(false)]
		public PviPmXfer PviPmXfer
		{

			get
			{
				return pviPmXfer;
			}

			set
			{
				pviPmXfer = value;
			}

		}


    /// <summary>
    /// Starts or stops the periodic refresh. Reading it also shows whether a tick exception has
    /// switched the timer off.
    /// </summary>
    [Browsable(false)]
    public bool TimerRefreshActivated
    {
      get
			{
        return timerRefresh.Enabled;
      }

			set
			{
				timerRefresh.Enabled = value;
			}
    }



    /// <summary>
    /// Moves the selection one row up or down and stops at either end. With 5 rows and row 4
    /// focused, scrolling down keeps n at 4, and only EnsureVisible runs.
    /// </summary>
    public void PviObjectsScroll( bool bUp )
    {
      // Only acts when the list has rows; the focused row, or the first row when none is focused,
      // is selected first so SelectedItems[0] exists.
      if ( pmListViewPviObjects.Items.Count > 0 )
      {
        pmListViewPviObjects.Select();
        pmListViewPviObjects.Focus();
        // When no row has focus, the first row is used, so SelectedItems is never empty on the
        // next line.
        ListViewItem focusedItem = pmListViewPviObjects.FocusedItem ?? pmListViewPviObjects.Items[0];
        focusedItem.Selected = true;
        int n = pmListViewPviObjects.SelectedItems[0].Index;

        if ( bUp )
        {
          if ( n > 0 )
          {
            n--;
            pmListViewPviObjects.Items[n].Focused = true;
            pmListViewPviObjects.Items[n].Selected = true;
          }
        }
        else
        {
          if ( n < pmListViewPviObjects.Items.Count-1 )
          {
            n++;
            pmListViewPviObjects.Items[n].Focused = true;
            pmListViewPviObjects.Items[n].Selected = true;
          }
        }

        // Scrolls the list so the row at n is visible, even when n did not change because it was
        // already at the top or bottom.
        pmListViewPviObjects.EnsureVisible( n );
      }
    }






    #region tick

    private void timerRefresh_Tick(object sender, System.EventArgs e)
    {
      try
      {
        // Get all PVI objects.
        PviObject[] pviObjects = pviPmXfer.GetTransactionPviObjects();

        // Check count of objects and add new ones.
        if ( pviObjects.Length != nPviObjectCnt )
        {
          // BeginUpdate suppresses repainting while the rows are cleared and re-added, and
          // EndUpdate at the end shows them in a single repaint.
          pmListViewPviObjects.BeginUpdate();
          pmListViewPviObjects.HideSelection = true;

          // Tabelle löschen.
          pmListViewPviObjects.Items.Clear();

          // Connection zeilenweise erstellen.
          foreach( PviObject pviObject in pviObjects )
          {
            ListViewItem viewItem = new System.Windows.Forms.ListViewItem();
            viewItem.Text = pviObject.ConnectionDescription;

            // Add item.
            pmListViewPviObjects.Items.Add(viewItem);
          }

          // Stored only after a full rebuild, so that the in-place branch can rely on Items[i]
          // existing for every index in pviObjects.
          nPviObjectCnt = pviObjects.Length;
          pmListViewPviObjects.EndUpdate();
        }
        // Update fields of list.
        else
        {
          // Check all PVI objects for change.
          int i = 0;
          foreach( PviObject pviObject in pviObjects )
          {
            // The count matches, so row i is overwritten by position; objects that were replaced
            // without a change in count appear with their new text.
            pmListViewPviObjects.Items[i].Text = pviObject.ConnectionDescription;
            i++;
          }
        }
      }
      catch( Exception ex )
      {
        // Switching the timer off prevents the same error from being raised again every 200 ms.
        // The state update below still runs on this tick.
        timerRefresh.Enabled = false;
        de.dordato.util.ErrorHandling.Raise(ex);
      }


      // Transkationsstatus aktualisieren.
      if (pviPmXfer != null)
      {
        // Only CollectPviObjects and TransmitPviObjects get their own text; every other state,
        // Idle included, is shown as "Inactive".
        if (this.PviPmXfer.TransactionState == PviPmXfer.TransactionStates.CollectPviObjects)
          pmEditTransactionState.SetValue(0, "Collect PVI objects");
        else if (this.PviPmXfer.TransactionState == PviPmXfer.TransactionStates.TransmitPviObjects)
          pmEditTransactionState.SetValue(0, "transmit PVI objects");
        else
          pmEditTransactionState.SetValue(0, "Inactive");

        // Identifier aktualisieren.
        pmEditIdentifier.SetValue(0, this.PviPmXfer.TransactionId);
      }


    }

    #endregion

    #region Buttons

    /// <summary>
    /// Goes through the same path as a button click, so callers also get the confirmation dialog,
    /// and nothing happens while the transaction is Idle.
    /// </summary>
    public void TransactionAbort()
    {
      flexButtonAbortTransaction_Click( null, System.EventArgs.Empty );
    }



    private void flexButtonAbortTransaction_Click(object sender, System.EventArgs e)
    {
      if (pviPmXfer != null)
      {

        // In the Idle state there is no dialog and no abort.
        if (this.PviPmXfer.TransactionState != PviPmXfer.TransactionStates.Idle)
        {
          // FormMessageBox als Dialogergebniss.
          de.dordato.framework.matrix.FormMessageBoxWithTimeout dlg = new de.dordato.framework.matrix.FormMessageBoxWithTimeout();

          // Einstellungen.
          dlg.MessageBoxText    = "This will abort current transaction!\n\rNot all PVI objects will be transmittet!\n\r\n\rContiue?";
          dlg.MessageBoxTitle   = "Attention";
          dlg.MessageBoxButtons = MessageBoxButtons.YesNo;
          dlg.MessageBoxIcon    = MessageBoxIcon.Exclamation;

          // Dialog modal ausführen und auf Ergebnis warten.
          DialogResult res = dlg.ShowDialogUsingTaskBar(this);

          // Only an explicit Yes aborts; any other dialog result leaves the transaction running.
          if ( res == DialogResult.Yes )
          {
            pviPmXfer.TransactionAbort();
          }
        }
      }
    }
		#endregion

  }



}
