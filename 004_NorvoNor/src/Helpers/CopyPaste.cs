/*
 * Copies the selected formulas to the Windows clipboard and pastes them back, laying them out for
 * the current Office application. On copy, each selected formula's data point, cell rectangle,
 * table flag and number format go into a FormulasInfo, which is serialized to JSON, compressed and
 * stored under a private clipboard format. On paste, that text is decompressed and deserialized,
 * and the members are normalized. AdjustPositions then shifts the rectangles so the top-left one
 * is at zero, snaps near-aligned cells to shared rows and columns, and removes empty rows and
 * columns. Snapping and blank removal only happen when the formulas are not all table-based and
 * they came from a different Office application.
 */
using Newtonsoft.Json;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WindowsClipboard = System.Windows.Forms.Clipboard;

namespace NorvoNor.Helpers
{
    public class CopyPaste
    {
        /// <summary>
        /// Name of the private clipboard format, made by wrapping a fixed key in braces; Copy,
        /// Paste and CheckPaste must all use this same name to find each other's data.
        /// </summary>
        private static string FormatID
        {
            get
            {
                const string FORMAT_KEY = @"2CF6B010-862B-4103-B5F7-35D8B8116852";
                return "{" + FORMAT_KEY + "}";
            }
        }

        /// <summary>
        /// The unit that goes through the clipboard; both public fields are serialized by Json.NET,
        /// so on paste m_eSourceOfficeApp holds the copying application rather than the value the
        /// constructor sets.
        /// </summary>
        public class FormulasInfo
        {
            public List<NeonFormula> m_listFormulas;
            public OfficeApp m_eSourceOfficeApp;

            public FormulasInfo()
            {
                m_listFormulas = new List<NeonFormula>();
                m_eSourceOfficeApp = NorvoNorCF.Get.OfficeAppType;
            }

            /// <summary>
            /// Returns true when every formula is table-based, false when none is, and null when
            /// they are mixed or the list is empty, because then neither flag gets set.
            /// </summary>
            public bool? IsTableBased()
            {
                bool bTableBased = false;
                bool bNotTableBased = false;
                m_listFormulas.ForEach((NeonFormula oFormula) =>
                {
                    if (oFormula.m_bTableBased)
                    {
                        bTableBased = true;
                    }
                    else
                    {
                        bNotTableBased = true;
                    }
                });
                if (bTableBased && !bNotTableBased)
                    return true;
                if (!bTableBased && bNotTableBased)
                    return false;
                return null;
            }
        }

        /// <summary>
        /// An empty list leaves the clipboard unchanged, so data from an earlier copy stays
        /// available.
        /// </summary>
        public static void Copy(FormulasInfo oFormulasInfo)
        {
            if (oFormulasInfo.m_listFormulas.Count > 0)
            {
                string formulaSerialized = JsonConvert.SerializeObject(oFormulasInfo);
                string formatFormula = StringCompression.Zip(formulaSerialized);

                WindowsClipboard.SetData(FormatID, formatFormula);
            }
        }

        /// <summary>
        /// A failure while listing the selection is logged and leaves the list empty, so the method
        /// returns before anything is copied.
        /// </summary>
        public static void CopyFormulas()
        {
            FormulasInfo oFormulasInfo = new FormulasInfo();
            using (new ProgressScope(false, Properties.Resources.Progress_Title_CopyFormulas))
            {
                bool b = false;
                List<NeonFormulaInfo> listSelectedFormulas = new List<NeonFormulaInfo>();
                try
                {
                    listSelectedFormulas = NorvoNorCF.Get.ListNeonFormulas(NorvoNorCF.Get.Selection, UiDataPoint.Type.Any, out b);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, LogLevel.Error);
                }
                if (listSelectedFormulas.Count == 0)
                    return;

                listSelectedFormulas.ForEach((oSelectedFormula) =>
                {
                    NeonFormula oFormula = new NeonFormula
                    {
                        m_oNeonFormula = oSelectedFormula.NeonFormula,
                    };
                    // GetFormulaRect returns the cell rectangle and also fills the table-based
                    // flag that IsTableBased and the layout steps read later.
                    oFormula.m_rcCellRange = NorvoNorCF.Get.GetFormulaRect(oSelectedFormula.Range, out oFormula.m_bTableBased);
                    oFormula.m_sNumberFormat = NorvoNorCF.Get.GetFormulaNumberFormat(oSelectedFormula.Range);
                    oFormulasInfo.m_listFormulas.Add(oFormula);
                });
                Copy(oFormulasInfo);
            }
        }

