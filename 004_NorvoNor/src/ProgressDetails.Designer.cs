using System.Windows.Forms;

namespace NorvoNor
{
    partial class ProgressDetails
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
            this.m_gridDetails = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridDetails)).BeginInit();
            this.SuspendLayout();
            // 
            // m_gridDetails
            // 
            this.m_gridDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_gridDetails.Location = new System.Drawing.Point(4, 4);
            this.m_gridDetails.Name = "m_gridDetails";
            this.m_gridDetails.Size = new System.Drawing.Size(113, 90);
            this.m_gridDetails.TabIndex = 0;
            // 
            // ProgressDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_gridDetails);
            this.Name = "ProgressDetails";
            this.Load += new System.EventHandler(this.ProgressDetails_Load);
            this.Resize += new System.EventHandler(this.ProgressDetails_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.m_gridDetails)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code

        private DataGridView m_gridDetails;
    }
}
