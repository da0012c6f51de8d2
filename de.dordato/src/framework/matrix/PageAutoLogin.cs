/*
 * Setup page whose edits bind to the System.AutoLogin values of the SetupView data view. It
 * mirrors those values into the Windows Winlogon key under HKEY_LOCAL_MACHINE. Connected enables
 * the data group, and every PmData event from the group runs the synchronisation. When Enabled is
 * 1, the handler confirms before setting AutoAdminLogon and copies user name, password and domain
 * whenever they differ. When Enabled is not 1 and this instance has seen it enabled, it resets
 * AutoAdminLogon and removes DefaultPassword. Registry failures, such as missing write rights, are
 * passed to MF.Services.HandleException.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using de.dordato.pm;
using de.dordato.pm.winforms;
using de.dordato.pm.core;


using Microsoft.Win32;


namespace de.dordato.framework.matrix
{
    [ System.ComponentModel.ToolboxItem( false ) ]
    public class PageAutoLogin : Page
    {
        private de.dordato.pm.winforms.PmDataGroup pmDataGroupAutoLogin;
        private de.dordato.pm.winforms.PmEdit pmEditEnabled;
        /// <summary>
        /// pmEdit2 uses the same location and PmId as pmEditEnabled, and pmEdit1 uses the same
        /// location as pmEditUserName but binds to the group id System.AutoLogin.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEdit1;
        private de.dordato.pm.winforms.PmEdit pmEdit2;
        private de.dordato.pm.winforms.PmEdit pmEditUserName;
        private de.dordato.pm.winforms.PmEdit pmEditPassword;
        private de.dordato.pm.winforms.PmEdit pmEditDomainName;


        /// <summary>
        /// This is set whenever PmData sees Enabled equal to 1. Only after that does a later
        /// disabled state write to the registry.
        /// </summary>
        bool bAutoLoginWasEnabled = false;


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;


        #region Control

        public PageAutoLogin()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    // The components container owns pmDataGroupAutoLogin.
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
            this.components = new System.ComponentModel.Container();
            this.pmEditEnabled = new de.dordato.pm.winforms.PmEdit();
            this.pmEditUserName = new de.dordato.pm.winforms.PmEdit();
            this.pmDataGroupAutoLogin = new de.dordato.pm.winforms.PmDataGroup( this.components );
            this.pmEdit1 = new de.dordato.pm.winforms.PmEdit();
            this.pmEdit2 = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPassword = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDomainName = new de.dordato.pm.winforms.PmEdit();
            ( (System.ComponentModel.ISupportInitialize)( this.flexResize ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.winFormTranslator ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmMiniTouchKeyboardController ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditEnabled ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditUserName ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmDataGroupAutoLogin ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEdit1 ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEdit2 ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditPassword ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditDomainName ) ).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.Activated += new System.EventHandler( this.navigationHelper_Activated );
            this.navigationHelper.Connected += new System.EventHandler( this.navigationHelper_Connected );
            // 
            // pmEditEnabled
            // 
            this.pmEditEnabled.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditEnabled.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEditEnabled.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEditEnabled.Location = new System.Drawing.Point( 8, 8 );
            this.pmEditEnabled.Name = "pmEditEnabled";
            this.pmEditEnabled.NavOperator = null;
            this.pmEditEnabled.PmAttributes = "";
            this.pmEditEnabled.PmDataViewName = "SetupView";
            this.pmEditEnabled.PmId = "System.AutoLogin.Enabled";
            this.pmEditEnabled.PmMiniTouchKeyboardActive = false;
            this.pmEditEnabled.PmRowsOffset = 0;
            this.pmEditEnabled.ReadOnly = false;
            this.pmEditEnabled.Size = new System.Drawing.Size( 624, 32 );
            this.pmEditEnabled.TabIndex = 0;
            // 
            // pmEditUserName
            // 
            this.pmEditUserName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditUserName.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEditUserName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEditUserName.Location = new System.Drawing.Point( 8, 40 );
            this.pmEditUserName.Name = "pmEditUserName";
            this.pmEditUserName.NavOperator = null;
            this.pmEditUserName.PmAttributes = "";
            this.pmEditUserName.PmDataViewName = "SetupView";
            this.pmEditUserName.PmId = "System.AutoLogin.UserName";
            this.pmEditUserName.PmMiniTouchKeyboardActive = false;
            this.pmEditUserName.PmRowsOffset = 0;
            this.pmEditUserName.ReadOnly = false;
            this.pmEditUserName.Size = new System.Drawing.Size( 624, 32 );
            this.pmEditUserName.TabIndex = 1;
            // 
            // pmDataGroupAutoLogin
            // 
            this.pmDataGroupAutoLogin.PmDataViewName = "SetupView";
            this.pmDataGroupAutoLogin.PmId = "System.AutoLogin";
            this.pmDataGroupAutoLogin.PmData += new de.dordato.pm.core.PmDataEventHandler( this.pmDataGroupAutoLogin_PmData );
            // 
            // pmEdit1
            // 
            this.pmEdit1.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEdit1.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEdit1.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEdit1.Location = new System.Drawing.Point( 8, 40 );
            this.pmEdit1.Name = "pmEdit1";
            this.pmEdit1.NavOperator = null;
            this.pmEdit1.PmAttributes = "";
            this.pmEdit1.PmDataViewName = "SetupView";
            this.pmEdit1.PmId = "System.AutoLogin";
            this.pmEdit1.PmMiniTouchKeyboardActive = false;
            this.pmEdit1.PmRowsOffset = 0;
            this.pmEdit1.ReadOnly = false;
            this.pmEdit1.Size = new System.Drawing.Size( 624, 24 );
            this.pmEdit1.TabIndex = 1;
            // 
            // pmEdit2
            // 
            this.pmEdit2.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEdit2.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEdit2.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEdit2.Location = new System.Drawing.Point( 8, 8 );
            this.pmEdit2.Name = "pmEdit2";
            this.pmEdit2.NavOperator = null;
            this.pmEdit2.PmAttributes = "";
            this.pmEdit2.PmDataViewName = "SetupView";
            this.pmEdit2.PmId = "System.AutoLogin.Enabled";
            this.pmEdit2.PmMiniTouchKeyboardActive = false;
            this.pmEdit2.PmRowsOffset = 0;
            this.pmEdit2.ReadOnly = false;
            this.pmEdit2.Size = new System.Drawing.Size( 624, 24 );
            this.pmEdit2.TabIndex = 0;
            // 
            // pmEditPassword
            // 
            this.pmEditPassword.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditPassword.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEditPassword.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEditPassword.Location = new System.Drawing.Point( 8, 72 );
            this.pmEditPassword.Name = "pmEditPassword";
            this.pmEditPassword.NavOperator = null;
            this.pmEditPassword.PmAttributes = "";
            this.pmEditPassword.PmDataViewName = "SetupView";
            this.pmEditPassword.PmId = "System.AutoLogin.Password";
            this.pmEditPassword.PmMiniTouchKeyboardActive = false;
            this.pmEditPassword.PmRowsOffset = 0;
            this.pmEditPassword.ReadOnly = false;
            this.pmEditPassword.Size = new System.Drawing.Size( 624, 32 );
            this.pmEditPassword.TabIndex = 1;
            // 
            // pmEditDomainName
            // 
            this.pmEditDomainName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDomainName.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
            this.pmEditDomainName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
            this.pmEditDomainName.Location = new System.Drawing.Point( 8, 104 );
            this.pmEditDomainName.Name = "pmEditDomainName";
            this.pmEditDomainName.NavOperator = null;
            this.pmEditDomainName.PmAttributes = "";
            this.pmEditDomainName.PmDataViewName = "SetupView";
            this.pmEditDomainName.PmId = "System.AutoLogin.DomainName";
            this.pmEditDomainName.PmMiniTouchKeyboardActive = false;
            this.pmEditDomainName.PmRowsOffset = 0;
            this.pmEditDomainName.ReadOnly = false;
            this.pmEditDomainName.Size = new System.Drawing.Size( 624, 32 );
            this.pmEditDomainName.TabIndex = 1;
            // 
            // PageAutoLogin
            // 
            this.Controls.Add( this.pmEditEnabled );
            this.Controls.Add( this.pmEditUserName );
            this.Controls.Add( this.pmEdit1 );
            this.Controls.Add( this.pmEdit2 );
            this.Controls.Add( this.pmEditPassword );
            this.Controls.Add( this.pmEditDomainName );
            this.Name = "PageAutoLogin";
            this.Size = new System.Drawing.Size( 640, 384 );
            ( (System.ComponentModel.ISupportInitialize)( this.flexResize ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.winFormTranslator ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmMiniTouchKeyboardController ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditEnabled ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditUserName ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmDataGroupAutoLogin ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEdit1 ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEdit2 ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditPassword ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pmEditDomainName ) ).EndInit();
            this.ResumeLayout( false );

        }
        #endregion


        #region Initialization / Deinitialization

        /// <summary>
        /// Enabling the group starts the PmData events that pmDataGroupAutoLogin_PmData handles.
        /// </summary>
        private void navigationHelper_Connected( object sender, EventArgs e )
        {
            pmDataGroupAutoLogin.Enabled = true;
        }
        #endregion


        private void navigationHelper_Activated( object sender, EventArgs e )
        {
        }


        /// <summary>
        /// This handler runs on every PmData event, so the registry checks below repeat each time
        /// the group reports data.
        /// </summary>
        private void pmDataGroupAutoLogin_PmData( object sender, PmDataEventArgs e )
        {
            if( MF.Services.PmDataViewForSetup.GetIntValue( "System.AutoLogin.Enabled", 0 ) == 1 )
            {
                try
                {
                    // The key is opened read-only just to inspect it. If the key is absent, the
                    // result is null and this block does nothing.
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon", false );
                    if( rk != null )
                    {
                        if( (string)rk.GetValue( "AutoAdminLogon", "0" ) != "1" )
                        {
                            // The prompt appears on each event while AutoAdminLogon is not "1",
                            // not only the first time.
                            if( MessageBox.Show( MF.Services.TranslateServiceGeneral.Translate( "Auto-Login" ) + ":" + Environment.NewLine + Environment.NewLine
                                + MF.Services.TranslateServiceGeneral.Translate( "Wenn aktiviert, dann wird der Registry-Eintrag zum automatischen Anmelden beim nächsten Hochlauf gesetzt." ), "Matrix Framework", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation ) == DialogResult.OK )
                            {
                                // CreateSubKey opens the existing key writable, which the
                                // read-only handle above cannot do.
                                rk = Registry.LocalMachine.CreateSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon" );
                                rk.SetValue( "AutoAdminLogon", "1" );
                            }
                            else
                            {
                                // On Cancel, Enabled is written back to 0 so the setup value
                                // matches the unchanged registry.
                                MF.Services.PmDataViewForSetup.SetIntValue( "System.AutoLogin.Enabled", 0, 0 );
                            }
                        }
                    }
                }
                catch( Exception exc )
                {
                    MF.Services.HandleException( exc );
                }

                // This is set even after Cancel, so a later event with Enabled 0 takes the reset
                // branch.
                bAutoLoginWasEnabled = true;



                //<Aktivierung des Logins>
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon", false );
                    if( rk != null )
                    {
                        if( (string)rk.GetValue( "AutoAdminLogon", "0" ) == "1" )
                        {
                            // A missing registry value reads as the default "0" in each
                            // comparison. If any of the three differs, all three are rewritten
                            // together.
                            if( ( (string)rk.GetValue( "DefaultUserName", "0" ) != MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.UserName", 0 ) )
                                || ( (string)rk.GetValue( "DefaultPassword", "0" ) != MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.Password", 0 ) )
                                || ( (string)rk.GetValue( "DefaultDomainName", "0" ) != MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.DomainName", 0 ) )
                                )
                            {
                                rk = Registry.LocalMachine.CreateSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon" );
                                rk.SetValue( "DefaultUserName", MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.UserName", 0 ) );
                                rk.SetValue( "DefaultPassword", MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.Password", 0 ) );
                                rk.SetValue( "DefaultDomainName", MF.Services.PmDataViewForSetup.GetValue( "System.AutoLogin.DomainName", 0 ) );
                            }
                        }
                    }
                }
                catch( Exception exc )
                {
                    MF.Services.HandleException( exc );
                }
                //</Aktivierung des Logins>
            }
            else
            {
                // On a freshly created page whose Enabled is already 0, the flag is false and the
                // registry is left untouched.
                if( bAutoLoginWasEnabled )
                {
                    try
                    {
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon", false );
                        if( rk != null )
                        {
                            if( (string)rk.GetValue( "AutoAdminLogon", "0" ) != "0" )
                            {
                                rk = Registry.LocalMachine.CreateSubKey( @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon" );
                                rk.SetValue( "AutoAdminLogon", "0" );
                                // Passing false means no exception is thrown when DefaultPassword
                                // does not exist.
                                rk.DeleteValue( "DefaultPassword", false );
                            }
                        }
                    }
                    catch( Exception exc )
                    {
                        MF.Services.HandleException( exc );
                    }
                }
            }
        }
    }
}
