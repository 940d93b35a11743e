namespace Blizzard
{
    partial class BlizzardForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.Log = new System.Windows.Forms.TextBox();
            this.Command = new System.Windows.Forms.TextBox();
            this.UsersConnected = new System.Windows.Forms.Label();
            this.OpenAlerts = new System.Windows.Forms.Button();
            this.OpenLicences = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Log
            // 
            this.Log.Location = new System.Drawing.Point(12, 12);
            this.Log.Multiline = true;
            this.Log.Name = "Log";
            this.Log.ReadOnly = true;
            this.Log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Log.Size = new System.Drawing.Size(600, 330);
            this.Log.TabIndex = 0;
            // 
            // Command
            // 
            this.Command.Location = new System.Drawing.Point(12, 348);
            this.Command.Name = "Command";
            this.Command.Size = new System.Drawing.Size(600, 20);
            this.Command.TabIndex = 1;
            this.Command.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Command_KeyDown);
            // 
            // UsersConnected
            // 
            this.UsersConnected.AutoSize = true;
            this.UsersConnected.Location = new System.Drawing.Point(12, 382);
            this.UsersConnected.Name = "UsersConnected";
            this.UsersConnected.Size = new System.Drawing.Size(120, 13);
            this.UsersConnected.TabIndex = 2;
            this.UsersConnected.Text = "Usuarios conectados: 0";
            // 
            // OpenAlerts
            // 
            this.OpenAlerts.Location = new System.Drawing.Point(352, 374);
            this.OpenAlerts.Name = "OpenAlerts";
            this.OpenAlerts.Size = new System.Drawing.Size(125, 28);
            this.OpenAlerts.TabIndex = 3;
            this.OpenAlerts.Text = "Alertas";
            this.OpenAlerts.UseVisualStyleBackColor = true;
            this.OpenAlerts.Click += new System.EventHandler(this.OpenAlerts_Click);
            // 
            // OpenLicences
            // 
            this.OpenLicences.Location = new System.Drawing.Point(487, 374);
            this.OpenLicences.Name = "OpenLicences";
            this.OpenLicences.Size = new System.Drawing.Size(125, 28);
            this.OpenLicences.TabIndex = 4;
            this.OpenLicences.Text = "Licencias";
            this.OpenLicences.UseVisualStyleBackColor = true;
            this.OpenLicences.Click += new System.EventHandler(this.OpenLicences_Click);
            // 
            // BlizzardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 411);
            this.Controls.Add(this.OpenLicences);
            this.Controls.Add(this.OpenAlerts);
            this.Controls.Add(this.UsersConnected);
            this.Controls.Add(this.Command);
            this.Controls.Add(this.Log);
            this.Name = "BlizzardForm";
            this.Text = "Blizzard Emulator";
            this.Load += new System.EventHandler(this.BlizzardForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BlizzardForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox Log;
        private System.Windows.Forms.TextBox Command;
        private System.Windows.Forms.Label UsersConnected;
        private System.Windows.Forms.Button OpenAlerts;
        private System.Windows.Forms.Button OpenLicences;
    }
}
