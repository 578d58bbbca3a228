/*
 * Shows a small floating caption window while a cell is dragged in an ad hoc analysis sheet, and
 * turns the release into a pivot request. DisplayWnd(true) stores the selected cell, its caption
 * text and the visible grid area in static fields, then shows the window. OnMouseMove is called
 * from outside; it keeps the window beside the cursor, sets the cursor shape and outlines the
 * analysis range under the cursor. DisplayWnd(false) closes the window and removes the outline. If
 * the cursor is inside the visible area over a different cell, it then calls DoPivot with the
 * source and target row and column.
 */
using ExcelShared.RangeProcessor;
using ZenroRa.Hooks;
using ZenroRa.Properties;
using ZenroRa.UiApi;
using NorvoNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Range = Microsoft.Office.Interop.Excel.Range;
using XlBordersIndex = Microsoft.Office.Interop.Excel.XlBordersIndex;
using XlBorderWeight = Microsoft.Office.Interop.Excel.XlBorderWeight;
using XlLineStyle = Microsoft.Office.Interop.Excel.XlLineStyle;
namespace ZenroRa
{
	public class DragdropWnd : Form
	{
		/// <summary>
		/// The single live window. It is null when no drag is showing, which makes OnMouseMove
		/// ignore mouse moves.
		/// </summary>
		private static DragdropWnd m_dlgDragdrop;

		/// <summary>
		/// Cell selected when the drag began; its row and column become the pivot source.
		/// </summary>
		private static Range m_oSourceCell;

		/// <summary>
		/// Screen rectangle of the visible grid, shrunk by 20 pixels in width and height; drops
		/// count only inside it.
		/// </summary>
		private static Rectangle m_rcVisibleRange;

		/// <summary>
		/// Subtracted from the cursor position to place the window; computed in OnLoad from the
		/// window height and the cursor width.
		/// </summary>
		private static Size m_sizeCursorOffset;

		/// <summary>
		/// Together with m_sMemberName, forms the caption "dimension.member" that the window draws.
		/// </summary>
		private static string m_sDimensionName;

		private static string m_sMemberName;

		/// <summary>
		/// Created anew by every ResetDragData; DisplayWnd(false) also uses it to remove the last
		/// outline.
		/// </summary>
		private static DragdropWnd.ExcelVisibleCells m_oExcelVisibleCells;

		private Font m_fontText;

		private string m_sCaption;

		private IContainer components = null;

		/// <summary>
		/// Sets up a borderless, double-buffered window that is kept out of the taskbar and starts
		/// hidden, so it appears only through Show in DisplayWnd.
		/// </summary>
		public DragdropWnd()
		{
			this.InitializeComponent();
			base.FormBorderStyle = FormBorderStyle.None;
			this.ShowIcon = false;
			this.ControlBox = false;
			this.Text = string.Empty;
			this.ShowInTaskbar = false;
			this.DoubleBuffered = true;
			this.KeyPreview = true;
			this.Visible = false;
		}

