/*
 * Reports this device's state to the cloud on a timer and relays the commands that come back.
 * start creates a timer that calls sendToCloud at once and then every interval seconds; each call
 * posts VHD, software, name and version together with the connector's message, connection flag and
 * match to status, then raises onCommand for each command in the returned array. sendResultCommand
 * posts outcomes to commands. connector must be set before start, because post takes its key,
 * device code and token from it, and logging goes through its volleyHubApi.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;

namespace LegaConnector
{
    public class VolleyHubStatusCommandArguments
    {
        public string N;
        public string V;
    }

    /// <summary>
    /// A remote command from the cloud; S is its state: 1 accepted, 2 done, 3 failed.
    /// </summary>
    public class VolleyHubStatusCommand
    {
        public int ID;
        public string AC;
        public int Com;
        public int S;
        /// <summary>
        /// Starts as an empty array, so a command whose JSON has no Args still gives something to
        /// iterate.
        /// </summary>
        public VolleyHubStatusCommandArguments[] Args = new VolleyHubStatusCommandArguments[0];
        public string InfoFB;
    }

    /// <summary>
    /// Posts the status of this device (VHD) to the cloud every interval seconds and raises
    /// onCommand for each command that the answer hands out.
    /// </summary>
    public class VolleyHubStatusSender
    {
        private readonly string url, software, name;
        private readonly int interval;
        private readonly Version version;
        /// <summary>
        /// Kept in a field so the timer stays referenced; an unreferenced System.Threading.Timer
        /// can be collected and stop firing.
        /// </summary>
        private Timer timer;
        public Parsing connector;
        public string VHD;
        public event Action<object, VolleyHubStatusCommand> onCommand;

        public VolleyHubStatusSender(string url, string VHD, int interval, string software, Version version, string name)
        {
            this.url = url;
            this.VHD = VHD;
            this.interval = interval;
            this.software = software;
            this.version = version;
            this.name = name;
        }

        public void start()
        {
            // Callbacks run on thread-pool threads and are not serialized, so a send that takes
            // longer than interval, up to the 10-second HTTP timeout, can overlap the next one.
            timer = new Timer(state => sendToCloud(), null, 0, interval * 1000);
        }

        private HttpResponseMessage post(string path, object body)
        {
            HttpResponseMessage response = VolleyHubApi.call(url + path, JsonConvert.SerializeObject(body), connector.XSERVICEUSERKEY, software, connector.XSERVICEDEVICECODE, connector.XSERVICETOKEN);
            // Throws on any non-2xx answer, so callers' catch blocks handle refusals and network
            // errors alike; on success the same response comes back.
            return response.EnsureSuccessStatusCode();
        }

        public void sendToCloud()
        {
            try
            {
                HttpResponseMessage response = post("status", new { VHD, software, name, version = version.ToString(), message = connector.statusServerMessage, connected = connector.ApiV2Connected, match = connector.match });
                // Handlers run on the timer thread; if one throws, the remaining commands are
                // skipped and the failure is logged as a status not sent.
                foreach (VolleyHubStatusCommand command in JsonConvert.DeserializeObject<VolleyHubStatusCommand[]>(response.Content.ReadAsStringAsync().Result))
                    onCommand?.Invoke(this, command);
            }
            catch (Exception e)
            {
                connector.volleyHubApi?.log("Stato non inviato: " + e.GetBaseException().Message);
            }
        }

        public void sendResultCommand(VolleyHubStatusCommand[] results)
        {
            try
            {
                post("commands", results);
            }
            catch (Exception e)
            {
                // Failures are only logged; the results are not kept for another try.
                connector.volleyHubApi?.log("Esito dei comandi non inviato: " + e.GetBaseException().Message);
            }
        }
    }
}
