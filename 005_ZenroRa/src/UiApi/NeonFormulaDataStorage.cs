/*
 * Drives Excel worksheet-function reporting by recalculating a sheet several times under a shared
 * static mode. In each pass, every formula call either registers its data point, records a value
 * to save, reads a cached result or maps its value to cells. Execute runs the sequence: a
 * QueryData or SaveData recalc fills the request map, and QueryServerData posts that map to the
 * reporting server in chunks. The reply is stored in the sheet as a compressed JSON blob plus an
 * id, and also in a static cache; a Get recalc then reads values back through LocateData. Comment
 * extraction formulas follow the same passes through GetComments and LocateComment, with their
 * commentary fetched by a second chunked request. ResetMode ends each run: it returns the mode to
 * Get and shows any pending duplicate-save error.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenroRa.RangeProcessor;
using ZenroRa.UI.Comments;
using NorvoNor;
using NorvoNor.Helpers;
using NorvoNor.UI;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelShared.RangeProcessor;
using static NorvoNor.NeonFormulaManager;
using static NorvoNor.MemberSelectorTreeDlg;
using SubVarRunInfo = NorvoNor.UI.Substitution_Variables.Run.SubVarRun.SubVarRunInfo;

namespace ZenroRa.UiApi
{
  public partial class NeonFormulaDataStorage
  {
    //----------------------------------------------------------------------------
    public enum Mode
    {
      /// <summary>
      /// Value of m_eMode that GetData and GetComments read on every formula call. Protect returns
      /// placeholders, Get reads stored results, QueryData and SaveData collect requests, and
      /// Locate groups cells by their displayed value. CalcComment is handled only by GetComments.
      /// </summary>
      Protect = 0
    , Get = 1
    , QueryData = 2
    , SaveData = 3
    , Locate = 4
    , CalcComment = 5
	  };

    //----------------------------------------------------------------------------
    public enum QueryDataModes
    {
      /// <summary>
      /// Transport strategy for a server query. QueryData and QueryComments send both SyncAllAtOnce
      /// and SyncInChunks through the chunked synchronous path. AsyncInChunks gets retries and then
      /// a synchronous fallback.
      /// </summary>
      SyncAllAtOnce = 0
    , SyncInChunks = 1
    , AsyncInChunks = 2
    };

    //----------------------------------------------------------------------------
    [JsonObject(MemberSerialization.OptIn)]
    public class NeonFormulaData
    {
      //----------------------------------------------------------------------------
      public struct Location
      {
        //----------------------------------------------------------------------------
        public Location(int iRow, int iCol)
        {
          // A worksheet cell position in the one-based row and column numbers that Excel reports.
          // These positions are kept per data point so LocateData can find which cached entry a
          // cell showed before its formula text changed.
          m_iRow = iRow;
          m_iCol = iCol;
        }
        public int Row { get { return m_iRow; } }
        public int Column { get { return m_iCol; } }

        //----------------------------------------------------------------------------
        private int m_iRow;
        private int m_iCol;
      };

      //----------------------------------------------------------------------------
      public NeonFormulaData()
      {
        // The default state marks the entry as not yet fetched. The status text is non-blank, so
        // IsDataAvailable is false and GetExcelValue shows that status in the cell instead of a
        // number.
        data = null;
        status = Properties.Resources.NEON_Formula_Value_NotInCache;
        properties = null;
      }
      //----------------------------------------------------------------------------
      public NeonFormulaData(double? fData)
      {
        // A blank status means data is available even when fData is null; GetExcelValue then falls
        // through to the zero-or-blank display setting.
        data = fData;
        status = "";
        properties = null;
      }
      //----------------------------------------------------------------------------
      public NeonFormulaData(string sStatus)
      {
        // Used for error text such as the missing-caller case. A non-blank status other than VALID
        // is shown in the cell by GetExcelValue.
        data = null;
        status = sStatus;
        properties = null;
      }
      //----------------------------------------------------------------------------
      public List<Location> GetLocations()
      {
        // Returns the live list rather than a copy. The lists QueryServerData gathers into
        // listAllLocations are therefore the same objects that SetLocations later attaches to
        // response entries.
        return m_listLocations;
      }
      //----------------------------------------------------------------------------
      public void AddLocation(Location oLocation)
      {
        // Several cells with an identical formula share one entry, so a QueryData pass appends
        // each caller cell here rather than replacing the earlier ones.
        m_listLocations.Add(oLocation);
      }
      //----------------------------------------------------------------------------
      public void SetLocations(List<Location> listLocations)
      {
        // Replaces the list by reference; QueryServerData uses this to carry the request's cell
        // positions over to the matching response entry.
        m_listLocations = listLocations;
      }
      //----------------------------------------------------------------------------
      public object GetData()
      {
        return data;
      }
      //----------------------------------------------------------------------------
      public bool IsDataAvailable()
      {
        // Availability depends only on status. The value constructor leaves it blank, while the
        // default and error constructors set text.
        return String.IsNullOrWhiteSpace(status);
      }
      //----------------------------------------------------------------------------
      internal string GetStatus()
      {
        return status;
      }
      //----------------------------------------------------------------------------
      internal Dictionary<string, object> GetProperties()
      {
        return properties;
      }
      //----------------------------------------------------------------------------
      internal object GetExcelValue()
      {
        // Precedence: a non-null value wins. Next, any status that is not blank and not VALID
        // (compared case-insensitively) is shown as text. Only then is the empty case rendered as
        // 0 or an empty string, depending on the global display-blank-cells-as-zeros setting.
        // Example: null data with status VALID shows 0 when that setting is on, otherwise an empty
        // cell.
        if(!data.IsNull())
        {
          return data;
        }
        else if(!string.IsNullOrWhiteSpace(status) && string.Compare(status, "VALID", true) != 0)
        {
          return status;
        }
        else
        {
          if(NorvoNor.NeonGlobals.excelReportingDisplayBlankCellsWithZeros==true)
            return 0;
          else
            return "";
        }
      }
      //----------------------------------------------------------------------------
      //get saved comments from the sheet
      public Dictionary<string, object> GetComments()
      {
        // Returns an empty map when properties is null, for example for entries that are not in
        // the cache or that the server sent without properties.
        if (properties.IsNull())
        {
          return new Dictionary<string, object>();
        }
        // SetComments stores commentsInfo as a JObject, and it is converted here to a plain map.
        // GetData and the comment queries read its id and summary keys, and a missing commentsInfo
        // key gives an empty JObject and so an empty map.
        return properties.GetOption<JObject>("commentsInfo", new JObject()).ToObject<Dictionary<string, object>>();
      }
      //----------------------------------------------------------------------------
      //sets saved comments to sheet
      public void SetComments(string sId, string sSummary)
      {
        // Creates the property map on first use, so entries built without server properties can
        // still carry comment info.
        if (properties.IsNull())
        {
          properties = new Dictionary<string, object>();
        }
        Dictionary<string, object> mapCommentsInfo = new Dictionary<string, object>()
        {
          ["id"] = sId
        , ["summary"] = sSummary
        };

        // Overwrites any earlier commentsInfo. It is stored as a JObject, the same shape
        // GetComments expects after a JSON round trip.
        properties["commentsInfo"] = JObject.FromObject(mapCommentsInfo);
      }

      //----------------------------------------------------------------------------
      [JsonProperty]
      private object data;
      [JsonProperty]
      private string status;
      /// <summary>
      /// Server-supplied extras, of which GetComments and SetComments use the commentsInfo key. It
      /// stays null until the server or SetComments supplies a map.
      /// </summary>
      [JsonProperty]
      private Dictionary<string, object> properties;
      /// <summary>
      /// Cell positions that requested this data point. The list starts empty so AddLocation works
      /// on fresh instances, and unlike the three fields above it carries no JsonProperty
      /// attribute.
      /// </summary>
      private List<Location> m_listLocations = new List<Location>();
    }
    //----------------------------------------------------------------------------
    [JsonObject(MemberSerialization.OptIn)]
    public class CommentExtractionData
    {
      //----------------------------------------------------------------------------
      public CommentExtractionData()
      {
        // Same not-in-cache default as NeonFormulaData, so a comment formula shows that status
        // until its commentary is fetched.
        data = null;
        status = Properties.Resources.NEON_Formula_Value_NotInCache;
        properties = null;
      }
      //----------------------------------------------------------------------------
      public CommentExtractionData(List<string> listCommentary)
      {
        // Runs the timestamp reformatting and joins the lines, leaving status blank so the data
        // counts as available.
        SetExtractedCommentary(listCommentary);
      }
      //----------------------------------------------------------------------------
      public CommentExtractionData(string sStatus)
      {
        data = null;
        status = sStatus;
        properties = null;
      }
      //----------------------------------------------------------------------------
      public object GetData()
      {
        return data;
      }
      //----------------------------------------------------------------------------
      public bool IsDataAvailable()
      {
        // Unlike NeonFormulaData, availability also needs non-null data. LocateComment uses this
        // to decide whether the cell joins the commentary cells that are formatted after a run.
        return String.IsNullOrWhiteSpace(status) && !data.IsNull();
      }
      //----------------------------------------------------------------------------
      internal string GetStatus()
      {
        return status;
      }
      //----------------------------------------------------------------------------
      internal Dictionary<string, object> GetProperties()
      {
        return properties;
      }
      //----------------------------------------------------------------------------
      internal object GetExcelValue()
      {
        // There is no zero-display option here: with no data and a blank or VALID status, the cell
        // shows an empty string.
        if ( data.NotNull( ) )
        {
          return data;
        }
        else if ( !string.IsNullOrWhiteSpace( status ) && string.Compare( status, "VALID", true ) != 0 )
        {
          return status;
        }
        return "";
      }
      //----------------------------------------------------------------------------
      internal void SetExtractedCommentary(List<string> listCommentary)
      {
        // Only lines containing a comma are examined. A line is rewritten only when the text
        // between its first comma and the next ']' matches one of the two UTC timestamp patterns
        // below.
        for ( int iCommentaryIndex = 0; iCommentaryIndex < listCommentary.Count; ++iCommentaryIndex )
        {
          if ( listCommentary[ iCommentaryIndex ].Contains( "," ) )
          {
            string[] splitCmtry = listCommentary[ iCommentaryIndex ].Split( new char[] { ',' } );
            int endIndex = splitCmtry[ 1 ].IndexOf( "]" );
            if ( endIndex >= 0 )
            {
              // Takes the piece after the first comma up to its ']' and trims it. If a second
              // comma comes before the bracket, splitCmtry[1] holds no ']' and the line is left
              // unchanged.
              string date = ( splitCmtry[ 1 ].Substring( 0, endIndex ) ).Trim( );
              // The first pattern accepts one to three fractional digits followed by a trailing Z.
              // The second needs exactly three digits followed by +0000, with no anchor at the
              // end.
              if ( Regex.IsMatch( date, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{1,3}Z$" ) ||
                   Regex.IsMatch( date, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}\+0000" ) )
              {
                try
                {
                  // The timestamp is parsed, labeled UTC and rendered with DateTime's default
                  // culture-dependent format. The rebuilt line keeps only the text before the
                  // first comma, the new timestamp and a closing bracket, so anything after that
                  // bracket or after a second comma is dropped.
                  date = DateTime.SpecifyKind( DateTime.Parse( date ), DateTimeKind.Utc ).ToString( );
                  listCommentary[ iCommentaryIndex ] = splitCmtry[ 0 ] + ", " + date + "]";
                }
                catch ( Exception ex )
                {
                  // A parse failure keeps the original line and only logs, so one bad timestamp
                  // does not stop the remaining lines.
                  Logger.Log( ex );
                }
              }
            }
          }
        }
        // Lines are joined with the platform newline. An empty input list gives an empty string,
        // which still counts as available data.
        data = string.Join( Environment.NewLine, listCommentary );
        status = "";
        properties = null;
      }

      //----------------------------------------------------------------------------
      [JsonProperty]
      private object data;
      [JsonProperty]
      private string status;
      [JsonProperty]
      private Dictionary<string, object> properties;
    }

    //----------------------------------------------------------------------------
    [JsonObject(MemberSerialization.OptIn)]
    public class NeonFormulasData : Dictionary<UiDataPoint, NeonFormulaData>
    {
      //----------------------------------------------------------------------------
      public NeonFormulasData()
      {
      }
      //----------------------------------------------------------------------------
      internal void SaveToSheet(Excel.Worksheet oSheet)
      {
        // Each save gets a fresh id. The id is written to its own storage name last, after
        // ReplaceLoadedData has used the previous id still on the sheet to evict the old cache
        // entry. The static cache therefore ends up holding this instance under the new id.
        m_sId = Guid.NewGuid().ToString();
        // The dictionary entries are copied into m_listFormulasData so they travel in the
        // serialized JSON; the list is cleared again once written.
        ToList();
        // The blob is written under the same fixed storage name each time, so each worksheet
        // carries one data blob.
        ZenroRa.RangeProcessor.ExcelStorage.Write(oSheet, GetStorageCustomPropName( )
                                             , NorvoNor.StringCompression.Zip( JsonConvert.SerializeObject( this, NorvoNor.StringCompression.PrivateMembersSerializer() ) )
                                             );
        ReplaceLoadedData( this, oSheet );
        ZenroRa.RangeProcessor.ExcelStorage.Write(oSheet, GetStorageIdCustomPropName( ), m_sId );
        // Clearing here keeps the cached instance from holding a second copy of every entry
        // between saves.
        m_listFormulasData.Clear();

        //dynamic comments access
        NorvoNor.Ribbon.UpdateCommentsDisplay();
      }
      //----------------------------------------------------------------------------
      //------------------ Used for serializing and deserializing the dictionary because tuple cannot be a key.
      // So, we have converted it to a list and used it instead of dictionary for storage only.
      private void ToList()
      {
        // Rebuilt from scratch each time, so entries removed from the dictionary since the last
        // save do not linger in the stored list.
        m_listFormulasData = new List<Tuple<UiDataPoint, NeonFormulaData>>();
        foreach (var item in this)
        {
          m_listFormulasData.Add(new Tuple<UiDataPoint, NeonFormulaData>(item.Key, item.Value));
        }
      }
      //----------------------------------------------------------------------------
      public static NeonFormulasData FromSheet(Excel.Worksheet oSheet)
      {
        // Reads the data blob, not the id. An empty or whitespace-only blob yields an empty map
        // rather than null, whereas GetDataStorage returns null when the id is absent.
        string sStorageData = ZenroRa.RangeProcessor.ExcelStorage.Read(oSheet, GetStorageCustomPropName());
        if (string.IsNullOrWhiteSpace(sStorageData))
        {
          return new NeonFormulasData();
        }

        // Uses the same serializer settings as SaveToSheet so the tuple list and the other opt-in
        // fields are restored; FromList then moves the tuples into the dictionary.
        NeonFormulasData oFormulasData = JsonConvert.DeserializeObject<NeonFormulasData>( NorvoNor.StringCompression.Unzip( sStorageData )
                                                                                       , NorvoNor.StringCompression.PrivateMembersSerializer( )
                                                                                       );
        oFormulasData.FromList();

        return oFormulasData;
      }
      //----------------------------------------------------------------------------
      public static void Delete(Excel.Worksheet oSheet)
      {
        // Removes both the blob and the id. Afterwards IsPresent is false and GetDataStorage
        // returns null for this sheet; the static cache entry under the old id is not touched
        // here.
        ZenroRa.RangeProcessor.ExcelStorage.DeleteName(oSheet, GetStorageCustomPropName());
        ZenroRa.RangeProcessor.ExcelStorage.DeleteName(oSheet, GetStorageIdCustomPropName());
      }
      //----------------------------------------------------------------------------
      public static void BlankOut(Excel.Worksheet oSheet)
      {
        // Only sheets that already carry an id are blanked. Saving the emptied map gives it a new
        // id, and the same instance is re-cached under that id.
        NeonFormulasData oFormulasData = GetDataStorage(oSheet);
        if (oFormulasData.NotNull())
        {
          oFormulasData.Clear();
          oFormulasData.SaveToSheet(oSheet);
        }
      }
      //----------------------------------------------------------------------------
      private void FromList()
      {
        // The first tuple wins when the stored list holds the same key twice, so loading does not
        // throw on duplicates. The list is emptied afterwards because the dictionary now owns the
        // entries.
        m_listFormulasData.ForEach((oFormulaData) =>
        {
          if (!base.ContainsKey(oFormulaData.Item1))
          {
            base.Add(oFormulaData.Item1, oFormulaData.Item2);
          }
        });

        m_listFormulasData.Clear();
      }
      //----------------------------------------------------------------------------
      private static string GetStorageCustomPropName()
      {
        // Fixed name under which every sheet stores its blob; the id is stored under this name
        // plus an _ID suffix.
        return "NeonFormulasData_ED70E58E-A6CB-436B-B942-E28D536FFAF6";
      }
      //----------------------------------------------------------------------------
      private static string GetStorageIdCustomPropName()
      {
        return GetStorageCustomPropName() + "_ID";
      }
      //----------------------------------------------------------------------------
      internal static NeonFormulasData GetDataStorage(Excel.Worksheet oSheet)
      {
        // The id is read first because it is both the presence marker and the key into the static
        // cache. The blob is parsed only on a cache miss.
        string sStorageData = ZenroRa.RangeProcessor.ExcelStorage.Read(oSheet, GetStorageIdCustomPropName());
        if(sStorageData.IsNull())
        {
          return null;
        }

        NeonFormulasData oFormulasData = null;
        // On a hit, every caller gets the same in-memory instance. Changes such as LocateData
        // re-keying or OnCommentUpdate removals therefore apply to what later recalcs of that
        // sheet see.
        if(m_mapLoadedData.ContainsKey(sStorageData))
        {
          oFormulasData = GetLoadedData(sStorageData);
        }
        else
        {
          oFormulasData = FromSheet(oSheet);
          AddLoadedData(oFormulasData);
        }

        return oFormulasData;
      }
      //----------------------------------------------------------------------------
      public static void updateCEFProperties(CommentExtractionFormula oCommentsFormula)
      {
        // Searches the active sheet's storage, not the storage of the formula's own sheet, for a
        // stored comment formula that compares equal. It copies that formula's two display flags
        // onto the given formula; with no match the formula is left unchanged.
        NeonFormulasData oFormulasData = GetDataStorage(NeonGlobals.excelApplication.ActiveSheet);
        if (oFormulasData.NotNull())
        {
          Tuple < CommentExtractionFormula, CommentExtractionData > oFound = oFormulasData.GetCommentsData()?.Find((oItem) => { return oItem.Item1.Compare(oCommentsFormula); });
          if (oFound.NotNull())
          {
            CommentExtractionData oData = oFound.Item2;
            oCommentsFormula.highlightedCommentsOnly = ( oFound.Item1 ).highlightedCommentsOnly;
            oCommentsFormula.displayUserAndDate = ( oFound.Item1 ).displayUserAndDate;
          }
        }
      }
      //----------------------------------------------------------------------------
      public static bool IsPresent(Excel.Worksheet oSheet)
      {
        // Presence means an id is stored; a sheet with an id but an empty blob still counts as
        // present.
        return ZenroRa.RangeProcessor.ExcelStorage.Read(oSheet, GetStorageIdCustomPropName()).NotNull();
      }
      //----------------------------------------------------------------------------
      private static NeonFormulasData GetLoadedData(string sId)
      {
        // Callers check ContainsKey first; an unknown id would throw KeyNotFoundException.
        return m_mapLoadedData[sId];
      }
      //----------------------------------------------------------------------------
      private static void AddLoadedData(NeonFormulasData oData)
      {
        NeonFormulasData oFormulaData = oData;
        // A blank id or an id already cached is not added: the existing entry stays and only a
        // trace message is logged.
        if ( !String.IsNullOrEmpty( oFormulaData.m_sId ) && !m_mapLoadedData.ContainsKey( oFormulaData.m_sId ) )
        {
          m_mapLoadedData.Add( oFormulaData.m_sId, oFormulaData );
        }
        else
        {
          Logger.Log( "The key: " + oFormulaData.m_sId + " already exists in the dictionary", LogLevel.Trace );
        }
      }
      //----------------------------------------------------------------------------
      private NeonFormulasData CloneEx()
      {
        // Deep copy by a JSON round trip using the sheet-storage serializer settings. The
        // temporary tuple list is cleared on the source right after serializing, and FromList
        // moves it into the copy's dictionary.
        ToList();
        string sSerialized = JsonConvert.SerializeObject( this, NorvoNor.StringCompression.PrivateMembersSerializer( ) );
        m_listFormulasData.Clear();
        NeonFormulasData oFormulasData = JsonConvert.DeserializeObject<NeonFormulasData>( sSerialized, NorvoNor.StringCompression.PrivateMembersSerializer( ) );
        oFormulasData.FromList();
        return oFormulasData;
      }

      //----------------------------------------------------------------------------
      internal static void ReplaceLoadedData(NeonFormulasData oData, Excel.Worksheet oSheet)
      {
        // Reads the id currently on the sheet; during SaveToSheet this is still the previous
        // save's id. That cache entry is evicted before oData is added under its own id.
        string sId = ZenroRa.RangeProcessor.ExcelStorage.Read(oSheet, GetStorageIdCustomPropName());
        if (sId.NotNull() && m_mapLoadedData.ContainsKey(sId))
        {
          m_mapLoadedData.Remove(sId);
        }

        AddLoadedData( oData );
      }
      //----------------------------------------------------------------------------
      internal static void ClearLoadedData() // After running a Substitution Variable in the substitutions Variables Dialog Box,
                                             // any changes made to the mapping layout in the template tab and refreshed from the EBR caused the data to be missing. 
      { m_mapLoadedData.Clear(); }
      //----------------------------------------------------------------------------
      public new void Clear()
      {
        // Hides Dictionary.Clear, so only calls made through a NeonFormulasData reference also
        // reset the options and the comment formula list. The id and the loaded-data cache are
        // left as they are.
        base.Clear();
        if ( m_mapOptions.NotNull() ) { m_mapOptions.Clear(); }
        if ( m_listCommentExtractionData.NotNull() ) { m_listCommentExtractionData.Clear(); }
      }
      //----------------------------------------------------------------------------
      internal static void SetContext(Excel.Worksheet oSheet = null)
      {
        // With no sheet given, the active sheet is used, and if none is active nothing happens. A
        // sheet without storage gets an empty saved map, so later GetDataStorage calls return an
        // instance instead of null.
        if(oSheet == null)
        {
          oSheet = NeonGlobals.excelApplication.ActiveSheet;
        }
        if(oSheet == null)
        {
          return;
        }

        if(!IsPresent(oSheet))
        {
          NeonFormulasData oFormulaData = new NeonFormulasData();
          oFormulaData.SaveToSheet(oSheet);
        }
      }
      //----------------------------------------------------------------------------
      internal void AddCommentExtractionData(CommentExtractionFormula oNeonFormula)
      {
        // Registers each comment formula once per pass, matched by Id, with a not-in-cache result
        // that QueryCommentsEx later fills in.
        if ( m_listCommentExtractionData.IsNull() )
        {
          m_listCommentExtractionData = new List<Tuple<CommentExtractionFormula, CommentExtractionData>>();
        }

        if ( !m_listCommentExtractionData.Exists( (oTuple) => { return oTuple.Item1.Id == oNeonFormula.Id; } ) )
        {
          m_listCommentExtractionData.Add( new Tuple<CommentExtractionFormula, CommentExtractionData>( oNeonFormula, new CommentExtractionData() ) );
        }
      }
      //----------------------------------------------------------------------------
      internal List<Tuple<CommentExtractionFormula, CommentExtractionData>> GetCommentsData()
      {
        // Created lazily because a fresh or deserialized map may have a null list. Callers can use
        // the result without a null check, and changes to it affect this map.
        if ( m_listCommentExtractionData.IsNull() )
        {
          m_listCommentExtractionData = new List<Tuple<CommentExtractionFormula, CommentExtractionData>>();
        }

        return m_listCommentExtractionData;
      }
      //----------------------------------------------------------------------------
      internal void SetCommentsData( List<Tuple<CommentExtractionFormula, CommentExtractionData>> listComments )
      {
        // Replaces the list by reference. QueryCommentsEx passes the full, untruncated list here,
        // so every registered formula keeps a result.
        m_listCommentExtractionData = listComments;
      }
      //----------------------------------------------------------------------------
      [JsonProperty]
      private string m_sId;
      /// <summary>
      /// Storage-only mirror of the dictionary. ToList fills it just before serializing, and
      /// FromList or SaveToSheet empties it again.
      /// </summary>
      [JsonProperty]
      private List<Tuple<UiDataPoint, NeonFormulaData>> m_listFormulasData;
      /// <summary>
      /// Query options returned by the server, such as enableComments, povDetails,
      /// DynamicCommentaryCellCount, enableDataCellTracking and the substitution variable list.
      /// Execute passes the stored options into the next request.
      /// </summary>
      [JsonProperty]
      public Dictionary<string, object> m_mapOptions;
      /// <summary>
      /// Each registered comment formula paired with its extracted commentary. The list is saved
      /// with the map, so Get recalcs can show commentary without a new request.
      /// </summary>
      [JsonProperty]
      private List<Tuple<CommentExtractionFormula, CommentExtractionData>> m_listCommentExtractionData;
      /// <summary>
      /// Set by LocateData when it re-keys a cached entry. It has no JsonProperty attribute, and
      /// Execute saves the response map again when it is true after the Get pass.
      /// </summary>
      internal bool m_bMetadataChanged;
      /// <summary>
      /// Process-wide cache of parsed storage keyed by the per-save id, shared by every open sheet
      /// and workbook. An id stays here until ReplaceLoadedData evicts it or ClearLoadedData
      /// empties the map.
      /// </summary>
      private static Dictionary<string, NeonFormulasData> m_mapLoadedData = new Dictionary<string, NeonFormulasData>();
      //----------------------------------------------------------------------------
    }
    //----------------------------------------------------------------------------
    public class NeonFormulaServerData
    {
      //----------------------------------------------------------------------------
      public NeonFormulaServerData(UiDataPoint oCell, NeonFormulaData oValue)
      {
        // One request or response element: the parsed formula as cell and its result as value.
        // QueryServerData builds these from the request map in key order.
        cell = oCell;
        value = oValue;
      }
      //----------------------------------------------------------------------------
      public UiDataPoint cell;
      public NeonFormulaData value;
    };

    //----------------------------------------------------------------------------
    public class NeonFormulasServerDataWithOptions
    {
      /// <summary>
      /// Request and reply body of the formula-value calls: the element list plus an options map
      /// carrying keys such as SequenceNumber, RequestId and the workbook and sheet names.
      /// </summary>
      public NeonFormulasServerDataWithOptions() { }
      //----------------------------------------------------------------------------
      public List<NeonFormulaServerData> values;
      public Dictionary<string, object> options;
    }
    //----------------------------------------------------------------------------
    private class ExecutionError
    {
      //----------------------------------------------------------------------------
      public ExecutionError()
      {
        //reset...
        Reset();
      }
      //----------------------------------------------------------------------------
      public void Set(string sErrorMessage, string sCellAddress)
      {
        // A later Set overwrites an earlier one, so when several duplicates are found only the
        // last one is reported.
        m_sErrorMessage = sErrorMessage;
        m_sCellAddress = sCellAddress;
      }
      //----------------------------------------------------------------------------
      public void Reset()
      {
        m_sCellAddress = string.Empty;
        m_sErrorMessage = string.Empty;
      }
      //----------------------------------------------------------------------------
      public bool IsSet()
      {
        // Only the message decides whether an error is pending; an empty address still counts.
        return string.IsNullOrEmpty(m_sErrorMessage) == false;
      }
      //----------------------------------------------------------------------------
      public void Display()
      {
        if (IsSet())
        {
          if (string.IsNullOrWhiteSpace(m_sCellAddress) == false)
          {
            // Screen updating is turned back on before the cells are selected, so the selection is
            // visible while the message is shown.
            NeonGlobals.excelApplication.ScreenUpdating = true;
            NeonGlobals.excelApplication.Range[m_sCellAddress].Select();
          }

          UserNotification.ShowMessage(m_sErrorMessage);
          // Cleared after display, so each ResetMode reports a given error once.
          Reset();
        }
      }

      private string m_sErrorMessage;
      private string m_sCellAddress;
    }

    //----------------------------------------------------------------------------
    private class CommentExtractionServerData
    {
      public CommentExtractionServerData() { }
      //----------------------------------------------------------------------------
      public string id;
      public bool lineBreaks;
      public bool highlightedCommentsOnly;
      public bool displayUserAndDate;
      public List<string> extractedCommentary;
      /// <summary>
      /// Starts as an empty list so request building can append ids directly; only requests with at
      /// least one id are sent.
      /// </summary>
      public List<string> commentIds = new List<string>();
    }
    
    //----------------------------------------------------------------------------
    public static NeonFormulaData GetData(UiDataPoint oNeonFormula, object oSetData)
    {
      // Protect mode, used while blanking out workbooks, answers every formula with a not-in-cache
      // placeholder without touching any shared state.
      if (m_eMode == Mode.Protect)
      {
        return new NeonFormulaData();
      }

      // Only plain data-point formulas can carry a user-entered value to save; POV and other
      // formula types never do.
      bool bSaveData = (oNeonFormula.GetFormulaType() == UiDataPoint.Type.DataPoint); 
      // Convert2Double gives null for a missing, empty or non-numeric value argument.
      double? fSaveData = Convert2Double(oSetData);

      // Application.Caller gives the range whose formula is being evaluated. A null or non-range
      // caller ends with an error-status result.
      Excel.Range oCallerCell = NeonGlobals.excelApplication.Caller as Excel.Range;
      if (oCallerCell.IsNull())
      {
        return new NeonFormulaData("Caller is NULL");
      }

      switch (m_eMode)
      {
        case Mode.Get:
          {
            // Get pass: the stored server value for this formula, found by key or by the cell's
            // previous position.
            NeonFormulaData oData = LocateData(oCallerCell, oNeonFormula);
            if (bSaveData && NeonGlobals.IsExcelFormulaBasedSaveEnabled() == true)
            {
              // The cell is marked not saved when the user value differs from the cached one,
              // except that 0 against a missing cached value counts as equal. Example: a user
              // value of 5 against a cached 4 gives the NOTSAVED note in an ordinary recalc.
              // During the Get pass of a SaveData run, the server's status for that point is shown
              // instead.
              if ((fSaveData != null && fSaveData != Convert2Double(oData.GetData())) &&
                  !(fSaveData == 0 && oData.GetData() == null))
              {
                SetSaveDataStatus(oCallerCell, m_eCurrentOpMode == Mode.SaveData ? oData.GetStatus() : Properties.Resources.NeonExcelFormulas_SaveData_Status_NOTSAVED);
              }
              else
              {
                SetSaveDataStatus(oCallerCell, null);
              }

              // When formula-based save is enabled, a user-entered number is displayed in place of
              // the cached value.
              if (fSaveData != null)
              {
                return new NeonFormulaData(fSaveData);
              }
            }

            //dynamic comments access
            if (bSaveData && m_mapResponseData.NotNull())
            {
              // Runs only while m_mapResponseData is set, which Execute and LocateData do and
              // ResetMode undoes. A stored comment id with comments enabled puts its summary in
              // the cell note; otherwise any existing note is removed.
              if (!string.IsNullOrWhiteSpace(oData.GetComments().GetOption<string>("id", "")) && NorvoNorCF.Get.Comments.Enabled)
              {
                RangeProcessorExcel.SetRangeComment(oCallerCell, oData.GetComments().GetOption<string>("summary", ""), true);
              }
              else if (oCallerCell.Comment.NotNull())
              {
                oCallerCell.ClearComments();
              }
            }

            return oData;
          }

        case Mode.QueryData:
          {
            // Only cells on the active sheet of the active workbook are collected, because the
            // request is built for and saved to that sheet. Cells elsewhere fall through to
            // LocateData after the switch.
            if (CheckIfCallerFromActiveSheet(oCallerCell) == false)
            {
              break;
            }

            NeonFormulaData oFormulaData = new NeonFormulaData();

            // A @POV formula with members but no explicit selection may take its selection from a
            // referenced cell. This applies when the cell's previously parsed formula points its
            // first dimension at a cell reference and that dimension allows multi-select. If the
            // referenced cell is a formula cell its selection is copied; otherwise this formula's
            // member text is split on commas into selected members.
            if ( (oNeonFormula.type == "@POV")
              && ( oNeonFormula.selection.Count == 0 )
              && oNeonFormula.members.NotNull() )
            {
              NorvoNor.UiApi.UiDataPoint oPreviouslyParsed = null;
              if ( NorvoNorCF.Get.IsFormulaCell( oCallerCell, out oPreviouslyParsed ) == true )
              {
                if ( MemberSelectionApi.GetDimensionProperties( oPreviouslyParsed.model
                  , oPreviouslyParsed.members.First().Key ).allowMultiselect == true )
                {
                  string sCellRef = oPreviouslyParsed.members[oPreviouslyParsed.members.First().Key];
                  bool bAbsolute = false;
                  if ( MemberData.IsValueCellRef( sCellRef, out sCellRef, out bAbsolute ) == true )
                  {
                    Excel.Range oRefCell = NeonGlobals.excelApplication[sCellRef] as Excel.Range;

                    oPreviouslyParsed = null; //clear it for reuse
                    if ( NorvoNorCF.Get.IsFormulaCell( oRefCell, out oPreviouslyParsed ) == true )
                    {
                      oNeonFormula.selection = oPreviouslyParsed.selection;
                    }
                    else
                    {
                      // Example: a member text of 'A, B,,C' yields selections A, B and C, because
                      // empty entries are dropped and each item is trimmed.
                      foreach ( string item in oNeonFormula.members[oNeonFormula.members.First().Key].Split( new string[] { "," }
                                                                                                            , StringSplitOptions.RemoveEmptyEntries ).ToList( ) )
                      {
                        oNeonFormula.selection.Add( new MemberSelectorTreeDlg.SelectedMember( item.Trim(), "" ) );
                      }
                    }
                  }
                }
              }
            }

            // Identical formulas in several cells share one request entry. Each caller's position
            // is appended so the response can be matched back to every cell.
            if (m_mapRequestData.ContainsKey(oNeonFormula))
            {
              oFormulaData = m_mapRequestData[oNeonFormula];
            }
            oFormulaData.AddLocation(new NeonFormulaData.Location(oCallerCell.Row, oCallerCell.Column));

            m_mapRequestData[oNeonFormula] = oFormulaData;

            // The cell shows the formula's default during this pass; the real value arrives in the
            // Get pass.
            return oNeonFormula.GetDefaultValue();
          }

        case Mode.SaveData:
          {
            if (CheckIfCallerFromActiveSheet(oCallerCell) == false)
            {
              break;
            }

            // The duplicate check runs before the entry is overwritten, so it still sees the
            // earlier cell's value and position.
            if(bSaveData == true)
            {
              Check4SaveDataDuplicates(oCallerCell, oNeonFormula, fSaveData);
            }

            // An entry is replaced when the key is new or this cell has a value, so a later empty
            // cell does not wipe an earlier value. The replacement holds only this cell's
            // position.
            if (!m_mapRequestData.ContainsKey(oNeonFormula) || fSaveData.IsNull() == false)
            {
              NeonFormulaData oFormulaData = new NeonFormulaData(fSaveData);
              oFormulaData.AddLocation(new NeonFormulaData.Location(oCallerCell.Row, oCallerCell.Column));
              m_mapRequestData[oNeonFormula] = oFormulaData;
            }

            // Data points show their entered value during the save pass; other formulas return the
            // cached value through LocateData after the switch.
            if (bSaveData == true && fSaveData != null)
            {
              return new NeonFormulaData(fSaveData);
            }

            break;
          }

        case Mode.Locate:
          {
            // Locate pass used by ReplaceEBRWithValues. Cells are grouped by the value they would
            // display, so each distinct value is later written to its cells as one range.
            NeonFormulaData oFormulaData = LocateData(oCallerCell, oNeonFormula);

            if (CheckIfCallerFromActiveSheet(oCallerCell) == true)
            {
              if (m_mapValues2Locations.IsNull())
              {
                m_mapValues2Locations = new Dictionary<object, ExcelRangeHelper>();
              }

              // GetExcelValue applies the display precedence: value, then non-VALID status text,
              // then 0 or an empty string. Boxed values that are equal in type and value map to
              // the same key.
              object oVal2Replace = oFormulaData.GetExcelValue();
              ExcelRangeHelper oLocations = null;
              if (m_mapValues2Locations.ContainsKey(oVal2Replace))
              {
                oLocations = m_mapValues2Locations[oVal2Replace];
              }
              else
              {
                oLocations = new ExcelRangeHelper();
                m_mapValues2Locations.Add(oVal2Replace, oLocations);
              }

              oLocations.AddRange(oCallerCell.Row, oCallerCell.Column);
            }

            return oFormulaData;
          }
      }

      // Reached for Mode.CalcComment and for QueryData or SaveData calls from other sheets, which
      // only read cached values.
      return LocateData(oCallerCell, oNeonFormula);
    }

    //----------------------------------------------------------------------------
    private static void Check4SaveDataDuplicates(Excel.Range oCallerCell, UiDataPoint oNeonFormula, double? fSaveData)
    {
      // A duplicate is two cells with the same data point that both carry a value; an empty second
      // cell is not a duplicate. The error address is built from both positions, with the caller's
      // own address used if no combined range can be made.
      if (m_mapRequestData.ContainsKey(oNeonFormula))
      {
        NeonFormulaData oExisting = m_mapRequestData[oNeonFormula];
        if (fSaveData.NotNull() && oExisting.GetData() != null)
        {
          string sErrorMessage = Properties.Resources.EBR_Data_Save_Duplicates;

          string sCallerAddress = oCallerCell.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1];

          ExcelRangeHelper oRangeHelped = new ExcelRangeHelper();
          oRangeHelped.AddRange(oCallerCell.Row, oCallerCell.Column);
          // Only the first recorded position of the earlier entry is used; a SaveData entry holds
          // one position.
          NeonFormulaData.Location oExistingLocation = oExisting.GetLocations().First();
          oRangeHelped.AddRange(oExistingLocation.Row, oExistingLocation.Column);

          Excel.Range oEntireRange = oRangeHelped.GetEntireRange(oCallerCell.Parent);
          if(oEntireRange.NotNull())
          {
            sCallerAddress = oEntireRange.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1];
          }

          // A pending error stops Execute before the server call, and ResetMode later selects the
          // cells and shows the message.
          m_oError.Set(sErrorMessage, sCallerAddress);
        }
      }
    }

    //----------------------------------------------------------------------------
    private static bool CheckIfCallerFromActiveSheet(Excel.Range oCallerCell)
    {
      // Compares names only, first the sheet name and then the workbook name, and returns true
      // when both match the active sheet. A null caller never counts as being on the active sheet.
      if (oCallerCell == null)
      {
        return false;
      }

      Excel.Worksheet oCallerSheet = oCallerCell.Parent as Excel.Worksheet;
      Excel.Worksheet oActiveSheet = NeonGlobals.excelApplication.ActiveSheet as Excel.Worksheet;
      bool bCallerFromActiveWorkbook = (oCallerSheet.Name != oActiveSheet.Name) ||
                                       (oCallerSheet.Parent.Name != oActiveSheet.Parent.Name);
      if (!bCallerFromActiveWorkbook)
      {
        return true;
      }

      return false;
    }

    //----------------------------------------------------------------------------
    private static void SetSaveDataStatus(Excel.Range oDataCell, string sStatus)
    {
      // The status is shown as a cell note. A blank status removes any note; any other status is
      // formatted into the save popup text and set as the note.
      if(string.IsNullOrWhiteSpace(sStatus) == true)
      {
        if(oDataCell.Comment != null)
        {
          oDataCell.ClearComments();
        }
      }
      else
      {
        RangeProcessorExcel.SetRangeComment(oDataCell, string.Format(Properties.Resources.NeonExcelFormulas_SaveData_Popup, sStatus), true);
      }
    }

    //----------------------------------------------------------------------------
    private static double? Convert2Double(object oSetData)
    {
      double? fSaveData = null;
      if (!oSetData.IsNull())
      {
        try
        {
          if (oSetData is Excel.Range)
          {
            var oFormulaValue = (oSetData as Excel.Range);

            if (!oFormulaValue.IsNull())
            {
              fSaveData = Convert.ToDouble(oFormulaValue.Value2);
            }
          }
          else if (!((oSetData is string) && (string)oSetData == ""))
          {
            return Convert.ToDouble(oSetData);
          }
        }
        catch (Exception ex)
        {
          Logger.Log(ex, LogLevel.Error);
        }
      }

      return fSaveData;
    }

    //----------------------------------------------------------------------------
    public static NeonFormulaData LocateData(Excel.Range oCallerCell, UiDataPoint oNeonFormula)
    {
      // Starts from a not-in-cache result, but TryGetValue sets this variable to null on a miss.
      // The miss path below therefore ends with a fresh default instead of returning this
      // variable.
      NeonFormulaData oFormulaData = new NeonFormulaData();
      // Reads the storage of the formula's own sheet, which may be any open sheet.
      NeonFormulasData mapLocateValue = NeonFormulasData.GetDataStorage(oCallerCell.Parent);
      if (mapLocateValue.NotNull())
      {

        if (mapLocateValue.TryGetValue(oNeonFormula, out oFormulaData))
        {
          return oFormulaData;
        }
      }

      // Fallback for a formula whose text changed since the last query: its entry is found by the
      // cell it was last shown in and moved to the new key.
      if (mapLocateValue.NotNull() || m_mapResponseData.NotNull())
      {
        if (CheckIfCallerFromActiveSheet(oCallerCell) == true)
        {
          if (m_mapResponseData.IsNull())
          {
            // Outside Execute m_mapResponseData is null, so the sheet's cached storage is adopted,
            // and re-keying then edits that cached instance directly.
            m_mapResponseData = mapLocateValue;
          }

          //find entry from CACHE
          int iCallerRow = oCallerCell.Row;
          int iCallerColumn = oCallerCell.Column;

          //match POV cells with data cells in cache
          System.Collections.Generic.KeyValuePair<UiDataPoint, NeonFormulaData> oOrigRequest = m_mapResponseData.FirstOrDefault(x => x.Value.GetLocations().Exists(oLocation =>  oLocation.Row == iCallerRow && oLocation.Column == iCallerColumn ));

          if (oOrigRequest.NotNull() && oOrigRequest.Key.NotNull())
          {
            UiDataPoint oOrigKey = oOrigRequest.Key;
            // Flags the map so that Execute saves it again after the Get pass and the new key is
            // persisted.
            m_mapResponseData.m_bMetadataChanged = true;

            
            //update CACHE with new location
            NeonFormulaData oData = m_mapResponseData[oOrigKey];
            // Removed before adding, so the value is not kept under both keys; if the new key
            // already exists, its value is overwritten.
            m_mapResponseData.Remove(oOrigKey);
            m_mapResponseData[oNeonFormula] = oData;
            return oData;
          }
        }
      }

      // Neither the stored map nor a cached position matched, so the formula's own default is
      // shown.
      return oNeonFormula.GetDefaultValue();
    }

    //----------------------------------------------------------------------------
    public static void Refresh()
    {
      // Runs a full query cycle for the active sheet inside a LoggerMetric whose message names the
      // sheet and the workbook.
      Excel.Workbook oWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;
      Excel.Worksheet oSheet = NeonGlobals.excelApplication.ActiveSheet;
      using (LoggerMetric oLogMetric = new LoggerMetric( "Data refresh for EBR sheet " + oSheet.Name + " in EBR workbook " + oWorkbook.Name + " completed successfully",
                                                         NorvoNor.LogLevel.Debug ))
      {
        Execute(Mode.QueryData);
      }
    }
    //----------------------------------------------------------------------------
    public void BlankOutData()
    {
      // Empties the active sheet's stored results and recalculates in Get mode, so each formula
      // falls back to its default or not-in-cache display.
      Excel.Worksheet oSheet = NeonGlobals.excelApplication.ActiveSheet;
      NeonFormulasData mapCache = NeonFormulasData.GetDataStorage(oSheet);
      if (mapCache.NotNull())
      {
        //this will get rid of stale metadata in the sheet
        mapCache.Clear();
        mapCache.SaveToSheet(oSheet);
      }

      ForceSheetCalc( oSheet, Mode.Get );
    }
    //----------------------------------------------------------------------------
    public static void BlankOutData(Excel.Workbook oWorkbook)
    {
      try 
      {
        // Each sheet's storage is emptied and the sheet is recalculated in Protect mode, so
        // formulas show placeholders rather than cached values. ResetMode in the finally block
        // puts the mode back to Get even if a sheet fails.
        foreach(Excel.Worksheet oSheet in oWorkbook.Worksheets)
        {
          NeonFormulasData.BlankOut(oSheet);
          ForceSheetCalc(oSheet, Mode.Protect);
        }
      }
      finally 
      {
        ResetMode();
      }
    }
    //----------------------------------------------------------------------------
    public static void ReplaceEBRWithValues(Excel.Workbook oWorkbook)
    {
      try
      {
        foreach(Excel.Worksheet oSheet in oWorkbook.Worksheets)
        {
          // A fresh map for each sheet, because the grouped positions belong to one sheet only.
          m_mapValues2Locations = new Dictionary<object, ExcelRangeHelper>();

          // Both the workbook and the sheet are activated because the Locate pass records only
          // cells on the active sheet.
          oWorkbook.Activate();
          oSheet.Activate();

          //fetch the values...
          ForceSheetCalc(oSheet, Mode.Locate);

          // Starts at -1 so the first pre-increment gives 0. Progress is reported at the first
          // cell and then at every 1000th cell of the sheet.
          int iProcessedCellsCount = -1;
          foreach(var locator in m_mapValues2Locations)
          {
            if(!(locator.Key == null || locator.Value == null))
            {
              Excel.Range oRange = locator.Value.GetEntireRange(oSheet);
              if(!(oRange == null))
              {
                object oNewValue = locator.Key;
                foreach(Excel.Range oCell in oRange.Cells)
                {
                  if((++iProcessedCellsCount) % 1000 == 0)
                  {
                    ProgressScope.UpdateSummary(string.Format(Properties.Resources.ProgressSummary_ReplaceEBRWithValues_CellCount, oSheet.Name, iProcessedCellsCount));
                  }

                  string sNewValue = oNewValue.ToString();
                  // Text values get a leading apostrophe so Excel stores them as literal text
                  // instead of parsing them.
                  string sReplacementFormula =  "'" + sNewValue;

                  //!!!!!!!!!!!!!  the design thought here is to convert the datatype to string  !!!!!!!!!!!!!

                  if(oNewValue.GetType() != typeof(string))
                  {
                    // Non-text values are merged into the cell's existing formula by the range
                    // processor. If it reports no replacement, the plain value text is written
                    // instead.
                    bool bFormulaReplaced = false;
                    sReplacementFormula = ZenroRa.RangeProcessor.RangeProcessorExcel.MergeExcelFormulaWithNeonFormula(oCell.Formula, sNewValue, out bFormulaReplaced);
                    if(!bFormulaReplaced)
                    {
                      sReplacementFormula = sNewValue;
                    }
                  }

                  oCell.Formula = sReplacementFormula;
                  // Any data validation on the cell is removed together with its formula.
                  oCell.Validation.Delete();
                }
              }
            }
          } //for

          //finally, delete the storage
          NeonFormulasData.Delete(oSheet);
        } //for
        
        //clean up document storage after
        NorvoNor.Helpers.Document2ContentBinding.DeleteBinding<NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent>(oWorkbook);
      }
      finally 
      {
        // Restores Get mode and reports any pending error even when a sheet fails part way.
        ResetMode();
      }
    }
    //----------------------------------------------------------------------------
    private static void Execute(Mode eOp)
    {
      // The interrupt key and the interactive flag are captured so the finally block can restore
      // them on every exit path, including the early return when reporting is disabled.
      Excel.XlCalculationInterruptKey eOrigValue = NeonGlobals.excelApplication.CalculationInterruptKey;
      bool bIsInteractive = false;

      try
      {
        if (NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Disabled)
        {
          return;
        }

        //allow for interruptions...
        NeonGlobals.excelApplication.CalculationInterruptKey = Excel.XlCalculationInterruptKey.xlNoKey;

        if ( NeonGlobals.excelApplication.Interactive == true )
        {
          bIsInteractive = true;
          // User input is blocked during the recalcs and server calls; the flag is restored only
          // if it was on at the start.
          NeonGlobals.excelApplication.Interactive = false;
        }

        // Clears state from any earlier run: the error, the operation that the Get pass uses to
        // pick the status text, and the request map that the first recalc fills.
        m_oError.Reset();
        m_eCurrentOpMode = eOp;
        m_mapRequestData.Clear();

        Excel.Worksheet oSheet = NeonGlobals.excelApplication.ActiveSheet;
        NeonFormulasData mapCache = NeonFormulasData.GetDataStorage( oSheet );
        if ( mapCache.NotNull() )
        {
          // Carries the options saved with the last response, such as substitution variable
          // values, into this request.
          m_mapRequestData.m_mapOptions = mapCache.m_mapOptions;
        }

        //step 1: calc all formulas in the sheet (prepares data to be queried...)
        ForceSheetCalc(oSheet, m_eCurrentOpMode);

        // A duplicate found during a SaveData pass sets the error, which skips the server call and
        // the later passes.
        if ( m_oError.IsSet() == false )
        {
          //step 3: ask the server for data ...
          QueryServerData(oSheet);
          // A new helper is created before the Get pass so LocateComment can collect the wrap-text
          // commentary cells that FormatManagementCommentary formats afterwards. QueryServerData
          // must run before this pass because it reads m_eMode, which the Get recalc changes.
          m_oDynCommentaryCells = new ExcelRangeHelper();
          //step 4: force re-calc of NEON formulas to fetch values from cache ...
          ForceSheetCalc(oSheet, Mode.Get);

          //step 5: if we have a new data, store this info in the spreasheet ..
          if (m_mapResponseData.m_bMetadataChanged == true)
          {
            // QueryServerData already saved the response; this second save only persists keys that
            // LocateData moved during the Get pass.
            m_mapResponseData.SaveToSheet(oSheet);
          }
          FormatManagementCommentary();
          //step 6: if there is no data in the response, just delete the NEON data ...
          if (m_mapResponseData.Count == 0)
          {
            // With no entries, the storage is removed entirely and the sheet context is restored.
            NeonFormulasData.Delete(oSheet);
            Ribbon.ActivateSheetAndRestoreContext(oSheet);
          }
        }
      }
      finally 
      {
        // Restores the interrupt key and the interactive flag on every exit path; ResetMode then
        // shows any pending error.
        NeonGlobals.excelApplication.CalculationInterruptKey = eOrigValue;

        if ( bIsInteractive == true )
        {
          NeonGlobals.excelApplication.Interactive = true;
        }

        ResetMode();
      }
    }

    //----------------------------------------------------------------------------
    private static void FormatManagementCommentary()
    {
      try
      {
        // Formats the cells collected during the last Get pass; a null helper means no run has
        // collected any yet. Failures are only logged, so they do not abort the refresh.
        if ( m_oDynCommentaryCells.NotNull() )
        {
          ProgressScope.UpdateSummary( "Processing Dynamic Commentary" );
          Excel.Range oCommentCells = m_oDynCommentaryCells.GetEntireRange( NeonGlobals.excelApplication.ActiveSheet );
          if ( oCommentCells.NotNull() )
          {
            ZenroRa.UI.Comments.CEHelper.FormatRange( oCommentCells, true, true );
          }
        }
      }
      catch ( Exception ex )
      {
        Logger.Log( ex );
      }
    }
    //----------------------------------------------------------------------------
    private static void ResetMode()
    {
      // Both modes return to Get so ordinary recalcs read the stored results. Clearing
      // m_mapResponseData makes later LocateData calls adopt the sheet's cached storage instead.
      m_eMode = Mode.Get;
      m_eCurrentOpMode = Mode.Get;
      m_mapResponseData = null;
      m_oError.Display();
    }
    //----------------------------------------------------------------------------
    private static void UpdateProgress(Mode eOp, Excel.Worksheet oSheet)
    {
      string sOp = "";

      // CalcComment has no case here, so its summary shows an empty operation text followed by the
      // sheet name.
      switch (eOp)
      {
        case Mode.Protect:
          {
            sOp = Properties.Resources.Progress_Summary_Report_Upload_BlankingOutData;
            break;
          }

        case Mode.Get:
          {
            sOp = Properties.Resources.Progress_Summary_EBR_Refresh_Step_Mode_Get;
            break;
          }

        case Mode.QueryData:
          {
            sOp = Properties.Resources.Progress_Summary_EBR_Refresh_Step_Mode_Query;
            break;
          }

        case Mode.SaveData:
          {
            sOp = Properties.Resources.Progress_Summary_EBR_Refresh_Step_Mode_Save;
            break;
          }

        case Mode.Locate:
          {
            sOp = Properties.Resources.Progress_Summary_EBR_Refresh_Step_Mode_Locate;
            break;
          }
      }

      ProgressScope.UpdateSummary(string.Format("{0} - {1}", sOp, oSheet.Name));
    }

    //----------------------------------------------------------------------------
    public static void SaveData()
    {
      // Saving needs formula-based save to be enabled, on top of the reporting check that Execute
      // makes itself.
      if(NeonGlobals.IsExcelFormulaBasedSaveEnabled() == false)
      {
        return;
      }

      Execute(Mode.SaveData);
    }

    //----------------------------------------------------------------------------
    public static void ForceSheetCalc(Excel.Worksheet oSheet, Mode eMode)
    {
      // m_eMode is set before recalculating so every formula call in this recalc sees it. It is
      // not reset here; callers do that through ResetMode or by running a following pass.
      UpdateProgress(eMode, oSheet);

      m_eMode = eMode;
      Excel.XlCalculation eOrigValue = oSheet.Application.Calculation;

      try
      {
        // Toggling EnableCalculation off and on while calculation is automatic makes Excel
        // recalculate the sheet's formulas. The application's calculation setting is restored in
        // the finally block.
        oSheet.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
        oSheet.EnableCalculation = false;
        oSheet.EnableCalculation = true;
      }
      finally 
      {
        oSheet.Application.Calculation = eOrigValue;
      }
    }

    /// <summary>
    /// The operation Execute is running, kept through its Get pass so GetData can show the server
    /// status during a save instead of the not-saved note.
    /// </summary>
    private static Mode m_eCurrentOpMode = Mode.Get;
    /// <summary>
    /// Decides what formula callbacks do at this moment; ForceSheetCalc changes it and ResetMode
    /// sets it back to Get.
    /// </summary>
    private static Mode m_eMode = Mode.Get;
    /// <summary>
    /// Collects the formulas seen in a QueryData or SaveData pass with their cell positions;
    /// QueryServerData sends it and then clears it.
    /// </summary>
    private static NeonFormulasData m_mapRequestData = new NeonFormulasData();
    /// <summary>
    /// Result of the last query. QueryServerData replaces it, ResetMode sets it to null, and
    /// LocateData adopts the sheet's stored map into it when it is null.
    /// </summary>
    static NeonFormulasData m_mapResponseData = new NeonFormulasData();
    /// <summary>
    /// Holds at most one pending error, which ResetMode shows and clears.
    /// </summary>
    private static ExecutionError m_oError = new ExecutionError();
    // Cells of each distinct value found by a Locate pass, keyed by that value.
    private static Dictionary<object, ExcelRangeHelper> m_mapValues2Locations = null;
    // Wrapped-text commentary cells met during the Get pass of the last Execute.
    private static ExcelRangeHelper m_oDynCommentaryCells = null;

    //new decorated data structures...
    //----------------------------------------------------------------------------
    private static void QueryServerData( Excel.Worksheet oSheet )
    {
      // Returns without touching any map when a duplicate-save error is pending.
      if ( m_oError.IsSet() == true )
      {
        return;
      }

      if ( m_mapRequestData.IsNull() )
      {
        throw new Exception( "QueryServerData() - m_mapRequestCache is NULL" );
      }
      // Chart POV data points are normalized by a round trip through their formula text. Any that
      // are not already requested are added with not-in-cache data, so they are fetched along with
      // the sheet's formulas.
      List<NorvoNor.UiApi.UiDataPoint> apiPOVList = NorvoNor.ChartDataPOV.GetChartDataPOV();
      if (apiPOVList.NotNull())
      {
        foreach(NorvoNor.UiApi.UiDataPoint item in apiPOVList) {
          UiDataPoint oDataPoint = UiDataPoint.FromNeonFormula(item.ToNeonFormula(true));  
          if (!m_mapRequestData.ContainsKey(oDataPoint))
          {
              m_mapRequestData.Add(oDataPoint, new NeonFormulaData());
            
          }
        }

      }

      // Positions and request elements are built in the same key order. After the reply, the
      // element at index i gets the positions list at index i, so the response has to keep the
      // request's order and count.
      List<List<NeonFormulaData.Location>> listAllLocations = new List<List<NeonFormulaData.Location>>();
      List<NeonFormulaServerData> listServerData = new List<NeonFormulaServerData>();
      foreach (UiDataPoint key in m_mapRequestData.Keys)
      {
        NeonFormulaData neonFormulaData = m_mapRequestData[key];

        listAllLocations.Add(neonFormulaData.GetLocations());
        NeonFormulaServerData browseData = new NeonFormulaServerData(key, neonFormulaData);
        
        listServerData.Add(browseData);
      }
      
      // Options are cloned so that request-only keys added here do not change the stored map's
      // options.
      Dictionary<string, object> mapOptions = new Dictionary<string, object>();
      if ( m_mapRequestData.NotNull() && m_mapRequestData.m_mapOptions.NotNull() )
      {
        mapOptions = m_mapRequestData.m_mapOptions.Clone();
      }

      // Each substitution variable with a value set overwrites the current value of every stored
      // instance sharing its model, dimension and variable name. Stored instances with no matching
      // variable keep their values.
      List<SubVarRunInfo> listSubVars = NorvoNor.ChartDataPOV.GetChartDataSubVars();
      if ( listSubVars.NotNull() && listSubVars.Count > 0 )
      {
        List<SubVarRunInfo> listSubVarsOptions = null;
        if(mapOptions.ContainsKey(SubVarRun.GetOptionsKey()))
        {
          listSubVarsOptions = ( (dynamic)mapOptions[SubVarRun.GetOptionsKey()] )
            .ToObject<List<SubVarRunInfo>>();
        }
        if(listSubVarsOptions.IsNull())
        {
          listSubVarsOptions = new List<SubVarRunInfo>();
        }

        foreach ( SubVarRunInfo oSubVar in listSubVars )
        {
          if ( oSubVar.IsDefaultValue( ) == false )
          {
            //use each sub var with a set value as a template - update only the applicable instances in the 
            //list of returned Sub Vars
            foreach ( SubVarRunInfo oExpandedSubVarInstance in listSubVarsOptions.Where( ( oExistingSubVar) =>
            {
              if ( oExistingSubVar.model == oSubVar.model
                && oExistingSubVar.dimension == oSubVar.dimension
                && oExistingSubVar.variable == oSubVar.variable )
              {
                return true;
              }
              return false;
            } ).ToList() )
            {
              oExpandedSubVarInstance.SetCurrentValue( oSubVar.GetCurrentValue( ) );
            }
          }
        }

        // Written back as a JArray, the same JSON shape the server returns for this key.
        mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(listSubVarsOptions);
      }

      //obtain data from NEON reporting server
      switch(m_eMode)
      {
        case Mode.QueryData:
          // Data queries go through the async chunked path, with retries and a synchronous
          // fallback.
          QueryData(QueryDataModes.AsyncInChunks, ref listServerData, ref mapOptions);
          break;
          
        case Mode.SaveData:
          {
            //only send the file name for a save command
            mapOptions["WorkbookName"] = NeonGlobals.excelApplication.ActiveWorkbook.Name;
            mapOptions["WorksheetName"] = NeonGlobals.excelApplication.ActiveSheet.Name;
            // A new request id is made for each save call; the save goes out as a single request
            // without chunking.
            mapOptions["RequestId"] = Guid.NewGuid().ToString();
            NeonFormulasServerDataWithOptions oFormulasServerData = new NeonFormulasServerDataWithOptions();
            oFormulasServerData.values = listServerData;
            oFormulasServerData.options = mapOptions;
            oFormulasServerData = ApiHelper.Execute<NeonFormulasServerDataWithOptions>(NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/setFormulaValues", "POST", NorvoNor.NeonGlobals.authToken, oFormulasServerData, false);
            // The server's reply replaces both the element list and the options.
            listServerData = oFormulasServerData.values;
            mapOptions = oFormulasServerData.options;
            }
            break;
            
          default:
            // Only QueryData and SaveData reach here, because Execute's first pass set m_eMode to
            // its operation.
            throw new Exception("QueryServerData() - unknown mode...");
        }

        // Comment formulas are copied before Clear, which also empties the request map's comment
        // list and options.
        List<Tuple<CommentExtractionFormula, CommentExtractionData>> listComments = m_mapRequestData.GetCommentsData().Clone();
        m_mapRequestData.Clear();

        //process response ...
        m_mapResponseData = new NeonFormulasData();
        
        // Starts at -1 so the pre-increment indexes from 0. Response elements beyond the number of
        // request position lists get no positions.
        int iLocationIndex = -1;
        foreach (NeonFormulaServerData keyValue in listServerData)
        {
          NeonFormulaData neonFormulaData = keyValue.value;

          if (listAllLocations.Count > (++iLocationIndex))
          {
            neonFormulaData.SetLocations(listAllLocations[iLocationIndex]);
          }

          // Keyed by the cell as returned by the server; a key returned twice keeps the later
          // element.
          m_mapResponseData[keyValue.cell] = neonFormulaData;
        }

        m_mapResponseData.m_mapOptions = mapOptions;

        // Commentary is requested only for data queries, and only when the server enabled comments
        // in its options.
        if ( m_eMode == Mode.QueryData && mapOptions.GetOption<bool>( "enableComments", false ) )
        {
          QueryComments( QueryDataModes.AsyncInChunks, ref listComments, m_mapResponseData );
        }

        // Saving gives the map a new id and puts it in the loaded-data cache, so the following Get
        // pass reads this same instance.
        m_mapResponseData.SaveToSheet(oSheet);
      
    }

    //----------------------------------------------------------------------------
    static bool QueryCommentsEx(QueryDataModes eMode, ref List<Tuple<CommentExtractionFormula, CommentExtractionData>> listComments, NeonFormulasData m_mapResponseData)
    {
      ProgressScope.UpdateSummary("Getting Dynamic Commentary");
      // Start <Performance>
      // Overflow check to see if number of rows in the sheet exceeds limits provided by server
      List<Tuple<CommentExtractionFormula, CommentExtractionData>> listCommentsCopy = listComments; //copy to use with Dyn Commentary display
      // A server-provided cap on how many comment formulas are queried, where 0 means no limit.
      // Example: a cap of 50 with 80 formulas queries the first 50; the other 30 get empty
      // commentary in the final loop.
      long maxchars = 0;

      if (m_mapResponseData.NotNull() && m_mapResponseData.m_mapOptions.NotNull())
      {
        maxchars = m_mapResponseData.m_mapOptions.GetOption("DynamicCommentaryCellCount", maxchars);

        if ( maxchars != 0 && maxchars < listComments.Count )
        {
          // Reassigning the ref parameter also shortens the caller's list, so a retry starts from
          // the truncated list. listCommentsCopy still holds every entry.
          listComments = listComments.GetRange( 0, Convert.ToInt32( maxchars ) );  
        }
      }
      // End <Performance> 

      List<CommentExtractionServerData> listServerData = new List<CommentExtractionServerData>();
      UpdateQueryCommentsProgress(0);
      switch ( eMode )
      {
        case QueryDataModes.SyncInChunks:
        {
          int iDataPointstotal = listComments.Count;
          int iChunkSize;
          int iChunks;
          // Synchronous chunking with the non-async sizes from CalcChunkSize.
          CalcChunkSize(iDataPointstotal, false, out iChunkSize, out iChunks);

          //compose 3 types of request structures
          for( int iChunk = 0; iChunk < iChunks; ++iChunk )
          {
            List<CommentExtractionServerData> oQuery;
            if ( false == ComposeQueryCommentsChunk( iChunk, iChunkSize, iDataPointstotal, listComments, m_mapResponseData, out oQuery ) )
            {
              // ComposeQueryCommentsChunk returns false only for a chunk that starts past the end
              // of the list.
              continue;
            }

            List<CommentExtractionServerData> oChunkData = new List<CommentExtractionServerData>();
            try
            {
              if ( oQuery.Count > 0 )
              {
                oChunkData = ApiHelper.Execute<List<CommentExtractionServerData>>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaManagementCommentary", "POST", NorvoNor.NeonGlobals.authToken, oQuery, false );
              }
            }
            catch ( Exception )
            {
              //Display Placeholder Dynamic Commentary
              foreach ( CommentExtractionServerData item in oQuery )
              {
                // On any failure, the chunk's own request objects become its result, each carrying
                // placeholder text that lists its comment thread ids.
                item.extractedCommentary = new List<string>();
                item.extractedCommentary.Add( "Dynamic Commentary for " + Environment.NewLine + "comment threads " + string.Join( ", ", item.commentIds ) );
              }
              oChunkData = oQuery;
            }

            //if we made it till here, we can process the response
            listServerData.AddRange( oChunkData );

            //update progress
            int iPercent = (iChunks == 0) ? 100 : ((iChunk * 100) / iChunks);
            // The percentage is taken before the chunk counter advances, so with 4 chunks the
            // reports are 0, 25, 50 and 75.
            UpdateQueryCommentsProgress( iPercent );
          }

          break;
        }

        case QueryDataModes.AsyncInChunks:
        {
          int iChunksCompleted = 0;
          int iDataPointstotal = listComments.Count;
          int iChunkSize;
          int iChunks;
          CalcChunkSize(iDataPointstotal, true, out iChunkSize, out iChunks);

          // Runs on worker threads as each request finishes, and Interlocked.Increment keeps the
          // shared counter correct. Example: 3 of 8 chunks done gives 37 percent by integer
          // division.
          System.Action oOnTaskCompleted = () =>
          {
            int iChunksCompletedCount = Interlocked.Increment(ref iChunksCompleted);

            UpdateQueryCommentsProgress( (iChunks == 0) ? 100 : ( (iChunksCompletedCount * 100) / iChunks ) );
          };

          ListAsyncState<List<CommentExtractionServerData>> oState = new ListAsyncState<List<CommentExtractionServerData>>();

          //compose multiple async request structures
          for ( int iChunk = 0; iChunk < iChunks; ++iChunk )
          {
            List<CommentExtractionServerData> oQuery;
            // A chunk whose formulas have no comment ids sends nothing, so no task or state entry
            // is created for it.
            if ( false == ComposeQueryCommentsChunk( iChunk, iChunkSize, iDataPointstotal, listComments, m_mapResponseData, out oQuery ) || oQuery.Count <= 0 )
            {
              continue;
            }

            AsyncState<List<CommentExtractionServerData>> oChunk = new AsyncState<List<CommentExtractionServerData>>();
            ApiHelper.ExecuteAsync<List<CommentExtractionServerData>>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaManagementCommentary", "POST", NorvoNor.NeonGlobals.authToken, oQuery, oChunk, oState.CT, oOnTaskCompleted );
            oState.Add( oChunk );
          }

          try
          {
            // Registers the cancellation state with the progress scope, then blocks until every
            // chunk task has ended.
            ProgressScope.SetCT( oState );
            Task.WaitAll( oState.GetTasks().ToArray() );
          }
          catch ( Exception ex )
          {
            Exception oBaseEx = ex.GetBaseException();

            if ( oBaseEx is AggregateException )
            {
              oBaseEx = ( oBaseEx as AggregateException ).Flatten().InnerExceptions[0];
            }

            // A transport failure returns false, so QueryComments retries the whole async query
            // and, after its last attempt, falls back to synchronous chunks.
            if ( ServerConnectivity.IsConnectionTransportException( oBaseEx ) == true )
            {
              return false;
            }
            else if ( oBaseEx is TaskCanceledException )
            {
              // Cancellation becomes an exception with an empty message. It propagates out of
              // Execute once that method's finally block has restored its settings.
              throw new Exception( "" );
            }
            else 
            {
              // Other failures are shown to the user. First, the connectivity helper parses any
              // server response and resets the connection state when it asks for that. Processing
              // then continues with the chunks that did finish.
              string details = oBaseEx.Message;

              WebException oWebEx = oBaseEx as WebException;
              if ( oWebEx.NotNull() )
              {
                if ( oWebEx.Response != null )
                {
                  bool boolValue = false;
                  bool reestablishConnection = false;
                  string errorMessage = "";
                  ServerConnectivity.ParseWebException( oWebEx, ref details, ref errorMessage, ref boolValue, ref reestablishConnection );
                  if ( boolValue )
                  {
                    ServerConnectivity.ResetConnectionState( true );
                  }
                }
              }

              //non-connection type exception ..
              UserNotification.ShowMessage( details, null, true );
            }
          }

          ProgressScope.UpdateSummary("Processing Received Dynamic Commentary");

          //deal with requests processed out of their original order because they were async and processed across multiple threads , 
          //but always maintain it inside as single webrequest so that same request isnt processed multiple times on other nodes if more than one
          for ( int iChunk = 0; iChunk < ( (List<AsyncState<List<CommentExtractionServerData>>>) oState ).Count; ++iChunk ) //code analysis fix
          {
            AsyncState<List<CommentExtractionServerData>> oChunk = ( (List<AsyncState<List<CommentExtractionServerData>>>) oState )[iChunk];

            // Results are taken from completed, non-cancelled chunks in their original order.
            // Failed chunks add nothing, so their formulas end up with empty commentary.
            if ( !oChunk.Cancelled && oChunk.Task.Status == TaskStatus.RanToCompletion )
            {
              //if we made it till here, we can process the response
              listServerData.AddRange( oChunk.Task.Result );
            }
          }

          break;
        }

        case QueryDataModes.SyncAllAtOnce:
        {
          List<CommentExtractionServerData> listQueryServerData = new List<CommentExtractionServerData>();
          NeonFormulasData oCacheData = NeonFormulasData.GetDataStorage( NeonGlobals.excelApplication.ActiveSheet );
          // Builds one request per comment formula from the comment ids of the data points it
          // references, and sends all of them in a single call.
          for ( int i = 0; i < listComments.Count; i++ )
          {
            CommentExtractionFormula oCommentFormula = listComments.ElementAt( i ).Item1;
            Tuple<CommentExtractionFormula, CommentExtractionData> item = oCacheData?.GetCommentsData().Find( ( oItem ) => { return oItem.Item1.Compare( oCommentFormula ); } );

            CommentExtractionServerData oQuery = new CommentExtractionServerData();
            oQuery.id = oCommentFormula.Id;
            oQuery.lineBreaks = oCommentFormula.lineBreaks;
            oQuery.displayUserAndDate = oCommentFormula.displayUserAndDate;
            oQuery.highlightedCommentsOnly = oCommentFormula.highlightedCommentsOnly;
            foreach ( Tuple<UiDataPoint, Excel.Range> commentrefitem in oCommentFormula.GetRefFormulas() )
            {
              NeonFormulaData oNFData = new NeonFormulaData();
              if ( m_mapResponseData.TryGetValue( commentrefitem.Item1, out oNFData ) )
              {
                string commentid = oNFData.GetComments().GetOption<string>( "id", "" );
                if ( !string.IsNullOrWhiteSpace( commentid ) )
                {
                  oQuery.commentIds.Add( commentid );
                }
              }
            }

            if ( oQuery.commentIds.Count > 0 )
            {
              listQueryServerData.Add( oQuery );
            }
          }
          try
          {
            if ( listQueryServerData.Count > 0 )
            {
              listQueryServerData = ApiHelper.Execute<List<CommentExtractionServerData>>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaManagementCommentary", "POST", NorvoNor.NeonGlobals.authToken, listQueryServerData, false );
            }
            listServerData = listQueryServerData;
          }
          catch(Exception)
          {
            // Same placeholder fallback as in the chunked path.
            foreach ( CommentExtractionServerData data in listQueryServerData )
            {
              data.extractedCommentary = new List<string>();
              data.extractedCommentary.Add( "Dynamic Commentary for " + Environment.NewLine + "comment threads " + string.Join( ", ", data.commentIds ) );
            }
            listServerData = listQueryServerData;
          }
          break;
        }

      }
      // inefficient as List is an array underneath - not a big deal as its a very small list typically (<10 objects)      
      foreach ( Tuple<CommentExtractionFormula, CommentExtractionData> oCommentExtractionTuple in listCommentsCopy )
      {
        CommentExtractionFormula oCommentFormula = oCommentExtractionTuple.Item1;
        // Results are matched by formula id against the full, untruncated list. Formulas with no
        // result get no comment ids and a single empty line of commentary.
        CommentExtractionServerData oExtractionData = listServerData.Find( ( oItem ) => { return oItem.id == oCommentFormula.Id; } );

        if ( oExtractionData.NotNull() )
        {
          oCommentExtractionTuple.Item1.SetCommentIds( oExtractionData.commentIds );
          oCommentExtractionTuple.Item2.SetExtractedCommentary( oExtractionData.extractedCommentary );
        }
        else
        {
          oCommentExtractionTuple.Item1.SetCommentIds( new List<string>() );
          oCommentExtractionTuple.Item2.SetExtractedCommentary( new List<string>() { "" } );
        }
      }

      // The response map now owns the list, so the SaveToSheet that follows stores the commentary
      // along with the values.
      m_mapResponseData.SetCommentsData( listCommentsCopy ); 

      if (maxchars != 0 && maxchars < listCommentsCopy.Count)
      {
        // Shown after processing, so the capped results are already stored.
        UserNotification.ShowMessage(string.Format("You cannot view all comments as the number of comment cells in the Excel Sheet exceeds the maximum limit of {0}.", maxchars), null, false);
      }

      return true;
    }
    //----------------------------------------------------------------------------
    public static NorvoNor.UiApi.UiComment InsertComment( Newtonsoft.Json.Linq.JObject oPovDetails, List<NorvoNor.UI.Substitution_Variables.Run.SubVarRun.SubVarRunInfo> oSubVars, UiDataPoint oInsertRange, string sText )
    {
      // Sends one comment with its placeholders filled: the text, the workbook and sheet names
      // joined by a bar, the data point, the substitution variables and the POV details. On
      // failure the error is shown and null is returned.
      UiComment oCommentResponse = null;

      Excel.Workbook oActiveWorkbook = NeonGlobals.excelApplication.ActiveWorkbook;
      Excel.Worksheet oActiveWorksheet = oActiveWorkbook.ActiveSheet as Excel.Worksheet;

      Dictionary<string, object> oCommentsRequestData = new Dictionary<string, object>();
      oCommentsRequestData.Add( "{COMMENT}"
                              , sText
                              );
      oCommentsRequestData.Add( "{EBR_WORKBOOK_NAME}"
                              , oActiveWorkbook.Name + " | " + oActiveWorksheet.Name
                              );
      oCommentsRequestData.Add( "{DATA_POINT}"
                              , oInsertRange
                              );
      oCommentsRequestData.Add( "{SUB_VAR_INFO}"
                              , JArray.FromObject( oSubVars )
                              );
      oCommentsRequestData.Add( "{POV_DETAILS}"
                              , oPovDetails
                              );
      try
      {
        oCommentResponse = ApiHelper.Execute<NorvoNor.UiApi.UiComment>( NeonGlobals.serverUrl + "/api/ui/ebr/comments"
                                                                       , "POST"
                                                                       , NeonGlobals.authToken
                                                                       , oCommentsRequestData
                                                                       , false );
      }
      catch(Exception e)
      {
        UserNotification.ShowMessage( e );
      }

      return oCommentResponse;
    }

    //----------------------------------------------------------------------------
    public static object GetEBRdataHistory( UiDataPoint oDataPoint
                                          , JObject oPovDetails
                                          , List<NorvoNor.UI.Substitution_Variables.Run.SubVarRun.SubVarRunInfo> oSubVars
                                          , List<UiRange> formats)
    {
      // Posts one cell's data point, substitution variables, POV details and formats to the
      // history endpoint and returns the raw reply. Errors are logged and shown, and null is
      // returned.
      Dictionary<string, object> oCellRequestData = new Dictionary<string, object>();
      oCellRequestData.Add("{DATA_POINT}"
                              , oDataPoint
                              );
      oCellRequestData.Add("{SUB_VAR_INFO}"
                              , JArray.FromObject(oSubVars)
                              );
      oCellRequestData.Add("{POV_DETAILS}"
                              , oPovDetails
                              );
      oCellRequestData.Add("{FORMAT_DETAILS}"
                              , formats
                              );
      try
      {
        return ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/dataHistory/ebr/cellHistory"
                                                                       , "POST"
                                                                       , NeonGlobals.authToken
                                                                       , oCellRequestData
                                                                       , false);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        UserNotification.ShowMessage(e);
        return null;
      }

    }

    //----------------------------------------------------------------------------
    //----------------------------------------------------------------------------
    private static void QueryData(QueryDataModes eMode, ref List<NeonFormulaServerData> listServerData, ref Dictionary<string, object> mapOptions)
    {
      // Both synchronous modes use the chunked path.
      switch (eMode)
      {
        case QueryDataModes.SyncAllAtOnce:
        case QueryDataModes.SyncInChunks:
          QueryDataEx(QueryDataModes.SyncInChunks, ref listServerData, ref mapOptions);
          break;

        case QueryDataModes.AsyncInChunks:
          bool bCancelled = false;
          int count = 0;
          // count starts at 0, and the loop repeats while the attempt failed and count is at most
          // 3, so the async query runs up to four times before the synchronous fallback. A failed
          // attempt returns before clearing listServerData, so each retry sends the original
          // elements.
          do
          {
              // think about a cancellation reason - currently, all requests are canceled once a single one goes bad...
              ++count; //+retry count mechanism if needed in the future...
              bCancelled = !QueryDataEx(QueryDataModes.AsyncInChunks, ref listServerData, ref mapOptions);
          }while( bCancelled == true && count <= 3);

          if (bCancelled == true)
          {
            //fall back to sync operation
            QueryDataEx(QueryDataModes.SyncInChunks, ref listServerData, ref mapOptions);
          }
          break;
      }
    }

    //----------------------------------------------------------------------------
    static void QueryComments(QueryDataModes eMode, ref List<Tuple<CommentExtractionFormula, CommentExtractionData>> listComments, NeonFormulasData mapLocateValue)
    {
      // Nothing is requested when no comment formula was registered during the QueryData pass.
      if(listComments.IsNull() || listComments.Count == 0)
      {
        return;
      }

      switch(eMode)
      {
        case QueryDataModes.SyncAllAtOnce:
        case QueryDataModes.SyncInChunks:
          QueryCommentsEx( QueryDataModes.SyncInChunks, ref listComments, mapLocateValue );
          break;

        case QueryDataModes.AsyncInChunks:
          bool bCancelled = false;
          int count = 0;
          // Same retry scheme as QueryData: up to four async attempts, then one synchronous pass.
          do
          {
            // think about a cancellation reason - currently, all requests are canceled once a single one goes bad...
            ++count; //+retry count mechanism if needed in the future...
            bCancelled = !QueryCommentsEx( QueryDataModes.AsyncInChunks, ref listComments, mapLocateValue );
          } while ( bCancelled == true && count <= 3 );

          if ( bCancelled == true )
          {
            //fall back to sync operation
            QueryCommentsEx( QueryDataModes.SyncInChunks, ref listComments, mapLocateValue );
          }
          break;
      }
    }    

    //----------------------------------------------------------------------------
    private static bool QueryDataEx(QueryDataModes eMode, ref List<NeonFormulaServerData> listServerData, ref Dictionary<string, object> mapOptions)
    {
      UpdateQueryDataProgress(0);
      {
        switch (eMode)
        {
          case QueryDataModes.SyncInChunks:
            {
              List<int> listAddedPOVs;
              List<NeonFormulaServerData> listPOVs;
              List<NeonFormulaServerData> listMembersAndData;

              int iDataPointstotal;
              // All data points form the body that is sliced into chunks, and each POV entry
              // missing from a chunk is appended to it.
              SetupChunks(listServerData, out listAddedPOVs, out listPOVs, out listMembersAndData, out iDataPointstotal);

              int iChunkSize;
              int iChunks;
              CalcChunkSize(iDataPointstotal, false, out iChunkSize, out iChunks);

              //prepare the output data structures...
              List<NeonFormulaServerData> listNewServerData = new List<NeonFormulaServerData>();
              List<SubVarRunInfo> listSubVars = new List<SubVarRunInfo>();

              //compose multiple request structures
              for (int iChunk = 0; iChunk < iChunks; ++iChunk)
              {
                NeonFormulasServerDataWithOptions oQuery;
                // ComposeChunk returns false only when a chunk would start past the end, so
                // listAddedPOVs stays aligned with iChunk for every composed chunk.
                if (false == ComposeChunk(iChunk, iChunkSize, iDataPointstotal, listMembersAndData, listPOVs, listAddedPOVs, mapOptions, out oQuery))
                {
                  continue;
                }

                //obtain chunk data ...
                NeonFormulasServerDataWithOptions oChunkData =
                ApiHelper.Execute<NeonFormulasServerDataWithOptions>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaValues"
                                                                                                             , "POST"
                                                                                                             , NorvoNor.NeonGlobals.authToken
                                                                                                             , ""
                                                                                                             , oQuery
                                                                                                             , true
                                                                                                             , false
                                                                                                             , false
                                                                                                             );

                //if we made it till here, we can process the response
                ParseChunk(oChunkData, listNewServerData, listSubVars, listAddedPOVs[iChunk]);

                //update progress
                int iPercent = (iChunks == 0) ? 100 : ((iChunk * 100) / iChunks);
                UpdateQueryDataProgress(iPercent);

                // Read from each chunk's reply, so the setting from the last chunk is the one
                // kept.
                mapOptions["enableDataCellTracking"] = oChunkData.options.GetOption<bool>("enableDataCellTracking", false);
              }

              //have all new data in memory, so we can make local copy of changes now (to minimize the data loss in case something goes wrong)...
              listServerData = listNewServerData;
              // Assigned only after the loop, so if a chunk call throws, listServerData is left
              // unchanged.
              mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(listSubVars);
            }
            break;

          case QueryDataModes.AsyncInChunks:
            {
              int iChunksCompleted = 0;
              List<int> listAddedPOVs;
              List<NeonFormulaServerData> listPOVs;
              List<NeonFormulaServerData> listMembersAndData;
              int iDataPointstotal;
              SetupChunks(listServerData, out listAddedPOVs, out listPOVs, out listMembersAndData, out iDataPointstotal);

              int iChunkSize;
              int iChunks;
              CalcChunkSize(iDataPointstotal, true, out iChunkSize, out iChunks);
              
              // Progress callback run on its own thread by each finished request; the shared
              // counter is incremented atomically.
              System.Action oOnTaskCompleted = () =>
                {
                  int iChunksCompletedCount = Interlocked.Increment(ref iChunksCompleted);
                  UpdateQueryDataProgress((iChunks == 0) ? 100 : ((iChunksCompletedCount * 100) / iChunks));
                };
              // Every chunk's options carry the workbook name, the sheet name, a request id shared
              // by all chunks of this attempt, and the axis-query flag.
              mapOptions["WorkbookName"] = NeonGlobals.excelApplication.ActiveWorkbook.Name;
              mapOptions["WorksheetName"] = NeonGlobals.excelApplication.ActiveSheet.Name;
              mapOptions["RequestId"] = Guid.NewGuid().ToString();
              mapOptions["enableAxisQueryApiForEbr"] = NorvoNor.NeonGlobals.EnableAxisQueryApiForEbr;

              ListAsyncState<NeonFormulasServerDataWithOptions> oState = new ListAsyncState<NeonFormulasServerDataWithOptions>();

              //compose 3 types of request structures
              for (int iChunk = 0; iChunk < iChunks; ++iChunk)
              {
                NeonFormulasServerDataWithOptions oQuery;
                if (false == ComposeChunk(iChunk, iChunkSize, iDataPointstotal, listMembersAndData, listPOVs, listAddedPOVs, mapOptions, out oQuery))
                {
                  continue;
                }

                AsyncState<NeonFormulasServerDataWithOptions> oChunk = new AsyncState<NeonFormulasServerDataWithOptions>();
                ApiHelper.ExecuteAsync<NeonFormulasServerDataWithOptions>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaValues"
                                                                                                                  , "POST"
                                                                                                                  , NorvoNor.NeonGlobals.authToken
                                                                                                                  , oQuery
                                                                                                                  , oChunk
                                                                                                                  , oState.CT
                                                                                                                  , oOnTaskCompleted
                                                                                                                  );
                oState.Add(oChunk);
              }
              
              try
              {
                ProgressScope.SetCT( oState );
                Task.WaitAll(oState.GetTasks().ToArray());
              }
              catch (Exception ex)
              {
                Exception oBaseEx = ex.GetBaseException();

                if(oBaseEx is AggregateException)
                {
                  oBaseEx = (oBaseEx as AggregateException).Flatten().InnerExceptions[0];
                  Logger.Log(oBaseEx, LogLevel.Error);
                }

                // Transport failures, and replies that ask for a reconnect, return false before
                // listServerData is cleared, so QueryData can retry with the original request.
                if (ServerConnectivity.IsConnectionTransportException(oBaseEx) == true)
                {
                  return false;
                }
                else if (oBaseEx is TaskCanceledException)
                {
                  // Cancellation leaves the whole run through an exception with an empty message.
                  throw new Exception("");
                }
                else
                {
                  string details = oBaseEx.Message;

                  WebException oWebEx = oBaseEx as WebException;
                  if( oWebEx.NotNull())
                  {
                    if ( oWebEx.Response != null )
                    {
                      bool boolValue = false;
                      bool reestablishConnection = false;
                      string errorMessage = "";
                      ServerConnectivity.ParseWebException( oWebEx, ref details, ref errorMessage, ref boolValue, ref reestablishConnection );
                      if( boolValue )
                      {
                        ServerConnectivity.ResetConnectionState( true );
                      }
                      if (reestablishConnection == true)
                      {
                        return false;
                      }
                    }
                  }
                  
                  //non-connection type exception ..
                  UserNotification.ShowMessage( details, null, true );

                }
              }

              ProgressScope.UpdateSummary("Processing Received Data");
              //deal with requests processed out of their original order because they were async and processed across multiple threads , 
              //but always maintain it inside as single webrequest so that same request isnt processed multiple times on other nodes if more than one
              listServerData.Clear();
              // The options are rebuilt from the replies. Only enableComments, povDetails,
              // DynamicCommentaryCellCount and enableDataCellTracking are kept, each from the last
              // completed chunk, plus the merged substitution variables.
              mapOptions = new Dictionary<string, object>();
              List<SubVarRunInfo> listSubVars = new List<SubVarRunInfo>();
              for ( int iChunk = 0; iChunk < ((List<AsyncState<NeonFormulasServerDataWithOptions>>)oState).Count; ++iChunk) //code analysis fix
              {
                AsyncState<NeonFormulasServerDataWithOptions> oChunk = ((List<AsyncState<NeonFormulasServerDataWithOptions>>)oState)[iChunk]; //code analysis fix
                // Chunks are merged in request order; the data points of a failed chunk are
                // missing from the result.
                if (!oChunk.Cancelled && oChunk.Task.Status == TaskStatus.RanToCompletion)
                {
                  //if we made it till here, we can process the response
                  ParseChunk(oChunk.Task.Result, listServerData, listSubVars, listAddedPOVs[iChunk]);
                  mapOptions["enableComments"] = oChunk.Task.Result.options.GetOption<bool>("enableComments", false);
                  mapOptions["povDetails"] = oChunk.Task.Result.options.GetOption<JObject>("povDetails", new JObject());
                  mapOptions["DynamicCommentaryCellCount"] = oChunk.Task.Result.options.GetOption< long >("DynamicCommentaryCellCount", 0);
                  mapOptions["enableDataCellTracking"] = oChunk.Task.Result.options.GetOption<bool>("enableDataCellTracking", false);
                }
              }
              mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(listSubVars);
            }
            break;

          case QueryDataModes.SyncAllAtOnce:
            {
              // Sends the whole list in one request and takes the reply as it is; QueryData never
              // selects this case.
              NeonFormulasServerDataWithOptions oQuery = new NeonFormulasServerDataWithOptions();
              oQuery.values = listServerData;
              oQuery.options = mapOptions;
              oQuery = ApiHelper.Execute<NeonFormulasServerDataWithOptions>( NorvoNor.NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaValues"
                                                                                                               , "POST"
                                                                                                               , NorvoNor.NeonGlobals.authToken
                                                                                                               , oQuery
                                                                                                               , false
                                                                                                               );
              listServerData = oQuery.values;
              mapOptions = oQuery.options;
            }
            break;
        }
      }
      
      return true;
      
    }

    //----------------------------------------------------------------------------
    static void SetupChunks(List<NeonFormulaServerData> listServerData, out List<int> listAddedPOVs, out List<NeonFormulaServerData> listPOVs, out List<NeonFormulaServerData> listMembersAndData, out int iDataPointsTotal)
    {
      //extract all POV members ...
      listAddedPOVs = new List<int>();

      //prepare structures for processing chunks of POV data and chunks of data/members of data ..
      listPOVs = listServerData.Where(oDataPoint => oDataPoint.cell.GetFormulaType() == UiDataPoint.Type.POV).ToList();
      // The full list, POV entries included, is what gets sliced; the POV subset is used only to
      // top up each chunk. listAddedPOVs starts empty, and ComposeChunk appends one count for each
      // chunk it composes.
      listMembersAndData = listServerData;

      iDataPointsTotal = listMembersAndData.Count;
    }
    //----------------------------------------------------------------------------
    static void ParseChunk(NeonFormulasServerDataWithOptions oChunkData, List<NeonFormulaServerData> listServerData, List<SubVarRunInfo> oSubVars, int iAddedPOVCount)
    {
      //need to remove previously added POVs - they should be appended at the end of the response ...
      List<NeonFormulaServerData> listChunkServerData = oChunkData.values;
      // The server must return the appended POV entries last; they are cut from the end so each
      // POV appears once in the merged result. Example: 103 returned elements with 3 added POVs
      // keep the first 100.
      listChunkServerData.RemoveRange(listChunkServerData.Count - iAddedPOVCount, iAddedPOVCount);

      //copy chunk response into the temporary local storage
      foreach(NeonFormulaServerData neonFormula in listChunkServerData)
      {
        listServerData.Add(neonFormula);
      }

      // Merges this chunk's substitution variables into the list shared across chunks.
      ProcessChunkSubVars(oSubVars, oChunkData);
    }

    //----------------------------------------------------------------------------
    static void ParseQueryCommentsChunk(NeonFormulasServerDataWithOptions oChunkData, List<NeonFormulaServerData> listServerData, List<SubVarRunInfo> oSubVars, int iAddedPOVCount)
    {
      //need to remove previously added POVs - they should be appended at the end of the response ...
      List<NeonFormulaServerData> listChunkServerData = oChunkData.values;
      // Same trimming as ParseChunk, followed by a bulk append.
      listChunkServerData.RemoveRange(listChunkServerData.Count - iAddedPOVCount, iAddedPOVCount);

      //copy chunk response into the temporary local storage
      listServerData.AddRange(listChunkServerData);

      ProcessChunkSubVars(oSubVars, oChunkData);
    }
    //----------------------------------------------------------------------------
    static bool ComposeChunk(int iChunk, int iChunkSize, int iDataPointsTotal, List<NeonFormulaServerData> listMembersAndData, List<NeonFormulaServerData> listPOVs, List<int> listAddedPOVs, Dictionary<string, object> mapOptions, out NeonFormulasServerDataWithOptions oQuery)
    {
      //construct query data
      oQuery = new NeonFormulasServerDataWithOptions();

      //determine number of items in request fo each chunk ...
      int iFirstIndex = (iChunk * iChunkSize);
      // Example: 250 data points in chunks of 100 give chunk 2 a start of 200 and a count clipped
      // to 50. Chunk 3 would start at 300 and return false.
      if (iFirstIndex >= iDataPointsTotal)
      {
        return false;
      }

      int iCount = (iChunkSize);
      if (iFirstIndex + iCount > iDataPointsTotal)
      {
        iCount = iDataPointsTotal - iFirstIndex;
      }

      //construct Subset ..
      List<NeonFormulaServerData> listChunk = listMembersAndData.GetRange(iFirstIndex, iCount);

      int iAddedPovs = 0;
      //add all POVs into chunk ...
      foreach (NeonFormulaServerData oPOV in listPOVs)
      {
        // Contains compares by reference here, so a POV is added unless that same element already
        // lies inside the slice. Example: with POVs at indexes 10 and 220, chunk 2 already holds
        // the one at 220 and gets only the one at 10 appended, so 1 is recorded.
        if (!listChunk.Contains(oPOV))
        {
          listChunk.Add(oPOV);
          ++iAddedPovs;
        }
      }

      //remember number of pov cells ...
      listAddedPOVs.Add(iAddedPovs);


      //construct the request ...
      oQuery.values = listChunk;
      // Each chunk gets its own shallow copy of the options, so setting its SequenceNumber does
      // not affect the other chunks.
      oQuery.options = new Dictionary<string, object>(mapOptions);

      if (!oQuery.options.ContainsKey("SequenceNumber"))
      {
        oQuery.options.Add("SequenceNumber", iChunk);
      }
      else
      {
        oQuery.options["SequenceNumber"] = iChunk;
      }

      Logger.Log("ComposeChunk:: SequenceNumber: " + oQuery.options["SequenceNumber"], LogLevel.Trace);
      return true;
    }
    //----------------------------------------------------------------------------
    static bool ComposeQueryCommentsChunk(int iChunk, int iChunkSize, int iDataPointsTotal, List<Tuple<CommentExtractionFormula, CommentExtractionData>> listComments, NeonFormulasData m_mapResponseData, out List<CommentExtractionServerData> oQuery)
    {
      oQuery = new List<CommentExtractionServerData>();

      //determine number of items in request fo each chunk ...
      int iFirstIndex = (iChunk * iChunkSize);
      // Same slicing as ComposeChunk, applied to comment formulas instead of data points.
      if (iFirstIndex >= iDataPointsTotal)
      {
        return false;
      }

      int iCount = (iChunkSize);
      if ( iFirstIndex + iCount > iDataPointsTotal )
      {
        iCount = iDataPointsTotal - iFirstIndex;
      }

      //construct Subset ..
      List<Tuple<CommentExtractionFormula, CommentExtractionData>> listChunk = listComments.GetRange( iFirstIndex, iCount );

      for ( int i = 0; i < listChunk.Count; i++ )
      {
        CommentExtractionFormula oCommentFormula = listChunk.ElementAt( i ).Item1;


        CommentExtractionServerData oQueryServerData = new CommentExtractionServerData();
        oQueryServerData.id = oCommentFormula.Id;
        oQueryServerData.lineBreaks = oCommentFormula.lineBreaks;
        oQueryServerData.displayUserAndDate = oCommentFormula.displayUserAndDate;
        oQueryServerData.highlightedCommentsOnly = oCommentFormula.highlightedCommentsOnly;
        // Comment ids come from the response entries of the data points the formula refers to;
        // referenced points absent from the response add nothing.
        foreach ( Tuple<UiDataPoint, Excel.Range> commentrefitem in oCommentFormula.GetRefFormulas( ) )
        {
          NeonFormulaData oNFData = new NeonFormulaData();
          if ( m_mapResponseData.TryGetValue( commentrefitem.Item1, out oNFData ) )
          {
            string commentid = oNFData.GetComments().GetOption<string>( "id", "" );
            if ( !string.IsNullOrWhiteSpace( commentid ) )
            {
              oQueryServerData.commentIds.Add( commentid );
            }
          }
        }

        // Formulas without any id are left out, so a chunk can compose to an empty request while
        // still returning true.
        if ( oQueryServerData.commentIds.Count > 0 )
        {
          oQuery.Add( oQueryServerData );
        }
      }

      return true;
    }
    //----------------------------------------------------------------------------
    static void CalcChunkSize(int iDataPointsTotal, bool bAsync, out int iChunkSize, out int iChunkCount)
    {
      bool bEnableChunkingOptimization = NeonGlobals.IsChunkingOptimizationEnabled();

      //obtain chunk size 
      iChunkCount = 1;
      if(bEnableChunkingOptimization)
      {
        // With the optimization on, async chunks use the configured size, or the axis-query size
        // when that API is enabled, and sync chunks use 10000, with a ceiling division. Example:
        // 25000 points in sync chunks of 10000 give 2 plus 1 for the remainder, so 3.
        iChunkSize = bAsync
                     ? NeonGlobals.IsAxisQueryApiForEbrEnabled() ? NorvoNor.NeonGlobals.EbrPerf_ChunkSize:
                     NorvoNor.NeonGlobals.ChunkSize
                     : 10000;
        if(iDataPointsTotal > iChunkSize)
        {
          iChunkCount = iDataPointsTotal / iChunkSize;

          if(iDataPointsTotal % iChunkSize > 0 )
          {
            ++iChunkCount;
          }
        }
      }
      else
      {
        // With the optimization off, async starts from 3000 and sync from 10000, using a floor
        // division that is rounded up below.
        iChunkSize = bAsync ? 3000 : 10000;
        if(iDataPointsTotal > iChunkSize)
        {
          iChunkCount = iDataPointsTotal / iChunkSize;
        }

        //this is for debugging ...
        if ( bAsync && iChunkCount < (3+3))
        {
          // Async queries are split into at least six chunks unless that would make chunks smaller
          // than 100 points. Example: 1200 points give six chunks of 200. For 250 points, 41 is
          // raised to 100, giving 2 chunks plus 1 for the remainder, 3 in all. 0 points give 0
          // chunks.
          iChunkCount = 3+3;
          iChunkSize = iDataPointsTotal / iChunkCount;
          if(iChunkSize < 100)
          {
            iChunkSize = 100;
            iChunkCount = iDataPointsTotal / iChunkSize;
          }
        }

        //this is regular chunk calc routine...
        if(iDataPointsTotal % iChunkSize > 0 )
        {
          // Adds a chunk for a partial tail, so the last chunk can be shorter; ComposeChunk clips
          // its count.
          ++iChunkCount;
        }
      }

      Logger.Log("CalcChunkSize:: IsChunkingOptimizationEnabled:" + bEnableChunkingOptimization + ", IsAxisQueryApiForEbrEnabled: " + NeonGlobals.IsAxisQueryApiForEbrEnabled() + ", ChunkSize:" + iChunkSize + ", Total number of datapoints:" + iDataPointsTotal + ", Total number of Chunks:" + iChunkCount, LogLevel.Debug);
    }
    //----------------------------------------------------------------------------
    static void UpdateQueryDataProgress(int iPercentage)
    {
        NorvoNor.ProgressScope.UpdateSummary(string.Format("Getting Data {0}% complete", iPercentage));
    }
    //----------------------------------------------------------------------------
    static void UpdateQueryCommentsProgress( int iPercentage )
    {
      NorvoNor.ProgressScope.UpdateSummary( string.Format( "Getting Dynamic Commentary {0}% complete", iPercentage ) );
    }
    //----------------------------------------------------------------------------
    static void ProcessChunkSubVars(List<SubVarRunInfo> oSubVars, NeonFormulasServerDataWithOptions oChunkData)
    {
      if (oChunkData.options.NotNull())
      {
        // The substitution variables are read from each chunk reply's options and merged into
        // oSubVars, so that a variable with a default value replaces a matching entry without one.
        List<SubVarRunInfo> listSubVars = ((dynamic)oChunkData.options[SubVarRun.GetOptionsKey()])
                  .ToObject<List<SubVarRunInfo>>();

        if (listSubVars.NotNull())
        {
          foreach (SubVarRunInfo oSubVar in listSubVars)
          {
            // A variable without a default is added only if no existing entry equals it once
            // defaults are ignored, so it never duplicates an entry that has a default.
            if(string.IsNullOrWhiteSpace(oSubVar.defaultValue) == true)
            {
              if(oSubVars.Exists( 
                (SubVarRunInfo oExistingSubVar)=>{
                  SubVarRunInfo oExistingSubVarClone = oExistingSubVar.Clone();
                  oExistingSubVarClone.defaultValue = oSubVar.defaultValue;
                  return oExistingSubVarClone.CompareAsJSON(oSubVar);
            }) == false)
              {
                oSubVars.Add(oSubVar);
              }
            }
            else
            {
              // A variable with a default first removes entries without a default that match it
              // apart from the default, then is added unless an identical entry exists. Example:
              // an entry with no default is replaced when a later chunk returns the same variable
              // with a default.
              SubVarRunInfo oSubVarClone = oSubVar.Clone();
              oSubVarClone.defaultValue = null;
              oSubVars.RemoveAll((SubVarRunInfo oExistingSubVar)=>{
                if(string.IsNullOrWhiteSpace(oExistingSubVar.defaultValue))
                {
                  SubVarRunInfo oExistingSubVarClone = oExistingSubVar.Clone();
                  oExistingSubVarClone.defaultValue = oSubVarClone.defaultValue;
                  return oExistingSubVarClone.CompareAsJSON(oSubVarClone);
                }
                return false;
              });

              if ( oSubVars.Exists( ( SubVarRunInfo oExistingSubVar ) =>
              {
                return oExistingSubVar.CompareAsJSON( oSubVar );

              } ) == false )
              {
                oSubVars.Add( oSubVar );
              }
            }
          }
        }
      }
    }

    internal static CommentExtractionData GetComments(CommentExtractionFormula oNeonFormula)
    {
      // Mirrors GetData for comment extraction formulas: Protect gives a placeholder, and a
      // missing caller gives an error status.
      if(m_eMode == Mode.Protect)
      {
        return new CommentExtractionData();
      }

      Excel.Range oCallerCell = NeonGlobals.excelApplication.Caller as Excel.Range;
      if(oCallerCell.IsNull())
      {
        return new CommentExtractionData("Caller is NULL");
      }

      switch(m_eMode)
      {
        case Mode.Get:
          
          CheckIfCallerFromActiveSheet(oCallerCell);
          // The Get pass reads the stored commentary; during Execute this also collects wrap-text
          // cells for formatting.
          CommentExtractionData oCommentsPropertyData = LocateComment(oCallerCell, oNeonFormula);
          return oCommentsPropertyData;

        case Mode.QueryData:
          {
            if(CheckIfCallerFromActiveSheet(oCallerCell) == false)
            {
              break;
            }

            //temporary storage to track cell hyperlinks and updates made to calculate comments
            m_mapRequestData.AddCommentExtractionData(oNeonFormula);

            // Registration is deduplicated by formula id, and the cell shows its default until the
            // Get pass.
            return oNeonFormula.GetDefaultValue();
          }

        case Mode.Locate:
          {
            // The Locate pass groups comment cells by their displayed text, as GetData does for
            // data points.
            CommentExtractionData oFormulaData = LocateComment(oCallerCell, oNeonFormula);

            if( CheckIfCallerFromActiveSheet(oCallerCell) == true)
            {
              if(m_mapValues2Locations.IsNull())
              {
                m_mapValues2Locations = new Dictionary<object, ExcelRangeHelper>();
              }

              object oVal2Replace = oFormulaData.GetExcelValue();
              ExcelRangeHelper oLocations = null;
              if(m_mapValues2Locations.ContainsKey(oVal2Replace))
              {
                oLocations = m_mapValues2Locations[oVal2Replace];
              }
              else
              {
                oLocations = new ExcelRangeHelper();
                m_mapValues2Locations.Add(oVal2Replace, oLocations);
              }

              oLocations.AddRange(oCallerCell.Row, oCallerCell.Column);
            }

            return oFormulaData;
          }

        case Mode.CalcComment:
          {
            // CalcComment answers only for active-sheet cells; other cells get the not-in-cache
            // placeholder.
            if ( CheckIfCallerFromActiveSheet( oCallerCell ) == true )
            {
              return LocateComment( oCallerCell, oNeonFormula );
            }

            return new CommentExtractionData();
          }
      }

      // SaveData passes, and QueryData calls from other sheets, end here with the stored
      // commentary.
      return LocateComment(oCallerCell, oNeonFormula);
    }

    static CommentExtractionData LocateComment( Excel.Range oCallerCell, CommentExtractionFormula oCommentsFormula )
    {
      // Searches the storage of the formula's own sheet for a comment formula that compares equal,
      // including its settings.
      NeonFormulasData mapLocateValue = NeonFormulasData.GetDataStorage( oCallerCell.Parent );
      if ( mapLocateValue.NotNull() )
      {
        Tuple < CommentExtractionFormula, CommentExtractionData > oFound = mapLocateValue.GetCommentsData().Find( ( oItem ) => { return oItem.Item1.Compare( oCommentsFormula ); } );
        if ( oFound.NotNull() )
        {
          CommentExtractionData oData = oFound.Item2;
          // Cells with wrap text and available commentary are each added once to the collected
          // cells for later formatting. The helper keeps the cells of the last run until Execute
          // creates a new one.
          if ( m_oDynCommentaryCells.NotNull() && oData.IsDataAvailable() && oCommentsFormula.wrapText && !m_oDynCommentaryCells.Contains( new ExcelShared.RangeProcessor.RangeRect( oCallerCell.Row, oCallerCell.Column, oCallerCell.Row, oCallerCell.Column ) ) )
          {
            m_oDynCommentaryCells.AddRange( oCallerCell.Row, oCallerCell.Column );
          }
          return oData;
        }
        else if(mapLocateValue.GetCommentsData().Find( ( oItem ) => { return oItem.Item1.Id == oCommentsFormula.Id; } ).NotNull())
        {
          // A formula with the same id but different settings gets a blank result instead of stale
          // commentary until the next query.
          return new CommentExtractionData( new List<string>() {""} );
        }
      }

      // The formula is not registered yet, or the sheet has no storage, so its own default is
      // shown.
      return oCommentsFormula.GetDefaultValue();
    }

    //comments
    public static void OnCommentUpdate( Excel.Range oCommentCell, string eventName = "" )
    {
      // Queued on the current dispatcher at background priority, so the work runs after the
      // current event handling. Removing the affected comment formulas makes them fall back to
      // their defaults. Saving and then recalculating the collected commentary cells makes those
      // cells show that.
      System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued( () =>
      {
        Excel.Worksheet oSheet = oCommentCell.Parent as Excel.Worksheet;
        // The address is taken in the absolute A1 form that Range.Address gives by default, and
        // compared as plain text with each reference's _ref.
        string sCellAddress = oCommentCell.Address[Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1];
        NeonFormulasData oNeonFormula = NeonFormulasData.GetDataStorage( oSheet );

        if ( oNeonFormula.NotNull() )
        {
          int iCount = 0;
          // A highlight event drops only formulas restricted to highlighted comments; any other
          // event drops every formula that references the cell.
          if ( !string.IsNullOrWhiteSpace( eventName ) && eventName == "COMMENT_HIGHLIGHT" )
          {
            iCount = oNeonFormula.GetCommentsData().RemoveAll( ( oItem ) => { return oItem.Item1.GetRefs().Any( ( oRef ) => { return oRef._ref == sCellAddress; } ) && oItem.Item1.highlightedCommentsOnly; } );
          }
          else
          {
            iCount = oNeonFormula.GetCommentsData().RemoveAll( ( oItem ) => { return oItem.Item1.GetRefs().Any( ( oRef ) => { return oRef._ref == sCellAddress; } ); } );
          }
          // Nothing is saved or recalculated when no formula referenced the cell.
          if ( iCount > 0 )
          {
            oNeonFormula.SaveToSheet( oSheet );
            Excel.Range oCommentsRange = m_oDynCommentaryCells.GetEntireRange( oSheet );
            if ( oCommentsRange.NotNull() )
            {
              oCommentsRange.Calculate();
            }
          }
        }
      } , System.Windows.Threading.DispatcherPriority.Background);
    }
  }
}
