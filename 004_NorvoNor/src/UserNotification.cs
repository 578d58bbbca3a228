/*
 * Presents messages to the user in three ways: modal error dialogs and message boxes, a yes/no
 * confirmation, and a timed status-bar text on the host application that can blink. While
 * ErrorSuppressor reports suppression, string messages are handed to it instead of shown, and
 * confirmations answer yes. The status-bar path keeps its state in static fields shared by every
 * caller. These are a duration timer that clears the text, an optional flashing timer that
 * alternates the text with a blank, and a flag saying whether a message is up, so starting a new
 * message first clears any earlier one.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

#endregion

namespace NorvoNor
{
    public class UserNotification
    {
        public static void ShowMessage( Exception oEx, IWin32Window oParentWnd = null, bool bSuppressCOMInteropExceptions = false )
        {
            // The exception is logged at Error before any filtering, so suppressed COM and binder
            // exceptions still reach the log.
            NorvoNor.Logger.Log(oEx, LogLevel.Error);

            if( bSuppressCOMInteropExceptions && oEx != null )
            {
                if( oEx is COMException || oEx is RuntimeBinderException )
                {
                    return;
                }
            }

            // An exception with an empty message is logged but not shown; otherwise the dialog
            // gets the short message plus the full ToString text as details.
            if( oEx.Message.Length > 0 )
            {
                GridErrorDlg messageBox = new GridErrorDlg();
                messageBox.Message = oEx.Message;
                messageBox.Details = oEx.ToString();
                messageBox.ShowDialog( oParentWnd );
            }
        }

        public static void ShowMessage(string sMessage, IWin32Window oParentWnd = null, bool bShowAndThrow = false)
        {
            if (sMessage.Length > 0)
            {
                // String messages are logged at Info, and only when non-empty.
                Logger.Log(sMessage, LogLevel.Info);
                if(ErrorSuppressor.IsErrorsSuppressed())
                {
                    ErrorSuppressor.AddError(sMessage);
                }
                else
                {
                    // UI events stay disabled for the lifetime of the modal box; with no parent
                    // given, an AppWndWrapper built from 0 is used as owner.
                    using (new DisableUIEvents())
                    {
                        System.Windows.Forms.IWin32Window wnd = oParentWnd == null ? new AppWndWrapper(0L) : (System.Windows.Forms.IWin32Window)oParentWnd;
                        System.Windows.Forms.MessageBox.Show(wnd, sMessage, NorvoNorCF.Get.ProductName);
                    }
                }
            }
            // Throws an exception with an empty message even when the text was empty or only
            // queued to ErrorSuppressor.
            if (bShowAndThrow) throw new Exception("");
        }

        public static void ShowDownloadMessage(string sMessage, string sDownloadMessage, IWin32Window oParentWnd = null, bool bShowAndThrow = false)
        {
            // Same flow as the string ShowMessage but without logging, using MessageBoxEx with the
            // extra download text.
            if (sMessage.Length > 0)
            {
                if (ErrorSuppressor.IsErrorsSuppressed())
                {
                    ErrorSuppressor.AddError(sMessage);
                }
                else
                {
                    using (new DisableUIEvents())
                    {
                        System.Windows.Forms.IWin32Window wnd = oParentWnd == null ? new AppWndWrapper(0L) : (System.Windows.Forms.IWin32Window)oParentWnd;
                        MessageBoxEx.Show(wnd, sMessage, sDownloadMessage);
                    }
                }
            }
            if (bShowAndThrow) throw new Exception("");
        }

        public static void ShowNonModalMessage(string sMessage, int iDuration = 4000, int iFlashFrequency = -1)
        {
            if (sMessage.Length > 0)
            {
                ShowNonModalMessageEx(true, sMessage, iDuration, iFlashFrequency);
            }
        }

        #region Static methods

        private static void ShowNonModalMessageEx(bool bDisplay, string sMessage = "", int iDuration = 0, int iFlashFrequency = -1)
        {
            if (bDisplay)
            {
                ResetNonModalMessage();

                // With a positive frequency the text blinks. m_bPulseState starts false, so the
                // first PulseMessage shows the text, and each tick of iFlashFrequency ms flips
                // between the text and a single space. With 500 ms and the default 4000 ms
                // duration, the text is visible from 0, 1000, 2000 and 3000 ms until the duration
                // timer clears it.
                if (iFlashFrequency > 0)
                {
                    m_sMessage = sMessage;
                    m_bPulseState = false;
                    PulseMessage();

                    m_oFlashingTimer = new System.Windows.Forms.Timer();
                    m_oFlashingTimer.Interval = iFlashFrequency;
                    m_oFlashingTimer.Tick += new EventHandler(OnFlashingTimer);
                    m_oFlashingTimer.Start();
                }
                else
                {
                    DisplayNonModalMessage(true, sMessage);
                }

                // The duration timer is created in both branches; after iDuration ms it calls
                // ResetNonModalMessage.
                m_oTimer = new System.Windows.Forms.Timer();
                m_oTimer.Interval = iDuration;
                m_oTimer.Tick += new EventHandler(OnTimerElapsed);
                m_oTimer.Start();
            }
            else
            {
                if (m_oFlashingTimer != null)
                {
                    m_oFlashingTimer.Stop();
                    m_oFlashingTimer = null;
                }
                DisplayNonModalMessage(false);
            }

            // Set last, so the ResetNonModalMessage call at the start of a new display sees the
            // previous message's state.
            m_bNonModalMessageDisplayed = bDisplay;
        }

        private static void DisplayNonModalMessage(bool bDisplay, string sMessage = "")
        {
            try
            {
                // Nothing is written while the host is not ready, and any failure of the
                // late-bound call is swallowed.
                if (!NorvoNorCF.Get.ApplicationReady) return;
                if (bDisplay)
                {
                    dynamic oApp = NorvoNorCF.Get.Application;
                    oApp.StatusBar = sMessage;
                }
                else
                {
                    dynamic oApp = NorvoNorCF.Get.Application;
                    // Assigns boolean false instead of text to the host's late-bound StatusBar
                    // property.
                    oApp.StatusBar = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private static void PulseMessage()
        {
            m_bPulseState = !m_bPulseState;
            DisplayNonModalMessage(true, m_bPulseState ? m_sMessage : " ");
        }

        private static void OnFlashingTimer(object sender, EventArgs e)
        {
            PulseMessage();
        }

        private static void OnTimerElapsed(object sender, EventArgs e)
        {
            ResetNonModalMessage();
        }

        private static void ResetNonModalMessage()
        {
            if (!m_bNonModalMessageDisplayed) return;
            // If the host is not ready the timers are left running, so the duration timer's next
            // tick tries again.
            if (!NorvoNorCF.Get.ApplicationReady) return;

            if (m_oTimer != null)
            {
                m_oTimer.Stop();
                m_oTimer = null;
            }
            // Stops the flashing timer, clears the status bar and sets the displayed flag to
            // false.
            ShowNonModalMessageEx(false);
        }

        #endregion
        #region Private data

        private static System.Windows.Forms.Timer m_oFlashingTimer;
        private static string m_sMessage;
        private static bool m_bPulseState;
        private static bool m_bNonModalMessageDisplayed;
        private static System.Windows.Forms.Timer m_oTimer;

        #endregion

        public static bool Confirm(string sMessage, IWin32Window oParentWnd = null, bool bOverrideErrorSuppression = false, string sCaption = "")
        {
            if (sMessage.Length > 0)
            {
                // Under suppression the question is not asked and the answer is yes, unless
                // bOverrideErrorSuppression is set; an empty message returns false without asking.
                if (ErrorSuppressor.IsErrorsSuppressed() && !bOverrideErrorSuppression)
                {
                    return true;
                }
                else
                {
                    System.Windows.Forms.IWin32Window wnd = oParentWnd == null ? new AppWndWrapper(0L) : (System.Windows.Forms.IWin32Window)oParentWnd;
                    // No is the default button, so pressing Enter declines; a blank or whitespace
                    // caption falls back to the product name.
                    DialogResult result = System.Windows.Forms.MessageBox.Show(wnd, sMessage,
                        string.IsNullOrWhiteSpace(sCaption)? NorvoNorCF.Get.ProductName : sCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    return (result == DialogResult.Yes);
                 }
            }
            return false;
        }
    }
}
