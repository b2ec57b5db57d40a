/*
 * Tests VolleyHubStatusSender against the cloud host: command polling after start, status upload,
 * and result upload. Each test uses its own device code (VHD-Q, VHD-M, VHD-R), so queued commands
 * and stored statuses from one test do not mix with another's on the shared host.
 */
using LegaConnector;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using Xunit;

namespace ScoreSender.Tests
{
    public class VolleyHubStatusSenderTests
    {
        private static VolleyHubStatusSender Sender(string vhd, Parsing connector)
        {
            // Version 1.2.3 passed here is what the status test expects back as "version".
            return new VolleyHubStatusSender(Stubs.Cloud, vhd, 2, "ScoreSender", new Version(1, 2, 3), "ScoreSender") { connector = connector };
        }

        [Fact]
        public void QueuedCommandReachesOnCommandOnce()
        {
            // The command is queued before the sender starts, so it is already waiting for the
            // first poll; ID, Com and Args are the values asserted below.
            Stubs.Post(Stubs.Cloud + "queue/VHD-Q", "{\"ID\":7,\"AC\":\"A\",\"Com\":8,\"S\":1,\"Args\":[{\"N\":\"ip\",\"V\":\"127.0.0.1\"}]}");
            VolleyHubStatusSender sender = Sender("VHD-Q", Stubs.Connector(Stubs.EScoresheetPort, "1234"));
            int received = 0;
            VolleyHubStatusCommand command = null;
            // Interlocked is used because the handler fires after start() while the test thread is
            // asleep.
            sender.onCommand += (s, c) => { command = c; Interlocked.Increment(ref received); };
            sender.start();
            // After five seconds the count must be exactly 1, so the command was delivered once
            // and not repeated.
            Thread.Sleep(5000);
            Assert.Equal(1, received);
            Assert.Equal(new object[] { 7, 8, "ip", "127.0.0.1" }, new object[] { command.ID, command.Com, command.Args[0].N, command.Args[0].V });
        }

        [Fact]
        public void StatusCarriesTheConnectorMessage()
        {
            Parsing connector = Stubs.Connector(Stubs.EScoresheetPort, "1234");
            connector.statusServerMessage = "Applicazione chiusa dall'utente";
            // sendToCloud is called directly, without start, and the stored status is then read
            // back from status/VHD-M.
            Sender("VHD-M", connector).sendToCloud();
            JObject status = JObject.Parse(Stubs.Get(Stubs.Cloud + "status/VHD-M"));
            Assert.Equal("Applicazione chiusa dall'utente", (string)status["message"]);
            Assert.Equal("1.2.3", (string)status["version"]);
        }

        [Fact]
        public void ResultsAreKeptByTheCloud()
        {
            Sender("VHD-R", Stubs.Connector(Stubs.EScoresheetPort, "1234")).sendResultCommand(new[] { new VolleyHubStatusCommand { ID = 99, Com = 5, S = 2 } });
            // The commands endpoint returns a JSON array of all results the host has kept; the
            // test passes if any entry has ID 99 and S 2.
            Assert.Contains(JArray.Parse(Stubs.Get(Stubs.Cloud + "commands")), result => (int)result["ID"] == 99 && (int)result["S"] == 2);
        }
    }
}
