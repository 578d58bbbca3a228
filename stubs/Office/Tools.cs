// Stand-in for the VSTO runtime (Microsoft.Office.Tools) and for Excel's application events: Excel and
// VSTO are not on these machines. The host example (stubs/ExcelHost) creates the add-in as VSTO would,
// asks it for its ribbon and automation object, and raises the events when the user acts.
using System;

namespace Microsoft.Office.Tools
{
	/// <summary>The base of a VSTO add-in: the host calls Startup/Shutdown and asks for the ribbon and automation object.</summary>
	public abstract class AddInBase
	{
		public event EventHandler Startup;
		public event EventHandler Shutdown;

		protected virtual object RequestComAddInAutomationService() => null;

		protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

		public object GetAutomationObject() => RequestComAddInAutomationService();

		public Microsoft.Office.Core.IRibbonExtensibility GetRibbonExtensibility() => CreateRibbonExtensibilityObject();

		public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

		public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
	}
}

namespace Microsoft.Office.Interop.Excel
{
	public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
	public delegate void AppEvents_SheetActivateEventHandler(object Sh);
	public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
	public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

	/// <summary>The application events; the host raises them as the user edits, selects and switches sheets.</summary>
	public partial class Application
	{
		public event AppEvents_SheetChangeEventHandler SheetChange;
		public event AppEvents_SheetActivateEventHandler SheetActivate;
		public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
		public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
		public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

		public void RaiseSheetChange(Worksheet oSheet, Range oTarget) { if (EnableEvents) SheetChange?.Invoke(oSheet, oTarget); }
		public void RaiseSheetActivate(Worksheet oSheet) { if (EnableEvents) SheetActivate?.Invoke(oSheet); }
		public void RaiseSheetSelectionChange(Worksheet oSheet, Range oTarget) { if (EnableEvents) SheetSelectionChange?.Invoke(oSheet, oTarget); }
		public void RaiseWorkbookActivate(Workbook oBook) { if (EnableEvents) WorkbookActivate?.Invoke(oBook); }

		public bool RaiseWorkbookBeforeClose(Workbook oBook)
		{
			bool bCancel = false;
			WorkbookBeforeClose?.Invoke(oBook, ref bCancel);
			return bCancel;
		}
	}
}
