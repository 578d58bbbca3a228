using System.Drawing;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Windows.Forms;
using System;

namespace NorvoNor
{
    partial class MemberSelectorTreeDlg
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textSearch;
        private ScrollableTree treeMembers;
        private System.Windows.Forms.Button buttonSelectMember;
        private ContextMenuStrip m_contextMenu;
        private ToolStripMenuItem m_menuInvertSelection;
        private Label m_labelSelection;
        private ToolStripMenuItem m_menuSelectChildren;
        private ToolStripMenuItem m_menuSelectAllChildren;
        private ToolStripMenuItem m_menuSelectLeaves;
        private ToolStripMenuItem m_menuUnselectAllChildren;
        private ToolStripSeparator toolStripSeparator2;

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
            this.components = new System.ComponentModel.Container();
            this.textSearch = new System.Windows.Forms.TextBox();
            this.treeMembers = new ScrollableTree();
            this.buttonSelectMember = new System.Windows.Forms.Button();
            this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_menuSelectChildren = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuSelectAllChildren = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuSelectLeaves = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuUnselectAllChildren = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuInvertSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.m_labelSelection = new System.Windows.Forms.Label();

            this.m_contextMenu.SuspendLayout();

            this.SuspendLayout();
            // 
            // textSearch
            // 
            this.textSearch.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.textSearch.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.textSearch.Location = new System.Drawing.Point(+9, 9);
            this.textSearch.Margin = new System.Windows.Forms.Padding(0);
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new System.Drawing.Size(266, 20);
            this.textSearch.TabIndex = 1;
            this.textSearch.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // treeMembers
            // 
            this.treeMembers.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.treeMembers.Location = new System.Drawing.Point(9, 47);
            this.treeMembers.Name = "treeMembers";
            this.treeMembers.ShowLines = false;
            this.treeMembers.ShowRootLines = false;
            this.treeMembers.Size = new System.Drawing.Size(266, 100);
            this.treeMembers.TabIndex = 2;
            this.treeMembers.AfterCheck += new TreeViewEventHandler(this.treeMembers_AfterCheck);
            this.treeMembers.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeMembers_BeforeExpand);
            this.treeMembers.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeMembers_DrawNode);
            this.treeMembers.AfterSelect += new TreeViewEventHandler(this.treeMembers_AfterSelect);
            this.treeMembers.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeMembers_NodeMouseDoubleClick);
            this.treeMembers.Resize += new EventHandler(this.treeMembers_Resize);

            // 
            // btnSelect
            // 
            this.buttonSelectMember.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSelectMember.Location = new System.Drawing.Point(146, 222);
            this.buttonSelectMember.Name = "buttonSelectMember";
            this.buttonSelectMember.Size = new System.Drawing.Size(75, 23);
            this.buttonSelectMember.TabIndex = 3;
            this.buttonSelectMember.Text = "Select";
            this.buttonSelectMember.UseVisualStyleBackColor = true;
            this.buttonSelectMember.Click += new System.EventHandler(this.buttonSelectMember_Click);
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuSelectChildren,
            this.m_menuSelectAllChildren,
            this.m_menuSelectLeaves,
            this.m_menuUnselectAllChildren,
            this.toolStripSeparator2,
            this.m_menuInvertSelection});
            this.m_contextMenu.Name = "m_contextMenu";
            this.m_contextMenu.Size = new System.Drawing.Size(185, 120);
            // 
            // m_menuSelectChildren
            // 
            this.m_menuSelectChildren.Name = "m_menuSelectChildren";
            this.m_menuSelectChildren.Size = new System.Drawing.Size(184, 22);
            this.m_menuSelectChildren.Text = "Select Children";
            this.m_menuSelectChildren.Click += new EventHandler(this.SelectChildren_Click);
            // 
            // m_menuSelectAllChildren
            // 
            this.m_menuSelectAllChildren.Name = "m_menuSelectAllChildren";
            this.m_menuSelectAllChildren.Size = new System.Drawing.Size(184, 22);
            this.m_menuSelectAllChildren.Text = "Select All Children";
            this.m_menuSelectAllChildren.Visible = false;
            this.m_menuSelectAllChildren.Click += new EventHandler(this.SelectAllChildren_Click);
            // 
            // m_menuSelectLeaves
            // 
            this.m_menuSelectLeaves.Name = "m_menuSelectLeaves";
            this.m_menuSelectLeaves.Size = new System.Drawing.Size(184, 22);
            this.m_menuSelectLeaves.Text = "Select Leaves";
            this.m_menuSelectLeaves.Visible = false;
            this.m_menuSelectLeaves.Click += new EventHandler(this.SelectLeaves_Click);
            // 
            // m_menuUnselectAllChildren
            // 
            this.m_menuUnselectAllChildren.Name = "m_menuUnselectAllChildren";
            this.m_menuUnselectAllChildren.Size = new System.Drawing.Size(184, 22);
            this.m_menuUnselectAllChildren.Text = "Unselect All Children";
            this.m_menuUnselectAllChildren.Click += new EventHandler(this.UnselectAllChildren_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(181, 6);
            // 
            // m_menuInvertSelection
            // 
            this.m_menuInvertSelection.Name = "m_menuInvertSelection";
            this.m_menuInvertSelection.Size = new System.Drawing.Size(184, 22);
            this.m_menuInvertSelection.Text = "Invert Selection";
            this.m_menuInvertSelection.Click += new EventHandler(this.InvertSelection_Click);
            // 
            // m_labelSelection
            //
            this.m_labelSelection.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_labelSelection.AutoSize = true;
            this.m_labelSelection.Location = new System.Drawing.Point(9, 222);
            this.m_labelSelection.Name = "m_labelSelection";
            this.m_labelSelection.Size = new System.Drawing.Size(35, 13);
            this.m_labelSelection.TabIndex = 4;
            this.m_labelSelection.Text = "label1";
            // 
            // MemberSelectorTreeDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 257);
            this.Controls.Add(this.m_labelSelection);
            this.Controls.Add(this.buttonSelectMember);
            this.Controls.Add(this.treeMembers);
            this.Controls.Add(this.textSearch);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MemberSelectorTreeDlg";
            this.Text = "Select Members";
            this.FormClosing += new FormClosingEventHandler(this.MemberSelectorTreeDlg_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.MemberSelectorTreeDlg_FormClosed);
            //Trying double buffering for cleaner painting         
            this.DoubleBuffered = true;
            this.Paint += new PaintEventHandler(this.OnPaint);
            //Allow interaction (tab, enter, escape) from treeview
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.MouseClick += new MouseEventHandler(this.OnMouseClick);
            this.Resize += new EventHandler(this.OnResize);

            this.m_contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
