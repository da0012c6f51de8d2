namespace de.dordato.pm.winforms
{
    partial class PviServicePmXfer
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pmDataGroup = new PmDataGroup(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).BeginInit();
            this.pmDataGroup.PmDataViewName = "";
            this.pmDataGroup.PmId = "";
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).EndInit();
        }

        #endregion


    }
}
