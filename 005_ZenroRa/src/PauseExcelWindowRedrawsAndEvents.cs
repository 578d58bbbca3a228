/*
 * Turns Excel application settings off for the length of a guard's scope and restores them when
 * the scope ends. With the selection-change flag set, only events and alerts are switched.
 * Otherwise, screen updating, events and alerts are turned off, and by default the current
 * calculation mode is saved in the instance before calculation is set to manual. On scope end,
 * that path also runs column autofit before screen updating resumes, restores the saved
 * calculation mode and invalidates ribbon controls. The reference count is static, so every
 * instance of this class shares it.
 */
using Microsoft.Office.Interop.Excel;
using NorvoNor;

namespace ZenroRa
{
    /// <summary>
    ///   A 'scoped lifetime guard' that prevents redrawing of the window for long as the guard is alive.
    ///   It also allows configuring all other necessary settings to speed up a long operation.
    /// </summary>
    public class PauseExcelWindowRedrawsAndEvents : ScopedLifetimeBase
    {
        private bool m_bOnSelectionChangedExcelEvent;
        private bool m_bDisableAutoCalculation;
        /// <summary>
        /// Defaults to automatic, so if reading the current mode fails, the restore sets automatic
        /// calculation.
        /// </summary>
        Microsoft.Office.Interop.Excel.XlCalculation m_eExcelCalculationMode = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic;

        static private int m_iRefCount = 0;

        /// <summary>
        ///   Constructs an instance of PauseExcelWindowRedrawsAndEvents for the current method.
        /// </summary>
        /// <param name="bOnSelectionChangedExcelEvent">whether only events and alerts are paused.</param>
        /// <param name="bDisableAutoCalculation">whether to replace auto with manual calculation mathod.</param>
        public PauseExcelWindowRedrawsAndEvents(bool bOnSelectionChangedExcelEvent = false, bool bDisableAutoCalculation = true) : base()
        {
            m_bOnSelectionChangedExcelEvent = bOnSelectionChangedExcelEvent;
            m_bDisableAutoCalculation = bDisableAutoCalculation;

            Increment_CallFromDerivedCtor();
        }

        protected override void OnScopeStart()
        {
            if (m_bOnSelectionChangedExcelEvent)
            {
                NeonGlobals.excelApplication.EnableEvents = false;
                NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.DisplayAlerts = false; });
            }    
            else
            {
                NeonGlobals.excelApplication.ScreenUpdating = false;
                NeonGlobals.excelApplication.EnableEvents = false;
                NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.DisplayAlerts = false; });

                if (m_bDisableAutoCalculation)
                {
                    // The mode is read before calculation is switched to manual, so the saved
                    // value is the mode in force before the scope began.
                    NeonExtensions.TRY_CATCH_EAT(() => { m_eExcelCalculationMode = NeonGlobals.excelApplication.Calculation; });
                    NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual; });
                }
            }
        }

        protected override void OnScopeEnd()
        {
            if (m_bOnSelectionChangedExcelEvent)
            {
                NeonGlobals.excelApplication.EnableEvents = true;
                NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.DisplayAlerts = true; });
            }
            else
            {
                // Autofit runs while screen updating is still off, before it is turned back on
                // below.
                RangeProcessor.RangeProcessorExcel.ApplyColumnAutoFit();

                NeonGlobals.excelApplication.ScreenUpdating = true;
                NeonGlobals.excelApplication.EnableEvents = true;
                NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.DisplayAlerts = true; });

                if (m_bDisableAutoCalculation)
                {
                    // Puts back the mode that this same instance captured in OnScopeStart.
                    NeonExtensions.TRY_CATCH_EAT(() => { NeonGlobals.excelApplication.Calculation = m_eExcelCalculationMode; });
                }

                Ribbon.invalidateControls();
            }
        }

        protected override int iRefCount { get => m_iRefCount; set => m_iRefCount=value; }
    }
}
