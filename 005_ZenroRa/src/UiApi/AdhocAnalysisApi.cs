using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using ZenroRa.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ExcelShared;
using NorvoNor;
using NorvoNor.UiApi;
using RestSharp;
using ZenroRa.RangeProcessor;
using ExcelShared.RangeProcessor;
using ZenroRa.UI.Zoom_Options;
using System.Collections.Concurrent;
using static ZenroRa.RangeProcessor.RangeProcessorUi;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

#region AdhocAnalysisApi for UIv2
//====================================================================================================
namespace ZenroRa.UiApi
{
/// <summary>
/// Provides all the entry points into Adhoc Analysis API
///
/// API is following this UI convention
///
///  http://{host}:{port}/api/ui/adhocDesigner/      for Design View (after Adhoc Analysis is selected in Design View tab)
///  http://{host}:{port}/api/ui/adhoc/              for Run View   (after Adhoc Analysis is selected in Run View tab)
///
/// </summary>
    class AdhocAnalysisApi
    {
        public const string Page   = "Page";   // Page's prefix in data point's JSON object
        public const string Row    = "Row";    // Row's prefix in data point's JSON object
        public const string Column = "Column"; // Column's prefix in data point's JSON object

        /// <summary>
        /// Get a list of Adhoc view object for analysis drop list in To Open Tab Page
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        ///
        /// <param name="sModel">Model name</param>
        ///
        /// <returns>A list of available Adhoc Analysis views</returns>
        public static List<NorvoNor.UiApi.ReportObject> GetViews( string applicationUrl, string authToken, string sModel, bool bDesignViewMode, bool bEsmModel = false )
        {
            Dictionary<string,dynamic> parameters = new Dictionary<string, dynamic> ();
            
            parameters.Add( "{MODEL}", sModel );

            // ESM models list views of type EsmView; all others list Adhoc views.
            parameters.Add( "{TYPE}", bEsmModel ? "EsmView" : "Adhoc" );

            if( !bDesignViewMode )
            {
                // The default flag is sent only for the run view listing.
                parameters.Add( "{DEFAULT}", true );
            }

            List<NorvoNor.UiApi.ReportObject> reportViews = ApiHelper.Execute<List<NorvoNor.UiApi.ReportObject>>( applicationUrl + ( bDesignViewMode ? "/api/ui/fileCabinet/designReports/items" : "/api/ui/fileCabinet/runReports/items" ), "POST", authToken, parameters );

            return( reportViews );
        }

        /// <summary>
        /// Invoke Adhoc Analysis UI Ribbon API to open an Excel report 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="sId">Report/view object id</param>
        /// 
        /// <param name="model">Model name</param>
        /// <param name="reportName">Report name</param>
        ///
        /// <returns>Server response object</returns>
        public static UiObject GetView( string applicationUrl, string authToken, string sId, string model, string reportName )
        {
            // Reset the State of Sheet Changed when a new Analysis is opened
            // This should not be necessary, but there was at least one scenario in which the State
            // was improperly left as True, causing opened analysis issues
            //
            NeonGlobals.m_oSheetChangedState.Reset();
            
            NorvoNor.UiApi.ReportObject oUiObject = new NorvoNor.UiApi.ReportObject();

            List<string> args = new List<string> { model };

            oUiObject.id     = sId;
            oUiObject.name   = reportName;
            oUiObject.type   = "Adhoc";
            oUiObject.@params = new Dictionary<string, dynamic>();
            oUiObject.@params.Add( "models", args );

            return( ApiHelper.Execute<UiObject>( applicationUrl + "/api/ui/adhoc/open", "POST", authToken, oUiObject ));
        }

        /// <summary>
        /// Invoke Navigate within Excel Data Point function
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="oDP">DataPoint in JSON object form</param>
        /// 
        /// <returns>Server response object</returns>
        public static UiObject OpenInExcel( string applicationUrl, string authToken, NorvoNor.UiApi.UiDataPoint oDP )
        {
            List<NorvoNor.UiApi.UiDataPoint> listDP = new List<NorvoNor.UiApi.UiDataPoint> { oDP };
            // Normalisation rewrites the list in place and may return a new instance. That is why
            // the data point is reloaded from the list afterwards.
            NorvoNor.UiApi.AdhocAnalysisApi.NormalizeMembers( ref listDP, NorvoNor.UiApi.AdhocAnalysisApi.NormalizationOptions.UseTarget );

            oDP                      = listDP.First();

            NeonFormulasServerDataWithOptions oRequest = new NeonFormulasServerDataWithOptions();

            oRequest.values = new NeonFormulasServerData();
            oRequest.values.Add( new NeonFormulaServerData( oDP, new NeonFormulaData() ));

            return( ApiHelper.Execute<UiObject>( applicationUrl + "/api/ui/adhoc/openInExcel", "POST", authToken, oRequest ));
        }

        /// <summary>
        /// Get View Design Object
        /// It's being called by Design Add-in
        /// 
        /// </summary>
        ///
        /// <param name="applicationUrl">Server Application URL</param> 
        /// 
        /// <param name="authToken">REST authentication token</param> 
        /// 
        /// <param name="sId">Report Id</param> 
        /// 
        /// <param name="sModelName">Selected Model Name</param>
        /// 
        /// <param name="reportName">Report Name</param> 
        /// 
        /// <param name="bGetProperties">Get Properties ( true ) or Design ( false )</param>
        /// 
        /// <param name="mapOptions">Report options</param> 
        /// 
        /// <returns>Adhoc Analysis view object</returns>
        /// 
        public static UiObject GetViewDesign( string applicationUrl, string authToken, string sId, string sModelName, 
                                              string reportName, bool bGetProperties, Dictionary<string, dynamic> mapOptions )
        {
            UiObject oUiObject = new UiObject();
            
            oUiObject.id     = sId;

            Dictionary<string, string> mapSelectedDropdowns = new Dictionary<string, string>();
            
            mapSelectedDropdowns.Add( "model", sModelName );
            mapSelectedDropdowns.Add( "name",  reportName );

            oUiObject.@params = new Dictionary<string, dynamic>();
            oUiObject.@params.Add( "{SELECTED_DROPDOWNS}", mapSelectedDropdowns );

            oUiObject.options = mapOptions;
            
            string sUri = bGetProperties ? "/api/ui/adhocDesigner/designProperties" : "/api/ui/adhocDesigner/designReport";

            return( ApiHelper.Execute<UiObject>( applicationUrl + sUri, "POST", authToken, oUiObject ));
        }

        /// <summary>
        /// Refresh Adhoc item back from the server
        ///
        /// This API is used by Generate Review
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="reportObject">Excel report/view object</param>
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        /// 
        /// <returns>Server response object</returns>
        /// 
        public static UiObject RefreshView( string applicationUrl, string authToken, UiObject reportObject, bool bDesignViewMode )
        {
            // See "RefreshAll()" for explanation
            //
            NeonGlobals.m_oSheetChangedState.Reset();

            // The chart POV is inserted into the object before it is posted, so the request
            // carries it.
            ChartDataPOV.InsertPOV( reportObject );

            return( ApiHelper.Execute<UiObject>( applicationUrl + (bDesignViewMode ? "/api/ui/adhocDesigner/refresh" : "/api/ui/adhoc/refresh"), "POST", authToken, reportObject ));
        }

        /// <summary>
        /// Refresh Adhoc item attachments
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="reportObject">Excel report/view object</param>
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        /// 
        /// <returns>Server response object</returns>
        /// 
        public static UiObject RefreshViewAttachments( string applicationUrl, string authToken, UiObject reportObject, bool bDesignViewMode )
        {
            ChartDataPOV.InsertPOV( reportObject );

            return( ApiHelper.Execute<UiObject>( applicationUrl + (bDesignViewMode ? "/api/ui/adhocDesigner/refreshAttachments" : "/api/ui/adhoc/refreshAttachments"), "POST", authToken, reportObject ));
        }

