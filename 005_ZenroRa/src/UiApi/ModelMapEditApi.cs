/*
 * Wraps the model map editor endpoints. Only GetModelMap returns data; it passes the model name as
 * the name query parameter. Save, the pull call and move are POSTs whose response is read as a
 * string and dropped, so callers get nothing back from them.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class ModelMapEditApi
    {
        public static UiObject GetModelMap(string applicationUrl, string authToken,string modelName)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/modelMapEditor?name="+ modelName , "GET", authToken);
        }
        public static void SaveModelMap(string applicationUrl, string authToken,UiObject modelObject)
        {
            ApiHelper.Execute<string>(applicationUrl + @"/api/ui/modelMapEditor/save" , "POST", authToken, modelObject);
        }
        public static void PullHAModel(string applicationUrl, string authToken)
        {
            ApiHelper.Execute<string>(applicationUrl + @"/api/ui/modelMapEditor/HACPM", "POST", authToken);
        }
        public static void MoveModelData(string applicationUrl, string authToken, UiObject modelObject)
        {
            ApiHelper.Execute<string>(applicationUrl + @"/api/ui/modelMapEditor/move", "POST", authToken, modelObject);
        }
    }
}
