using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A tag of a site; SortBy and PageSize are only for the query.
    /// </summary>
    public class Tag
    {
        public string Name { get; set; }
        public TagSortType SortBy { get; set; }
        public int PageSize { get; set; }

        internal static Tag FromJson(IDictionary<string, object> json)
        {
            return new Tag() { Name = Json.Str(json, "name") };
        }
    }
}
