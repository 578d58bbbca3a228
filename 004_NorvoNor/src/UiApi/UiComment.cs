/*
 * Shape of a comment response: a status code, a message and a Data object with the comment,
 * context and task ids and a summary.
 */
using Newtonsoft.Json;

namespace NorvoNor.UiApi
{
    public class UiComment
    {
        public string StatusCode { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
    }

    public class Data
    {
        public string CommentId { get; set; }
        public string ContextId { get; set; }
        public bool IsMain { get; set; }
        public string CommentSummary { get; set; }
        public string TaskId { get; set; }
    }
}
