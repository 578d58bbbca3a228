using RestSharp;
using RestSharp.Authenticators;
using NorvoNor.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace NorvoNor
{
    public class NeonGlobals
    {
        public static string clientVersion = "2508";

        public static string serverUrl = "";
        public static string serverUrlUnverified = "";
        public static string SSOUrl = "";
        public static string authToken = null;
        public static string webSession = null;
        public static string cookieData = null;

        public static string userName = null;
        public static string userRole = null;
        public static string userRoleDescription = null;
        public static string userGroups = null;
        public static System.Collections.Generic.List<string> accessRestrictions = null;
        public static bool userTenantAdmin = false;
        public static bool userAttributes = false;

        public static System.Collections.Generic.List<string> tenants = null;
        public static string selectedTenant = null;

        public static string currentMenuSelection = null;
        public static string currentSubMenuSelection = null;
        public static string lastActionSelection = null;

        public static bool isApiLoggingEnabled = false;
        public static bool iDebugLoggingEnabled = false;
        public static bool isEncryption256Enabled = false;
        static BooleanRegistryOption m_oNewCascadingEnabled = new BooleanRegistryOption(OptionsPersistence.OptionKeys.NewCascadingEnabled);

        public static bool excelReporting = false;
        public static bool excelReportingSaveData = false;
        public static bool excelReportingDisplayBlankCellsWithZeros = true;

        public static string reportTabColor = null;
        public static string adhocTabColor = null;
        public static string modelTabColor = null;
        public static bool enableZoomInDataLeafLevels = false;
        public static bool saveWithoutRefreshEnabled;

        /// <summary>
        /// Custom progress bar trigger delay. -1 means don't set explicitly. 0 is fastest. Bigger # more delay
        /// </summary>
        public static int iProgressBarDelay = -1;

        /// <summary>
        /// Takes effect only together with an installed runtime; see ShouldHonourWebview2.
        /// </summary>
        public static bool IsNewBrowserControlEnabledAtMachine = true;
        public static bool EnableFIPSEncryption = false;
        public static string Webview2HelpUrl = @"https://help.vendor.example/v1/docs/spotlightxl-and-spotlight-for-office-client-requirements#spotlightxl-addin-ie-browser-deprecation-introduction-of-webview2-control";


        public static float GetControlScaling(Control oControl, bool bAdjustHeight = false, bool bAdjustWidth = false, bool bApplyAsync = false)
        {
            // Default DPI is 96, so at 144 DPI the factor is 1.5 and a 200 px wide control grows
            // to 300. A new Graphics object is created on every call.
            var fScaling = oControl.CreateGraphics().DpiX / 96; //get the dpi factor to scale from the default of 96
            if (bAdjustHeight | bAdjustWidth)
            {
                Action apply_Scaling = (() => {
                    if (bAdjustWidth)
                        oControl.Width = (int)(oControl.Width * fScaling);
                    if (bAdjustHeight)
                        oControl.Height = (int)(oControl.Height * fScaling);

                });
                // The async path applies the scaling later on the current dispatcher, but the
                // factor is returned straight away.
                if (bApplyAsync)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() => { apply_Scaling.Invoke(); });
                else
                    apply_Scaling.Invoke();
            }

            return fScaling;
        }

        /// <summary>
        /// Checks if we are running inside Microsoft Excel
        /// </summary>
        /// <returns></returns>
        public static bool IsExcel()
        {
            return (NorvoNorCF.Get.OfficeAppType == OfficeApp.Excel);
        }

        /// <summary>
        /// Raises an exception when our code is invoked outside of Excel
        /// </summary>
        public static void AssertExcel()
        {
            if (!IsExcel())
                throw new Exception("Invoked outside of Excel");
        }

        /// <summary>
        /// Returns a common Excel.Application object. Raises exception when object is null
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Application excelApplication
        {
            get
            {
                AssertExcel();
                // The as-cast yields null when the host object is not an Excel application, and
                // the check below turns that into an exception.
                Microsoft.Office.Interop.Excel.Application oExcelApp = NorvoNorCF.Get.Application as Microsoft.Office.Interop.Excel.Application;
                if (NeonExtensions.IsNull(oExcelApp))
                    throw new Exception("NorvoNor.excelApplication is NULL");
                return oExcelApp;
            }
        }

        public static bool newEsmEnabled
        {
            get;
            set;
        }

        public static void ResetOnDisconnect()
        {
        }

        /// <summary>
        /// Returns the current session language's style list separator (also called english list token)
        /// </summary>
        /// <returns></returns>
        public static char GetTenantListSeparator()
        {
            return ',';
        }

        /// <summary>
        /// Localized app version for Dialog box display
        /// </summary>
        /// <returns></returns>
        public static string GetVersion4Display()
        {
            return Properties.Resources.NeonGlobals_GetVersion4Display;
        }

        #region "Friendly methods to obtain last model name in the session"
        public static string m_sLastFormulaModel {get;set;}
        #endregion

        #region RibbonDynamicDropdown
        public static RibbonDynamicDropdown m_oRibbonDynamicDropdown = new RibbonDynamicDropdown();
        #endregion

        public static bool IsApplicationReady()
        {
            return NorvoNorCF.Get.ApplicationReady;
        }

        public enum EBRAccess { Disabled, Run, Design }
        public static EBRAccess IsExcelFormulaBasedReportingEnabled()
        {
            EBRAccess eEBR = EBRAccess.Disabled;
            if (NeonGlobals.excelReporting)
            {
                // Roles are matched by exact, case-sensitive string. Designers get Design unless
                // restricted by "report.design_ebr", and unknown roles stay Disabled.
                switch (userRole) {
                    case "Admin":
                        eEBR = EBRAccess.Design;
                        break;
                    case "Designer":
                        if (!CheckAccessRestriction("report.design_ebr"))
                            eEBR = EBRAccess.Design;
                        else
                            eEBR = EBRAccess.Run;
                        break;
                    case "Reviewer":
                        eEBR = EBRAccess.Run;
                        break;
                    default: 
                        break;
                }
            }

            return eEBR;
        }

        public static bool IsNewCascadingEnabled()
        {
            return true;
        }


        /// <summary>
        /// Is the current Excel app is higher version Excel 2013 or above?
        /// </summary>
        /// <returns></returns>
        public static bool IsExcelSDI2013AndAbove()
        {
            // Version strings such as "15.0" are parsed with invariant culture so a comma decimal
            // separator in the locale does not break them; 15 or higher passes.
            if (((double)Convert.ToDouble(((dynamic)NorvoNorCF.Get.Application).Version, System.Globalization.CultureInfo.InvariantCulture)) >= 15)
                return true;
            else
                return false;
        }

        /// <summary>
        /// On session timeouts, getting 401s, flag to auto retry when server responds ok
        /// </summary>
        public static bool requestAutoRetry { get; set; }

        public static bool AppJsonLogging { get; set; }
        public static string PublishedClickonceVersion { get; set; }
        public static bool EnableVersionedHierarchyManagement { get; set; }

        public static Dictionary<string, List<string>> excelSettings { get; set; }
        public static bool ShouldHonourWebview2()
        {
            return IsNewBrowserControlEnabledAtMachine && IsWebview2RuntimeInstalled();
        }

        /// <summary>
        /// Function returns true if the machine has recent offline Webview2 runtime version
        /// </summary>
        /// <returns></returns>
        public static bool IsWebview2RuntimeInstalled()
        {
            // Any failure while probing the runtime is treated as not installed.
            try
            {
                Helpers.Webview2RuntimeInfo oWebview2RuntimeInfo = new Helpers.Webview2RuntimeInfo();
                return oWebview2RuntimeInfo.IsWebview2RuntimeIntalled;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static bool enableDapMultiselectPov = false;
        public static bool enableDisplayViewProps = false;
        public static bool enableDapAdhocAxisApi = false;
        public static bool EBRDataCellDropdownEnabled = false;
        public static bool EnableAxisQueryApiForEbr = false;
        public static bool EnableMultiCascadeBlocks = false;
        public static bool modelSeparateTabsEnabled = false;

        public static bool NewPOVFilterEnabled = false;
        public static bool EnableChunkingOptimization = false;
        public static bool EnableReportOptimization = false;
        public static bool EnableVariableManagement = false;

        public static int DEFAULT_CHUNKSIZE = 3000;
        private static int m_ChunkSize = DEFAULT_CHUNKSIZE;

        public static int DefaultPersistentConnectionLimit = 2;
        private static int s_maxNoOfConcurrentAPICalls = DefaultPersistentConnectionLimit;

        //EbrPerf Settings is independent from out ChunkSizeAndMaxApiCalls 
        public static int DEFAULT_EBRPERF_CHUNKSIZE = 20000;
        private static int ebrPerf_ChunkSize = DEFAULT_EBRPERF_CHUNKSIZE;

        //Setting ebrPerf_MaxNoOfConcurrentAPICalls the same as the non Ebr perf
        private static int ebrPerf_MaxNoOfConcurrentAPICalls = DefaultPersistentConnectionLimit;

        public static int ChunkSize
        {
            get { return m_ChunkSize; }

            // Only zero is rejected; negative values are stored.
            set
            {
                //If the input is invalid keep the default values
                if (value != 0)
                { m_ChunkSize = value; };
            }
        }

        public static int MaxNoOfConcurrentAPICalls
        {
            get { return s_maxNoOfConcurrentAPICalls; }

            set
            {
                //If the input is invalid keep the default values
                if (value != 0)
                { s_maxNoOfConcurrentAPICalls = value; };
            }
        }

        public static int EbrPerf_ChunkSize
        {
            get { return ebrPerf_ChunkSize; }

            set
            {
                //If the input is invalid keep the default values
                if (value != 0)
                { ebrPerf_ChunkSize = value; };
            }
        }

        public static int EbrPerf_MaxNoOfConcurrentAPICalls
        {
            get { return ebrPerf_MaxNoOfConcurrentAPICalls; }

            set
            {
                //If the input is invalid keep the default values
                if (value != 0)
                { ebrPerf_MaxNoOfConcurrentAPICalls = value; };
            }

        }

        public static bool GetEnableReportOptimization()
        {
            return (OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.EnableReportOptimization) == "True");
        }

        public static AddinReleaseConfig addinReleaseConfig { get; set; }

        /// <summary>
        /// Resets the menu deep linking with current selection
        /// For eg., On logoff, when login is processed again, this is very necessary
        /// </summary>
        public static void ResetTaskAndSubtask()
        {
            NeonGlobals.currentMenuSelection = "";
            NeonGlobals.currentSubMenuSelection = "";
        }

        /// <summary>
        /// Returns true if the passed in sAccessID is found matching one the ones in accessRestrictions string collection
        /// </summary>
        /// <param name="sAccessID"></param>
        /// <returns></returns>
        public static bool CheckAccessRestriction(string sAccessID)
        {
            // A null list means no restrictions. Matching ignores case.
            return (accessRestrictions.NotNull() && accessRestrictions.Any<string>(sAccess => { return (string.Compare(sAccess, sAccessID, true) == 0); }));
        }

        /// <summary>
        /// Parse the SSOUrl and strip existing path if any,
        /// sURLAppendix: this would for sure contain a path and at the end could have some params
        /// which we will not touch.
        /// </summary>
        public static string ComposeWebUrl(string sURLAppendix, bool bSendSSOToken)
        {
            var baseUrl = SSOUrl;
            baseUrl = ExtractDomain(baseUrl);

            // Last() and First() throw when either string is empty.
            if ((baseUrl.Last() != '/') && (sURLAppendix.First() != '/'))
                baseUrl += "/";

            baseUrl += sURLAppendix;

            if (bSendSSOToken)
            {
                if (string.IsNullOrWhiteSpace(authToken))
                    throw new Exception("ShowHelpEx() - NeonGlobals.authToken is empty/null");

                var encryptedToken = PKCSKeyGenerator.Encrypt(authToken);
                // The encrypted token is URL-encoded so characters such as '+' or '/' survive in
                // the query string.
                encryptedToken = WebUtility.UrlEncode(encryptedToken);

                // The token is added with "?", or with "&" when the appendix already has a query
                // string.
                baseUrl += (sURLAppendix.Contains("?") ? "&id=" : "?id=") + encryptedToken;
            }
            return baseUrl;
        }

        /// <summary>
        /// If 'url' is of form 'https://example.com/xyzzy', the function returns 'https://example.com'.
        /// </summary>
        public static string ExtractDomain(string sURL)
        {
            try
            {
                sURL = new UriBuilder(sURL).Uri.GetLeftPart(UriPartial.Authority);
                sURL = sURL.Trim();
            }
            catch { }
            return sURL;
        }

        private static BooleanRegistryOption isDebugRibbonOptionVisible = new BooleanRegistryOption(OptionsPersistence.OptionKeys.DebugOption);

        public static bool IsDebugRibbonOptionVisible()
        {
            return isDebugRibbonOptionVisible.IsTrue;
        }
    }

    /// <summary>
    /// Wrapper class around the NeonFormulas - All the useful parameters we needs are captured
    /// </summary>
    public class NeonFormula
    {
        public Rectangle m_rcCellRange = new Rectangle(0,0,0,0);
        public bool m_bTableBased = false;
        public NorvoNor.UiApi.UiDataPoint m_oNeonFormula = null;
        public string m_sNumberFormat = null;

        public int GetXY(bool bX)
        {
            // False selects Y (row) and true selects X (column).
            if (!bX)
                return m_rcCellRange.Y;

            return m_rcCellRange.X;
        }

        public void SetXY(int iXY, bool bX)
        {
            if (bX)
                m_rcCellRange.X = iXY;
            else
                m_rcCellRange.Y = iXY;
        }
    }

    /// <summary>
    /// Wrapper class around the collection of NeonFormulas.
    /// Capture useful parameters from the imported formula. Can extended to hold any further info about the imported formula
    /// as and where necessary.
    /// </summary>
    public class ImportCellsInfo
    {
        /// <summary>
        /// The list starts empty, never null.
        /// </summary>
        public List<NeonFormula> m_listFormulas;
        public String m_sName;
        public Boolean m_bUseActiveDocument;

        public ImportCellsInfo()
        {
            m_listFormulas = new List<NeonFormula>();
            m_bUseActiveDocument = false;
        }
    }
}
