/*
 * Holds a cell's string value together with two integer coordinates.
 */
namespace ExcelShared.RangeProcessor
{
    public class GridCell
    {
        public int R { get; set; }
        public int C { get; set; }
        public string Value { get; set; }
    }
}
