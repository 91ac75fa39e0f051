// Stand-in for the game's web service and asset CDN: the HTTP listener, request parsing, the reply
// envelope and the asset bundle files.
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;

namespace Portal
{
    /// <summary>
    /// Answers /sellerel/apis/ENDPOINT with {"error":false,...} or {"error":true,"error_message":...}
    /// and /AssetBundles/PLATFORM/BUNDLE with the bundle's asset names, one a line.
    /// </summary>
    public partial class PortalServer
    {
        HttpListener listener;
        Thread thread;
        readonly object gate = new object();
        readonly State state;

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Seeds the state from dataPath, by default data.json beside the program.</summary>
        public PortalServer(string dataPath = null)
        {
            state = State.Load(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            Seed();
        }

        public void Start(int port)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "Portal" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            thread.Join(2000);
            listener = null;
        }

        void Loop()
        {
            var l = listener;
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string type = "application/json";
            string text;
            try
            {
                // The client appends "?..." to endpoints that may already hold a query, so the query
                // is everything after the first '?', split on both '?' and '&'.
                string raw = ctx.Request.RawUrl ?? "/";
                int q = raw.IndexOf('?');
                string path = "/" + string.Join("/", (q < 0 ? raw : raw.Substring(0, q)).Split('/', StringSplitOptions.RemoveEmptyEntries));
                string[] parts = path.Split('/');
                if (path.StartsWith("/sellerel/apis/"))
                {
                    var p = new Dictionary<string, string>();
                    if (q >= 0) ParseForm(raw.Substring(q + 1), p, '?', '&');
                    if (ctx.Request.HttpMethod == "POST")
                    {
                        using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                        ParseForm(reader.ReadToEnd().Trim(), p, '&');
                    }
                    var address = ctx.Request.RemoteEndPoint.Address;
                    var req = new Req { P = p, Ip = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString() };
                    text = Call(path.Substring("/sellerel/apis/".Length), req, out status);
                }
                else if (parts.Length == 4 && parts[1] == "AssetBundles" && Bundle(parts[3]) is string bundle)
                {
                    type = "text/plain; charset=utf-8";
                    text = bundle;
                }
                else
                {
                    status = 404;
                    type = "text/plain; charset=utf-8";
                    text = "Not found: " + path;
                }
            }
            catch (Exception e)
            {
                status = 500;
                text = Envelope(false, new { error_message = e.Message });
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>Runs one endpoint under the state lock and wraps its reply in the envelope.</summary>
        string Call(string endpoint, Req req, out int status)
        {
            status = 200;
            if (!handlers.TryGetValue(endpoint, out var handler))
            {
                status = 404;
                return Envelope(false, new { error_message = "Unknown endpoint: " + endpoint });
            }
            try
            {
                lock (gate) return Envelope(true, handler(req));
            }
            catch (Fail f)
            {
                return Envelope(false, new { error_message = f.Message });
            }
        }

        /// <summary>Form and query fields: unescaped keys such as data[points] are kept as they are.</summary>
        static void ParseForm(string s, Dictionary<string, string> into, params char[] separators)
        {
            foreach (string pair in s.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)).Trim();
                if (key.Length > 0) into[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        /// <summary>An error raised by an endpoint; it becomes the error envelope.</summary>
        class Fail : Exception { public Fail(string message) : base(message) { } }

        /// <summary>The parameters of one request and the caller's address.</summary>
        class Req
        {
            public Dictionary<string, string> P;
            public string Ip;

            /// <summary>The client writes a null parameter as the text "null".</summary>
            public string Str(string key)
            {
                return P.TryGetValue(key, out var v) && v != "null" ? v : null;
            }

            public int Int(string key)
            {
                return int.TryParse(Str(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
            }

            /// <summary>Floats may come with a decimal comma from a client in another culture.</summary>
            public double Dbl(string key)
            {
                string s = Str(key);
                return s != null && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
            }
        }

        #region JSON
        /// <summary>The envelope: "error" first, then the reply's own fields.</summary>
        static string Envelope(bool ok, object fields)
        {
            var sb = new StringBuilder("{\"error\":").Append(ok ? "false" : "true");
            foreach (var kv in Fields(fields))
            {
                sb.Append(',');
                WriteString(sb, kv.Key);
                sb.Append(':');
                Write(sb, kv.Value);
            }
            return sb.Append('}').ToString();
        }

        static IEnumerable<KeyValuePair<string, object>> Fields(object o)
        {
            if (o is IDictionary<string, object> d) return d;
            return o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(o)));
        }

        /// <summary>
        /// A double is always written with a decimal point and an int never is, because the client's
        /// mapper is strict about the JSON number kind of each model field.
        /// </summary>
        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case string s: WriteString(sb, s); break;
                case int or long: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
                case double d:
                    string t = double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "0";
                    sb.Append(t.Contains('.') || t.Contains('E') ? t : t + ".0");
                    break;
                case System.Collections.IEnumerable list when v is not IDictionary<string, object>:
                    sb.Append('[');
                    bool first = true;
                    foreach (object item in list)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                default:
                    sb.Append('{');
                    bool firstField = true;
                    foreach (var kv in Fields(v))
                    {
                        if (!firstField) sb.Append(',');
                        firstField = false;
                        WriteString(sb, kv.Key);
                        sb.Append(':');
                        Write(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(System.Text.Json.JsonSerializer.Serialize(s));
        }
        #endregion
    }
}
