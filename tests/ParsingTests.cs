/*
 * Runs Parsing on real threads against the hosts that Stubs provides, checking what reaches
 * VolleyHub, the order of onError codes, and whether sendDebug delivers the log file or reports
 * false.
 */
using LegaConnector;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ScoreSender.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void MatchServedByEScoresheetReachesVolleyHubAndStopEndsTheThread()
        {
            Parsing connector = Stubs.Connector(Stubs.EScoresheetPort, "1234");
            ManualResetEventSlim success = new ManualResetEventSlim();
            connector.onSuccess += sender => success.Set();
            // start blocks in its loop, so it gets its own thread; the test waits up to ten
            // seconds for the first successful post.
            Thread thread = new Thread(connector.start);
            thread.Start();
            Assert.True(success.Wait(10000));
            connector.stop();
            // A join within five seconds shows that stop ends the loop, which needs at most one
            // poll plus one one-second sleep.
            Assert.True(thread.Join(5000));
            // Reads back what the VolleyHub host stored from the post, so the check covers the
            // JSON that was actually sent.
            JObject sent = JObject.Parse(Stubs.Get(Stubs.VolleyHub + "match"));
            Assert.Equal(new object[] { "Volley Casa", 21, "Volley Ospiti", 18, 2 }, new object[] { (string)sent["TeamA"]["Name"], (int)sent["scoreA"], (string)sent["TeamB"]["Name"], (int)sent["scoreB"], (int)sent["set"] });
        }

        /// <summary>
        /// Codes arrive on the connector thread, hence the lock; the loop keeps polling until stop,
        /// so more than count codes may arrive, and GetRange keeps the first count or throws if
        /// fewer came within ten seconds.
        /// </summary>
        private static int[] FirstCodes(int tabletPort, string tabletPassword, int count)
        {
            Parsing connector = Stubs.Connector(tabletPort, tabletPassword);
            List<int> codes = new List<int>();
            ManualResetEventSlim done = new ManualResetEventSlim();
            connector.onError += (sender, code) =>
            {
                lock (codes)
                {
                    codes.Add(code);
                    if (codes.Count == count)
                        done.Set();
                }
            };
            Thread thread = new Thread(connector.start);
            thread.Start();
            done.Wait(10000);
            connector.stop();
            thread.Join();
            return codes.GetRange(0, count).ToArray();
        }

        [Fact]
        public void EScoresheetNotRunningGivesCodeOne()
        {
            // A port with no listener makes the request fail, so only code 1 is raised.
            Assert.Equal(new[] { 1 }, FirstCodes(Stubs.FreePort(), "1234", 1));
        }

        [Fact]
        public void WrongPasswordGivesThreeThenTwo()
        {
            // With password 0000 the host answers 403, which gives 3 for the answer and then 2 for
            // the refusal.
            Assert.Equal(new[] { 3, 2 }, FirstCodes(Stubs.EScoresheetPort, "0000", 2));
        }

        private static bool SendDebug(Parsing connector)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            // The callback runs on sendDebug's worker thread; the TaskCompletionSource carries its
            // result back, and the 15-second wait covers the 10-second HTTP timeout.
            connector.sendDebug(ok => result.SetResult(ok));
            Assert.True(result.Task.Wait(15000));
            return result.Task.Result;
        }

        [Fact]
        public void SendDebugDeliversTheLogOrReportsFalse()
        {
            Parsing connector = Stubs.Connector(Stubs.EScoresheetPort, "1234");
            Assert.True(SendDebug(connector));
            Assert.Equal(File.ReadAllText(connector.volleyHubApi.logFile), Stubs.Get(Stubs.Cloud + "debug"));
            // The uploaded log is expected to hold a successful login of user demo, the line that
            // VolleyHubApi.login writes.
            Assert.Contains("Login demo: 200", Stubs.Get(Stubs.Cloud + "debug"));

            // No listener on this port, so the call throws and the callback receives false.
            connector.URL_BASE_VOLLEYHUBAPI = "http://localhost:" + Stubs.FreePort() + "/";
            Assert.False(SendDebug(connector));
        }
    }
}
