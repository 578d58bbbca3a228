/*
 * Backs the comment commands for the active Excel sheet, and nearly every operation first branches
 * on the sheet's content type: ad hoc view, formatted report, or a plain sheet in formulas mode.
 * On views and reports a comment is a single-cell "COMMENT" attachment in the worksheet content's
 * m_oExcelRanges. Changes there are persisted with Save and drawn or hidden with ShowAttachments.
 * On plain sheets the comment lives on the per-formula data in NeonFormulaDataStorage, which is
 * persisted with SaveToSheet, drawn with ShowProperties and announced through OnCommentUpdate.
 * Enabled and IsCommentableCell gate the commands. Insert, delete and selection lookups act on the
 * active cell by matching a range's start row and column.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


using ZenroRa.RangeProcessor;
using static ZenroRa.RangeProcessor.Worksheet2ContentBinding;
using ZenroRa.ReportDesignApi;
using ZenroRa.UiApi;

using NorvoNor;
using static NorvoNor.Helpers.Document2ContentBinding;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;

using Exception = System.Exception;
using UiDataPoint = ZenroRa.UiApi.UiDataPoint;
using AdhocAnalysisApi = ZenroRa.UiApi.AdhocAnalysisApi;

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

namespace ZenroRa
{
    /// <summary>
    /// Implements ICommentsCommon explicitly, so its members are reachable only through that
    /// interface. Most members fetch the sheet content and its type from Ribbon on every call and
    /// keep no state of their own.
    /// </summary>
    class CommentsImpl : ICommentsCommon
    {
        /// <summary>
        /// Reports whether commenting is switched on for the active sheet. Each content type reads
        /// its own setting.
        /// </summary>
        bool ICommentsCommon.Enabled
        {
            get
            {
                bool bEnabled = false;

                WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

                // Content types without a case here leave bEnabled false.
                switch (Ribbon.GetNeonSheetContentType())
                {
                    case WorksheetContentTypes.Adhoc:
                        {
                            if (oWorksheetContent.NotNull() &&
                                oWorksheetContent.GetViewContent().m_oUIRanges.NotNull())
                            {
                                // View options hold the flag as text, compared case-insensitively
                                // with "True", so "true" or "TRUE" enable comments. A missing
                                // option yields "" and disables them.
                                bEnabled = String.Compare(oWorksheetContent.GetViewContent().m_oUIRanges.options.GetOption("enableComments", ""),
                                    Boolean.TrueString, true) == 0;
                            }
                        }
                        break;
                    case WorksheetContentTypes.FormattedReport:
                        if (oWorksheetContent.NotNull() &&
                            oWorksheetContent.GetReportingContent().m_oUIRanges.NotNull())
                        {
                            // Report options are read as a boolean that defaults to false when
                            // absent.
                            bEnabled = oWorksheetContent.GetReportingContent().m_oUIRanges.options.GetOption("enableComments", false);
                        }
                        break;
                    case WorksheetContentTypes.NoNeonContent:
                        {
                            // All three conditions must hold: formulas mode, the server-side flag,
                            // and the shared document setting set to On.
                            if (NorvoNorCF.Get.IsNeonExcelFormulasMode() &&
                                NorvoNorCF.Get.Comments.ServerEBREnabled &&
                                SharedDocumentContent.GetCommentSetting() == SharedDocumentContent.CommentSetting.On)
                            {
                                bEnabled = true;
                            }
                        }
                        break;
                }

                return bEnabled;
            }
        }
        /// <summary>
        /// Tells whether the active cell may carry a comment. The test depends on the content type
        /// and returns at the first qualifying match.
        /// </summary>
        bool ICommentsCommon.IsCommentableCell
        {
            get
            {
                Range range = NeonGlobals.excelApplication.ActiveCell;
                // Without an active cell there is nothing to test, so the cell counts as not
                // commentable.
                if (range == null)
                {
                    return false;
                }

                int iRow = range.Row;
                int iCol = range.Column;

                WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

                switch (Ribbon.GetNeonSheetContentType())
                {
                    case WorksheetContentTypes.Adhoc:
                        {
                            if (oWorksheetContent.NotNull())
                            {
                                // Scans every Excel range of the view, not the comment
                                // attachments, looking for the grid that covers the cell.
                                foreach (ExcelRangeObject oRange in oWorksheetContent.GetViewContent().m_oExcelRanges.Members)
                                {
                                    // Contains takes the column first and then the row. A range
                                    // that covers the cell but has another Type is skipped, and
                                    // the scan continues.
                                    if (oRange.GetRectangle().Contains(iCol, iRow) && oRange.Type == "DYNAMIC_GRID")
                                    {
                                        // selected cell is part of a grid
                                        return true;
                                    }
                                }
                            }
                        }
                        break;
                    case WorksheetContentTypes.FormattedReport:
                        {
                            if (oWorksheetContent.NotNull())
                            {
                                foreach (ExcelRangeObject oRange in oWorksheetContent.GetReportingContent().m_oExcelRanges.Members)
                                {
                                    // In reports only ranges flagged as data cells qualify. Other
                                    // ranges that cover the cell are ignored.
                                    if (oRange.GetRectangle().Contains(iCol, iRow) && oRange.IsDataCellRange)
                                    {
                                        // selected cell is a data fetch cell
                                        return true;
                                    }
                                }
                            }
                        }
                        break;
                    case WorksheetContentTypes.NoNeonContent:
                        {
                            if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                            {
                                // Resolves the formula behind the selected cell. Only data point
                                // formulas go on to the status check.
                                UiDataPoint oCellDataPoint = UiDataPoint.GetSelectedCellDataPoint(range);
                                if (oCellDataPoint.NotNull())
                                {
                                    if (oCellDataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint)
                                    {
                                        NeonFormulaDataStorage.NeonFormulaData neonFormulaData = NeonFormulaDataStorage.LocateData(range, oCellDataPoint); // this one has comment properties
                                        // The status must be non-blank and equal "VALID" ignoring
                                        // case. Any other status makes the cell not commentable.
                                        if (neonFormulaData.NotNull() &&
                                            !String.IsNullOrWhiteSpace(neonFormulaData.GetStatus()) &&
                                            String.Compare(neonFormulaData.GetStatus(), "VALID", true) == 0)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                return false;
            }
        }
        /// <summary>
        /// Keeps the show-comments toggle as a page value named "Comments". The setter stores the
        /// bool as text, and the getter parses it back.
        /// </summary>
        bool ICommentsCommon.Shown
        {
            get
            {
                bool bShown = false;

                // TryParse leaves bShown false when the page value is missing or is not
                // "True"/"False" in any letter case.
                bool.TryParse(NorvoNorCF.Get.PageValueRead(null, "Comments"), out bShown);

                return bShown;
            }
            set
            {
                // value.ToString() yields "True" or "False", which the getter's TryParse reads
                // back unchanged.
                NorvoNorCF.Get.PageValueWrite(null, "Comments", value.ToString());
            }
        }
        /// <summary>
        /// Reads the server-side comments flag from the active sheet's formula data storage. It
        /// returns false when that storage or its options map is absent.
        /// </summary>
        bool ICommentsCommon.ServerEBREnabled
        {
            get
            {
                NeonFormulaDataStorage.NeonFormulasData oNeonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);
                return oNeonFormulasData.NotNull() &&
                    oNeonFormulasData.m_mapOptions.NotNull()
                    ? oNeonFormulasData.m_mapOptions.GetOption("enableComments", false)
                    : false;
            }
        }
        /// <summary>
        /// Returns the stored dynamic commentary cell count for the active sheet. It falls back to
        /// 0 when the storage, its options or the option itself is missing.
        /// </summary>
        long ICommentsCommon.DynamicCommentaryCellCountSpotlight
        {
            get
            {
                long lCount = 0;

                NeonFormulaDataStorage.NeonFormulasData oNeonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);
                if (oNeonFormulasData.NotNull() &&
                    oNeonFormulasData.m_mapOptions.NotNull())
                {
                    lCount = oNeonFormulasData.m_mapOptions.GetOption("DynamicCommentaryCellCount", lCount);
                }

                return lCount;
            }
        }

        /// <summary>
        /// Moves the selection to the comment whose id is given. Only ad hoc views are handled, so
        /// other content types leave the selection unchanged.
        /// </summary>
        void ICommentsCommon.ActivateCell(String sCommentId)
        {
            WorksheetContentTypes eWorksheetContentTypes = Ribbon.GetNeonSheetContentType();

            switch (eWorksheetContentTypes)
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();
                        if (oWorksheetContent.NotNull())
                        {
                            // The id comparison ignores case, so "ABC" matches a stored "abc".
                            List<ExcelRangeObject> lstCommentRanges = oWorksheetContent.GetViewContent().m_oExcelRanges.Attachments.Where(
                                        oRange =>
                                        {
                                            return String.Compare(oRange.GetComments().GetOption("id", ""), sCommentId, true) == 0;
                                        }).ToList();

                            // Selection happens only on exactly one match. No match, or two
                            // attachments sharing an id, selects nothing.
                            if (lstCommentRanges.Count == 1)
                            {
                                // Only the attachment's top-left cell is selected, because
                                // getRange is asked for a one-by-one range at StartRow and
                                // StartColumn.
                                ExcelRangeObject oComment = lstCommentRanges[0];

                                ((Worksheet)NeonGlobals.excelApplication.ActiveSheet).Range[RangeProcessorCommon.getRange(oComment.StartRow, oComment.StartColumn, 1, 1), Type.Missing]
                                    .Select();
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Removes the comment on the active cell, persists the change and hides its marker. The
        /// storage and the redraw call differ by content type.
        /// </summary>
        void ICommentsCommon.DeleteComment()
        {
            Range range = NeonGlobals.excelApplication.ActiveCell;
            if (range == null)
            {
                return;
            }

            int iRow = range.Row;
            int iCol = range.Column;

            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            ExcelRanges oExcelRanges = oWorksheetContent.GetViewContent().m_oExcelRanges;

                            // An index loop is used because the list is changed inside it. The
                            // break after RemoveAt keeps the shifted indexes from being read.
                            for (int i = 0; i < oExcelRanges.Attachments.Count; i++)
                            {
                                ExcelRangeObject oRange = oExcelRanges.Attachments[i];
                                // An attachment matches only when its top-left cell is the active
                                // cell. A multi-cell attachment is not found from one of its other
                                // cells.
                                if (oRange.StartRow == iRow && oRange.StartColumn == iCol)
                                {
                                    oExcelRanges.Attachments.RemoveAt(i);

                                    // Saving the content writes the shortened attachment list
                                    // back to the sheet.
                                    oWorksheetContent.Save(); // force save
                                    // The removed range object is still held in oRange, so its
                                    // marker can be hidden after it has left the list.
                                    RangeProcessorExcel.ShowAttachments(false, NeonGlobals.excelApplication.ActiveSheet, oRange);

                                    // Only the first matching attachment is removed. A second
                                    // attachment on the same cell stays until the next delete.
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            ExcelRanges oExcelRanges = oWorksheetContent.GetReportingContent().m_oExcelRanges;

                            for (int i = 0; i < oExcelRanges.Attachments.Count; i++)
                            {
                                // Same steps as the view case, applied to the report's attachment
                                // list.
                                ExcelRangeObject oRange = oExcelRanges.Attachments[i];
                                if (oRange.StartRow == iRow && oRange.StartColumn == iCol)
                                {
                                    oExcelRanges.Attachments.RemoveAt(i);

                                    oWorksheetContent.Save(); // force save
                                    RangeProcessorExcel.ShowAttachments(false, NeonGlobals.excelApplication.ActiveSheet, oRange);

                                    break;
                                }
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (Ribbon.IsNeonExcelFormulasMode())
                        {
                            UiDataPoint oCellDataPoint = UiDataPoint.GetSelectedCellDataPoint(range);
                            if (oCellDataPoint.NotNull())
                            {
                                // The TryGetValue call's out argument replaces this new instance
                                // whether or not the lookup succeeds.
                                NeonFormulaDataStorage.NeonFormulaData neonFormulaData = new NeonFormulaDataStorage.NeonFormulaData();

                                NeonFormulaDataStorage.NeonFormulasData neonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);
                                // The formula data is keyed by the cell's data point. When no
                                // entry exists, nothing is cleared, but the marker is still hidden
                                // and the storage is still saved.
                                if (neonFormulasData.NotNull() &&
                                    neonFormulasData.TryGetValue(oCellDataPoint, out neonFormulaData))
                                {
                                    // Clears the whole properties collection of the cell's formula
                                    // data, which is where the comment reference is kept.
                                    neonFormulaData.GetProperties().Clear();
                                }

                                RangeProcessorExcel.ShowProperties(false, range, oCellDataPoint);

                                // Writes the storage back to the sheet before the Comments UI is
                                // notified, so the notification sees the cleared state.
                                neonFormulasData.SaveToSheet(NeonGlobals.excelApplication.ActiveSheet);

                                // update Comments UI
                                NeonFormulaDataStorage.OnCommentUpdate(range);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Forwards a comment change event to the formula data storage. Only plain sheets in
        /// formulas mode react; every other content type ignores the event.
        /// </summary>
        void ICommentsCommon.onCommentModified(String eventName)
        {
            Range range = NeonGlobals.excelApplication.ActiveCell;
            if (range == null)
            {
                return;
            }

            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            WorksheetContentTypes nWorksheetContentType = Ribbon.GetNeonSheetContentType();

            if (nWorksheetContentType == WorksheetContentTypes.NoNeonContent)
            {
                if (Ribbon.IsNeonExcelFormulasMode())
                {
                    NeonFormulaDataStorage.OnCommentUpdate(range, eventName);
                }
            }
        }

        /// <summary>
        /// Lists the comment threads of an ad hoc view. Other content types return an empty list,
        /// never null.
        /// </summary>
        List<CommentThreadInfo> ICommentsCommon.GetAllComments()
        {
            List<CommentThreadInfo> lstComments = new List<CommentThreadInfo>();

            WorksheetContentTypes nWorksheetContentType = Ribbon.GetNeonSheetContentType();

            switch (nWorksheetContentType)
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();
                        if (oWorksheetContent.NotNull())
                        {
                            // Every attachment is listed without filtering on Type. A missing id
                            // or summary becomes "".
                            foreach (ExcelRangeObject oRange in oWorksheetContent.GetViewContent().m_oExcelRanges.Attachments)
                            {
                                Dictionary<string, object> mapComment = oRange.GetComments();
                                lstComments.Add(
                                    new CommentThreadInfo(mapComment.GetOption("id", "")
                                        , mapComment.GetOption("summary", "")));
                            }
                        }
                    }
                    break;
            }

            return lstComments;
        }
        /// <summary>
        /// Returns the comment thread on the active cell, or null when there is no active cell, no
        /// match or an unsupported content type.
        /// </summary>
        CommentThreadInfo ICommentsCommon.GetSelectedComments()
        {
            Range oSelection = NeonGlobals.excelApplication.ActiveCell;
            if (oSelection == null)
            {
                return null;
            }

            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            List<ExcelRangeObject> lstCommentRanges = oWorksheetContent.GetViewContent().m_oExcelRanges.Attachments.Where(
                                        oRange =>
                                        {
                                            return oRange.StartRow == oSelection.Row
                                                && oRange.StartColumn == oSelection.Column;
                                        }).ToList();

                            // When several attachments start on the active cell, the first in list
                            // order is returned.
                            if (lstCommentRanges.Count > 0)
                            {
                                Dictionary<string, object> mapComment = lstCommentRanges[0].GetComments();
                                return new CommentThreadInfo(mapComment.GetOption("id", "")
                                    , mapComment.GetOption("summary", ""));
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            List<ExcelRangeObject> lstCommentRanges = oWorksheetContent.GetReportingContent().m_oExcelRanges.Attachments.Where(
                                        oRange =>
                                        {
                                            return oRange.StartRow == oSelection.Row
                                                && oRange.StartColumn == oSelection.Column;
                                        }).ToList();

                            if (lstCommentRanges.Count > 0)
                            {
                                // Report lookup mirrors the view lookup: the first attachment
                                // whose top-left cell is the selection wins.
                                Dictionary<string, object> mapComment = lstCommentRanges[0].GetComments();
                                return new CommentThreadInfo(mapComment.GetOption("id", "")
                                    , mapComment.GetOption("summary", ""));
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            UiDataPoint oCellDataPoint = UiDataPoint.GetSelectedCellDataPoint(oSelection);
                            if (oCellDataPoint.NotNull())
                            {
                                // Only data point formulas carry comments. Other formula types
                                // fall through to the null return.
                                if (oCellDataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint)
                                {
                                    NeonFormulaDataStorage.NeonFormulaData neonFormulaData = NeonFormulaDataStorage.LocateData(oSelection, oCellDataPoint);
                                    if (neonFormulaData.NotNull())
                                    {
                                        // The id and summary come from the comment map stored on
                                        // the formula data. Missing keys become "".
                                        Dictionary<string, object> mapComment = neonFormulaData.GetComments();
                                        return new CommentThreadInfo(mapComment.GetOption("id", "")
                                            , mapComment.GetOption("summary", ""));
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Builds the label of the commented artifact: the view name, the report name, or workbook
        /// and sheet names joined by " | ".
        /// </summary>
        string ICommentsCommon.GetSelectedArtifactLabel()
        {
            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            ViewContent oElem = oWorksheetContent.GetViewContent();
                            // A name is returned only when UI ranges are loaded. Otherwise the
                            // method falls through to "".
                            if (oElem.m_oUIRanges.NotNull())
                            {
                                return oElem.m_sViewName;
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            ReportingContent oElem = oWorksheetContent.GetReportingContent();
                            if (oElem.m_oUIRanges.NotNull())
                            {
                                return oElem.m_sReportName;
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            Workbook oActiveWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;
                            // For a workbook "Budget.xlsx" on sheet "Q1" the label is "Budget.xlsx
                            // | Q1".
                            Worksheet oActiveWorksheet = oActiveWorkbook.ActiveSheet as Worksheet;
                            return oActiveWorkbook.Name + " | " + oActiveWorksheet.Name;
                        }
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// Returns the id of the UI ranges object behind the view or report. Plain sheets have no
        /// case here and get "".
        /// </summary>
        string ICommentsCommon.GetSelectedArtifactId()
        {
            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            NorvoNor.UiApi.UiObject oElem = oWorksheetContent.GetViewContent().m_oUIRanges;
                            if (oElem.NotNull())
                            {
                                return oElem.id;
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            NorvoNor.UiApi.UiObject oElem = oWorksheetContent.GetReportingContent().m_oUIRanges;
                            if (oElem.NotNull())
                            {
                                return oElem.id;
                            }
                        }
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// Maps the content type to a fixed origin code string. Plain sheets outside formulas mode
        /// and all other types get "".
        /// </summary>
        string ICommentsCommon.GetCommentOrigin()
        {
            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    return "3";
                case WorksheetContentTypes.FormattedReport:
                    return "2";
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            return "4";
                        }
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// Creates a comment on the active cell through the matching API and records it locally. It
        /// returns the created comment, or null when nothing was created.
        /// </summary>
        UiComment ICommentsCommon.InsertComment(String sText)
        {
            Range range = NeonGlobals.excelApplication.ActiveCell;
            if (range == null)
            {
                return null;
            }

            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            // Keep this reference: after a successful insert the new attachment is
                            // added to this same list.
                            ExcelRanges oExcelRanges = oWorksheetContent.GetViewContent().m_oExcelRanges;

                            // The API receives a clone of the view's UI ranges together with the
                            // active cell's row and column.
                            UiComment oComment = AdhocAnalysisApi.InsertComment(oWorksheetContent.GetViewContent().m_oUIRanges.Clone(), range.Row, range.Column, sText);
                            if (oComment.NotNull())
                            {
                                // The recorded attachment always covers just the active cell, one
                                // row by one column. This is why later lookups can match on start
                                // row and column alone.
                                ExcelRangeObject oRange = new ExcelRangeObject();
                                oRange.StartColumn = range.Column;
                                oRange.StartRow = range.Row;
                                oRange.ColumnCount = 1;
                                oRange.RowCount = 1;
                                oRange.Type = "COMMENT";
                                // The stored summary is the server summary followed by a resource
                                // text. The context id becomes the comment id read back by
                                // GetAllComments and ActivateCell.
                                oRange.SetComments(oComment.Data.ContextId, oComment.Data.CommentSummary + NorvoNor.Properties.Resources.Comment_Summary);
                                oExcelRanges.Attachments.Add(oRange);

                                // The attachment is persisted before its marker is drawn, so the
                                // saved content already includes it.
                                oWorksheetContent.Save(); // force save

                                RangeProcessorExcel.ShowAttachments(true, NeonGlobals.excelApplication.ActiveSheet, oRange);

                                return oComment;
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            ExcelRanges oExcelRanges = oWorksheetContent.GetReportingContent().m_oExcelRanges;

                            // Same sequence as the view case, but the comment is created through
                            // the report design API.
                            UiComment oComment = ReportDesignMethodApi.InsertComment(oWorksheetContent.GetReportingContent().m_oUIRanges.Clone(), range.Row, range.Column, sText);
                            if (oComment.NotNull())
                            {
                                ExcelRangeObject oRange = new ExcelRangeObject();
                                oRange.StartColumn = range.Column;
                                oRange.StartRow = range.Row;
                                oRange.ColumnCount = 1;
                                oRange.RowCount = 1;
                                oRange.Type = "COMMENT";
                                oRange.SetComments(oComment.Data.ContextId, oComment.Data.CommentSummary + NorvoNor.Properties.Resources.Comment_Summary);
                                oExcelRanges.Attachments.Add(oRange);

                                oWorksheetContent.Save(); // force save

                                RangeProcessorExcel.ShowAttachments(true, NeonGlobals.excelApplication.ActiveSheet, oRange);

                                return oComment;
                            }
                        }
                    }
                    break;
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            // The sheet's formula data storage supplies the run information and
                            // the view-point details sent with the new comment.
                            NeonFormulaDataStorage.NeonFormulasData neonFormulasData = NeonFormulaDataStorage.NeonFormulasData.GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);

                            NeonFormulaDataStorage.NeonFormulaData neonFormulaData = new NeonFormulaDataStorage.NeonFormulaData();
                            List<SubVarRun.SubVarRunInfo> lstRunInfoObjects = null;
                            // Run information is stored in the options as a JSON token under the
                            // SubVarRun key and is turned back into a typed list here.
                            if (neonFormulasData.m_mapOptions.ContainsKey(SubVarRun.GetOptionsKey()))
                            {
                                lstRunInfoObjects = ((Newtonsoft.Json.Linq.JToken)neonFormulasData.m_mapOptions[SubVarRun.GetOptionsKey()]).ToObject<List<SubVarRun.SubVarRunInfo>>();
                            }

                            // When no run information is stored, an empty list is sent instead of
                            // null.
                            if (lstRunInfoObjects.IsNull())
                            {
                                lstRunInfoObjects = new List<SubVarRun.SubVarRunInfo>();
                            }

                            // When "povDetails" is missing, an empty JSON object is sent.
                            Newtonsoft.Json.Linq.JObject jsonPOV =
                                neonFormulasData.m_mapOptions.GetOption<Newtonsoft.Json.Linq.JObject>("povDetails", new Newtonsoft.Json.Linq.JObject());

                            UiDataPoint oCellDataPoint = UiDataPoint.GetSelectedCellDataPoint(range);
                            // Only cells holding a data point formula can receive a comment. Other
                            // cells fall through to the null return.
                            if (oCellDataPoint.NotNull() && oCellDataPoint.GetFormulaType() == UiDataPoint.Type.DataPoint)
                            {
                                UiComment oComment = NeonFormulaDataStorage.InsertComment(jsonPOV, lstRunInfoObjects, oCellDataPoint, sText);
                                if (oComment.NotNull())
                                {
                                    // The new comment's id and summary are attached to the cell's
                                    // formula data, which keeps the comment properties. This
                                    // happens before SaveToSheet so the save includes them.
                                    NeonFormulaDataStorage.LocateData(range, oCellDataPoint).SetComments(oComment.Data.ContextId, oComment.Data.CommentSummary + NorvoNor.Properties.Resources.Comment_Summary);
                                    RangeProcessorExcel.ShowProperties(true, range, oCellDataPoint);
                                    // Persisting happens after the marker is drawn and before the
                                    // Comments UI is notified.
                                    neonFormulasData.SaveToSheet(NeonGlobals.excelApplication.ActiveSheet);

                                    // update Comments UI
                                    NeonFormulaDataStorage.OnCommentUpdate(range);

                                    return oComment;
                                }
                            }
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Shows or hides the markers of all comments on the active sheet at once.
        /// </summary>
        void ICommentsCommon.ShowComments(bool bShow)
        {
            WorksheetContent oWorksheetContent = Ribbon.GetNeonSheetContent();

            switch (Ribbon.GetNeonSheetContentType())
            {
                case WorksheetContentTypes.Adhoc:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            // Passes the whole attachment list of the view, so every comment
                            // marker follows bShow.
                            RangeProcessorExcel.ShowAttachments(oWorksheetContent.GetViewContent().m_oExcelRanges, bShow);
                        }
                    }
                    break;
                case WorksheetContentTypes.FormattedReport:
                    {
                        if (oWorksheetContent.NotNull())
                        {
                            RangeProcessorExcel.ShowAttachments(oWorksheetContent.GetReportingContent().m_oExcelRanges, bShow);
                        }
                    }
                    break;
                case WorksheetContentTypes.NoNeonContent:
                    {
                        if (NorvoNorCF.Get.IsNeonExcelFormulasMode())
                        {
                            // On plain sheets this overload takes only the flag and toggles the
                            // formula comment markers.
                            RangeProcessorExcel.ShowProperties(bShow);
                       }
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the comment extraction form. It does not depend on the active sheet's content
        /// type.
        /// </summary>
        void ICommentsCommon.ExtractComments()
        {
            UI.Comments.CommentExtractionForm.Show();
        }
    }
}
