/*
 * Stores and reads add-in data attached to Excel worksheets: a sheet can carry a zipped JSON
 * record of the report, view or UI page it shows, plus a small type record holding a random change
 * ID. The public Set*Binding methods build that record for the active sheet, can rename the sheet
 * to a free name, and hand it to SetBinding. SetBinding serializes, compresses and writes the
 * record through ExcelStorage, then writes the type record. GetBinding reads records back and
 * keeps one WorksheetContent cached, reusing it while the sheet's stored change ID still matches.
 */
using NorvoNor;
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ZenroRa.UiApi;
using System.Linq;
using NorvoNorCF = NorvoNor.NorvoNorCF;

namespace ZenroRa.RangeProcessor
{
    public class Worksheet2ContentBinding
    {
        /// <summary>
        /// Storage names for each record kind; BindingType2Name picks among them by type, so
        /// renaming one makes sheets saved under the old name unreadable.
        /// </summary>
        private static string m_sContentTypeBindingPropertyName = "NEON_SHEET_TYPE_D28D5314-6BDA-4D35-8B75-A066FE95A0EB";
        private static string m_sContentBindingPropertyName = "NEON_SHEET_DATA_FC60F758-1E14-457D-9006-3E438550F4EA";
        private static string m_sDirtyCellsBindingPropertyName = "NEON_DIRTY_CELLS_79B88A42-04CF-4940-A643-13A67B104B2B";
        private static string m_sSheetStateBindingPropertyName = "NEON_SHEET_STATE_49458201-7C45-40D8-B29C-A71C1096E922";

        public enum WorksheetContentTypes
        {
            /// <summary>
            /// Marks sheets without add-in content; the other members count up from 0 in
            /// declaration order.
            /// </summary>
            NoNeonContent = -1,
            FormattedReport,
            FormattedReportDesign,
            FormattedReportDesignProperties,
            Adhoc,
            AdhocDesign,
            AdhocDesignProperties,
            AdhocModel,
            AdhocFormula,
            WorksheetUI,
        };

        /// <summary>
        /// Written beside every WorksheetContent; a fresh change ID on each write lets GetBinding
        /// tell whether its cached content is stale.
        /// </summary>
        public class WorksheetContentType
        {
            public WorksheetContentTypes m_eType;
            public String m_sChangeID;
        }

        /// <summary>
        /// Which payload field is filled depends on m_eType: reports use m_oResolvedContent, views
        /// m_oViewContent, UI pages m_oSheetUIContent.
        /// </summary>
        public class WorksheetContent
        {
            public WorksheetContentTypes m_eType;
            
            public ReportingContent m_oResolvedContent;
            public ViewContent m_oViewContent;
            public WorksheetUIContent m_oSheetUIContent;
            /// <summary>
            /// Filled only by deserialization through the private-member serializer; held as raw
            /// JSON until Check4UnresolvedContent turns it into a ReportingContent.
            /// </summary>
            private Object m_oContent;

            public ReportingContent GetReportingContent()
            {
                return m_oResolvedContent;
            }

            public ViewContent GetViewContent()
            {
                return m_oViewContent;
            }

            public WorksheetUIContent GetWorksheetUIContent()
            {
                return m_oSheetUIContent;
            }

            /// <summary>
            /// Runs on every read in GetBindingInner; conversion happens once, after which the raw
            /// object is dropped so a later Save writes only the resolved form.
            /// </summary>
            public void Check4UnresolvedContent()
            {
                if( m_oResolvedContent == null && m_oContent != null )
                {
                    m_oResolvedContent = JsonConvert.DeserializeObject<ReportingContent>( m_oContent.ToString() );
                    m_oContent = null;
                }         
            }

            /// <summary>
            /// Writes to the active sheet, since no sheet is passed, and also issues a new change
            /// ID.
            /// </summary>
            public void Save()
            {
                SetBinding<WorksheetContent>( this );
            }
        }

        public class ReportingContent
        {
            public String m_sReportName;            
            public String m_sReportId;
            public bool m_bSnapshot;
            
            public ExcelRanges m_oExcelRanges;
            public UiObject m_oUIRanges; 

            public bool IsSnapshot()
            {
                return m_bSnapshot.NotNull() && m_bSnapshot;
            }
        }

