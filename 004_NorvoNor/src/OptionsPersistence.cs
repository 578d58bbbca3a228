/*
 * Stores per-user option strings as named values under one fixed key in the current user's
 * registry hive, one value per OptionKeys member. ReadOption and WriteOption are the only public
 * entry points. Both build the value name from the enum member's name. Both send the
 * LoginWebSession option through PKCSKeyGenerator, so it is encrypted on write and decrypted on
 * read, while every other option is stored as plain text.
 */
using Microsoft.Win32;

namespace NorvoNor
{
    public static class OptionsPersistence
    {
        /// <summary>
        /// Value names come from ToString on these members, so renaming a member orphans its stored
        /// value, while reordering or adding members leaves existing values readable.
        /// </summary>
        public enum OptionKeys
        {
            LoginUserName,
            LoginURL,
            LoginTenants,
            LoginSSOURL,
            LoginSSOToken,
            LoginRole,
            LoginSelectedTenant,
            LoginTenantAdmin,
            LoginGroups,
            ModelSeparateTabsEnabled,
            ExcelFormulaBasedReportingEnabled,
            OptionAdhocTabColor,
            OptionReportTabColor,
            AdhocFormattingRetentionEnabled,
            ExcelFormulaBasedReportingSaveEnabled,
            DocumentSharingEnabled,
            ProgressBarDelay,
            ExcelReportingDisplayBlankCellsWithZeros,
            EnableZoomInDataLeafLevels,
            SaveWithoutRefreshEnabled,
            RequestAutoRetry,
            NewCascadingEnabled,
            LoginSuppressWebPageDialogs,
            LoginURLs,
            SuppressNetFrameworkWarning,
            EnableDoubleQuoteEncoding4EBR,
            EnableCubeValueConversion,
            EnableZoomOptions,
            AdhocChunkingTreshold,
            AdhocPropertiesShowAlways,
            enableDapMultiselectPov,
            enableDisplayViewProps,
            ModelingWebURL,
            multiCommentsEnabled,
            showHideCommentsCTPDynamically,
            LoginRoleDescription,
            enableDapAdhocAxisApi,
            LoginWebSession,
            OptionsModelTabColor,
            EBRUseMSCoreeLoader,
            ApplicationLogging,
            ApplicationJSONLogging,
            NewPOVFilterEnabled,
            LastCheckedClickonceUpdateTime,
            UpdateTimeDifferenceMinutes,
            PublishedClickonceVersion,
            DebugOption,
            EnableChunkingOptimization,
            ChunkSize,
            EnableReportOptimization,
            NewBrowserControlEnabledAtMachine,
            NewBrowserControlEnabledAtTenant,
            CookieData,
            Webview2HelpUrl,
            EnableVariableManagement,
            EnableVersionedHierarchyManagement,
            MaxNoOfConcurrentAPICalls,
            EnableFIPSEncryption,
            ExcelSettings,
            EBRDataCellDropdownEnabled,
            EbrPerf_MaxNoOfConcurrentAPICalls,
            EbrPerf_ChunkSize,
            EnableAxisQueryApiForEbr,
            WhatsNewShowCount,
            EnableMultiCascadeBlocks
        }

        public static string ReadOption( OptionKeys eOptionKey )
        {
            // Registry.GetValue yields the supplied default "" when the value name is absent and
            // null when the key itself does not exist; both cases end with an empty string for the
            // caller.
            object o = Registry.GetValue( GetRegistryKey(), eOptionKey.ToString(), "" );
            if( o != null )
            {
                // Non-string registry values are turned into text here, so a DWORD value would
                // come back as its decimal digits.
                string sEncryptedOptionValue = o.ToString();
                if( IsEncrypted( eOptionKey ) )
                {
                    return PKCSKeyGenerator.Decrypt( sEncryptedOptionValue );
                }
                return sEncryptedOptionValue;
            }
            return "";
        }

        public static void WriteOption( OptionKeys eOptionKey, string sOptionValue )
        {
            // Returns without touching the registry when IsNull reports true for the value.
            if( sOptionValue.IsNull() ) return;
            if( IsEncrypted( eOptionKey ) )
            {
                sOptionValue = PKCSKeyGenerator.Encrypt( sOptionValue );
            }
            // Registry.SetValue creates the key path if needed and replaces any existing value of
            // that name.
            Registry.SetValue( GetRegistryKey(), eOptionKey.ToString(), sOptionValue );
        }

        #region Private methods

        /// <summary>
        /// Only LoginWebSession is treated as encrypted; adding another key here would send
        /// previously stored plain values of that key through Decrypt on their next read.
        /// </summary>
        private static bool IsEncrypted( OptionKeys eOptionKey )
        {
            if( eOptionKey == OptionKeys.LoginWebSession )
                return true;
            return false;
        }

        private static string GetRegistryKey()
        {
            return @"HKEY_CURRENT_USER\Software\ObnoNia\Options";
        }

        #endregion 
    }
}
