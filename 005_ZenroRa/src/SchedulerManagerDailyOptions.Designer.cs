namespace ZenroRa
{
    partial class SchedulerManagerDailyOptions
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelEveryDays = new System.Windows.Forms.Label();
            this.comboEvery = new System.Windows.Forms.ComboBox();
            this.labelEvery = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelEveryDays
            // 
            this.labelEveryDays.AutoSize = true;
            this.labelEveryDays.Location = new System.Drawing.Point(101, 7);
            this.labelEveryDays.Name = "labelEveryDays";
            this.labelEveryDays.Size = new System.Drawing.Size(38, 13);
            this.labelEveryDays.TabIndex = 12;
            this.labelEveryDays.Text = "day (s)";
            // 
            // comboEvery
            // 
            this.comboEvery.FormattingEnabled = true;
            this.comboEvery.Location = new System.Drawing.Point(46, 4);
            this.comboEvery.Name = "comboEvery";
            this.comboEvery.Size = new System.Drawing.Size(49, 21);
            this.comboEvery.TabIndex = 11;
            // 
            // labelEvery
            // 
            this.labelEvery.AutoSize = true;
            this.labelEvery.Location = new System.Drawing.Point(6, 7);
            this.labelEvery.Name = "labelEvery";
            this.labelEvery.Size = new System.Drawing.Size(34, 13);
            this.labelEvery.TabIndex = 10;
            this.labelEvery.Text = "Every";
            // 
            // SchedulerManagerDailyInterval
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelEveryDays);
            this.Controls.Add(this.comboEvery);
            this.Controls.Add(this.labelEvery);
            this.Name = "SchedulerManagerDailyInterval";
            this.Size = new System.Drawing.Size(179, 29);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelEveryDays;
        private System.Windows.Forms.ComboBox comboEvery;
        private System.Windows.Forms.Label labelEvery;
    }
}
