/*
 * Shows the navigation menu tree in a MenuTreeViewer with two buttons beside it. Each time the
 * page is activated, the viewer is bound to the navigation controller's root node and set to show
 * non-visible menu items. The upper button switches between expanding and collapsing all nodes,
 * and the lower one switches non-visible items on and off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Zusammenfassung für PageMenuTreeView.
	/// </summary>
	[ToolboxItem(false)] public class PageMenuTreeView : Page, ISupportInitialize
	{
		#region Visuelle Steuerelemente

		private System.Windows.Forms.Label lblInVis;
		private de.dordato.pm.winforms.MenuTreeViewer menuTreeViewer;
		private de.dordato.winforms.FlexButton flexButtonExpand;
		private de.dordato.winforms.FlexButton flexButtonDetails;

		#endregion

		#region private Felder
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Counts open BeginInit calls. For example, BeginInit twice and then EndInit once leaves
		/// 1, so PerformInit is skipped until the second EndInit.
		/// </summary>
		private int	initializeDepth = 0;
		/// <summary>
		/// True after ExpandAll. It decides what the next expand click does and matches the button
		/// text: "-" when true, "+" when false.
		/// </summary>
		private bool bExpand = false;

		#endregion

		#region Konstruktor, Destruktor und Initializierung der Page

		public PageMenuTreeView()
		{
			// Initialisiert alle Eigenschaften durch den InitializeComponent-Aufruf, der vom 
			// Designer benötigt wird.
			InitializeComponent();
		}

		// Überschreibung von Dispose () um nicht vom Designer verwendete Ressourcen zu bereinigen.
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


		// Für die Designer-Unterstützung erforderliche Methode - der Inhalt der Methode
		// kann unter Verwendung des Code-Editors geändert werden.
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblInVis = new System.Windows.Forms.Label();
			this.menuTreeViewer = new de.dordato.pm.winforms.MenuTreeViewer();
			this.flexButtonExpand = new de.dordato.winforms.FlexButton();
			this.flexButtonDetails = new de.dordato.winforms.FlexButton();

			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			this.SuspendLayout();

			// NavigationHelper
			this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);

			// lblInVis
			this.lblInVis.Location = new System.Drawing.Point(0, 0);
			this.lblInVis.Name = "lblInVis";
			this.lblInVis.TabIndex = 0;
			this.winFormTranslator.SetTranslate(this.lblInVis, true);

			// menuTreeViewer
			this.menuTreeViewer.HorizontalConstraints = "35%;30%;";
			this.menuTreeViewer.Location = new System.Drawing.Point(0, 0);
			this.menuTreeViewer.Name = "menuTreeViewer";
			this.menuTreeViewer.RootNavNode = null;
			this.menuTreeViewer.ShowNonVisibleMenuItems = false;
			this.menuTreeViewer.Size = new System.Drawing.Size(520, 392);
			this.menuTreeViewer.TabIndex = 0;
 
			// flexButtonExpand
			this.flexButtonExpand.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexButtonExpand.Location = new System.Drawing.Point(528, 8);
			this.flexButtonExpand.Name = "flexButtonExpand";
			this.flexButtonExpand.Size = new System.Drawing.Size(48, 48);
			this.flexButtonExpand.TabIndex = 1;
			this.flexButtonExpand.Text = "+";
			this.winFormTranslator.SetTranslate(this.flexButtonExpand, true);
			this.flexButtonExpand.UseImageAreaForText = true;
			this.flexButtonExpand.Click += new System.EventHandler(this.flexButtonExpand_Click);

			// flexButtonDetails
			this.flexButtonDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexButtonDetails.Location = new System.Drawing.Point(528, 64);
			this.flexButtonDetails.Name = "flexButtonDetails";
			this.flexButtonDetails.Size = new System.Drawing.Size(48, 48);
			this.flexButtonDetails.TabIndex = 1;
			this.flexButtonDetails.Text = "Details Ein/Aus";
			this.winFormTranslator.SetTranslate(this.flexButtonDetails, true);
			this.flexButtonDetails.UseImageAreaForText = true;
			this.flexButtonDetails.WordWrap = true;
			this.flexButtonDetails.Click += new System.EventHandler(this.flexButtonDetails_Click);

			// PageMenuTreeView
			this.Controls.Add(this.flexButtonExpand);
			this.Controls.Add(this.menuTreeViewer);
			this.Controls.Add(this.flexButtonDetails);
			this.Name = "PageMenuTreeView";
			this.Size = new System.Drawing.Size(584, 392);

			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Does its work only outside any BeginInit/EndInit pair, that is, when the counter is
		/// below 1.
		/// </summary>
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if( !this.DesignMode )
				{
					// Event-Handler können hier zugewiesen werden
				}
				else
				{
					// zur Designzeit ist ein ausgeschalteter
					// Mode günstig
				}

			}
		}
		#region Implementierung von ISupportInitialize

		void ISupportInitialize.BeginInit()
		{
			initializeDepth++;
		}

		void ISupportInitialize.EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}
		#endregion

		#endregion

		#region Schnittstelle zum PageManager

		#region Methode navigationHelper_Connected

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
		}
		#endregion
		#region Methode navigationHelper_DeActivating

		private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		#endregion
		#region Methode navigationHelper_KeyPressed

		private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
		{
		}
		#endregion
		#region Methode navigationHelper_Activated

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{			
			de.dordato.winforms.NavNode navNode = de.dordato.framework.matrix.MF.Services.NavigationController.RootNode;
			
			// Every activation sets this to true, which overrides the designer default of false
			// and any earlier choice made with the details button.
			menuTreeViewer.ShowNonVisibleMenuItems = true;
			menuTreeViewer.RootNavNode = navNode;
		}
		#endregion

		#endregion

		#region Eventhandler

		private void flexButtonExpand_Click(object sender, EventArgs e)
		{
			// The flag decides the action, not the tree's own state. It starts false, so the first
			// click expands.
			if ( bExpand )
			{
				bExpand = false;
				menuTreeViewer.CollapseAll();
				flexButtonExpand.Text = "+";
			}
			else
			{
				menuTreeViewer.ExpandAll();
				bExpand = true;
				flexButtonExpand.Text = "-";
			}
		}

		private void flexButtonDetails_Click(object sender, EventArgs e)
		{
			// Flips the current setting, but the next activation sets it back to true.
			if (menuTreeViewer.ShowNonVisibleMenuItems)
                menuTreeViewer.ShowNonVisibleMenuItems = false;
			else
                menuTreeViewer.ShowNonVisibleMenuItems = true;
		}

		#endregion
	}
}
