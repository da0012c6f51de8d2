using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	[ToolboxItem(false)]// prevents the FlexWizardPage in the toolbox. Needed for cases when architects accidently double click the toolbox icon, when under the expectation that it is the wiz start button.
	public class FlexWizardPage : de.dordato.framework.matrix.SubPage, de.dordato.winforms.IFlexWizardPage, de.dordato.winforms.Navigatable
	{
		private System.ComponentModel.IContainer components;
		
		private bool _UserInputIsComplete = false;
		/// <remarks>Is true per default, because in older tools, pages where constructed this way. It is undocumented. It is not clear, why is it needed.
		/// Each page should or could pass this information itself.</remarks>
		public bool DirectionForward=true;

		private System.Windows.Forms.DialogResult _DialogResult = System.Windows.Forms.DialogResult.None;

		#region Implementation of IFlexWizardPage
		#region IFlexWizardPage.ResetUserInput
		/// <summary>
		/// This forwards to the virtual method, so a subclass override also runs when the page is
		/// called through the interface.
		/// </summary>
		void IFlexWizardPage.ResetUserInput() {
			ResetUserInput();
		}
        /// <summary>
        /// This method must be overridden by inheriting classes.
        /// </summary>
		[System.ComponentModel.Description("This method must be overridden by inheriting classes.")]
         public virtual void ResetUserInput() {
		   // Pages that do not override this throw when the wizard resets them.
		   throw new System.NotImplementedException("This method must be overridden by inheriting classes.");
         }

		#endregion
		#region IFlexWizardPage.UserInputIsComplete
		/// <summary>
		/// This is read-only through the interface. Subclasses change the value through
		/// SetUserInputIsComplete, which also raises the change event.
		/// </summary>
		bool IFlexWizardPage.UserInputIsComplete { get { return _UserInputIsComplete;} }
		
		/// <summary>
		/// Raises the new UserInputIsCompleteChanged event if necessary.
		/// A inheriting class may override this method.
		/// </summary>
		/// <param name="value">The new state for UserInputIsComplete</param>
		/// <returns>No return value.</returns>
		/// <remarks>The inheriting class should call this method instead of assigning the private variable directly.</remarks>
		[System.ComponentModel.Description("A inheriting class may override this method. The inheriting class should call this method instead of assigning the private variable directly.")]
		protected virtual void SetUserInputIsComplete(bool value) {
			// Setting the current value again raises no event, so handlers see only real
			// transitions.
			if(value==_UserInputIsComplete) return;
			_UserInputIsComplete=value;
			// The field is updated before the event fires, so handlers reading UserInputIsComplete
			// get the new value.
			WinFormUtils.FireEventSynchronizedIgnoreExceptions(_UserInputIsCompleteChanged, this, EventArgs.Empty);
		}

		/// <summary>
		/// Indicate that this event is a multicast event. Private handler field due to FxCop EventsShouldBeMultiCast recommendation.
		/// </summary>
		private event EventHandler _UserInputIsCompleteChanged;
		/// <summary>
		/// Handlers can only be attached through an IFlexWizardPage reference, because the backing
		/// event is private.
		/// </summary>
		event EventHandler IFlexWizardPage.UserInputIsCompleteChanged {
			add { _UserInputIsCompleteChanged += value; }
			remove { _UserInputIsCompleteChanged -= value; }
		}
		#endregion
		#region IFlexWizardPage.SkipThisPage
		/// <summary>
		/// By default no page is skipped. Override to return true for pages the wizard should pass
		/// over.
		/// </summary>
		protected virtual bool SkipThisPage { get { return false;} }
		bool IFlexWizardPage.SkipThisPage { get { return SkipThisPage;} }
		#endregion
		#region IFlexWizardPage.TitleText
		/// <summary>
		/// The title of the page. Can be overridden by subclasses.
		/// </summary>
		/// <value>Returns null. Can be overridden by inheriting classes.</value>
		public virtual string TitleText { get { return null;} }
		/// <summary>
		/// This forwards to the virtual property, so subclass titles reach interface callers. The
		/// default null means the page has no title of its own.
		/// </summary>
		string IFlexWizardPage.TitleText { get { return TitleText;} }
		#endregion
		#endregion
		#region Implementation of Interface Navigatable
		/// <summary>
		/// Indicates, that the Back Button is allowed (enabled).
		/// </summary>
		public virtual bool IsBackAllowed() {
			// By default every page allows going back. Override to disable the Back button for a
			// page.
			return true;
		}
		#endregion
		#region implementation of ModalDialogOwner
		/// <summary>
		/// Implements the interface of ModalDialogOwner. This indicates whether the dialog should be closed.
		/// If a value other than DialogResult.None is assigned, an implementing dialog will be notified.
		/// </summary>
		public System.Windows.Forms.DialogResult DialogResult {
			get {return _DialogResult;}
			// Only code in this assembly can assign this. Assigning the current value changes
			// nothing.
			internal set {
				if (value==_DialogResult) return;
				_DialogResult = value;
			}			
		}
		#endregion
		public FlexWizardPage()
		{
			components=null;
			// This call is required by the Windows Forms Designer.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Bereinigen Sie alle von Ihnen verwendeten Ressourcen.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// FlexWizardPage
			// 
			this.flexResize.SetAutoScale(this, false);
			this.Name = "FlexWizardPage";
			this.Size = new System.Drawing.Size(331, 311);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
