using NorvoNor;
namespace ZenroRa.UI.Zoom_Options
{
    partial class ZoomOptionsModal
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnZoom = new System.Windows.Forms.Button();
            this.m_layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_groupExpansion = new ZenroRa.UI.Controls.SimpleGroupBox();
            this.m_radioExpansionAsymmetric = new System.Windows.Forms.RadioButton();
            this.m_radioExpansionSymmetric = new System.Windows.Forms.RadioButton();
            this.m_groupParentRetention = new ZenroRa.UI.Controls.SimpleGroupBox();
            this.m_radioParentNone = new System.Windows.Forms.RadioButton();
            this.m_radioParentBottom = new System.Windows.Forms.RadioButton();
            this.m_radioParentTop = new System.Windows.Forms.RadioButton();
            this.m_groupHierarchy = new ZenroRa.UI.Controls.SimpleGroupBox();
            this.m_radioHierarchyDescendents = new System.Windows.Forms.RadioButton();
            this.m_radioHierarchyLeaves = new System.Windows.Forms.RadioButton();
            this.m_radioHierarchyChildren = new System.Windows.Forms.RadioButton();
            this.m_layoutMain.SuspendLayout();
            this.m_groupExpansion.SuspendLayout();
            this.m_groupParentRetention.SuspendLayout();
            this.m_groupHierarchy.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.Location = new System.Drawing.Point(185, 307);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 0;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnZoom
            // 
            this.m_btnZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnZoom.Location = new System.Drawing.Point(104, 307);
            this.m_btnZoom.Name = "m_btnZoom";
            this.m_btnZoom.Size = new System.Drawing.Size(75, 23);
            this.m_btnZoom.TabIndex = 1;
            this.m_btnZoom.Text = "Zoom In";
            this.m_btnZoom.UseVisualStyleBackColor = true;
            this.m_btnZoom.Click += new System.EventHandler(this.m_btnZoom_Click);
            // 
            // m_layoutMain
            // 
            this.m_layoutMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_layoutMain.AutoSize = true;
            this.m_layoutMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutMain.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_layoutMain.ColumnCount = 1;
            this.m_layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutMain.Controls.Add(this.m_groupExpansion, 0, 2);
            this.m_layoutMain.Controls.Add(this.m_groupParentRetention, 0, 1);
            this.m_layoutMain.Controls.Add(this.m_groupHierarchy, 0, 0);
            this.m_layoutMain.Location = new System.Drawing.Point(12, 12);
            this.m_layoutMain.Name = "m_layoutMain";
            this.m_layoutMain.RowCount = 3;
            this.m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutMain.Size = new System.Drawing.Size(248, 289);
            this.m_layoutMain.TabIndex = 2;
            // 
            // m_groupExpansion
            // 
            this.m_groupExpansion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupExpansion.AutoSize = true;
            this.m_groupExpansion.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_groupExpansion.BackColor = System.Drawing.Color.Transparent;
            this.m_groupExpansion.Controls.Add(this.m_radioExpansionAsymmetric);
            this.m_groupExpansion.Controls.Add(this.m_radioExpansionSymmetric);
            this.m_groupExpansion.Location = new System.Drawing.Point(3, 211);
            this.m_groupExpansion.Name = "m_groupExpansion";
            this.m_groupExpansion.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.m_groupExpansion.Size = new System.Drawing.Size(242, 75);
            this.m_groupExpansion.TabIndex = 3;
            this.m_groupExpansion.TabStop = false;
            this.m_groupExpansion.Text = "Expansion";
            // 
            // m_radioExpansionAsymmetric
            // 
            this.m_radioExpansionAsymmetric.AutoSize = true;
            this.m_radioExpansionAsymmetric.Location = new System.Drawing.Point(6, 42);
            this.m_radioExpansionAsymmetric.Name = "m_radioExpansionAsymmetric";
            this.m_radioExpansionAsymmetric.Size = new System.Drawing.Size(78, 17);
            this.m_radioExpansionAsymmetric.TabIndex = 1;
            this.m_radioExpansionAsymmetric.TabStop = true;
            this.m_radioExpansionAsymmetric.Text = "Asymmetric";
            this.m_radioExpansionAsymmetric.UseVisualStyleBackColor = true;
            // 
            // m_radioExpansionSymmetric
            // 
            this.m_radioExpansionSymmetric.AutoSize = true;
            this.m_radioExpansionSymmetric.Location = new System.Drawing.Point(6, 19);
            this.m_radioExpansionSymmetric.Name = "m_radioExpansionSymmetric";
            this.m_radioExpansionSymmetric.Size = new System.Drawing.Size(73, 17);
            this.m_radioExpansionSymmetric.TabIndex = 0;
            this.m_radioExpansionSymmetric.TabStop = true;
            this.m_radioExpansionSymmetric.Text = "Symmetric";
            this.m_radioExpansionSymmetric.UseVisualStyleBackColor = true;
            // 
            // m_groupParentRetention
            // 
            this.m_groupParentRetention.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupParentRetention.AutoSize = true;
            this.m_groupParentRetention.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_groupParentRetention.BackColor = System.Drawing.Color.Transparent;
            this.m_groupParentRetention.Controls.Add(this.m_radioParentNone);
            this.m_groupParentRetention.Controls.Add(this.m_radioParentBottom);
            this.m_groupParentRetention.Controls.Add(this.m_radioParentTop);
            this.m_groupParentRetention.Location = new System.Drawing.Point(3, 107);
            this.m_groupParentRetention.Name = "m_groupParentRetention";
            this.m_groupParentRetention.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.m_groupParentRetention.Size = new System.Drawing.Size(242, 98);
            this.m_groupParentRetention.TabIndex = 3;
            this.m_groupParentRetention.TabStop = false;
            this.m_groupParentRetention.Text = "Parent Retention";
            // 
            // m_radioParentNone
            // 
            this.m_radioParentNone.AutoSize = true;
            this.m_radioParentNone.Location = new System.Drawing.Point(6, 65);
            this.m_radioParentNone.Name = "m_radioParentNone";
            this.m_radioParentNone.Size = new System.Drawing.Size(51, 17);
            this.m_radioParentNone.TabIndex = 2;
            this.m_radioParentNone.TabStop = true;
            this.m_radioParentNone.Text = "None";
            this.m_radioParentNone.UseVisualStyleBackColor = true;
            // 
            // m_radioParentBottom
            // 
            this.m_radioParentBottom.AutoSize = true;
            this.m_radioParentBottom.Location = new System.Drawing.Point(6, 42);
            this.m_radioParentBottom.Name = "m_radioParentBottom";
            this.m_radioParentBottom.Size = new System.Drawing.Size(58, 17);
            this.m_radioParentBottom.TabIndex = 1;
            this.m_radioParentBottom.TabStop = true;
            this.m_radioParentBottom.Text = "Bottom";
            this.m_radioParentBottom.UseVisualStyleBackColor = true;
            // 
            // m_radioParentTop
            // 
            this.m_radioParentTop.AutoSize = true;
            this.m_radioParentTop.Location = new System.Drawing.Point(6, 19);
            this.m_radioParentTop.Name = "m_radioParentTop";
            this.m_radioParentTop.Size = new System.Drawing.Size(44, 17);
            this.m_radioParentTop.TabIndex = 0;
            this.m_radioParentTop.TabStop = true;
            this.m_radioParentTop.Text = "Top";
            this.m_radioParentTop.UseVisualStyleBackColor = true;
            // 
            // m_groupHierarchy
            // 
            this.m_groupHierarchy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupHierarchy.AutoSize = true;
            this.m_groupHierarchy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_groupHierarchy.BackColor = System.Drawing.Color.Transparent;
            this.m_groupHierarchy.Controls.Add(this.m_radioHierarchyDescendents);
            this.m_groupHierarchy.Controls.Add(this.m_radioHierarchyLeaves);
            this.m_groupHierarchy.Controls.Add(this.m_radioHierarchyChildren);
            this.m_groupHierarchy.Location = new System.Drawing.Point(3, 3);
            this.m_groupHierarchy.Name = "m_groupHierarchy";
            this.m_groupHierarchy.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.m_groupHierarchy.Size = new System.Drawing.Size(242, 98);
            this.m_groupHierarchy.TabIndex = 0;
            this.m_groupHierarchy.TabStop = false;
            this.m_groupHierarchy.Text = "Zoom In Hierarchy";
            // 
            // m_radioHierarchyDescendents
            // 
            this.m_radioHierarchyDescendents.AutoSize = true;
            this.m_radioHierarchyDescendents.Location = new System.Drawing.Point(6, 65);
            this.m_radioHierarchyDescendents.Name = "m_radioHierarchyDescendents";
            this.m_radioHierarchyDescendents.Size = new System.Drawing.Size(77, 17);
            this.m_radioHierarchyDescendents.TabIndex = 2;
            this.m_radioHierarchyDescendents.TabStop = true;
            this.m_radioHierarchyDescendents.Text = "All Children";
            this.m_radioHierarchyDescendents.UseVisualStyleBackColor = true;
            // 
            // m_radioHierarchyLeaves
            // 
            this.m_radioHierarchyLeaves.AutoSize = true;
            this.m_radioHierarchyLeaves.Location = new System.Drawing.Point(6, 42);
            this.m_radioHierarchyLeaves.Name = "m_radioHierarchyLeaves";
            this.m_radioHierarchyLeaves.Size = new System.Drawing.Size(60, 17);
            this.m_radioHierarchyLeaves.TabIndex = 1;
            this.m_radioHierarchyLeaves.TabStop = true;
            this.m_radioHierarchyLeaves.Text = "Leaves";
            this.m_radioHierarchyLeaves.UseVisualStyleBackColor = true;
            // 
            // m_radioHierarchyChildren
            // 
            this.m_radioHierarchyChildren.AutoSize = true;
            this.m_radioHierarchyChildren.Location = new System.Drawing.Point(6, 19);
            this.m_radioHierarchyChildren.Name = "m_radioHierarchyChildren";
            this.m_radioHierarchyChildren.Size = new System.Drawing.Size(63, 17);
            this.m_radioHierarchyChildren.TabIndex = 0;
            this.m_radioHierarchyChildren.TabStop = true;
            this.m_radioHierarchyChildren.Text = "Children";
            this.m_radioHierarchyChildren.UseVisualStyleBackColor = true;
            // 
            // ZoomOptionsModal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(272, 342);
            this.Controls.Add(this.m_layoutMain);
            this.Controls.Add(this.m_btnZoom);
            this.Controls.Add(this.m_btnCancel);
            this.Name = "ZoomOptionsModal";
            this.Text = "Zoom Options";
            this.Load += new System.EventHandler(this.ZoomOptionsModal_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ZoomOptionsModal_KeyDown);
            this.m_layoutMain.ResumeLayout(false);
            this.m_layoutMain.PerformLayout();
            this.m_groupExpansion.ResumeLayout(false);
            this.m_groupExpansion.PerformLayout();
            this.m_groupParentRetention.ResumeLayout(false);
            this.m_groupParentRetention.PerformLayout();
            this.m_groupHierarchy.ResumeLayout(false);
            this.m_groupHierarchy.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnZoom;
        private System.Windows.Forms.TableLayoutPanel m_layoutMain;
        private Controls.SimpleGroupBox m_groupExpansion;
        private System.Windows.Forms.RadioButton m_radioExpansionAsymmetric;
        private System.Windows.Forms.RadioButton m_radioExpansionSymmetric;
        private Controls.SimpleGroupBox m_groupParentRetention;
        private System.Windows.Forms.RadioButton m_radioParentNone;
        private System.Windows.Forms.RadioButton m_radioParentBottom;
        private System.Windows.Forms.RadioButton m_radioParentTop;
        private Controls.SimpleGroupBox m_groupHierarchy;
        private System.Windows.Forms.RadioButton m_radioHierarchyDescendents;
        private System.Windows.Forms.RadioButton m_radioHierarchyLeaves;
        private System.Windows.Forms.RadioButton m_radioHierarchyChildren;

    }
}
