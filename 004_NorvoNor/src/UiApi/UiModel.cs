/*
 * A model entry with its type, data source and status, plus a wrapper holding a list of them.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class UiModel
    {
        public string model { get; set; }
        public string type { get; set; }
        public string dataSource { get; set; }
        public string status { get; set; }
    }

    public class UiModels
    {
        public List<UiModel> uiModels { get; set; }
    }
}
