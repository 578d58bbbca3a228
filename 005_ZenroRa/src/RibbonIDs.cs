/*
 * Answers the ribbon's get-pressed and get-visible callbacks for the shared Ribbon class. The
 * answer comes from state kept elsewhere: the current menu and submenu selection and the
 * design-properties flags in NeonGlobals, the ad hoc formatting retention mode, per-sheet ad hoc
 * formatting storage, the document's shared POV autorefresh mode, the item selected in each option
 * dropdown, and the logging flags. Neither callback throws: an exception is shown to the user and
 * the result falls back to false.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using NorvoNor;
using Microsoft.Office.Core;
using ZenroRa.UiApi;
using Application = Microsoft.Office.Interop.Excel.Application;
using ZenroRa.RangeProcessor;
using static NorvoNor.Helpers.Document2ContentBinding;

namespace ZenroRa
{
    ///<summary>
    ///  This Ribbon class contains RibbonId event handlers for all ribbon items within the 
    ///  NEON excel spreadsheet application.  When adding new ribbon items to this add in, 
    ///  please create its respective ribbon event handler if you planning to handle it here.
    ///</summary>
    public partial class Ribbon
    {
        /// <summary>
        /// A control whose id equals the current menu or submenu selection counts as pressed before
        /// the switch is reached, so the switch only decides for other ids.
        /// </summary>
        public bool IsButtonToggled(Office.IRibbonControl control)
        {
            try
            {
                if (control.Id == NeonGlobals.currentMenuSelection || control.Id == NeonGlobals.currentSubMenuSelection)
                {
                    return true;
                }

                switch (control.Id)
                {
                    // The one properties button tracks whichever design submenu is active; for a
                    // formatted report it reads the report flag, for an ad hoc view the view flag,
                    // and under any other submenu it breaks to false.
                    case RibbonIdDesignReportProperties:
                        if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
                        {
                            return NeonGlobals.bReportDesignPropertiesMode;
                        }
                        else if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
                        {
                            return NeonGlobals.bViewDesignPropertiesMode;
                        }
                        break;
                    // Each retention-mode button is pressed only when the mode from
                    // GetRetentionMode equals its own value, so the three behave as a radio group.
                    case RibbonIdPressAdhocFormattingDisabled:
                        return AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Disabled;
                    case RibbonIdPressAdhocFormattingStaticRefreshOnly:
                        return AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Static;
                    case RibbonIdPressAdhocFormattingDynamic:
                        return AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Dynamic;
                    case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
                        // The fill-on-zoom-in state is read from the active sheet's stored
                        // options; when FromSheet returns null the case breaks and the button
                        // shows unpressed.
                        AdhocFormattingStorage adhocOptions = AdhocFormattingStorage.FromSheet(NeonGlobals.excelApplication.ActiveSheet, false);
                        if (!adhocOptions.IsNull())
                        {
                            return (adhocOptions).GetFillFormatsOnZoomIn();
                        }
                        break;
                    case RibbonIdPressModelLockUnlock:
                        return IsModelLocked();
                    case RibbonIdPressEBRAutorefreshOff:
                    case RibbonIdPressEBRAutorefreshSheet:
                    case RibbonIdPressEBRAutorefreshDocument:
                        // "Off" maps to the Off autorefresh mode, which is also what a document with no
                        // stored mode reads, so such a document shows Off as pressed.
                        var sharedDocumentContentMode = SharedDocumentContent.GetPOVAutorefresh();

                        // Only the button whose id and mode agree returns true; for example, in
                        // Sheet mode the Sheet button is pressed while Off and Document break to
                        // false.
                        if ((control.Id == RibbonIdPressEBRAutorefreshOff && sharedDocumentContentMode == SharedDocumentContent.POVAutoRefresh.Off) ||
                            (control.Id == RibbonIdPressEBRAutorefreshSheet && sharedDocumentContentMode == SharedDocumentContent.POVAutoRefresh.Sheet) ||
                            (control.Id == RibbonIdPressEBRAutorefreshDocument && sharedDocumentContentMode == SharedDocumentContent.POVAutoRefresh.Document))
                        {
                            return true;
                        }
                        break;
                    // The task pane button is never shown as pressed.
                    case RibbonIdCTP:
                        return false;
                    case RibbonIdAdhocOptionDisplayCodeToggle:
                        // Each option toggle compares the item selected in its parent dropdown
                        // with its own item id; for example, if the suppress-rows dropdown has
                        // Zeros selected, only the Zeros toggle returns true and None, Blanks and
                        // Both return false.
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionDisplay) == RibbonIdAdhocOptionDisplayCode;
                    case RibbonIdAdhocOptionDisplayLabelToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionDisplay) == RibbonIdAdhocOptionDisplayLabel;
                    case RibbonIdAdhocOptionSuppressRowsNoneToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressRows) == RibbonIdAdhocOptionSuppressRowsNone;
                    case RibbonIdAdhocOptionSuppressRowsZerosToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressRows) == RibbonIdAdhocOptionSuppressRowsZeros;
                    case RibbonIdAdhocOptionSuppressRowsBlanksToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressRows) == RibbonIdAdhocOptionSuppressRowsBlanks;
                    case RibbonIdAdhocOptionSuppressRowsBothToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressRows) == RibbonIdAdhocOptionSuppressRowsBoth;
                    case RibbonIdAdhocOptionSuppressColsNoneToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressCols) == RibbonIdAdhocOptionSuppressColsNone;
                    case RibbonIdAdhocOptionSuppressColsZerosToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressCols) == RibbonIdAdhocOptionSuppressColsZeros;
                    case RibbonIdAdhocOptionSuppressColsBlanksToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressCols) == RibbonIdAdhocOptionSuppressColsBlanks;
                    case RibbonIdAdhocOptionSuppressColsBothToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionSuppressCols) == RibbonIdAdhocOptionSuppressColsBoth;
                    case RibbonIdAdhocOptionIndentOffToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionIndent) == RibbonIdAdhocOptionIndentOff;
                    case RibbonIdAdhocOptionIndentOnToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionIndent) == RibbonIdAdhocOptionIndentOn;
                    case RibbonIdAdhocOptionNumberFormatCurrencyToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionNumberFormat) == RibbonIdAdhocOptionNumberFormatCurrency;
                    case RibbonIdAdhocOptionNumberFormatPercentageToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionNumberFormat) == RibbonIdAdhocOptionNumberFormatPercentage;
                    case RibbonIdAdhocOptionNumberFormatNumericToggle:
                        return GetSelectedItemIdEx(RibbonIdAdhocOptionNumberFormat) == RibbonIdAdhocOptionNumberFormatNumeric;
                    case RibbonIdAdhocOptionShowAlwaysToggle:
                        // Unlike the dropdown-backed toggles, this one reads a shared global flag
                        // directly.
                        return NeonGlobals.m_oAdhocPropertiesShowAlways.IsTrue;
                    case RibbonIdPressCommentSetting:
                        // The comment setting button is never shown as pressed.
                        return false;
                    case RibbonIdPressInfoEnableApiLoggingDropdown:
                        return NorvoNor.NeonGlobals.isApiLoggingEnabled;
                    case RibbonIdPressInfoEnableDebugLoggingDropdown:
                        return NorvoNor.NeonGlobals.iDebugLoggingEnabled;
                }
            }
            catch (Exception e)
            {
                // The message is shown and control falls through to the false return below.
                UserNotification.ShowMessage(e.Message);
            }

            // Reached by ids not listed in the switch, by cases that break, and after an
            // exception.
            return false;
        }

        /// <summary>
        /// Decides tab visibility: no tab is visible while IsEmbeddedContainer reports true, and
        /// otherwise only the Neon tab id is visible.
        /// </summary>
        public bool GetRibbonTabVisible(Office.IRibbonControl control)
        {
            try
            {
                // This check comes first, so every control, including the Neon tab, is hidden when
                // it reports true.
                if (ThisAddIn.IsEmbeddedContainer(pbTestForInvisibleRibbon: true))
                {
                    return false;
                }

                if (control.Id == RibbonIdNeonTab)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Unlike IsButtonToggled, the whole exception object is passed to ShowMessage
                // rather than only its message.
                UserNotification.ShowMessage(e);
            }

            return false;
        }
    }
}
