/*
 * Stores a per-document shared-report record in the document's value store, reached through
 * NorvoNorCF.Get, under one fixed property name. The record is serialized to JSON, passed through
 * Zip() on write and Unzip() on read, and rebuilt into a SharedDocumentContent object. The static
 * helpers read the record for a given document, or for the active document when none is given, and
 * answer questions about it such as the report id, auto-refresh mode and comment setting. Setters
 * on the object change only the in-memory copy until it is written back with SetBinding.
 */
namespace NorvoNor.Helpers
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class Document2ContentBinding
    {
        /// <summary>
        /// Returns null when the document is null or nothing non-blank is stored. The same
        /// serializer settings are used here and in SetBinding so both sides agree.
        /// </summary>
        public static T GetBinding<T>(object oDocument) where T : class
        {
            if (oDocument != null)
            {
                string sContent = NorvoNorCF.Get.DocumentValueRead(oDocument, BindingType2Name<T>());
                if (!string.IsNullOrWhiteSpace(sContent))
                {
                    return JsonConvert.DeserializeObject<T>(sContent.Unzip(), StringCompression.PrivateMembersSerializer());
                }
            }
            return default(T);
        }

        public static void SetBinding<T>(T oContent, object oDocument) where T : class
        {
            NorvoNorCF.Get.DocumentValueWrite(oDocument, BindingType2Name<T>(), JsonConvert.SerializeObject(oContent, StringCompression.PrivateMembersSerializer()).Zip());
        }

        public static bool DeleteBinding<T>(object oDocument) where T : class
        {
            return NorvoNorCF.Get.DocumentValueDelete(oDocument, BindingType2Name<T>());
        }

        /// <summary>
        /// Only SharedDocumentContent has a property name, so Get, Set and Delete throw for any
        /// other T, always with the message naming GetBinding.
        /// </summary>
        private static string BindingType2Name<T>() where T : class
        {
            if (typeof(T) == typeof(SharedDocumentContent))
            {
                return m_sSharedDocumentContentBindingPropertyName;
            }

            throw new Exception("GetBinding() - wrong type");
        }

        private static string m_sSharedDocumentContentBindingPropertyName = "NEON_SHARED_DOCUMENT_50FB5D51-830E-4D3F-8143-AF145FCF23AB";

        public static bool GetSharedDocumentBinding(out SharedDocumentContent oContent, object oDocument = null)
        {
            // A null document means the active document.
            if (oDocument == null) oDocument = NorvoNorCF.Get.ActiveDocument;
            oContent = GetBinding<SharedDocumentContent>(oDocument);
            return oContent.NotNull();
        }

        /// <summary>
        /// Writes a newly built record, so any change id or client and server properties stored
        /// earlier are not carried over.
        /// </summary>
        public static void SetSharedDocumentBinding(object oDocument, string sReportId, string sReportName)
        {
            var oContent = new SharedDocumentContent();
            oContent.m_sReportId = sReportId;
            oContent.m_sReportName = sReportName;
            SetBinding(oContent, oDocument);
        }

        /// <summary>
        /// Returns "" both when no record exists and when its report id is blank.
        /// </summary>
        public static string GetCurrentDocumentId()
        {
            SharedDocumentContent oContent = null;
            if (GetSharedDocumentBinding(out oContent))
            {
                return oContent.IsSharedReportEx() ? oContent.m_sReportId : "";
            }
            return "";
        }

        public class SharedDocumentContent
        {
            public string m_sReportId, m_sReportName;
            public string m_sChangeId;

            public enum POVAutoRefresh : long
            {
                Off = 0,
                Sheet = 1,
                Document = 2,
            };

            public static POVAutoRefresh GetPOVAutorefresh(object oDocument = null)
            {
                SharedDocumentContent oContent = null;
                if (GetSharedDocumentBinding(out oContent, oDocument))
                {
                    return oContent.GetPOVAutorefreshEx();
                }
                return POVAutoRefresh.Off;
            }
            /// <summary>
            /// The "autoRefreshTristate" key wins; "autoRefresh" is read only when that key is
            /// absent. For example, a map holding only "autoRefresh" = 1 yields Sheet. The map can
            /// be null after reading a stored record, hence the check.
            /// </summary>
            public POVAutoRefresh GetPOVAutorefreshEx()
            {
                if (m_mapClientProperties.NotNull())
                {
                    if (m_mapClientProperties.ContainsKey("autoRefreshTristate"))
                    {
                        return (POVAutoRefresh)m_mapClientProperties.GetOption<long>("autoRefreshTristate", (long)POVAutoRefresh.Off);
                    }
                    else
                    {
                        return (POVAutoRefresh)m_mapClientProperties.GetOption<long>("autoRefresh", (long)POVAutoRefresh.Off);
                    }
                }
                return POVAutoRefresh.Off;
            }

            /// <summary>
            /// Client properties hold the auto-refresh and comment settings that the getters and
            /// setters in this class read and write.
            /// </summary>
            private Dictionary<string, object> m_mapClientProperties = new Dictionary<string, object>();
            private Dictionary<string, object> m_mapServerProperties = new Dictionary<string, object>();

            public enum CommentSetting : long
            {
                Off = 0,
                On = 1,
            };

            public static CommentSetting GetCommentSetting(object oDocument = null)
            {
                SharedDocumentContent oContent = null;
                if (GetSharedDocumentBinding(out oContent, oDocument))
                {
                    return oContent.GetCommentSettingEx();
                }
                return CommentSetting.Off;
            }

            public CommentSetting GetCommentSettingEx()
            {
                // Without the "commentSettingState" key, the setting is Off.
                if (m_mapClientProperties.NotNull() && m_mapClientProperties.ContainsKey("commentSettingState"))
                {
                    return (CommentSetting)m_mapClientProperties.GetOption<long>("commentSettingState", (long)CommentSetting.Off);
                }
                return CommentSetting.Off;
            }

            /// <summary>
            /// Recreates the map if it is null. The new value is not saved to the document until
            /// SetBinding is called.
            /// </summary>
            public void SetPOVAutorefresh(POVAutoRefresh eSet)
            {
                if (m_mapClientProperties.IsNull()) m_mapClientProperties = new Dictionary<string, object>();
                m_mapClientProperties["autoRefreshTristate"] = eSet;
            }

            public void SetCommentSetting(CommentSetting eSet)
            {
                if (m_mapClientProperties.IsNull()) m_mapClientProperties = new Dictionary<string, object>();
                m_mapClientProperties["commentSettingState"] = eSet;
            }

            public static bool IsSharedReport()
            {
                SharedDocumentContent oContent = null;
                return GetSharedDocumentBinding(out oContent) ? oContent.IsSharedReportEx() : false;
            }

            /// <summary>
            /// A report id that is null, empty or only whitespace counts as not shared.
            /// </summary>
            public bool IsSharedReportEx() { return !string.IsNullOrWhiteSpace(m_sReportId); }

            /// <summary>
            /// Keeps the caller's dictionary reference, so later changes the caller makes to it are
            /// seen here.
            /// </summary>
            public void SetServerProperties(Dictionary<string, object> dictionary)
            {
                m_mapServerProperties = dictionary;
            }
        }
    }
}
