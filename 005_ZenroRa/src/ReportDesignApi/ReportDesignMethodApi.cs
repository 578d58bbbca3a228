/*
 * Builds request objects for the report design, run, snapshot and Predict endpoints and posts each
 * one through ApiHelper.Execute, with one static method per endpoint. Many methods set the
 * UiObject's id and replace its params with a new dictionary, often holding {SELECTED_DROPDOWNS}
 * with the report name, so params the caller set earlier are dropped. GetCellInfo and
 * GetDataHistory instead update those keys in place. RunReport and the Predict signal requests
 * also add a subVarsChanged flag when SubVarRunFlag reports one, and a POV from ChartDataPOV. In
 * design mode GetReports caches the new report's name in static state, which
 * GetDesignNewReportName reads back later.
 */
using ExcelShared.RangeProcessor;
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using RestSharp;
using NorvoNor;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;
using System.Collections.Generic;
using System.Linq;
using Range = Microsoft.Office.Interop.Excel.Range;
using UiObject = ZenroRa.UiApi.UiObject;
using ReportDesignSettings = ZenroRa.UiApi.ReportDesignSettings;

//Description: methods specific to report design

namespace ZenroRa.ReportDesignApi
{
    class ReportDesignMethodApi
    {
        public const string DEFAULT_REPORT = "Default Report";
        /// <summary>
        /// Name of the new report last found by a design-mode GetReports call. It starts empty and
        /// is not cleared when a later listing has no new report, so the old name remains.
        /// </summary>
        static string m_sDesignNewReportName = "";

        public static List<ReportObject> GetReports(string applicationUrl, string authToken, bool bDesignReportMode)
        {
            Dictionary<string, object> @params = new Dictionary<string, object>();
            @params.Add("{TYPE}", "Executive");
            // The {TYPE} value Executive is sent in both modes. Only the endpoint changes:
            // designReports for design listings and runReports for run listings.
            List<ReportObject> response = ApiHelper.Execute<List<ReportObject>>(applicationUrl + (bDesignReportMode == true ? "/api/ui/fileCabinet/designReports/items" : "/api/ui/fileCabinet/runReports/items"), "POST", authToken, @params);
            if (bDesignReportMode)
            {
                // find new report
                ReportObject oNewReport = response.FirstOrDefault(oReport => oReport.IsNew());
                // Only the first report flagged as new is kept. With no match, FirstOrDefault
                // yields null and the cached name stays unchanged.
                if (!oNewReport.IsNull())
                {
                    m_sDesignNewReportName = oNewReport.name;
                }
            }
            return response;
        }
        /// <summary>
        /// Returns empty until a design-mode GetReports call has found a new report.
        /// </summary>
        public static string GetDesignNewReportName()
        {
            return m_sDesignNewReportName;
        }

