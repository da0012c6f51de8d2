/*
 * Base user control for matrix pages. It creates navigation, resize, translation and
 * touch-keyboard helpers inside one shared component container, and starts translation on load
 * only when services are present. It counts nested BeginInit/EndInit calls so that PerformInit
 * runs only when the outermost EndInit completes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// SubPage derived form UserControl.
	/// </summary>
	[ToolboxItem(false), ToolboxBitmap(typeof(SubPage))]
	public class SubPage : System.Windows.Forms.UserControl, de.dordato.interfaces.NonTranslatable, de.dordato.winforms.Navigatable, System.ComponentModel.ISupportInitialize, de.dordato.interfaces.ISupportConnectable
	{
		#region declarations
		/// <summary>
		/// Immutable bundle of a page with a navigation id and label, fixed at construction.
		/// </summary>
		public class NavigationSet
		{
			public readonly SubPage SubPage;
			public readonly string NavId;
			public readonly string NavLabel;
			
			public NavigationSet( SubPage subPage, string sNavId, string sNavLabel )
			{
				SubPage  = subPage;
				NavId    = sNavId;
				NavLabel = sNavLabel;
			}
		}
		
		protected NavigationHelper navigationHelper;
		protected FlexResize flexResize;
		protected de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		protected de.dordato.pm.winforms.PmMiniTouchKeyboardController pmMiniTouchKeyboardController;
		private System.ComponentModel.IContainer components;
		#endregion declarations

		#region constructor
		public SubPage()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		#endregion constructor

		#region Load and Dispose
		protected override void OnLoad( System.EventArgs e )
		{
			base.OnLoad( e );

			// Only start translation, if the services are loaded, i.e. the
			// TL controls are in 'normal' mode. In all design environments (designer mode, su mode)
			// the services are not set, which will result into an exception.
			if( MF.Services != null )
			{
				// This runs after base.OnLoad, so any Load event handlers have already run when
				// translation starts.
				this.winFormTranslator.StartTranslate();
			}
		}
		
				/// <summary>
				/// Disposing the container covers the four helpers that were constructed with it in
				/// InitializeComponent.
				/// </summary>
				protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Load and Dispose

		#region Generated Code
		private void InitializeComponent()
		{
			components               = new System.ComponentModel.Container();
			navigationHelper         = new de.dordato.winforms.NavigationHelper(components);
			flexResize               = new de.dordato.winforms.FlexResize(components);
			winFormTranslator        = new de.dordato.tl.winforms.WinFormTranslator(components);
			pmMiniTouchKeyboardController = new de.dordato.pm.winforms.PmMiniTouchKeyboardController(components);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			// 
			// navigationHelper
			// 
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = null;
			// 
			// flexResize
			// 
			this.flexResize.ParentForm = this;
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// SubPage
			// 
			this.Name = "SubPage";
			this.Size = new System.Drawing.Size(1024, 616);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
		}
		#endregion  Generated Code

		#region design accommodation
		/// <summary>
		/// Nesting counter for ISupportInitialize. For example, after two BeginInit calls, the
		/// first EndInit leaves 1 and skips PerformInit. The second EndInit reaches 0 and calls it.
		/// </summary>
		protected int initializeDepth = 0;

		protected virtual void PerformInit()
		{
			if( initializeDepth < 1 )
			{
			}
		}
		
		public virtual void BeginInit()
		{
			initializeDepth++;
		}

		public virtual void EndInit()
		{
			initializeDepth--;
			if( initializeDepth < 1 )
				PerformInit();
		}
		#endregion  design accommodation

		#region ISupportConnectable methods

		/// <summary>
		/// Virtual hooks that derived pages override to attach or detach their connections.
		/// </summary>
		public virtual void Disconnect()
		{
		}

		public virtual void Connect()
		{
		}
		#endregion ISupportConnectable methods

		#region Public NavigationHelper and PmMiniTouchKeyboardController
		public NavigationHelper NavigationHelper
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return this.navigationHelper; }
		}
		public de.dordato.pm.winforms.PmMiniTouchKeyboardController PmMiniTouchKeyboardController
    {
			get { return this.pmMiniTouchKeyboardController; }
		}
    #endregion Public NavigationHelper and PmMiniTouchKeyboardController
	}
}
