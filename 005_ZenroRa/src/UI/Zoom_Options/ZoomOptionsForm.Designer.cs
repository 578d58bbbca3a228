namespace ZenroRa.UI.Zoom_Options
{
    partial class ZoomOptionsForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.m_btnDataLeafs = new System.Windows.Forms.Button();
            this.m_btnZoomInAllLevels = new System.Windows.Forms.Button();
            this.m_btnZoomIn2Leaf = new System.Windows.Forms.Button();
            this.m_btnRegularZoom = new System.Windows.Forms.Button();
            this.m_comboZoomSymmetric = new System.Windows.Forms.ComboBox();
            this.m_comboZoomParentRetention = new System.Windows.Forms.ComboBox();
            this.m_comboZoomType = new System.Windows.Forms.ComboBox();
            this.m_btnRun = new System.Windows.Forms.Button();
            this.m_btnZoomOut = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_btnDataLeafs
            // 
            this.m_btnDataLeafs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnDataLeafs.Image = global::ZenroRa.Properties.Resources.zoomLeafLevel;
            this.m_btnDataLeafs.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnDataLeafs.Location = new System.Drawing.Point(13, 99);
            this.m_btnDataLeafs.Name = "m_btnDataLeafs";
            this.m_btnDataLeafs.Size = new System.Drawing.Size(121, 23);
            this.m_btnDataLeafs.TabIndex = 8;
            this.m_btnDataLeafs.Text = "Data Leaf Levels";
            this.m_btnDataLeafs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnDataLeafs.UseVisualStyleBackColor = true;
            this.m_btnDataLeafs.Click += new System.EventHandler(this.DataLeafs_Click);
            // 
            // m_btnZoomInAllLevels
            // 
            this.m_btnZoomInAllLevels.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnZoomInAllLevels.Image = global::ZenroRa.Properties.Resources.zoomAllLevels;
            this.m_btnZoomInAllLevels.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomInAllLevels.Location = new System.Drawing.Point(13, 70);
            this.m_btnZoomInAllLevels.Name = "m_btnZoomInAllLevels";
            this.m_btnZoomInAllLevels.Size = new System.Drawing.Size(121, 23);
            this.m_btnZoomInAllLevels.TabIndex = 7;
            this.m_btnZoomInAllLevels.Text = "All Levels";
            this.m_btnZoomInAllLevels.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomInAllLevels.UseVisualStyleBackColor = true;
            this.m_btnZoomInAllLevels.Click += new System.EventHandler(this.ZoomInAllLevels_Click);
            // 
            // m_btnZoomIn2Leaf
            // 
            this.m_btnZoomIn2Leaf.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnZoomIn2Leaf.Image = global::ZenroRa.Properties.Resources.zoomLeafLevel;
            this.m_btnZoomIn2Leaf.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomIn2Leaf.Location = new System.Drawing.Point(13, 41);
            this.m_btnZoomIn2Leaf.Name = "m_btnZoomIn2Leaf";
            this.m_btnZoomIn2Leaf.Size = new System.Drawing.Size(121, 23);
            this.m_btnZoomIn2Leaf.TabIndex = 6;
            this.m_btnZoomIn2Leaf.Text = "Leaf Level";
            this.m_btnZoomIn2Leaf.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomIn2Leaf.UseVisualStyleBackColor = true;
            this.m_btnZoomIn2Leaf.Click += new System.EventHandler(this.ZoomIn2Leaf_Click);
            // 
            // m_btnRegularZoom
            // 
            this.m_btnRegularZoom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnRegularZoom.Image = global::ZenroRa.Properties.Resources.zoomNextLevel;
            this.m_btnRegularZoom.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnRegularZoom.Location = new System.Drawing.Point(13, 12);
            this.m_btnRegularZoom.Name = "m_btnRegularZoom";
            this.m_btnRegularZoom.Size = new System.Drawing.Size(121, 23);
            this.m_btnRegularZoom.TabIndex = 5;
            this.m_btnRegularZoom.Text = "Next Level";
            this.m_btnRegularZoom.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnRegularZoom.UseVisualStyleBackColor = true;
            this.m_btnRegularZoom.Click += new System.EventHandler(this.RegularZoom_Click);
            // 
            // m_comboZoomSymmetric
            // 
            this.m_comboZoomSymmetric.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboZoomSymmetric.FormattingEnabled = true;
            this.m_comboZoomSymmetric.Location = new System.Drawing.Point(12, 177);
            this.m_comboZoomSymmetric.Name = "m_comboZoomSymmetric";
            this.m_comboZoomSymmetric.Size = new System.Drawing.Size(121, 21);
            this.m_comboZoomSymmetric.TabIndex = 10;
            // 
            // m_comboZoomParentRetention
            // 
            this.m_comboZoomParentRetention.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboZoomParentRetention.FormattingEnabled = true;
            this.m_comboZoomParentRetention.Location = new System.Drawing.Point(12, 204);
            this.m_comboZoomParentRetention.Name = "m_comboZoomParentRetention";
            this.m_comboZoomParentRetention.Size = new System.Drawing.Size(121, 21);
            this.m_comboZoomParentRetention.TabIndex = 11;
            // 
            // m_comboZoomType
            // 
            this.m_comboZoomType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboZoomType.FormattingEnabled = true;
            this.m_comboZoomType.Location = new System.Drawing.Point(12, 150);
            this.m_comboZoomType.Name = "m_comboZoomType";
            this.m_comboZoomType.Size = new System.Drawing.Size(121, 21);
            this.m_comboZoomType.TabIndex = 9;
            // 
            // m_btnRun
            // 
            this.m_btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnRun.Location = new System.Drawing.Point(62, 251);
            this.m_btnRun.Name = "m_btnRun";
            this.m_btnRun.Size = new System.Drawing.Size(75, 23);
            this.m_btnRun.TabIndex = 12;
            this.m_btnRun.Text = "Zoom";
            this.m_btnRun.UseVisualStyleBackColor = true;
            this.m_btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // m_btnZoomOut
            // 
            this.m_btnZoomOut.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnZoomOut.Image = global::ZenroRa.Properties.Resources.zoomOutIcon16;
            this.m_btnZoomOut.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomOut.Location = new System.Drawing.Point(14, 121);
            this.m_btnZoomOut.Name = "m_btnZoomOut";
            this.m_btnZoomOut.Size = new System.Drawing.Size(121, 23);
            this.m_btnZoomOut.TabIndex = 13;
            this.m_btnZoomOut.Text = "Parent";
            this.m_btnZoomOut.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnZoomOut.UseVisualStyleBackColor = true;
            this.m_btnZoomOut.Click += new System.EventHandler(this.ZoomOut_Click);
            // 
            // ZoomOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(147, 283);
            this.Controls.Add(this.m_btnZoomOut);
            this.Controls.Add(this.m_comboZoomSymmetric);
            this.Controls.Add(this.m_comboZoomParentRetention);
            this.Controls.Add(this.m_comboZoomType);
            this.Controls.Add(this.m_btnRun);
            this.Controls.Add(this.m_btnDataLeafs);
            this.Controls.Add(this.m_btnZoomInAllLevels);
            this.Controls.Add(this.m_btnRegularZoom);
            this.Controls.Add(this.m_btnZoomIn2Leaf);
            this.Name = "ZoomOptionsForm";
            this.Text = "Zoom Options";
            this.Load += new System.EventHandler(this.ZoomOptions_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button m_btnDataLeafs;
        private System.Windows.Forms.Button m_btnZoomInAllLevels;
        private System.Windows.Forms.Button m_btnZoomIn2Leaf;
        private System.Windows.Forms.Button m_btnRegularZoom;
        private System.Windows.Forms.ComboBox m_comboZoomSymmetric;
        private System.Windows.Forms.ComboBox m_comboZoomParentRetention;
        private System.Windows.Forms.ComboBox m_comboZoomType;
        private System.Windows.Forms.Button m_btnRun;
        private System.Windows.Forms.Button m_btnZoomOut;
    }
}