        /// <summary>
        /// Save Adhoc view back to the server - Analysis view
        /// 
        /// API is following this UI convention
        /// http://{host}:{port}/api/ui/adhoc/save
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="reportObject">Excel report/view object</param>
        /// 
        /// <returns>Server response object</returns>
        /// 
        public static UiObject SavedataView( string applicationUrl, string authToken, UiObject reportObject )
        {
            UiObject oSavedObject = ApiHelper.Execute<UiObject>( applicationUrl + "/api/ui/adhoc/save", "POST", authToken, reportObject );
            // See "RefreshAll()" for explanation. The reset follows the save, as a failed save
            // throws above and keeps the changes marked as unsaved.
            //
            NeonGlobals.m_oSheetChangedState.Reset();
            return( oSavedObject );
        }


        /// <summary>
        /// Invoke Zoom In selected row or column
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="selectedRow">Row that user selected</param> 
        /// <param name="selectedColumn">Column that user selected</param> 
        /// 
        /// <param name="eZoomOption">Zoom In Type</param>
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        /// 
        public static void ZoominView( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_Zoomin ))
            {
                Check4StaticFormatting();
                UiObject oSource = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                // Formatting is captured before the request so it can be matched to the grid that
                // comes back.
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.ZoomIn, new List<CellLocation>{ new CellLocation( selectedRow, selectedColumn ) });
                
