/*
 * Request and result shapes for the repository tree calls: listing children, searching, adding,
 * moving, renaming, deleting and marking as favorite. Each request names the repository type and
 * the source or parent item it acts on. Most are plain property bags; only the listing request
 * sets defaults, and only the search request has logic.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class GetRepositoryTreeItemsRequest
    {
        public string repositoryType { get; set; }
        public string parentId { get; set; }
        public string rootId { get; set; }
        public string mode { get; set; }
        
        /// <summary>
        /// Defaults to listing in "run" mode from an empty parent and root id; repositoryType stays
        /// null until the caller sets it.
        /// </summary>
        public GetRepositoryTreeItemsRequest()
        {
            parentId = "";
            mode = "run";
            rootId = "";
        }
    }

    public class SearchRepositoryTreeItemsRequest
    {
        public string repositoryType { get; set; }
        public string mode { get; set; }
        public string search { get; set; }
        public string parentId { get; set; }
        public bool searchById { get; set; }
        public bool searchByArtifactId { get; set; }
        public string filter { get; set; }

        /// <summary>
        /// At most one flag ends up true: Id sets searchById and ArtifactId sets
        /// searchByArtifactId. Name and any other value clear both.
        /// </summary>
        public void SetSearchBy(SearchBy eSearchBy)
        {
            switch (eSearchBy)
            {
                case SearchBy.Name:
                    searchById = false;
                    searchByArtifactId = false;
                    break;
                case SearchBy.Id:
                    searchById = true;
                    searchByArtifactId = false;
                    break;
                case SearchBy.ArtifactId:
                    searchById = false;
                    searchByArtifactId = true;
                    break;
                default:
                    searchById = false;
                    searchByArtifactId = false;
                    break;
            }
        }
    }

    public class SearchRepositoryTreeItemsResult
    {
        public string id { get; set; }
        /// <summary>
        /// Nested results of the same type, one for each item on the path to the match.
        /// </summary>
        public List<SearchRepositoryTreeItemsResult> lineage { get; set; }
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
}