        public class ViewContent
        {
            public String m_sViewName;
            public String m_sModelName;
            public String m_sId;
            public bool m_bEsmView;

            public ExcelRanges m_oExcelRanges;
            public UiObject m_oUIRanges;
        }

        public class WorksheetUIContent
        {
            public Ribbon.NeonSheetIDs m_eWorksheetUI;

            public ExcelRanges m_oExcelRanges;
            public UiObject m_oUIRanges;
        }

        /// <summary>
        /// The bool result is what lets ResetBinding stop at the first failed delete.
        /// </summary>
        private static bool DeleteBinding( Excel.Worksheet oSheet, string sBindingName )
        {
            return ExcelStorage.DeleteName( oSheet, sBindingName );
        }

        public static void ResetBinding( bool bSetName )
        {
            // The && short-circuits, so the type record is deleted only if deleting the content
            // succeeded, and the sheet is renamed only when both succeed; renaming tries "Sheet1",
            // "Sheet2" and so on until one is free.
            if ( DeleteBinding( NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet, m_sContentBindingPropertyName )
                && DeleteBinding( NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet, m_sContentTypeBindingPropertyName ) )
            {
                if ( bSetName )
                {
                    SetSheetName( NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet, "Sheet", "{0}", 1 );
                }
            }
        }

        /// <summary>
        /// Records a report on the active sheet, first syncing the current report and picking up a
        /// rename made in the UI state.
        /// </summary>
        public static void SetReportingBinding( string sId, string sReportName, WorksheetContentTypes eReportContentType, ExcelRanges oExcelRanges, UiObject oUiObject, bool bSetSheetName )
        {
            // Switches the current report only when both IDs are known and differ; an empty ID on
            // either side leaves it unchanged.
            if (!string.IsNullOrEmpty(NeonGlobals.currentReport.id) && !string.IsNullOrEmpty(sId) && NeonGlobals.currentReport.id != sId)
                NeonGlobals.ChangeCurrentReport(sId, sReportName, true);

            if (oUiObject.NotNull() && oUiObject.state.NotNull())
            {
                // A name in the UI state that differs from sReportName means the report was
                // renamed elsewhere.
                string newReportName = oUiObject.state.GetJsonValue<string>("source.properties.name");
                if (newReportName != null && newReportName != sReportName)
                {
                    // The user is told, and the current report renamed, only when it is a real
                    // report and is this one or has no ID yet; sReportName takes the new name in
                    // every rename case.
                    if (NeonGlobals.currentReport.NotNull() && !NeonGlobals.currentReport.IsNewDefaultOrSelect() &&
                        (string.IsNullOrEmpty(NeonGlobals.currentReport.id) || NeonGlobals.currentReport.id == sId)
                       )
                    {
                        UserNotification.ShowMessage(string.Format(ZenroRa.Properties.Resources.Report_Was_Renamed, NeonGlobals.currentReport.name, newReportName));
                        NeonGlobals.ChangeCurrentReport(sId, newReportName, true);
                    }
                    sReportName = newReportName;
                }
            }

            if (bSetSheetName)
                CheckSheetName(sReportName);

            ReportingContent oBindingContent = new ReportingContent();
            oBindingContent.m_sReportId = sId;
            oBindingContent.m_sReportName = sReportName;
            oBindingContent.m_oExcelRanges = oExcelRanges;
            oBindingContent.m_bSnapshot = false;
            // UI ranges are kept only for FormattedReport and FormattedReportDesignProperties;
            // other report types store null.
            if( eReportContentType == WorksheetContentTypes.FormattedReport )
                oBindingContent.m_oUIRanges = oUiObject;
            if( eReportContentType == WorksheetContentTypes.FormattedReportDesignProperties )
                oBindingContent.m_oUIRanges = oUiObject;

            // Writing the binding also issues a new change ID, which invalidates GetBinding's
            // cache.
            SetBinding( new WorksheetContent()
            {
                m_eType = eReportContentType,
                m_oResolvedContent = oBindingContent,
            } );

            if( eReportContentType == WorksheetContentTypes.FormattedReport )
            {
                RangeProcessorExcel.SetSheetTabColor( Globals.ThisAddIn.Application.ActiveSheet, NorvoNor.NeonGlobals.reportTabColor );
            }

            // Refreshes comments after the binding is written, so the display reflects the new
            // content.
            NorvoNor.Ribbon.UpdateCommentsDisplay();
            NorvoNorCF.Get.Comments.ShowComments( NorvoNorCF.Get.Comments.Enabled );
        }