                // Asynchronous chunks are used only for financial cube sources when the axis API
                // flag is on. Otherwise chunks are fetched one at a time.
                bool bEnableDapChunking = oSource.options.GetOption<bool>( "financialCubeDataSource", false ) && NorvoNor.NeonGlobals.enableDapAdhocAxisApi;
                ZoominViewEx( applicationUrl, 
                              authToken, 
                              selectedRow, 
                              selectedColumn, 
                              eZoomOption, 
                              bDesignViewMode, 
                              oSource, 
                              bEnableDapChunking ? NeonFormulaDataStorage.QueryDataModes.AsyncInChunks : NeonFormulaDataStorage.QueryDataModes.SyncInChunks );
            }
        }

        private static void ZoominViewEx( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode, 
                                          UiObject reportObject, NeonFormulaDataStorage.QueryDataModes eChunkHint )
        {
            // skip chunking if ZI happens not on a row header or empty rows are suppressed or we are in Design
            // 
            bool bZIMode     = eChunkHint == NeonFormulaDataStorage.QueryDataModes.AsyncInChunks || eChunkHint == NeonFormulaDataStorage.QueryDataModes.SyncInChunks;
            // The data-leaf zoom variant is treated as an output variant and is never chunked.
            bool bNotOutputVariant = eZoomOption == ZoomInOptions.ZoomInRegular || eZoomOption == ZoomInOptions.ZoomInLeaf || eZoomOption == ZoomInOptions.ZoomInAll;
            bool bSkipEmptyRowsChunk = false;
            if( !bDesignViewMode)
            {
                if (NorvoNor.NeonGlobals.enableDisplayViewProps)
                {
                    // "1" is the default when the option is absent, so a missing option disables
                    // chunking.
                    bSkipEmptyRowsChunk = ZenroRa.RangeProcessor.RangeProcessorUi.GetAdhocDisplayOptions(reportObject.options, AdhocDisplayOptions.suppressRows, "1") != "1";
                }
                else
                {
                    bSkipEmptyRowsChunk = reportObject.state.GetJsonValue<string>( "source.options.suppressRows" ) != "1";
                }
            }

            // Chunking is used only for non-output zoom variants on a cell inside a DYNAMIC_ROW
            // range, and only when the view's suppression option is not "1". Design mode always
            // takes the single-request path because bSkipEmptyRowsChunk stays false.
            if( bZIMode && bNotOutputVariant && bSkipEmptyRowsChunk && reportObject.ranges.Any( oRange => oRange.type == "DYNAMIC_ROW" && oRange.Rectangle.Contains( selectedColumn, selectedRow )))
            {
                int iColCount = 0;
                int iTotalCellsAfterZoomin = EstimateTotalCellsAfterZoomin( reportObject, selectedRow, selectedColumn, out iColCount );
                
                // The estimate makes a member lookup on the server, so it is computed only once
                // chunking is otherwise possible. The column count is passed on to avoid
                // estimating again.
                if( iTotalCellsAfterZoomin > NeonGlobals.GetAdhocChunkingTreshold())
                {
                    ZoominViewChunks( applicationUrl, authToken, selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject, eChunkHint, iColCount, iTotalCellsAfterZoomin );
                }
                else
                {
                    ZoominViewAllAtOnce( applicationUrl, authToken, selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject );
                }
            }
            else
            {
                ZoominViewAllAtOnce( applicationUrl, authToken, selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject );
            }
        }
        
        private static int EstimateTotalCellsAfterZoomin( UiObject reportObject, int selectedRow, int selectedColumn, out int iColCount )
        {
            UiRange oColumnHeader = null;
            UiRange oRowHeader = null;
            
            try
            {
                // First() throws when there is no column header, or no row header whose
                // startColumn equals the selected column. The exception is logged and rethrown to
                // the caller.
                oColumnHeader              = reportObject.ranges.First( oRange => oRange.type == "DYNAMIC_COLUMN" );
                oRowHeader                 = reportObject.ranges.First( oRange => oRange.type == "DYNAMIC_ROW" && oRange.startColumn == selectedColumn );
            }
            catch( Exception ex )
            {
                Logger.Log( ex, LogLevel.Error );
                throw;
            }
            iColCount                      = ( oColumnHeader.endColumn - oColumnHeader.startColumn ) + 1;

            // The selected row must fall inside this row header. An index out of range throws.
            string sZoominMember           = oRowHeader.values [ selectedRow - oRowHeader.startRow ];
            int iNumberOfOccurrenceOfValue = oRowHeader.values.Count( sMember => sMember == sZoominMember );
            int iChildCount                = MemberSelectionApi.GetMembers( NeonGlobals.currentModelInfo.m_sName, oRowHeader.dimension, sZoominMember, reportObject.options.GetOption<string>( "display", "" ), "" ).Count;
            // The estimate assumes each occurrence of the zoomed member gains all of its children
            // as new rows. Example: 100 rows with the member appearing twice, 20 children and 50
            // columns gives (100 + 2*20) * 50 = 7000 cells.
            int iTotalCellsAfterZoomin     = ( oRowHeader.values.Count + iNumberOfOccurrenceOfValue * iChildCount ) * iColCount;
            return ( iTotalCellsAfterZoomin );            
        }

        private static void ZoominViewChunks( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode,
                                              UiObject reportObject, NeonFormulaDataStorage.QueryDataModes eChunkHint, int iColCount = 0, int iTotalCellsAfterZoomin = 0 )
        {
            try
            {
                // A zero from either argument makes the method estimate for itself, so it can also
                // be called without the precomputed values.
                if( iColCount == 0 || iTotalCellsAfterZoomin == 0)
                {
                    iTotalCellsAfterZoomin = EstimateTotalCellsAfterZoomin( reportObject, selectedRow, selectedColumn, out iColCount );
                }

                // Each chunk is sized to hold roughly 30000 cells; the +1 keeps at least one chunk
                // when the estimate is below that. Example: 95000 cells over 40 columns gives
                // 95000/30000+1 = 4 chunks and 40/4 = 10 columns per chunk.
                int iChunkTotalCount           = iTotalCellsAfterZoomin / 30000 + 1;
                int iChunkColCount             = iColCount / iChunkTotalCount;

                // When there are more chunks than columns the integer division yields 0. Forcing 1
                // avoids a divide by zero on the next line and sends one column per request.
                if( iChunkColCount == 0 )
                {
                    iChunkColCount             = 1;
                }

                // The chunk count is recomputed from the final per-chunk column width, and the +1
                // can overshoot by one. Example: 40 columns at 10 per chunk gives 5 chunks, and
                // the fifth starts past the end. Such trailing chunks are caught by the bSkipChunk
                // test below rather than sent.
                iChunkTotalCount               = iColCount / iChunkColCount + 1;
                int iChunksCompleted           = 0;

                List<UiObject> listChunked     = new List<UiObject>();
                List<UiObject> listSortedChunked = new List<UiObject>();
                List<Dictionary<string, List <string>>> listChunkSignatures = new List<Dictionary<string, List<string>>>();

                ListAsyncState<UiObject> states = new ListAsyncState<UiObject>();

                bool bSuppressRowsLatch        = false;
                string sSuppressRowsOptionOrig = "";
                string sSuppressRowsViewIdOrig = "";
                string sSuppressRowsNameOrig   = "";
                string sSuppressRowsIdOrig     = "";

                if (NorvoNor.NeonGlobals.enableDisplayViewProps)
                {
                    sSuppressRowsOptionOrig = GetAdhocDisplayOptions(reportObject.options, AdhocDisplayOptions.suppressRows, "1");
                }
                else
                {
                    sSuppressRowsOptionOrig = reportObject.state.GetJsonValue<string>("source.options.suppressRows");
                    sSuppressRowsViewIdOrig = reportObject.state.GetJsonValue<string>("source.viewId");
                    sSuppressRowsNameOrig   = reportObject.state.GetJsonValue<string>("source.properties.name");
                    sSuppressRowsIdOrig     = reportObject.id;
                }

                // Chunked requests are always sent with suppressRows forced to "1", which appears
                // to mean no suppression. This keeps every chunk returning the same row set, so
                // rows line up when columns are stitched side by side. The original setting is
                // applied client-side after merging. Work happens on a clone so the live analysis
                // object keeps its options if a chunk fails.
                if( !bDesignViewMode && sSuppressRowsOptionOrig != "1")
                {
                    bSuppressRowsLatch       = true;
                    reportObject             = reportObject.Clone();

                    if (NorvoNor.NeonGlobals.enableDisplayViewProps)
                    {
                        SetAdhocDisplayOptions(reportObject.options, AdhocDisplayOptions.suppressRows, "1");
                    }
                    else
                    {
                        // In the legacy state layout the view id, name and object id are blanked
                        // together with the option. They are put back from the saved copies on the
                        // composite grid below, so these two blocks must stay in step.
                        reportObject.state.SetJsonValue<string>( "source.options.suppressRows", "1" );
                        reportObject.state.SetJsonValue<string>( "source.viewId",     "" );
                        reportObject.state.SetJsonValue<string>( "source.properties.name", "" );
                        reportObject.id          = "";
                    }
                }

                ProgressScope.UpdateSummary( $"Getting data 0% ..." );

                // Async completions call this from task continuations, so the percentage is built
                // from a shared counter. With the +1 overshoot in the chunk count, the figure can
                // stay below 100% even when every request is done.
                Action oProgress = () => ProgressScope.UpdateSummary( $"Getting data {++iChunksCompleted * 100 / iChunkTotalCount}% ..." );

               // Each chunk is a full clone of the (possibly cloned) report object with only its
               // DYNAMIC_COLUMN values narrowed. Every request therefore carries the same row axis
               // and differs only in its column slice.
               for( int iChunk = 0; iChunk < iChunkTotalCount; iChunk++ )
                {
                    UiObject chunkObject = reportObject.Clone();

                    // The signature records, per column dimension, the exact members sent in this
                    // chunk. It is the only key used later to match unordered async results back
                    // to request order.
                    Dictionary<string, List <string>> mapChunkSignature = new Dictionary<string, List<string>>();
                    bool bSkipChunk          = false;

                    chunkObject.ranges.Where( oRange => oRange.type == "DYNAMIC_COLUMN" ).ToList().ForEach( oRange => 
                    {
                        // All DYNAMIC_COLUMN ranges are sliced with the same column window. This
                        // assumes the column header ranges are parallel, one value per column, so
                        // the slices from the different dimensions describe the same columns.
                        int iStart           = iChunk*iChunkColCount;

                        // A chunk whose start lies past the end of any column header range is
                        // dropped entirely. This absorbs the extra chunk that the +1 in the chunk
                        // count can produce.
                        if( iStart < oRange.values.Count())
                        {
                            int iResultCount = iChunkColCount;

                            if( ( iStart + iResultCount ) > oRange.values.Count())
                            {
                                iResultCount = oRange.values.Count() - iStart;
                            }

                            // The slice is copied before the range's list is replaced, so the
                            // clone's values no longer share storage with the list being read.
                            List<string> listDimValues = oRange.values.GetRange( iStart, iResultCount ).Clone();
                            oRange.values        = new List<string>();

                            foreach( var value in listDimValues )
                            {
                                // Build chunk signature dictionary getting total values per dimension
                                oRange.values.Add( value );
                                List<string> listChunkedDimValues = new List<string>();

                                if( mapChunkSignature.ContainsKey( oRange.dimension ))
                                {
                                    listChunkedDimValues = mapChunkSignature [ oRange.dimension ];
                                }
                                else
                                {
                                    mapChunkSignature.Add( oRange.dimension, listChunkedDimValues );
                                }

                                listChunkedDimValues.Add( value );
                            }

                            // endColumn is shrunk to the slice width while startColumn is left
                            // unchanged. Each chunk therefore looks to the server like a grid of
                            // iResultCount columns at the original position.
                            oRange.endColumn = oRange.startColumn + iResultCount - 1;
                        }
                        else
                        {
                            bSkipChunk       = true;
                        }
                    } );

                    if( !bSkipChunk )
                    {
                        // Signatures are added only for chunks that are actually sent, keeping
                        // listChunkSignatures index-aligned with the requests made.
                        listChunkSignatures.Add( mapChunkSignature );

                        if( eChunkHint == NeonFormulaDataStorage.QueryDataModes.AsyncInChunks )
                        {
                            states.Add( ZoominChunkAsync( applicationUrl, authToken, selectedRow, selectedColumn, 
                                                          eZoomOption, bDesignViewMode, chunkObject, states.CT, oProgress ));
                        }
                        else
                        {
                            UiObject zoomResult  = ZoominChunkSync( applicationUrl, authToken, selectedRow, selectedColumn, eZoomOption, bDesignViewMode, chunkObject );
                            listChunked.Add( zoomResult );

                            ProgressScope.UpdateSummary( $"Zoomed In {++iChunksCompleted}/{iChunkTotalCount} chunks..." );
                        }
                    }
                }

                if( eChunkHint == NeonFormulaDataStorage.QueryDataModes.AsyncInChunks )
                {
                    // Wait for async calls to finish
                    //
                    try
                    {
                        ProgressScope.SetCT<UiObject>( states );
                        // Any failed or cancelled task makes WaitAll throw. The exception is
                        // logged and handed to ApiHelper, and merging then continues. A faulted
                        // task would rethrow when its Result is read in the loop below.
                        Task.WaitAll( states.GetTasks().ToArray());
                    }
                    catch( Exception ex )
                    {
                        Logger.Log( ex, LogLevel.Error );
                        ApiHelper.ProcessAsyncException( ex, () => { } );
                    }

                    // Prepare merge of chunk results into one single grid
                    //

                    // Unchain output chunk data from the async task objects
                    // and store them in a list in the same order as requests.
                    // The same operation is done with dimensions. Will be used for sorting resultant chunks
                    //
                    foreach( AsyncState<UiObject> oChunkAsyncState in states )
                    {
                        // Task.Result blocks until that task finishes. Here every task has already
                        // been awaited by WaitAll.
                        listChunked.Add( oChunkAsyncState.Task.Result );
                    }

                    // As fast Async calls are completing before slow ones leaving empty contexts in the middle of the list
                    // we need to re-sort the list
                    // chunk data sorting is based on the match betwen chunk signature and separate output object dimensions
                    //
                    foreach( Dictionary<string, List <string>> mapChunkSignature in listChunkSignatures )
                    {
                        // A result is matched to a signature when, for every column dimension, the
                        // returned member list has the same count and contains every requested
                        // member, regardless of order. First() throws if no result matches. Two
                        // chunks with identical column members would both resolve to the same
                        // result.
                        UiObject oSortedChunked  = listChunked.First( oGrid => {

                            foreach( string sDim in mapChunkSignature.Keys )
                            {
                                if( oGrid.ranges.Any( oRange => (( oRange.type == "DYNAMIC_COLUMN" ) 
                                                                 && ( oRange.dimension == sDim ) 
                                                                 && ( oRange.values.Count == mapChunkSignature[sDim].Count ) 
                                                                 && ( oRange.values.All( mapChunkSignature[sDim].Contains )))))
                                {
                                    // found value match in a chunk for one dimension
                                    continue;
                                }
                                else
                                {
                                    // missing value match for one dimension - need to check with other chunks
                                    //
                                    return ( false );
                                }
                            }

                            // all dimensions were successfully matched with chunk signature - we found out a chunk object
                            //
                            return( true );
                        } );

                        listSortedChunked.Add( oSortedChunked );
                    }

                    // From here on, listChunked is in request order, the same order as the
                    // synchronous path, so the stitching below is shared by both modes.
                    listChunked              = listSortedChunked;
                }
                else
                {
                    // Chunks are already sorted
                }

                // Assume that all chunks have the same - 'CompositeGrid" - in the beginning of the list               
                //
                UiObject oCompositeGrid      = listChunked [ 0 ].Clone();

                // Whem empty rows are suppressed - restore them back in the composite grid
                //
                if( bSuppressRowsLatch)
                {
                    // The user's original suppression option and identity fields are restored on
                    // the merged object. The rows themselves are suppressed by hand further down.
                    if (NorvoNor.NeonGlobals.enableDisplayViewProps)
                    {
                        SetAdhocDisplayOptions(oCompositeGrid.options, AdhocDisplayOptions.suppressRows, sSuppressRowsOptionOrig);
                    }
                    else
                    {
                        oCompositeGrid.state.SetJsonValue<string>( "source.options.suppressRows", sSuppressRowsOptionOrig  );
                        oCompositeGrid.state.SetJsonValue<string>( "source.viewId",     sSuppressRowsViewIdOrig  );
                        oCompositeGrid.state.SetJsonValue<string>( "source.properties.name", sSuppressRowsNameOrig   );
                        oCompositeGrid.id        = sSuppressRowsIdOrig;
                    }
                }

                // Prepare collections for chunk data stitching.
                // /"DYNAMIC_COLUMN", /"DYNAMIC_GRID" and /"DYNAMIC_ROW" are three major chunk data collctions with which we need to operate
                // 
                // collection with empty column header names
                List<UiRange> listHorzHeaders = oCompositeGrid.ranges.Where( oRange => oRange.type == "DYNAMIC_COLUMN" ).ToList();

                // collection to store grid chunks from all results excluding first - we'll need it later while iterating empty rows to suppress
                List<UiRange> arDynamicGridChunks = new List<UiRange>();

                // grid from composite object, this is where all other object chunks will be stitched into
                UiRange oCompositeGridChunkRange = null;

                List<UiRange> listDynamicGridChunks = oCompositeGrid.ranges.Where( oRange => oRange.type == "DYNAMIC_GRID" ).ToList();
                if( listDynamicGridChunks.Count > 0 )
                {
                    oCompositeGridChunkRange = listDynamicGridChunks [ 0 ];
                    arDynamicGridChunks.Add(  oCompositeGridChunkRange.Clone() );
                }

                // Stitch all chunks together except the very first one which has already been incorporated into a Composite Grid object
                //
                for( int iChunk = 1; iChunk < listChunked.Count; iChunk++ )
                {
                    UiObject oChunk          = listChunked [ iChunk ];

                    // The composite's column header ranges are extended in place with each chunk's
                    // header members, in chunk order. endColumn grows by the number of members
                    // appended.
                    foreach( UiRange oColumnHeader in listHorzHeaders )
                    {
                        // First() throws if a chunk lacks a column header for a dimension present
                        // in chunk 0. This relies on every chunk sharing the same column
                        // dimensions.
                        UiRange oChunkDimHeader = oChunk.ranges.First( oRange => ( oRange.type == "DYNAMIC_COLUMN" && oRange.dimension == oColumnHeader.dimension ));
                        oColumnHeader.values.AddRange( oChunkDimHeader.values );
                        oColumnHeader.endColumn += oChunkDimHeader.values.Count();
                    }

                    if( oCompositeGridChunkRange.NotNull() )
                    {
                        var listGridChunks = oChunk.ranges.Where( oRange => oRange.type == "DYNAMIC_GRID" ).ToList();
                        if( listGridChunks.Count > 0 )
                        {
                            arDynamicGridChunks.Add( listGridChunks [ 0 ] );
                        }
                    }

                    // Only the first DYNAMIC_COLUMN of the chunk is used as the reference for
                    // which formats lie in the column area.
                    UiRange oChunkColumnHeader = oChunk.ranges.First( oRange => oRange.type == "DYNAMIC_COLUMN" );
                    var listChunkFormats = oChunk.ranges.Where( oRange => oRange.type == "DROPDOWN" || oRange.type == "FORMAT" ).Where( oRange => oRange.startColumn >= oChunkColumnHeader.startColumn ).ToList();
                    // Formats are shifted by the number of columns before the chunk. Example: chunk
                    // 2 of 10-column chunks moves its formats right by 20 columns.
                    ShiftColumns( listChunkFormats, iChunk * iChunkColCount );

                    oCompositeGrid.ranges.AddRange( listChunkFormats );
                }

                int iTotalCellsSuppressed    = 0;
                // As the last but real step - for Output variants - iterate empty rows and apply "IF number then Zoom" criteria

                if( oCompositeGridChunkRange.NotNull())
                {   
                    // Suppression option codes used here are "2" for zeros, "3" for blanks and "4"
                    // for both. Any other value, including the original "1", suppresses nothing in
                    // the predicate below.
                    bool bSuppressZeros      = sSuppressRowsOptionOrig == "2";
                    bool bSuppressNulls      = sSuppressRowsOptionOrig == "3";
                    bool bSuppressBoth       = sSuppressRowsOptionOrig == "4";

                    // The composite's grid values are rebuilt row by row from the saved clone of
                    // chunk 0 plus the later chunks' grids. That is why chunk 0's grid was cloned
                    // before this point.
                    oCompositeGridChunkRange.values.Clear();

                    // while we know that pages at updates are the same number in composite grid as well as in chunks
                    // values are still concatinated one after another
                    //
                    UiRange oHeaderChunk     = arDynamicGridChunks [ 0 ];

                    // The row count is taken from chunk 0's grid. Every chunk is assumed to have
                    // the same row span, which holds because all chunks were requested with the
                    // same row axis and the same forced suppression setting.
                    for( int iRow = 0; iRow <= ( oHeaderChunk.endRow - oHeaderChunk.startRow ); iRow++ )
                    {
                        List<string> rowValues   = new List<string>();
                        
                        for( int iChunk = 0; iChunk < arDynamicGridChunks.Count; iChunk++ )
                        {
                            UiRange oChunkGrid   = arDynamicGridChunks [ iChunk ];
                            int iCols            = ( oChunkGrid.endColumn - oChunkGrid.startColumn ) + 1;
                            // Grid values are flat and row-major per chunk. Row iRow of a chunk
                            // with iCols columns starts at iRow*iCols. Example: with 10 columns,
                            // row 3 is values 30 to 39.
                            rowValues.AddRange( oChunkGrid.values.GetRange( iRow*iCols, iCols ));
                        }

                        // Output variants
                        //
                        if( bSuppressRowsLatch)
                        {
                            // The row is dropped only when every merged cell qualifies as empty or
                            // zero under the original option. Cells that parse as an integer 0
                            // count as zero. Decimal text such as "0.0" does not parse as an
                            // integer and keeps the row.
                            if( rowValues.All( sData => {

                                bool bCheckIfString = string.IsNullOrWhiteSpace( sData );
                                bool bCheckIfZero   = false;
                                int  iData;

                                if( int.TryParse( sData, out iData ))
                                {
                                    if( iData == 0 )
                                    {
                                        bCheckIfZero = true;
                                    }
                                }

                                if( ( bCheckIfString && ( bSuppressNulls || bSuppressBoth )) ||
                                    ( bCheckIfZero   && ( bSuppressZeros || bSuppressBoth )))
                                {
                                    return ( true );
                                }
                                else
                                {
                                    // non-empty row
                                    return( false );
                                }

                            } ))
                            {
                                // The sheet row is offset by the rows already removed, because
                                // RemoveRow has already shifted the composite's ranges upward.
                                // Example: with grid start 5 and two rows removed, loop row 4 maps
                                // to 5+4-2 = 7.
                                int iRowToSuppress  = ( oCompositeGridChunkRange.startRow + iRow ) - iTotalCellsSuppressed;
                                iTotalCellsSuppressed++;
                                // Column headers and the grid are excluded. Grid values are
                                // rebuilt here without the row, and column headers hold no rows to
                                // remove. Row headers, formats and other ranges in that row lose
                                // the row or are removed.
                                RemoveRow( oCompositeGrid, iRowToSuppress, new List<string>{ "DYNAMIC_COLUMN", "DYNAMIC_GRID" });
                                continue;
                            }
                        }

                        oCompositeGridChunkRange.values.AddRange( rowValues );
                    }

                    // The width is set from the estimated column count taken from the composite
                    // before chunking. The grid's startColumn is assumed to be unchanged by the
                    // merge.
                    oCompositeGridChunkRange.endColumn = oCompositeGridChunkRange.startColumn + iColCount - 1;
                    oCompositeGridChunkRange.endRow -= iTotalCellsSuppressed;
                }

                // Finally after object has been stitched render it.
                //
                RenderAdhocGrid( oCompositeGrid );
            }
            finally
            {
                // Make sure that huge objects hanging around in memory from the chunk merge are finalized away
                // 
                Dispatcher.CurrentDispatcher.InvokeQueued( () => { GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect(); GC.WaitForPendingFinalizers(); } );
            }
        }

        private static void ShiftColumns( List<UiRange> listChunkFormats, int iShift )
        {
            foreach( UiRange oRange in listChunkFormats )
            {
                oRange.startColumn += iShift;
                oRange.endColumn   += iShift;
            }
        }

        private static void ZoominViewAllAtOnce( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode,
                                                 UiObject reportObject )
        {
            RenderAdhocGrid( ZoominChunkSync( applicationUrl, authToken, selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject ));
        }

        private static void RemoveRow( UiObject oCompositeGrid, int iSuppressRow, List<string> listExcludedTypes )
        {
            // The index is stepped back after RemoveAt so the range that slides into the same slot
            // is still checked.
            for( int iGrid = 0; iGrid < oCompositeGrid.ranges.Count; iGrid++ )
            {
                UiRange oGrid            = oCompositeGrid.ranges [ iGrid ];

                if( !listExcludedTypes.Contains( oGrid.type ) && oGrid.startRow <= iSuppressRow && oGrid.endRow >= iSuppressRow )
                {
                    // A range that covers only this row is removed entirely rather than left with
                    // zero height.
                    if( oGrid.Rectangle.Height == 1 )
                    {
                        // Removing the only row of a range
                        oCompositeGrid.ranges.RemoveAt( iGrid );
                        iGrid--;

                    }
                    else
                    {
                        oGrid.endRow--;

                        // Values are removed by row offset. This assumes ranges touched here hold
                        // one value per row, as row headers do. Ranges with fewer values are left
                        // as they are.
                        int iValueIndex              = iSuppressRow - oGrid.startRow;

                        if( oGrid.values.NotNull() && oGrid.values.Count > iValueIndex )
                        {
                            oGrid.values.RemoveAt( iValueIndex );
                        }

                        // Row indent
                        //
                        if (oGrid.maps.ContainsKey("indent"))
                        {
                        JArray arIndent          = (JArray)oGrid.maps [ "indent" ];
                        if (arIndent.NotNull() && arIndent.Count > iValueIndex)

                        {
                            arIndent.RemoveAt( iValueIndex );
                        }
                        }
                    }
                }
                else if( !listExcludedTypes.Contains( oGrid.type ) && oGrid.startRow > iSuppressRow )
                {
                    // A range below the removed row moves up with the rows under it
                    oGrid.startRow--;
                    oGrid.endRow--;
                }
            }
        }

        private static AsyncState<UiObject> ZoominChunkAsync( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode,
                                                               UiObject reportObject, CancellationToken ct = default( CancellationToken ), Action oProgress = null )
        {
            string sURI;
            ComposeZoomin( selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject, out sURI );
            AsyncState<UiObject> oChunkResult = new AsyncState<UiObject>();

            // non-blocking call after this
            ApiHelper.ExecuteAsync<UiObject>( applicationUrl + sURI, "POST", authToken, reportObject, oChunkResult, ct, oProgress );

            return( oChunkResult );
        }

        private static UiObject ZoominChunkSync( string applicationUrl, string authToken, int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode,
                                                 UiObject reportObject )
        {
            string sURI;
            ComposeZoomin( selectedRow, selectedColumn, eZoomOption, bDesignViewMode, reportObject, out sURI );
            return( ApiHelper.Execute<UiObject>( applicationUrl + sURI, "POST", authToken, reportObject ));
        }

        private static void ComposeZoomin( int selectedRow, int selectedColumn, ZoomInOptions eZoomOption, bool bDesignViewMode,
                                           UiObject reportObject, out string sURI )
        {
            GridCell oSelectedCell       = new GridCell();
            oSelectedCell.C              = selectedColumn;
            oSelectedCell.R              = selectedRow;
                    
            // Any previous params are replaced, so the request carries only the selected cell. For
            // chunks this mutates the clone passed in.
            reportObject.@params = new Dictionary<string, dynamic>();
            reportObject.@params.Add( "{SELECTED_CELL}", oSelectedCell );

            string sZoominOption = "";

            switch( eZoomOption )
            {
                case ZoomInOptions.ZoomInLeaf:
                    sZoominOption = "zoomInBottom";
                    break;

                case ZoomInOptions.ZoomInRegular:
                    sZoominOption = "zoomIn";
                    break;

                case ZoomInOptions.ZoomInAll:
                    sZoominOption = "zoomInAll";
                    break;

                case ZoomInOptions.ZoomInDataLeaf:
                    sZoominOption = "zoomInDataLeafLevels";
                    break;

                // ZoomInCustom and any unlisted value throw here. Custom zoom goes through
                // ZoomView instead.
                default:
                    throw ( new Exception( "ZoominView() - unknown zoom option " + eZoomOption.ToString()));
            }

            sURI = String.Format( "{0}/{1}", ( bDesignViewMode ? "/api/ui/adhocDesigner" : "/api/ui/adhoc"), sZoominOption );
        }

        /// <summary>
        /// Invoke Zoom Out selected row or column
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="selectedRow">Row that user selected</param> 
        /// <param name="selectedColumn">Column that user selected</param> 
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        /// 
        public static void ZoomoutView( string applicationUrl, string authToken, int selectedRow, int selectedColumn, bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_ZoomOut ))
            {
                Check4StaticFormatting();
                UiObject oSource = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.ZoomOut, new List<CellLocation> { new CellLocation( selectedRow, selectedColumn ) });

                GridCell oSelectedCell   = new GridCell();
                oSelectedCell.C          = selectedColumn;
                oSelectedCell.R          = selectedRow;

                oSource.@params          = new Dictionary<string, dynamic>();
                oSource.@params.Add( "{SELECTED_CELL}", oSelectedCell );

                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + ( bDesignViewMode ? "/api/ui/adhocDesigner/zoomOut" : "/api/ui/adhoc/zoomOut" ), "POST", authToken, oSource ));
            }
        }

        /// <summary>
        ///  Invoke Zoom In selected row or column
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="selectedRow">Row that user selected</param> 
        /// <param name="selectedColumn">Column that user selected</param> 
        /// 
        /// <param name="eInOut">Zoom Attribute: In or Out</param>
        /// <param name="eType">Zoom Attribute: Children, Siblings or All</param>
        /// <param name="eParent">Zoom Attribute: Parents retention</param>
        /// <param name="eSymmetric">Zoom Attribute: Include selected member</param> 
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        /// 
        public static void ZoomView( string applicationUrl, string authToken, int selectedRow, int selectedColumn, 
                                     UI.Zoom_Options.ZoomAttributes.Attributes eInOut, UI.Zoom_Options.ZoomAttributes.Attributes eType,
                                     UI.Zoom_Options.ZoomAttributes.Attributes eParent, UI.Zoom_Options.ZoomAttributes.Attributes eSymmetric,
                                     bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_Zoomin ))
            {
                Check4StaticFormatting();
                UiObject oSource         = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.ZoomIn, new List<CellLocation> { new CellLocation( selectedRow, selectedColumn ) });

                GridCell    oSelectedCell = new GridCell();
                oSelectedCell.C           = selectedColumn;
                oSelectedCell.R           = selectedRow;

                oSource.@params           = new Dictionary<string, dynamic>();
                oSource.@params.Add( "{SELECTED_CELL}", oSelectedCell );

                Dictionary<string, string> mapZoomOptions = new Dictionary<string, string>();
                oSource.@params.Add( "zoomOptions",  mapZoomOptions );

                mapZoomOptions["zoomType"]        = UI.Zoom_Options.ZoomAttributes.getName(eType).Item2;
                mapZoomOptions["parentRetention"] = UI.Zoom_Options.ZoomAttributes.getName( eParent ).Item2;
                mapZoomOptions["symmetric"]       = UI.Zoom_Options.ZoomAttributes.getName( eSymmetric ).Item2;

                string sURI = String.Format( "{0}/{1}", ( bDesignViewMode ? "/api/ui/adhocDesigner" : "/api/ui/adhoc"), UI.Zoom_Options.ZoomAttributes.getName( eInOut ).Item2 );

                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + sURI, "POST", authToken, oSource ));
            }
        }

        /// <summary>
        /// Invoke Keep Only on selected cells
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="arSelectedCells">Many selected cell locations</param> 
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        ///
        public static void KeepOnlyView( string applicationUrl, string authToken, List<GridCell> arSelectedCells, bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_KeepOnly ))
            {
                Check4StaticFormatting();
                UiObject oSource         = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.KeepOnly, arSelectedCells.Select( oSelectedCell => new CellLocation( oSelectedCell.R, oSelectedCell.C )).ToList() );

                oSource.@params          = new Dictionary<string, dynamic>();
                oSource.@params.Add( "{MULTIPLE_SELECTED_CELLS}", arSelectedCells );

                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + ( bDesignViewMode ? "/api/ui/adhocDesigner/keepOnly" : "/api/ui/adhoc/keepOnly" ), "POST", authToken, oSource ));
            }
        }

        private static void RenderAdhocGrid( UiObject oAdhocGrid )
        {
            // The global analysis object is replaced before the Excel ranges are rebuilt from it.
            // Every later adhoc action sends this object as its source.
            NeonGlobals.analysisObject           = oAdhocGrid;
            NeonGlobals.analysisExcelRanges      = RangeProcessorUi.UiRangesToExcelRanges( NeonGlobals.analysisObject );
            RangeProcessorExcel.populateGridRangeAndSetViewBinding( NeonGlobals.analysisExcelRanges );
        }

        /// <summary>
        /// Invoke Remove Only on selected cells
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="arSelectedCells">Many selected cell locations</param> 
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        ///
        public static void RemoveOnlyView( string applicationUrl, string authToken, List<GridCell> arSelectedCells, bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_RemoveOnly ))
            {
                Check4StaticFormatting();
                UiObject oSource         = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.RemoveOnly, arSelectedCells.Select( oSelectedCell => new CellLocation( oSelectedCell.R, oSelectedCell.C )).ToList() );

                oSource.@params          = new Dictionary<string, dynamic>();
                oSource.@params.Add( "{MULTIPLE_SELECTED_CELLS}", arSelectedCells );

                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + ( bDesignViewMode ? "/api/ui/adhocDesigner/removeOnly" : "/api/ui/adhoc/removeOnly" ), "POST", authToken, oSource ));
            }
        }

        /// <summary>
        /// Invoke Pivot for Run View
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="selectedRow">Row that user selected</param> 
        /// <param name="selectedColumn">Column that user selected</param> 
        /// 
        /// <param name="axis">Column or Row for the axis parameter</param>
        /// <param name="bDesignViewMode">Determines whether it is from Design</param>
        ///
        public static void PivotView( string applicationUrl, string authToken, int selectedRow, int selectedColumn, 
                                      bool bDesignViewMode, string axis )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_Pivot ))
            {
                Check4StaticFormatting();
                UiObject oSource         = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.Pivot, new List<CellLocation> { new CellLocation( selectedRow, selectedColumn ) });

                GridCell    oSelectedCell        = new GridCell();

                oSelectedCell.C              = selectedColumn;
                oSelectedCell.R              = selectedRow;
                
                oSource.@params              = new Dictionary<string, dynamic>();

                // The axis parameter is sent only when one is given. Otherwise the server decides
                // from the selected cell.
                if( !string.IsNullOrEmpty( axis ))
                {
                    oSource.@params.Add( "{AXIS}", axis );
                }

                oSource.@params.Add( "{SELECTED_CELL}", oSelectedCell );

                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + ( bDesignViewMode ? "/api/ui/adhocDesigner/pivot" : "/api/ui/adhoc/pivot" ), "POST", authToken, oSource ));
            }
        }

        /// <summary>
        /// Invoke Pivot for Run View
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="dragRow">Row that user selected from drag and drop</param> 
        /// <param name="dragColumn">Column that user selected from drag and drop</param> 
        /// <param name="dropRow">Row that user selected from drag and drop</param> 
        /// <param name="dropColumn">Column that user selected from drag and drop</param> 
        /// 
        /// <param name="bDesignViewMode">Whether it's from Design</param>
        ///
        public static void PivotView( string applicationUrl, string authToken, int dragRow, int dragColumn, 
                                      int dropRow, int dropColumn, bool bDesignViewMode )
        {
            using( new ProgressScope( false, Resources.Progress_Title_Adhoc_Pivot ))
            {
                Check4StaticFormatting();
                UiObject oSource         = NeonGlobals.analysisObject;

                Ribbon.ProcessSheetChangedStateOnAdhocAction( oSource );
                AdhocFormatting.Capture( oSource, AdhocFormatting.AdhocOps.Pivot, new List<CellLocation> { new CellLocation( dragRow, dragColumn ), new CellLocation( dropRow, dropColumn )});

                oSource.@params          = new Dictionary<string, dynamic>();

                GridCell oDropCell       = new GridCell();
                oDropCell.C              = dropColumn;
                oDropCell.R              = dropRow;

                GridCell oDragCell       = new GridCell();
                oDragCell.C              = dragColumn;
                oDragCell.R              = dragRow;

                oSource.@params.Add( "{DROPPED_CELL}", oDropCell );
                oSource.@params.Add( "{DRAGGED_CELL}", oDragCell );
                RenderAdhocGrid( ApiHelper.Execute<UiObject>( applicationUrl + ( bDesignViewMode ? "/api/ui/adhocDesigner/pivot" : "/api/ui/adhoc/pivot" ), "POST", authToken, oSource ));
            }
        }

        public static void Check4StaticFormatting()
        {
            // The confirmation is shown only in static retention mode. Other modes proceed
            // silently.
            if( AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Static && UserNotification.Confirm( ZenroRa.Properties.Resources.Adhoc_Static_Formatting_Warning ) == false )
            {
                // The empty message is thrown to abort the calling action when the user declines
                // the static-formatting warning. Callers run this before touching the analysis
                // object, so nothing has changed yet.
                throw ( new Exception( "" ));
            }
        }

        /// <summary>
        /// Invoke Adhoc UI API to label the Excel report 
        /// </summary>
        /// 
        /// <param name="oReportDesignSheet">Design sheet where report range is</param>
        /// <param name="oSourceRange">Design context</param>
        /// 
        /// <param name="reportObject">Excel report/view object</param>
        /// 
        /// <param name="modelName">Model name</param>
        /// <param name="dimensions">Dimensions for the selected range/grid</param>
        ///
        /// <param name="bOutputExcelFormulas">Whether to output formulas using Excel REST APIs</param>
        /// 
        public static void labelView( Excel.Worksheet oReportDesignSheet, UiRange oSourceRange, UiObject reportObject, string modelName, List<string> dimensions, bool bOutputExcelFormulas )
        {
            // Extract formulas
            //
            NeonGlobals.NeonFormulaRange oExcelResult = ExtractCellFormulas( oSourceRange, reportObject, modelName, dimensions );
            
            if( bOutputExcelFormulas )
            {
                // Members are normalized to their codes only when Excel formulas are
                // output.
                List<NorvoNor.UiApi.UiDataPoint> listDP = oExcelResult.m_arFormulas.ConvertAll<NorvoNor.UiApi.UiDataPoint>( oDP => oDP );
                NorvoNor.UiApi.AdhocAnalysisApi.NormalizeMembers( ref listDP, NorvoNor.UiApi.AdhocAnalysisApi.NormalizationOptions.Code );
                oExcelResult.m_arFormulas = listDP.ConvertAll( oDP => UiDataPoint.FromNeonFormula( oDP.ToNeonFormula( true ) ) );
            }

            ZenroRa.ReportDesignApi.ReportDesignProcessor.PasteCellFormulas( NeonGlobals.excelApplication, oReportDesignSheet, oSourceRange.startRow, oSourceRange.startColumn, oExcelResult, bOutputExcelFormulas );
        }

        /// <summary>
        /// Get NeonFormulaRange based on an Adhoc object
        /// </summary>
        /// 
        /// <param name="oSourceRange">Design spreadsheet context</param>
        /// 
        /// <param name="reportObject">Excel report/view object</param>
        /// 
        /// <param name="modelName">Model name</param>
        /// <param name="dimensions">Dimensions for the selected range/grid</param>
        /// 
        /// <returns>NeonFormulaRange</returns>
        /// 
        public static NeonGlobals.NeonFormulaRange ExtractCellFormulas( UiRange oSourceRange, UiObject reportObject, string modelName, List<string> dimensions )
        {
            // Update Progress Bar
            //
            ProgressScope.UpdateSummary( Resources.Progress_Summary_ExtractNeonFormulas_Total );

            // Build the result set
            //
            NeonGlobals.NeonFormulaRange oNeonFormulaRange = new NeonGlobals.NeonFormulaRange();

            oNeonFormulaRange.m_iColumnCount               = ( oSourceRange.endColumn - oSourceRange.startColumn ) + 1;
            string sDisplay                                = reportObject.options.GetOption<string>( "display", "" );

            switch( oSourceRange.type )
            {
                case "DYNAMIC_GRID":
                {
                    Dictionary<string, AdhocDimensionInfo> oDimensionRanges = new Dictionary<string, AdhocDimensionInfo>();

                    // get all the ranges within dimension
                    //
                    reportObject.ranges.Where( oRange => dimensions.Contains( oRange.dimension )).ToList().ForEach( oRange => 
                    { 
                        string sDimension = oRange.dimension;

                        if( !oDimensionRanges.ContainsKey( sDimension ))
                        {
                            oDimensionRanges.Add( sDimension ,new AdhocDimensionInfo());
                        }
                            
                        // If several ranges share a dimension, the last one listed wins.
                        oDimensionRanges[ sDimension ].m_oFixedRange = oRange;
                    } );

                    // pair with the corresponding dropdown maps
                    //
                    reportObject.ranges.Where( oRange => ( oRange.type == "DROPDOWN" && oRange.maps.NotNull() && oRange.maps.ContainsKey( "dimension" ) && Enumerable.Contains<object>( dimensions, (object)oRange.maps [ "dimension" ] ))).ToList().ForEach( oRange => 
                    { 
                        string sDimension = oRange.maps [ "dimension" ].ToString();

                        if( !oDimensionRanges.ContainsKey( sDimension ))
                        {
                            oDimensionRanges.Add( sDimension ,new AdhocDimensionInfo());
                        }
                            
                        oDimensionRanges[ sDimension ].m_oDropdownRange = oRange;
                    } );
                
                    for( int iRow = oSourceRange.startRow; iRow <= oSourceRange.endRow; iRow++ )
                    {
                        for( int iCol = oSourceRange.startColumn; iCol <= oSourceRange.endColumn; iCol++ )
                        {
                            UiDataPoint oDataPoint      = new UiDataPoint();
                        
                            // Prepare query param
                            //
                            oDataPoint.model            = modelName;
                            oDataPoint.SetType( UiDataPoint.Type.DataPoint );
                            oDataPoint.display          = sDisplay;

                            foreach( string sDim in oDimensionRanges.Keys )
                            {
                                AdhocDimensionInfo oDimRange  = oDimensionRanges [ sDim ];
                                string             sMember    = "";

                                // Dimensional value - we need to get it resolved dpending on the range type
                                //
                                if( oDimRange.m_oFixedRange.type.Equals( "FIXED", StringComparison.CurrentCultureIgnoreCase ))
                                {
                                    // For a multiselect dropdown only the first selected member is
                                    // used. GetMultiselectMembers must return at least one entry
                                    // or indexing throws.
                                    if( oDimRange.m_oDropdownRange.NotNull() && ExcelRangeObject.IsMultiselectDropdown(oDimRange.m_oDropdownRange.maps))
                                    {
                                        // In the case of Multiselection just take the first member from the composite.
                                        // Algorithm/component consumers are expexted to be passedd individual members
                                        //
                                        sMember = ExcelRangeObject.GetMultiselectMembers(oDimRange.m_oDropdownRange.maps)[0].Member;
                                    }
                                    else
                                    {
                                        sMember = oDimRange.m_oFixedRange.values [ 0 ];
                                    }
                                }
                                else if( oDimRange.m_oFixedRange.startRow <= iRow && iRow <= oDimRange.m_oFixedRange.endRow )
                                {
                                    sMember = oDimRange.m_oFixedRange.values [ iRow - oDimRange.m_oFixedRange.startRow ];
                                }
                                else if( oDimRange.m_oFixedRange.startColumn <= iCol && iCol <= oDimRange.m_oFixedRange.endColumn )
                                {
                                    sMember = oDimRange.m_oFixedRange.values [ iCol - oDimRange.m_oFixedRange.startColumn ];
                                }
                                oDataPoint.members.Add( sDim, sMember );
                            }
                    
                            oNeonFormulaRange.m_arFormulas.Add( oDataPoint );
                        }
                    }
                    break;
                }
                case "DYNAMIC_ROW":
                case "DYNAMIC_COLUMN":
                {
                    foreach( string sMember in oSourceRange.values )
                    {
                        UiDataPoint oDataPoint  = new UiDataPoint();

                        oDataPoint.model        = modelName;
                        oDataPoint.SetType( UiDataPoint.Type.Member );
                        oDataPoint.display      = sDisplay;
                        oDataPoint.members.Add( oSourceRange.dimension,sMember );
                        oNeonFormulaRange.m_arFormulas.Add( oDataPoint );
                    }
                    break;
                }
                case "FIXED":
                {
                    // Fixed dimension list
                    //
                    for( int i = 0; i < oSourceRange.values.Count; i++ )
                    {
                        // Different members for the same list
                        //
                        // Dimension Value
                        //
                        string    sMember       = oSourceRange.values [ i ];
                        int       iCol          = oSourceRange.startColumn;
                        int       iRow          = oSourceRange.startRow + i;

                        // Check whether it is a list or not
                        //
                        List<UiRange> listRanges = reportObject.ranges.Where( oRange => ( oRange.type == "DROPDOWN" && oRange.startColumn == iCol && oRange.startRow == iRow )).ToList();
                        // The dropdown is found by its exact start cell, the same cell as the
                        // fixed member on this row.
                        UiRange oDropdownRange   = listRanges.Count > 0 ? listRanges [ 0 ] : null;
                        
                        UiDataPoint oDataPoint   = new UiDataPoint();

                        // Prepare query param
                        //
                        oDataPoint.model         = modelName;
                        oDataPoint.SetType( UiDataPoint.Type.Member );
                        oDataPoint.display       = sDisplay;

                        if( oDropdownRange.NotNull() && ExcelRangeObject.IsMultiselectDropdown(oDropdownRange.maps))
                        {
                            // multiselect mode presents member selection as a dictionary
                            //
                            List<NorvoNor.MemberSelectorTreeDlg.SelectedMember> listSelectedMembers = ExcelRangeObject.GetMultiselectMembers(oDropdownRange.maps);
                            oDataPoint.selection = listSelectedMembers;
                            // The first selected member is also stored as the plain member so
                            // consumers that read members still get a single value.
                            oDataPoint.members.Add( oSourceRange.dimension, listSelectedMembers[0].Member );
                        }
                        else
                        {
                            oDataPoint.members.Add( oSourceRange.dimension, sMember );
                        }
                    
                        oNeonFormulaRange.m_arFormulas.Add( oDataPoint );
                    }
                    break;
                }

                default:
                {
                    break;
                }
            }
            
            // Update Progress Bar
            //
            ProgressScope.UpdateSummary( string.Format( Resources.Progress_Summary_ExtractNeonFormulas_Counter, oNeonFormulaRange.m_arFormulas.Count()));
            
            return ( oNeonFormulaRange );
        } // end of "ExtractCellFormulas"

        // Helper class for fixed ranges
        // 
        private class AdhocDimensionInfo
        {
            public UiRange   m_oFixedRange           = null;
            public UiRange   m_oDropdownRange        = null;
        }

        /// <summary>
        /// The numeric values are explicit. Keep them stable if they are stored or compared as
        /// numbers elsewhere.
        /// </summary>
        public enum ZoomInOptions
        {
            ZoomInRegular  = 0,
            ZoomInLeaf     = 1,
            ZoomInAll      = 2,
            ZoomInDataLeaf = 3,
            ZoomInCustom   = 4,
        }


        /// <summary>
        /// Prepare design layout before analysis creation
        /// </summary>
        /// 
        /// <param name="designObject">Excel report/view object</param>
        /// 
        /// <param name="sModelName">Selected Model Name</param>
        /// <param name="reportName">Report Name</param> 
        /// <param name="sSaveAsReportName">New Report Name, if "save as" was selected.  Otherwise, null</param> 
        /// 
        /// <returns>Design object with selected dropdowns set</returns>
        public static UiObject SaveViewLayout( UiObject designObject, string sModelName, 
                                               string reportName, string sSaveAsReportName, bool bSaveProperties )
        {
            Dictionary<string, string> mapSelectedDropdowns = new Dictionary<string, string>();
            
            mapSelectedDropdowns.Add( "model", sModelName );
            mapSelectedDropdowns.Add( "name",  reportName );

            designObject.@params = new Dictionary<string, dynamic>();
            designObject.@params.Add( "{SELECTED_DROPDOWNS}", mapSelectedDropdowns );

            // newName is added to the same dictionary already placed in params, so the request
            // still sees it.
            if( !string.IsNullOrEmpty( sSaveAsReportName ))
            {
                mapSelectedDropdowns.Add( "newName", sSaveAsReportName );
            }

            return( designObject );
        }

        /// <summary>
        /// Invoke Adhoc UI API to insert a comment or a report banner
        /// </summary>
        /// 
        /// <param name="oInsertRange">Excel report/view object</param>
        /// 
        /// <param name="row">Row of the selected cell</param>
        /// <param name="column">Column of the selected cell</param>
        /// <param name="sText">Comment text</param>
        /// 
        /// <returns>Server response object</returns>
        /// 
        internal static UiComment InsertComment( UiObject oInsertRange, int row, int column, string sText )
        {
            Dictionary<string, dynamic> selectedCell = new Dictionary<string, dynamic>();
            selectedCell.Add("R", row);
            selectedCell.Add("C", column);
            oInsertRange.@params = new Dictionary<string, dynamic>();
            oInsertRange.@params.Add("{COMMENT}", sText);
            oInsertRange.@params.Add("{SELECTED_CELL}", selectedCell);

            UiComment oResult = null;

            try
            {
                // Errors are shown to the user and null is returned instead of the exception being
                // thrown, so callers must handle a null result.
                oResult = ApiHelper.Execute<UiComment>( NeonGlobals.serverUrl + "/api/ui/adhoc/comments", "POST", NeonGlobals.authToken, oInsertRange );
            }
            catch( Exception ex )
            {
                UserNotification.ShowMessage( ex );
            }

            return( oResult );
        }

        /// <summary>
        /// Invoke Adhoc UI API to save Design View layout and properties back to the server
        /// 
        /// API is following this UI convention
        /// http://{host}:{port}/api/ui/adhocDesigner/saveReportAndProperties
        /// 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="oLayoutProps">Report and properties containter</param>
        /// 
        /// <param name="sSaveAsReportName">Report Name</param> 
        /// 
        /// <returns>Saved layout properties</returns>
        /// 
        public static ReportDesignApi.ReportDesignMethodApi.LayoutProps SaveView( string applicationUrl, string authToken,
                                                                                  ReportDesignApi.ReportDesignMethodApi.LayoutProps oLayoutProps, string sSaveAsReportName )
        {
            string sURI = "/api/ui/adhocDesigner/saveReportAndProperties";

            if( !string.IsNullOrEmpty( sSaveAsReportName ))
            {
                sURI = "/api/ui/adhocDesigner/saveAsReportAndProperties";
            }
                
            return( ApiHelper.Execute<ReportDesignApi.ReportDesignMethodApi.LayoutProps>( applicationUrl + sURI, "POST", authToken, oLayoutProps ));
        }

        /// <summary>
        /// Invoke DrillThrough within Excel 
        /// </summary>
        /// 
        /// <param name="applicationUrl">Base URL for the Web Application Server</param>
        /// <param name="authToken">Authentication Token</param>
        /// 
        /// <param name="sReportId">Report Id</param>
        /// <param name="reportObject">Excel report/view object</param>
        /// <param name="arSelectedCells">Cells where multiple selct was made on. List of ExcelShared.RangeProcessor.GridCell objects</param>
        /// 
        /// <returns>Drill Through object with list of models to go throug</returns>
        /// 
        public static UiObject DrillThrough( string applicationUrl, string authToken, string sReportId, UiObject reportObject, List<GridCell> arSelectedCells )
        {
            // The given id overwrites the object's id before the request, and the change stays on
            // the caller's object.
            reportObject.id            = sReportId;
            Ribbon.ProcessSheetChangedStateOnAdhocAction( reportObject );

            reportObject.@params = new Dictionary<string, dynamic>();
            reportObject.@params.Add( "{MULTIPLE_SELECTED_CELLS}", arSelectedCells );

            return( ApiHelper.Execute<UiObject>( applicationUrl + "/api/ui/adhoc/drillThrough", "POST", authToken, reportObject ));
        }

    }
}
#endregion
//====================================================================================================
