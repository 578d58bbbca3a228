/*
 * A COM-visible automation object that lets outside callers drive the ad hoc analysis sheet the
 * same way the ribbon does. Most members check the server connection, and the view-editing ones
 * also require the ad hoc submenu to be active, before passing a named button action to Ribbon or
 * a pivot to DragdropWnd. OpenView is the entry point that activates the ad hoc worksheet,
 * switches to that submenu and loads the requested model and view. Every member catches exceptions
 * and shows them through UserNotification instead of rethrowing, so callers see a failure only as
 * no effect or a null return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

using NorvoNor;
using ZenroRa.UiApi;
using NorvoNor.UiApi;


namespace ZenroRa
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("1B4316CE-8E48-43AE-8566-855025D66865")]
    public  class  AdhocView : IAdhocView
    {
        /// <summary>
        /// Guard for the view-editing members; it compares against the same submenu name OpenView
        /// toggles to, so calling them while another submenu is selected throws, and the caller's
        /// catch turns that into a user message.
        /// </summary>
        private void CheckAdhocMode()
        {
            if (NeonGlobals.currentSubMenuSelection != "RunAdhocView")
                throw (new Exception("Adhoc View must be open for the current operation to proceed"));
        }

        public void OpenView(String sModelName, String sViewName)
        {
            try
            {
                Common.CheckConnection();

                Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdAdhoc, true).Activate();

                // The menu selection is set first and the submenu toggle runs only when ad hoc
                // mode is not already the current submenu.
                if (NeonGlobals.currentSubMenuSelection != "RunAdhocView")
                {
                    NeonGlobals.currentMenuSelection = "AdhocAnalysis";
                    Ribbon.OnSubMenuToggleActionEx("RunAdhocView");
                }

                // The order matters: the model is refreshed before FindView looks up the view by
                // name, and GetDefaultView runs last.
                Ribbon.RefreshModels(sModelName);

                Ribbon.FindView(sViewName, false);                
                
                Ribbon.GetDefaultView(true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }
    
        public void ZoomIn(bool bZoom2Leaf)
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                // bZoom2Leaf chooses between two ribbon actions: true sends PressZoomIn2Leaf,
                // false sends PressZoomIn.
                Ribbon.OnButtonActionEx(bZoom2Leaf ? "PressZoomIn2Leaf" : "PressZoomIn");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }       

        public void ZoomOut()
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                Ribbon.OnButtonActionEx("PressZoomOut");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void KeepOnly()
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                Ribbon.OnButtonActionEx("PressKeepOnly");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void RemoveOnly()
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                Ribbon.OnButtonActionEx("PressRemoveOnly");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void Refresh()
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                Ribbon.OnButtonActionEx("PressRefresh");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void SubmitData()
        {
            try
            {
                Common.CheckConnection();

                CheckAdhocMode();

                // Submitting data maps onto the ribbon's save action, PressSave.
                Ribbon.OnButtonActionEx("PressSave");
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public void Pivot(int iSourceRow, int iSourceColumn, int iDestinationRow, int iDestinationColumn)
        {
            try
            {
                Common.CheckConnection();
                CheckAdhocMode();
                // The four coordinates go through unchanged as the source and destination cells of
                // the pivot.
                DragdropWnd.DoPivot(iSourceRow, iSourceColumn, iDestinationRow, iDestinationColumn);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }
        }

        public Excel.Worksheet GetSheet()
        {
            // Stays null if fetching the sheet throws; unlike the other members this one neither
            // checks the connection nor requires ad hoc mode.
            Excel.Worksheet oSheet = null;
            
            try
            {
                oSheet = Ribbon.getWorkSheet(Ribbon.NeonSheetIDs.SheetIdAdhoc, true);
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return (oSheet);
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IAdhocView; it
        /// returns the model names in the order GetModels lists them, or null after a failure
        /// rather than an empty array.
        /// </summary>
        string[] IAdhocView.GetModels()
        {
            String[] arrResults = null;

            try
            {
                Common.CheckConnection();

                arrResults = UiApi.ModelSetupDesign.GetModels(NeonGlobals.serverUrl, NeonGlobals.authToken, true).Select(oModelInfo => { return (oModelInfo.m_sName); }).ToArray();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            return (arrResults);
        }

        string[] IAdhocView.GetViews(string sModel)
        {
            String[] arrResults = null;

            try
            {
                Common.CheckConnection();

                // Get the list of view

                List<ReportObject> oReportObjects = UiApi.AdhocAnalysisApi.GetViews(NeonGlobals.serverUrl, NeonGlobals.authToken, sModel, false, false);
                List<String> oViews = new List<String>();

                foreach (ReportObject oView in oReportObjects)
                {
                    // New and select entries are skipped, so a list of five objects containing one
                    // new and one select entry yields three view names.
                    if (oView.IsNew() || oView.IsSelect())
                        continue;

                    oViews.Add(oView.name);
                }

                arrResults = oViews.ToArray();
            }
            catch (Exception ex)
            {
                UserNotification.ShowMessage(ex);
            }

            // Null when the lookup failed, whereas a model with no qualifying views gives an empty
            // array.
            return (arrResults);
        }
    }
}