        /// <summary>
        /// Saves a snapshot as FormattedReport with m_bSnapshot set, no UI ranges, and no rename
        /// detection.
        /// </summary>
        public static void SetSnapshotBinding( string sName, string sId, ExcelRanges oExcelRanges, bool bSetName )
        {
            if (!string.IsNullOrEmpty(NeonGlobals.currentReport.id) && !string.IsNullOrEmpty(sId) && NeonGlobals.currentReport.id != sId)
                NeonGlobals.ChangeCurrentReport(sId, sName, true);

            if (bSetName)
                CheckSheetName(sName);

            ReportingContent oBindingContent = new ReportingContent();
            oBindingContent.m_sReportName = sName;
            oBindingContent.m_sReportId = sId;
            oBindingContent.m_oExcelRanges = oExcelRanges;
            oBindingContent.m_bSnapshot = true;

            SetBinding( new WorksheetContent()
            {
                m_eType = WorksheetContentTypes.FormattedReport,
                m_oResolvedContent = oBindingContent,
            } );

            RangeProcessorExcel.SetSheetTabColor( NeonGlobals.excelApplication.ActiveSheet, NorvoNor.NeonGlobals.reportTabColor );
        }

        /// <summary>
        /// Suffixes start at iteration 0, so a report "Sales" becomes "Sales", then "Sales (1)",
        /// "Sales (2)" while those names are taken.
        /// </summary>
        private static void CheckSheetName( String sReportName )
        {
            SetSheetName( NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet, sReportName, " ({0})" );
        }

        /// <summary>
        /// Mirrors SetReportingBinding for views, storing a ViewContent instead.
        /// </summary>
        public static void SetViewBinding( string sId, string sViewName, string sModelName, bool bEsmView, WorksheetContentTypes eContentType, ExcelRanges oExcelRanges, UiObject oUiObject, bool bSetSheetName )
        {
            if (!string.IsNullOrEmpty(NeonGlobals.currentView.id) && !string.IsNullOrEmpty(sId) && NeonGlobals.currentView.id != sId)
                NeonGlobals.ChangeCurrentView(sId, sViewName, sModelName, true, bEsmView);

            if (oUiObject.NotNull() && oUiObject.state.NotNull())
            {
                string newViewName = oUiObject.state.GetJsonValue<string>("source.properties.name");
                if (newViewName != null && newViewName != sViewName)
                {
                    // Unlike reports, the rename is announced only when the current model is also
                    // the view's model.
                    if (NeonGlobals.currentModel == sModelName && NeonGlobals.currentView.NotNull() && !NeonGlobals.currentView.IsNewDefaultOrSelect() &&
                        (string.IsNullOrEmpty(NeonGlobals.currentView.id) || NeonGlobals.currentView.id == sId)
                       )
                    {
                        UserNotification.ShowMessage(string.Format(ZenroRa.Properties.Resources.View_Was_Renamed, NeonGlobals.currentView.name, newViewName));
                        NeonGlobals.ChangeCurrentView(sId, newViewName, sModelName, true, bEsmView);
                    }
                    sViewName = newViewName;
                }
            }

            if (bSetSheetName)
                CheckSheetName(sViewName);

            ViewContent oBindingContent = new ViewContent();
            oBindingContent.m_sId = sId;
            oBindingContent.m_sViewName = sViewName;
            oBindingContent.m_sModelName = sModelName;
            oBindingContent.m_bEsmView = bEsmView;
            oBindingContent.m_oExcelRanges = oExcelRanges;
            // Every content type except FormattedReportDesign keeps the UI ranges.
            if( eContentType != WorksheetContentTypes.FormattedReportDesign )
                oBindingContent.m_oUIRanges = oUiObject;

            SetBinding( new WorksheetContent()
            {
                m_eType = eContentType,
                m_oViewContent = oBindingContent
            } );

            if (eContentType == WorksheetContentTypes.Adhoc)
            {
                RangeProcessorExcel.SetSheetTabColor(Globals.ThisAddIn.Application.ActiveSheet, NorvoNor.NeonGlobals.adhocTabColor);
            }

            NorvoNor.Ribbon.UpdateCommentsDisplay();
            NorvoNorCF.Get.Comments.ShowComments( NorvoNorCF.Get.Comments.Enabled );
        }

