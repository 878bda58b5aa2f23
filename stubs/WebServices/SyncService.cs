// Stand-in for the playlist-sync web service: user accounts and each account's playlists, kept
// in memory for as long as the server runs. Every request is a POST with a JSON body:
//   account/create  { login, passwordHash }  -> {} ; 409 when the login is taken
//   account/login   { login, passwordHash }  -> { token } ; 401 when login or hash is wrong
//   account/logout  { token }                -> {} ; the session ends
//   playlists/get   { token }                -> { revision, playlists }
//   playlists/put   { token, revision, playlists } -> { revision } ; 409 when revision is not the
//                                               account's current one (someone wrote in between)
// A request with an unknown token is answered 401. Playlists are stored as sent: a list of
// { guid, name, tracks } objects, validated for that shape.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// The playlist-sync part of the stand-in server.
    /// </summary>
    public class SyncService
    {
        private class Account
        {
            public string PasswordHash;
            public int Revision;
            public JArray Playlists = new JArray();
        }

        private readonly object _lock = new object();

        private readonly Dictionary<string, Account> _accounts =
            new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, Account> _sessions = new Dictionary<string, Account>();

        public void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Substring("/sync/".Length);
            var body = JObject.Parse(Server.ReadBody(context));
            string login = ((string)body["login"] ?? string.Empty).Trim();
            string hash = (string)body["passwordHash"];

            lock (_lock)
            {
                Account account;
                switch (path)
                {
                    case "account/create":
                        if (login.Length == 0 || string.IsNullOrEmpty(hash))
                        {
                            Server.Status(context, 400);
                            return;
                        }
                        if (_accounts.ContainsKey(login))
                        {
                            Server.Status(context, 409);
                            return;
                        }
                        _accounts[login] = new Account { PasswordHash = hash };
                        Server.Json(context, new { });
                        return;

                    case "account/login":
                        if (!_accounts.TryGetValue(login, out account) || account.PasswordHash != hash)
                        {
                            Server.Status(context, 401);
                            return;
                        }
                        string token = Guid.NewGuid().ToString("N");
                        _sessions[token] = account;
                        Server.Json(context, new { token });
                        return;
                }

                string sessionToken = (string)body["token"] ?? string.Empty;
                if (!_sessions.TryGetValue(sessionToken, out account))
                {
                    Server.Status(context, 401);
                    return;
                }

                switch (path)
                {
                    case "account/logout":
                        _sessions.Remove(sessionToken);
                        Server.Json(context, new { });
                        break;

                    case "playlists/get":
                        Server.Json(context, new { revision = account.Revision, playlists = account.Playlists });
                        break;

                    case "playlists/put":
                        var playlists = body["playlists"] as JArray;
                        if (playlists == null || playlists.Any(p => !IsPlaylist(p)))
                        {
                            Server.Status(context, 400);
                            return;
                        }
                        if ((int?)body["revision"] != account.Revision)
                        {
                            Server.Status(context, 409);
                            return;
                        }
                        account.Playlists = playlists;
                        account.Revision++;
                        Server.Json(context, new { revision = account.Revision });
                        break;

                    default:
                        Server.Status(context, 404);
                        break;
                }
            }
        }

        private static bool IsPlaylist(JToken playlist)
        {
            Guid guid;
            return playlist is JObject
                   && Guid.TryParse((string)playlist["guid"], out guid)
                   && playlist["name"] != null
                   && playlist["tracks"] is JArray;
        }
    }
}
