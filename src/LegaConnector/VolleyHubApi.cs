using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace LegaConnector
{
    /// <summary>
    /// Client of the cloud API v2: login, logout and the devices of the logged-in user. It also
    /// keeps the program's log file, log.txt in base_directory.
    /// </summary>
    public class VolleyHubApi
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly object logLock = new object();
        private string lastLogged;
        private readonly string url, serviceKey, deviceCode;
        public string base_directory, XSERVICESOFTWARE, username, password, XSERVICETOKEN;
        public bool connected;
        public int MatchID;
        public event EventHandler OnLoginComplete;

        public VolleyHubApi(string url, string username, string password, string serviceKey, string deviceCode)
        {
            this.url = url;
            this.username = username;
            this.password = password;
            this.serviceKey = serviceKey;
            this.deviceCode = deviceCode;
        }

        /// <summary>
        /// Sends body as a POST, or a GET when body is null, with the X-SERVICE-* headers; the
        /// token goes only once there is one.
        /// </summary>
        public static HttpResponseMessage call(string url, string body, string key, string software, string deviceCode, string token, string mediaType = "application/json")
        {
            HttpRequestMessage request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, mediaType);
            request.Headers.TryAddWithoutValidation("X-SERVICE-KEY", key ?? "");
            request.Headers.TryAddWithoutValidation("X-SERVICE-SOFTWARE", software ?? "");
            request.Headers.TryAddWithoutValidation("X-SERVICE-DEVICECODE", deviceCode ?? "");
            if (!string.IsNullOrEmpty(token))
                request.Headers.TryAddWithoutValidation("X-SERVICE-TOKEN", token);
            return http.SendAsync(request).Result;
        }

        private HttpResponseMessage call(string path, string body)
        {
            return call(url + path, body, serviceKey, XSERVICESOFTWARE, deviceCode, XSERVICETOKEN);
        }

        /// <summary>
        /// Always ends by raising OnLoginComplete, connected or not.
        /// </summary>
        public void login(string username, string password)
        {
            this.username = username;
            this.password = password;
            connected = false;
            XSERVICETOKEN = null;
            try
            {
                HttpResponseMessage response = call("login", JsonConvert.SerializeObject(new { username, password }));
                log("Login " + username + ": " + (int)response.StatusCode);
                if (response.IsSuccessStatusCode)
                {
                    JObject session = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    XSERVICETOKEN = (string)session["token"];
                    MatchID = (int?)session["matchId"] ?? 0;
                    connected = true;
                }
            }
            catch (Exception e)
            {
                log("Login " + username + ": " + e.GetBaseException().Message);
            }
            OnLoginComplete?.Invoke(this, EventArgs.Empty);
        }

        public void logout()
        {
            connected = false;
            XSERVICETOKEN = null;
            username = null;
        }

        /// <summary>
        /// The devices of the logged-in user, each with id, team and season; null when the cloud
        /// refuses or can't be reached.
        /// </summary>
        public JArray getDevices()
        {
            try
            {
                HttpResponseMessage response = call("devices", null);
                if (response.IsSuccessStatusCode)
                    return JArray.Parse(response.Content.ReadAsStringAsync().Result);
                log("Dispositivi: " + (int)response.StatusCode);
            }
            catch (Exception e)
            {
                log("Dispositivi: " + e.GetBaseException().Message);
            }
            return null;
        }

        public string logFile
        {
            get { return Path.Combine(base_directory ?? "", "log.txt"); }
        }

        /// <summary>
        /// Appends a dated line to the log; a message that repeats the one before is written once.
        /// </summary>
        public void log(string message)
        {
            lock (logLock)
            {
                if (message == lastLogged)
                    return;
                lastLogged = message;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
