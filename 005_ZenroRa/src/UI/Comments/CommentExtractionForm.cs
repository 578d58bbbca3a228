/*
 * Lays out the options checkboxes, selection-type combo box, cell-picker button and OK/Cancel
 * buttons, wiring each control to a handler that updates the comment extraction formula, and
 * disposes the designer container with the form.
 */
namespace ZenroRa.UI.Comments
{
	partial class CommentExtractionForm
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
			// components stays null unless the designer adds container-owned parts, and disposing
			// is false on finalizer calls, so both cases skip this.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_groupOptions = new System.Windows.Forms.GroupBox();
            this.m_checkUserNameAndDate = new System.Windows.Forms.CheckBox();
            this.m_checkHightlightedCommentsOnly = new System.Windows.Forms.CheckBox();
            this.m_checkWrapText = new System.Windows.Forms.CheckBox();
            this.m_checkBreakLines = new System.Windows.Forms.CheckBox();
            this.m_groupRange = new System.Windows.Forms.GroupBox();
            this.m_labelRefRanges = new System.Windows.Forms.Label();
            this.m_btnSelect = new System.Windows.Forms.Button();
            this.m_comboSelectionType = new System.Windows.Forms.ComboBox();
            this.m_groupOptions.SuspendLayout();
            this.m_groupRange.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(91, 209);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(63, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(160, 209);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(65, 23);
            this.m_btnOK.TabIndex = 4;
            this.m_btnOK.Text = "Update";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // m_groupOptions
            // 
            this.m_groupOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupOptions.Controls.Add(this.m_checkUserNameAndDate);
            this.m_groupOptions.Controls.Add(this.m_checkHightlightedCommentsOnly);
            this.m_groupOptions.Controls.Add(this.m_checkWrapText);
            this.m_groupOptions.Controls.Add(this.m_checkBreakLines);
            this.m_groupOptions.Location = new System.Drawing.Point(13, 13);
            this.m_groupOptions.Name = "m_groupOptions";
            this.m_groupOptions.Size = new System.Drawing.Size(212, 93);
            this.m_groupOptions.TabIndex = 6;
            this.m_groupOptions.TabStop = false;
            this.m_groupOptions.Text = "Options";
            // 
            // m_checkUserNameAndDate
            // 
            this.m_checkUserNameAndDate.AutoSize = true;
            this.m_checkUserNameAndDate.Location = new System.Drawing.Point(7, 42);
            this.m_checkUserNameAndDate.Name = "m_checkUserNameAndDate";
            this.m_checkUserNameAndDate.Size = new System.Drawing.Size(158, 17);
            this.m_checkUserNameAndDate.TabIndex = 3;
            this.m_checkUserNameAndDate.Text = "Display Username and Date";
            this.m_checkUserNameAndDate.UseVisualStyleBackColor = true;
            this.m_checkUserNameAndDate.CheckedChanged += new System.EventHandler(this.checkUserNameAndDate_CheckedChanged);
            // 
            // m_checkHightlightedCommentsOnly
            // 
            this.m_checkHightlightedCommentsOnly.AutoSize = true;
            this.m_checkHightlightedCommentsOnly.Location = new System.Drawing.Point(7, 19);
            this.m_checkHightlightedCommentsOnly.Name = "m_checkHightlightedCommentsOnly";
            this.m_checkHightlightedCommentsOnly.Size = new System.Drawing.Size(190, 17);
            this.m_checkHightlightedCommentsOnly.TabIndex = 2;
            this.m_checkHightlightedCommentsOnly.Text = "Display only Highlighted Comments";
            this.m_checkHightlightedCommentsOnly.UseVisualStyleBackColor = true;
            this.m_checkHightlightedCommentsOnly.CheckedChanged += new System.EventHandler(this.checkHightlightedCommentsOnly_CheckedChanged);
            // 
            // m_checkWrapText
            // 
            this.m_checkWrapText.AutoSize = true;
            this.m_checkWrapText.Location = new System.Drawing.Point(7, 65);
            this.m_checkWrapText.Name = "m_checkWrapText";
            this.m_checkWrapText.Size = new System.Drawing.Size(76, 17);
            this.m_checkWrapText.TabIndex = 0;
            this.m_checkWrapText.Text = "Wrap Text";
            this.m_checkWrapText.UseVisualStyleBackColor = true;
            this.m_checkWrapText.CheckedChanged += new System.EventHandler(this.checkWrapText_CheckedChanged);
            // 
            // m_checkBreakLines
            // 
            this.m_checkBreakLines.AutoSize = true;
            this.m_checkBreakLines.Location = new System.Drawing.Point(96, 65);
            this.m_checkBreakLines.Name = "m_checkBreakLines";
            this.m_checkBreakLines.Size = new System.Drawing.Size(82, 17);
            this.m_checkBreakLines.TabIndex = 1;
            this.m_checkBreakLines.Text = "Break Lines";
            this.m_checkBreakLines.UseVisualStyleBackColor = true;
            this.m_checkBreakLines.CheckedChanged += new System.EventHandler(this.checkBreakLines_CheckedChanged);
            // 
            // m_groupRange
            // 
            this.m_groupRange.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupRange.Controls.Add(this.m_labelRefRanges);
            this.m_groupRange.Controls.Add(this.m_btnSelect);
            this.m_groupRange.Controls.Add(this.m_comboSelectionType);
            this.m_groupRange.Location = new System.Drawing.Point(13, 112);
            this.m_groupRange.Name = "m_groupRange";
            this.m_groupRange.Size = new System.Drawing.Size(212, 80);
            this.m_groupRange.TabIndex = 7;
            this.m_groupRange.TabStop = false;
            this.m_groupRange.Text = "Select";
            // 
            // m_labelRefRanges
            // 
            this.m_labelRefRanges.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelRefRanges.BackColor = System.Drawing.SystemColors.ControlLight;
            this.m_labelRefRanges.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_labelRefRanges.Location = new System.Drawing.Point(7, 44);
            this.m_labelRefRanges.Name = "m_labelRefRanges";
            this.m_labelRefRanges.Size = new System.Drawing.Size(163, 22);
            this.m_labelRefRanges.TabIndex = 5;
            this.m_labelRefRanges.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_btnSelect
            // 
            this.m_btnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnSelect.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_btnSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnSelect.Location = new System.Drawing.Point(176, 44);
            this.m_btnSelect.Name = "m_btnSelect";
            this.m_btnSelect.Size = new System.Drawing.Size(24, 23);
            this.m_btnSelect.TabIndex = 4;
            this.m_btnSelect.Text = "...";
            this.m_btnSelect.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_btnSelect.UseVisualStyleBackColor = true;
            this.m_btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // m_comboSelectionType
            // 
            this.m_comboSelectionType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboSelectionType.FormattingEnabled = true;
            this.m_comboSelectionType.Location = new System.Drawing.Point(7, 17);
            this.m_comboSelectionType.Name = "m_comboSelectionType";
            this.m_comboSelectionType.Size = new System.Drawing.Size(195, 21);
            this.m_comboSelectionType.TabIndex = 1;
            this.m_comboSelectionType.SelectedIndexChanged += new System.EventHandler(this.comboSelectionType_SelectedIndexChanged);
            // 
            // CommentExtractionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(237, 244);
            this.Controls.Add(this.m_groupRange);
            this.Controls.Add(this.m_groupOptions);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Name = "CommentExtractionForm";
            this.Text = "Dynamic Commentary";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CommentExtractionForm_FormClosed);
            this.Load += new System.EventHandler(this.CommentExtractionForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CommentExtractionForm_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommentExtractionForm_KeyDown);
            this.m_groupOptions.ResumeLayout(false);
            this.m_groupOptions.PerformLayout();
            this.m_groupRange.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        #endregion
        /// <summary>
        /// Hidden when the form opens as a dropdown.
        /// </summary>
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Its designer text is replaced with Create or Update by mode.
        /// </summary>
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.GroupBox m_groupOptions;
        private System.Windows.Forms.CheckBox m_checkBreakLines;
        private System.Windows.Forms.CheckBox m_checkWrapText;
        private System.Windows.Forms.GroupBox m_groupRange;
        private System.Windows.Forms.ComboBox m_comboSelectionType;
        private System.Windows.Forms.Button m_btnSelect;
        private System.Windows.Forms.CheckBox m_checkUserNameAndDate;
        private System.Windows.Forms.CheckBox m_checkHightlightedCommentsOnly;
        private System.Windows.Forms.Label m_labelRefRanges;
	}
}