        /// <summary>
        /// Sends a new UiObject that carries only the id, the report name under
        /// {SELECTED_DROPDOWNS} and optional display settings. bGetProperties picks
        /// designProperties over designReport and also gates the display option.
        /// </summary>
        public static UiObject GetReport(string applicationUrl, string authToken, string sId, string reportName, bool bGetProperties)
        {
            UiObject reportObject = new UiObject();
            reportObject.id = sId;
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            if (bGetProperties && !string.IsNullOrWhiteSpace(NeonGlobals.m_sNewReportDesignDisplayOption))
            {
                reportObject.AddOption("display", NeonGlobals.m_sNewReportDesignDisplayOption);
            }
            // enableComments is added in both modes whenever the global setting is non-blank,
            // whereas display is added only for property requests.
            if (!string.IsNullOrWhiteSpace(NeonGlobals.m_sNewReportDesignEnableComments))
            {
                reportObject.AddOption("enableComments", NeonGlobals.m_sNewReportDesignEnableComments);
            }
            string sPath = (bGetProperties == true ? "/api/ui/report/designProperties" : "/api/ui/report/designReport");
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + sPath, "POST", authToken, reportObject);
            return response;
        }
        public static UiObject GetReportMetadata(string sId, string reportName, UiObject oReportUI)
        {
            UiObject reportObject = new UiObject();
            // A non-null oReportUI is used through its Clone() result, which then gets the given
            // id and a new params dictionary.
            if (oReportUI.NotNull())
            {
                reportObject = oReportUI.Clone();
            }
            reportObject.id = sId;
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            // Unlike its neighbours it takes no URL or token arguments and uses
            // NeonGlobals.serverUrl and NeonGlobals.authToken instead.
            UiObject response = ApiHelper.Execute<UiObject>(NeonGlobals.serverUrl + "/api/ui/report/getMetadata", "POST", NeonGlobals.authToken, reportObject);
            return response;
        }
        public static UiObject SaveReportDesign(string applicationUrl, string authToken, UiObject reportObject)
        {
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/save", "POST", authToken, reportObject);
            return response;

        }
        /// <summary>
        /// Makes no request. It stamps the id, {NAME} and both display options onto designObject
        /// and returns that same instance, adding {NEW_NAME} only for a save-as. Both options are
        /// added even when the globals are blank, unlike in GetReport.
        /// </summary>
        public static UiObject SaveFormatReportLayout(UiObject designObject, string sReportId, string sReportName, string sSaveAsReportName)
        {
            designObject.id = sReportId;
            designObject.@params = new Dictionary<string, object>();
            designObject.@params.Add("{NAME}", sReportName);
            designObject.AddOption("display", NeonGlobals.m_sNewReportDesignDisplayOption);
            designObject.AddOption("enableComments", NeonGlobals.m_sNewReportDesignEnableComments);

            if (!string.IsNullOrEmpty(sSaveAsReportName))
            {
                designObject.@params.Add("{NEW_NAME}", sSaveAsReportName);
            }

            return designObject;
        }

        /// <summary>
        /// Pairs a layout with its properties so SaveFormatReport can post both in one body and
        /// read both back from the response.
        /// </summary>
        public class LayoutProps
        {
            public UiObject layout;
            public UiObject properties;
        }
        public static LayoutProps SaveFormatReport(string applicationUrl, string authToken, LayoutProps oLayoutProps, string sSaveAsReportName)
        {
            string sPath = "/api/ui/report/saveReportAndProperties";
            // sSaveAsReportName only switches the endpoint to saveAsReportAndProperties. The name
            // itself is not written into oLayoutProps here.
            if (!string.IsNullOrEmpty(sSaveAsReportName))
            {
                sPath = "/api/ui/report/saveAsReportAndProperties";
            }



            LayoutProps response = ApiHelper.Execute<LayoutProps>(applicationUrl + sPath, "POST", authToken, oLayoutProps);
            return response;
        }

