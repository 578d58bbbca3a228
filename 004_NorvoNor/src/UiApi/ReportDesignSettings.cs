/*
 * Holds one report design setting: maxAttributesPerDataCell.
 */
using Newtonsoft.Json.Linq;

namespace NorvoNor.UiApi
{
    public class ReportDesignSettings
    {
        public int maxAttributesPerDataCell;
    }
}
