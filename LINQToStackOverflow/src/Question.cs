/*
 * Maps one JSON question into the properties the LINQ queries compare and return.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A question; Favorite, SortBy and Min are only for the query.
    /// </summary>
    public class Question
    {
        public int QuestionID { get; set; }
        public string Title { get; set; }
        public string[] Tags { get; set; }
        public int OwnerID { get; set; }
        public int Score { get; set; }
        public DateTime Creation_Date { get; set; }
        public DateTime Last_Activity_Date { get; set; }
        public bool Favorite { get; set; }
        public QuestionSortType SortBy { get; set; }
        public DateTime Min { get; set; }

        internal static Question FromJson(IDictionary<string, object> json)
        {
            // tags must be present and an array, or this throws.
            object[] tags = (object[])json["tags"];
            // OwnerID is 0 when owner is missing, as Json.Obj then gives null and Json.Int reads
            // that as 0; Favorite is set afterwards by StackOverflowContext for favorites lists.
            return new Question()
            {
                QuestionID = Json.Int(json, "question_id"),
                Title = Json.Str(json, "title"),
                Tags = tags.Select(t => t.ToString()).ToArray(),
                OwnerID = Json.Int(Json.Obj(json, "owner"), "user_id"),
                Score = Json.Int(json, "score"),
                Creation_Date = Json.Date(json, "creation_date"),
                Last_Activity_Date = Json.Date(json, "last_activity_date"),
            };
        }
    }
}
