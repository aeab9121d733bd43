using System;
using System.IO;
using System.Net;

namespace LINQToStackOverflow
{
    /// <summary>
    /// Makes the API's HTTP GETs, through the proxy when ProxyAddress is set.
    /// </summary>
    public class StackOverflowClient
    {
        public string ProxyAddress { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Returns the response's text; an API error throws a WebException with the API's message.
        /// </summary>
        internal string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The API sends its responses gzipped.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (!String.IsNullOrEmpty(ProxyAddress))
            {
                request.Proxy = new WebProxy(ProxyAddress) { Credentials = new NetworkCredential(ProxyUserName, ProxyPassword) };
            }

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex)
            {
                // A proxy's own error pages are not the API's JSON.
                if (ex.Response == null || !ex.Response.ContentType.StartsWith("application/json"))
                    throw;
                string message = Json.Str(Json.Obj(Json.Parse(Read(ex.Response)), "error"), "message");
                throw new WebException(message, ex, ex.Status, ex.Response);
            }
        }

        private static string Read(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
