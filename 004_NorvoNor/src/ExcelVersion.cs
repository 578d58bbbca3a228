namespace NorvoNor
{
    /// <summary>
    /// Excel's Application.Version strings for the releases the add-in has to tell apart.
    /// </summary>
    public static class ExcelVersion
    {
        public const string Excel_2013 = "15.0";
    }
}
