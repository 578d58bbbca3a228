/*
 * Sends member-browser requests for a model dimension: listing a parent's members, searching
 * members by pattern, and reading the dimension's multi-select properties. Each call fills a
 * request object from its arguments and posts it through ApiHelper to NeonGlobals.serverUrl with
 * NeonGlobals.authToken. The synchronous variants return the deserialized list. The Async variants
 * return an AsyncState straight away, which ApiHelper.ExecuteAsync fills later, and they forward
 * the cancellation token and progress callback. Multi-select properties are only fetched while
 * NeonGlobals.enableDapMultiselectPov is set.
 */
using System.Collections.Generic;
using NorvoNor.UiApi;
using System;
using System.Threading;

namespace NorvoNor.UiApi
{
    public class MemberSelectionApi
    {
        /// <summary>
        /// Private request body for the povProperties call, carrying only the model and dimension
        /// names.
        /// </summary>
        private class DimensionPropertiesRequest
        {
            public string model;
            public string dimension;
        }
        /// <summary>
        /// Reply shape for povProperties, also used for the local default when the feature flag is
        /// off.
        /// </summary>
        public class DimensionPropertiesResponse
        {
            public bool allowMultiselect;
            public int maxMultiselectCount;
        }
        /// <summary>
        /// A null, empty or whitespace filter becomes "children". This variant sets no rootId and
        /// leaves includeDisplayCode false.
        /// </summary>
        public static List<MemberInfo> GetMembers(string sModel, string sDimension, string sParentMember, string sDisplayOption, string sFilter)
        {
            GetMembersRequest oRequest = new GetMembersRequest();
            oRequest.dimension = sDimension;
            oRequest.filter = string.IsNullOrWhiteSpace(sFilter) ? "children" : sFilter;
            oRequest.member = sParentMember;
            oRequest.model = sModel;
            oRequest.display = sDisplayOption;

            return ApiHelper.Execute<List<MemberInfo>>(NeonGlobals.serverUrl + "/api/ui/member/getMembers", "POST", NeonGlobals.authToken, oRequest);
        }

        /// <summary>
        /// Same body as GetMembers plus rootId and includeDisplayCode. The returned state is empty
        /// until ExecuteAsync completes it, and ct and oProgress are passed through unchanged.
        /// </summary>
        public static AsyncState<List<MemberInfo>> GetMembersAsync(string sModel, string sDimension, string sParentMember, string sDisplayOption, string sFilter, string rootId, bool bIncludeDisplayCode, CancellationToken ct = default, Action oProgress = null)
        {
            GetMembersRequest oRequest = new GetMembersRequest();
            oRequest.dimension = sDimension;
            oRequest.filter = string.IsNullOrWhiteSpace(sFilter) ? "children" : sFilter;
            oRequest.member = sParentMember;
            oRequest.model = sModel;
            oRequest.display = sDisplayOption;
            oRequest.rootId = rootId;
            oRequest.includeDisplayCode = bIncludeDisplayCode;

            AsyncState<List<MemberInfo>> oAsyncState = new AsyncState<List<MemberInfo>>();
            ApiHelper.ExecuteAsync(NeonGlobals.serverUrl + "/api/ui/member/getMembers", "POST", NeonGlobals.authToken, oRequest, oAsyncState, ct, oProgress);
            return oAsyncState;
        }

        /// <summary>
        /// bExactMatch picks "exact" and otherwise "contains". The search pattern is sent exactly
        /// as given, with no null-to-empty conversion.
        /// </summary>
        public static List<SearchMembersResult> SearchMembers(string sModel, string sDimension, string sParentMember, string sDisplayOption, string sSearchPattern, bool bExactMatch, string sFilterHierarchy)
        {
            SearchMembersRequest searchMembersRequest = new SearchMembersRequest();
            searchMembersRequest.dimension = sDimension;
            searchMembersRequest.search = sSearchPattern;
            searchMembersRequest.member = sParentMember;
            searchMembersRequest.model = sModel;
            searchMembersRequest.display = sDisplayOption;
            searchMembersRequest.filter = bExactMatch ? "exact" : "contains";
            searchMembersRequest.filterHierarchy = sFilterHierarchy;

            return ApiHelper.Execute<List<SearchMembersResult>>(NeonGlobals.serverUrl + "/api/ui/member/search", "POST", NeonGlobals.authToken, searchMembersRequest);
        }

        /// <summary>
        /// Same body as SearchMembers plus rootId; it returns the AsyncState at once and forwards
        /// ct and oProgress.
        /// </summary>
        public static AsyncState<List<SearchMembersResult>> SearchMembersAsync(string sModel, string sDimension, string sParentMember, string rootId, string sDisplayOption, string sSearchPattern, bool bExactMatch, string sFilterHierarchy, CancellationToken ct = default, Action oProgress = null)
        {
            SearchMembersRequest searchMembersRequest = new SearchMembersRequest();
            searchMembersRequest.dimension = sDimension;
            searchMembersRequest.search = sSearchPattern;
            searchMembersRequest.member = sParentMember;
            searchMembersRequest.rootId = rootId;
            searchMembersRequest.model = sModel;
            searchMembersRequest.display = sDisplayOption;
            searchMembersRequest.filter = bExactMatch ? "exact" : "contains";
            searchMembersRequest.filterHierarchy = sFilterHierarchy;

            AsyncState<List<SearchMembersResult>> oAsyncState = new AsyncState<List<SearchMembersResult>>();
            ApiHelper.ExecuteAsync(NeonGlobals.serverUrl + "/api/ui/member/search", "POST", NeonGlobals.authToken, searchMembersRequest, oAsyncState, ct, oProgress);
            return oAsyncState;
        }

        /// <summary>
        /// With the flag off it makes no request and returns multi-select disabled with a maximum
        /// count of 20. With the flag on, the server's answer is returned as is.
        /// </summary>
        public static DimensionPropertiesResponse GetDimensionProperties(string sModel, string sDimension)
        {
            if (!NeonGlobals.enableDapMultiselectPov)
            {
                return new DimensionPropertiesResponse()
                {
                    allowMultiselect = false,
                    maxMultiselectCount = 20
                };
            }
            DimensionPropertiesRequest oRequest = new DimensionPropertiesRequest();
            oRequest.model = sModel;
            oRequest.dimension = sDimension;
            return ApiHelper.Execute<DimensionPropertiesResponse>(NeonGlobals.serverUrl + "/api/ui/member/povProperties", "POST", NeonGlobals.authToken, oRequest);
        
        }
    }

}