        public static UiObject SaveAdhocFormatDesign(string applicationUrl, string authToken, UiObject designObject, Range reportRange, string reportName)
        {
            string reportRangeStart = RangeProcessorCommon.getCellLabel(reportRange.Row, reportRange.Column);
            // The last cell is the first cell plus the row and column counts minus one. A range at
            // row 3, column 2 with 4 rows and 3 columns ends at row 6, column 4, and getCellLabel
            // turns both corners into the {RANGE} text.
            string reportRangeEnd = RangeProcessorCommon.getCellLabel(reportRange.Row + reportRange.Rows.Count - 1, reportRange.Column + reportRange.Columns.Count - 1);

            designObject.@params = new Dictionary<string, object>();
            designObject.@params.Add("{NAME}", reportName);
            designObject.@params.Add("{RANGE}", reportRangeStart + ":" + reportRangeEnd);
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/adhocReportDesign/save", "POST", authToken, designObject);
            return response;
        }
        public static UiObject RunReport(string applicationUrl, string authToken, string sId, string reportName, UiObject reportObject)
        {
            // A null reportObject is replaced by one holding only sId. A supplied object keeps its
            // own id, and sId is then ignored.
            if (reportObject.IsNull())
            {
                reportObject = new UiObject();
                reportObject.id = sId;
            }
            // params is rebuilt here, so any keys the caller set earlier are dropped.
            // ChartDataPOV.InsertPOV then works on the rebuilt object.
            reportObject.@params = new Dictionary<string, object>();
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            // subVarsChanged is sent as true only when the flag is set. Otherwise the key is
            // absent, not false.
            if (SubVarRunFlag.IsSubVarRunFlag())
            {
                reportObject.@params.Add("subVarsChanged", true);
            }

            ChartDataPOV.InsertPOV(reportObject);
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/run", "POST", authToken, reportObject);
        }
        /// <summary>
        /// Posts the object to saveData with only the report name in params. Unlike RunReport it
        /// sets no id, no subVarsChanged flag and no POV.
        /// </summary>
        public static UiObject WritebackFormattedReport(string applicationUrl, string authToken, string reportName, UiObject reportObject)
        {
            reportObject.@params = new Dictionary<string, object>();
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/saveData", "POST", authToken, reportObject);
        }
        public static UiObject DrillThrough(string applicationUrl, string authToken, string sReportId, string reportName, UiObject reportObject, List<GridCell> arSelectedCells)
        {
            // sReportId overwrites any id already on reportObject, and {MULTIPLE_SELECTED_CELLS}
            // carries the whole arSelectedCells list alongside the report name.
            reportObject.id = sReportId;
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("{MULTIPLE_SELECTED_CELLS}", arSelectedCells);
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/drillThrough", "POST", authToken, reportObject);
        }

        public static ReportDesignSettings GetSettings(string applicationUrl, string authToken)
        {
            // The only GET call here. It passes false where the other calls pass a payload object.
            ReportDesignSettings response = ApiHelper.Execute<ReportDesignSettings>(applicationUrl + "/api/ui/report/getSettings", "GET", authToken, false);
            return response;

        }

        public static void EmailSnapshot(UiObject reportObject, string sName, string sReportName)
        {
            // Same body as SaveSnapshot but posted to snapshot/saveTemp. The keys name and
            // reportName have no braces, and the response is discarded.
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("name", sName);
            reportObject.@params.Add("reportName", sReportName);
            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/snapshot/saveTemp", "POST", NeonGlobals.authToken, reportObject);
        }
        public static void SaveSnapshot(UiObject reportObject, string sName, string sReportName)
        {
            reportObject.@params = new Dictionary<string, object>();
            reportObject.@params.Add("name", sName);
            reportObject.@params.Add("reportName", sReportName);
            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/snapshot/save", "POST", NeonGlobals.authToken, reportObject);
        }

        public static UiObject GetSnapshot(string sId)
        {
            UiObject reportObject = new UiObject();
            reportObject.@params = new Dictionary<string, object>();
            // Looks a snapshot up by snapshotId alone, using the global server URL and token.
            reportObject.@params.Add("snapshotId", sId);
            UiObject response = ApiHelper.Execute<UiObject>(NeonGlobals.serverUrl + "/api/ui/snapshot/get", "POST", NeonGlobals.authToken, reportObject);
            return response;
        }
        public static Dictionary<string, object> GetCellInfo(string sName, UiObject oReport, int iRow, int iCol, bool bAdhoc)
        {
            // OutPut: {"perspective":"[4547,Local_Currency_44,Assets,Quarterly,FY08,Jan08,Sum]"}
            GridCell selectCell = new GridCell();
            selectCell.C = iCol;
            selectCell.R = iRow;

            // Unlike most builders here, this keeps the other keys already in oReport's params and
            // only sets {SELECTED_CELL} and {SELECTED_DROPDOWNS}, so oReport stays modified after
            // the call.
            if (oReport.@params.IsNull())
            {
                oReport.@params = new Dictionary<string, object>();
            }

            // Add would throw on a key left by an earlier call on the same object, so an existing
            // {SELECTED_CELL} is overwritten instead.
            if (oReport.@params.ContainsKey("{SELECTED_CELL}"))
            {
                oReport.@params["{SELECTED_CELL}"] = selectCell;
            }
            else
            {
                oReport.@params.Add("{SELECTED_CELL}", selectCell);
            }

            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", sName);
            if (oReport.@params.ContainsKey("{SELECTED_DROPDOWNS}"))
            {
                oReport.@params["{SELECTED_DROPDOWNS}"] = @params;
            }
            else
            {
                oReport.@params.Add("{SELECTED_DROPDOWNS}", @params);

            }

            // bAdhoc selects adhoc/dataCellInfo over report/dataCellInfo. The reply comes back as
            // a dictionary of keys to values.
            return ApiHelper.Execute<Dictionary<string, object>>(NeonGlobals.serverUrl + (bAdhoc == true ? "/api/ui/adhoc/dataCellInfo" : "/api/ui/report/dataCellInfo"), "POST", NeonGlobals.authToken, oReport);
        }
        /// <summary>
        /// Same request shape as GetCellInfo.
        /// </summary>
        internal static object GetDataHistory(UiObject oRanges, string sName, int row, int column, bool bAdhoc)
        {
            // OutPut: {"perspective":"[4547,Local_Currency_44,Assets,Quarterly,FY08,Jan08,Sum]"}
            GridCell selectCell = new GridCell();
            selectCell.C = column;
            selectCell.R = row;

