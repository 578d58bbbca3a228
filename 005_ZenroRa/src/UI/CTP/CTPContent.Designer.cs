namespace ZenroRa.UI.CTP {
    partial class CTPContent {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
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
            m_layoutMain = new System.Windows.Forms.TableLayoutPanel();
            m_labelHeader = new System.Windows.Forms.Label();
            m_treeTasks = new System.Windows.Forms.TreeView();
            m_progressTasks = new System.Windows.Forms.ProgressBar();
            m_layoutMain.SuspendLayout();
            SuspendLayout();
            // 
            // m_layoutMain
            // 
            m_layoutMain.AutoSize = true;
            m_layoutMain.ColumnCount = 1;
            m_layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_layoutMain.Controls.Add(m_labelHeader, 0, 0);
            m_layoutMain.Controls.Add(m_treeTasks, 0, 1);
            m_layoutMain.Controls.Add(m_progressTasks, 0, 2);
            m_layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            m_layoutMain.Location = new System.Drawing.Point(0, 0);
            m_layoutMain.Name = "m_layoutMain";
            m_layoutMain.RowCount = 3;
            m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            m_layoutMain.Size = new System.Drawing.Size(286, 490);
            m_layoutMain.TabIndex = 0;
            // 
            // m_labelHeader
            // 
            m_labelHeader.AutoSize = true;
            m_labelHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            m_labelHeader.Location = new System.Drawing.Point(3, 0);
            m_labelHeader.Name = "m_labelHeader";
            m_labelHeader.Size = new System.Drawing.Size(280, 13);
            m_labelHeader.TabIndex = 0;
            m_labelHeader.Text = "label1";
            // 
            // m_treeTasks
            // 
            m_treeTasks.Location = new System.Drawing.Point(3, 16);
            m_treeTasks.Name = "m_treeTasks";
            m_treeTasks.Size = new System.Drawing.Size(280, 448);
            m_treeTasks.TabIndex = 1;
            m_treeTasks.NodeMouseDoubleClick += m_treeTasks_NodeMouseDoubleClick;
            // 
            // m_progressTasks
            // 
            m_progressTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            m_progressTasks.Location = new System.Drawing.Point(3, 470);
            m_progressTasks.Name = "m_progressTasks";
            m_progressTasks.Size = new System.Drawing.Size(280, 18);
            m_progressTasks.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            m_progressTasks.TabIndex = 2;
            // 
            // CTPContent
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(m_layoutMain);
            Name = "CTPContent";
            Size = new System.Drawing.Size(286, 490);
            Load += CTPContent_Load;
            m_layoutMain.ResumeLayout(false);
            m_layoutMain.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_layoutMain;
        private System.Windows.Forms.Label m_labelHeader;
        private System.Windows.Forms.TreeView m_treeTasks;
        private System.Windows.Forms.ProgressBar m_progressTasks;
        private System.Windows.Forms.TreeNode m_oLastCheckedNode;
        private TaskHierarchy m_oTasks;
    }
}
