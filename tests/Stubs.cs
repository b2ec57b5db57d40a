/*
 * Brings up the StubHosts servers once, from the static constructor, so the first use of any Stubs
 * member starts them before a test reads a port or URL. Tests build endpoints from the port fields
 * and URL strings, call Get and Post for direct HTTP requests, and use Api and Connector to get
 * VolleyHubApi and Parsing objects aimed at these hosts.
 */
using LegaConnector;
using StubHosts;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ScoreSender.Tests
{
    /// <summary>
    /// The stand-in hosts, started once for all tests on free loopback ports, and the connector
    /// set up as MainWindow sets it up.
    /// </summary>
    static class Stubs
    {
        /// <summary>
        /// Each field makes its own FreePort call, so the four hosts are bound to four separately
        /// chosen ports.
        /// </summary>
        public static readonly int EScoresheetPort = FreePort(), VolleyHubPort = FreePort(), CloudPort = FreePort(), UpdatePort = FreePort();
        public static readonly string Cloud = "http://localhost:" + CloudPort + "/", VolleyHub = "http://localhost:" + VolleyHubPort + "/", Update = "http://localhost:" + UpdatePort + "/";

        /// <summary>
        /// Static field initializers run before this body, so every port and URL is already set
        /// when Start is called; "1234" is the same value the sender tests pass as the tablet
        /// password.
        /// </summary>
        static Stubs()
        {
            new Hosts(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), "1234").Start(EScoresheetPort, VolleyHubPort, CloudPort, UpdatePort);
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port, read back from LocalEndpoint after Start;
            // stopping the listener frees it to be bound again.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Get(string url)
        {
            return new WebClient().DownloadString(url);
        }

        public static void Post(string url, string body)
        {
            new WebClient().UploadString(url, body);
        }

        public static VolleyHubApi Api()
        {
            // Every call gets a new base_directory under the temp folder, made unique by a GUID.
            return new VolleyHubApi(Cloud, "demo", "demo", "KEY", "VHD-1") { base_directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), XSERVICESOFTWARE = "ES" };
        }

        public static Parsing Connector(int tabletPort, string tabletPassword)
        {
            VolleyHubApi api = Api();
            api.login(api.username, api.password);
            // The login above runs first, so the XSERVICETOKEN copied here is the one the cloud
            // host issued.
            return new Parsing { URL_BASE_VOLLEYHUBAPI = Cloud, volleyHubApi = api, XSERVICEUSERKEY = "KEY", XSERVICEDEVICECODE = "VHD-1", XSERVICETOKEN = api.XSERVICETOKEN, url_volleyhub = VolleyHub, tabletPort = tabletPort, tabletPassword = tabletPassword, deviceId = "VHD-1" };
        }
    }
}
