using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using de.dordato.pm.winforms;
using de.dordato.winforms;
using de.dordato.tl;

namespace de.dordato.framework.matrix
{
	[ToolboxItem( false )]
	public class PageWatchForce : de.dordato.framework.matrix.Page
	{
        private DelayedCallback delayedCallback;
        private Timer timerWriteDialogBox;
        private FlexBox flexBox1;
        private MatrixButton matrixButtonVarForce;
        private System.Windows.Forms.Label lblTaskVarName;
        private System.Windows.Forms.TextBox tbNewVarValue;
        private System.Windows.Forms.Label lblForceError;
        private System.Windows.Forms.Label lblValueInPlc;
        private System.Windows.Forms.Label lblNewValue;
        private System.Windows.Forms.Label lblCurrentPlcValue;
        private MatrixButton matrixButtonForceOnOff;
        private MatrixButton matrixButtonSetValue;
        private MatrixButton matrixButtonCancel;
        private MatrixButton matrixButtonFinish;
        private System.Windows.Forms.Panel panel1;
        private System.ComponentModel.IContainer components;

        //member variables

        // initialization flags
        private bool initializing = false;
        private bool initialized  = false;

        private de.dordato.pm.winforms.PviObject pviVariable;
        private de.dordato.pm.winforms.PviObject pviForceVariable;

        private Keys keyOK   = Keys.None;
        private Keys keyCancel   = Keys.None;
        private Keys keySetValue = Keys.None;
        private Keys keyForceOnOff = Keys.None;
        private de.dordato.pm.winforms.PviCom pviCom = MF.Services.PviCom;

        private string sTaskName="";
        private string sVarName="";
        private int nPVarIntValue=0;
        private string sPVarStringValue="";
        private float fPVarFloatValue=0;
        private bool bPVarForce=false;
        private bool bPageActivated=true;

