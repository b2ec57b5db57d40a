/*
 * Shows which version an UpdateResult offers, with the product name, and its button hands
 * DownloadLink to Process.Start and closes the window.
 */
using System.Diagnostics;
using System.Windows;

namespace LegaConnector
{
    /// <summary>
    /// Names the new version and opens its download link.
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        private readonly UpdateResult update;

        public UpdaterWindow(UpdateResult update, string product)
        {
            InitializeComponent();
            this.update = update;
            // For 1.4.2 and product ScoreSender the label reads "È disponibile ScoreSender 1.4.2".
            messageLbl.Content = "È disponibile " + product + " " + update.MajorVersion + "." + update.MinorVersion + "." + update.BuildVersion;
        }

        private void BtDownload_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(update.DownloadLink);
            Close();
        }
    }
}
