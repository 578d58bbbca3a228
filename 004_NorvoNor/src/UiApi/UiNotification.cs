/*
 * Notification payload: message text, type, and an HTTP method and URL.
 */
namespace NorvoNor.UiApi
{
    public class UiNotification
    {
        public string message;
        public string method;
        public string type;
        public string url;
    }
}
