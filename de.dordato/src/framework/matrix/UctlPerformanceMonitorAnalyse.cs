/*
 * A tab page control derived from SubPage, sized 630 by 350, whose setup attaches handlers to the
 * navigationHelper's Connected, Activated and DeActivated events. On Connected, it subscribes to
 * the FontsChanged and DesignChanged events of MF.Services. Every handler after that subscription
 * has an empty body.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.framework.matrix;

namespace de.dordato.framework.matrix
{
  public class UctlPerformanceMonitorAnalyse : SubPage
  {
    #region "Проектирование дизайнера"
    /// <summary>
    /// Stays null, since InitializeComponent never assigns it, so Dispose skips it.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    public UctlPerformanceMonitorAnalyse()
    {
      // Without this call none of the navigationHelper handlers are attached, so the MF.Services
      // subscriptions never happen.
      this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.components != null)
        {
          this.components.Dispose();
        }
      }
      // Runs for both disposing values, after the owned components are released.
      base.Dispose(disposing);
    }
    
    /// <summary>
    /// Each BeginInit is paired with an EndInit after the settings, and ResumeLayout(false) resumes
    /// layout without forcing an immediate pass.
    /// </summary>
    private void InitializeComponent()
    {
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
      this.SuspendLayout();
      // 
      // navigationHelper
      // 
      this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
      this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
      this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
      // 
      // UctlPerformanceMonitorAnalyse
      // 
      this.Name = "UctlPerformanceMonitorAnalyse";
      this.Size = new Size(630, 350);
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
      this.ResumeLayout(false);
      
    }
    #endregion "Проектирование дизайнера"
    
    #region "Подписка на события"
    /// <summary>
    /// Событие подключения вкладки к фреймворку
    /// </summary>
    private void navigationHelper_Connected(object sender, EventArgs e)
    {
      //Подписка на события установки шрифтов
      MF.Services.FontsChanged += new EventHandler(Services_FontsChanged);
      //Подписка на событие установки схемы оформления
      MF.Services.DesignChanged += new EventHandler(Services_DesignChanged);
    }
    /// <summary>
    /// Событие активации вкладки на форме (Успешное событие)
    /// </summary>
    private void navigationHelper_Activated(object sender, EventArgs e)
    {
    }
    
    /// <summary>
    /// Событие деактивации вкладки на форме
    /// </summary>
    private void navigationHelper_DeActivated(object sender, EventArgs e)
    {
    }
    
    /// <summary>
    /// Обрабатывает событие изменения оформления
    /// </summary>
    private void Services_DesignChanged(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Обрабатывает событие изменения шрифта
    /// </summary>
    private void Services_FontsChanged(object sender, EventArgs e)
    {
    }
    
    #endregion "Подписка на события"
  }
}
