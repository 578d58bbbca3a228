namespace NorvoNor
{
    /// <summary>
    /// Cell reference values as the formula manager displays them ("A1 value").
    /// </summary>
    public class CellRef
    {
        /// <summary>
        /// True when the text carries the invalid-reference message instead of a cell value.
        /// </summary>
        public static bool IsErrorMessage(string sText)
        {
            return !string.IsNullOrEmpty(sText) && sText.Contains(Properties.Resources.ExcelCellReference_Invalid);
        }
    }
}
