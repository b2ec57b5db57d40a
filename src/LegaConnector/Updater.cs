using System;
using System.Text.RegularExpressions;

namespace LegaConnector
{
    public class UpdateResult
    {
        public int MajorVersion;
        public int MinorVersion;
        public int BuildVersion;
        public string DownloadLink;
    }

    /// <summary>
    /// Reads the update page: the newest version is its first x.y.z, the download link its first
    /// href. A page that can't be read gives 0.0.0, that is no update.
    /// </summary>
    public class Updater
    {
        private readonly string url;

        public Updater(string url)
        {
            this.url = url;
        }

        public UpdateResult checkUpdate()
        {
            UpdateResult result = new UpdateResult();
            try
            {
                string page = VolleyHubApi.http.GetStringAsync(url).Result;
                Match version = Regex.Match(page, @"(\d+)\.(\d+)\.(\d+)");
                if (version.Success)
                {
                    result.MajorVersion = int.Parse(version.Groups[1].Value);
                    result.MinorVersion = int.Parse(version.Groups[2].Value);
                    result.BuildVersion = int.Parse(version.Groups[3].Value);
                }
                result.DownloadLink = Regex.Match(page, "href=[\"']([^\"']*)").Groups[1].Value;
            }
            catch (Exception)
            {
                result = new UpdateResult();
            }
            return result;
        }
    }
}
