/*
 * Request and reply shapes for the member-selection calls. GetMembersRequest and
 * SearchMembersRequest are posted as bodies, and MemberInfo and SearchMembersResult are the
 * deserialized replies. Property names are lower-case to match the JSON field names. MemberInfo
 * and MemberSearchRequest start their strings as empty so unset values read as "" rather than
 * null.
 */
using System.Collections.Generic;
using NorvoNor.UiApi;

namespace NorvoNor.UiApi
{
    public class MemberInfo
    {
        /// <summary>
        /// Empty defaults hold for any field the deserializer leaves unset.
        /// </summary>
        public MemberInfo()
        {
            code = "";
            rootId = "";
            displayCode = "";
        }
        public string rootId { get; set; }
        public string code { get; set; }
        public bool  hasChildren { get; set; }
        public string displayCode { get; set; }        
    }
    public class GetMembersRequest
    {
        public string rootId { get; set; }
        public string dimension { get; set; }
        public string filter { get; set; }
        public string member { get; set; }
        public string model { get; set; }
        public string display { get; set; }
        /// <summary>
        /// Only GetMembersAsync sets this; GetMembers leaves it false.
        /// </summary>
        public bool includeDisplayCode { get; set; }
    }
 
    public class SearchMembersRequest
    {
        public string dimension { get; set; }
        public string search { get; set; }
        public string member { get; set; }
        public string model { get; set; }
        public string display { get; set; }
        /// <summary>
        /// Holds "exact" or "contains", as chosen by bExactMatch in the search methods.
        /// </summary>
        public string filter { get; set; }
        public string filterHierarchy { get; set; }
        public string rootId { get; set; }
    }

    public class MemberSearchRequest
    {
        public string code { get; set; }
        public string rootId { get; set; }

        public MemberSearchRequest()
        {
            code = "";
            rootId = "";
        }

        public MemberSearchRequest(string id, string rootId)
        {
            code = id;
            this.rootId = rootId;
        }
    }

    public class SearchMembersResult
    {
        public string code { get; set; }
        public string rootId { get; set; }
        /// <summary>
        /// Nested results of the same type, so each lineage entry can carry its own lineage.
        /// </summary>
        public List<SearchMembersResult> lineage { get; set; }
    }
}
