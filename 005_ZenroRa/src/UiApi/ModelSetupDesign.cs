/*
 * Calls the model setup endpoints and lists runnable models. Most methods are single
 * ApiHelper.Execute calls that POST a caller's UiObject and return a UiObject, and LockUnlockModel
 * picks its path from a flag. GetModels merges the adhoc and esm name lists from GetModelsEx into
 * ModelInfo items, each of which records which list it came from.
 */
using NorvoNor.UiApi;
using System.Collections.Generic;

namespace ZenroRa.UiApi
{
    public class ModelSetupDesign
    {
        /// <summary>
        /// Pairs a model name with whether it came from the esm list.
        /// </summary>
        public class ModelInfo
        {
            public string m_sName;
            public bool m_bEsmModel;
            public ModelInfo(string sName, bool bEsmModel)
            {
                m_sName = sName;
                m_bEsmModel = bEsmModel;
            }

            /// <summary>
            /// Returns only the name, so a control that displays items through ToString shows plain
            /// model names.
            /// </summary>
            override public string ToString()
            {
                return m_sName;
            }
        }

        public static UiObject GetModelSetupRequest(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/get", "GET", authToken);
        }

        public static UiObject GetModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/refresh", "POST", authToken, requestObject);
        }

        public static UiObject PublishHierarchies(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/publishHierarchies", "POST", authToken, requestObject);
        }

        public static UiObject DeleteDimensionHierarchy(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/deleteHierarchies", "POST", authToken, requestObject);
        }        

        public static UiObject SaveModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/save", "POST", authToken, requestObject);
        }

        public static UiObject DeleteModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/delete", "POST", authToken, requestObject);
        }

        public static UiObject CreateModel(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/createModel", "POST", authToken, requestObject);
        }

        /// <summary>
        /// DeleteModel posts to the clear path, while DeleteModelSetup posts to delete.
        /// </summary>
        public static UiObject DeleteModel(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelSetup/clear", "POST", authToken, requestObject);
        }

        /// <summary>
        /// Adhoc models always come first, and esm models are appended only when
        /// bAnalyticalModelsOnly is false. For example, adhoc names A and B with esm name C give A,
        /// B by default and A, B, C with false, where C carries m_bEsmModel true.
        /// </summary>
        public static List<ModelInfo> GetModels(string applicationUrl, string authToken, bool bAnalyticalModelsOnly = true)
        {
            List<ModelInfo> listModels = GetModelsEx(applicationUrl, NeonGlobals.authToken, false);
            if (!bAnalyticalModelsOnly)
            {
                listModels.AddRange(GetModelsEx(applicationUrl, NeonGlobals.authToken, true));
            }
            return listModels;
        }

        public static List<ModelInfo> GetModelsEx(string applicationUrl, string authToken, bool bEsmModel)
        {
            // The flag selects the esm or adhoc path, and the POST has no body. If Execute
            // returned null, the ForEach call below would throw NullReferenceException.
            List<string> listModelNames = ApiHelper.Execute<List<string>>(applicationUrl + (bEsmModel ? @"/api/ui/fileCabinet/runModels/esm" : @"/api/ui/fileCabinet/runModels/adhoc"), "POST", authToken);
            List<ModelInfo> listModels = new List<ModelInfo>();
            listModelNames.ForEach(sModelName => listModels.Add(new ModelInfo(sModelName, bEsmModel)));
            return listModels;
        }

        public static UiObject LockUnlockModel(string applicationUrl, string authToken, UiObject requestObject, bool bLockModel)
        {
            // bLockModel true posts to lock and false posts to unlock, with the same request body
            // in both cases.
            return ApiHelper.Execute<UiObject>(applicationUrl + (bLockModel ? @"/api/ui/modelSetup/lock" : @"/api/ui/modelSetup/unlock"), "POST", authToken, requestObject);
        }
    }
}