        /// <summary>
        /// Returns null when the format is absent or when the stored or unzipped text is blank;
        /// otherwise returns the deserialized FormulasInfo.
        /// </summary>
        public static FormulasInfo Paste()
        {
            var oClipboardResult = WindowsClipboard.GetData(FormatID);
            if (oClipboardResult.IsNull())
                return null;

            var sFormulaResult = (string)oClipboardResult;
            if (!string.IsNullOrWhiteSpace(sFormulaResult))
            {
                sFormulaResult = StringCompression.Unzip(sFormulaResult);
                if (!string.IsNullOrWhiteSpace(sFormulaResult))
                {
                    return JsonConvert.DeserializeObject<FormulasInfo>(sFormulaResult);
                }
            }
            return null;
        }

        public static bool CheckPaste()
        {
            return WindowsClipboard.ContainsData(FormatID);
        }

        public static void PasteFormulas()
        {
            // Runs before the progress scope opens, so a missing clipboard entry shows its message
            // and throws without a progress display.
            CheckPasteWarn();
            using (new ProgressScope(true, "Inserting Spotlight Formulas"))
            {
                PasteFormulas(Paste());
            }
        }

        /// <summary>
        /// Throws after showing the message so that the calling command stops rather than pasting
        /// nothing.
        /// </summary>
        public static void CheckPasteWarn()
        {
            bool bCopy = CheckPaste();
            if (!bCopy)
            {
                UserNotification.ShowMessage("Please copy Spotlight data first.");
                throw new Exception("");
            }
        }

        /// <summary>
        /// Collects the data points in list order, normalizes them by reference, and writes the
        /// results back by index, pairing each position in the normalized list with the same
        /// position in m_listFormulas.
        /// </summary>
        public static void PasteFormulas(FormulasInfo oFormulasInfo)
        {
            List<UiDataPoint> listFormulas = new List<UiDataPoint>();
            foreach (var oFormula in oFormulasInfo.m_listFormulas)
            {
                listFormulas.Add(oFormula.m_oNeonFormula);
            }
            AdhocAnalysisApi.NormalizeMembers(ref listFormulas, AdhocAnalysisApi.NormalizationOptions.Code);
            for (int i = 0; i < listFormulas.Count; i++)
            {
                oFormulasInfo.m_listFormulas[i].m_oNeonFormula = listFormulas[i];
            }
            AdjustPositions(oFormulasInfo);
            NorvoNorCF.Get.PasteFormulas(oFormulasInfo);
        }

        /// <summary>
        /// Finds the largest X and Y among the top-left corners and compacts columns, then rows, up
        /// to those limits.
        /// </summary>
        private static void RemoveBlanks(FormulasInfo oFormulasInfo)
        {
            if ((oFormulasInfo.IsTableBased() == true) ||
                (oFormulasInfo.m_eSourceOfficeApp == NorvoNorCF.Get.OfficeAppType))
                return;

            var iColMax = Int32.MinValue;
            var iRowMax = Int32.MinValue;
            oFormulasInfo.m_listFormulas.ForEach((NeonFormula oFormula) =>
            {
                iColMax = Math.Max(iColMax, oFormula.m_rcCellRange.X);
                iRowMax = Math.Max(iRowMax, oFormula.m_rcCellRange.Y);
            });
            RemoveBlanks(oFormulasInfo.m_listFormulas, iColMax, true);
            RemoveBlanks(oFormulasInfo.m_listFormulas, iRowMax, false);
        }

