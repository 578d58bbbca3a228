/*
 * UiAction describes a user action: how it is shown, through icon, label and options with a
 * default and a selected value, and the UiEvent it fires. UiEvent holds the uri, the method and
 * string parameters for that call.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class UiAction
    {
        public string name { get; set; }
        public string type { get; set; }
        public UiEvent @event { get; set; }
        public string icon { get; set; }
        public string label { get; set; }
        public string defaultOption { get; set; }
        public List<string> options { get; set; }
        public string selected { get; set; }
    }

    public class UiEvent
    {
        public string uri { get; set; }
        public string method { get; set; }
        public Dictionary<string, string> @params { get; set; }
    }
}