        /// <summary>
        /// Binds a UI page; no current-report or current-view state is touched.
        /// </summary>
        public static void SetWorksheetUIBinding( Ribbon.NeonSheetIDs eWorksheetUI, ExcelRanges oExcelRanges, UiObject oUiObject, bool bSetName, string sSheetName )
        {
            if( bSetName )
                CheckSheetName(sSheetName);

            WorksheetUIContent oBindingContent = new WorksheetUIContent();
            oBindingContent.m_eWorksheetUI = eWorksheetUI;
            oBindingContent.m_oExcelRanges = oExcelRanges;
            oBindingContent.m_oUIRanges = oUiObject;

            SetBinding( new WorksheetContent()
            {
                m_eType = WorksheetContentTypes.WorksheetUI,
                m_oSheetUIContent = oBindingContent
            } );

            // Tab colour is set only while the design-model menu is selected; other pages keep
            // their colour.
            if (NeonGlobals.currentMenuSelection == "DesignModel")
            {
                RangeProcessorExcel.SetSheetTabColor(NeonGlobals.excelApplication.ActiveSheet, NorvoNor.NeonGlobals.modelTabColor);
            }
        }

        /// <summary>
        /// Accepts only the three types BindingType2Name knows; any other type throws before
        /// anything is written.
        /// </summary>
        public static void SetBinding<T>( T oContent, Excel.Worksheet oSheet = null ) where T : class
        {
            if (oSheet.IsNull())
                oSheet = NeonGlobals.excelApplication.ActiveWorkbook.ActiveSheet;

            // JSON including private members is zipped before storage; GetBindingInner reverses
            // both steps in the opposite order.
            ExcelStorage.Write( oSheet, BindingType2Name<T>(), JsonConvert.SerializeObject( oContent, StringCompression.PrivateMembersSerializer() ).Zip() );

            WorksheetContent oNewContent = oContent as WorksheetContent;
            if( oNewContent.NotNull() )
            {
                // The content is written before its type record, and the nested call stops there
                // because WorksheetContentType is not WorksheetContent.
                SetBinding( new WorksheetContentType()
                {
                    m_eType = oNewContent.m_eType,
                    m_sChangeID = Guid.NewGuid().ToString(),
                }, oSheet );
            }
        }

        /// <summary>
        /// Tries sName with appendix values counting up from iStartingValue and assigns the first
        /// one no other worksheet uses.
        /// </summary>
        public static void SetSheetName( Excel.Worksheet oSheet, string sName, string sAppendixFormat = "{0}", int iStartingValue = 0 )
        {
            // A sheet already holding the exact name is left alone, even if another sheet clashes
            // with it ignoring case.
            if ( oSheet.Name == sName )
                return;

            int iVal = iStartingValue;
            // The loop has no bound; it ends only when a composed name is free.
            for ( ; ; )
            {
                string sTry = ComposeSheetName( sName, sAppendixFormat, iVal );
                if ( CheckSheetName( oSheet.Parent, sTry, oSheet.Name ) )
                {
                    oSheet.Name = sTry;
                    return;
                }

                iVal++;
            }
        }

        private static string ComposeSheetName( string sSheetName, string sAppendixFormat, int iIteration )
        {
            // Replaces characters Excel forbids in sheet names (' : \ / ? * [ ]) with underscores.
            sSheetName = Regex.Replace( sSheetName, @"[':\\/?*[\]]", "_" );
            // Iteration 0 adds no appendix, so the plain name is always tried first.
            string sAppendix = iIteration > 0 ? string.Format( sAppendixFormat, iIteration.ToString() ) : "";
            int iMaxLength = sSheetName.Length;
            // Keeps the total within Excel's 31-character limit by trimming the base: a
            // 30-character name with " (1)" becomes 27 characters plus 4.
            if ( iMaxLength + sAppendix.Length > 31 )
                iMaxLength = 31 - sAppendix.Length;
            return sSheetName.Substring( 0, iMaxLength ) + sAppendix;
        }
        /// <summary>
        /// Only worksheets are compared; other sheet kinds cast to null and never match. Names
        /// are compared ignoring case, as Excel does; the sheet being renamed does not count.
        /// </summary>
        private static bool CheckSheetName( Excel.Workbook oBook, string sName, string sOwnName )
        {
            // The sheet's own current name is skipped so it never blocks itself.
            foreach ( var oItem in oBook.Sheets )
                if ( ( oItem as Excel.Worksheet )?.Name != sOwnName && string.Equals( ( oItem as Excel.Worksheet )?.Name, sName, StringComparison.OrdinalIgnoreCase ) )
                    return false;

            return true;
        }

