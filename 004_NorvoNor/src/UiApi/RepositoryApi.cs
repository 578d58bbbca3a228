/*
 * Sends file-cabinet repository requests through ApiHelper: listing and searching tree items,
 * adding folders, moving, renaming, deleting and marking favorites. It also renames and deletes
 * views, reports, calculation scripts and snapshots. Each method builds one request object and
 * posts it. Most target NeonGlobals.serverUrl with NeonGlobals.authToken, while DeleteView,
 * DeleteCalcScript, DeleteReport and DeleteESMView take the application URL and token as
 * arguments. Several endpoints expect extra values inside a "params" dictionary, keyed by names
 * such as "models", "newName", "snapshotId" or "{SELECTED_DROPDOWNS}", and the type strings
 * "Adhoc", "Executive" and "EsmView" are sent literally.
 */
using System.Collections.Generic;
using NorvoNor.UiApi;
using System.Threading;

namespace NorvoNor.UiApi
{
    public class RepositoryApi
    {
        /// <summary>
        /// Posts repositoryType, mode and parentId to getItems and returns the direct children the
        /// server lists.
        /// </summary>
        public static List<RepositoryTreeItem> GetChildren(string repositoryType, string mode, string parentItemId, string filter)
        {
            GetRepositoryTreeItemsRequest oRequest = new GetRepositoryTreeItemsRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.mode = mode;
            oRequest.parentId = parentItemId;
            
            return ApiHelper.Execute<List<RepositoryTreeItem>>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/getItems", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// Returns the AsyncState at once. bSyncAllChildren picks getHierarchy instead of getItems,
        /// and both are sent the same body, including rootId. No progress callback is passed.
        /// </summary>
        public static AsyncState<List<RepositoryTreeItem>> GetChildrenAsync(string repositoryType, string mode, bool bSyncAllChildren, string parentItemId, string filter, string rootId,
            CancellationToken ct = default)
        {
            GetRepositoryTreeItemsRequest getRepositoryTreeItemsRequest = new GetRepositoryTreeItemsRequest();
            getRepositoryTreeItemsRequest.repositoryType = repositoryType;
            getRepositoryTreeItemsRequest.mode = mode;
            getRepositoryTreeItemsRequest.parentId = parentItemId;
            getRepositoryTreeItemsRequest.rootId = rootId;

            AsyncState<List<RepositoryTreeItem>> oAsyncState = new AsyncState<List<RepositoryTreeItem>>();
            string sServiceMethod = string.Empty;
            if (bSyncAllChildren)
                sServiceMethod = "/api/ui/fileCabinet/getHierarchy";
            else
                sServiceMethod = "/api/ui/fileCabinet/getItems";

            ApiHelper.ExecuteAsync(NeonGlobals.serverUrl + sServiceMethod, "POST", NeonGlobals.authToken, getRepositoryTreeItemsRequest, oAsyncState, ct, null);
            return oAsyncState;
        }

        /// <summary>
        /// SetSearchBy turns eSearchBy into the request's search-by value, and bExactMatch picks
        /// "exact" and otherwise "contains". The pattern is sent as given.
        /// </summary>
        public static List<SearchRepositoryTreeItemsResult> Search(string sRepositoryType, string mode, string sParentItemId, SearchBy eSearchBy, string sSearchPattern, bool bExactMatch)
        {
            SearchRepositoryTreeItemsRequest oRequest = new SearchRepositoryTreeItemsRequest();
            oRequest.repositoryType = sRepositoryType;
            oRequest.mode = mode;
            oRequest.search = sSearchPattern;
            oRequest.parentId = sParentItemId;
            oRequest.SetSearchBy(eSearchBy);
            oRequest.filter = bExactMatch ? "exact" : "contains";

            return ApiHelper.Execute<List<SearchRepositoryTreeItemsResult>>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/searchItems", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// Unlike Search, a null pattern is sent as "" here, so the request body always carries a
        /// string.
        /// </summary>
        public static AsyncState<List<SearchRepositoryTreeItemsResult>> SearchAsync(string sRepositoryType, string mode, string sParentItemId, SearchBy eSearchBy, string sSearchPattern, bool bExactMatch, CancellationToken ct = default)
        {
            SearchRepositoryTreeItemsRequest searchRepositoryTreeItemsRequest = new SearchRepositoryTreeItemsRequest();
            searchRepositoryTreeItemsRequest.repositoryType = sRepositoryType;
            searchRepositoryTreeItemsRequest.mode = mode;
            searchRepositoryTreeItemsRequest.search = string.IsNullOrEmpty(sSearchPattern) ? "" : sSearchPattern;
            searchRepositoryTreeItemsRequest.parentId = sParentItemId;
            searchRepositoryTreeItemsRequest.SetSearchBy(eSearchBy);
            searchRepositoryTreeItemsRequest.filter = bExactMatch ? "exact" : "contains";

            AsyncState<List<SearchRepositoryTreeItemsResult>> oAsyncState = new AsyncState<List<SearchRepositoryTreeItemsResult>>();
            ApiHelper.ExecuteAsync(NeonGlobals.serverUrl + "/api/ui/fileCabinet/searchItems", "POST", NeonGlobals.authToken, searchRepositoryTreeItemsRequest, oAsyncState, ct, null);

            return oAsyncState;
        }

        /// <summary>
        /// Posts to addFolder; type is passed through as given, so the created item kind is chosen
        /// by the caller's string.
        /// </summary>
        public static RepositoryTreeItem AddNewItem(string repositoryType, string mode, string parentItemId, string name, string type)
        {
            AddRepositoryTreeItemRequest oRequest = new AddRepositoryTreeItemRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.mode = mode;
            oRequest.parentId = parentItemId;
            oRequest.name = name;
            oRequest.type = type;
            return ApiHelper.Execute<RepositoryTreeItem>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/addFolder", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// Sends sourceId and targetId and returns the item the server reports after the move.
        /// </summary>
        public static RepositoryTreeItem MoveItem(string repositoryType, string mode, string sourceItemId, string destinationItemId)
        {
            MoveRepositoryTreeItemRequest oRequest = new MoveRepositoryTreeItemRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.mode = mode;
            oRequest.sourceId = sourceItemId;
            oRequest.targetId = destinationItemId;
            return ApiHelper.Execute<RepositoryTreeItem>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/moveItem", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// Sends no mode, only the repository type, the item id and the new name.
        /// </summary>
        public static RepositoryTreeItem RenameItem(string repositoryType, string id, string sNewName)
        {
            RenameRepositoryItemRequest oRequest = new RenameRepositoryItemRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.sourceId = id;
            oRequest.name = sNewName;

            return ApiHelper.Execute<RepositoryTreeItem>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/renameFolder", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// The RepositoryTreeItem the server returns is discarded.
        /// </summary>
        public static void DeleteItem(string repositoryType, string id, string name)
        {
            DeleteRepositoryItemRequest oRequest = new DeleteRepositoryItemRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.sourceId = id;
            oRequest.name = name;

            ApiHelper.Execute<RepositoryTreeItem>(NeonGlobals.serverUrl + "/api/ui/fileCabinet/deleteFolder", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// bRemove switches between removeFavorite and addFavorite; both are sent the same body and
        /// return the updated item.
        /// </summary>
        public static RepositoryTreeItem Add2Favorite(string repositoryType, string id, bool bRemove)
        {
            AddItem2FavoriteRequest oRequest = new AddItem2FavoriteRequest();
            oRequest.repositoryType = repositoryType;
            oRequest.sourceId = id;

            return ApiHelper.Execute<RepositoryTreeItem>(NeonGlobals.serverUrl + (bRemove ? "/api/ui/fileCabinet/removeFavorite" : "/api/ui/fileCabinet/addFavorite"), "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// An ad hoc view rename needs the model too, sent as a one-element array under "models"
        /// next to "newName", with type "Adhoc".
        /// </summary>
        public static void RenameView(string sId, string sModelName, string sOldViewName, string sNewViewName)
        {
            RenameParams oParams = new RenameParams();
            oParams.id = sId;
            oParams.name = sOldViewName;
            oParams.type = "Adhoc";

            oParams.@params = new Dictionary<string, object>();
            oParams.@params.Add("models", new string[] { sModelName });
            oParams.@params.Add("newName", sNewViewName);

            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/adhoc/rename", "POST", NeonGlobals.authToken, oParams);
        }

        /// <summary>
        /// The view is identified by id plus a "{SELECTED_DROPDOWNS}" entry that holds the model
        /// and name. It uses the given applicationUrl and authToken rather than the globals.
        /// </summary>
        public static UiObject DeleteView(string applicationUrl, string authToken, string sViewId, string sModelName, string sViewName)
        {
            UiObject oUiObject = new UiObject();
            oUiObject.id = sViewId;

            Dictionary<string, string> oSelectedDropdowns = new Dictionary<string, string>();
            oSelectedDropdowns.Add("model", sModelName);
            oSelectedDropdowns.Add("name", sViewName);
            oUiObject.@params = new Dictionary<string, object>();
            oUiObject.@params.Add("{SELECTED_DROPDOWNS}", oSelectedDropdowns);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/adhocDesigner/delete", "POST", authToken, oUiObject);
        }

        /// <summary>
        /// Reports carry no model, so params holds only "newName", and type is "Executive".
        /// </summary>
        public static void RenameReport(string sId, string sOldName, string sNewName)
        {
            RenameParams oParams = new RenameParams();
            oParams.id = sId;
            oParams.name = sOldName;
            oParams.type = "Executive";

            oParams.@params = new Dictionary<string, object>();
            oParams.@params.Add("newName", sNewName);

            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/report/rename", "POST", NeonGlobals.authToken, oParams);
        }

        /// <summary>
        /// Sets neither id nor type; the script is identified by its old name and the model list,
        /// which is sent as a List rather than an array.
        /// </summary>
        public static UiObject RenameCalculation(string sModel, string sOldName, string sNewName)
        {
            RenameParams oParams = new RenameParams();
            oParams.name = sOldName;
            List<string> models = new List<string>();
            models.Add(sModel);
            oParams.@params = new Dictionary<string, object>();
            oParams.@params.Add("models", models);
            oParams.@params.Add("newName", sNewName);

            return ApiHelper.Execute<UiObject>(NeonGlobals.serverUrl + "/api/ui/calcScript/rename", "POST", NeonGlobals.authToken, oParams);
        }

        /// <summary>
        /// Sends a ReportObject with the script name and a one-model "models" list to the given
        /// applicationUrl.
        /// </summary>
        public static UiObject DeleteCalcScript(string applicationUrl, string authToken, string sModel, string sName)
        {
            ReportObject oReportObject = new ReportObject();
            List<string> models = new List<string>();
            models.Add(sModel);
            oReportObject.name = sName;
            oReportObject.@params = new Dictionary<string, object>();
            oReportObject.@params.Add("models", models);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/calcScript/deleteItem", "POST", authToken, oReportObject);
        }

        /// <summary>
        /// Same shape as DeleteView, but the dropdown dictionary holds only "name" and no model.
        /// </summary>
        public static UiObject DeleteReport(string applicationUrl, string authToken, string sReportId, string reportName)
        {
            UiObject oUiObject = new UiObject();
            oUiObject.id = sReportId;

            Dictionary<string, string> oSelectedDropdowns = new Dictionary<string, string>();
            oSelectedDropdowns.Add("name", reportName);
            oUiObject.@params = new Dictionary<string, object>();
            oUiObject.@params.Add("{SELECTED_DROPDOWNS}", oSelectedDropdowns);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/report/delete", "POST", authToken, oUiObject);
        }

        /// <summary>
        /// Same body layout as RenameView, with type "EsmView" and the esmView rename endpoint.
        /// </summary>
        public static void RenameESMView(string sId, string sModelName, string sOldViewName, string sNewViewName)
        {
            RenameParams oParams = new RenameParams();
            oParams.id = sId;
            oParams.name = sOldViewName;
            oParams.type = "EsmView";

            oParams.@params = new Dictionary<string, object>();
            oParams.@params.Add("models", new string[] { sModelName });
            oParams.@params.Add("newName", sNewViewName);

            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/esmView/rename", "POST", NeonGlobals.authToken, oParams);
        }

        /// <summary>
        /// Same body layout as DeleteView, posted to the esmViewDesigner delete endpoint.
        /// </summary>
        public static UiObject DeleteESMView(string applicationUrl, string authToken, string sViewId, string sModelName, string sViewName)
        {
            UiObject oUiObject = new UiObject();
            oUiObject.id = sViewId;

            Dictionary<string, string> oSelectedDropdowns = new Dictionary<string, string>();
            oSelectedDropdowns.Add("model", sModelName);
            oSelectedDropdowns.Add("name", sViewName);
            oUiObject.@params = new Dictionary<string, object>();
            oUiObject.@params.Add("{SELECTED_DROPDOWNS}", oSelectedDropdowns);

            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/esmViewDesigner/delete", "POST", authToken, oUiObject);
        }

        /// <summary>
        /// Snapshots are identified only through params: "snapshotId" and "newName", with no id
        /// field set.
        /// </summary>
        internal static void RenameSnapshot(string sSnapshotId, string sNewName)
        {
            UiObject oUiObject = new UiObject();
            oUiObject.@params = new Dictionary<string, object>() {
            { "snapshotId" , sSnapshotId },
            { "newName" , sNewName } };

            ApiHelper.Execute<object>(NeonGlobals.serverUrl + "/api/ui/snapshot/rename", "POST", NeonGlobals.authToken, oUiObject);
        }

        /// <summary>
        /// Sends only "snapshotId" in params, and the returned UiObject is discarded.
        /// </summary>
        public static void DeleteSnapshot(string sId)
        {
            UiObject oUiObject = new UiObject();
            oUiObject.@params = new Dictionary<string, object>() { { "snapshotId", sId } };

            ApiHelper.Execute<UiObject>(NeonGlobals.serverUrl + "/api/ui/snapshot/delete", "POST", NeonGlobals.authToken, oUiObject);
        }

        public class RenameParams
        {
            public string id;
            public string name;
            public string type;
            public Dictionary<string, object> @params;
        }
    }
}
