namespace ZenroRa
{
    partial class SchedulerManagerWeeklyOptions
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
            this.flowLayoutWeekDays = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // flowLayoutWeekDays
            // 
            this.flowLayoutWeekDays.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutWeekDays.AutoScroll = true;
            this.flowLayoutWeekDays.Location = new System.Drawing.Point(0, 18);
            this.flowLayoutWeekDays.Name = "flowLayoutWeekDays";
            this.flowLayoutWeekDays.Size = new System.Drawing.Size(398, 51);
            this.flowLayoutWeekDays.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Run on following days:";
            // 
            // SchedulerManagerWeeklyOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutWeekDays);
            this.Name = "SchedulerManagerWeeklyOptions";
            this.Size = new System.Drawing.Size(398, 69);
            this.Load += new System.EventHandler(this.SchedulerManagerWeeklyInterval_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutWeekDays;
        private System.Windows.Forms.CheckBox[] m_arDaysOfWeekButtons;
        private System.Windows.Forms.Label label1;


    }
}