        /// <summary>
        /// A single cache shared by all sheets; it is not keyed by sheet, only by change ID.
        /// </summary>
        private static WorksheetContent m_oCachedSheetContent = null;
        private static string m_sCachedSheetContentChangeID = "";

        /// <summary>
        /// For WorksheetContent, returns the cached object itself when the sheet's change ID
        /// matches, so callers share and can modify one instance.
        /// </summary>
        public static T GetBinding<T>( Excel.Worksheet oSheet ) where T : class
        {
            bool bIsWorksheetContent = typeof( T ) == typeof( WorksheetContent );

            // cache for sheet content
            if ( oSheet.NotNull() && m_oCachedSheetContent.NotNull() && bIsWorksheetContent )
            {
                // check change ID
                WorksheetContentType oContentType = GetBinding<WorksheetContentType>( oSheet );
                // Empty or whitespace change IDs never hit the cache, since the reset value is "".
                if( oContentType.NotNull() && !string.IsNullOrWhiteSpace( oContentType.m_sChangeID ) && oContentType.m_sChangeID == m_sCachedSheetContentChangeID )
                    return m_oCachedSheetContent as T;
            }

            // The nested GetBinding<WorksheetContentType> calls skip the cache logic because only
            // WorksheetContent enables it.
            T oBind = GetBindingInner<T>( oSheet );

            // set cache for sheet content
            if( bIsWorksheetContent )
            {
                // The cache is cleared before repopulating, so a sheet without a change ID leaves
                // nothing cached.
                m_oCachedSheetContent = null;
                m_sCachedSheetContentChangeID = "";

                // Reads the type record a second time, after the content has been read.
                WorksheetContentType oContentType = GetBinding<WorksheetContentType>( oSheet );
                if( oContentType.NotNull() && !string.IsNullOrWhiteSpace( oContentType.m_sChangeID ) )
                {
                    m_sCachedSheetContentChangeID = oContentType.m_sChangeID;
                    m_oCachedSheetContent = oBind as WorksheetContent;
                }
            }

            return oBind;
        }

        /// <summary>
        /// Returns null for a null sheet or an empty stored value; a lookup of an unknown type
        /// still throws in BindingType2Name.
        /// </summary>
        private static T GetBindingInner<T>( Excel.Worksheet oSheet ) where T : class
        {
            if ( oSheet.NotNull() )
            {
                string sEncoded = ExcelStorage.Read( oSheet, BindingType2Name<T>() );
                if ( !string.IsNullOrWhiteSpace( sEncoded ) )
                {
                    // Unzip undoes the Zip applied in SetBinding, and the same private-member
                    // serializer restores private fields such as m_oContent.
                    T oBind = JsonConvert.DeserializeObject<T>( sEncoded.Unzip(), StringCompression.PrivateMembersSerializer() );
                    WorksheetContent oBindingContent = oBind as WorksheetContent;
                    if ( oBindingContent.NotNull() )
                    {
                        // Converts raw stored content so callers always see m_oResolvedContent
                        // filled when data exists.
                        oBindingContent.Check4UnresolvedContent();
                    }
                    return oBind;
                }
            }
            return null;
        }

        private static string BindingType2Name<T>() where T : class
        {
            string sName;
            // The exact type must match; subclasses of these types are not accepted.
            if( typeof( T ) == typeof( WorksheetContent ) )
                sName = m_sContentBindingPropertyName;
            else if( typeof( T ) == typeof( WorksheetContentType ) )
                sName = m_sContentTypeBindingPropertyName;
            else if( typeof( T ) == typeof( SheetChangedState.SheetChangedStateEx ) )
                sName = m_sSheetStateBindingPropertyName;
            else
                throw new Exception( "GetBinding() - wrong type" );

            return sName;
        }
    }
}
