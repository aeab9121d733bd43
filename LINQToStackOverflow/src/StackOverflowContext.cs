/*
 * Gives one site's API lists as LINQ queries. Each list property hands Query a fetch function.
 * When the query runs, the fetch gets the conditions read from its Where and builds the request
 * path from some of them. The instance Get turns the rest into query-string parameters, and the
 * static Get requests the address and parses the named JSON list. The static members ask stackauth
 * and need no site.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LINQToStackOverflow
{
    /// <summary>
    /// Queries one site of the Stack Exchange API v1.0; the static members ask stackauth, whose
    /// address is the STACKAUTH_URL environment variable when it is set.
    /// </summary>
    public class StackOverflowContext
    {
        private readonly string _apiKey;
        private readonly Site _site;
        private readonly StackOverflowClient _client;

        public StackOverflowContext(string apiKey, Site site)
            : this(apiKey, site, new StackOverflowClient())
        {
        }

        public StackOverflowContext(string apiKey, Site site, StackOverflowClient client)
        {
            _apiKey = apiKey;
            _site = site;
            _client = client;
        }

        public static IEnumerable<Site> Sites()
        {
            return Sites(new StackOverflowClient());
        }

        public static IEnumerable<Site> Sites(StackOverflowClient client)
        {
            return Get(client, StackAuth() + "/1.0/sites", "api_sites", Site.FromJson);
        }

        public static IQueryable<AssociatedUser> AssociatedUsers()
        {
            // AssociationID is required, as a Guid; without it the fetch throws
            // KeyNotFoundException. It is copied onto each item, as the answer lacks it, and this
            // request uses a default client with no proxy.
            return Query(c => Get(new StackOverflowClient(), StackAuth() + "/1.0/users/" + c["AssociationID"] + "/associated", "associated_users", AssociatedUser.FromJson)
                .Select(a => { a.AssociationID = (Guid)c["AssociationID"]; return a; }));
        }

        public IQueryable<Question> Questions
        {
            get
            {
                // A Favorite condition, whatever its value, asks for the favorites of OwnerID,
                // which must then be present; those questions come back with Favorite true.
                return Query(c => c.ContainsKey("Favorite")
                    ? Get("users/" + c["OwnerID"] + "/favorites", c, "questions", Question.FromJson).Select(q => { q.Favorite = true; return q; })
                    : Get("questions", c, "questions", Question.FromJson));
            }
        }

        public IQueryable<User> Users
        {
            get { return Query(c => Get(c.ContainsKey("UserID") ? "users/" + c["UserID"] : "users", c, "users", User.FromJson)); }
        }

        public IQueryable<Tag> Tags
        {
            get { return Query(c => Get("tags", c, "tags", Tag.FromJson)); }
        }

        public IQueryable<Badge> Badges
        {
            get { return Query(c => Get("badges", c, "badges", Badge.FromJson)); }
        }

        public IQueryable<Reputation> Reputation
        {
            // Reputation and UserTimeline need a UserID condition; without one the fetch throws
            // KeyNotFoundException.
            get { return Query(c => Get("users/" + c["UserID"] + "/reputation", c, "rep_changes", LINQToStackOverflow.Reputation.FromJson)); }
        }

        public IQueryable<UserTimeline> UserTimeline
        {
            get { return Query(c => Get("users/" + c["UserID"] + "/timeline", c, "user_timelines", LINQToStackOverflow.UserTimeline.FromJson)); }
        }

        private static IQueryable<T> Query<T>(Func<IDictionary<string, object>, IEnumerable<T>> fetch)
        {
            // Each call makes a new provider and root, so every access of a list property starts a
            // fresh query.
            return new ApiQueryProvider<T>(fetch).Root;
        }

        private static string StackAuth()
        {
            return Environment.GetEnvironmentVariable("STACKAUTH_URL") ?? "http://stackauth.com";
        }

        /// <summary>
        /// Values go into the address as given: a tag must come already URL-encoded.
        /// </summary>
        private IEnumerable<T> Get<T>(string path, IDictionary<string, object> conditions, string listKey, Func<IDictionary<string, object>, T> parse)
        {
            List<string> parameters = new List<string>();
            foreach (KeyValuePair<string, object> condition in conditions)
            {
                string name;
                switch (condition.Key)
                {
                    case "Tags": name = "tagged"; break;
                    case "SortBy": name = "sort"; break;
                    case "Min": name = "min"; break;
                    case "FromDate": name = "fromdate"; break;
                    case "Filter": name = "filter"; break;
                    case "PageSize": name = "pagesize"; break;
                    // Conditions with no parameter name here, such as UserID, OwnerID, Favorite or
                    // AssociationID, are used only in the path, or not at all.
                    default: continue;
                }
                // For example Tags = {"linq", "wpf"} gives tagged=linq;wpf, and SortBy = Activity
                // gives sort=activity.
                parameters.Add(name + "=" + Format(condition.Value));
            }
            // The API orders tags by name Z to A unless asked otherwise.
            if (conditions.ContainsKey("SortBy") && TagSortType.Name.Equals(conditions["SortBy"]))
                parameters.Add("order=asc");
            if (!String.IsNullOrEmpty(_apiKey))
                parameters.Add("key=" + _apiKey);

            // With no parameters the path is sent bare; otherwise they are joined with &, as in
            // questions?tagged=wpf&sort=activity.
            string query = parameters.Count == 0 ? "" : "?" + String.Join("&", parameters);
            return Get(_client, _site.Api_Endpoint + "/1.0/" + path + query, listKey, parse);
        }

        private static string Format(object value)
        {
            if (value is string[])
                return String.Join(";", (string[])value);
            // A DateTime goes as whole Unix seconds through Json.UnixTime, so its Kind decides how
            // it is turned into UTC.
            if (value is DateTime)
                return Json.UnixTime((DateTime)value).ToString();
            // An enum goes as its lower-case name, so TagSortType.Name gives name.
            if (value is Enum)
                return value.ToString().ToLower();
            return value.ToString();
        }

        private static IEnumerable<T> Get<T>(StackOverflowClient client, string url, string listKey, Func<IDictionary<string, object>, T> parse)
        {
            // The named list must be in the answer, and the items are parsed at once, so a
            // malformed item throws during the fetch.
            object[] items = (object[])Json.Parse(client.Get(url))[listKey];
            return items.Select(i => parse((IDictionary<string, object>)i)).ToList();
        }
    }
}
