namespace ZenroRa.UI
{
    partial class CustomDownArrow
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
            this.downArrow = new System.Windows.Forms.PictureBox();
            this.downarrowhighlight = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.downArrow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.downarrowhighlight)).BeginInit();
            this.SuspendLayout();
            // 
            // downArrow
            // 
            this.downArrow.Image = global::ZenroRa.Properties.Resources.downarrow1;
            this.downArrow.Location = new System.Drawing.Point(0, 0);
            this.downArrow.Name = "downArrow";
            this.downArrow.Size = new System.Drawing.Size(14, 19);
            this.downArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.downArrow.TabIndex = 0;
            this.downArrow.TabStop = false;
            this.downArrow.Click += new System.EventHandler(this.downArrow_Click);
            // 
            // downarrowhighlight
            // 
            this.downarrowhighlight.Image = global::ZenroRa.Properties.Resources.downarrowhighlight1;
            this.downarrowhighlight.Location = new System.Drawing.Point(0, 0);
            this.downarrowhighlight.Name = "downarrowhighlight";
            this.downarrowhighlight.Size = new System.Drawing.Size(14, 19);
            this.downarrowhighlight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.downarrowhighlight.TabIndex = 1;
            this.downarrowhighlight.TabStop = false;
            this.downarrowhighlight.Click += new System.EventHandler(this.downarrowhighlight_Click);
            // 
            // CustomDownArrow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.downarrowhighlight);
            this.Controls.Add(this.downArrow);
            this.Name = "CustomDownArrow";
            this.Size = new System.Drawing.Size(14, 18);
            ((System.ComponentModel.ISupportInitialize)(this.downArrow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.downarrowhighlight)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox downArrow;
        private System.Windows.Forms.PictureBox downarrowhighlight;
    }
}
