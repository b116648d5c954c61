// Stand-in for the four remote REST APIs of the app (catalog data and services, spare parts,
// mobile-apps settings, image recognition), served by one HttpListener on 127.0.0.1 over the data
// set in Data/ (copied to the output as ApiServerData/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// The API stand-in: routes under /catalog-root, /catalog-data, /catalog-svc, /spareparts,
    /// /mobileapps/api and /imagerecognition, plus the files the data names.
    /// </summary>
    public sealed partial class ApiStandIn : IDisposable
    {
        #region Fields

        static readonly string[] sFileFolders = { "catalog-data/files", "catalog-svc/files", "spareparts/files", "mobileapps/api/files" };

        readonly HttpListener mListener;
        readonly string mDataDirectory;
        readonly JObject mSettings;

        #endregion

        #region Construction

        ApiStandIn(HttpListener listener, int port)
        {
            mListener = listener;
            BaseUrl = $"http://127.0.0.1:{port}";
            mDataDirectory = Path.Combine(Path.GetDirectoryName(typeof(ApiStandIn).Assembly.Location), "ApiServerData");
            mSettings = LoadData("settings.json");
            LoadCatalog(LoadData("catalog.json"));
            LoadFinders(LoadData("finders.json"));
            _ = AcceptLoopAsync();
        }

        /// <summary>
        /// Starts the stand-in on 127.0.0.1:<paramref name="port"/>; 0 picks a free port.
        /// </summary>
        public static ApiStandIn Start(int port = 0)
        {
            for (var attempt = 0; ; attempt++)
            {
                var chosen = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    listener.Start();
                    return new ApiStandIn(listener, chosen);
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                }
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        JObject LoadData(string name) =>
            JObject.Parse(File.ReadAllText(Path.Combine(mDataDirectory, name)).Replace("{base}", BaseUrl));

        #endregion

        #region Public members

        /// <summary>
        /// "http://127.0.0.1:&lt;port&gt;", without a trailing slash.
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// The base of the settings routes, to be set as AppSettings.MobileAppsApiBaseUrl.
        /// </summary>
        public string MobileAppsApiBaseUrl => BaseUrl + "/mobileapps/api";

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose() => mListener.Close();

        /// <summary>
        /// Receives one line per request when set (the standalone program prints them).
        /// </summary>
        internal Action<string> Log { get; set; }

        #endregion

        #region Request handling

        /// <summary>
        /// One request: verb, unescaped path segments, decoded query and body.
        /// </summary>
        sealed class Request
        {
            public HttpListenerContext Context;
            public string Method;
            public string[] Segments;
            public Dictionary<string, string> Query;
            public byte[] Body;

            public string this[string name] => Query.TryGetValue(name, out var value) ? value : null;
            public bool Is(string method, int count) => Method == method && Segments.Length == count;
        }

        /// <summary>
        /// What a handler answers.
        /// </summary>
        sealed class Reply
        {
            public int Status = 200;
            public byte[] Body;
            public string ContentType;
            public string Challenge;
        }

        async Task AcceptLoopAsync()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await mListener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var raw = context.Request.RawUrl ?? "/";
                var queryStart = raw.IndexOf('?');
                var path = queryStart < 0 ? raw : raw.Substring(0, queryStart);
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Context = context,
                    Method = context.Request.HttpMethod,
                    Segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                    Query = ParseQuery(queryStart < 0 ? "" : raw.Substring(queryStart + 1)),
                    Body = body.ToArray()
                };
                reply = Route(request);
            }
            catch (FormatException e)
            {
                reply = Error(400, e.Message);
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }

            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                if (reply.Challenge != null)
                {
                    response.AddHeader("WWW-Authenticate", reply.Challenge);
                }
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
            Log?.Invoke($"{context.Request.HttpMethod} {context.Request.RawUrl} -> {reply.Status}");
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                result[name] = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
            return result;
        }

        Reply Route(Request request)
        {
            var s = request.Segments;
            if (s.Length == 0)
            {
                return Error(404, "No such route");
            }
            if (s.Length >= 2 && sFileFolders.Contains(string.Join("/", s.Take(s.Length - 1))) && request.Method == "GET")
            {
                return ServeFile(s[s.Length - 1]);
            }
            switch (s[0])
            {
                case "catalog-root":
                    return request.Is("GET", 1) ? Json(new JObject { ["status"] = "available" }) : Error(404, "No such route");
                case "catalog-data":
                    return RouteCatalogData(request);
                case "catalog-svc":
                    return RouteCatalogServices(request);
                case "spareparts":
                    return RouteSpareParts(request);
                case "mobileapps" when s.Length > 1 && s[1] == "api":
                    return RouteSettings(request);
                case "imagerecognition":
                    return RouteImageRecognition(request);
                default:
                    return Error(404, "No such route");
            }
        }

        #endregion

        #region Replies

        static Reply Json(JToken token, int status = 200) => new Reply
        {
            Status = status,
            Body = Encoding.UTF8.GetBytes(token.ToString(Formatting.None)),
            ContentType = "application/json; charset=utf-8"
        };

        static Reply Error(int status, string message) =>
            Json(new JObject { ["statusCode"] = status, ["message"] = message }, status);

        static Reply NotFound(string what, string id) => Error(404, $"{what} '{id}' not found");

        static int? ParseInt(string value, string name)
        {
            if (value == null)
            {
                return null;
            }
            return int.TryParse(value, out var result) ? result : throw new FormatException($"'{name}' is not a number: {value}");
        }

        #endregion

        #region Settings (/mobileapps/api)

        /// <summary>
        /// GET settings/{v}, settings/{v}/{market}, settings/{v}/catalogsettings/{market}.
        /// </summary>
        Reply RouteSettings(Request request)
        {
            var s = request.Segments;
            if (request.Method != "GET" || s.Length < 4 || s[2] != "settings" || (s.Length == 6 ? s[4] != "catalogsettings" : s.Length > 5))
            {
                return Error(404, "No such route");
            }
            if (!long.TryParse(s[3], out _))
            {
                return Error(400, $"Settings version is not a number: {s[3]}");
            }
            return s.Length switch
            {
                4 => SettingsReply((JObject)mSettings["global"], null),
                5 => SettingsReply(MarketSettings("market", s[4]), s[4]),
                _ => SettingsReply(MarketSettings("catalog", s[5]), s[5])
            };
        }

        JObject MarketSettings(string section, string market)
        {
            var merged = (JObject)mSettings[section].DeepClone();
            var overrides = ((JObject)mSettings["markets"]).Properties()
                .FirstOrDefault(p => string.Equals(p.Name, market, StringComparison.OrdinalIgnoreCase))?.Value[section] as JObject;
            foreach (var property in overrides?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (property.Value.Type == JTokenType.Null)
                {
                    merged.Remove(property.Name);
                }
                else
                {
                    merged[property.Name] = property.Value.DeepClone();
                }
            }
            return merged;
        }

        static Reply SettingsReply(JObject settings, string market)
        {
            var json = settings.ToString(Formatting.None);
            if (market != null)
            {
                json = json.Replace("{market}", JsonConvert.ToString(market).Trim('"'));
            }
            return Json(new JObject
            {
                ["meta"] = new JObject { ["settingsVersion"] = 1 },
                ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(json))
            });
        }

        #endregion
    }
}