        //Konstruktor
        public PageWatchForce()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Designer generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.delayedCallback = new de.dordato.winforms.DelayedCallback(this.components);
            this.timerWriteDialogBox = new System.Windows.Forms.Timer(this.components);
            this.matrixButtonForceOnOff = new de.dordato.framework.matrix.MatrixButton();
            this.lblCurrentPlcValue = new System.Windows.Forms.Label();
            this.lblNewValue = new System.Windows.Forms.Label();
            this.lblValueInPlc = new System.Windows.Forms.Label();
            this.lblForceError = new System.Windows.Forms.Label();
            this.lblTaskVarName = new System.Windows.Forms.Label();
            this.matrixButtonVarForce = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonSetValue = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonCancel = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonFinish = new de.dordato.framework.matrix.MatrixButton();
            this.flexBox1 = new de.dordato.winforms.FlexBox();
            this.tbNewVarValue = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.flexBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
            // 
            // delayedCallback
            // 
            this.delayedCallback.Delay = 750;
            this.delayedCallback.Elapsed += new System.EventHandler(this.delayedCallback_Elapsed);
            // 
            // timerWriteDialogBox
            // 
            this.timerWriteDialogBox.Interval = 500;
            this.timerWriteDialogBox.Tick += new System.EventHandler(this.timerWriteDialogBox_Tick);
            // 
            // matrixButtonForceOnOff
            // 
            this.matrixButtonForceOnOff.Location = new System.Drawing.Point(144, 232);
            this.matrixButtonForceOnOff.Name = "matrixButtonForceOnOff";
            this.matrixButtonForceOnOff.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonForceOnOff.TabIndex = 12;
            this.matrixButtonForceOnOff.Text = "Force Ein/Aus";
            this.winFormTranslator.SetTranslate(this.matrixButtonForceOnOff, true);
            this.matrixButtonForceOnOff.UseImageAreaForText = true;
            this.matrixButtonForceOnOff.Click += new System.EventHandler(this.matrixButtonForceOnOff_Click);
            // 
            // lblCurrentPlcValue
            // 
            this.lblCurrentPlcValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblCurrentPlcValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblCurrentPlcValue.Font = new System.Drawing.Font("Arial Unicode MS", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCurrentPlcValue.Location = new System.Drawing.Point(144, 104);
            this.lblCurrentPlcValue.Name = "lblCurrentPlcValue";
            this.lblCurrentPlcValue.Size = new System.Drawing.Size(328, 23);
            this.lblCurrentPlcValue.TabIndex = 11;
            this.lblCurrentPlcValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.winFormTranslator.SetTranslate(this.lblCurrentPlcValue, true);
            // 
            // lblNewValue
            // 
            this.lblNewValue.Location = new System.Drawing.Point(16, 136);
            this.lblNewValue.Name = "lblNewValue";
            this.lblNewValue.Size = new System.Drawing.Size(120, 24);
            this.lblNewValue.TabIndex = 10;
            this.lblNewValue.Text = "Neuer Wert";
            this.lblNewValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.winFormTranslator.SetTranslate(this.lblNewValue, true);
            // 
            // lblValueInPlc
            // 
            this.lblValueInPlc.Location = new System.Drawing.Point(16, 104);
            this.lblValueInPlc.Name = "lblValueInPlc";
            this.lblValueInPlc.Size = new System.Drawing.Size(120, 24);
            this.lblValueInPlc.TabIndex = 9;
            this.lblValueInPlc.Text = "Wert in SPS";
            this.lblValueInPlc.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.winFormTranslator.SetTranslate(this.lblValueInPlc, true);
            // 
            // lblForceError
            // 
            this.lblForceError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblForceError.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblForceError.ForeColor = System.Drawing.Color.Red;
            this.lblForceError.Location = new System.Drawing.Point(144, 176);
            this.lblForceError.Name = "lblForceError";
            this.lblForceError.Size = new System.Drawing.Size(328, 48);
            this.lblForceError.TabIndex = 8;
            this.lblForceError.Text = "Meldungen";
            this.winFormTranslator.SetTranslate(this.lblForceError, false);
            // 
            // lblTaskVarName
            // 
            this.lblTaskVarName.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskVarName.Location = new System.Drawing.Point(144, 72);
            this.lblTaskVarName.Name = "lblTaskVarName";
            this.lblTaskVarName.Size = new System.Drawing.Size(328, 24);
            this.lblTaskVarName.TabIndex = 5;
            this.lblTaskVarName.Text = "Variablenname";
            this.winFormTranslator.SetTranslate(this.lblTaskVarName, false);
            // 
            // matrixButtonVarForce
            // 
            this.matrixButtonVarForce.Font = new System.Drawing.Font("Arial Unicode MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.matrixButtonVarForce.Location = new System.Drawing.Point(8, 24);
            this.matrixButtonVarForce.Name = "matrixButtonVarForce";
            this.matrixButtonVarForce.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
            this.matrixButtonVarForce.SelectedForeColor = System.Drawing.Color.White;
            this.matrixButtonVarForce.Size = new System.Drawing.Size(464, 40);
            this.matrixButtonVarForce.TabIndex = 4;
            this.winFormTranslator.SetTranslate(this.matrixButtonVarForce, false);
            this.matrixButtonVarForce.UseImageAreaForText = true;
            // 
            // matrixButtonSetValue
            // 
            this.matrixButtonSetValue.Location = new System.Drawing.Point(256, 232);
            this.matrixButtonSetValue.Name = "matrixButtonSetValue";
            this.matrixButtonSetValue.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonSetValue.TabIndex = 12;
            this.matrixButtonSetValue.Text = "Wert setzen";
            this.winFormTranslator.SetTranslate(this.matrixButtonSetValue, true);
            this.matrixButtonSetValue.UseImageAreaForText = true;
            this.matrixButtonSetValue.Click += new System.EventHandler(this.matrixButtonSetValue_Click);
            // 
            // matrixButtonCancel
            // 
            this.matrixButtonCancel.Location = new System.Drawing.Point(32, 232);
            this.matrixButtonCancel.Name = "matrixButtonCancel";
            this.matrixButtonCancel.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonCancel.TabIndex = 12;
            this.matrixButtonCancel.Text = "Abbruch";
            this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
            this.matrixButtonCancel.UseImageAreaForText = true;
            this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
            // 
            // matrixButtonFinish
            // 
            this.matrixButtonFinish.Location = new System.Drawing.Point(368, 232);
            this.matrixButtonFinish.Name = "matrixButtonFinish";
            this.matrixButtonFinish.Size = new System.Drawing.Size(104, 24);
            this.matrixButtonFinish.TabIndex = 12;
            this.matrixButtonFinish.Text = "Ende";
            this.winFormTranslator.SetTranslate(this.matrixButtonFinish, true);
            this.matrixButtonFinish.UseImageAreaForText = true;
            this.matrixButtonFinish.Click += new System.EventHandler(this.matrixButtonFinish_Click);
            // 
            // flexBox1
            // 
            this.flexBox1.Controls.Add(this.matrixButtonForceOnOff);
            this.flexBox1.Controls.Add(this.lblCurrentPlcValue);
            this.flexBox1.Controls.Add(this.lblNewValue);
            this.flexBox1.Controls.Add(this.lblValueInPlc);
            this.flexBox1.Controls.Add(this.lblForceError);
            this.flexBox1.Controls.Add(this.tbNewVarValue);
            this.flexBox1.Controls.Add(this.lblTaskVarName);
            this.flexBox1.Controls.Add(this.matrixButtonVarForce);
            this.flexBox1.Controls.Add(this.matrixButtonSetValue);
            this.flexBox1.Controls.Add(this.matrixButtonCancel);
            this.flexBox1.Controls.Add(this.matrixButtonFinish);
            this.flexBox1.Controls.Add(this.panel1);
            this.flexBox1.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBox1.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBox1.Location = new System.Drawing.Point(40, 56);
            this.flexBox1.Name = "flexBox1";
            this.flexBox1.Size = new System.Drawing.Size(480, 264);
            this.flexBox1.TabIndex = 1;
            this.flexBox1.Text = "SPS-Variable Wertänderung";
            this.winFormTranslator.SetTranslate(this.flexBox1, true);

            // 
            // tbNewVarValue
            // 
            this.tbNewVarValue.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbNewVarValue.Location = new System.Drawing.Point(144, 136);
            this.tbNewVarValue.Name = "tbNewVarValue";
            this.tbNewVarValue.Size = new System.Drawing.Size(328, 25);
            this.tbNewVarValue.TabIndex = 7;
            this.tbNewVarValue.Text = "";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(20, 228);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(456, 32);
            this.panel1.TabIndex = 13;

            // 
            // PageWatchForce
            // 
            this.Controls.Add(this.flexBox1);
            this.Name = "PageWatchForce";
            this.Size = new System.Drawing.Size(640, 384);
            this.Load += new System.EventHandler(this.PageWatchForce_Load);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.flexBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        //Init-Michanismus
        //================
        private void PerformInit()
        {
            if( !initializing )
            {
                try {
                    initialized = true;
                }
                catch ( Exception )
                {
                }
            }
        }

        //LocalServices.Initialized -> PerformInit()
        private void LocalServices_Initialized( object sender, EventArgs e )
        {
            if( !initialized )
            {
                PerformInit();
            }
        }

        //BeginInit / EndInit
        //===================
        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            PerformInit();
        }

        public PviObject PviVariable
        {
            set{ pviVariable = value; }
        }

        public PviBool PviForceVariable
        {
            set{ pviForceVariable = value; }
        }

        private bool convertAndValidate()
        {
            bool bHasError=false;

            if ((pviVariable != null) && (bPageActivated==false))
            {
                try
                {
                    if ((pviVariable is PviInt32) || (pviVariable is PviInt16) || (pviVariable is PviInt8) || (pviVariable is PviUInt16) || (pviVariable is PviUInt8))
                    {
                        nPVarIntValue = Convert.ToInt32( tbNewVarValue.Text );
                    }
                    else if (pviVariable is PviBool)
                    {
                        if ((tbNewVarValue.Text.Equals("0")) || (tbNewVarValue.Text.Equals("1")))
                        {
                            nPVarIntValue = Convert.ToInt32( tbNewVarValue.Text );
                        }
                        else
                        {
                            bHasError = true;
                            lblForceError.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler: Ungültige Eingabe!");
                        }
                    }
                    else if (pviVariable is PviFloat32)
                    {
                        fPVarFloatValue = Convert.ToSingle( tbNewVarValue.Text );
                    }
                    else if (pviVariable is PviString)
                    {
                        sPVarStringValue = tbNewVarValue.Text;
                    }
                    else
                    {
                        bHasError = true;
                        MlString[] args = new MlString[1];
                        args[0] = new MlString( pviVariable.VarType );

                        MlString msgErrText = new MlString( "Fehler: Falscher PVI Objekt Typ ({0})!", args, true );
                        lblForceError.Text = msgErrText.GetTranslatedText( MF.Services.TranslateServiceGeneral);
                    }
                }
                catch
                {
                    bHasError = true;
                    lblForceError.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler: Ungültige Eingabe!");
                }
            }
            else
            {
                bHasError = true;
                lblForceError.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler: PVI Objekt nicht gefunden!");
            }

            if (bHasError==false)
            {
                lblForceError.Text = "";
            }

            return bHasError;
        }

        private void setForceValue()
        {
            if (pviVariable is PviInt32)
            {
                ((PviInt32)pviVariable).setVal(nPVarIntValue);
            }
            else if (pviVariable is PviInt16)
            {
                ((PviInt16)pviVariable).setVal(nPVarIntValue);
            }
            else if (pviVariable is PviInt8)
            {
                ((PviInt8)pviVariable).setVal(nPVarIntValue);
            }
            else if (pviVariable is PviFloat32)
            {
                ((PviFloat32)pviVariable).setVal(fPVarFloatValue);
            }
            else if (pviVariable is PviString)
            {
                ((PviString)pviVariable).setVal(sPVarStringValue);
            }
            else if (pviVariable is PviUInt16)
            {
                ((PviUInt16)pviVariable).setVal(nPVarIntValue);
            }
            else if (pviVariable is PviUInt8)
            {
                ((PviUInt8)pviVariable).setVal(nPVarIntValue);
            }
            else if (pviVariable is PviBool)
            {
                if (nPVarIntValue==0)
                {
                    ((PviBool)pviVariable).setVal(false);
                }
                else
                {
                    ((PviBool)pviVariable).setVal(true);
                }
            }
        }

        //Dialogbox aktualisieren
        private void writeDialogBox()
        {
            if (pviVariable != null)
            {
                sTaskName = (pviVariable.TaskName.Equals("")) ? "CPU" : pviVariable.TaskName ;
                sVarName = pviVariable.VarName;
                lblCurrentPlcValue.Text=pviVariable.GetValString();

                if ((pviForceVariable == null) || (((PviBool)pviForceVariable).getVal()==false))
                {
                    bPVarForce=false;
                }
                else
                {
                    bPVarForce=true;
                }
            }

            matrixButtonVarForce.ForeColor = Color.Black;

            lblTaskVarName.Text = sTaskName + " / " + sVarName;

            if (bPVarForce==false)
            {
                matrixButtonVarForce.Text=MF.Services.TranslateServiceGeneral.Translate("Force ist deaktiviert");
                matrixButtonVarForce.BackColor=Color.LightGreen;
                tbNewVarValue.ReadOnly=true;
            }
            else
            {
                matrixButtonVarForce.Text=MF.Services.TranslateServiceGeneral.Translate("Force ist aktiviert");
                matrixButtonVarForce.BackColor=Color.Red;
                tbNewVarValue.ReadOnly=false;
            }

            bPageActivated=false;
        }

        private void PageWatchForce_Load(object sender, System.EventArgs e)
        {
            MF.Services.Initialized += new EventHandler( this.LocalServices_Initialized );
        }

        private void navigationHelper_Activated(object sender, System.EventArgs e)
        {
            if( MF.Services.NavigationController.IsCalledFromOutside())
                MF.Services.NavigationController.PushCaller();

            this.flexBox1.HeaderFont = MF.Services.BiggerTextFont;

            if ( MF.Services.UseTaskButtonsAsFKeys == true )
            {
                matrixButtonCancel.SendToBack();
                matrixButtonFinish.SendToBack();
                matrixButtonForceOnOff.SendToBack();
                matrixButtonSetValue.SendToBack();
            }
            else
            {
                matrixButtonCancel.BringToFront();
                matrixButtonFinish.BringToFront();
                matrixButtonForceOnOff.BringToFront();
                matrixButtonSetValue.BringToFront();
            }

            try
            {
                NavNode node = navigationHelper.NavNode;
                keyOK   = NavNode.GetKeyDataFromName( node.GetProperty("FKeyOk") );
                keyForceOnOff   = NavNode.GetKeyDataFromName( node.GetProperty("FKeyForce") );
                keySetValue   = NavNode.GetKeyDataFromName( node.GetProperty("FKeyValue") );
                keyCancel   = NavNode.GetKeyDataFromName( node.GetProperty("FKeyCancel") );
                }
            catch ( Exception ex )
            {
                MF.Services.HandleException( ex );
            }

            lblForceError.Text="";

            timerWriteDialogBox.Enabled=true;

            tbNewVarValue.Text=(pviVariable != null) ? pviVariable.GetValString() : "";

            tbNewVarValue.Focus();
            tbNewVarValue.SelectAll();
        }

        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == keyCancel)
            {
                matrixButtonCancel.PerformClick();
            }
            else if (e.KeyData == keyForceOnOff)
            {
                matrixButtonForceOnOff.PerformClick();
            }
            else if (e.KeyData == keySetValue)
            {
                matrixButtonSetValue.PerformClick();
            }
            else if (e.KeyData == keyOK)
            {
                matrixButtonFinish.PerformClick();
            }
        }

