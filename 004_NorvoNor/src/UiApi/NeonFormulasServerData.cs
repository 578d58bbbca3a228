/*
 * A list of cell and value pairs, in the order they were sent or received.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
	public class NeonFormulasServerData : List<NeonFormulaServerData>
	{
	}
}
