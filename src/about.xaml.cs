/*
 * About window that shows the assembly version as major.minor.build and the device ID of the
 * Parsing instance it receives, which it also uses to send the debug log. It also offers a manual
 * update check.
 */
using LegaConnector;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace ScoreSender
{
    public partial class about : Window
    {
        Parsing legaConnector;
        public about(Parsing lc)
        {
            InitializeComponent();
            legaConnector = lc;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            verLbl.Content = "ver. " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
            deviceIdLabel.Content = "Device ID: " + legaConnector.deviceId;
        }

        private void btSendLog_Click(object sender, RoutedEventArgs e)
        {
            // Sending happens only after the user answers Yes. sendDebug then reports success or
            // failure through the callback's bool, and each outcome gets its own message box.
            if (System.Windows.Forms.MessageBox.Show("Inviare i dati dei log al server?", "DVLegaConnector", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                legaConnector.sendDebug((bool result) =>
                {
                    if (result) System.Windows.Forms.MessageBox.Show("Log inviato correttamente!");
                    else System.Windows.Forms.MessageBox.Show("Errore nell'invio del log al server!");

                });
            }

        }

        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            // checkUpdate already shows its own updater dialog when a newer version exists, so
            // only the no-update case needs a message here.
            bool update = App.checkUpdate();
            if (!update)
            {
                System.Windows.MessageBox.Show("Nessun aggiornamento disponibile!", "DVLegaConnector");
            }
        }
    }
}
