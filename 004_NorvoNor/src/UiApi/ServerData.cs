/*
 * Sends a batch of formula cells to the server's formula-values endpoint and rebuilds a
 * NeonFormulasData from the reply. Each cell's row and column sets are not serialized, so they are
 * saved in request order and put back by position on the returned entries. The options map goes
 * out with the request, and the server's options replace it in the result.
 */
using System;
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class ServerData
    {
        /// <summary>
        /// A null map throws. An empty map returns a new empty result without calling the server.
        /// </summary>
        public static NeonFormulasData QueryServerData(NeonFormulasData m_mapRequestData)
        {
            if (m_mapRequestData.IsNull())
            {
                throw new Exception("QueryServerData() - m_mapRequestCache is NULL");
            }
            else if (m_mapRequestData.Count == 0)
            {
                return new NeonFormulasData();
            }
            else
            {
                // Saves each entry's row and column sets in the same key order used to build the
                // request list, because they are lost in the round trip.
                List<Tuple<HashSet<int>, HashSet <int>>> listOfIntSetTuples = new List<Tuple<HashSet<int>, HashSet<int>>>();
                NeonFormulasServerData lisformulasServerData = new NeonFormulasServerData();
                foreach (UiDataPoint oCell in m_mapRequestData.Keys)
                {
                    NeonFormulaData oData = m_mapRequestData[oCell];
                    listOfIntSetTuples.Add(new Tuple<HashSet<int>, HashSet<int>>(oData.GetRows(), oData.GetColumns()));
                    lisformulasServerData.Add(new NeonFormulaServerData(oCell, oData));
                }
                
                NeonFormulasServerDataWithOptions formulasServerDataWithOptions = new NeonFormulasServerDataWithOptions();
                formulasServerDataWithOptions.values = lisformulasServerData;
                formulasServerDataWithOptions.options = m_mapRequestData.m_mapOptions;

                // The deserialized response replaces the request object, so values and options
                // below come from the server.
                formulasServerDataWithOptions = ApiHelper.Execute<NeonFormulasServerDataWithOptions>(NeonGlobals.serverUrl + "/api/ui/ebr/getFormulaValues", "POST", NeonGlobals.authToken, formulasServerDataWithOptions, false);
                lisformulasServerData = formulasServerDataWithOptions.values;
                
                NeonFormulasData oFormulasData = new NeonFormulasData();
                // Entries are matched by position, not by cell. With 3 cells sent, reply entries
                // 0, 1 and 2 get the saved sets 0, 1 and 2. Any further entries keep the sets
                // deserialization gave them.
                int iIndex = -1;
                foreach (NeonFormulaServerData oFormulaServerData in lisformulasServerData)
                {
                    NeonFormulaData oFormulaData = oFormulaServerData.value;
                    if (listOfIntSetTuples.Count > ++iIndex)
                    {
                        Tuple<HashSet<int>, HashSet<int>> rowColumnSets = listOfIntSetTuples[iIndex];
                        oFormulaData.SetRows(rowColumnSets.Item1);
                        oFormulaData.SetColumns(rowColumnSets.Item2);
                    }
                    // Index assignment means a repeated cell in the reply overwrites the earlier
                    // one instead of throwing.
                    oFormulasData[oFormulaServerData.cell] = oFormulaData;
                }
                oFormulasData.m_mapOptions = formulasServerDataWithOptions.options;

                return oFormulasData;
            }
        }
    }
}
