/*
 * Stores ad hoc formatting settings, and a map from ad hoc cells to the cells that hold their
 * formats, as zipped JSON under named entries on a worksheet through ExcelStorage.
 * AdhocFormattingStorage is loaded or created by FromSheet, which attaches the worksheet. GetMap
 * then builds an AdhocFormattingMap that reads its own entry from that same sheet. The map hands
 * out storage cells in order, and on zoom or keep-only operations it tries to reuse the formats of
 * a related cell. Changes reach the sheet only when Save or SaveToSheet is called.
 */
using Microsoft.Office.Interop.Excel;
using ZenroRa.RangeProcessor;
using Newtonsoft.Json;
using NorvoNor;
using System.Linq;
using System.Windows.Forms;

namespace ZenroRa.UiApi {

  /// <summary>
  /// Only fields marked JsonProperty are written, so the storage reference and the dictionary are
  /// not saved; the list of tuples carries the map through JSON instead.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class AdhocFormattingMap {
    AdhocFormattingStorage m_oStorage;
    /// <summary>
    /// Rebuilt from the list on load and used for all lookups at run time; lookups depend on
    /// AdhocCell equality.
    /// </summary>
    System.Collections.Generic.Dictionary<AdhocCell, CellLocation> m_mapFormatLocations;
    
    /// <summary>
    /// Next free storage cell, counted from 1; it is saved so allocation continues after a reload
    /// instead of reusing cells.
    /// </summary>
    [JsonProperty]
    int m_iLastRow;
    [JsonProperty]
    int m_iLastCol;
    
    /// <summary>
    /// Holds data only between a load or Save and the matching rebuild.
    /// </summary>
    [JsonProperty]
    System.Collections.Generic.List<System.Tuple<AdhocCell, CellLocation>> m_listFormatLocations;

    /// <summary>
    /// Lets JsonConvert create the temporary copy used by the other constructor; the fields stay
    /// unset here.
    /// </summary>
    public AdhocFormattingMap() {

    }

    public AdhocFormattingMap(AdhocFormattingStorage oStorage) {
      m_oStorage = oStorage;
      // The storage must already have its sheet attached, as FromSheet does.
      string records = ExcelStorage.Read(m_oStorage.GetAdhocSheet(), GetCustomPropName());
      if(string.IsNullOrWhiteSpace(records)) {
        m_listFormatLocations = new System.Collections.Generic.List<System.Tuple<AdhocCell, CellLocation>>();
        // Without a stored record, allocation starts at row 1, column 1.
        m_iLastCol = m_iLastRow = 1;
      } else {
        records = StringCompression.Unzip(records);
        // Deserializes into a separate object and copies the fields, because the copy has no
        // storage reference or dictionary.
        AdhocFormattingMap oCopy = JsonConvert.DeserializeObject<AdhocFormattingMap>(records, StringCompression.PrivateMembersSerializer());
        m_listFormatLocations = oCopy.m_listFormatLocations;
        m_iLastRow = oCopy.m_iLastRow;
        m_iLastCol = oCopy.m_iLastCol;
      }

      m_mapFormatLocations = new System.Collections.Generic.Dictionary<AdhocCell, CellLocation>();
      // If the list holds duplicate keys, the first entry wins and later ones are dropped.
      m_listFormatLocations.ForEach(delegate (System.Tuple<AdhocCell, CellLocation> oFormatLocation) {
        if(!m_mapFormatLocations.ContainsKey(oFormatLocation.Item1)) {
          m_mapFormatLocations.Add(oFormatLocation.Item1, oFormatLocation.Item2);
        }
      });
    }

    public static string GetCustomPropName() {
      return "NEON_ADHOC_FORMATTING_MAP_0E8D579E-44AA-44B5-997A-4AC4AD51578A";
    }

    public void Save() {
      // Refills the list from the dictionary so that entries added or cleared since loading are
      // the ones written.
      m_listFormatLocations = new System.Collections.Generic.List<System.Tuple<AdhocCell, CellLocation>>();
      foreach(System.Collections.Generic.KeyValuePair<AdhocCell, CellLocation> oDictionaryEntry in m_mapFormatLocations) {
        m_listFormatLocations.Add(new System.Tuple<AdhocCell, CellLocation>(oDictionaryEntry.Key, oDictionaryEntry.Value));
      }
      string records = JsonConvert.SerializeObject(this, StringCompression.PrivateMembersSerializer());
      records = StringCompression.Zip(records);
      ExcelStorage.Write(m_oStorage.GetAdhocSheet(), GetCustomPropName(), records);
    }

    /// <summary>
    /// A cell already in the map gets its existing location back; otherwise the next free storage
    /// cell is assigned to it. Nothing is saved here.
    /// </summary>
    public CellLocation AllocateCellFormats(System.Tuple<UiDataPoint, CellLocation> oCell) {
      AdhocCell oCellKey = new AdhocCell(oCell.Item1);
      if(!m_mapFormatLocations.ContainsKey(oCellKey)) {
        CellLocation oFormatCell = AllocateNewFormatStorageCell();
        m_mapFormatLocations.Add(oCellKey, oFormatCell);
      }
      return m_mapFormatLocations[oCellKey];
    }

