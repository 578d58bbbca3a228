/*
 * Holds formula results for report cells. Each NeonFormulaData carries a value or a status text,
 * plus the row and column sets it belongs to. Those sets are not serialized, so ServerData saves
 * and restores them around a server call. NeonFormulasData maps cells to these results and keeps
 * an options map for extra request data such as substitution variables.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using NorvoNor.Properties;
using NorvoNor.UI.Substitution_Variables.Run;

namespace NorvoNor.UiApi
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NeonFormulaData
    {
        /// <summary>
        /// These sets have no JsonProperty, so under the opt-in contract they never reach the
        /// server or come back from it.
        /// </summary>
        private HashSet<int> m_listColumns = new HashSet<int>();
        private HashSet<int> m_listRows = new HashSet<int>();

        [JsonProperty]
        private object data;

        [JsonProperty]
        private string status;

        /// <summary>
        /// Starts in the not-in-cache state, so IsDataAvailable returns false until real data or an
        /// empty status replaces it.
        /// </summary>
        public NeonFormulaData()
        {
            data = null;
            status = Resources.NEON_Formula_Value_NotInCache;
        }

        /// <summary>
        /// The empty status marks the value as available, even when fData is null.
        /// </summary>
        public NeonFormulaData(double? fData)
        {
            data = fData;
            status = "";
        }

        public NeonFormulaData(string sStatus)
        {
            data = null;
            status = sStatus;
        }

        public HashSet<int> GetColumns()
        {
            return m_listColumns;
        }

        public void AddColumn(int iColumn)
        {
            m_listColumns.Add(iColumn);
        }

        public void SetColumns(HashSet<int> listColumns)
        {
            m_listColumns = listColumns;
        }

        public HashSet<int> GetRows()
        {
            return m_listRows;
        }

        public void AddRow(int iRow)
        {
            m_listRows.Add(iRow);
        }

        public void SetRows(HashSet<int> listRows)
        {
            m_listRows = listRows;
        }

        public object GetData()
        {
            return data;
        }

        /// <summary>
        /// Any non-blank status, including "VALID", counts as not available.
        /// </summary>
        public bool IsDataAvailable()
        {
            return string.IsNullOrWhiteSpace(status);
        }

        public string GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Checks in this order: data if present; else the status, unless it is blank or "VALID" in
        /// any letter case; else a blank result. A blank result is 0 in Word, 0 in other apps when
        /// excelReportingDisplayBlankCellsWithZeros is set, and otherwise "". For example, null
        /// data with status "valid" in Excel without the zeros setting returns "".
        /// </summary>
        public object GetExcelValue()
        {
            if (!data.IsNull())
            {
                return data;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(status) && string.Compare(status, "VALID", true) != 0)
                {
                    return status;
                }
                else
                {
                    if (NorvoNorCF.Get.OfficeAppType != OfficeApp.Word && NeonGlobals.excelReportingDisplayBlankCellsWithZeros)
                    {
                        return 0;
                    }
                    else if (NorvoNorCF.Get.OfficeAppType == OfficeApp.Word)
                    {
                        return 0;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dictionary entries are not written by this opt-in object contract; they travel in
    /// m_listFormulasData. Call ToList before serializing and FromList after deserializing to move
    /// the entries across.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NeonFormulasData : Dictionary<UiDataPoint, NeonFormulaData>
    {
        [JsonProperty]
        private List<Tuple<UiDataPoint, NeonFormulaData>> m_listFormulasData;

        [JsonProperty]
        public Dictionary<string, object> m_mapOptions;

        public NeonFormulasData() : base()
        {
        }

        /// <summary>
        /// Hides the base Clear so the options are emptied as well; m_listFormulasData is left as
        /// it is.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            if (m_mapOptions.NotNull())
            {
                m_mapOptions.Clear();
            }
        }

        /// <summary>
        /// Replaces any earlier snapshot with a fresh list built from the current keys.
        /// </summary>
        public void ToList()
        {
            m_listFormulasData = new List<Tuple<UiDataPoint, NeonFormulaData>>();
            foreach (UiDataPoint oKey in Keys)
            {
                m_listFormulasData.Add(new Tuple<UiDataPoint, NeonFormulaData>(oKey, this[oKey]));
            }
        }

        /// <summary>
        /// Does not overwrite: if two list entries share a cell, the first one wins. The list is
        /// emptied afterwards, so a second call adds nothing.
        /// </summary>
        public void FromList()
        {
            if (m_listFormulasData.NotNull())
            {
                m_listFormulasData.ForEach((oFormulaData) =>
                {
                    if (!ContainsKey(oFormulaData.Item1))
                    {
                        Add(oFormulaData.Item1, oFormulaData.Item2);
                    }
                });
                m_listFormulasData.Clear();
            }
        }

        /// <summary>
        /// Replaces the whole options map, so any other options set before are dropped.
        /// </summary>
        public void SetSubVars(List<SubVarRun.SubVarRunInfo> oSubVars)
        {
            m_mapOptions = new Dictionary<string, object>();
            m_mapOptions[SubVarRun.GetOptionsKey()] = JArray.FromObject(oSubVars);
        }

        /// <summary>
        /// Sets oSubVars to null first, then fills it from the stored JArray. Returns true only
        /// when at least one variable is found.
        /// </summary>
        public bool HasSubVars(ref List<SubVarRun.SubVarRunInfo> oSubVars)
        {
            oSubVars = null;
            if (m_mapOptions.NotNull() && m_mapOptions.ContainsKey(SubVarRun.GetOptionsKey()))
            {
                oSubVars = ((dynamic)m_mapOptions[SubVarRun.GetOptionsKey()]).ToObject<List<SubVarRun.SubVarRunInfo>>();
            }
            if (oSubVars.NotNull() && oSubVars.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
