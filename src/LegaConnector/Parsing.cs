/*
 * Polls e-Scoresheet's Share Data page on localhost once a second from whichever thread calls
 * start, copies team names, points and set number into the shared match, and posts the match to
 * VolleyHub only when its JSON differs from the last read. stop clears the running flag, and the
 * loop notices it after its current one-second sleep. Each poll reports through onError whether
 * e-Scoresheet answered, and volleyHubApi supplies both the log and the log file that sendDebug
 * uploads from its own background thread.
 */
using Newtonsoft.Json;
using ScoreSender;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace LegaConnector
{
    /// <summary>
    /// The connector: reads the match that e-Scoresheet shares, once a second, and forwards it to
    /// VolleyHub when it changes. onError gets 1 when e-Scoresheet does not answer, 3 when it
    /// answers, then 2 when Share Data is off or the password differs.
    /// </summary>
    public class Parsing : INotifyPropertyChanged
    {
        public class Team
        {
            public string Name = "";
        }

        /// <summary>
        /// Json.NET serializes these public fields under their own names, both for change detection
        /// in read and for the body posted to VolleyHub, so renaming one changes the JSON VolleyHub
        /// receives.
        /// </summary>
        public class Match
        {
            public string MatchID;
            public Team TeamA = new Team();
            public Team TeamB = new Team();
            public int scoreA;
            public int scoreB;
            public int set;
        }

        /// <summary>
        /// The loop in start runs on its own thread while stop is called from another; volatile
        /// makes the cleared flag visible to the loop.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Within this class only sendDebug uses these cloud values.
        /// </summary>
        public string URL_BASE_VOLLEYHUBAPI, XSERVICEUSERKEY, XSERVICEDEVICECODE, XSERVICETOKEN;
        public VolleyHubApi volleyHubApi;
        public int tabletPort;
        public string tabletPassword;
        public bool ApiV2Connected;
        public string statusServerMessage;
        public Match match = new Match();
        public string deviceId { get; set; }
        public string user { get; set; }
        public string url_volleyhub { get; set; }
        public event Action<object> onSuccess;
        public event Action<object, int> onError;
        public event PropertyChangedEventHandler PropertyChanged;

        public void notifyChanged()
        {
            // A null property name tells WPF bindings that every property of this object may have
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        private void log(string message)
        {
            // Without a volleyHubApi, log messages are dropped.
            volleyHubApi?.log(message);
        }

        /// <summary>
        /// Runs on its own thread until stop().
        /// </summary>
        public void start()
        {
            // The flag is set here rather than at construction, so a stop that comes before start
            // is overwritten and the loop still runs.
            running = true;
            while (running)
            {
                try
                {
                    read();
                }
                catch (Exception e)
                {
                    // Any failure in read, such as bad JSON, is logged and the loop carries on;
                    // the sleep below still follows, so retries come once a second.
                    log("Dati di e-Scoresheet non letti: " + e.GetBaseException().Message);
                }
                Thread.Sleep(1000);
            }
        }

        public void stop()
        {
            running = false;
        }

        private void read()
        {
            HttpResponseMessage response;
            try
            {
                // .Result blocks this thread for up to the shared client's 10-second timeout set
                // in VolleyHubApi; a refused connection surfaces here as an exception.
                response = VolleyHubApi.http.GetAsync("http://localhost:" + tabletPort + "/?password=" + tabletPassword).Result;
            }
            catch (Exception e)
            {
                log("e-Scoresheet non attivo: " + e.GetBaseException().Message);
                onError?.Invoke(this, 1);
                return;
            }
            // Code 3 is raised on every poll that got any answer, before the status is checked, so
            // a wrong password gives 3 then 2 each second.
            onError?.Invoke(this, 3);
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                log("e-Scoresheet: Share Data non attiva o password errata");
                onError?.Invoke(this, 2);
            }
            // A 403 or any other non-2xx answer ends the round without touching match.
            if (!response.IsSuccessStatusCode)
                return;
            ESMatchPbP es = JsonConvert.DeserializeObject<ESMatchPbP>(response.Content.ReadAsStringAsync().Result);
            // Snapshot before the update: if e-Scoresheet again reports 21-18 in set 2 with the
            // same names, both strings match and nothing is posted.
            string before = JsonConvert.SerializeObject(match);
            match.TeamA.Name = es.H.TN;
            match.TeamB.Name = es.G.TN;
            match.scoreA = es.H.Pt;
            match.scoreB = es.G.Pt;
            match.set = es.SN;
            if (JsonConvert.SerializeObject(match) != before)
                sendToVH();
        }

        /// <summary>
        /// Posts the match to VolleyHub, when its address is set; onSuccess follows a 2xx answer.
        /// </summary>
        public void sendToVH()
        {
            if (string.IsNullOrEmpty(url_volleyhub))
                return;
            try
            {
                HttpResponseMessage response = VolleyHubApi.http.PostAsync(url_volleyhub + "match", new StringContent(JsonConvert.SerializeObject(match), Encoding.UTF8, "application/json")).Result;
                // Every answer is logged, failures included; VolleyHubApi.log writes a line
                // identical to the previous one only once.
                log("VolleyHub " + (int)response.StatusCode + ": set " + match.set + ", " + match.TeamA.Name + " " + match.scoreA + " - " + match.TeamB.Name + " " + match.scoreB);
                if (response.IsSuccessStatusCode)
                    onSuccess?.Invoke(this);
            }
            catch (Exception e)
            {
                log("VolleyHub non raggiungibile: " + e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Uploads the log file in the background; callback, when given, gets whether the cloud
        /// took it.
        /// </summary>
        public void sendDebug(Action<bool> callback)
        {
            // A background thread does not keep the process alive; callback runs on this worker
            // thread, not on the UI thread.
            new Thread(() =>
            {
                bool ok = false;
                try
                {
                    // Written before the file is read, so the upload already holds this line.
                    log("Invio del log");
                    HttpResponseMessage response = VolleyHubApi.call(URL_BASE_VOLLEYHUBAPI + "debug", File.ReadAllText(volleyHubApi.logFile), XSERVICEUSERKEY, volleyHubApi.XSERVICESOFTWARE, XSERVICEDEVICECODE, XSERVICETOKEN, "text/plain");
                    ok = response.IsSuccessStatusCode;
                }
                catch (Exception e)
                {
                    log("Log non inviato: " + e.GetBaseException().Message);
                }
                // Reached on every path, so callback is called exactly once: false after any
                // exception or non-2xx answer.
                callback?.Invoke(ok);
            }) { IsBackground = true }.Start();
        }
    }
}
