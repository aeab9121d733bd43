/*
 * Holds a site as stackauth lists it, equal by Site_Url, so a Site read back from a saved SDConfig
 * matches a freshly fetched one, for example as a key of SDConfig.Tags.
 */
using System;
using System.Collections.Generic;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A Stack Exchange site, as stackauth lists it; equal to another with the same Site_Url.
    /// </summary>
    [Serializable]
    public class Site
    {
        public string Name { get; set; }
        public string Site_Url { get; set; }
        public string Api_Endpoint { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            Site site = obj as Site;
            return site != null && site.Site_Url == Site_Url;
        }

        public override int GetHashCode()
        {
            // Kept in step with Equals: two sites with a null Site_Url are equal and both hash to
            // 0.
            return Site_Url == null ? 0 : Site_Url.GetHashCode();
        }

        internal static Site FromJson(IDictionary<string, object> json)
        {
            return new Site()
            {
                Name = Json.Str(json, "name"),
                Site_Url = Json.Str(json, "site_url"),
                Api_Endpoint = Json.Str(json, "api_endpoint"),
            };
        }
    }
}
