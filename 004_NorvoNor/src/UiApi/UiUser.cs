namespace NorvoNor.UiApi
{
    #region Using Directives

    using System.Collections.Generic;
    using NorvoNor.Models;

    #endregion

    /// <summary>
    /// Information about the current user
    /// </summary>
    public class UiUser
    {
        /// <summary>
        /// Gets or sets attributes.
        /// </summary>
        public bool attributes { get; set; }
        /// <summary>
        /// Gets or sets the current role name of the user
        /// </summary>
        /// <value>The role.</value>
        public string role { get; set; }

        /// <summary>
        /// Gets or sets the description of the role name
        /// </summary>
        /// <value>The role description.</value>
        public string roleDescription { get; set; }

        /// <summary>
        /// Gets or sets the user groups
        /// </summary>
        /// <value>The groups.</value>
        public string groups { get; set; }

        /// <summary>
        /// Gets or sets the tenant.
        /// </summary>
        /// <value>The tenant.</value>
        public string tenant { get; set; }
        /// <summary>
        /// Gets or sets the tenants.
        /// </summary>
        /// <value>The tenants.</value>
        public List<string> tenants { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string email { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:NorvoNor.UiApi.UiUser"/> is user account
        /// managed by SPOT.
        /// </summary>
        /// <value><c>true</c> if SPOT user account; otherwise, <c>false</c>.</value>
        public bool sys { get; set; }

        /// <summary>
        /// Returns the version number of the API
        /// </summary>
        /// <value>The version.</value>
        public string version { get; set; }

        /// <summary>
        /// Reports whether the current Excel version is supported
        /// </summary>
        /// <value>The spotlightXL support.</value>
        public string spotlightXLSupport { get; set; }

        /// <summary>
        /// Gets or sets whether the addin has been updated and time to be restarted
        /// </summary>
        /// <value>The version.</value>
        public string clickonceVersionInfo { get; set; }

        /// <summary>
        /// The flags and settings below are filled from the user profile response; a member absent
        /// from the response keeps its type default (false, 0 or null).
        /// </summary>
        public List<string> restrict { get; set; }
        /// <summary>
        /// Several settings are public fields rather than properties, so code that reflects over
        /// properties only will not see them.
        /// </summary>
        public bool autoRetry;
        public bool excelReporting;
        public bool excelReportingSaveData;
        public bool excelReportingDisplayBlankCellsWithZeros;
        /// <summary>
        /// The range of accepted values is decided by the server and is not checked here.
        /// </summary>
        public int progressBarSetting;
        public bool enableZoomInDataLeafLevels;
        public string adhocTabColorHex;
        public string reportTabColorHex;
        public string modelTabColorHex;
        public bool saveWithoutRefreshEnabled;
        public bool enableDapMultiselectPov;
        public bool enableDisplayViewProps;
        public bool enableDapAdhocAxisApi;
        public bool newEsmEnabled { get; set; }
        public bool newPOVFilterEnabled { get; set; }
        public bool modelSeparateTabsEnabled;
        public bool enableVariableManagement { get; set; }
        public bool ebrDataCellDropdownEnabled { get; set; }

        public bool enableChunkingOptimization { get; set; }
        /// <summary>
        /// A zero here means the server sent no chunk size, so callers need their own fallback
        /// before dividing work by it.
        /// </summary>
        public int chunkSize { get; set; }
        public bool enableReportOptimization { get; set; }
        public AddinReleaseConfig addinReleaseConfig { get; set; }
        public bool officeNewBrowserControlEnabled { get; set; }
        public string Webview2HelpUrl { get; set; }
        public bool enableVersionedHierarchyManagement { get; set; }
        /// <summary>
        /// Zero when absent, which a caller must not use directly as a concurrency limit.
        /// </summary>
        public int maxNoOfConcurrentAPICalls { get; set; }
        /// <summary>
        /// May be null when the server omits it; check before indexing.
        /// </summary>
        public Dictionary<string, List<string>> excelSettings { get; set; }
        public bool isEnabledAxisQueryApiForEbr { get; set; }
        /// <summary>
        /// These two are separate from chunkSize and maxNoOfConcurrentAPICalls and apply only to
        /// the ebrPerf path.
        /// </summary>
        public int ebrPerf_ChunkSize { get; set; }
        public int ebrPerf_MaxNoOfConcurrentAPICalls { get; set; }

        // Below flag is to enable multi cascade blocks feature in SPOT axis query.
        public bool enableMultiCascadeBlocks { get; set; }
    }
}
