/*
 * Result flag with an accompanying message returned by a server call.
 */
namespace NorvoNor.UiApi
{
    public class UiStatus
    {
        public bool status;
        public string message;
    }
}
