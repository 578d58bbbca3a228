/*
 * Builds the dialog's controls and three context menus, sets their layout and event handlers, then
 * adds them to the form.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;

namespace NorvoNor
{
	using Point = System.Drawing.Point;
	using Size = System.Drawing.Size;

	public partial class NeonFormulaManager : Form, IMessageFilter
	{
		/// <summary>
		/// Layout stays suspended until every property is set, then resumes once at the end.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			m_comboDimensions = new System.Windows.Forms.ComboBox();
			m_listMembers = new System.Windows.Forms.DataGridView();
			btnOK = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			m_labelSummary = new System.Windows.Forms.Label();
			m_labelDimension = new System.Windows.Forms.Label();
			m_groupCreateNew = new System.Windows.Forms.GroupBox();
			m_radioBtnPOV = new System.Windows.Forms.RadioButton();
			m_radioBtnMember = new System.Windows.Forms.RadioButton();
			m_radioBtnDatapoint = new System.Windows.Forms.RadioButton();
			m_comboModels = new System.Windows.Forms.ComboBox();
			m_labelModel = new System.Windows.Forms.Label();
			m_contextMenu4CascadedMember = new ContextMenuStrip(components);
			m_MenuItemMember_Select = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemMember_Filters = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemFilters_None = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			m_MenuItemFilters_Children = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemFilters_IChildren = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			m_MenuItemFilters_Descendents = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemFilters_IDescendents = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			m_MenuItemFilters_Leafs = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemFilters_ILeafs = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			aboveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			belowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemInsertSubtotal = new System.Windows.Forms.ToolStripMenuItem();
			m_MenuItemMember_Delete = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			moveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			topToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			upToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			downToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			bottomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			repeatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			indentMembersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			suppressInnerBlocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			m_contextMenu4Member = new System.Windows.Forms.ContextMenuStrip(components);
			m_menuItemSelectMember = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemSubVarExpression = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemSelectCellRefPopup = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemSelectAbsoluteCellRef = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemSelectRelativeCellRef = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			m_menuItemCustomCellRef = new System.Windows.Forms.ToolStripMenuItem();
			m_separatorRange = new System.Windows.Forms.ToolStripSeparator();
			m_menuItemSelectAndReopen = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemRangeView = new System.Windows.Forms.ToolStripMenuItem();
			m_separatorSkipDimension = new System.Windows.Forms.ToolStripSeparator();
			m_menuItemSkipDimension = new System.Windows.Forms.ToolStripMenuItem();
			m_separatorUndo = new System.Windows.Forms.ToolStripSeparator();
			m_menuItemUndo = new System.Windows.Forms.ToolStripMenuItem();
			m_menuItemShowMetadataEclipsedByPOV = new System.Windows.Forms.ToolStripMenuItem();
			m_groupSharedControl = new System.Windows.Forms.GroupBox();
			m_listSharedModels = new System.Windows.Forms.CheckedListBox();
			m_textSaveDataValue = new System.Windows.Forms.TextBox();
			m_pictureSaveDataInfo = new System.Windows.Forms.PictureBox();
			m_checkShowAttributes = new System.Windows.Forms.CheckBox();
			m_contextMenu4Subtotal = new ContextMenuStrip(components);
			m_menuManageSubtotal = new System.Windows.Forms.ToolStripMenuItem();
			m_menuDeleteSubtotal = new System.Windows.Forms.ToolStripMenuItem();
			m_flowOptions = new System.Windows.Forms.FlowLayoutPanel();
			m_checkShowPOVOverrides = new System.Windows.Forms.CheckBox();
			((ISupportInitialize)m_listMembers).BeginInit();
			m_groupCreateNew.SuspendLayout();
			m_contextMenu4CascadedMember.SuspendLayout();
			m_contextMenu4Member.SuspendLayout();
			m_groupSharedControl.SuspendLayout();
			((ISupportInitialize)m_pictureSaveDataInfo).BeginInit();
			m_contextMenu4Subtotal.SuspendLayout();
			m_flowOptions.SuspendLayout();
			SuspendLayout();
			// 
			// m_comboDimensions
			// 
			m_comboDimensions.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_comboDimensions.FormattingEnabled = true;
			m_comboDimensions.Location = new Point(74, 208);
			m_comboDimensions.Name = "m_comboDimensions";
			m_comboDimensions.Size = new Size(420, 21);
			m_comboDimensions.TabIndex = 0;
			m_comboDimensions.SelectedValueChanged += new EventHandler(m_comboDimensions_SelectedValueChanged);
			// 
			// m_listMembers
			// 
			m_listMembers.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			m_listMembers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			m_listMembers.Location = new Point(13, 336);
			m_listMembers.Name = "m_listMembers";
			m_listMembers.Size = new Size(481, 80);
			m_listMembers.TabIndex = 1;
			m_listMembers.CellClick += new DataGridViewCellEventHandler(m_listMembers_CellClick);
			m_listMembers.CellContentClick += new DataGridViewCellEventHandler(m_listMembers_CellContentClick);
			m_listMembers.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(m_listMembers_CellMouseDoubleClick);
			m_listMembers.CellMouseEnter += new DataGridViewCellEventHandler(m_listMembers_CellMouseEnter);
			m_listMembers.CellPainting += new DataGridViewCellPaintingEventHandler(m_listMembers_CellPainting);
			m_listMembers.CellValueChanged += new DataGridViewCellEventHandler(m_listMembers_CellValueChanged);
			m_listMembers.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(m_listMembers_ColumnHeaderMouseClick);
			m_listMembers.DataError += new DataGridViewDataErrorEventHandler(m_listMembers_DataError);
			m_listMembers.RowPostPaint += new DataGridViewRowPostPaintEventHandler(m_listMembers_RowPostPaint);
			m_listMembers.Scroll += new ScrollEventHandler(m_listMembers_Scroll);
			m_listMembers.SelectionChanged += new EventHandler(m_listMembers_SelectionChanged);
			m_listMembers.MouseDoubleClick += new MouseEventHandler(m_listMembers_MouseDoubleClick);
			// 
			// btnOK
			// 
			btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(392, 426);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(102, 23);
			btnOK.TabIndex = 2;
			btnOK.Text = "Update";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new EventHandler(btnOK_Click);
			// 
			// btnCancel
			// 
			btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(311, 426);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 23);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new EventHandler(btnCancel_Click);
			// 
			// m_labelSummary
			// 
			m_labelSummary.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_labelSummary.Location = new Point(12, 138);
			m_labelSummary.Name = "m_labelSummary";
			m_labelSummary.Size = new Size(482, 19);
			m_labelSummary.TabIndex = 4;
			m_labelSummary.Text = "Model";
			// 
			// m_labelDimension
			// 
			m_labelDimension.AutoSize = true;
			m_labelDimension.Location = new Point(12, 211);
			m_labelDimension.Name = "m_labelDimension";
			m_labelDimension.Size = new Size(56, 13);
			m_labelDimension.TabIndex = 5;
			m_labelDimension.Text = "Dimension";
			// 
			// m_groupCreateNew
			// 
			m_groupCreateNew.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_groupCreateNew.Controls.Add(m_radioBtnPOV);
			m_groupCreateNew.Controls.Add(m_radioBtnMember);
			m_groupCreateNew.Controls.Add(m_radioBtnDatapoint);
			m_groupCreateNew.Location = new Point(12, 38);
			m_groupCreateNew.Name = "m_groupCreateNew";
			m_groupCreateNew.Size = new Size(482, 88);
			m_groupCreateNew.TabIndex = 6;
			m_groupCreateNew.TabStop = false;
			m_groupCreateNew.Text = "Create:";
			// 
			// m_radioBtnPOV
			// 
			m_radioBtnPOV.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_radioBtnPOV.AutoEllipsis = true;
			m_radioBtnPOV.Location = new Point(6, 65);
			m_radioBtnPOV.Name = "m_radioBtnPOV";
			m_radioBtnPOV.Size = new Size(470, 17);
			m_radioBtnPOV.TabIndex = 2;
			m_radioBtnPOV.TabStop = true;
			m_radioBtnPOV.Text = "POV - parameter to update report data";
			m_radioBtnPOV.UseVisualStyleBackColor = true;
			m_radioBtnPOV.Click += new EventHandler(m_radioBtnPOV_Click);
			// 
			// m_radioBtnMember
			// 
			m_radioBtnMember.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_radioBtnMember.Location = new Point(6, 42);
			m_radioBtnMember.Name = "m_radioBtnMember";
			m_radioBtnMember.Size = new Size(470, 17);
			m_radioBtnMember.TabIndex = 1;
			m_radioBtnMember.TabStop = true;
			m_radioBtnMember.Text = "Member - dimension member";
			m_radioBtnMember.UseVisualStyleBackColor = true;
			m_radioBtnMember.Click += new EventHandler(m_radioBtnMember_Click);
			// 
			// m_radioBtnDatapoint
			// 
			m_radioBtnDatapoint.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_radioBtnDatapoint.Location = new Point(6, 19);
			m_radioBtnDatapoint.Name = "m_radioBtnDatapoint";
			m_radioBtnDatapoint.Size = new Size(470, 17);
			m_radioBtnDatapoint.TabIndex = 0;
			m_radioBtnDatapoint.TabStop = true;
			m_radioBtnDatapoint.Text = "Data - data intersection";
			m_radioBtnDatapoint.UseVisualStyleBackColor = true;
			m_radioBtnDatapoint.Click += new EventHandler(m_radioBtnDatapoint_Click);
			// 
			// m_comboModels
			// 
			m_comboModels.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_comboModels.DropDownStyle = ComboBoxStyle.DropDownList;
			m_comboModels.FormattingEnabled = true;
			m_comboModels.Location = new Point(74, 175);
			m_comboModels.Name = "m_comboModels";
			m_comboModels.Size = new Size(420, 21);
			m_comboModels.TabIndex = 7;
			m_comboModels.SelectedIndexChanged += new EventHandler(m_comboModels_SelectedIndexChanged);
			// 
			// m_labelModel
			// 
			m_labelModel.AutoSize = true;
			m_labelModel.Location = new Point(12, 175);
			m_labelModel.Name = "m_labelModel";
			m_labelModel.Size = new Size(36, 13);
			m_labelModel.TabIndex = 8;
			m_labelModel.Text = "Model";
			// 
			// m_contextMenu4CascadedMember
			// 
			m_contextMenu4CascadedMember.Items.AddRange(new ToolStripItem[] {
            m_MenuItemMember_Select,
            m_MenuItemMember_Filters,
            toolStripSeparator1,
            addToolStripMenuItem,
            m_menuItemInsertSubtotal,
            m_MenuItemMember_Delete,
            toolStripSeparator2,
            moveToolStripMenuItem,
            repeatToolStripMenuItem,
            indentMembersToolStripMenuItem,
            suppressInnerBlocksToolStripMenuItem});
			m_contextMenu4CascadedMember.Name = "m_contextMenu4Member";
			m_contextMenu4CascadedMember.Size = new Size(211, 214);
			m_contextMenu4CascadedMember.Opening += new CancelEventHandler(OnContextMenuOpening);
			// 
			// m_MenuItemMember_Select
			// 
			m_MenuItemMember_Select.Name = "m_MenuItemMember_Select";
			m_MenuItemMember_Select.Size = new Size(210, 22);
			m_MenuItemMember_Select.Text = "Select Member...";
			m_MenuItemMember_Select.Click += new EventHandler(m_MenuItemMember_Select_Click);
			// 
			// m_MenuItemMember_Filters
			// 
			m_MenuItemMember_Filters.DropDownItems.AddRange(new ToolStripItem[] {
            m_MenuItemFilters_None,
            toolStripSeparator5,
            m_MenuItemFilters_Children,
            m_MenuItemFilters_IChildren,
            toolStripSeparator6,
            m_MenuItemFilters_Descendents,
            m_MenuItemFilters_IDescendents,
            toolStripSeparator7,
            m_MenuItemFilters_Leafs,
            m_MenuItemFilters_ILeafs});
			m_MenuItemMember_Filters.Name = "m_MenuItemMember_Filters";
			m_MenuItemMember_Filters.Size = new Size(210, 22);
			m_MenuItemMember_Filters.Text = "Filters";
			// 
			// m_MenuItemFilters_None
			// 
			m_MenuItemFilters_None.Name = "m_MenuItemFilters_None";
			m_MenuItemFilters_None.Size = new Size(179, 22);
			m_MenuItemFilters_None.Text = "None";
			m_MenuItemFilters_None.Click += new EventHandler(m_MenuItemFilters_None_Click);
			// 
			// toolStripSeparator5
			// 
			toolStripSeparator5.Name = "toolStripSeparator5";
			toolStripSeparator5.Size = new Size(176, 6);
			// 
			// m_MenuItemFilters_Children
			// 
			m_MenuItemFilters_Children.Name = "m_MenuItemFilters_Children";
			m_MenuItemFilters_Children.Size = new Size(179, 22);
			m_MenuItemFilters_Children.Text = "Children";
			m_MenuItemFilters_Children.Click += new EventHandler(m_MenuItemFilters_Children_Click);
			// 
			// m_MenuItemFilters_IChildren
			// 
			m_MenuItemFilters_IChildren.Name = "m_MenuItemFilters_IChildren";
			m_MenuItemFilters_IChildren.Size = new Size(179, 22);
			m_MenuItemFilters_IChildren.Text = "Children and Parent";
			m_MenuItemFilters_IChildren.Click += new EventHandler(m_MenuItemFilters_IChildren_Click);
			// 
			// toolStripSeparator6
			// 
			toolStripSeparator6.Name = "toolStripSeparator6";
			toolStripSeparator6.Size = new Size(176, 6);
			// 
			// m_MenuItemFilters_Descendents
			// 
			m_MenuItemFilters_Descendents.Name = "m_MenuItemFilters_Descendents";
			m_MenuItemFilters_Descendents.Size = new Size(179, 22);
			m_MenuItemFilters_Descendents.Text = "Descendents";
			m_MenuItemFilters_Descendents.Click += new EventHandler(m_MenuItemFilters_Descendents_Click);
			// 
			// m_MenuItemFilters_IDescendents
			// 
			m_MenuItemFilters_IDescendents.Name = "m_MenuItemFilters_IDescendents";
			m_MenuItemFilters_IDescendents.Size = new Size(179, 22);
			m_MenuItemFilters_IDescendents.Text = "IDescendents";
			m_MenuItemFilters_IDescendents.Click += new EventHandler(m_MenuItemFilters_IDescendents_Click);
			// 
			// toolStripSeparator7
			// 
			toolStripSeparator7.Name = "toolStripSeparator7";
			toolStripSeparator7.Size = new Size(176, 6);
			// 
			// m_MenuItemFilters_Leafs
			// 
			m_MenuItemFilters_Leafs.Name = "m_MenuItemFilters_Leafs";
			m_MenuItemFilters_Leafs.Size = new Size(179, 22);
			m_MenuItemFilters_Leafs.Text = "Leafs";
			m_MenuItemFilters_Leafs.Click += new EventHandler(m_MenuItemFilters_Leafs_Click);
			// 
			// m_MenuItemFilters_ILeafs
			// 
			m_MenuItemFilters_ILeafs.Name = "m_MenuItemFilters_ILeafs";
			m_MenuItemFilters_ILeafs.Size = new Size(179, 22);
			m_MenuItemFilters_ILeafs.Text = "ILeafs";
			m_MenuItemFilters_ILeafs.Click += new EventHandler(m_MenuItemFilters_ILeafs_Click);
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(207, 6);
			// 
			// addToolStripMenuItem
			// 
			addToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            aboveToolStripMenuItem,
            belowToolStripMenuItem});
			addToolStripMenuItem.Name = "addToolStripMenuItem";
			addToolStripMenuItem.Size = new Size(210, 22);
			addToolStripMenuItem.Text = "Insert New Member";
			// 
			// aboveToolStripMenuItem
			// 
			aboveToolStripMenuItem.Name = "aboveToolStripMenuItem";
			aboveToolStripMenuItem.Size = new Size(108, 22);
			aboveToolStripMenuItem.Text = "Above";
			aboveToolStripMenuItem.Click += new EventHandler(aboveToolStripMenuItem_Click);
			// 
			// belowToolStripMenuItem
			// 
			belowToolStripMenuItem.Name = "belowToolStripMenuItem";
			belowToolStripMenuItem.Size = new Size(108, 22);
			belowToolStripMenuItem.Text = "Below";
			belowToolStripMenuItem.Click += new EventHandler(belowToolStripMenuItem_Click);
			// 
			// m_menuItemInsertSubtotal
			// 
			m_menuItemInsertSubtotal.Name = "m_menuItemInsertSubtotal";
			m_menuItemInsertSubtotal.Size = new Size(210, 22);
			m_menuItemInsertSubtotal.Text = "Insert Subtotal";
			m_menuItemInsertSubtotal.Click += new EventHandler(m_menuItemInsertSubtotal_Click);
			// 
			// m_MenuItemMember_Delete
			// 
			m_MenuItemMember_Delete.Name = "m_MenuItemMember_Delete";
			m_MenuItemMember_Delete.Size = new Size(210, 22);
			m_MenuItemMember_Delete.Text = "Delete";
			m_MenuItemMember_Delete.Click += new EventHandler(m_MenuItemMember_Delete_Click);
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(207, 6);
			// 
			// moveToolStripMenuItem
			// 
			moveToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            topToolStripMenuItem,
            upToolStripMenuItem,
            toolStripSeparator3,
            downToolStripMenuItem,
            bottomToolStripMenuItem});
			moveToolStripMenuItem.Name = "moveToolStripMenuItem";
			moveToolStripMenuItem.Size = new Size(210, 22);
			moveToolStripMenuItem.Text = "Move";
			// 
			// topToolStripMenuItem
			// 
			topToolStripMenuItem.Name = "topToolStripMenuItem";
			topToolStripMenuItem.Size = new Size(114, 22);
			topToolStripMenuItem.Text = "Top";
			topToolStripMenuItem.Click += new EventHandler(topToolStripMenuItem_Click);
			// 
			// upToolStripMenuItem
			// 
			upToolStripMenuItem.Name = "upToolStripMenuItem";
			upToolStripMenuItem.Size = new Size(114, 22);
			upToolStripMenuItem.Text = "Up";
			upToolStripMenuItem.Click += new EventHandler(upToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(111, 6);
			// 
			// downToolStripMenuItem
			// 
			downToolStripMenuItem.Name = "downToolStripMenuItem";
			downToolStripMenuItem.Size = new Size(114, 22);
			downToolStripMenuItem.Text = "Down";
			downToolStripMenuItem.Click += new EventHandler(downToolStripMenuItem_Click);
			// 
			// bottomToolStripMenuItem
			// 
			bottomToolStripMenuItem.Name = "bottomToolStripMenuItem";
			bottomToolStripMenuItem.Size = new Size(114, 22);
			bottomToolStripMenuItem.Text = "Bottom";
			bottomToolStripMenuItem.Click += new EventHandler(bottomToolStripMenuItem_Click);
			// 
			// repeatToolStripMenuItem
			// 
			repeatToolStripMenuItem.Name = "repeatToolStripMenuItem";
			repeatToolStripMenuItem.Size = new Size(210, 22);
			repeatToolStripMenuItem.Text = "Repeat";
			repeatToolStripMenuItem.Click += new EventHandler(repeatToolStripMenuItem_Click);
			// 
			// indentMembersToolStripMenuItem
			// 
			indentMembersToolStripMenuItem.Name = "indentMembersToolStripMenuItem";
			indentMembersToolStripMenuItem.Size = new Size(210, 22);
			indentMembersToolStripMenuItem.Text = "Indent Row Members";
			indentMembersToolStripMenuItem.Click += new EventHandler(indentMembersToolStripMenuItem_Click);
			// 
			// suppressInnerBlocksToolStripMenuItem
			// 
			suppressInnerBlocksToolStripMenuItem.Name = "suppressInnerBlocksToolStripMenuItem";
			suppressInnerBlocksToolStripMenuItem.Size = new Size(210, 22);
			suppressInnerBlocksToolStripMenuItem.Text = "Remove Inner Block Rows";
			suppressInnerBlocksToolStripMenuItem.Click += new EventHandler(suppressInnerBlocksToolStripMenuItem_Click);
			// 
			// m_contextMenu4Member
			// 
			m_contextMenu4Member.Items.AddRange(new ToolStripItem[] {
            m_menuItemSelectMember,
            m_menuItemSubVarExpression,
            m_menuItemSelectCellRefPopup,
            m_separatorRange,
            m_menuItemSelectAndReopen,
            m_menuItemRangeView,
            m_separatorSkipDimension,
            m_menuItemSkipDimension,
            m_separatorUndo,
            m_menuItemUndo,
            m_menuItemShowMetadataEclipsedByPOV});
			m_contextMenu4Member.Name = "m_contextMenu4FormulaReferenceMember";
			m_contextMenu4Member.Size = new Size(202, 198);
			m_contextMenu4Member.Opening += new CancelEventHandler(OnContextMenuOpening);
			// 
			// m_menuItemSelectMember
			// 
			m_menuItemSelectMember.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
			m_menuItemSelectMember.Name = "m_menuItemSelectMember";
			m_menuItemSelectMember.Size = new Size(201, 22);
			m_menuItemSelectMember.Text = "Select Member...";
			m_menuItemSelectMember.Click += new EventHandler(m_MenuItemMemberSelectFormulaReference_Click);
			// 
			// m_menuItemSubVarExpression
			// 
			m_menuItemSubVarExpression.Name = "m_menuItemSubVarExpression";
			m_menuItemSubVarExpression.Size = new Size(201, 22);
			m_menuItemSubVarExpression.Text = "Expression...";
			m_menuItemSubVarExpression.Click += new EventHandler(m_menuItemSubVarExpression_Click);
			// 
			// m_menuItemSelectCellRefPopup
			// 
			m_menuItemSelectCellRefPopup.DropDownItems.AddRange(new ToolStripItem[] {
            m_menuItemSelectAbsoluteCellRef,
            m_menuItemSelectRelativeCellRef,
            toolStripSeparator4,
            m_menuItemCustomCellRef});
			m_menuItemSelectCellRefPopup.Name = "m_menuItemSelectCellRefPopup";
			m_menuItemSelectCellRefPopup.Size = new Size(201, 22);
			m_menuItemSelectCellRefPopup.Text = "Select Cell Reference";
			// 
			// m_menuItemSelectAbsoluteCellRef
			// 
			m_menuItemSelectAbsoluteCellRef.Name = "m_menuItemSelectAbsoluteCellRef";
			m_menuItemSelectAbsoluteCellRef.Size = new Size(130, 22);
			m_menuItemSelectAbsoluteCellRef.Text = "Absolute...";
			m_menuItemSelectAbsoluteCellRef.Click += new EventHandler(m_menuItemSelectAbsoluteCellRef_Click);
			// 
			// m_menuItemSelectRelativeCellRef
			// 
			m_menuItemSelectRelativeCellRef.Name = "m_menuItemSelectRelativeCellRef";
			m_menuItemSelectRelativeCellRef.Size = new Size(130, 22);
			m_menuItemSelectRelativeCellRef.Text = "Relative...";
			m_menuItemSelectRelativeCellRef.Click += new EventHandler(m_menuItemSelectRelativeCellRef_Click);
			// 
			// toolStripSeparator4
			// 
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new Size(127, 6);
			// 
			// m_menuItemCustomCellRef
			// 
			m_menuItemCustomCellRef.Name = "m_menuItemCustomCellRef";
			m_menuItemCustomCellRef.Size = new Size(130, 22);
			m_menuItemCustomCellRef.Text = "Custom";
			m_menuItemCustomCellRef.Click += new EventHandler(m_menuItemCustomCellRef_Click);
			// 
			// m_separatorRange
			// 
			m_separatorRange.Name = "m_separatorRange";
			m_separatorRange.Size = new Size(198, 6);
			// 
			// m_menuItemSelectAndReopen
			// 
			m_menuItemSelectAndReopen.Name = "m_menuItemSelectAndReopen";
			m_menuItemSelectAndReopen.Size = new Size(201, 22);
			m_menuItemSelectAndReopen.Text = "Filter Member...";
			m_menuItemSelectAndReopen.Click += new EventHandler(m_menuItemSelectAndReopen_Click);
			// 
			// m_menuItemRangeView
			// 
			m_menuItemRangeView.Name = "m_menuItemRangeView";
			m_menuItemRangeView.Size = new Size(201, 22);
			m_menuItemRangeView.Text = "Preview Filter Member...";
			m_menuItemRangeView.Click += new EventHandler(m_menuItemRangeView_Click);
			// 
			// m_separatorSkipDimension
			// 
			m_separatorSkipDimension.Name = "m_separatorSkipDimension";
			m_separatorSkipDimension.Size = new Size(198, 6);
			// 
			// m_menuItemSkipDimension
			// 
			m_menuItemSkipDimension.Name = "m_menuItemSkipDimension";
			m_menuItemSkipDimension.Size = new Size(201, 22);
			m_menuItemSkipDimension.Text = "Skip Dimension";
			m_menuItemSkipDimension.Click += new EventHandler(OnSkipDimensionMenuItem);
			// 
			// m_separatorUndo
			// 
			m_separatorUndo.Name = "m_separatorUndo";
			m_separatorUndo.Size = new Size(198, 6);
			// 
			// m_menuItemUndo
			// 
			m_menuItemUndo.Name = "m_menuItemUndo";
			m_menuItemUndo.Size = new Size(201, 22);
			m_menuItemUndo.Text = "Undo";
			m_menuItemUndo.Click += new EventHandler(m_menuItemUndo_Click);
			// 
			// m_menuItemShowMetadataEclipsedByPOV
			// 
			m_menuItemShowMetadataEclipsedByPOV.Name = "m_menuItemShowMetadataEclipsedByPOV";
			m_menuItemShowMetadataEclipsedByPOV.Size = new Size(201, 22);
			m_menuItemShowMetadataEclipsedByPOV.Text = "Show POV Overrides";
			m_menuItemShowMetadataEclipsedByPOV.Click += new EventHandler(menuItemShowMetadataEclipsedByPOV_Click);
			// 
			// m_groupSharedControl
			// 
			m_groupSharedControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_groupSharedControl.Controls.Add(m_listSharedModels);
			m_groupSharedControl.Location = new Point(12, 245);
			m_groupSharedControl.Name = "m_groupSharedControl";
			m_groupSharedControl.Size = new Size(482, 72);
			m_groupSharedControl.TabIndex = 14;
			m_groupSharedControl.TabStop = false;
			m_groupSharedControl.Text = "Share POV";
			// 
			// m_listSharedModels
			// 
			m_listSharedModels.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			m_listSharedModels.FormattingEnabled = true;
			m_listSharedModels.IntegralHeight = false;
			m_listSharedModels.Location = new Point(6, 16);
			m_listSharedModels.Name = "m_listSharedModels";
			m_listSharedModels.Size = new Size(470, 49);
			m_listSharedModels.TabIndex = 11;
			m_listSharedModels.ItemCheck += new ItemCheckEventHandler(m_listSharedModels_ItemCheck);
			// 
			// m_textSaveDataValue
			// 
			m_textSaveDataValue.Location = new Point(40, 422);
			m_textSaveDataValue.Name = "m_textSaveDataValue";
			m_textSaveDataValue.Size = new Size(100, 20);
			m_textSaveDataValue.TabIndex = 16;
			m_textSaveDataValue.TextChanged += new EventHandler(m_textSaveDataValue_TextChanged);
			// 
			// m_pictureSaveDataInfo
			// 
			m_pictureSaveDataInfo.Image = Properties.Resources.helpIcon16;
			m_pictureSaveDataInfo.Location = new Point(18, 423);
			m_pictureSaveDataInfo.Name = "m_pictureSaveDataInfo";
			m_pictureSaveDataInfo.Size = new Size(16, 16);
			m_pictureSaveDataInfo.SizeMode = PictureBoxSizeMode.AutoSize;
			m_pictureSaveDataInfo.TabIndex = 17;
			m_pictureSaveDataInfo.TabStop = false;
			// 
			// m_checkShowAttributes
			// 
			m_checkShowAttributes.AutoSize = true;
			m_checkShowAttributes.Location = new Point(0, 3);
			m_checkShowAttributes.Margin = new Padding(0, 3, 3, 3);
			m_checkShowAttributes.Name = "m_checkShowAttributes";
			m_checkShowAttributes.Size = new Size(70, 17);
			m_checkShowAttributes.TabIndex = 18;
			m_checkShowAttributes.Text = "Attributes";
			m_checkShowAttributes.UseVisualStyleBackColor = true;
			m_checkShowAttributes.CheckedChanged += new EventHandler(m_checkShowAttributes_CheckedChanged);
			// 
			// m_contextMenu4Subtotal
			// 
			m_contextMenu4Subtotal.Items.AddRange(new ToolStripItem[] {
            m_menuManageSubtotal,
            m_menuDeleteSubtotal});
			m_contextMenu4Subtotal.Name = "m_contextMenu4Subtotal";
			m_contextMenu4Subtotal.Size = new Size(118, 48);
			// 
			// m_menuManageSubtotal
			// 
			m_menuManageSubtotal.Name = "m_menuManageSubtotal";
			m_menuManageSubtotal.Size = new Size(117, 22);
			m_menuManageSubtotal.Text = "Manage";
			m_menuManageSubtotal.Click += new EventHandler(m_menuManageSubtotal_Click);
			// 
			// m_menuDeleteSubtotal
			// 
			m_menuDeleteSubtotal.Name = "m_menuDeleteSubtotal";
			m_menuDeleteSubtotal.Size = new Size(117, 22);
			m_menuDeleteSubtotal.Text = "Delete";
			m_menuDeleteSubtotal.Click += new EventHandler(m_menuDeleteSubtotal_Click);
			// 
			// m_flowOptions
			// 
			m_flowOptions.AutoSize = true;
			m_flowOptions.Controls.Add(m_checkShowAttributes);
			m_flowOptions.Controls.Add(m_checkShowPOVOverrides);
			m_flowOptions.Location = new Point(110, 429);
			m_flowOptions.Name = "m_flowOptions";
			m_flowOptions.Size = new Size(195, 23);
			m_flowOptions.TabIndex = 19;
			// 
			// m_checkShowPOVOverrides
			// 
			m_checkShowPOVOverrides.AutoSize = true;
			m_checkShowPOVOverrides.Location = new Point(73, 3);
			m_checkShowPOVOverrides.Margin = new Padding(0, 3, 3, 3);
			m_checkShowPOVOverrides.Name = "m_checkShowPOVOverrides";
			m_checkShowPOVOverrides.Size = new Size(89, 17);
			m_checkShowPOVOverrides.TabIndex = 19;
			m_checkShowPOVOverrides.Text = "Exclude POV";
			m_checkShowPOVOverrides.UseVisualStyleBackColor = true;
			m_checkShowPOVOverrides.CheckedChanged += new EventHandler(checkShowPOVOverrides_CheckedChanged);
			// 
			// NeonFormulaManager
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(506, 461);
			Controls.Add(m_flowOptions);
			Controls.Add(m_pictureSaveDataInfo);
			Controls.Add(m_textSaveDataValue);
			Controls.Add(m_groupSharedControl);
			Controls.Add(m_labelModel);
			Controls.Add(m_comboModels);
			Controls.Add(m_groupCreateNew);
			Controls.Add(m_labelDimension);
			Controls.Add(m_labelSummary);
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			Controls.Add(m_listMembers);
			Controls.Add(m_comboDimensions);
			Name = "NeonFormulaManager";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Design Manager";
			FormClosed += new FormClosedEventHandler(NeonFormulaManager_FormClosed);
			Load += new EventHandler(NeonFormulaManager_Load);
			SizeChanged += new EventHandler(NeonFormulaManager_SizeChanged);
			Paint += new PaintEventHandler(NeonFormulaManager_Paint);
			KeyDown += new KeyEventHandler(NeonFormulaManager_KeyDown);
			KeyPress += new KeyPressEventHandler(NeonFormulaManager_KeyPress);
			((ISupportInitialize)m_listMembers).EndInit();
			m_groupCreateNew.ResumeLayout(false);
			m_contextMenu4CascadedMember.ResumeLayout(false);
			m_contextMenu4Member.ResumeLayout(false);
			m_groupSharedControl.ResumeLayout(false);
			((ISupportInitialize)m_pictureSaveDataInfo).EndInit();
			m_contextMenu4Subtotal.ResumeLayout(false);
			m_flowOptions.ResumeLayout(false);
			m_flowOptions.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