		/// <summary>
		/// True starts a drag only while the ad hoc run or design view is the current selection;
		/// false ends the drag and may pivot.
		/// </summary>
		public static void DisplayWnd(bool bDisplay)
		{
			if (bDisplay)
			{
				if (NeonGlobals.currentMenuSelection != null && NeonGlobals.currentMenuSelection == "AdhocAnalysis" && (NeonGlobals.currentSubMenuSelection == "RunAdhocView" || NeonGlobals.currentSubMenuSelection == "DesignAdhocView"))
				{
					if (DragdropWnd.m_dlgDragdrop == null)
					{
						DragdropWnd.m_dlgDragdrop = new DragdropWnd();
					}
					DragdropWnd.ResetDragData();
					// Manual start position makes the Location set on each mouse move apply, and
					// capture sends mouse input to this window during the drag.
					DragdropWnd.m_dlgDragdrop.StartPosition = FormStartPosition.Manual;
					DragdropWnd.m_dlgDragdrop.Capture = true;
					DragdropWnd.m_dlgDragdrop.Show();
				}
				return;
			}
			if (DragdropWnd.m_dlgDragdrop == null)
			{
				return;
			}
			// Read before Close disposes the form. A window that was never created skips the drop
			// handling, so no pivot runs.
			bool created = DragdropWnd.m_dlgDragdrop.Created;
			DragdropWnd.m_dlgDragdrop.Capture = false;
			DragdropWnd.m_dlgDragdrop.Close();
			DragdropWnd.m_dlgDragdrop = null;
			if (NeonExtensions.NotNull(DragdropWnd.m_oExcelVisibleCells))
			{
				DragdropWnd.m_oExcelVisibleCells.ClearLastCell();
			}
			if (!created)
			{
				return;
			}
			// The drop point is the current cursor. A release outside the shrunk visible area, or
			// over anything that is not a cell, is ignored.
			System.Drawing.Point position = Cursor.Position;
			if (!DragdropWnd.IsValidDropTarget(position))
			{
				return;
			}
			object value = NeonGlobals.excelApplication.ActiveWindow.RangeFromPoint(position.X, position.Y);
			if (!(value is Range))
			{
				return;
			}
			Range range = (Range)value;
			// Dropping back onto the source cell does nothing.
			if (range.Column == DragdropWnd.m_oSourceCell.Column && range.Row == DragdropWnd.m_oSourceCell.Row)
			{
				return;
			}
			DragdropWnd.DoPivot(DragdropWnd.m_oSourceCell.Row, DragdropWnd.m_oSourceCell.Column, range.Row, range.Column);
		}

		/// <summary>
		/// Sends the pivot to the server with the source and destination grid positions, inside
		/// PauseExcelWindowRedrawsAndEvents and RetainColumnsWidth scopes that are disposed in
		/// reverse order. Any exception is shown to the user rather than rethrown.
		/// </summary>
		public static void DoPivot(int iSourceRow, int iSourceCol, int iDestRow, int iDestCol)
		{
			try
			{
				using (new PauseExcelWindowRedrawsAndEvents(false, true))
				{
					using (new RetainColumnsWidth())
					{
						AdhocAnalysisApi.PivotView(NeonGlobals.serverUrl, NeonGlobals.authToken, iSourceRow, iSourceCol, iDestRow, iDestCol, NeonGlobals.IsViewDesignerMode);
					}
				}
			}
			catch (Exception ex)
			{
				UserNotification.ShowMessage(ex, null, false);
			}
		}

		private static void ResetDragData()
		{
			DragdropWnd.m_oSourceCell = (Range)NeonGlobals.excelApplication.Selection;
			if (NeonExtensions.IsNull(DragdropWnd.m_oSourceCell) || DragdropWnd.m_oSourceCell.Count > 1)
			{
				UserNotification.ShowMessage(Resources.DragDrop_Invalid_Selection, null, true);
			}
			DragdropWnd.m_sDimensionName = (DragdropWnd.m_sMemberName = "");
			// The member name is the cell's formula text in Excel's local form, trimmed. The
			// dimension comes from the analysis object only in ad hoc mode; otherwise it stays
			// empty.
			DragdropWnd.m_sMemberName = ((string)DragdropWnd.m_oSourceCell.FormulaLocal).Trim();
			if (NeonGlobals.currentMenuSelection == "AdhocAnalysis" && NeonExtensions.NotNull(NeonGlobals.analysisObject))
			{
				DragdropWnd.m_sDimensionName = NeonGlobals.analysisObject.GetDimensionFromRC(DragdropWnd.m_oSourceCell.Row, DragdropWnd.m_oSourceCell.Column);
			}
			// The cut keeps the top-left corner and trims the right and bottom edges; for example,
			// a 1000x600 area becomes 980x580.
			DragdropWnd.m_rcVisibleRange = HooksImpl.GetCellPosition(NeonGlobals.excelApplication.ActiveWindow.VisibleRange);
			DragdropWnd.m_rcVisibleRange.Width -= 20;
			DragdropWnd.m_rcVisibleRange.Height -= 20;
			(DragdropWnd.m_oExcelVisibleCells = new DragdropWnd.ExcelVisibleCells()).Init();
		}

