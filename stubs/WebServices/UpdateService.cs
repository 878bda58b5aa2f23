// Stand-in for the maker's update service. It answers from Data/updates.json and the request:
//   GET latest?app=AlsaTix&lang=en -> { "AppVersion", "DownloadURL", "ChangelogURL", "ReleaseDate" }
//       the latest release of the app; its installer, a stand-in script under Data/, served at
//       /files/ on this server; the changelog in the asked language (English when there is none);
//       the release date as "dd/MM/yy". An unknown app gives 404.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// The update part of the stand-in server.
    /// </summary>
    public static class UpdateService
    {
        private static readonly Lazy<JObject> _data = new Lazy<JObject>(() =>
            JObject.Parse(File.ReadAllText(Path.Combine(Server.DataFolder, "updates.json"))));

        public static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Substring("/update/".Length);
            var app = path == "latest" ? _data.Value[context.Request.QueryString["app"] ?? ""] : null;
            if (app == null)
            {
                Server.Status(context, 404);
                return;
            }
            var changelog = app["changelog"][context.Request.QueryString["lang"] ?? ""] ?? app["changelog"]["en"];
            var released = DateTime.ParseExact((string)app["releaseDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            Server.Json(context, new
            {
                AppVersion = (string)app["version"],
                DownloadURL = "http://" + context.Request.Url.Authority + "/files/" + (string)app["download"],
                ChangelogURL = (string)changelog,
                ReleaseDate = released.ToString("dd/MM/yy", CultureInfo.InvariantCulture)
            });
        }
    }
}
