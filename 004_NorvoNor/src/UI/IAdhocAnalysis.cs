namespace NorvoNor.UI
{
	/// <summary>
	/// The ad-hoc analysis service that InstanceManager.AdhocAnalysis holds.
	/// </summary>
	public interface IAdhocAnalysis
	{
	}
}
