using System.IO;
using System.Net;
using Common.Interfaces;

namespace Common.Services.ContentProcessing
{
    /// <summary>
    /// Gets the content at a web address.
    /// </summary>
    public class RemoteContentRetriever : IContentRetriever
    {
        private readonly string _url;

        public RemoteContentRetriever(string url)
        {
            _url = url;
        }

        public string GetContent()
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            // The settings are read while the program starts, so a slow server is not waited for long.
            request.Timeout = 5000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