    /// <summary>
    /// Tries an exact match first; on a miss, ZoomIn, ZoomOut and KeepOnly adjust the key to look
    /// for a related cell. Returns a clone of the stored location, or null when nothing matches.
    /// </summary>
    internal CellLocation LocateCellFormats(System.Tuple<UiDataPoint, CellLocation> oCellFormula, AdhocFormatting.AdhocOps eAdhocOp, System.Collections.Generic.List<System.Tuple<UiDataPoint, CellLocation>> listDimensionContext) {
      AdhocCell oCellKey = new AdhocCell(oCellFormula.Item1);
      if(!m_mapFormatLocations.ContainsKey(oCellKey)) {
        switch(eAdhocOp) {
          case AdhocFormatting.AdhocOps.ZoomIn:
            FillIn(listDimensionContext, ref oCellKey);
            break;
          case AdhocFormatting.AdhocOps.ZoomOut:
          case AdhocFormatting.AdhocOps.KeepOnly:
            FillOut(listDimensionContext, ref oCellKey);
            break;
          default:
            break;
        }
      }

      if(m_mapFormatLocations.ContainsKey(oCellKey)) {
        return m_mapFormatLocations[oCellKey].Clone();
      } else {
        return null;
      }
    }

    /// <summary>
    /// Applies only when filling is enabled and the first context entry is a cascade subtotal or
    /// member. It takes the first stored key that matches the cell when the parent's first
    /// dimension is ignored, so if several keys match, dictionary order decides which one.
    /// </summary>
    private void FillOut(System.Collections.Generic.List<System.Tuple<UiDataPoint, CellLocation>> listDimensionContext, ref AdhocCell oCellKey) {
      if(m_oStorage.GetFillFormatsOnZoomIn() && listDimensionContext.Count > 0) {
        NorvoNor.UiApi.UiDataPoint oParent = listDimensionContext.First().Item1;
        if(oParent.GetFormulaType() == NorvoNor.UiApi.UiDataPoint.Type.CascadeSubtotal ||
          oParent.GetFormulaType() == NorvoNor.UiApi.UiDataPoint.Type.CascadeMember) {
          //aggregate and hierarchies formulas are accepted on zoom if only one suggestion is available to "keep-only"
          string sKeepOnlyDimension = oParent.members.Keys.First();
          // A ref parameter cannot be used inside a lambda, so the key is copied to a local first.
          AdhocCell oCellKeyTemp = oCellKey;
          AdhocCell oCandidate = m_mapFormatLocations.Keys.Where(
            (AdhocCell oAdhocCell) => oAdhocCell.CompareExcludingDimension(oCellKeyTemp, sKeepOnlyDimension)
          ).FirstOrDefault();
          if(oCandidate != null) {
            oCellKey = oCandidate;
          }
        }
      }
    }

    /// <summary>
    /// Under the same conditions as FillOut, it swaps in the parent's member for the parent's first
    /// dimension, so the lookup finds the formats stored for the parent cell.
    /// </summary>
    private void FillIn(System.Collections.Generic.List<System.Tuple<UiDataPoint, CellLocation>> listDimensionContext, ref AdhocCell oCellKey) {
      if(m_oStorage.GetFillFormatsOnZoomIn() && listDimensionContext.Count > 0) {
        NorvoNor.UiApi.UiDataPoint oParent = listDimensionContext.First().Item1;
        if(oParent.GetFormulaType() == NorvoNor.UiApi.UiDataPoint.Type.CascadeSubtotal || 
          oParent.GetFormulaType() == NorvoNor.UiApi.UiDataPoint.Type.CascadeMember) {
          //aggregate and hiearchies formulas are accepted on zoom
          string sZoomDimension = oParent.members.Keys.First();
          oCellKey.ReplaceMember(new System.Tuple<string, string>(sZoomDimension, oParent.members[sZoomDimension]));
        }
      }
    }

    /// <summary>
    /// Fills row by row: (1,1), (1,2) up to (1,16384), then (2,1). 16384 is Excel's column count.
    /// </summary>
    private CellLocation AllocateNewFormatStorageCell() {
      CellLocation oFormatCell = new CellLocation();
      oFormatCell.Row = m_iLastRow;
      oFormatCell.Col = m_iLastCol;
      ++m_iLastCol;
      if(m_iLastCol > 16384) {
        m_iLastCol = 1;
        ++m_iLastRow;
      }
      return oFormatCell;
    }

