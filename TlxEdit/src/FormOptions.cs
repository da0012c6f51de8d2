/*
 * Shows an options dialog that loads the service URL, the service flag and the main-form font
 * string from the per-user registry key exposed by LocalServices.Instance when the form loads. It
 * writes them back only when OK is pressed. A change to the URL or to the flag also calls
 * InvalidateTlxService, so dependent state is rebuilt. The font string is written on every OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TlxEdit
{
    /// <summary>
    /// Summary description for FormOptions.
    /// </summary>
    public class FormOptions : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.TextBox textBoxTlxServiceUrl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxUseTlxService;
        private System.Windows.Forms.TextBox textBoxFont;
        private System.Windows.Forms.Label labelFont;
        private System.Windows.Forms.Button buttonStartFontDialog;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created on the first click of the font button and reused for later clicks.
        /// </summary>
        private System.Windows.Forms.FontDialog fontDialog = null;

        public FormOptions()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }


        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOptions));
            this.buttonOk = new System.Windows.Forms.Button();
            this.textBoxTlxServiceUrl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxUseTlxService = new System.Windows.Forms.CheckBox();
            this.textBoxFont = new System.Windows.Forms.TextBox();
            this.labelFont = new System.Windows.Forms.Label();
            this.buttonStartFontDialog = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(336, 168);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(168, 34);
            this.buttonOk.TabIndex = 3;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // textBoxTlxServiceUrl
            // 
            this.textBoxTlxServiceUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.textBoxTlxServiceUrl.Location = new System.Drawing.Point(192, 14);
            this.textBoxTlxServiceUrl.Name = "textBoxTlxServiceUrl";
            this.textBoxTlxServiceUrl.Size = new System.Drawing.Size(312, 20);
            this.textBoxTlxServiceUrl.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(184, 28);
            this.label1.TabIndex = 5;
            this.label1.Text = "TLX Web-Service URL:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(152, 168);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(168, 34);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxUseTlxService
            // 
            this.checkBoxUseTlxService.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxUseTlxService.Location = new System.Drawing.Point(8, 42);
            this.checkBoxUseTlxService.Name = "checkBoxUseTlxService";
            this.checkBoxUseTlxService.Size = new System.Drawing.Size(496, 20);
            this.checkBoxUseTlxService.TabIndex = 6;
            this.checkBoxUseTlxService.Tag = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxUseTlxService.Text = "TLX Web-Service benutzen:";
            this.checkBoxUseTlxService.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxFont
            // 
            this.textBoxFont.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.textBoxFont.Location = new System.Drawing.Point(192, 68);
            this.textBoxFont.Name = "textBoxFont";
            this.textBoxFont.Size = new System.Drawing.Size(272, 20);
            this.textBoxFont.TabIndex = 4;
            // 
            // labelFont
            // 
            this.labelFont.Location = new System.Drawing.Point(8, 68);
            this.labelFont.Name = "labelFont";
            this.labelFont.Size = new System.Drawing.Size(184, 27);
            this.labelFont.TabIndex = 5;
            this.labelFont.Text = "Schriftart:";
            this.labelFont.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // buttonStartFontDialog
            // 
            this.buttonStartFontDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStartFontDialog.Location = new System.Drawing.Point(470, 68);
            this.buttonStartFontDialog.Name = "buttonStartFontDialog";
            this.buttonStartFontDialog.Size = new System.Drawing.Size(34, 22);
            this.buttonStartFontDialog.TabIndex = 3;
            this.buttonStartFontDialog.Text = "...";
            this.buttonStartFontDialog.Click += new System.EventHandler(this.buttonStartFontDialog_Click);
            // 
            // FormOptions
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(514, 215);
            this.Controls.Add(this.checkBoxUseTlxService);
            this.Controls.Add(this.labelFont);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxFont);
            this.Controls.Add(this.textBoxTlxServiceUrl);
            this.Controls.Add(this.buttonStartFontDialog);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOptions";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "TlxEdit Options";
            this.Load += new System.EventHandler(this.FormOptions_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Die Einstellungen aktualisieren
        /// </summary>
        private void SaveSettings()
        {
            // The stored value is compared with the text box so that the registry write and the
            // invalidation happen only when the URL actually changed.
            string sTlxServiceUrl =
              (string)LocalServices.Instance.RegistryKeyTlxEditUser.GetValue(
              "TlxServiceUrl", "http://vendor.example/TlxService/TlxService.asmx");
            if (textBoxTlxServiceUrl.Text != sTlxServiceUrl)
            {
                LocalServices.Instance.RegistryKeyTlxEditUser.SetValue(
                  "TlxServiceUrl", textBoxTlxServiceUrl.Text);
                LocalServices.Instance.InvalidateTlxService();
            }
            // The flag is stored as the string form of a bool, as written by ToString below, and
            // parsed back here for comparison.
            bool bUseTlxService =
              bool.Parse(
                (string)LocalServices.Instance.RegistryKeyTlxEditUser.GetValue(
                "UseTlxService", false.ToString()));
            if (checkBoxUseTlxService.Checked != bUseTlxService)
            {
                LocalServices.Instance.RegistryKeyTlxEditUser.SetValue(
                  "UseTlxService", checkBoxUseTlxService.Checked.ToString());
                LocalServices.Instance.InvalidateTlxService();
            }
            // Written unconditionally, even when unchanged or empty.
            LocalServices.Instance.RegistryKeyTlxEditUser.SetValue(
                "FontFormMain", textBoxFont.Text);
        }

        private void FormOptions_Load(object sender, System.EventArgs e)
        {
            // Skips the registry access when the form is opened in the designer.
            if (this.DesignMode)
                return;
            textBoxTlxServiceUrl.Text =
              (string)LocalServices.Instance.RegistryKeyTlxEditUser.GetValue(
              "TlxServiceUrl",
              "http://tlxservice.vendor.example/TlxService.asmx");
            // Expects the stored flag to be a string that bool.Parse accepts.
            checkBoxUseTlxService.Checked = bool.Parse(
              (string)LocalServices.Instance.RegistryKeyTlxEditUser.GetValue(
              "UseTlxService", false.ToString()));
            textBoxFont.Text =
                (string)LocalServices.Instance.RegistryKeyTlxEditUser.GetValue(
                "FontFormMain", "");
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            SaveSettings();
            // Closing follows saving, so the settings are already stored when the dialog
            // disappears.
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // Leaves the registry untouched, so any edits in the dialog are discarded.
            this.Close();
        }

        /// <summary>
        /// Den Schriftart-Dialog starten
        /// </summary>
        private void buttonStartFontDialog_Click(object sender, System.EventArgs e)
        {
            if (fontDialog == null)
            {
                fontDialog = new FontDialog();
            }
            // The dialog opens on the main form's current font, not on the font string shown in
            // the text box.
            fontDialog.Font = LocalServices.Instance.FormMain.Font;
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only the text box is updated here; the string reaches the registry when OK is
                // pressed.
                this.textBoxFont.Text = LocalServices.Instance.GetStringFromFont(
                    fontDialog.Font);
            }
        }
    }
}
