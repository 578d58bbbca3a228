/*
 * Wraps the model setup endpoints of the server. Every method appends a fixed path to
 * applicationUrl and passes the token and the flag false to ApiHelper.Execute, which returns the
 * deserialized result. Because each path starts with "/", applicationUrl is joined as given, so a
 * trailing slash on it doubles the slash. Only GetModelSetupRequest and GetModels send no request
 * object.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{ 
    public class ModelSetupDesign
    {
        public static UiObject GetModelSetupRequest(string applicationUrl, string authToken)
        {
            // Uses GET with no body; the UiObject it returns is the object the POST methods below
            // take as requestObject.
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/get", "GET", authToken, false);
        }

        public static UiObject GetModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/refresh", "POST", authToken, requestObject, false);
        }

        public static UiObject SaveModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/save", "POST", authToken, requestObject, false);
        }

        public static UiObject DeleteModelSetup(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/delete", "POST", authToken, requestObject, false);
        }

        public static UiObject CreateModel(string applicationUrl, string authToken, UiObject requestObject)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/createModel", "POST", authToken, requestObject, false);
        }

        public static UiObject DeleteModel(string applicationUrl, string authToken, UiObject requestObject)
        {
            // Posts to the "clear" endpoint, not to a "delete" path.
            return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/clear", "POST", authToken, requestObject, false);
        }

        public static List<string> GetModels(string applicationUrl, string authToken)
        {
            // Posts without a body and reads a plain list of names from the file cabinet's adhoc
            // run-models path, not from a modelSetup path.
            return ApiHelper.Execute<List<string>>(applicationUrl + "/api/ui/fileCabinet/runModels/adhoc", "POST", authToken, false);
        }

        public static UiObject LockUnlockModel(string applicationUrl, string authToken, UiObject requestObject, bool bLockModel)
        {
            // Only the endpoint differs between the two branches: true posts to lock and false
            // posts to unlock, each with the same request object.
            if (bLockModel)
                return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/lock", "POST", authToken, requestObject, false);
            else
                return ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/modelSetup/unlock", "POST", authToken, requestObject, false);
        }
    }
}