        private void matrixButtonSetValue_Click(object sender, System.EventArgs e)
        {
            if (convertAndValidate()==false)
            {
                setForceValue();
            }
            tbNewVarValue.Focus();
            tbNewVarValue.SelectAll();
        }

        private void matrixButtonForceOnOff_Click(object sender, System.EventArgs e)
        {
            if (pviForceVariable != null)
            {
                if (pviVariable != null)
                {
                    if (pviVariable.AccessMode != 1)
                    {
                        bool bForceOld = ((PviBool)pviForceVariable).getVal();

                        if (bForceOld==false)
                        {
                            ((PviBool)pviForceVariable).setVal(true);
                            bPVarForce=true;
                            tbNewVarValue.Focus();
                            tbNewVarValue.SelectAll();
                        }
                        else
                        {
                            ((PviBool)pviForceVariable).setVal(false);
                            bPVarForce=false;
                        }
                    }
                    else
                    {
                        lblForceError.Text = MF.Services.TranslateServiceGeneral.Translate("Variable ist nur lesend mit PVI verbunden!");
                    }
                }
                else
                {
                    lblForceError.Text=MF.Services.TranslateServiceGeneral.Translate("Variable nicht gefunden!");
                }
            }
            else
            {
                lblForceError.Text = MF.Services.TranslateServiceGeneral.Translate("Force-Variable nicht gefunden!");
            }
        }

        private void matrixButtonCancel_Click(object sender, System.EventArgs e)
        {
            if (pviForceVariable != null)
            {
                ((PviBool)pviForceVariable).setVal(false);
                bPVarForce=false;
            }

            this.delayedCallback.Trigger();
        }

        private void matrixButtonFinish_Click(object sender, System.EventArgs e)
        {
            this.delayedCallback.Trigger();
        }

        private void tbNewVarValue_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if( !convertAndValidate() )  e.Cancel = true;
        }

        private void delayedCallback_Elapsed(object sender, System.EventArgs e)
        {
            MF.Services.NavigationController.NavigateToCaller();
        }

        private void navigationHelper_DeActivated(object sender, System.EventArgs e)
        {
            timerWriteDialogBox.Enabled=false;
        }

        private void timerWriteDialogBox_Tick(object sender, System.EventArgs e)
        {
            writeDialogBox();
        }
    }
}
