/*
 * Carries API failure text as an exception and turns server replies into user messages. A reply
 * that parses as JSON with a "message" field yields that field; otherwise the raw text is shown.
 * Handle must be called by whoever catches the error, because construction alone shows nothing.
 */
namespace NorvoNor.UiApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    public class ApiError : Exception
    {
        private IEnumerable<string> _errors;

        public ApiError(string message, List<string> errors) : base(message)
        {
            _errors = errors.AsEnumerable();
        }

        public ApiError(List<string> errors) : base("Errors")
        {
            _errors = errors.AsEnumerable();
        }

        /// <summary>
        /// This overload leaves the error list null, so Handle falls back to Message.
        /// </summary>
        public ApiError(string message) : base(message)
        {
        }

        public IEnumerable<string> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// Returns the "message" property of a JSON reply, or sDefault when the text is not JSON of
        /// that shape or has no such field; parse errors are swallowed.
        /// </summary>
        public static string FromResult(string sResult, string sDefault)
        {
            try
            {
                var oMessageResult = JsonConvert.DeserializeObject<MessageResult>(sResult);

                if (!oMessageResult.IsNull() && !oMessageResult.message.IsNull())
                {
                    return oMessageResult.message;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return sDefault;

        }

        //Will do it lazily instead of calling at constructor levels to avoid breaking existing catch clauses
        public void Handle()
        {
            if (!Errors.IsNull() && Errors.Count() > 0)
            {
                // Only the first listed error is shown. It is passed as both input and fallback,
                // so text that is not JSON is displayed as it stands.
                UserNotification.ShowMessage(FromResult(Errors.First(), Errors.First()), null, false);
            }
            else
            {
                UserNotification.ShowMessage(FromResult(Message, Message), null, false);
            }
        }

        private struct MessageResult
        {
            public string message { get; set; }


            public string Result { get; set; }
            public string Status { get; set; }
        }

        /// <summary>
        /// Parses the same way as FromResult but reads "Result" and logs parse failures.
        /// </summary>
        public static string GetPublishedResult(string sResult, string sDefault)
        {
            try
            {
                var oMessageResult = JsonConvert.DeserializeObject<MessageResult>(sResult);

                if (!oMessageResult.IsNull() && !oMessageResult.Result.IsNull())
                {
                    return oMessageResult.Result;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            return sDefault;

        }
    }
}
