using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// An event of a user's timeline; for a badge, Description is the badge's name. FromDate is
    /// only for the query.
    /// </summary>
    public class UserTimeline
    {
        public int UserID { get; set; }
        public DateTime FromDate { get; set; }
        public TimelineType TimelineType { get; set; }
        public string Description { get; set; }
        public string Detail { get; set; }
        public DateTime CreateDate { get; set; }

        internal static UserTimeline FromJson(IDictionary<string, object> json)
        {
            return new UserTimeline()
            {
                UserID = Json.Int(json, "user_id"),
                TimelineType = (TimelineType)Enum.Parse(typeof(TimelineType), Json.Str(json, "timeline_type"), true),
                Description = Json.Str(json, "description"),
                Detail = Json.Str(json, "detail"),
                CreateDate = Json.Date(json, "creation_date"),
            };
        }
    }
}
