/*
 * Tests VolleyHubApi login and logout against the cloud host. A good demo login sets connected, a
 * token and MatchID 42. A wrong password or an unreachable host leaves the object disconnected but
 * still raises OnLoginComplete. Logout clears the session fields, after which getDevices returns
 * null.
 */
using LegaConnector;
using Xunit;

namespace ScoreSender.Tests
{
    public class VolleyHubApiTests
    {
        [Fact]
        public void LoginAsStandInUserConnectsAndRaisesOnLoginComplete()
        {
            VolleyHubApi api = Stubs.Api();
            int raised = 0;
            api.OnLoginComplete += (sender, e) => raised++;
            api.login("demo", "demo");
            Assert.True(api.connected);
            Assert.NotEmpty(api.XSERVICETOKEN);
            Assert.Equal(42, api.MatchID);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void FailedLoginLeavesNotConnectedAndStillRaisesOnLoginComplete()
        {
            // The unreachable instance is built directly on an unused port instead of through
            // Stubs.Api.
            VolleyHubApi wrongPassword = Stubs.Api(), unreachable = new VolleyHubApi("http://localhost:" + Stubs.FreePort() + "/", "demo", "demo", "KEY", "VHD-1");
            int raised = 0;
            wrongPassword.OnLoginComplete += (sender, e) => raised++;
            unreachable.OnLoginComplete += (sender, e) => raised++;
            wrongPassword.login("demo", "wrong");
            unreachable.login("demo", "demo");
            Assert.False(wrongPassword.connected || unreachable.connected);
            Assert.Null(wrongPassword.XSERVICETOKEN);
            // One counter receives the events of both instances.
            Assert.Equal(2, raised);
        }

        [Fact]
        public void LoggedInUserGetsDevicesAndLogoutClearsTheSession()
        {
            VolleyHubApi api = Stubs.Api();
            api.login("demo", "demo");
            // The first device's id equals the device code given to Api.
            Assert.Equal("VHD-1", (string)api.getDevices()[0]["id"]);
            api.logout();
            Assert.False(api.connected);
            Assert.Null(api.XSERVICETOKEN);
            Assert.Null(api.username);
            Assert.Null(api.getDevices());
        }
    }
}
