using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using NorvoNor;
using System.Text;

namespace ZenroRa.UI.Comments
{
	public partial class CommentExtractionForm : Form
	{
		private class SelectionTypeInfo
		{
			#region -- member variables --

			private CommentExtractionFormula.CommentExtractionProperties.Type m_eType;

			#endregion

			#region -- constructor and public methods --

			public SelectionTypeInfo(CommentExtractionFormula.CommentExtractionProperties.Type eType)
			{
				m_eType = eType;
			}

			public CommentExtractionFormula.CommentExtractionProperties.Type eType { get { return m_eType; } }

			/// \override
			public override string ToString()
			{
				switch (m_eType)
				{
					case CommentExtractionFormula.CommentExtractionProperties.Type.Range: return "Cell Range";
					case CommentExtractionFormula.CommentExtractionProperties.Type.Bottom: return "Cells Below";
					case CommentExtractionFormula.CommentExtractionProperties.Type.Top: return "Cells Above";
					case CommentExtractionFormula.CommentExtractionProperties.Type.Left: return "Cells to the Left";
					case CommentExtractionFormula.CommentExtractionProperties.Type.Right: return "Cells to the Right";
					default: return "";
				}
			}

			#endregion
		}

		#region -- member variables --

		bool m_bOpenAsDropdown = false;
		Mode m_eMode;
		bool m_bFormInitialized = false;
		Microsoft.Office.Interop.Excel.Range m_rangeSelection = null; // if mode is modify, will be range of selected formula instead

		CommentExtractionFormula m_oCEFormula;

		System.Drawing.Rectangle m_rcRange; // range to position drop down on
		static CommentExtractionForm m_oCommentExtractionDropdown;

		#endregion

		// ---------------------------------------------------------------------------

		#region -- constructor and public methods --

		private enum Mode { Create, Modify }

		public CommentExtractionForm()
		{
			InitializeComponent();
		}

		public static void ShowDropdown(System.Drawing.Rectangle rcRange)
		{
			if ((m_oCommentExtractionDropdown != null) && (m_oCommentExtractionDropdown.Visible))
				return;

			bool bConnnected = ServerConnectivity.IsConnected(false);
			if (!bConnnected)
				return;

			m_oCommentExtractionDropdown = new CommentExtractionForm();
			m_oCommentExtractionDropdown.m_bOpenAsDropdown = true;
			m_oCommentExtractionDropdown.m_rcRange = rcRange;
			var eMode = m_oCommentExtractionDropdown.InitSheetContext();

			m_oCommentExtractionDropdown.m_eMode = eMode;

			m_oCommentExtractionDropdown.InitForm();
			m_oCommentExtractionDropdown.PositionAndSize();
			AppWndWrapper.ActivateForm(m_oCommentExtractionDropdown);
		}

		private void PositionAndSize()
		{
			Point ptScreen = new Point(m_rcRange.Left - 3, m_rcRange.Bottom + 1);

			StartPosition = FormStartPosition.Manual;

			int nFormBorderW = (Width - ClientRectangle.Width) / 2;
			int nFormBorderH = (Height - ClientRectangle.Height) / 2;

			Rectangle rcNBAScreen = new Rectangle(ptScreen.X, ptScreen.Y, Width, Height);
			Rectangle rcScreen = Screen.FromPoint(ptScreen).WorkingArea;

			// down or up
			if (rcNBAScreen.Bottom > rcScreen.Bottom)
				rcNBAScreen.Offset(0, m_rcRange.Top - Height - 2 - rcNBAScreen.Top);

			// right or left align
			if (rcNBAScreen.Right > rcScreen.Right)
				rcNBAScreen.Offset(m_rcRange.Right + 16 - rcNBAScreen.Right, 0);

			Bounds = new Rectangle(rcNBAScreen.Left, rcNBAScreen.Top, Width, Height);

			NorvoNor.NeonGlobals.GetControlScaling(this, bAdjustHeight: true);

			Show(new AppWndWrapper());
			ResizeControls();
		}

		public static CommentExtractionForm Show()
		{
			CommentExtractionForm oBestCaseFormulaForm = new CommentExtractionForm();
			Mode eMode = oBestCaseFormulaForm.InitSheetContext();
			oBestCaseFormulaForm.ShowModal(eMode);

			return oBestCaseFormulaForm;
		}

		private void ShowModal(Mode eMode)
		{
			m_bOpenAsDropdown = false;
			m_eMode = eMode;

			InitForm();

			NorvoNor.NeonGlobals.GetControlScaling(this, bAdjustHeight: true, bAdjustWidth: true);

			this.Show(new AppWndWrapper());
			NorvoNorCF.Get.EnableMainWnd(false);
			AppWndWrapper.ActivateForm(this);
		}

