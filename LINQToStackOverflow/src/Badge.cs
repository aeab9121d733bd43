using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A badge of a site; Rank is "bronze", "silver" or "gold".
    /// </summary>
    [Serializable]
    public class Badge
    {
        public int BadgeID { get; set; }
        public string Name { get; set; }
        public string Rank { get; set; }

        internal static Badge FromJson(IDictionary<string, object> json)
        {
            return new Badge()
            {
                BadgeID = Json.Int(json, "badge_id"),
                Name = Json.Str(json, "name"),
                Rank = Json.Str(json, "rank"),
            };
        }
    }
}