        /// <summary>
        /// Walks from the highest index down to zero and records each run of indexes that no
        /// formula occupies; each entry's offset counts every empty index at or below its run.
        /// Example with occupied columns 0, 2 and 4: column 3 is empty, so (4,1) is added. Column 1
        /// is empty, so that entry becomes (4,2), and because 1 differs from 4-2, (2,1) is added.
        /// The formula at 4 moves to 2 and the formula at 2 moves to 1, leaving 0, 1 and 2.
        /// </summary>
        private static void RemoveBlanks(List<NeonFormula> listFormulas, int iColMax, bool bColumns)
        {
            List<BlankOffset> listBlankOffsets = new List<BlankOffset>();
            for (int iCol = iColMax; iCol >= 0; iCol--)
            {
                if (!listFormulas.Exists((NeonFormula oFormula) =>
                {
                    return (oFormula.GetXY(bColumns) == iCol);
                }))
                {
                    listBlankOffsets.ForEach((oBlankOffset) =>
                    {
                        oBlankOffset.m_iOffset++;
                    });

                    bool bOperationHandled = false;
                    if (listBlankOffsets.Count > 0)
                    {
                        var oOffsetLast = listBlankOffsets[listBlankOffsets.Count - 1];
                        // The empty index lies just below the previous run when it equals that
                        // run's start minus its updated offset, so the run is extended instead of
                        // a new entry being added.
                        if (iCol == (oOffsetLast.m_iCol - oOffsetLast.m_iOffset))
                        {
                            bOperationHandled = true;
                        }
                    }
                    if (!bOperationHandled)
                    {
                        listBlankOffsets.Add(new BlankOffset(iCol + 1, 1));
                    }
                }
            }
            if (listBlankOffsets.Count > 0)
            {
                // Entries run from the highest index down and each offset already counts every
                // blank below it, so a position moves by the first entry at or below it only.
                listFormulas.ForEach((oFormula) =>
                {
                    foreach (var oBlankOffset in listBlankOffsets)
                    {
                        if (oFormula.GetXY(bColumns) >= oBlankOffset.m_iCol)
                        {
                            oFormula.SetXY(oFormula.GetXY(bColumns) - oBlankOffset.m_iOffset, bColumns);
                            break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// With an empty list the minimums stay at Int32.MaxValue, but no rectangle is touched.
        /// Example: rectangles at X 5 and 7 become 0 and 2. Snapping runs before blank removal so
        /// that cells already share rows and columns when the empty ones are counted.
        /// </summary>
        public static void AdjustPositions(FormulasInfo oFormulasInfo)
        {
            var iXMin = Int32.MaxValue;
            var iYMin = Int32.MaxValue;
            oFormulasInfo.m_listFormulas.ForEach((NeonFormula oFormula) =>
            {
                iXMin = Math.Min(oFormula.m_rcCellRange.X, iXMin);
                iYMin = Math.Min(oFormula.m_rcCellRange.Y, iYMin);
            });
            oFormulasInfo.m_listFormulas.ForEach((NeonFormula oFormula) =>
            {
                oFormula.m_rcCellRange.X -= iXMin;
                oFormula.m_rcCellRange.Y -= iYMin;
            });
            SnapToGrid(oFormulasInfo);
            RemoveBlanks(oFormulasInfo);
        }

        /// <summary>
        /// m_iCol is the first index above a run of empty indexes, and m_iOffset is how far
        /// positions at or above it shift down.
        /// </summary>
        private class BlankOffset
        {
            public int m_iCol;
            public int m_iOffset;

            public BlankOffset(int iCol, int iOffset)
            {
                m_iCol = iCol;
                m_iOffset = iOffset;
            }
        }

        /// <summary>
        /// Aligns rows first (the vertical pass) and then columns, each pass working on all of the
        /// cells.
        /// </summary>
        private static void SnapToGrid(FormulasInfo oFormulasInfo)
        {
            if ((oFormulasInfo.IsTableBased() == true) ||
                (oFormulasInfo.m_eSourceOfficeApp == NorvoNorCF.Get.OfficeAppType))
                return;

            List<AlignedCell> listAlignedCells = new List<AlignedCell>();
            oFormulasInfo.m_listFormulas.ForEach((NeonFormula oFormula) =>
            {
                listAlignedCells.Add(new AlignedCell(oFormula));
            });
            Align(listAlignedCells, true);
            Align(listAlignedCells, false);
        }

        /// <summary>
        /// m_sId is a fresh GUID that keeps the reference cell from matching itself; m_bAligned
        /// marks a cell that has already been claimed in the current pass.
        /// </summary>
        private class AlignedCell
        {
            public NeonFormula m_oNeonFormula;
            public bool m_bAligned;
            public string m_sId;

            public AlignedCell(NeonFormula oNeonFormula)
            {
                m_oNeonFormula = oNeonFormula;
                m_bAligned = false;
                m_sId = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Works greedily in list order: the first unclaimed cell becomes a reference, and every
        /// unclaimed cell whose centerline lies within half the reference's size, scaled by
        /// dOverlap, takes the reference's position and extent on that axis. Example, vertical: a
        /// reference at Y 2 with height 4 has center 4 and a window from 2 to 6, so a cell at Y 3
        /// with height 2 (center 4) becomes Y 2 with height 4.
        /// </summary>
        private static void Align(List<AlignedCell> listCells, bool bVertical, double dOverlap = 1.0)
        {
            listCells.ForEach((oCell) =>
            {
                oCell.m_bAligned = false;
            });

            listCells.ForEach((AlignedCell oStartingCell) =>
            {
                if (!oStartingCell.m_bAligned)
                {
                    oStartingCell.m_bAligned = true;

                    Rectangle rcReferenceCell = oStartingCell.m_oNeonFormula.m_rcCellRange;
                    int iReferenceRange = GetCenterline(rcReferenceCell, bVertical);
                    int iReferenceSize = (int)((bVertical ? rcReferenceCell.Height : rcReferenceCell.Width) * dOverlap / 2);
                    int iReferenceRangeBegin = iReferenceRange - iReferenceSize;
                    int iReferenceRangeEnd = iReferenceRange + iReferenceSize;

                    listCells.ForEach((AlignedCell oDependentCell) =>
                    {
                        if (!oDependentCell.m_bAligned && (oDependentCell.m_sId != oStartingCell.m_sId))
                        {
                            var iTargetRange = GetCenterline(oDependentCell.m_oNeonFormula.m_rcCellRange, bVertical);
                            if ((iTargetRange >= iReferenceRangeBegin) && (iTargetRange <= iReferenceRangeEnd))
                            {
                                if (bVertical)
                                {
                                    oDependentCell.m_oNeonFormula.m_rcCellRange.Y = rcReferenceCell.Y;
                                    oDependentCell.m_oNeonFormula.m_rcCellRange.Height = rcReferenceCell.Height;
                                }
                                else
                                {
                                    oDependentCell.m_oNeonFormula.m_rcCellRange.X = rcReferenceCell.X;
                                    oDependentCell.m_oNeonFormula.m_rcCellRange.Width = rcReferenceCell.Width;
                                }
                                oDependentCell.m_bAligned = true;
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Uses integer division, so a height of 3 starting at 1 gives a centerline of 2.
        /// </summary>
        private static int GetCenterline(Rectangle rcCellRange, bool bVertical)
        {
            if (bVertical)
            {
                return rcCellRange.Top + (rcCellRange.Height / 2);
            }
            else
            {
                return rcCellRange.Left + (rcCellRange.Width / 2);
            }
        }
    }
}
