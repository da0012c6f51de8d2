/*
 * Base dialog form that carries a navigation controller, a navigation helper and a translator, and
 * hands keys it does not handle to the task bar. When MF.Services is present, it must be opened
 * through ShowDialogUsingTaskBar. That method cascades the global navigation controller to this
 * form's controller and sets a flag that OnLoad checks before loading. It activates the helper
 * around ShowDialog and resets both in a finally block. Without MF.Services the form loads
 * normally as a standalone window.
 */
namespace de.dordato.framework.matrix
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	
	using de.dordato.tl;
	using de.dordato.tl.winforms;

	using de.dordato.winforms;
	using de.dordato.pm.winforms;
	
	using de.dordato.framework.matrix;
	
	public class FormWithTouchInput : System.Windows.Forms.Form,
							   de.dordato.winforms.Navigatable
	{
		private System.ComponentModel.IContainer components;

		protected de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		protected de.dordato.winforms.NavigationHelper navigationHelper;
		protected de.dordato.winforms.NavigationController navigationController;


		public FormWithTouchInput()
		{
			InitializeComponent();

			KeyPreview = true; 
			if (MF.Services != null && MF.Services.NavigationController != null && MF.Services.NavigationController.NavigatableContainer != null)
			{
				// Every instance hands its controller the same static touch input form and resets
				// that form's bounds.
				navigationController.TouchInput = pmTouchInputForm;
				// Top-left is the container's origin in screen coordinates; height is the main
				// client height minus the header, e.g. 768 - 60 = 708.
				Rectangle trg = new Rectangle(MF.Services.NavigationController.NavigatableContainer.PointToScreen(new Point(0, 0)),
					new Size(MF.Services.NavigationController.NavigatableContainer.Width, MF.Services.FormMain.ClientSize.Height- MF.Services.HeaderHeight));
				pmTouchInputForm.Bounds = trg;
				// Manual start position makes the window open at the Bounds just set.
				pmTouchInputForm.StartPosition = FormStartPosition.Manual;
			}
		}

		/// <summary>
		/// Created once for the type and shared by all instances.
		/// </summary>
		private static PmTouchInputForm pmTouchInputForm = new PmTouchInputForm();
		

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
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.navigationController = new de.dordato.winforms.NavigationController(this.components);
			this.navigationHelper = new de.dordato.winforms.NavigationHelper(this.components);
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationController
			// 
			this.navigationController.CascadedNavigationController = null;
			this.navigationController.ControlNavigationTarget = true;
			this.navigationController.NavigatableContainer = this;
			this.navigationController.NavigationEnabled = true;
			this.navigationController.TouchInput = null;
			this.navigationController.UseTouchInput = false;
			// 
			// navigationHelper
			// 
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = null;
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// FormWithTouchInput
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(696, 453);
			this.Name = "FormWithTouchInput";
			this.Text = "FormWithTouchInput";
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			this.ResumeLayout(false);

		}
		#region Methods
		
		/// <summary>
		/// True only while ShowDialogUsingTaskBar runs; OnLoad reads it to allow loading.
		/// </summary>
		private bool bIsShowDialogUsingTaskBarCalled = false;

		/// <summary>
		/// KeyPreview lets the form see keys from child controls first; the task bar only gets keys
		/// nobody marked handled.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			if (e.Handled == false && MF.Services != null)
			{
				MF.Services.MatrixTaskBar.PerformKeyDown(e);
			}		
		}
	
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
				
			if (e.Handled == false && MF.Services != null)
			{
				MF.Services.MatrixTaskBar.PerformKeyUp(e);
			}		
		}

		
		protected override void OnLoad (System.EventArgs e)
		{
			// Loads normally when opened through ShowDialogUsingTaskBar or standalone; any other Show or
			// ShowDialog throws while panel services exist.
			if (bIsShowDialogUsingTaskBarCalled == true || MF.Services == null)
			{
				base.OnLoad(e);

				// not in constructor because FormWithTouchInput must be openable standalone also
				if (MF.Services != null && MF.Services.NavigationController != null)
				{
					navigationController.SetNavigationTarget(this, true);
					// Takes over the global touch input setting.
					navigationController.UseTouchInput = MF.Services.NavigationController.UseTouchInput;
				}
                
				this.winFormTranslator.StartTranslate();
			}
			else
			{
				if (MF.Services != null)
				{
					throw new System.ApplicationException("FormWithTouchInput must not be shown with 'Show()' or 'ShowDialog()'. Use 'ShowDialogUsingTatsBar()' instead!");
				}
			}
		}
		#endregion

		#region Properties
		public de.dordato.winforms.NavigationHelper NavigationHelper
		{
			get
			{
				return navigationHelper;
			}
		}

		public de.dordato.winforms.NavigationController NavigationController
		{
			get
			{
				return navigationController;
			}
		}
		#endregion

		#region Methods
		public virtual DialogResult ShowDialogUsingTaskBar(IWin32Window owner)
		{
			DialogResult diaRes = DialogResult.None;

			try
			{
				// The cascade and flag must be set before ShowDialog, because OnLoad runs inside
				// it.
				MF.Services.NavigationController.CascadedNavigationController = NavigationController;
				bIsShowDialogUsingTaskBarCalled = true;

				NavigationHelper.Connect(null);
				NavigationHelper.SetParentNavigatable(this, NavigationController);
				NavigationHelper.Activate();

				// Blocks until the dialog closes; if it throws, DeActivate and DisConnect are
				// skipped.
				diaRes = this.ShowDialog(owner);

				NavigationHelper.DeActivate();
				NavigationHelper.DisConnect();
			}
			finally
			{
				// Cleared so a later plain Show or ShowDialog throws again in OnLoad.
				bIsShowDialogUsingTaskBarCalled = false;
				
				MF.Services.NavigationController.CascadedNavigationController = null;
			}

			return diaRes;
		}
		#endregion
	}
}
