/*
 * Plain data classes used as request and response bodies by the API wrappers, such as UiTenant in
 * ChangeUserTenant and AsyncNotification in the notification poll. Most members are
 * auto-properties, while UiStatus, UiNotification and ReportDesignSettings expose public fields
 * instead.
 */
using System.Collections.Generic;
using System.Security;

namespace ZenroRa.UiApi
{
    public class UiLogin
    {
        /// <summary>
        /// Holds the password characters, so this class never keeps the plain password string in a
        /// field.
        /// </summary>
        private SecureString securePassword = new SecureString();

        public string username { get; set; }
        public string password
        {
            // Rebuilds a plain string from the secure copy on every read, through the
            // ConvertToUnsecureString extension.
            get { return securePassword.ConvertToUnsecureString(); }
            // Each assignment appends characters to the existing SecureString instead of replacing
            // them, so setting "ab" and then "cd" makes the getter return "abcd". A null value
            // throws at ToCharArray.
            set
            {
                foreach(char oChar in value.ToCharArray())
                {
                    securePassword.AppendChar(oChar);
                }
            }
        }
        public string tenantCode { get; set; }
    }

    public class UiTenant
    {
        public string tenant { get; set; }
    }

    public class UiModel
    {
        public string model { get; set; }
        public string type { get; set; }
        public string dataSource { get; set; }
        public string status { get; set; }
    }
    public class UiModels
    {
        public List<UiModel> uiModels { get; set; }
    }

    public class UiStatus
    {
        public bool status;
        public string message;
    }

    public class UiNotification
    {
        public string message;
        public string method;
        public string type;
        public string url;
    }

    public class UiAction
    {
        public string name { get; set; }
        public string type { get; set; }
        /// <summary>
        /// The @ prefix lets the property use the reserved word event as its name.
        /// </summary>
        public UiEvent @event { get; set; }
        public string icon { get; set; }
        public string label { get; set; }
        public string defaultOption { get; set; }
        public List<string> options { get; set; }
        public string selected { get; set; }
    }
    
    public class UiEvent
    {
        public string uri { get; set; }
        public string method { get; set; }
        public Dictionary<string, string> @params { get; set; }
    }

    public class MemberInfo
    {
        public string code { get; set; }
        public bool hasChildren { get; set; }
    }

    public class GetMembersRequest
    {
        public string dimension { get; set; }
        public string filter { get; set; }
        public string member { get; set; }
        public string model { get; set; }
        public string display { get; set; }
    }

    public class AddRepositoryTreeItemRequest
    {
        public string repositoryType { get; set; }
        public string mode { get; set; }
        public string parentId { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class MoveRepositoryTreeItemRequest
    {
        public string repositoryType { get; set; }
        public string mode { get; set; }
        public string sourceId { get; set; }
        public string targetId { get; set; }
    }

    public class RenameRepositoryItemRequest
    {
        public string repositoryType { get; set; }
        public string sourceId { get; set; }
        public string name { get; set; }
    }

    public class DeleteRepositoryItemRequest
    {
        public string repositoryType { get; set; }
        public string sourceId { get; set; }
        public string name { get; set; }
    }

    public class AddItem2FavoriteRequest
    {
        public string repositoryType { get; set; }
        public string sourceId { get; set; }
    }

    /// <summary>
    /// ModelManager.RequestPendingNotifications reads these as a list, and the monitor shows only
    /// the message of the first item.
    /// </summary>
    public class AsyncNotification
    {
        public string id { get; set; }
        public string userId { get; set; }
        public bool isRead { get; set; }
        public string message { get; set; }
    }

    public class ReportDesignSettings
    {
        public int maxAttributesPerDataCell;
    }
}