    /// <summary>
    /// Empties only the in-memory map; the allocation counters keep going, and Save is needed to
    /// store the change.
    /// </summary>
    internal void ClearHiddenFormats() {
      m_mapFormatLocations.Clear();
    }
  }

  /// <summary>
  /// Settings record for the ad hoc sheet; the worksheet itself is not serialized.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class AdhocFormattingStorage {

    [JsonProperty]
    AdhocFormatting.RetentionModes m_eRetentionMode;
    [JsonProperty]
    string m_sStorageSheetName; //not being used
    [JsonProperty]
    bool m_bFillFormatsOnZoomIn;

    /// <summary>
    /// Attached by FromSheet or Init after loading, since JSON does not carry it.
    /// </summary>
    Microsoft.Office.Interop.Excel.Worksheet m_oAdhocSheet;

    public AdhocFormattingStorage() {
      m_eRetentionMode = AdhocFormatting.RetentionModes.Static;
      m_sStorageSheetName = "";
      m_bFillFormatsOnZoomIn= true;
      m_oAdhocSheet = null;
    }

    /// <summary>
    /// Returns null if the object is not a Worksheet. A stored record is loaded and the sheet is
    /// attached to it. With no record, a Static storage is created and written at once when
    /// bCreateIfNotFound is set; otherwise null is returned.
    /// </summary>
    public static AdhocFormattingStorage FromSheet(object oAdhocSheetObj, bool bCreateIfNotFound) {
      Worksheet oAdhocSheet = oAdhocSheetObj as Worksheet;
      if(oAdhocSheet.IsNull()) {
        return null;
      }
      
      string records = ExcelStorage.Read(oAdhocSheet, GetCustomPropName());
      if(!string.IsNullOrWhiteSpace(records)) {
        records = StringCompression.Unzip(records);
        AdhocFormattingStorage oCopy = JsonConvert.DeserializeObject<AdhocFormattingStorage>(records, StringCompression.PrivateMembersSerializer());
        oCopy.m_oAdhocSheet = oAdhocSheet;
        return oCopy;
      } else {
        if(bCreateIfNotFound) {
          AdhocFormattingStorage oStorage = new AdhocFormattingStorage();
          oStorage.Init(oAdhocSheet, AdhocFormatting.RetentionModes.Static);
          oStorage.SaveToSheet();
          return oStorage;
        }
      }
      return null;
    }

    /// <summary>
    /// Needs an attached sheet.
    /// </summary>
    public void SaveToSheet() {
      string records = JsonConvert.SerializeObject(this, StringCompression.PrivateMembersSerializer());
      records = StringCompression.Zip(records);
      ExcelStorage.Write(m_oAdhocSheet, GetCustomPropName(), records);
    }

    private void Init(Worksheet oAdhocSheet, AdhocFormatting.RetentionModes eMode) {
      m_oAdhocSheet = oAdhocSheet;
      m_eRetentionMode = eMode;
      m_bFillFormatsOnZoomIn = true;
    }

    public Worksheet GetAdhocSheet() {
      return m_oAdhocSheet;
    }

    public bool GetFillFormatsOnZoomIn() {
      return m_bFillFormatsOnZoomIn;
    }

    public void SetFillFormatsOnZoomIn(bool bSet) {
      m_bFillFormatsOnZoomIn = bSet;
    }

    private static string GetCustomPropName() {
      return "NEON_ADHOC_FORMATTING_SETTINGS_C9197AC8-82D4-441D-82EA-D3B1DCA63174";
    }

    /// <summary>
    /// Reads the sheet on every call, so a map object does not see changes made through another
    /// until they are saved.
    /// </summary>
    public AdhocFormattingMap GetMap() {
      return new AdhocFormattingMap(this);
    }

    internal void Remove() {
      ExcelStorage.DeleteName(GetAdhocSheet(), AdhocFormattingMap.GetCustomPropName());
      ExcelStorage.DeleteName(GetAdhocSheet(), GetCustomPropName());
    }

    internal AdhocFormatting.RetentionModes RetentionMode() {
      return m_eRetentionMode;
    }

    /// <summary>
    /// Setting the same mode does nothing. Otherwise both stored records are deleted from the
    /// current sheet, and any mode other than Disabled re-attaches to the active sheet, which also
    /// resets fill-on-zoom to true. Nothing is written back here; SaveToSheet stores the new
    /// settings.
    /// </summary>
    internal void SetRetentionMode(AdhocFormatting.RetentionModes eRetentionMode) {
      if(m_eRetentionMode == eRetentionMode) {
        return;
      }

      Remove();
      m_eRetentionMode = eRetentionMode;
      if(eRetentionMode != AdhocFormatting.RetentionModes.Disabled) {
        Init(NeonGlobals.excelApplication.ActiveSheet, eRetentionMode);
      }
    }

    /// <summary>
    /// Afterwards the stored map is empty, but the saved allocation counters are kept.
    /// </summary>
    internal void ClearHiddenFormats() {
      AdhocFormattingMap oMaper = GetMap();
      oMaper.ClearHiddenFormats();
      oMaper.Save();
    }
  }
}
