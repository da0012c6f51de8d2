/*
 * A Windows Forms dialog that shows the progress of a shared ProgressMonitor. Once the form loads
 * it subscribes to the monitor's ProgressChanged event. Each notification updates the label and
 * progress bar from the monitor's values at index 0, and appends an indented task line to the list
 * box. An optional image can cover the content panel until it is clicked. CloseSafely sets the
 * dialog result and closes the form, calling itself through Invoke when used from another thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace de.dordato.framework.matrix
{
    public class FormProgressMonitor : Form
    {
        private delegate void CloseSafelyDelegate(DialogResult dialogResult);

        private ListBox listBoxProgress;
        private Button buttonCancel;
        private PictureBox pictureBoxBigImage;
        private Panel panelContent;
        private Label labelCurrentTask;
        private ProgressBar progressBarTask;

        public Image BigImage = null;
        public Color BigImageBackgroundColor = Color.Empty;


        public de.dordato.util.ProgressMonitor ProgressMonitor = new de.dordato.util.ProgressMonitor();
        public string AbortMessage = "";

        /// <summary>
        /// Holds the last line added to the list box, so repeated notifications with the same text
        /// add nothing. It starts as null, so the first line is always added.
        /// </summary>
        private string sPrevLine = null;

        private IContainer components = null;

        public FormProgressMonitor()
        {
            InitializeComponent();
        }

        public bool CancelEnabled
        {
            get
            {
                return this.buttonCancel.Enabled;
            }
            set
            {
                this.buttonCancel.Enabled = value;
            }
        }

        public void CloseSafely(DialogResult dialogResult)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the caller until the UI thread has run the call.
                Invoke(new CloseSafelyDelegate(this.CloseSafely), new object[] { dialogResult });
            }
            else
            {
                this.DialogResult = dialogResult;
                // The message is shown only for Abort with a non-empty AbortMessage, and before
                // Close, with this form as owner.
                if (dialogResult == DialogResult.Abort && !string.IsNullOrEmpty(AbortMessage))
                {
                    MessageBox.Show(this, this.AbortMessage, MF.Services.TranslateServiceGeneral.Translate("Fehler!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                this.Close();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.pictureBoxBigImage.Image = BigImage;

            if (BigImage != null)
            {
                // Sizing the image to the panel at its origin and bringing it to front hides the
                // list box and cancel button. The label and progress bar lie outside the panel and
                // stay visible.
                this.pictureBoxBigImage.Size = this.panelContent.ClientSize;
                this.pictureBoxBigImage.Location = new Point(0, 0);

                this.pictureBoxBigImage.BackColor = BigImageBackgroundColor;
                this.pictureBoxBigImage.Visible = true;
                this.pictureBoxBigImage.BringToFront();
            }
            else
            {
                this.pictureBoxBigImage.Visible = false;
            }

            if (ProgressMonitor != null)
            {
                // The handler is attached only here, so progress reported before the form loads
                // never reaches it.
                ProgressMonitor.ProgressChanged += new EventHandler(ProgressMonitor_ProgressChanged);
            }
        }

        private void ProgressMonitor_ProgressChanged(object sender, EventArgs e)
        {
            lock (this.ProgressMonitor)
            {
                int iTaskCount = ProgressMonitor.TaskCount;
                if (iTaskCount > 0)
                {
                    this.labelCurrentTask.Text = ProgressMonitor.GetTaskName();

                    this.progressBarTask.Minimum = 0;
                    this.progressBarTask.Maximum = ProgressMonitor.GetCompleteValue(0);
                    // The value must lie between 0 and the Maximum just set, or ProgressBar
                    // throws.
                    this.progressBarTask.Value = ProgressMonitor.GetCurrentValue(0);

                    string line = "";
                    // Each task adds two spaces, so a TaskCount of 3 puts six spaces before the
                    // name.
                    for (int i = ProgressMonitor.TaskCount - 1; i >= 0; i--)
                    {
                        line += "  ";
                    }
                    line += ProgressMonitor.GetTaskName();

                    if (line != sPrevLine)
                    {
                        this.listBoxProgress.Items.Add(line);
                        sPrevLine = line;
                    }

                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void pictureBoxBigImage_Click(object sender, EventArgs e)
        {
            // Hiding the image reveals the list box and cancel button beneath it.
            this.pictureBoxBigImage.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBoxProgress = new ListBox();
            this.buttonCancel = new Button();
            this.pictureBoxBigImage = new PictureBox();
            this.panelContent = new Panel();
            this.labelCurrentTask = new Label();
            this.progressBarTask = new ProgressBar();
            ((ISupportInitialize)(this.pictureBoxBigImage)).BeginInit();
            this.panelContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxProgress
            // 
            this.listBoxProgress.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.listBoxProgress.FormattingEnabled = true;
            this.listBoxProgress.Location = new Point(3, 3);
            this.listBoxProgress.Name = "listBoxProgress";
            this.listBoxProgress.Size = new Size(480, 160);
            this.listBoxProgress.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonCancel.Location = new Point(306, 174);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(177, 55);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // pictureBoxBigImage
            // 
            this.pictureBoxBigImage.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.pictureBoxBigImage.Location = new Point(12, 174);
            this.pictureBoxBigImage.Name = "pictureBoxBigImage";
            this.pictureBoxBigImage.Size = new Size(155, 48);
            this.pictureBoxBigImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxBigImage.TabIndex = 2;
            this.pictureBoxBigImage.TabStop = false;
            this.pictureBoxBigImage.Click += new EventHandler(this.pictureBoxBigImage_Click);
            // 
            // panelContent
            // 
            this.panelContent.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.panelContent.Controls.Add(this.buttonCancel);
            this.panelContent.Controls.Add(this.listBoxProgress);
            this.panelContent.Controls.Add(this.pictureBoxBigImage);
            this.panelContent.Location = new Point(0, 0);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new Size(486, 232);
            this.panelContent.TabIndex = 3;
            // 
            // labelCurrentTask
            // 
            this.labelCurrentTask.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.labelCurrentTask.Location = new Point(0, 232);
            this.labelCurrentTask.Name = "labelCurrentTask";
            this.labelCurrentTask.Size = new Size(486, 32);
            this.labelCurrentTask.TabIndex = 5;
            this.labelCurrentTask.TextAlign = ContentAlignment.BottomCenter;
            // 
            // progressBarTask
            // 
            this.progressBarTask.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.progressBarTask.Location = new Point(0, 264);
            this.progressBarTask.Name = "progressBarTask";
            this.progressBarTask.Size = new Size(486, 24);
            this.progressBarTask.TabIndex = 4;
            this.progressBarTask.Value = 50;
            // 
            // FormProgressMonitor
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(486, 288);
            this.ControlBox = false;
            this.Controls.Add(this.labelCurrentTask);
            this.Controls.Add(this.progressBarTask);
            this.Controls.Add(this.panelContent);
            this.Name = "FormProgressMonitor";
            this.Text = "FormProgressMonitor";
            ((ISupportInitialize)(this.pictureBoxBigImage)).EndInit();
            this.panelContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
