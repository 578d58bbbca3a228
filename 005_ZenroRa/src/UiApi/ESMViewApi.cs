/*
 * Opens, refreshes, designs and saves EsmView reports through the server's ui endpoints. GetView
 * and GetViewDesign build their own request objects from an id, a model and a name. RefreshView,
 * RefreshProperties and the save methods send back a UiObject or LayoutProps the caller already
 * holds. A boolean flag on RefreshView and GetViewDesign picks between endpoints, and SaveView
 * picks save or save-as depending on whether a new name is given.
 */
using System;
using System.Collections.Generic;
using NorvoNor.UiApi;
using NorvoNor;
using static NorvoNor.UiApi.ApiHelper;
using ReportDesignMethodApi = ZenroRa.ReportDesignApi.ReportDesignMethodApi;
using BaseTypesBool = System.Boolean;
using BaseTypesString = System.String;

namespace ZenroRa.UiApi
{
	class ESMViewApi
	{
        public static UiObject GetView(BaseTypesString applicationUrl, BaseTypesString authToken, String sId, BaseTypesString model, BaseTypesString reportName)
        {
            // The request sets the type to "EsmView" and wraps the single model in a list under
            // "models".
            var requestObject = new ReportObject();
            var models = new List<BaseTypesString>();
            models.Add(model);
            requestObject.id = sId;
            requestObject.name = reportName;
            requestObject.type = "EsmView";
            requestObject.@params = new Dictionary<String, Object>();
            requestObject.@params.Add("models", models);
            var uiObject = Execute<UiObject>(applicationUrl + "/api/ui/esmView/open", "POST", authToken, requestObject);
            return uiObject;
        }

        public static UiObject RefreshView(BaseTypesString applicationUrl, BaseTypesString authToken, UiObject reportObject,  BaseTypesBool bDesignViewMode)
		{
			// When bDesignViewMode is true, the refresh goes to the designer endpoint; when false,
			// to the viewer endpoint. The body is the same either way.
			var responseObject = Execute<UiObject>(applicationUrl + (bDesignViewMode ? "/api/ui/esmViewDesigner/refresh" : "/api/ui/esmView/refresh"), "POST", authToken, reportObject);
			return responseObject;
		}

		public static UiObject RefreshProperties(BaseTypesString applicationUrl, BaseTypesString authToken, UiObject esmView)
		{
			return Execute<UiObject>(applicationUrl + "/api/ui/esmViewDesigner/refreshProperties", "POST", authToken, esmView);
		}

        public static UiObject GetViewDesign(BaseTypesString applicationUrl, BaseTypesString authToken, BaseTypesString sId, BaseTypesString sModelName, BaseTypesString reportName, BaseTypesBool bGetProperties)
        {
			// Here the model and report name travel in a "{SELECTED_DROPDOWNS}" map keyed "model"
			// and "name", not in a models list as in GetView.
			var requestObject = new UiObject();
			requestObject.id = sId;
			var dropDowns = new Dictionary<string, string>();
			dropDowns.Add("model", sModelName);
			dropDowns.Add("name", reportName);
			requestObject.@params = new Dictionary<string, object>();
			requestObject.@params.Add("{SELECTED_DROPDOWNS}", dropDowns);
			// bGetProperties true fetches designProperties, false fetches designReport, with the
			// same request body.
			string sPath = bGetProperties ? "/api/ui/esmViewDesigner/designProperties" : "/api/ui/esmViewDesigner/designReport";
			var responseObject = Execute<UiObject>(applicationUrl + sPath, "POST", authToken, requestObject);
			return responseObject;
		}

        public static ReportDesignMethodApi.LayoutProps SaveView(BaseTypesString applicationUrl, BaseTypesString authToken, ReportDesignMethodApi.LayoutProps oLayoutProps, String sSaveAsReportName)
		{
			String sSaveAsIn = "/api/ui/esmViewDesigner/saveReportAndProperties";
			// A null or empty sSaveAsReportName keeps the plain save, and any other value switches
			// to save-as. The name only chooses the endpoint and is not added to the request here.
			if (!String.IsNullOrEmpty(sSaveAsReportName))
			{
				sSaveAsIn = "/api/ui/esmViewDesigner/saveAsReportAndProperties";
			}
			var layout = Execute<ReportDesignMethodApi.LayoutProps>(applicationUrl + sSaveAsIn, "POST", authToken, oLayoutProps);
			return layout;
		}

		public static UiObject SavedataView(BaseTypesString applicationUrl, BaseTypesString authToken, UiObject reportObject)
		{
            var responseObject = Execute<UiObject>(applicationUrl + "/api/ui/esmView/save", "POST", authToken, reportObject);
            // The sheet-changed state is reset once the save went through; a failed save throws
            // above and keeps the changes marked as unsaved.
            NeonGlobals.m_oSheetChangedState.Reset(false);
			return responseObject;
		}
    }
}
