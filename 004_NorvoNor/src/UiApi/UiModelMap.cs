/*
 * SearchBy names the key a lookup uses. RepositoryTreeType gives explicit numbers 0 through 13, so
 * reordering keeps values fixed, and an uninitialized field reads as Unknown.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
namespace NorvoNor.UiApi
{
    public enum SearchBy
    {
        Name,
        Id,
        ArtifactId
    }

    public enum RepositoryTreeType
    {
        Unknown = 0,
        Model = 1,
        View = 2,
        Report = 3,
        Folder = 4,
        Map = 5,
        Recent = 6,
        Favorits = 7,
        CalcScript = 8,
        Formula = 9,
        File = 10,
        Snapshot = 11,
        EsmView=12,
        EsmMap = 13

    }

}
