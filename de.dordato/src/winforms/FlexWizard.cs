/*
 * FlexWizard hosts a sequence of pages in a navigation panel above a row of Cancel, Back, Next and
 * Complete buttons. AddPage gives each page a three-digit nav id equal to its list index and
 * registers it with navigationHelper, which is handed the active nav id to select the page. Back
 * and Next step through indexes, skipping pages that report SkipThisPage, and RefreshButtons then
 * enables buttons from the page's position and input state and shows its title. Cancel and
 * Complete set DialogResult, raise the cancellable Finishing event and, unless cancelled,
 * Finished. Panel bounds are applied by PerformInit, which the ISupportInitialize counter defers
 * until the outermost EndInit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	[ToolboxBitmap(typeof(FlexWizard))]
	public class FlexWizard : UserControl, Navigatable, System.ComponentModel.ISupportInitialize //ISupportInitialize to avoid resizing during form initialization
	{
		#region Instance fields
		private System.ComponentModel.IContainer components;
		private Panel panelNavigationContainer;
		private Panel panelButtons;
		private FlexButton flexButtonNext;
		private FlexButton flexButtonBack;
		private FlexButton flexButtonComplete;
		private FlexButton flexButtonCancel;
		private NavigationHelper navigationHelper;
		private FlexResize flexResize;
		private FlexLabel flexLabelTitle;

		/// <summary>
		/// List position and nav id stay in step: the page at index n always has nav id
		/// GetNavIdFromIndex(n).
		/// </summary>
		private List<IFlexWizardPage> _Pages = new List<IFlexWizardPage>();
		/// <summary>
		/// Rectangle.Empty means "not set"; the property getter then falls back to the panel's
		/// current bounds and caches them.
		/// </summary>
		private Rectangle _NavigationContainerBounds = Rectangle.Empty;
		private Rectangle _ButtonsBounds = Rectangle.Empty;
		private DialogResult _DialogResult = DialogResult.None;
		#endregion


		public FlexWizard()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panelNavigationContainer = new Panel();
			this.panelButtons = new Panel();
			this.flexButtonNext = new FlexButton();
			this.flexButtonBack = new FlexButton();
			this.flexButtonComplete = new FlexButton();
			this.flexButtonCancel = new FlexButton();
			this.navigationHelper = new NavigationHelper(this.components);
			this.flexResize = new FlexResize(this.components);
			this.flexLabelTitle = new FlexLabel();
			this.panelButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			this.SuspendLayout();
			// 
			// panelNavigationContainer
			// 
			this.panelNavigationContainer.Location = new Point(0, 0);
			this.panelNavigationContainer.Name = "panelNavigationContainer";
			this.panelNavigationContainer.Size = new Size(613, 515);
			this.panelNavigationContainer.TabIndex = 1;
			// 
			// panelButtons
			// 
			this.flexResize.SetAutoScale(this.panelButtons, false);
			this.panelButtons.Controls.Add(this.flexButtonNext);
			this.panelButtons.Controls.Add(this.flexButtonBack);
			this.panelButtons.Controls.Add(this.flexButtonComplete);
			this.panelButtons.Controls.Add(this.flexButtonCancel);
			this.panelButtons.Location = new Point(0, 515);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new Size(613, 91);
			this.panelButtons.TabIndex = 0;
			// 
			// flexButtonNext
			// 
			this.flexButtonNext.ButtonPressedAutoMode = true;
			this.flexButtonNext.DisplaySubNavigationIcon = false;
			this.flexButtonNext.Location = new Point(309, 6);
			this.flexButtonNext.Name = "flexButtonNext";
			this.flexButtonNext.Size = new Size(147, 82);
			this.flexButtonNext.TabIndex = 0;
			this.flexButtonNext.Text = "Weiter";
			this.flexButtonNext.UseVisualStyleBackColor = true;
			this.flexButtonNext.WordWrap = true;
			this.flexButtonNext.Click += new EventHandler(this.flexButtonNext_Click);
			// 
			// flexButtonBack
			// 
			this.flexButtonBack.ButtonPressedAutoMode = true;
			this.flexButtonBack.DisplaySubNavigationIcon = false;
			this.flexButtonBack.Location = new Point(156, 6);
			this.flexButtonBack.Name = "flexButtonBack";
			this.flexButtonBack.Size = new Size(147, 82);
			this.flexButtonBack.TabIndex = 0;
			this.flexButtonBack.Text = "Zurück";
			this.flexButtonBack.UseVisualStyleBackColor = true;
			this.flexButtonBack.WordWrap = true;
			this.flexButtonBack.Click += new EventHandler(this.flexButtonBack_Click);
			// 
			// flexButtonComplete
			// 
			this.flexButtonComplete.ButtonPressedAutoMode = true;
			this.flexButtonComplete.DisplaySubNavigationIcon = false;
			this.flexButtonComplete.Location = new Point(462, 6);
			this.flexButtonComplete.Name = "flexButtonComplete";
			this.flexButtonComplete.Size = new Size(147, 82);
			this.flexButtonComplete.TabIndex = 0;
			this.flexButtonComplete.Text = "Fertigstellen";
			this.flexButtonComplete.UseVisualStyleBackColor = true;
			this.flexButtonComplete.WordWrap = true;
			this.flexButtonComplete.Click += new EventHandler(this.flexButtonComplete_Click);
			// 
			// flexButtonCancel
			// 
			this.flexButtonCancel.ButtonPressedAutoMode = true;
			this.flexButtonCancel.DisplaySubNavigationIcon = false;
			this.flexButtonCancel.Location = new Point(3, 6);
			this.flexButtonCancel.Name = "flexButtonCancel";
			this.flexButtonCancel.Size = new Size(147, 82);
			this.flexButtonCancel.TabIndex = 0;
			this.flexButtonCancel.Text = "Abbrechen";
			this.flexButtonCancel.UseVisualStyleBackColor = true;
			this.flexButtonCancel.WordWrap = true;
			this.flexButtonCancel.Click += new EventHandler(this.flexButtonCancel_Click);
			// 
			// navigationHelper
			// 
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = this.panelNavigationContainer;
			// 
			// flexResize
			// 
			this.flexResize.ParentForm = this.panelButtons;
			// 
			// flexLabelTitle
			// 
			this.flexResize.SetAutoScale(this.flexLabelTitle, false);
			this.flexLabelTitle.BackColor = Color.GreenYellow;
			this.flexLabelTitle.ForeColor = Color.FromArgb(16, 16, 16);
			this.flexLabelTitle.Location = new Point(174, 284);
			this.flexLabelTitle.Name = "flexLabelTitle";
			this.flexLabelTitle.Size = new Size(264, 39);
			this.flexLabelTitle.TabIndex = 74;
			this.flexLabelTitle.Text = "Titel";
			this.flexLabelTitle.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// FlexWizard
			// 
			this.Controls.Add(this.flexLabelTitle);
			this.Controls.Add(this.panelNavigationContainer);
			this.Controls.Add(this.panelButtons);
			this.Name = "FlexWizard";
			this.Size = new Size(613, 606);
			this.panelButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		public NavigationHelper NavigationHelper
		{
			get { return navigationHelper; }
		}

		public IFlexWizardPage[] Pages
		{
			get { return _Pages.ToArray(); }
		}

		/// <summary>
		/// Zero-pads to three digits, e.g. 7 becomes "007"; indexes above 999 simply get more
		/// digits.
		/// </summary>
		private string GetNavIdFromIndex(int nIndex)
		{
			return nIndex.ToString("000", NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Inverse of GetNavIdFromIndex, e.g. "007" gives 7; null or non-numeric ids, such as
		/// String.Empty set by OnFinished, give -1, which RefreshButtons treats as no active page.
		/// </summary>
		private int GetIndexFromNavId(string sNavId)
		{
			if (sNavId != null)
			{
				int nIndex;
				if (int.TryParse(sNavId, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out nIndex))
				{
					return nIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// Adds the page, if it does not yet exist.
		/// </summary>
		/// <param name="page"></param>
		public void AddPage(IFlexWizardPage page)
		{
			// Count is read before the page is added, so with two pages the new one gets "002" and
			// ends up at _Pages[2].
			string sNavId = GetNavIdFromIndex(_Pages.Count); //index is maxindex+1

			//navigationHelper handles attaching the control if its NavigatableContainer is set accordingly
			navigationHelper.AddNavigatable(sNavId, page);

			//this class adds its own management structure
			_Pages.Add(page);

			//page changes status (so can go away)? Update GUI!
			page.UserInputIsCompleteChanged += page_UserInputIsCompleteChanged;
		}

		/// <summary>
		/// Re-evaluating here lets Next or Complete become enabled as soon as the current page
		/// reports complete input.
		/// </summary>
		void page_UserInputIsCompleteChanged(object sender, EventArgs e)
		{
			RefreshButtons();
		}

		/// <summary>
		/// Starts the wizard. Resets all forms to empty values and starts with the first is possible.
		/// </summary>
		public void Start()
		{
			//reset all pages
			foreach (IFlexWizardPage page in _Pages)
			{
				// Pages are reset before the first one is activated, so it shows empty values.
				page.ResetUserInput();
			}

			//navigate to the 'first' page
			if (_Pages.Count > 0)
			{
				string sNavId = GetNavIdFromIndex(0);
				// Round trip through the id format always yields index 0.
				int nIndex = GetIndexFromNavId(sNavId);
				FlexWizardPage page = navigationHelper.Navigatables[nIndex] as FlexWizardPage;
				if (page != null)
				{
					page.DirectionForward = true;
				}
				navigationHelper.ActivatedNavId = sNavId;
			}


			//remove dialogresult
			this.DialogResult = DialogResult.None;

			//tell buttons
			RefreshButtons();

		}

		public Rectangle NavigationContainerBounds
		{
			get
			{
				if (_NavigationContainerBounds == Rectangle.Empty)
				{
					_NavigationContainerBounds = panelNavigationContainer.Bounds;
				}
				return _NavigationContainerBounds;
			}
			set
			{
				if (value != _NavigationContainerBounds)
				{
					_NavigationContainerBounds = value;
					PerformInit();
				}
			}
		}

		public Rectangle ButtonsBounds
		{
			get
			{
				if (_ButtonsBounds == Rectangle.Empty)
				{
					_ButtonsBounds = panelButtons.Bounds;
				}
				return _ButtonsBounds;
			}
			set
			{
				if (value != _ButtonsBounds)
				{
					_ButtonsBounds = value;
					PerformInit();
				}
			}
		}

		private void RefreshButtons()
		{
			int nCurrentIndex = GetIndexFromNavId(navigationHelper.ActivatedNavId);
			if (nCurrentIndex >= 0)
			{
				bool bAllowBack = true;
				// Only FlexWizardPage instances can veto going back; other page types always allow
				// it unless they are first.
				FlexWizardPage page = _Pages[nCurrentIndex] as FlexWizardPage;
				if (page != null)
				{
					bAllowBack = page.IsBackAllowed();
				}

				IFlexWizardPage wizardPage = _Pages[nCurrentIndex];
				// Example with 4 pages on index 3: Back follows bAllowBack, Next is off (3 < 3
				// fails), Complete is on only if input is complete.
				flexButtonBack.Enabled = (nCurrentIndex > 0) && bAllowBack;
				flexButtonNext.Enabled = (nCurrentIndex < _Pages.Count - 1) && wizardPage.UserInputIsComplete;
				flexButtonComplete.Enabled = (nCurrentIndex == _Pages.Count - 1) && wizardPage.UserInputIsComplete;

				string titletext = wizardPage.TitleText;
				if (titletext == null)
				{
					flexLabelTitle.Visible = false;
				}
				else
				{
					// Places the title in the same vertical band as the button panel, left of it,
					// with 6 px margins on both sides.
					flexLabelTitle.Bounds = new Rectangle(6, panelButtons.Top, panelButtons.Left - 12, panelButtons.Height);
					flexLabelTitle.Text = titletext;
					flexLabelTitle.Visible = true;
				}


			}
			else
			{
				// With no active page all navigation is disabled; Cancel is left unchanged.
				flexButtonBack.Enabled = false;
				flexButtonNext.Enabled = false;
				flexButtonComplete.Enabled = false;
			}
		}


		/// <summary>
		/// Dialogresult. Useful only for topmost wizards...
		/// </summary>
		public DialogResult DialogResult
		{
			get { return _DialogResult; }
			private set
			{
				// Only a real change is pushed on, and only FlexWizardPage pages receive the new
				// value.
				if (value != _DialogResult)
				{
					_DialogResult = value;
					foreach (IFlexWizardPage page in this.Pages)
					{
						FlexWizardPage flexpage = page as FlexWizardPage;
						if (flexpage != null)
						{
							flexpage.DialogResult = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finished, so close the form this is hosted in.
		/// </summary>
		public event EventHandler Finished;

		protected virtual void OnFinished(EventArgs e)
		{
			// Clearing the active id makes later RefreshButtons calls disable all navigation until
			// Start is called again.
			this.navigationHelper.ActivatedNavId = String.Empty;
			WinFormUtils.FireEventIgnoreExceptions(Finished, this, e);
		}


		/// <summary>
		/// Cancellable e.g. via Ok/Cancel button pressing. Useful for knowing when the user wants to finish. 
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Finishing;

		protected virtual void OnFinishing(System.ComponentModel.CancelEventArgs e)
		{
			WinFormUtils.FireEventIgnoreExceptions(Finishing, this, e);
		}

		private void flexButtonCancel_Click(object sender, EventArgs e)
		{
			// DialogResult is set before Finishing so handlers can tell which button ended the
			// wizard; a cancel restores None.
			this.DialogResult = DialogResult.Cancel;
			//finishing should normally be cancellable
			System.ComponentModel.CancelEventArgs ev = new System.ComponentModel.CancelEventArgs(false);
			OnFinishing(ev);
			if (ev.Cancel)
			{
				this.DialogResult = DialogResult.None;
			}
			else
			{
				OnFinished(EventArgs.Empty);
			}
		}

		private void flexButtonBack_Click(object sender, EventArgs e)
		{
			int nCurrentIndex = GetIndexFromNavId(navigationHelper.ActivatedNavId);

			//let current go backwards
			FlexWizardPage page = navigationHelper.Navigatables[nCurrentIndex] as FlexWizardPage;
			if (page != null)
			{
				page.DirectionForward = false;
			}

			// Walks back one page at a time past pages with SkipThisPage; e.g. from 3 with page 2
			// skipped and page 1 not, it lands on 1. Index 0 is taken even if it would be skipped.
			while (nCurrentIndex > 0)
			{
				nCurrentIndex--;

				IFlexWizardPage wizardPage = navigationHelper.Navigatables[nCurrentIndex] as IFlexWizardPage;
				FlexWizardPage flexPage = wizardPage as FlexWizardPage;
				if (flexPage != null)
				{
					flexPage.DirectionForward = false;
				}

				if (!wizardPage.SkipThisPage)
				{
					break;
				}
			}

			string sNavId = GetNavIdFromIndex(nCurrentIndex);
			navigationHelper.ActivatedNavId = sNavId;

			RefreshButtons();

		}

		private void flexButtonNext_Click(object sender, EventArgs e)
		{
			int nCurrentIndex = GetIndexFromNavId(navigationHelper.ActivatedNavId);
			//let current go forward
			FlexWizardPage page = navigationHelper.Navigatables[nCurrentIndex] as FlexWizardPage;
			if (page != null)
			{
				page.DirectionForward = true;
			}

			// Mirror of the Back loop: the last index is taken even if that page would be skipped,
			// and every visited page is marked as entered forwards.
			while (nCurrentIndex < _Pages.Count - 1)
			{
				nCurrentIndex++;

				IFlexWizardPage wizardPage = navigationHelper.Navigatables[nCurrentIndex] as IFlexWizardPage;
				FlexWizardPage flexPage = wizardPage as FlexWizardPage;
				if (flexPage != null)
				{
					flexPage.DirectionForward = true;
				}

				if (!wizardPage.SkipThisPage)
				{
					break;
				}
			}

			string sNavId = GetNavIdFromIndex(nCurrentIndex);
			navigationHelper.ActivatedNavId = sNavId;


			RefreshButtons();
		}

		private void flexButtonComplete_Click(object sender, EventArgs e)
		{
			// Same cancellable sequence as Cancel, but with OK as the result.
			this.DialogResult = DialogResult.OK;
			//finishing should normally be cancellable
			System.ComponentModel.CancelEventArgs ev = new System.ComponentModel.CancelEventArgs(false);
			OnFinishing(ev);
			if (ev.Cancel)
			{
				this.DialogResult = DialogResult.None;
			}
			else
			{
				OnFinished(EventArgs.Empty);
			}
		}

		#region DesignMode support

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// At design time only, outlines the two areas so they can be seen without pages.
			if (this.DesignMode)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, this.NavigationContainerBounds);
				ControlPaint.DrawFocusRectangle(e.Graphics, this.ButtonsBounds);
			}
		}

		#endregion

		#region Initialization support

		private void PerformInit()
		{
			// The getters supply the panels' own bounds when no value was set, so this is a no-op
			// layout in that case.
			panelNavigationContainer.Bounds = NavigationContainerBounds;
			panelButtons.Bounds = ButtonsBounds;

			// flexResize re-applies its scaling to each panel after its bounds change.
			flexResize.UpdateControl(panelNavigationContainer);
			flexResize.UpdateControl(panelButtons);

			//for design mode: panel over panel
			panelButtons.BringToFront();
			//hide title text in design mode
			flexLabelTitle.Visible = false;
		}

		/// <summary>
		/// Enables or disables suspend of UpdateControl for this Control and the whole subtree (== prevents resize errors during form initialization).
		/// Use by enclosing code in a BeginInit() EndInit() block.
		/// </summary>
		void System.ComponentModel.ISupportInitialize.BeginInit()
		{
			// Nested BeginInit calls just count up; layout waits until the matching EndInit brings
			// the count back to zero.
			nInitUpDownCounter++;
		}
		void System.ComponentModel.ISupportInitialize.EndInit()
		{
			nInitUpDownCounter--;
			if (nInitUpDownCounter == 0)
			{
				PerformInit();
			}
		}

		int nInitUpDownCounter = 0;

		#endregion




	}
}
