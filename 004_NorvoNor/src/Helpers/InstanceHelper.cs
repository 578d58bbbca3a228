/*
 * Answers two start-up questions once per process and caches each answer in a nullable static. The
 * first-instance check holds a named mutex whose name depends on the Office application type; for
 * Excel, no mutex is made when the application is not under user control. The other check caches
 * the result of the add-in loader call.
 */
using System;
using System.Threading;

namespace NorvoNor.Helpers
{
    public class InstanceHelper
    {
        static Mutex mutexFirstInstance; 

        static bool? m_bFirstInstanceStartedByUser;
        static bool? m_bStartedBySpotlight;

        public static bool IsFirstInstanceStartedByUser()
        {
            if (m_bFirstInstanceStartedByUser == null)
            {
                // Set to false before trying, so an exception or a missing mutex leaves false
                // cached and the check never runs again.
                m_bFirstInstanceStartedByUser = false;
                try
                {
                    if (mutexFirstInstance.IsNull())
                    {
                        mutexFirstInstance = InitFirstInstanceMutex();
                    }
                    if (mutexFirstInstance.NotNull())
                    {
                        // The constructor asked for initial ownership, so when this process
                        // created the mutex the wait succeeds and adds a second hold; ReleaseMutex
                        // drops only that hold, and the mutex stays held while the static field
                        // keeps it.
                        if (mutexFirstInstance.WaitOne(TimeSpan.Zero, true))
                        {
                            mutexFirstInstance.ReleaseMutex();
                            m_bFirstInstanceStartedByUser = true;
                        }
                        else
                        {
                            // Another process holds the mutex, so this handle is discarded.
                            mutexFirstInstance.Dispose();
                            mutexFirstInstance = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                   Logger.Log(ex, LogLevel.Error);
                }
            }

            return m_bFirstInstanceStartedByUser.Value;
        }

        static Mutex InitFirstInstanceMutex()
        {
            try
            {
                var sAppKey = "{DFB8A66B-BD9E-4B2F-8CA9-56DF9BA037EA}";
                switch (NorvoNorCF.Get.OfficeAppType)
                {
                    case OfficeApp.Excel:
                        // Excel's UserControl is false when Excel was started by automation rather
                        // than by the user, and in that case no mutex is created.
                        if (((Microsoft.Office.Interop.Excel.Application)NorvoNorCF.Get.Application).UserControl == false)
                            return null;
                        sAppKey = "{DD8A23A4-2B19-4E4F-ACBE-A94C9394CC39}";
                        break;
                    case OfficeApp.PPT:
                        sAppKey = "{5171E035-A78F-434E-AE14-543BA9A622ED}";
                        break;
                    case OfficeApp.Word:
                        sAppKey = "{DF16CFDF-5719-4CE2-A502-8DBA284AFC0E}";
                        break;
                }
                return new Mutex(true, sAppKey);

            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }
            return null; 
        }


        public static bool IsStartedBySpotlight()
        {
            if (m_bStartedBySpotlight == null)
            {
                m_bStartedBySpotlight = SpotlightLoader.LoadSpotlightAddin();
            }
            return m_bStartedBySpotlight.Value;
        }

    }
}
