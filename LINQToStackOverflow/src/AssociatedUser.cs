/*
 * Builds one entry of stackauth's associated-users answer; AssociationID is filled afterwards by
 * StackOverflowContext.AssociatedUsers.
 */
using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// One site's account of an association; SiteUser is left for the caller to fill.
    /// </summary>
    public class AssociatedUser
    {
        public Guid AssociationID { get; set; }
        public Site Site { get; set; }
        public User SiteUser { get; set; }
        public int UserID { get; set; }
        public string DisplayName { get; set; }
        public int Reputation { get; set; }

        internal static AssociatedUser FromJson(IDictionary<string, object> json)
        {
            // A missing on_site gives a Site whose members are all null, since Json.Obj returns
            // null and Json.Str reads null as missing.
            return new AssociatedUser()
            {
                Site = Site.FromJson(Json.Obj(json, "on_site")),
                UserID = Json.Int(json, "user_id"),
                DisplayName = Json.Str(json, "display_name"),
                Reputation = Json.Int(json, "reputation"),
            };
        }
    }
}