		private void InitForm()
		{
			using (new DisableUIEvents())
			{
				m_bFormInitialized = true;

				if (IsModalForm())
				{
					this.ShowInTaskbar = false;
					this.KeyPreview = true;
					this.ShowIcon = false;
					this.MinimizeBox = false;
					this.MaximizeBox = false;
					this.FormBorderStyle = FormBorderStyle.Sizable;
					this.SizeGripStyle = SizeGripStyle.Show;

					SetOriginalSize();
				}
				else
				{
					this.FormBorderStyle = FormBorderStyle.None;
					this.ControlBox = false;
					this.ShowInTaskbar = false;
					this.Text = "";

					this.DoubleBuffered = true;
					this.SetStyle(ControlStyles.ResizeRedraw, true);
					this.KeyPreview = true;

					this.btnCancel.Visible = false;
				}

				SetupRangeSelectorButton();

				m_checkBreakLines.Checked = m_oCEFormula.lineBreaks;
				m_checkWrapText.Checked = m_oCEFormula.wrapText;
				m_checkHightlightedCommentsOnly.Checked = m_oCEFormula.highlightedCommentsOnly;
				m_checkUserNameAndDate.Checked = m_oCEFormula.displayUserAndDate;

				SetupSelectionDropdown();

				switch (m_eMode)
				{
					case Mode.Create: m_btnOK.Text = "Create"; break;
					case Mode.Modify: m_btnOK.Text = "Update"; break;
					default: throw new Exception("unknown m_eMode");
				}
			}
		}

		void SetupRangeSelectorButton()
		{
            m_btnSelect.Text = "";
            m_btnSelect.UseVisualStyleBackColor = true;
            m_btnSelect.ImageAlign = ContentAlignment.MiddleCenter;
			Action<bool> SetMenuButtonImage = (bool bActive) => { m_btnSelect.Image = bActive ? NorvoNor.Properties.Resources.naviconBlack : NorvoNor.Properties.Resources.naviconGray; };
			SetMenuButtonImage(false);
            m_btnSelect.MouseEnter += (object sender, EventArgs e) => SetMenuButtonImage(true);
            m_btnSelect.MouseLeave += (object sender, EventArgs e) => SetMenuButtonImage(false);

            ToolTip oToolTip = new ToolTip();
            oToolTip.SetToolTip(this.m_btnSelect, "Select Cells...");
		}

