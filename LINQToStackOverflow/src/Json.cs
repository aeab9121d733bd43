/*
 * Small readers over JavaScriptSerializer's dictionaries for the FromJson methods; a missing key
 * gives null or 0 rather than throwing, and dates convert both ways.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace LINQToStackOverflow
{
    /// <summary>
    /// Reads the API's JSON; dates are Unix seconds (UTC) there and local DateTimes here.
    /// </summary>
    internal static class Json
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static IDictionary<string, object> Parse(string text)
        {
            return (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(text);
        }

        public static IDictionary<string, object> Obj(IDictionary<string, object> json, string key)
        {
            object value;
            // json itself must not be null; a value that is not an object also gives null.
            return json.TryGetValue(key, out value) ? value as IDictionary<string, object> : null;
        }

        public static string Str(IDictionary<string, object> json, string key)
        {
            object value;
            return json != null && json.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        public static int Int(IDictionary<string, object> json, string key)
        {
            string value = Str(json, key);
            // A missing key gives 0; text that is not a whole number throws FormatException.
            return value == null ? 0 : int.Parse(value);
        }

        public static DateTime Date(IDictionary<string, object> json, string key)
        {
            // A missing date gives the epoch, shown in local time.
            return Epoch.AddSeconds(long.Parse(Str(json, key) ?? "0")).ToLocalTime();
        }

        public static long UnixTime(DateTime date)
        {
            // Fractions of a second are dropped, so Date and UnixTime round-trip whole seconds.
            return (long)(date.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
