// Stand-in hosts for trying and testing ScoreSender, not the real services: e-Scoresheet Share Data,
// a VolleyHub server, the cloud API v2 and the update page, each on its own loopback port, with
// their data in one folder (match.json, users.json, update.html). Each request prints one line.
// Usage: mono StubHosts.exe DATA_FOLDER ESCORESHEET_PORT VOLLEYHUB_PORT CLOUD_PORT UPDATE_PORT [PASSWORD]
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace StubHosts
{
    public class Hosts
    {
        private readonly string data, password;
        private readonly JArray users, results = new JArray();
        private readonly List<HttpListener> listeners = new List<HttpListener>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>(), statuses = new Dictionary<string, string>();
        private readonly Dictionary<string, JArray> queues = new Dictionary<string, JArray>();
        private string lastMatch = "", lastDebug = "";

        public static void Main(string[] args)
        {
            new Hosts(args[0], args.Length > 5 ? args[5] : "1234").Start(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]));
            Thread.Sleep(Timeout.Infinite);
        }

        public Hosts(string data, string password)
        {
            this.data = data;
            this.password = password;
            users = JArray.Parse(File.ReadAllText(Path.Combine(data, "users.json")));
        }

        public void Start(int escoresheetPort, int volleyHubPort, int cloudPort, int updatePort)
        {
            Listen(escoresheetPort, EScoresheet);
            Listen(volleyHubPort, VolleyHub);
            Listen(cloudPort, Cloud);
            Listen(updatePort, UpdatePage);
        }

        public void Stop()
        {
            listeners.ForEach(listener => listener.Close());
        }

        private void Listen(int port, Func<HttpListenerContext, string, string, string> handle)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd(), answer;
                    lock (this)
                        answer = handle(context, context.Request.Url.AbsolutePath.Trim('/'), body);
                    Console.WriteLine(port + " " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Response.StatusCode);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static string Refuse(HttpListenerContext context, int status)
        {
            context.Response.StatusCode = status;
            return "";
        }

        /// <summary>
        /// Serves match.json, read anew on each request; 403 when it is missing or the password differs.
        /// </summary>
        private string EScoresheet(HttpListenerContext context, string path, string body)
        {
            string file = Path.Combine(data, "match.json");
            if (context.Request.QueryString["password"] != password || !File.Exists(file))
                return Refuse(context, 403);
            return File.ReadAllText(file);
        }

        /// <summary>
        /// Keeps the last match posted to /match and returns it on GET.
        /// </summary>
        private string VolleyHub(HttpListenerContext context, string path, string body)
        {
            if (path != "match")
                return Refuse(context, 404);
            if (context.Request.HttpMethod == "POST")
                lastMatch = body;
            return lastMatch;
        }

        private string UpdatePage(HttpListenerContext context, string path, string body)
        {
            string file = Path.Combine(data, Path.GetFileName(path));
            return File.Exists(file) ? File.ReadAllText(file) : Refuse(context, 404);
        }

        private JArray Queue(string vhd)
        {
            if (!queues.TryGetValue(vhd, out JArray queue))
                queues[vhd] = queue = new JArray();
            return queue;
        }

        private string Cloud(HttpListenerContext context, string path, string body)
        {
            string[] parts = path.Split('/');
            bool post = context.Request.HttpMethod == "POST";
            string token = context.Request.Headers["X-SERVICE-TOKEN"];
            switch (parts[0])
            {
                case "login":
                    JObject login = JObject.Parse(body);
                    JToken user = users.FirstOrDefault(u => (string)u["username"] == (string)login["username"] && (string)u["password"] == (string)login["password"]);
                    if (user == null)
                        return Refuse(context, 401);
                    token = Guid.NewGuid().ToString("N");
                    tokens[token] = (string)user["username"];
                    return new JObject { ["token"] = token, ["matchId"] = user["matchId"] }.ToString();
                case "devices":
                    JToken owner = token != null && tokens.ContainsKey(token) ? users.First(u => (string)u["username"] == tokens[token]) : null;
                    return owner == null ? Refuse(context, 401) : owner["devices"].ToString();
                case "status":
                    if (!post)
                        return statuses.TryGetValue(parts.Last(), out string status) ? status : Refuse(context, 404);
                    string vhd = (string)JObject.Parse(body)["VHD"];
                    statuses[vhd] = body;
                    JArray waiting = new JArray(Queue(vhd));
                    Queue(vhd).Clear();
                    return waiting.ToString();
                case "queue":
                    Queue(parts.Last()).Add(JToken.Parse(body));
                    return "";
                case "commands":
                    if (post)
                        foreach (JToken result in JArray.Parse(body))
                            results.Add(result);
                    return results.ToString();
                case "debug":
                    if (post)
                        lastDebug = body;
                    return lastDebug;
            }
            return Refuse(context, 404);
        }
    }
}
