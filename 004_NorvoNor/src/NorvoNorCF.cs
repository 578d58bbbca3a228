/*
 * Sets up and tears down add-in-wide state: a static slot for the INorvoNor instance that other
 * code reads through Get, and a hook object that OnStartup creates. OnStartup sets network options
 * first, then installs the hook, subscribes the modal-enter/leave handlers and starts the other
 * startup steps. OnShutdown undoes the hook, the handlers and the UI thread. Set must run before
 * anything reads Get, including the modal handlers and AppWndWrapper. BooleanRegistryOption caches
 * one option value read through OptionsPersistence and drops the cache on every write.
 */
using System;
using System.Windows.Forms;

namespace NorvoNor
{
    public class NorvoNorCF
    {
        #region NorvoNor singleton instance
        /// <summary>
        /// Null until Set is called; Get returns whatever was stored, without checks.
        /// </summary>
        private static INorvoNor m_oCommon = null;

        /// <summary>
        /// Get Common singleton instance
        /// </summary>
        public static INorvoNor Get
        {
            get { return m_oCommon;}
        }

        /// <summary>
        /// Set Common singleton instance
        /// </summary>
        public static void Set(INorvoNor oCommon)
        {
            m_oCommon = oCommon;
        }
        #endregion

        #region Property CBTHook
        /// <summary>
        /// Created and installed only by OnStartup, so it is null before startup.
        /// </summary>
        private static NorvoNor.Hooks.HooksImpl m_oCBTHook = null;
        public static NorvoNor.Hooks.HooksImpl CBTHook
        {
            get { return m_oCBTHook; }
        }
        #endregion

        public static void OnStartup()
        {
            // Setting these compatibility switches to false keeps service calls on the
            // ServicePointManager protocol settings and keeps strong cryptography on, so the TLS
            // 1.2 flag below applies.
            System.AppContext.SetSwitch("Switch.System.ServiceModel.DisableUsingServicePointManagerSecurityProtocols", false);
            System.AppContext.SetSwitch("Switch.System.Net.DontEnableSchUseStrongCrypto", false);
            // Caps concurrent connections per host; with the default of 2, a third request to the
            // same server waits.
            System.Net.ServicePointManager.DefaultConnectionLimit = NeonGlobals.DefaultPersistentConnectionLimit;
            Logger.Log("Max no. of conncurrent API Calls: " + System.Net.ServicePointManager.DefaultConnectionLimit, LogLevel.Application);
            // The |= adds TLS 1.2 to the protocols already enabled instead of replacing them.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            m_oCBTHook = new NorvoNor.Hooks.HooksImpl();
            m_oCBTHook.Install();
            InstallModalHook(true);
            MainUIThread.OnStartup();

            NorvoNor.Helpers.InstanceHelper.IsStartedBySpotlight();

            NorvoNor.Helpers.InstanceHelper.IsFirstInstanceStartedByUser();

            NorvoNor.UI.Comments.CommentsHost.OnStartup();
        }

        public static void OnShutdown()
        {
            // Requires OnStartup to have run, because m_oCBTHook is null before that.
            m_oCBTHook.Uninstall();
            InstallModalHook(false);
            MainUIThread.OnShutdown();
        }

        /// <summary>
        /// Each true call adds one more subscription, so each call with true should be paired with
        /// exactly one call with false.
        /// </summary>
        private static void InstallModalHook(bool bInstall)
        {
            if (bInstall)
            {
                System.Windows.Forms.Application.EnterThreadModal += OnModalLoad;
                System.Windows.Forms.Application.LeaveThreadModal += OnModalClose;
            }
            else
            {
                System.Windows.Forms.Application.EnterThreadModal -= OnModalLoad;
                System.Windows.Forms.Application.LeaveThreadModal -= OnModalClose;
            }
        }

        /// <summary>
        /// When a modal loop ends, the progress display is allowed to show again.
        /// </summary>
        private static void OnModalClose(object sender, EventArgs e)
        {
            ProgressScope.Hide(false);
        }

        /// <summary>
        /// When a modal loop starts, progress is hidden and the main window is activated through
        /// Get.
        /// </summary>
        private static void OnModalLoad(object sender, EventArgs e)
        {
            ProgressScope.Hide(true);
            NorvoNorCF.Get.ActivateMainWnd();
        }
    }

