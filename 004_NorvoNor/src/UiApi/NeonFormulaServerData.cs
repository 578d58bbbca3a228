/*
 * Pairs one cell with its formula data; ServerData sends a list of these and reads one back.
 */
namespace NorvoNor.UiApi
{
    public class NeonFormulaServerData
    {
        public UiDataPoint cell;
        public NeonFormulaData value;

        public NeonFormulaServerData(UiDataPoint oCell, NeonFormulaData oValue)
        {
            cell = oCell;
            value = oValue;
        }
    }
}
