/*
 * Checks that Updater.checkUpdate reads version 1.2.3 and the download link from update.html, and
 * falls back to 0.0.0 when the page cannot be reached.
 */
using LegaConnector;
using Xunit;

namespace ScoreSender.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void ReadsVersionAndLinkFromThePage()
        {
            UpdateResult result = new Updater(Stubs.Update + "update.html").checkUpdate();
            Assert.Equal(new object[] { 1, 2, 3, "http://localhost/ScoreSender-1.2.3.msi" }, new object[] { result.MajorVersion, result.MinorVersion, result.BuildVersion, result.DownloadLink });
        }

        [Fact]
        public void UnreachablePageGivesNoUpdate()
        {
            // The port was just freed and nothing listens on it, so the request fails.
            UpdateResult result = new Updater("http://localhost:" + Stubs.FreePort() + "/update.html").checkUpdate();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { result.MajorVersion, result.MinorVersion, result.BuildVersion });
        }
    }
}
