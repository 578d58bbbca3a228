/*
 * Attaches to a running Excel, PowerPoint or Word through COM, or starts one when none is
 * registered, then makes it visible, ensures it has at least one open workbook, presentation or
 * document, and brings its window to the front. Each of the three entry points passes the
 * application's COM add-in collection to FindSpotlightObject, which looks the add-in up by name.
 * FindSpotlightObject then hands it to GetSpotlightObject, which connects the add-in and polls for
 * its automation object. The PowerPoint and Word variants also report, through an out flag,
 * whether they had to create the application.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using NorvoNor.Hooks;
using NorvoNor.Properties;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Application = Microsoft.Office.Interop.Excel.Application;
using PPApplication = Microsoft.Office.Interop.PowerPoint.Application;
using WDApplication = Microsoft.Office.Interop.Word.Application;


namespace NorvoNor.Helpers
{
    public class InterprocHelper
    {

        public static dynamic FindSpotlightObject(COMAddIns oComAddins, string sSpotlightAddinName)
        {
            COMAddIn oSpotLightAddin = null;
            try
            {
                // The add-in collection's Item takes its key by ref as an object, so the name is
                // boxed first. A failed lookup is only logged, which leaves oSpotLightAddin null
                // for the check below.
                object oAddinName = sSpotlightAddinName;
                oSpotLightAddin = oComAddins.Item(ref oAddinName);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            
            // A missing add-in is reported; the message throws, so GetSpotlightObject is not reached.
            if (oSpotLightAddin == null) 
            {
                UserNotification.ShowMessage(string.Format(Resources.FindSpotlightObject_AddinNotAvailable, sSpotlightAddinName), null, true);
            }

            var oSpotlightObject = GetSpotlightObject(oSpotLightAddin);

            // Connecting can still leave no automation object after polling, so that case gets its
            // own message.
            if (oSpotlightObject == null)
            {
                UserNotification.ShowMessage("SpotlightXL addin is not available", null, true);
            }
            return oSpotlightObject;
        }

        public static dynamic GetSpotlightObject(COMAddIn oSpotlightAddin)
        {           
            // Setting Connect loads the add-in, but its Object may not be published at once. The
            // loop reads it up to 10 times, sleeping 100 ms after each miss, so it waits about one
            // second at most before returning null.
            oSpotlightAddin.Connect = true;
            dynamic oSpotlightObject = null;
            var i = 0;
            while (oSpotlightObject == null && i < 10)
            {
                i++;
                oSpotlightObject = oSpotlightAddin.Object;
                if (oSpotlightObject == null)
                {
                    Thread.Sleep(100);
                }
            }
            return oSpotlightObject;
        }
        
        public static dynamic GetSpotlightInExcel()
        {
            Application app = null;
            try
            {
                // GetActiveObject throws when no instance is registered. The exception is logged
                // and app stays null, which leads to creating a new instance.
                app = Marshal.GetActiveObject("Excel.Application") as Application;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            if (app == null)
            {
                app = CreateExcelInstance();
            }
            if (app == null)
            {
                throw new Exception("Can not aquire Excel instance");
            }
            app.Visible = true;
            // A workbook is added when none is open, so ActiveWorkbook is non-null for the
            // Activate call.
            if (app.Workbooks.Count == 0)
            {
                app.Workbooks.Add();
            }
            app.ActiveWorkbook.Activate();
            // Hwnd is an int, so it is wrapped in an IntPtr for the native call.
            NativeMethods.SetForegroundWindow(new IntPtr(app.Hwnd));
            return FindSpotlightObject(app.COMAddIns, "SpotlightXL");
        }

        public static Application CreateExcelInstance()
        {
            using (var loader = new SpotlightLoader())
            {
                // The instance is created by CLSID inside the SpotlightLoader scope, and the
                // loader is disposed as soon as creation returns.
                return (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            }
        }
        /// <summary>
        /// bNewProcessStarted becomes true whenever no running instance was found and creation was
        /// attempted. If creation also yields null, the exception below follows.
        /// </summary>
        public static dynamic GetSpotlightInPPT(out bool bNewProcessStarted)
        {
            bNewProcessStarted = false;
            PPApplication app = null;
            try
            {
                app = Marshal.GetActiveObject("PowerPoint.Application") as PPApplication;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            if (app == null)
            {
                using (var loader = new SpotlightLoader())
                {
                    app = Activator.CreateInstance(Type.GetTypeFromProgID("PowerPoint.Application")) as PPApplication;
                }
                bNewProcessStarted = true;
            }
            if (app == null)
            {
                throw new Exception("Can not aquire PowerPoint instance");
            }
            // PowerPoint's Visible is an Office tri-state, not a bool.
            app.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
            if (app.Presentations.Count == 0)
            {
                app.Presentations.Add();
            }
            // Office collections are one-based, so Windows[1] is the presentation's first window.
            app.ActivePresentation.Windows[1].Activate();
            NativeMethods.SetForegroundWindow(new IntPtr(app.HWND));
            return FindSpotlightObject(app.COMAddIns, "SpotlightPPT");
        }

        public static dynamic GetSpotlightInWord(out bool bNewProcessStarted)
        {
            bNewProcessStarted = false;
            WDApplication app = null;
            try
            {
                app = Marshal.GetActiveObject("Word.Application") as WDApplication;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            if (app == null)
            {
                using (var loader = new SpotlightLoader())
                {
                    app = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application")) as WDApplication;
                }
                bNewProcessStarted = true;
            }
            if (app == null)
            {
                throw new Exception("Can not aquire PowerPoint instance");
            }
            app.Visible = true;
            if (app.Documents.Count == 0)
            {
                app.Documents.Add();
            }
            app.ActiveDocument.Activate();

            dynamic xSpotlightObject = FindSpotlightObject(app.COMAddIns, "SpotlightWord");

            // Word's window is brought forward using the Hwnd read from the add-in object, not
            // from the application. This happens only when that object was obtained.
            if (xSpotlightObject != null)
            {
                NativeMethods.SetForegroundWindow((IntPtr)xSpotlightObject.Hwnd);
            }
            return xSpotlightObject;
        }
    }
}