            if (oRanges.@params.IsNull())
            {
                oRanges.@params = new Dictionary<string, object>();
            }

            if (oRanges.@params.ContainsKey("{SELECTED_CELL}"))
            {
                oRanges.@params["{SELECTED_CELL}"] = selectCell;
            }
            else
            {
                oRanges.@params.Add("{SELECTED_CELL}", selectCell);
            }

            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", sName);
            if (oRanges.@params.ContainsKey("{SELECTED_DROPDOWNS}"))
            {
                oRanges.@params["{SELECTED_DROPDOWNS}"] = @params;
            }
            else
            {
                oRanges.@params.Add("{SELECTED_DROPDOWNS}", @params);

            }

            // bAdhoc switches between the adhoc and report cellHistory endpoints, which sit under
            // /api/dataHistory rather than /api/ui. The reply is returned as an untyped object.
            return ApiHelper.Execute<object>(NeonGlobals.serverUrl + (bAdhoc == true ? "/api/dataHistory/adhoc/cellHistory" : "/api/dataHistory/report/cellHistory"), "POST", NeonGlobals.authToken, oRanges);
        }

        internal static UiComment InsertComment(UiObject oInsertRange, int row, int column, string sText)
        {
            // The cell is sent as a dictionary with R and C keys rather than a GridCell, next to
            // the comment text under {COMMENT}. Any earlier params are replaced.
            Dictionary<string, object> selectedCell = new Dictionary<string, object>();
            selectedCell.Add("R", row); //row defined by the object
            selectedCell.Add("C", column);

            oInsertRange.@params = new Dictionary<string, object>();
            oInsertRange.@params.Add("{COMMENT}", sText);
            oInsertRange.@params.Add("{SELECTED_CELL}", selectedCell);
            UiComment response = null;
            // Failures are shown to the user and swallowed, so the method then returns null and
            // callers must check for it.
            try
            {
                response = ApiHelper.Execute<UiComment>(NeonGlobals.serverUrl + "/api/ui/report/comments", "POST", NeonGlobals.authToken, oInsertRange);
            }
            catch (System.Exception ex)
            {
                UserNotification.ShowMessage(ex, null, false);
            }
            return response;
        }