		private static bool IsValidDropTarget(System.Drawing.Point ptCursor)
		{
			return DragdropWnd.m_rcVisibleRange.Contains(ptCursor);
		}

		/// <summary>
		/// Does nothing unless the drag window exists and is visible.
		/// </summary>
		public static void OnMouseMove(System.Windows.Forms.Message oMSG)
		{
			if (DragdropWnd.m_dlgDragdrop != null && DragdropWnd.m_dlgDragdrop.Visible)
			{
				System.Drawing.Point position = Cursor.Position;
				DragdropWnd.m_dlgDragdrop.Location = DragdropWnd.AdjustCurrentLocation(position);
				// SizeAll shows a drop is possible here; No shows the cursor is outside the drop
				// area.
				Cursor.Current = (DragdropWnd.IsValidDropTarget(position) ? Cursors.SizeAll : Cursors.No);
				DragdropWnd.m_oExcelVisibleCells.OnMouseMove(position);
			}
		}

		/// <summary>
		/// Example: with an offset of (-13, 10) and the cursor at (500, 300), the window goes to
		/// (513, 290). It sits right of the cursor and is vertically centred on it when the window
		/// is 20 pixels high.
		/// </summary>
		private static System.Drawing.Point AdjustCurrentLocation(System.Drawing.Point ptCursor)
		{
			return new System.Drawing.Point(ptCursor.X - DragdropWnd.m_sizeCursorOffset.Width, ptCursor.Y - DragdropWnd.m_sizeCursorOffset.Height);
		}

		private void OnLoad(object sender, EventArgs e)
		{
			this.m_sCaption = DragdropWnd.m_sDimensionName + "." + DragdropWnd.m_sMemberName;
			// The font size is truncated to an integer, then reduced by one point: 11 pt gives 10,
			// and 10.5 pt gives 9.
			this.m_fontText = new Font("Arial", (float)((int)DragdropWnd.m_oSourceCell.Font.Size - 1), FontStyle.Regular);
			// Measures on a 1x1 bitmap with the same text hint as OnPaint, wrapping at 1000
			// pixels, then adds an 8-pixel margin. For example, 120x15 text gives a 128x23 window.
			Graphics graphics = Graphics.FromImage(new System.Drawing.Bitmap(1, 1));
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			SizeF sizeF = graphics.MeasureString(this.m_sCaption, this.m_fontText, 1000);
			base.Width = ((int)sizeF.Width) + 8;
			base.Height = ((int)sizeF.Height) + 8;
			// Width uses half the cursor width less 3, negated, so the window lands right of the
			// hotspot; height uses half the window height, so the window is vertically centred.
			DragdropWnd.m_sizeCursorOffset = new System.Drawing.Size(-(this.Cursor.Size.Width / 2) + 3, base.Height / 2);
		}

