/*
 * Maps one API user item, badge counts included, into a User whose text is its DisplayName.
 */
using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A user of one site; Filter is only for the query.
    /// </summary>
    public class User
    {
        public int UserID { get; set; }
        public string DisplayName { get; set; }
        public int Reputation { get; set; }
        public string EmailHash { get; set; }
        public Guid AssociationID { get; set; }
        public int BronzeBadges { get; set; }
        public int SilverBadges { get; set; }
        public int GoldBadges { get; set; }
        public string Filter { get; set; }

        public override string ToString()
        {
            // Null when the item had no display_name.
            return DisplayName;
        }

        internal static User FromJson(IDictionary<string, object> json)
        {
            // With no badge_counts this is null and the three counts read as 0.
            IDictionary<string, object> badges = Json.Obj(json, "badge_counts");
            // A missing association_id gives Guid.Empty; text that is not a GUID makes new Guid
            // throw FormatException.
            string association = Json.Str(json, "association_id");
            return new User()
            {
                UserID = Json.Int(json, "user_id"),
                DisplayName = Json.Str(json, "display_name"),
                Reputation = Json.Int(json, "reputation"),
                EmailHash = Json.Str(json, "email_hash"),
                AssociationID = association == null ? Guid.Empty : new Guid(association),
                BronzeBadges = Json.Int(badges, "bronze"),
                SilverBadges = Json.Int(badges, "silver"),
                GoldBadges = Json.Int(badges, "gold"),
            };
        }
    }
}