		void SetupSelectionDropdown()
		{
			m_comboSelectionType.DropDownStyle = ComboBoxStyle.DropDownList;
			AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type.Range);
			AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type.Left);
			AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type.Right);
			AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type.Top);
			AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type.Bottom);

			UpdateSelectionRangeControls();
		}

		void AddSelectionItem(CommentExtractionFormula.CommentExtractionProperties.Type eSelection)
		{
			int nNewIndex = m_comboSelectionType.Items.Add(new SelectionTypeInfo(eSelection));
			if ((m_oCEFormula.Selection == eSelection))
				m_comboSelectionType.SelectedIndex = nNewIndex;
		}

		void SetOriginalSize()
		{
		}

		#endregion

		// ---------------------------------------------------------------------------

		#region -- private methods --

		// modal form != dropdown
		bool IsModalForm()
		{
			return !m_bOpenAsDropdown;
		}

		Mode InitSheetContext()
		{
			Mode eMode = Mode.Create;

			m_rangeSelection = NeonGlobals.excelApplication.ActiveWindow.Selection;
			if (m_rangeSelection == null)
				UserNotification.ShowMessage(NorvoNor.Properties.Resources.NeonFormulaManager_ShowFormulaManager_Current_selection_is_invalid);

			// If the range contains a Comment Extraction formula, open in Modify mode,
			List<CommentExtractionFormulaInfo> a_oFormulas = CEHelper.ListFormulas(m_rangeSelection);
			if (a_oFormulas.IsNull() || (a_oFormulas.Count == 0))
			{
				eMode = Mode.Create;
				this.m_oCEFormula = new CommentExtractionFormula(m_rangeSelection[1].Address);
				m_oCEFormula.Selection = CommentExtractionFormula.CommentExtractionProperties.Type.Range;
				m_oCEFormula.lineBreaks = true;
				m_oCEFormula.wrapText = true;
			}
			else if (a_oFormulas.Count == 1)
			{
				eMode = Mode.Modify;

				CommentExtractionFormulaInfo oFormulaInfo = a_oFormulas[0];
				this.m_rangeSelection = oFormulaInfo.m_rangeCell;
				this.m_oCEFormula = oFormulaInfo.m_oFormula;
			}
			else if (a_oFormulas.Count > 1)
			{
				UserNotification.ShowMessage("Please select a single Management Commentary cell");
			}

			if (m_oCEFormula.IsNull()) throw new Exception("");
			return eMode;
		}

		private void CommentExtractionForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			AppWndWrapper.DeactivateForm(this);
			if (IsModalForm())
				NorvoNorCF.Get.EnableMainWnd(true);
			else
				NorvoNorCF.Get.ActivateMainWnd();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				NorvoNorCF.Get.ExecuteOfficeAutomation(() =>
				{
					switch (m_eMode)
					{
						case Mode.Create: CreateNew(); break;
						case Mode.Modify: UpdateSheetCells(); break;
					}
				});

				HideDropdown();
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		void CreateNew()
		{
			Microsoft.Office.Interop.Excel.Range rangeForm = m_rangeSelection;

			// in the case of a ragged range selection, we must fill
			// to avoid a separate formula instance in every cell
			bool bFillToEdges = false;
			if (m_rangeSelection.Count > 1)
			{
				rangeForm = m_rangeSelection.Cells[1, 1];
				bFillToEdges = true;
			}

			RangeProcessor.RangeProcessorExcel.SetRangeCommentFormula(rangeForm, m_oCEFormula);
			CEHelper.FormatRange(rangeForm, true, m_oCEFormula.wrapText);

			if (bFillToEdges)
				rangeForm.AutoFill(m_rangeSelection, Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillDefault);
		}

		void UpdateSheetCells()
		{
			RangeProcessor.RangeProcessorExcel.SetRangeCommentFormula(m_rangeSelection, m_oCEFormula);
			CEHelper.FormatRange(m_rangeSelection, true, m_oCEFormula.wrapText);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				HideDropdown();
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		private void HideDropdown()
		{
			if (DisableUIEvents.IsDisableUIEvents())
				return;

			Close();
			if (m_rangeSelection != null)
				m_rangeSelection.Select();
		}

		#endregion

		private void btnSelect_Click(object sender, EventArgs e)
		{
			ShowRangeSelector();
		}

		void ShowRangeSelector()
		{
			Microsoft.Office.Interop.Excel.Range rangeRef = null;

			using (new DisableUIEvents())
			{
				// custom input box: shows interactive selection and
				// allows locking to a particular sheet/range
				try
				{
					rangeRef = NeonGlobals.excelApplication.Selection;
					NorvoNorCF.Get.ActivateMainWnd();
					this.Hide();

					Globals.ThisAddIn.Application.DisplayAlerts = false;

					string strTitle = "Select Cells";
					Microsoft.Office.Interop.Excel.Range rangeCurSel = GetRefRange(rangeRef.Parent);

					Microsoft.Office.Interop.Excel.Range rangeNewSel =
						NeonGlobals.excelApplication.InputBox(strTitle, NorvoNor.Properties.Resources.Product_Name,
							rangeCurSel.NotNull() ? rangeCurSel.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1] : "", Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8) as Microsoft.Office.Interop.Excel.Range;
					if (rangeNewSel.IsNull())
						return;

					m_oCEFormula.ClearCellRefs();

					foreach (Microsoft.Office.Interop.Excel.Range range in rangeNewSel)
					{
						string strCellRef = range.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1];
						strCellRef = NorvoNor.NeonFormulaManager.ConvertCellReference(strCellRef, false);
						m_oCEFormula.AddCellRef(strCellRef);
					}

					UpdateReferences();
				}
				finally
				{
                    if (IsModalForm())
                        NorvoNorCF.Get.EnableMainWnd(false);
					Globals.ThisAddIn.Application.DisplayAlerts = true;
					Visible = true;
				}
			}
		}

		Microsoft.Office.Interop.Excel.Range GetRefRange(Microsoft.Office.Interop.Excel.Worksheet oSheet)
		{
			var oHelper = new ExcelShared.RangeProcessor.ExcelRangeHelper();
			foreach (var oRef in m_oCEFormula.GetRefs())
			{
				var rangeRef = NeonGlobals.excelApplication.Range[oRef._ref];
				oHelper.AddRange(rangeRef.Row, rangeRef.Column);
			}
			return oHelper.GetEntireRange(oSheet);
		}

		void UpdateReferences()
		{
			m_labelRefRanges.Text = "";
			Microsoft.Office.Interop.Excel.Range rangeRef = GetRefRange(m_rangeSelection.Parent);
			if (rangeRef.NotNull())
			{
				System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
				foreach (Microsoft.Office.Interop.Excel.Range rangeArea in rangeRef.Areas)
				{
					if (oBuilder.Length > 0)
						oBuilder.Append(", ");

					oBuilder.Append(NorvoNor.NeonFormulaManager.ConvertCellReference(rangeArea.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1], false));
				}

				m_labelRefRanges.Text = oBuilder.ToString();
			}

			if ((m_oCEFormula.Selection == CommentExtractionFormula.CommentExtractionProperties.Type.Range) && String.IsNullOrWhiteSpace(m_labelRefRanges.Text))
				m_labelRefRanges.Text = "Select cells";

			if (rangeRef.NotNull())
			{
				// highlight current selection + new references so it's easy to see the full range
				var oHelper = new ExcelShared.RangeProcessor.ExcelRangeHelper();
				oHelper.AddRange(new ExcelShared.RangeProcessor.RangeRect(ExcelShared.RangeProcessor.ExcelRangeHelper.Range2Rectangle(rangeRef)));
				oHelper.AddRange(new ExcelShared.RangeProcessor.RangeRect(ExcelShared.RangeProcessor.ExcelRangeHelper.Range2Rectangle(m_rangeSelection)));

				using (new PauseExcelWindowRedrawsAndEvents(bOnSelectionChangedExcelEvent: false))
				{
					oHelper.GetEntireRange(m_rangeSelection.Parent).Select();
					m_rangeSelection.Activate();
				}
			}
		}

		private void CommentExtractionForm_Load(object sender, EventArgs e)
		{
			if (IsModalForm())
			{
				ResizeControls();
				this.CenterToParent();
			}
		}

		void ResizeControls()
		{
			// do nothing for now - label was alredy resizable. Should move to AnchorStyles but got complicated as the
			// initial created layout was not resizable on purpose.
		}

		private void checkWrapText_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (DisableUIEvents.IsDisableUIEvents())
					return;

				m_oCEFormula.wrapText = ((CheckBox)sender).Checked;
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		private void checkBreakLines_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (DisableUIEvents.IsDisableUIEvents())
					return;
				m_oCEFormula.lineBreaks = ((CheckBox)sender).Checked;
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		private void comboSelectionType_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (DisableUIEvents.IsDisableUIEvents())
					return;
				var oType = (SelectionTypeInfo)m_comboSelectionType.SelectedItem;
				m_oCEFormula.Selection = oType.eType;
				UpdateSelectionRangeControls();

				if (oType.eType == CommentExtractionFormula.CommentExtractionProperties.Type.Range)
					ShowRangeSelector();
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		void UpdateSelectionRangeControls()
		{
			m_btnSelect.Enabled = (m_oCEFormula.Selection == CommentExtractionFormula.CommentExtractionProperties.Type.Range);
			UpdateReferences();
		}

		private void CommentExtractionForm_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				switch (e.KeyCode)
				{
					case Keys.Escape:
						HideDropdown();
						break;
				}
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		public static void OnClick(Point ptClickScreen)
		{
			if ((m_oCommentExtractionDropdown != null) && (m_oCommentExtractionDropdown.Visible) && m_oCommentExtractionDropdown.m_bOpenAsDropdown)
			{
				if (!m_oCommentExtractionDropdown.Bounds.Contains(ptClickScreen))
				{
					m_oCommentExtractionDropdown.HideDropdown();
					m_oCommentExtractionDropdown = null;
				}
			}
		}

		private void checkHightlightedCommentsOnly_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (DisableUIEvents.IsDisableUIEvents())
					return;

				m_oCEFormula.highlightedCommentsOnly = ((CheckBox)sender).Checked;
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		private void checkUserNameAndDate_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (DisableUIEvents.IsDisableUIEvents())
					return;
				m_oCEFormula.displayUserAndDate = ((CheckBox)sender).Checked;
			}
			catch (Exception exception)
			{
				UserNotification.ShowMessage(exception, this);
			}
		}

		private void CommentExtractionForm_Paint(object sender, PaintEventArgs e)
		{
			if (m_bOpenAsDropdown)
			{
				Rectangle rcSizeGrip = new Rectangle(ClientSize.Width - cGrip, ClientSize.Height - cGrip, cGrip, cGrip);
				ControlPaint.DrawSizeGrip(e.Graphics, this.BackColor, rcSizeGrip);

				Rectangle rcCaption = new Rectangle(0, 0, ClientSize.Width, cCaption);
				e.Graphics.FillRectangle(Brushes.DarkBlue, rcCaption);

				Rectangle rcBorder = this.DisplayRectangle;
				rcBorder.Inflate(-1, -1);
				e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1.0f), rcBorder);
			}
		}

		const int cGrip = 16; // from Form.cs
		const int cCaption = 0;

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == 132) // WM_NCHITTEST
			{
				int nLParam = unchecked((int)m.LParam.ToInt64());
				Point pos = new Point(unchecked((short)(nLParam & 0xffff)), unchecked((short)(nLParam >> 16)));
				pos = PointToClient(pos);
				if (pos.X >= ClientSize.Width - cGrip && pos.Y >= ClientSize.Height - cGrip)
				{
					m.Result = (System.IntPtr)17;   // HTBOTTOMRIGHT
					return;
				}

				if (pos.X >= ClientSize.Width - cGrip)
				{
					m.Result = (System.IntPtr)11;   // HTRIGHT
					return;
				}
			}

			base.WndProc(ref m);
		}
	}
}
