/*
 * Holds one notification for a user: its id, text and read flag.
 */
namespace NorvoNor.UiApi
{
    public class AsyncNotification
    {
        public string id { get; set; }
        public string userId { get; set; }
        public bool isRead { get; set; }
        public string message { get; set; }
    }
}
