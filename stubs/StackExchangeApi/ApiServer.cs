// Stand-in for the Stack Exchange API v1.0 and for stackauth, which can't be reached from here.
// A small HTTP server that answers the requests the LINQToStackOverflow library makes, computed
// from a JSON data file (data.json beside it by default), gzipped as the real API sends them.
// Start: mono StackExchangeApi.exe [port] [data file]; then point STACKAUTH_URL at it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StackExchangeApi
{
    using Item = IDictionary<string, object>;

    public class ApiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly List<Item> _sites;

        public ApiServer(int port, string dataFile)
        {
            _root = "http://localhost:" + port;
            _listener.Prefixes.Add(_root + "/");
            Item data = (Item)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(dataFile));
            _sites = List<Item>(data, "sites").ToList();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            ApiServer server = new ApiServer(port, dataFile);
            server.Start();
            Console.WriteLine("Stack Exchange API stand-in on " + server._root + " with " + dataFile + "; set STACKAUTH_URL=" + server._root);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            object body;
            try
            {
                body = Route(context.Request.Url.AbsolutePath.Trim('/').Split('/'), context.Request.QueryString);
            }
            catch (ApiError e)
            {
                context.Response.StatusCode = e.Code;
                body = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", e.Code }, { "message", e.Message } } } };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.AddHeader("Content-Encoding", "gzip");
            using (GZipStream gzip = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        /// <summary>
        /// stackauth answers at /1.0/..., each site at /{its key}/1.0/...
        /// </summary>
        private object Route(string[] path, NameValueCollection query)
        {
            if (path.Length == 2 && path[0] == "1.0" && path[1] == "sites")
                return Answer("api_sites", _sites.Select(s => OnSite(s)));
            if (path.Length == 4 && path[0] == "1.0" && path[1] == "users" && path[3] == "associated")
            {
                return Answer("associated_users", _sites.SelectMany(s => List<Item>(s, "users")
                    .Where(u => Str(u, "association_id") == path[2])
                    .Select(u => new Dictionary<string, object> { { "user_id", u["user_id"] }, { "display_name", u["display_name"] }, { "reputation", u["reputation"] }, { "on_site", OnSite(s) } })));
            }

            Item site = _sites.FirstOrDefault(s => path.Length >= 3 && Str(s, "key") == path[0] && path[1] == "1.0");
            if (site == null)
                throw new ApiError(404, "No such method: /" + String.Join("/", path));
            string method = String.Join("/", path.Skip(2).Select((p, i) => i == 1 && p.All(Char.IsDigit) ? "{id}" : p));
            string id = path.Length > 3 ? path[3] : null;
            IEnumerable<Item> questions = List<Item>(site, "questions");
            switch (method)
            {
                case "questions":
                    string[] tagged = (query["tagged"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    return Answer("questions", Page(questions.Where(q => tagged.All(t => List<string>(q, "tags").Contains(t))), query, "activity", QuestionSorts));
                case "users":
                    string filter = (query["filter"] ?? "").ToLower();
                    return Answer("users", Page(List<Item>(site, "users").Where(u => Str(u, "display_name").ToLower().Contains(filter)), query, "reputation", UserSorts));
                case "users/{id}":
                    return Answer("users", OfUser(List<Item>(site, "users"), id));
                case "users/{id}/favorites":
                    List<object> favorites = OfUser(List<Item>(site, "users"), id).SelectMany(u => List<object>(u, "favorites")).ToList();
                    return Answer("questions", Page(questions.Where(q => favorites.Contains(q["question_id"])), query, "activity", QuestionSorts));
                case "users/{id}/reputation":
                    return Answer("rep_changes", From(OfUser(List<Item>(site, "rep_changes"), id), query, "on_date"));
                case "users/{id}/timeline":
                    return Answer("user_timelines", From(OfUser(List<Item>(site, "user_timelines"), id), query, "creation_date"));
                case "badges":
                    return Answer("badges", List<Item>(site, "badges"));
                case "tags":
                    IEnumerable<Item> tags = questions.SelectMany(q => List<string>(q, "tags")).GroupBy(t => t)
                        .Select(g => (Item)new Dictionary<string, object> { { "name", g.Key }, { "count", g.Count() } });
                    return Answer("tags", Page(tags, query, "popular", TagSorts));
                default:
                    throw new ApiError(404, "No such method: /" + String.Join("/", path));
            }
        }

        private static readonly Dictionary<string, Func<Item, IComparable>> QuestionSorts = new Dictionary<string, Func<Item, IComparable>>
        {
            { "activity", q => Long(q, "last_activity_date") },
            { "newest", q => Long(q, "creation_date") },
            { "votes", q => Long(q, "score") },
        };
        private static readonly Dictionary<string, Func<Item, IComparable>> UserSorts = new Dictionary<string, Func<Item, IComparable>>
        {
            { "reputation", u => Long(u, "reputation") },
        };
        private static readonly Dictionary<string, Func<Item, IComparable>> TagSorts = new Dictionary<string, Func<Item, IComparable>>
        {
            { "popular", t => Long(t, "count") },
            { "name", t => Str(t, "name") },
        };

        /// <summary>
        /// Sorts by the sort's field, newest or highest first unless order=asc, keeps those at or
        /// above min on that field, and returns the first page (pagesize, 30 by default).
        /// </summary>
        private static IEnumerable<Item> Page(IEnumerable<Item> items, NameValueCollection query, string defaultSort, Dictionary<string, Func<Item, IComparable>> sorts)
        {
            string sort = query["sort"] ?? defaultSort;
            if (!sorts.ContainsKey(sort))
                throw new ApiError(400, "sort is not valid: " + sort);
            Func<Item, IComparable> key = sorts[sort];
            string min = query["min"];
            if (min != null)
                items = items.Where(i => key(i).CompareTo(key(i) is string ? (object)min : long.Parse(min)) >= 0);
            items = query["order"] == "asc" ? items.OrderBy(key) : items.OrderByDescending(key);
            // Only the first page is ever given, and a page parameter is ignored, whereas the
            // Stack Exchange API v1.0 pages with page and pagesize.
            return items.Take(int.Parse(query["pagesize"] ?? "30"));
        }

        private static IEnumerable<Item> From(IEnumerable<Item> items, NameValueCollection query, string dateField)
        {
            long fromDate = long.Parse(query["fromdate"] ?? "0");
            return items.Where(i => Long(i, dateField) >= fromDate).OrderByDescending(i => Long(i, dateField));
        }

        private static IEnumerable<Item> OfUser(IEnumerable<Item> items, string id)
        {
            return items.Where(i => Str(i, "user_id") == id);
        }

        private Item OnSite(Item site)
        {
            return new Dictionary<string, object> { { "name", site["name"] }, { "site_url", site["site_url"] }, { "api_endpoint", _root + "/" + site["key"] } };
        }

        private static Item Answer(string listKey, IEnumerable<object> items)
        {
            // The answer holds only the list, whereas list answers of API v1.0 also carry total,
            // page and pagesize.
            return new Dictionary<string, object> { { listKey, items.ToList() } };
        }

        private static IEnumerable<T> List<T>(Item item, string key)
        {
            object value;
            return item.TryGetValue(key, out value) ? ((object[])value).Cast<T>() : Enumerable.Empty<T>();
        }

        private static string Str(Item item, string key)
        {
            object value;
            return item.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        private static long Long(Item item, string key)
        {
            return Convert.ToInt64(item[key]);
        }

        private class ApiError : Exception
        {
            public ApiError(int code, string message) : base(message)
            {
                Code = code;
            }

            public int Code { get; private set; }
        }
    }
}
