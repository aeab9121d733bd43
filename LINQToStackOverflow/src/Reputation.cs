/*
 * Turns one API reputation-change item into a Reputation; FromDate reaches the request only as the
 * fromdate parameter.
 */
using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A user's reputation change on one post; FromDate is only for the query.
    /// </summary>
    public class Reputation
    {
        public int UserID { get; set; }
        public DateTime FromDate { get; set; }
        public int PostID { get; set; }
        public PostType PostType { get; set; }
        public string Title { get; set; }
        public int PositiveRep { get; set; }
        public int NegativeRep { get; set; }
        public DateTime OnDate { get; set; }

        internal static Reputation FromJson(IDictionary<string, object> json)
        {
            // post_type must match a PostType member exactly in case, unlike timeline_type in
            // UserTimeline, and a missing one makes Enum.Parse throw; missing numbers come out as
            // 0.
            return new Reputation()
            {
                UserID = Json.Int(json, "user_id"),
                PostID = Json.Int(json, "post_id"),
                PostType = (PostType)Enum.Parse(typeof(PostType), Json.Str(json, "post_type")),
                Title = Json.Str(json, "title"),
                PositiveRep = Json.Int(json, "positive_rep"),
                NegativeRep = Json.Int(json, "negative_rep"),
                OnDate = Json.Date(json, "on_date"),
            };
        }
    }
}