		/// <summary>
		/// Fills white, centres the caption, then draws a 1-pixel frame. The rectangle shrinks by
		/// one so the right and bottom frame lines fall inside the client area.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs e)
		{
			Rectangle displayRectangle = this.DisplayRectangle;
			e.Graphics.FillRectangle(Brushes.White, displayRectangle);
			Rectangle rectangle = displayRectangle;
			int width = rectangle.Width - 1;
			int height = rectangle.Height - 1;
			rectangle.Width = width;
			rectangle.Height = height;
			SolidBrush solidBrush = new SolidBrush(Color.Black);
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Center;
			e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			e.Graphics.DrawString(this.m_sCaption, this.m_fontText, solidBrush, rectangle, stringFormat);
			e.Graphics.DrawRectangle(new System.Drawing.Pen(SystemColors.WindowFrame, 1f), rectangle);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ClassStyle = createParams.ClassStyle | 131072;
				return createParams;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Name = "DragdropWnd";
			this.Text = "DragdropWnd";
			this.Load += new EventHandler(this.OnLoad);
			this.Paint += new PaintEventHandler(this.OnPaint);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Screen-position map of analysis ranges, used to outline the range under the cursor. Its
		/// fields are static, so every instance shares one list and one hover index.
		/// </summary>
		private class ExcelVisibleCells
		{
			private static List<DragdropWnd.ExcelVisibleCells.ExcelVisibleCell> m_listVisibleCells;

			/// <summary>
			/// Index into m_listVisibleCells of the outlined entry, or -1 when nothing is outlined.
			/// </summary>
			private static int m_iLastHoverCell = -1;

			private static int m_clrLastHoverCellColor;

			/// <summary>
			/// Rebuilds the list from ranges of type DYNAMIC_ROW, DYNAMIC_COLUMN or FIXED. Each
			/// entry keeps its grid rectangle and the screen rectangle measured once, at the start
			/// of the drag.
			/// </summary>
			public void Init()
			{
				DragdropWnd.ExcelVisibleCells.m_listVisibleCells = new List<DragdropWnd.ExcelVisibleCells.ExcelVisibleCell>();
				if (NeonGlobals.analysisObject == null)
				{
					return;
				}
				foreach (UiRange range in NeonGlobals.analysisObject.ranges)
				{
					string type = range.type;
					if (type == "DYNAMIC_ROW" || type == "DYNAMIC_COLUMN" || type == "FIXED")
					{
						Rectangle item = range.Rectangle;
						Rectangle rectangle2Screen = HooksImpl.GetCellPosition((Range)ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, item));
						DragdropWnd.ExcelVisibleCells.m_listVisibleCells.Add(new DragdropWnd.ExcelVisibleCells.ExcelVisibleCell(rectangle2Screen, item));
					}
				}
			}

			public void OnMouseMove(System.Drawing.Point ptCursor)
			{
				// If the cursor is still inside the outlined range, nothing changes. Otherwise the
				// first entry containing the cursor wins, and if none does, the outline is
				// cleared.
				if (DragdropWnd.ExcelVisibleCells.m_iLastHoverCell >= 0 && DragdropWnd.ExcelVisibleCells.m_listVisibleCells[DragdropWnd.ExcelVisibleCells.m_iLastHoverCell].Contains(ptCursor))
				{
					return;
				}
				bool flag = false;
				int i = 0;
				while (i < DragdropWnd.ExcelVisibleCells.m_listVisibleCells.Count)
				{
					DragdropWnd.ExcelVisibleCells.ExcelVisibleCell excelVisibleCell = DragdropWnd.ExcelVisibleCells.m_listVisibleCells[i];
					if (!excelVisibleCell.Contains(ptCursor))
					{
						i++;
					}
					else
					{
						flag = true;
						// The previous entry is passed in so its outline is removed before the new
						// one is drawn.
						excelVisibleCell.FormatAndClear((DragdropWnd.ExcelVisibleCells.m_iLastHoverCell >= 0) ? DragdropWnd.ExcelVisibleCells.m_listVisibleCells[DragdropWnd.ExcelVisibleCells.m_iLastHoverCell] : null);
						DragdropWnd.ExcelVisibleCells.m_iLastHoverCell = i;
						break;
					}
				}
				if (!flag)
				{
					this.ClearLastCell();
				}
			}

			/// <summary>
			/// Removes the outline and resets the index; a second call does nothing.
			/// </summary>
			public void ClearLastCell()
			{
				if (DragdropWnd.ExcelVisibleCells.m_iLastHoverCell >= 0)
				{
					DragdropWnd.ExcelVisibleCells.m_listVisibleCells[DragdropWnd.ExcelVisibleCells.m_iLastHoverCell].Format(false);
					DragdropWnd.ExcelVisibleCells.m_iLastHoverCell = -1;
				}
			}

			public ExcelVisibleCells()
			{
			}

			/// <summary>
			/// One analysis range. The screen rectangle is used for hit tests, and the grid
			/// rectangle rebuilds the Excel Range on each format.
			/// </summary>
			private class ExcelVisibleCell
			{
				private Rectangle m_rcScreen;

				private Rectangle m_rcGrid;

				public ExcelVisibleCell(Rectangle rcScreen, Rectangle rcGrid)
				{
					this.m_rcScreen = rcScreen;
					this.m_rcGrid = rcGrid;
				}

				public bool Contains(System.Drawing.Point ptPosition)
				{
					return this.m_rcScreen.Contains(ptPosition);
				}

				public Range GetRange()
				{
					return (Range)ExcelRangeHelper.Rectangle2Range(NeonGlobals.excelApplication.ActiveSheet, this.m_rcGrid);
				}

				/// <summary>
				/// If the cell to clear has the same grid rectangle, both are left as they are;
				/// otherwise the old one is cleared and this one is outlined.
				/// </summary>
				public void FormatAndClear(DragdropWnd.ExcelVisibleCells.ExcelVisibleCell oCell2Clear)
				{
					if (!NeonExtensions.IsNull(oCell2Clear) && this.m_rcGrid == oCell2Clear.m_rcGrid)
					{
						return;
					}
					if (!NeonExtensions.IsNull(oCell2Clear))
					{
						oCell2Clear.Format(false);
					}
					this.Format(true);
				}

				/// <summary>
				/// Acts only when AdhocFormatting.GetRetentionMode returns 0. Applying draws all
				/// four outer edges and a gray (192, 192, 192) fill; removing clears the edges and
				/// sets ColorIndex to 0.
				/// </summary>
				public void Format(bool bApplyFormat)
				{
					if (AdhocFormatting.GetRetentionMode() != 0)
					{
						return;
					}
					Range range = this.GetRange();
					DragdropWnd.ExcelVisibleCells.ExcelVisibleCell.ApplyBorder(range, XlBordersIndex.xlEdgeLeft, bApplyFormat);
					DragdropWnd.ExcelVisibleCells.ExcelVisibleCell.ApplyBorder(range, XlBordersIndex.xlEdgeTop, bApplyFormat);
					DragdropWnd.ExcelVisibleCells.ExcelVisibleCell.ApplyBorder(range, XlBordersIndex.xlEdgeRight, bApplyFormat);
					DragdropWnd.ExcelVisibleCells.ExcelVisibleCell.ApplyBorder(range, XlBordersIndex.xlEdgeBottom, bApplyFormat);
					if (bApplyFormat)
					{
						range.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(192, 192, 192));
						return;
					}
					range.Interior.ColorIndex = 0;
				}

				/// <summary>
				/// Applying sets a thin dashed line with ColorIndex 3 and TintAndShade 0 on one
				/// edge; removing only sets the line style to none.
				/// </summary>
				public static void ApplyBorder(Range oRange, XlBordersIndex eBorderIndex, bool bApply)
				{
					if (bApply)
					{
						oRange.Borders[eBorderIndex].LineStyle = XlLineStyle.xlDash;
						oRange.Borders[eBorderIndex].ColorIndex = 3;
						oRange.Borders[eBorderIndex].TintAndShade = 0;
						oRange.Borders[eBorderIndex].Weight = XlBorderWeight.xlThin;
						return;
					}
					oRange.Borders[eBorderIndex].LineStyle = Microsoft.Office.Interop.Excel.Constants.xlNone;
				}
			}
		}
	}
}
