namespace Blizzard
{
    partial class Alerts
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
            this.AlertContent = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.Options = new System.Windows.Forms.ComboBox();
            this.OnlyStaff = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // AlertContent
            // 
            this.AlertContent.Location = new System.Drawing.Point(12, 12);
            this.AlertContent.Multiline = true;
            this.AlertContent.Name = "AlertContent";
            this.AlertContent.Size = new System.Drawing.Size(373, 173);
            this.AlertContent.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.button1.Location = new System.Drawing.Point(245, 191);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(140, 43);
            this.button1.TabIndex = 1;
            this.button1.Text = "Enviar Alerta";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Options
            // 
            this.Options.FormattingEnabled = true;
            this.Options.Location = new System.Drawing.Point(12, 191);
            this.Options.Name = "Options";
            this.Options.Size = new System.Drawing.Size(227, 21);
            this.Options.TabIndex = 2;
            // 
            // OnlyStaff
            // 
            this.OnlyStaff.AutoSize = true;
            this.OnlyStaff.Location = new System.Drawing.Point(13, 216);
            this.OnlyStaff.Name = "OnlyStaff";
            this.OnlyStaff.Size = new System.Drawing.Size(129, 17);
            this.OnlyStaff.TabIndex = 3;
            this.OnlyStaff.Text = "¿Enviar sólo a Staffs?";
            this.OnlyStaff.UseVisualStyleBackColor = true;
            // 
            // Alerts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(397, 238);
            this.Controls.Add(this.OnlyStaff);
            this.Controls.Add(this.Options);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.AlertContent);
            this.Name = "Alerts";
            this.Text = "Alerts";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox AlertContent;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox Options;
        private System.Windows.Forms.CheckBox OnlyStaff;
    }
}
