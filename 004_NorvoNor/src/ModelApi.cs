/*
 * Wraps the server's model REST endpoints: it reads a model's dimension list, adds, retypes or
 * deletes dimensions, lists all models, exports and imports models, and normalizes formula cells.
 * Two call paths are used. GetModel, Export and Import build RestSharp requests and run them
 * through Utilities after setting the static Utilities.BaseAddress. Every other call goes through
 * ApiHelper with NeonGlobals.serverUrl and NeonGlobals.authToken. Each public method is a single
 * request that builds its body or query and returns the deserialized reply or raw response,
 * keeping no state of its own apart from that shared base address.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Linq;
using NorvoNor.UiApi;

namespace NorvoNor
{
    public class ModelApi
    {
        /// <summary>
        /// Export compares TYPE_ESMSOURCE against ModelInfo.type, and the three DATAOPTION values
        /// are the export data options that Export passes on or maps between.
        /// </summary>
        public const string
                TYPE_ESMSOURCE = "ESMSource",
                DATAOPTION_NONE = "none",
                DATAOPTION_NODATA = "no_data",
                DATAOPTION_INCLUDEDATA = "include_data";

        public class Dimension
        {
            public string dimension { get; set; }
            public string type { get; set; }
            public bool attribute { get; set; }
            public string attributeBaseDimensionName { get; set; }

            /// <summary>
            /// Compares type to "Data" ignoring case, so "data" and "DATA" both match; a null type
            /// sorts before any string, so the comparison is nonzero and the result is false.
            /// </summary>
            public bool isDataType()
            {
                return (String.Compare(type, "Data", true) == 0);
            }
        }

        public class Scope
        {
            public string dimension { get; set; }
            public string filterType { get; set; }
            public string filterValue { get; set; }
        }

        public class Member
        {
            public int id { get; set; }
            public string formula { get; set; }
        }

        public class Formula
        {
            public string dimension { get; set; }
            public List<Scope> scope { get; set; }
            public List<Member> members { get; set; }
        }

        // Model JSON Object
        public class Model
        {
            /// <summary>
            /// These property names are lower-case because they are filled from the modelLight JSON
            /// reply by JsonConvert in GetModel.
            /// </summary>
            public string model { get; set; }
            public string type { get; set; }

            // Dimensions list
            public List<Dimension> dimensions { get; set; }
        }

        /// <summary>
        /// Fetches the whole model through GetModel and returns only its dimension list;
        /// isBreakback is forwarded into the request's query string.
        /// </summary>
        public static List<Dimension> getDimensions(string applicationUrl, string authToken, string modelName, bool isBreakback = false)
        {
            return GetModel(applicationUrl, authToken, modelName, isBreakback).dimensions;
        }

        /// <summary>
        /// Fetches the model without the breakback flag and reduces it to names through the Model
        /// overload below.
        /// </summary>
        public static List<string> getDimensionNames(string applicationUrl, string authToken, string modelName)
        {
            return getDimensionNames(GetModel(applicationUrl, authToken, modelName));
        }

        public class ModelInfo
        {
            public string model { get; set; }
            public string type { get; set; }
            public string status { get; set; }

            /// <summary>
            /// A materialized model shows its bare name; otherwise the model name is put into the
            /// Export_Model_Not_Generated resource format.
            /// </summary>
            public override string ToString()
            {
                String sRetval = model;
                if (!this.Materialized)
                {
                    sRetval = String.Format(NorvoNor.Properties.Resources.Export_Model_Not_Generated, this.model);
                }
                return sRetval;
            }

            /// <summary>
            /// A substring test, so any status containing "unmaterialized" counts as not
            /// materialized, and it is case-sensitive. Because status is read directly, this needs
            /// a non-null status.
            /// </summary>
            public Boolean Materialized { get { return !this.status.Contains("unmaterialized"); } }
        }

        /// <summary>
        /// Sends model, dimension and type as a string dictionary to the addDimension endpoint at
        /// NeonGlobals.serverUrl with NeonGlobals.authToken, and discards the string reply.
        /// </summary>
        public static void AddDimension(string applicationUrl, string authToken, string modelName, string sDimName, string sDimType)
        {
            Dictionary<string, string> oParams = new Dictionary<string, string>();
            oParams.Add("model", modelName);
            oParams.Add("dimension", sDimName);
            oParams.Add("type", sDimType);
            ApiHelper.Execute<string>(NeonGlobals.serverUrl + "/api/model/addDimension", "POST", NeonGlobals.authToken, oParams);
        }
        /// <summary>
        /// Same body and call pattern as AddDimension, sent to the changeDimensionType endpoint.
        /// </summary>
        public static void ChangeDimensionType(string applicationUrl, string authToken, string modelName, string sDimName, string sDimType)
        {
            Dictionary<string, string> oParams = new Dictionary<string, string>();
            oParams.Add("model", modelName);
            oParams.Add("dimension", sDimName);
            oParams.Add("type", sDimType);
            ApiHelper.Execute<string>(NeonGlobals.serverUrl + "/api/model/changeDimensionType", "POST", NeonGlobals.authToken, oParams);
        }
        /// <summary>
        /// Sends only model and dimension, with no type entry.
        /// </summary>
        public static void DeleteDimension(string applicationUrl, string authToken, string modelName, string sDimName)
        {
            Dictionary<string, string> oParams = new Dictionary<string, string>();
            oParams.Add("model", modelName);
            oParams.Add("dimension", sDimName);
            ApiHelper.Execute<string>(NeonGlobals.serverUrl + "/api/model/deleteDimension", "POST", NeonGlobals.authToken, oParams);
        }

        /// <summary>
        /// Builds a synchronous GET on the modelLight endpoint and deserializes the reply as a
        /// Model. Utilities.BaseAddress is static, so the address set here stays in place for later
        /// Utilities calls too.
        /// </summary>
        private static Model GetModel(string applicationUrl, string authToken, string modelName, bool isBreakback = false)
        {
            // Get the data for the specified model
            Utilities.BaseAddress = applicationUrl;
            var oRequest = new RestRequest(Method.GET);
            oRequest.AddHeader("X-AUTH-TOKEN", authToken);
            oRequest.RequestFormat = DataFormat.Json;

            // The model name is escaped so spaces and slashes stay inside one path segment. For
            // example "Sales Plan" becomes "api/modeldesigner/modelLight/Sales%20Plan".
            String method = $"api/modeldesigner/modelLight/" + Uri.EscapeDataString(modelName);
            // The flag is appended only when true, and bool.ToString yields "True", giving
            // "...?isBreakback=True"; when false the query is omitted entirely.
            if (isBreakback)
            {
                method += $"?isBreakback={isBreakback.ToString()}";
            }
            oRequest.Resource = method;
            return JsonConvert.DeserializeObject<Model>(Utilities.ExecuteHttpRequest(oRequest));
        }

        /// <summary>
        /// Copies each dimension's name in list order; a model with an empty dimension list yields
        /// an empty list.
        /// </summary>
        public static List<string> getDimensionNames(Model modelData)
        {
            var dimensionNames = new List<string>();

            for (var i = 0; i < modelData.dimensions.Count; i++)
            {
                dimensionNames.Add(modelData.dimensions[i].dimension);
            }

            return dimensionNames;
        }

        /// <summary>
        /// Returns the AsyncState at once, and ApiHelper.ExecuteAsync fills it later. It uses the
        /// same modelLight path as GetModel, with no request body, a default cancellation token and
        /// no progress callback.
        /// </summary>
        public static AsyncState<Model> getModelAsync(string modelName)
        {
            AsyncState<Model> oAsyncState = new AsyncState<Model>();
            ApiHelper.ExecuteAsync(NeonGlobals.serverUrl + "/api/modeldesigner/modelLight/" + Uri.EscapeDataString(modelName), "GET", NeonGlobals.authToken, null, oAsyncState, default, null);
            return oAsyncState;
        }

        #region Export/Import

        /// <summary>
        /// Call the export service to export a model and return the raw response.
        /// </summary>
        /// <param name="sIncludeData">none, no_data, include_data</param>
        public static IRestResponse Export(string sAppURL, string sAuthToken, string sIncludeData, ModelInfo model)
        {
            Utilities.BaseAddress = sAppURL;
            var oRequest = new RestRequest(Method.GET);
            oRequest.AddHeader("X-AUTH-TOKEN", sAuthToken);
            oRequest.RequestFormat = DataFormat.Json;

            // ESM data sources use a separate export endpoint with its own option names, so the
            // data option is remapped for them.
            if (model.type == TYPE_ESMSOURCE)
            {
                // Only "none" maps to "no_data"; any other input, including "no_data" itself,
                // becomes "include_data".
                sIncludeData = sIncludeData == DATAOPTION_NONE ? DATAOPTION_NODATA : DATAOPTION_INCLUDEDATA;
                oRequest.Resource = string.Format("api/dataSource/export/{0}?option={1}", Uri.EscapeDataString(model.model), sIncludeData);
            }
            else
                oRequest.Resource = string.Format("/api/model/export/v2/{0}?includeData={1}", Uri.EscapeDataString(model.model), sIncludeData);

            // The raw IRestResponse is returned without checking it, so the caller reads the
            // status and the content.
            return Utilities.ExecuteHttpRequestRaw(oRequest);
        }

        /// <summary>
        /// Uploads the file at sFilePath as a multipart "file" field to the import endpoint and
        /// returns the reply body as text.
        /// </summary>
        public static string Import(string sFilePath, string sModelName, string sAppURL, string sAuthToken)
        {
            Utilities.BaseAddress = sAppURL;

            var oRequest = new RestRequest(Method.POST);
            oRequest.AddHeader("X-AUTH-TOKEN", sAuthToken);
            oRequest.RequestFormat = DataFormat.Json;
            oRequest.Resource = string.Format("/api/model/import");
            oRequest.AddFile("file", sFilePath);
            // modelName is sent only when it is non-empty, so a null or empty name leaves the
            // parameter off the request.
            if (!String.IsNullOrEmpty(sModelName))
            {
                oRequest.AddParameter("modelName", sModelName);
            }

            IRestResponse oResponse = Utilities.ExecuteHttpRequestRaw(oRequest);
            return oResponse.Content;
        }
        #endregion

        /// <summary>
        /// Lists every model as ModelInfo, whose status drives Materialized and the text ToString
        /// shows.
        /// </summary>
        public static List<ModelInfo> GetAllModels()
        {
            return ApiHelper.Execute<List<ModelInfo>>(NeonGlobals.serverUrl + "/api/model/allModels", "GET", NeonGlobals.authToken);
        }

        /// <summary>
        /// Pairs a formula cell with its normalized form; it is used as a HashSet element, so
        /// equality and hashing are defined by both cells.
        /// </summary>
        public class NormalizedFormula
        {
            public UiDataPoint cell;
            public UiDataPoint normalizedCell;

            /// <summary>
            /// Two instances are equal when both cell and normalizedCell are equal by
            /// UiDataPoint.Equals; any other kind of object falls back to reference equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is NormalizedFormula objNormalizedFormula)
                {
                    return this.cell.Equals(objNormalizedFormula.cell)
                        && this.normalizedCell.Equals(objNormalizedFormula.normalizedCell);
                }
                else
                    return base.Equals(obj);
            }

            /// <summary>
            /// Adds the two cell hashes, so pairs that Equals matches hash alike as long as
            /// UiDataPoint's hash agrees with its Equals. A pair with swapped cells gets the same
            /// hash but is not equal.
            /// </summary>
            public override int GetHashCode()
            {
                return this.cell.GetHashCode() + this.normalizedCell.GetHashCode();
            }
        }

        /// <summary>
        /// Posts the whole set and replaces the caller's reference with the set the server returns,
        /// which is why the parameter is passed by ref.
        /// </summary>
        public static void NormalizeNeonFormulas(ref HashSet<NormalizedFormula> listFormulas)
        {
            listFormulas = ApiHelper.Execute<HashSet<NormalizedFormula>>(NeonGlobals.serverUrl + "/api/model/normalizeCells", "POST", NeonGlobals.authToken, listFormulas, false);
        }
    }
}
