namespace Sumo.TheSumoGame
{
    partial class TheSumoPanel
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tm = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tm
            // 
            this.tm.Interval = 15;
            this.tm.Tick += new System.EventHandler(this.tm_Tick);
            // 
            // TheSumoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "TheSumoPanel";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TheSumoPanel_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TheSumoPanel_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TheSumoPanel_MouseMove);
            this.Resize += new System.EventHandler(this.TheSumoPanel_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer tm;

    }
}
