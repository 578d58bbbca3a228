// Stand-in for the PowerPoint and Word interop assemblies: Office is not on these machines. Only the
// names and members that the project's code uses are here; the rest of Word is 004's own shim.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public partial interface Application
	{
		MsoTriState Visible { get; set; }
		Presentations Presentations { get; }
		Presentation ActivePresentation { get; }
		int HWND { get; }
		COMAddIns COMAddIns { get; }
	}

	public partial interface Presentations
	{
		int Count { get; }
		Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue);
	}

	public partial interface Presentation
	{
		DocumentWindows Windows { get; }
	}

	public partial interface DocumentWindows
	{
		DocumentWindow this[int Index] { get; }
	}

	public partial interface DocumentWindow
	{
		void Activate();
	}
}

namespace Microsoft.Office.Interop.Word
{
	public partial interface Document
	{
		void Activate();
	}
}