        internal static UiObject RefreshViewAttachments(string applicationUrl, string authToken, UiObject reportObject)
        {
            // Neither rebuilds params nor sets an id. It only adds the POV through ChartDataPOV
            // before posting to refreshAttachments.
            ChartDataPOV.InsertPOV(reportObject);
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/refreshAttachments", "POST", authToken, reportObject);
            return response;
        }
        /* 
         * API - Predict: GetPredictSignals (UI control help indicator and flags)
         * POST http://application-url/api/ui/predict/getSignals
         * Input Data: { "userSettings": "{userSettings:userSettings}" ,"params":{"{SELECTED_DROPDOWNS}":{"name":"reportName"},"{POV}":pov}, "showChartDataPOV" : true, "showSubVariablesPOV":false }
         * Output: {"{signal}":100,"{resultTypeControlLabel}":"Exceptions","{exceptionCount}":78,"{timelyReviewCount}":0,"{verifiedCount}":9}
         */
        public static UiObject GetPredictSignals(string applicationUrl,
           string authToken,
           string sId,
           string reportName,
           UiObject reportObject)
        {
            // Request shaping is shared with GetPredictSignalContext through
            // UpdateUIObjectForReport, so both carry the report name, the subVarsChanged flag and
            // the POV in the same way as RunReport.
            reportObject = UpdateUIObjectForReport(sId, reportName, reportObject);
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/predict/getSignals", "POST", authToken, reportObject);
            return response;
        }
        /* API - Predict: GetPredictSignalContext (Show / navigate signals popup)
         * POST http://application-url/api/ui/predict/getSignalContext
         * Input Data: { "userSettings": "{userSettings:userSettings}" ,"params":{"{SELECTED_DROPDOWNS}":{"name":"reportName" },"{POV}":pov,
         * "{SELECTED_CELL}": gridCell}, "showSubVariablesPOV":false, "mode":"{mode: navigate/show}","userSettings":"{userSettings...}", showChartDataPOV: true}
         * Output: [{"signals":[{"signalType":"Exception","hrNotes":"Validations"},{"signalType":"Significant"},{"signalType":"Reasonableness","hrNotes":"SPOT \"HOME RUN\" may "}],"hasDetail":true,"row":1,"column":0}]         */
        public static UiObject GetPredictSignalContext(string applicationUrl,
           string authToken, GridCell gridCell,
           string sId,
           string reportName,
           UiObject reportObject)
        {
            reportObject = UpdateUIObjectForReport(sId, reportName, reportObject);
            if (reportObject.@params == null)
            {
                reportObject.@params = new Dictionary<string, object>();
            };
            // Only this request adds the single gridCell under {SELECTED_CELL}. GetPredictSignals
            // sends the same shared shape without it.
            reportObject.@params.Add("{SELECTED_CELL}", gridCell);
            UiObject response = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/predict/getSignalContext", "POST", authToken, reportObject);
            return response;
        }
 
       /* Builds common UI form request Object
        */
        private static UiObject UpdateUIObjectForReport(string sId,
           string reportName,
           UiObject reportObject)
        {
            // A missing object is created with only sId, while a supplied one keeps its own id.
            // params is then rebuilt, dropping the caller's earlier keys, and
            // ChartDataPOV.InsertPOV runs last on the finished request.
            if (reportObject.IsNull())
            {
                reportObject = new UiObject();
                reportObject.id = sId;
            }
            reportObject.@params = new Dictionary<string, object>();
            Dictionary<string, string> @params = new Dictionary<string, string>();
            @params.Add("name", reportName);
            reportObject.@params.Add("{SELECTED_DROPDOWNS}", @params);
            if (SubVarRunFlag.IsSubVarRunFlag())
            {
                reportObject.@params.Add("subVarsChanged", true);
            }
            ChartDataPOV.InsertPOV(reportObject);
            return reportObject;
        }

        /* PERFORM predict drillthroug from the drillthrough icon of the signal view dialog
       */
        public static UiObject DrillThroughFromPredictContext(string applicationUrl,
          string authToken,
          string sReportId, UiObject signalContextObject, GridCell arSelectedCell)
        {
            // sReportId overwrites the signal context's id, and params is replaced by just
            // {SELECTED_CELL}, so no {SELECTED_DROPDOWNS} report name goes with this
            // drill-through.
            signalContextObject.id = sReportId;
            signalContextObject.@params = new Dictionary<string, object>();
            signalContextObject.@params.Add("{SELECTED_CELL}", arSelectedCell);
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/predict/drillThrough", "POST", authToken, signalContextObject);
        }
    }
}
