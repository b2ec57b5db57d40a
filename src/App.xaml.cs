/*
 * Runs the tray application. Startup loads the INI configuration from the user's ApplicationData
 * folder, builds the main window, runs the initialization check and adds a notification-area icon;
 * clicking the icon shows or hides that window. The static config, icon and main fields are shared
 * across the program, and saveConfig writes config back to the same file. checkUpdate compares the
 * assembly version with the updater's result and opens an update dialog when the remote version is
 * newer.
 */
using Salaros.Configuration;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using LegaConnector;
using System.Timers;
using Newtonsoft.Json;
using System.Net.Http;

namespace ScoreSender
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public static string base_directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ScoreSender";
        private static string path_config_file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ScoreSender\\config.ini";
        public static NotifyIcon icon;
        public static MainWindow main;
        public static ConfigParser config;
        protected override void OnStartup(StartupEventArgs e)
        {
            // Config is assigned first, so code running in the MainWindow constructor or in
            // checkInit already finds it set.
            loadConfig();
            main = new MainWindow();

            new initialize().checkInit();

            
            icon = new NotifyIcon();
            icon.Click += new EventHandler(icon_Click);
            icon.Text = "ScoreSender";
            icon.Icon = new System.Drawing.Icon(typeof(App), "icon.ico");
            icon.Visible = true;

            main.legaConnector.onSuccess += (sender) =>
            {
                // Each team name is cut to 20 characters so the two-line tooltip stays within the
                // length NotifyIcon.Text accepts.
                string nameA = main.legaConnector.match.TeamA.Name.Length <= 20 ? main.legaConnector.match.TeamA.Name : main.legaConnector.match.TeamA.Name.Substring(0, 20);
                string nameB = main.legaConnector.match.TeamB.Name.Length <= 20 ? main.legaConnector.match.TeamB.Name : main.legaConnector.match.TeamB.Name.Substring(0, 20);
                icon.Text = nameA + " " + main.legaConnector.match.scoreA.ToString() + "\n" + nameB + " " + main.legaConnector.match.scoreB.ToString();
                // The new icon is assigned before the old one is disposed, so the previous handle
                // is freed on each success and the tray never holds a disposed icon.
                System.Drawing.Icon previousIcon = icon.Icon;
                icon.Icon = new System.Drawing.Icon(typeof(App), "ok.ico");
                previousIcon?.Dispose();
            };
            main.legaConnector.onError += (sender, error) =>
            {
            };

            base.OnStartup(e);


        }

        private void icon_Click(object sender, EventArgs e)
        {
            if (main.IsVisible)
            {
                main.Hide();
            }
            else
            {
                main.Show();
            }
        }
        public void loadConfig()
        {
            config = new ConfigParser(path_config_file);
        }
        public static void saveConfig()
        {
            config.Save(path_config_file);
        }

        public static bool checkUpdate()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            UpdateResult updateResult = new Updater("https://updates.example/scoresender.html").checkUpdate();
            
            // Compares major, then minor, then build, and ignores revision. For example, local
            // 1.2.5 against remote 1.2.7 passes the third clause, against remote 1.3.0 it passes
            // the second, and against remote 1.2.5 it passes none and returns false.
            if (updateResult.MajorVersion > version.Major || (updateResult.MajorVersion >= version.Major && updateResult.MinorVersion > version.Minor) || (updateResult.MajorVersion >= version.Major && updateResult.MinorVersion >= version.Minor && updateResult.BuildVersion > version.Build))
            {
                LegaConnector.UpdaterWindow updaterWindow = new LegaConnector.UpdaterWindow(updateResult, "ESLegaConnector");
                updaterWindow.ShowDialog();
                return true;
            }

            return false;
        }
    }
}
