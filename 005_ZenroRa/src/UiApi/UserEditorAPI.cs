/*
 * Fetches the user list with a GET and posts an edited list back. The save response is read as a
 * string and dropped, so SaveUserList returns nothing.
 */
using NorvoNor.UiApi;

namespace ZenroRa.UiApi
{
    class UserEditorAPI
    {
        public static UiObject GetUserList(string applicationUrl, string authToken)
        {
            return ApiHelper.Execute<UiObject>(applicationUrl + @"/api/ui/user/get", "GET", authToken);
        }
        public static void SaveUserList(string applicationUrl, string authToken,UiObject userEditorObject)
        {
            ApiHelper.Execute<string>(applicationUrl + @"/api/ui/user/save" , "POST", authToken, userEditorObject);
        }
    }
}
