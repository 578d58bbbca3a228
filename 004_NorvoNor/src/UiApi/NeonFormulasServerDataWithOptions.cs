/*
 * Carries the cell and value list plus a free-form options map in one request or response.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class NeonFormulasServerDataWithOptions
    {
        public NeonFormulasServerData values;
        public Dictionary<string, object> options;
    }
}
