/*
 * Represents one node of a repository tree as the server sends it. The node's permissions and
 * flags live in the attributes map rather than in typed fields. Each query method maps a private
 * enum value to its server key through GetAttributeKey, then reads that key with GetOption,
 * passing false as the fallback. GetItemType turns the server's type string into a
 * RepositoryTreeType and throws for strings it does not know.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NorvoNor.UiApi
{
    public class RepositoryTreeItem
    {
        /// <summary>
        /// Internal names for the attribute flags; the server key for each is chosen in
        /// GetAttributeKey.
        /// </summary>
        private enum AttributeKeys
        {
            IsFavorite,
            IsSubFolderCreatable,
            IsFolderNameEditable,
            IsSelectable,
            IsDraggable,
            IsDroppableUpon,
            CanAdd2Favorites,
            CanRemoveFromFavorites,
            CanRename,
            CanDelete,
            IsEsmArtifact
        }

        /// <summary>
        /// Several server keys differ from the enum names: IsDroppableUpon reads "isDroppable",
        /// IsFolderNameEditable reads "isFolderEditable", CanAdd2Favorites reads "canFavorite" and
        /// CanRemoveFromFavorites reads "canUnfavorite". A value with no case here reaches the
        /// throw.
        /// </summary>
        private string GetAttributeKey(AttributeKeys eKey)
        {
            switch (eKey)
            {
                case AttributeKeys.IsDraggable:
                    return "isDraggable";
                case AttributeKeys.IsDroppableUpon:
                    return "isDroppable";
                case AttributeKeys.IsFavorite:
                    return "isFavorite";
                case AttributeKeys.IsFolderNameEditable:
                    return "isFolderEditable";
                case AttributeKeys.IsSelectable:
                    return "isSelectable";
                case AttributeKeys.IsSubFolderCreatable:
                    return "isSubFolderCreatable";
                case AttributeKeys.CanAdd2Favorites:
                    return "canFavorite";
                case AttributeKeys.CanRemoveFromFavorites:
                    return "canUnfavorite";
                case AttributeKeys.CanRename:
                    return "canRename";
                case AttributeKeys.CanDelete:
                    return "canDelete";
                case AttributeKeys.IsEsmArtifact:
                    return "isEsmArtifact";
                default:
                    break;
            }
            throw new Exception("GetAttributeKey() - unknown key");
        }

        public RepositoryTreeItem()
        {
        }

        public string id { get; set; }
        public string artifactId { get; set; }
        public string parentId { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public bool hasChildren { get; set; }
        /// <summary>
        /// Server-provided flags and extra data, such as "models", read through GetOption.
        /// </summary>
        public Dictionary<string, object> attributes { get; set; }

        public bool IsEsmItem()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsEsmArtifact), false);
        }

        public bool IsDraggable()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsDraggable), false);
        }

        public bool IsDroppableUpon()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsDroppableUpon), false);
        }

        public bool IsFavorite()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsFavorite), false);
        }

        /// <summary>
        /// Reads the "canRename" key, not the folder-editable key.
        /// </summary>
        public bool IsNameEditable()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.CanRename), false);
        }

        /// <summary>
        /// True when either "isFolderEditable" or "canDelete" is set, so a folder with an editable
        /// name counts as deletable even when canDelete is false.
        /// </summary>
        public bool IsDeletable()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsFolderNameEditable), false) ||
                   attributes.GetOption(GetAttributeKey(AttributeKeys.CanDelete), false);
        }

        public bool IsSelectable()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsSelectable), false);
        }

        public bool IsSubFolderCreatable()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.IsSubFolderCreatable), false);
        }

        public bool CanAdd2Favorites()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.CanAdd2Favorites), false);
        }

        public bool CanRemoveFromFavorites()
        {
            return attributes.GetOption(GetAttributeKey(AttributeKeys.CanRemoveFromFavorites), false);
        }

        /// <summary>
        /// The match is case-sensitive. Some names differ from the enum: "adhoc" maps to View,
        /// "executive" to Report and "favorite" to Favorits. Any other string, including null,
        /// reaches the throw.
        /// </summary>
        public RepositoryTreeType GetItemType()
        {
            switch (type)
            {
                case "model":
                    return RepositoryTreeType.Model;
                case "adhoc":
                    return RepositoryTreeType.View;
                case "esmView":
                    return RepositoryTreeType.EsmView;
                case "folder":
                    return RepositoryTreeType.Folder;
                case "map":
                    return RepositoryTreeType.Map;
                case "favorite":
                    return RepositoryTreeType.Favorits;
                case "recent":
                    return RepositoryTreeType.Recent;
                case "executive":
                    return RepositoryTreeType.Report;
                case "calcscript":
                    return RepositoryTreeType.CalcScript;
                case "formula":
                    return RepositoryTreeType.Formula;
                case "file":
                    return RepositoryTreeType.File;
                case "snapshot":
                    return RepositoryTreeType.Snapshot;
                case "esmmap":
                    return RepositoryTreeType.EsmMap;
            }

            throw new Exception("RepositoryTreeItem.GetItemType() - unknown item type");
        }

        /// <summary>
        /// Reads "models" with an empty JArray as the fallback and converts the array to a list of
        /// strings.
        /// </summary>
        public List<string> GetModels()
        {
            return attributes.GetOption("models", new JArray()).ToObject<List<string>>();
        }
    }
}
