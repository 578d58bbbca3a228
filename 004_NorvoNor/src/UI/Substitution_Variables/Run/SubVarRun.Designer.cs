namespace NorvoNor.UI.Substitution_Variables.Run
{
  partial class SubVarRun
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.m_btnOk = new System.Windows.Forms.Button();
      this.m_listSubVars = new System.Windows.Forms.DataGridView();
      this.m_menuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.m_menuMemberSelector = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuResetToDefault = new System.Windows.Forms.ToolStripMenuItem();
      ((System.ComponentModel.ISupportInitialize)(this.m_listSubVars)).BeginInit();
      this.m_menuContext.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.Location = new System.Drawing.Point(197, 226);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 0;
      this.m_btnCancel.Text = "Cancel";
      this.m_btnCancel.UseVisualStyleBackColor = true;
      this.m_btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // m_btnOk
      // 
      this.m_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOk.Location = new System.Drawing.Point(116, 226);
      this.m_btnOk.Name = "m_btnOk";
      this.m_btnOk.Size = new System.Drawing.Size(75, 23);
      this.m_btnOk.TabIndex = 1;
      this.m_btnOk.Text = "Refresh";
      this.m_btnOk.UseVisualStyleBackColor = true;
      this.m_btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // m_listSubVars
      // 
      this.m_listSubVars.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_listSubVars.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.m_listSubVars.Location = new System.Drawing.Point(13, 13);
      this.m_listSubVars.Name = "m_listSubVars";
      this.m_listSubVars.Size = new System.Drawing.Size(259, 207);
      this.m_listSubVars.TabIndex = 2;
      this.m_listSubVars.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_listSubVars_CellClick);
      this.m_listSubVars.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_listSubVars_CellMouseDoubleClick);
      this.m_listSubVars.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.m_listSubVars_CellPainting);
      this.m_listSubVars.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.m_listSubVars_RowPostPaint);
      this.m_listSubVars.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_listSubVars_Scroll);
      this.m_listSubVars.SelectionChanged += new System.EventHandler(this.m_listSubVars_SelectionChanged);
      this.m_listSubVars.Resize += new System.EventHandler(this.m_listSubVars_Resize);
      // 
      // m_menuContext
      // 
      this.m_menuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuMemberSelector,
            this.m_menuResetToDefault});
      this.m_menuContext.Name = "m_menuContext";
      this.m_menuContext.Size = new System.Drawing.Size(165, 48);
      this.m_menuContext.Opening += new System.ComponentModel.CancelEventHandler(this.m_menuContext_Opening);
      // 
      // m_menuMemberSelector
      // 
      this.m_menuMemberSelector.Name = "m_menuMemberSelector";
      this.m_menuMemberSelector.Size = new System.Drawing.Size(164, 22);
      this.m_menuMemberSelector.Text = "Member Selector";
      this.m_menuMemberSelector.Click += new System.EventHandler(this.m_menuMemberSelector_Click);
      // 
      // m_menuResetToDefault
      // 
      this.m_menuResetToDefault.Name = "m_menuResetToDefault";
      this.m_menuResetToDefault.Size = new System.Drawing.Size(164, 22);
      this.m_menuResetToDefault.Text = "Reset to Default";
      this.m_menuResetToDefault.Click += new System.EventHandler(this.m_menuResetToDefault_Click);
      // 
      // SubVarRun
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 261);
      this.Controls.Add(this.m_listSubVars);
      this.Controls.Add(this.m_btnOk);
      this.Controls.Add(this.m_btnCancel);
      this.Name = "SubVarRun";
      this.Text = "Substitution Variables";
      this.Load += new System.EventHandler(this.SubVarRun_Load);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SubVarRun_KeyDown);
      ((System.ComponentModel.ISupportInitialize)(this.m_listSubVars)).EndInit();
      this.m_menuContext.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.Button m_btnOk;
    private System.Windows.Forms.DataGridView m_listSubVars;
    private System.Windows.Forms.ContextMenuStrip m_menuContext;
    private System.Windows.Forms.ToolStripMenuItem m_menuMemberSelector;
    private System.Windows.Forms.ToolStripMenuItem m_menuResetToDefault;
  }
}