    /// <summary>
    /// Adapts a raw window handle to IWin32Window so it can be passed as the owner to WinForms
    /// dialogs.
    /// </summary>
    public class AppWndWrapper : IWin32Window
    {
        private IntPtr m_Handle = IntPtr.Zero;

        public IntPtr Handle { get { return m_Handle; } }

        public AppWndWrapper(long pParent = 0)
        {
            // Zero means "use the host's main window": new AppWndWrapper() takes
            // NorvoNorCF.Get.Hwnd.
            if (pParent==0)
                pParent = NorvoNorCF.Get.Hwnd;

            m_Handle = new IntPtr(pParent);
        }

        //Based on Platform specifics, perform specific actions to activate the passed form
        public static void ActivateForm(Form oForm)
        {
            ActivateForm(oForm, true);
        }

        //Based on Platform specifics, perform specific actions to deactivate the passed form
        public static void DeactivateForm(Form oForm)
        {
            ActivateForm(oForm, false);
        }

        //Private implementation - Activate/Deactivate the Passed in form
        //based on the boolean parameter
        private static void ActivateForm(Form oForm, bool bActivateForm)
        {
            //Activate on delay and asynchronously after other initializer code
            if (NeonExtensions.IsNull(oForm))
                return;

            //Only for Word, take boolean false activate pass as off means disable, as parent
            //will disable the child window, add enabling of the parent and hence the activation
            //of the child ensures no Disabled window is left
            if (NorvoNorCF.Get.OfficeAppType == OfficeApp.Word && !oForm.Modal)
            {
                // The two branches mirror each other: activating calls EnableMainWnd(false, false)
                // and deactivating calls EnableMainWnd(true, true). Modal forms and hosts other
                // than Word skip this step.
                if (bActivateForm)
                    NorvoNorCF.Get.EnableMainWnd(false, false);
                else
                    NorvoNorCF.Get.EnableMainWnd(true, true);        
            }

            // Activation goes through InvokeQueued on the current dispatcher instead of being
            // called directly. Deactivation has no step here beyond the Word handling.
            if (bActivateForm)
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() => { oForm.Activate(); });
        }
    }

    public class BooleanRegistryOption
    {
        bool m_bOptionValue = false;
        /// <summary>
        /// IsTrue and Int share this flag. Once either getter loads, the other getter returns its
        /// own field without reading the store until the next set.
        /// </summary>
        bool m_bOptionValueInitialized = false;
        int m_iOptionValue = 0;
        OptionsPersistence.OptionKeys m_eOptionKey;

        public BooleanRegistryOption(OptionsPersistence.OptionKeys eOptionKey)
        {
            m_bOptionValue = false;
            m_iOptionValue = 0;
            m_bOptionValueInitialized = false;
            m_eOptionKey = eOptionKey;
        }

        public bool IsTrue
        {
            get
            {
                // Only a case-insensitive match with "True" gives true: "TRUE" yields true, while
                // "1", an empty string or null yield false.
                if (!m_bOptionValueInitialized)
                {
                    m_bOptionValue = false;
                    string sValue = OptionsPersistence.ReadOption(m_eOptionKey);
                    if (!NeonExtensions.IsNull(sValue) && String.Compare(sValue, "True", true) == 0)
                        m_bOptionValue = true;

                    m_bOptionValueInitialized = true;
                }

                return m_bOptionValue;
            }

            set
            {
                OptionsPersistence.WriteOption(m_eOptionKey, value ? "True" : "False");
                // Clearing the flag makes the next read go back to the store instead of reusing
                // the value just written.
                m_bOptionValueInitialized = false;
            }
        }

        public int Int
        {
            get
            {
                if (!m_bOptionValueInitialized)
                {
                    string sValue = OptionsPersistence.ReadOption(m_eOptionKey);
                    // Any text that fails to parse, such as null, "abc" or a number beyond the
                    // Int32 range, gives 0; "42" gives 42.
                    if (!Int32.TryParse(sValue, out m_iOptionValue))
                        m_iOptionValue = 0;

                    m_bOptionValueInitialized = true;
                }

                return m_iOptionValue;
            }

            set
            {
                OptionsPersistence.WriteOption(m_eOptionKey, value.ToString());
                m_bOptionValueInitialized = false;
            }
        }
    }
}
