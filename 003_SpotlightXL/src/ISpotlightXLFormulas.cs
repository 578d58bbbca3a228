using System.Runtime.InteropServices;

namespace SpotlightXL
{
	/// <summary>
	///		The worksheet functions that Excel calls on the automation add-in, e.g. =SpotlightData(…).
	/// </summary>
	[ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISpotlightXLFormulas
	{
		object SpotlightData(object oSetData, string sDefinition);

		object SpotlightMetadata(string sDefinition);

		object SpotlightComments(string Metadata);

		object SpotlightFormula(string formula);
	}
}
