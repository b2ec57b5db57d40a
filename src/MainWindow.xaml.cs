/*
 * Runs the app's main window, which is mostly kept hidden and links the local scoresheet connector
 * (Parsing) to the remote API and the status service. The constructor reads the endpoint from
 * App.config and builds and logs in the VolleyHubApi client. It then exits if another copy is
 * running, and otherwise starts the connector on its own thread and a VolleyHubStatusSender.
 * Connector events update the labels through the Dispatcher, and remote commands go through
 * volleyStatusCommandEvent, which always answers with a result. Settings changed at run time are
 * written back to App.config.
 */
using LegaConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace ScoreSender
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Passed both to the VolleyHubApi constructor and to the connector as XSERVICEUSERKEY.
        /// </summary>
        private const string XSERVICEKEY = "YOUR_SERVICE_KEY";
        /// <summary>
        /// Holds the default base address; the constructor replaces it with the WEBSERVER endpoint
        /// setting.
        /// </summary>
        private string URL_BASE_VOLLEYHUBAPI = "https://scores-gateway.example/api/v2/";
        /// <summary>
        /// The connector is the window's DataContext, runs on its own thread through start, and is
        /// handed to the status sender.
        /// </summary>
        public Parsing legaConnector = new Parsing();
        /// <summary>
        /// Set once in the constructor; _changeDeviceId updates the connector and the status sender
        /// but not this static copy.
        /// </summary>
        public static string deviceId;
        private VolleyHubStatusSender volleyHubStatusSender;
        private VolleyHubApi volleyHubApi;

        public MainWindow()
        {
            // A missing or empty endpoint setting is filled with the default and saved, so later
            // runs read it from config.
            if (App.config.GetValue("WEBSERVER", "endpoint", "") == "")
            {
                App.config.SetValue("WEBSERVER", "endpoint", "https://scores-gateway.example/api/v2/");
                App.saveConfig();
                URL_BASE_VOLLEYHUBAPI = "https://scores-gateway.example/api/v2/";
            }
            else
            {
                URL_BASE_VOLLEYHUBAPI = App.config.GetValue("WEBSERVER", "endpoint", "");
            }
            //login api v2            
            volleyHubApi = new VolleyHubApi(URL_BASE_VOLLEYHUBAPI, App.config.GetValue("SERVER", "username"), App.config.GetValue("SERVER", "password"),XSERVICEKEY, App.config.GetValue("ESCONNECTOR", "deviceid", ""));
            volleyHubApi.base_directory = App.base_directory;
            volleyHubApi.XSERVICESOFTWARE = "ES";
            // Subscribed before the login call below, so its completion reaches
            // VolleyHubApi_OnLoginComplete.
            volleyHubApi.OnLoginComplete += VolleyHubApi_OnLoginComplete;
            
            legaConnector.URL_BASE_VOLLEYHUBAPI = URL_BASE_VOLLEYHUBAPI;
            legaConnector.volleyHubApi = volleyHubApi;
            legaConnector.XSERVICEUSERKEY = XSERVICEKEY;
            legaConnector.XSERVICEDEVICECODE = App.config.GetValue("ESCONNECTOR", "deviceid", "");
            // The deviceId type from LegaConnector, whose ShowDialog is used by changeDeviceId,
            // gets the same client.
            LegaConnector.deviceId.vhapi = volleyHubApi;
            volleyHubApi.login(volleyHubApi.username, volleyHubApi.password);
            // If another copy is running, this one shows an error and exits with code 0 before
            // InitializeComponent, so no controls are created.
            if (PriorProcess())
            {
                System.Windows.Forms.MessageBox.Show("ScoreSender è già in esecuzione.", "ScoreSender", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                InitializeComponent();
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                App.checkUpdate();
                this.ToolTip = "ScoreSender " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
                AppNameLbl.Content = "ScoreSender " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();            

                this.DataContext = legaConnector;
                legaConnector.url_volleyhub = App.config.GetValue("VOLLEYHUB", "address");
                // The defaults 50120 and "1234" apply when the ESCORESHEET keys are absent.
                legaConnector.tabletPort = App.config.GetValue("ESCORESHEET", "port", 50120);
                legaConnector.tabletPassword = App.config.GetValue("ESCORESHEET", "password", "1234");
                legaConnector.deviceId = App.config.GetValue("ESCONNECTOR", "deviceid", "");
                // A null or empty id opens the device-id dialog before the connector starts. The
                // id copied on the next line includes the dialog's choice only if its callback has
                // already run.
                if((legaConnector.deviceId == "")|| (legaConnector.deviceId == null))
                {
                    changeDeviceId();
                }
                deviceId = legaConnector.deviceId;
                legaConnector.onError += legaConnectorErrorEvent;
                legaConnector.onSuccess += legaConnectorSuccessEvent;
                
                 // start runs off the UI thread, so the event handlers below marshal their UI work
                 // through Dispatcher.Invoke.
                 Thread thread = new Thread(new ThreadStart(legaConnector.start));
                thread.Start(); 
                
                volleyHubStatusSender = new VolleyHubStatusSender(URL_BASE_VOLLEYHUBAPI, deviceId, 2, "ScoreSender", version, "ScoreSender");
                volleyHubStatusSender.connector = legaConnector;
                volleyHubStatusSender.onCommand += volleyStatusCommandEvent;
                volleyHubStatusSender.start(); 
                // The window starts hidden and is placed in the screen corner by Window_Loaded.
                this.Hide();
            }
        }

        /// <summary>
        /// Builds a string of length digits, each 0–9; length 0 returns an empty string.
        /// </summary>
        private string RandomDigits(int length)
        {
            var random = new Random();
            string s = string.Empty;
            for (int i = 0; i < length; i++)
                s = String.Concat(s, random.Next(10).ToString());
            return s;
        }
        /// <summary>
        /// Replaces the connector's match with a new Match that holds only the API's MatchID, so
        /// any earlier match data is dropped. It then refreshes the bindings and saves the username
        /// and password to config.
        /// </summary>
        private void VolleyHubApi_OnLoginComplete(object sender, EventArgs e)
        {
            legaConnector.ApiV2Connected = volleyHubApi.connected;
            legaConnector.user = volleyHubApi.username;
            legaConnector.match = new Parsing.Match();            
            legaConnector.match.MatchID = volleyHubApi.MatchID.ToString();            
            legaConnector.XSERVICETOKEN = volleyHubApi.XSERVICETOKEN;           
            legaConnector.notifyChanged();
            
            App.config.SetValue("SERVER", "username", volleyHubApi.username);
            App.config.SetValue("SERVER", "password", volleyHubApi.password);
            App.config.Save();
        }

        /// <summary>
        /// Counts only processes with the same name and the same executable path, other than this
        /// one; a copy started from another folder is not found.
        /// </summary>
        private bool PriorProcess()
        { 
            Process curr = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(curr.ProcessName);
            foreach (Process p in procs)
            {
                // A process of another user can't be read and is skipped.
                try
                {
                    if ((p.Id != curr.Id) && (p.MainModule.FileName == curr.MainModule.FileName))
                        return true;
                }
                catch (Win32Exception) { }
            }
            return false;
        }
        /// <summary>
        /// Shows the data panel, clears any error text and displays the set number and both teams'
        /// names and scores.
        /// </summary>
        private void legaConnectorSuccessEvent(object sender)
        {
            Dispatcher.Invoke(() => {                
                dataPnl.Visibility = Visibility.Visible;
                lblMessage.Content = "";
                SetLbl.Content = "Set " + legaConnector.match.set;
                TeamName1Lbl.Content = legaConnector.match.TeamA.Name;
                TeamPoint1Lbl.Content = legaConnector.match.scoreA;
                TeamName2Lbl.Content = legaConnector.match.TeamB.Name;
                TeamPoint2Lbl.Content = legaConnector.match.scoreB;
            });
        }
        /// <summary>
        /// Remembers the previous error code so that code 3 clears the message only right after
        /// code 1.
        /// </summary>
        private int last_error_code;
        private void legaConnectorErrorEvent(object sender, int error_code)
        {
            
            Dispatcher.Invoke(() => {
                               
                // For example, code 1 shows "not active" and a following 3 clears it. After code
                // 2, a 3 leaves the Share Data hint in place, and other codes change nothing.
                if (error_code == 2)
                {
                    lblMessage.Content = "Attivare la condivisione Share Data in e-Scoresheet";
                }
                if (error_code == 1)
                {
                    lblMessage.Content = "e-Scoresheet non attivo!";
                }
                if ((error_code == 3)&&(last_error_code==1))
                {
                    lblMessage.Content = "";
                }
                last_error_code = error_code;                         
            });
        }
        
        private void btnHideWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Cancelling the close keeps the process alive in the tray; only btnQuit_Click ends it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// After confirmation, it reports the closing message to the server, stops the connector,
        /// removes the tray icon and ends the process.
        /// </summary>
        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            string message = "Sei sicuro di voler chiudere ScoreSender?\n\nATTENZIONE:\nSe si chiude il programma, non verrano più trasmessi dati al server di SyraNor!";
            string title = "ScoreSender";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result = System.Windows.Forms.MessageBox.Show(message, title, buttons, MessageBoxIcon.Warning);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                legaConnector.statusServerMessage = "Applicazione chiusa dall'utente";
                // Sent before stop so the status message set above reaches the server.
                volleyHubStatusSender.sendToCloud();
                legaConnector.stop();
                // The icon is cleared before Dispose so it disappears from the notification area
                // at once.
                App.icon.Icon = null;
                App.icon.Dispose();
                // OnClosing cancels this close, so Environment.Exit is what actually ends the
                // process.
                this.Close();
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
            }
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            var workingArea = SystemParameters.WorkArea;
            // Puts the window in the bottom-right of the work area, which excludes the taskbar:
            // with Right 1920 and Width 300, Left is 1620.
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
        }
        
        private void btAbout_Click(object sender, RoutedEventArgs e)
        {
            ScoreSender.about about = new ScoreSender.about(this.legaConnector);
            about.Show();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            legaConnector.sendToVH();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {            
            ScoreSender.AddressVH window = new ScoreSender.AddressVH();
            window.ShowDialog();
            // The address changes only when the dialog reports state true.
            if (window.state)
            {
                changeVolleyhubAddress(window.IP,window.port.ToString());
            }            
        }

        private void changeVolleyhubAddress(string ip, string port)
        {
            legaConnector.url_volleyhub = "http://" + ip + ":" + port + "/";
            App.config.SetValue("VOLLEYHUB", "address", legaConnector.url_volleyhub);
            App.saveConfig();
            legaConnector.sendToVH();
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            changeDeviceId();
        }

        /// <summary>
        /// ToString gives the list text as "season - team", for example "A - B".
        /// </summary>
        public class DeviceIdItem
        {
            public string team { get; set; }
            public object id { get; set; }            
            public string season { get; set; }
            public override string ToString()
            {
                return season + " - " + team;
            }
        }
        private void changeDeviceId()
        {
            // The dialog starts from the current id, and the chosen name is applied through
            // _changeDeviceId.
            LegaConnector.deviceId.ShowDialog(this.legaConnector.deviceId, result => {
                _changeDeviceId(result);
            });
        }

        /// <summary>
        /// Spreads the new id to the connector, the status sender, config and the service device
        /// code, then refreshes the bindings.
        /// </summary>
        private void _changeDeviceId(string devicename)
        {
            legaConnector.deviceId = devicename;
            // The sender is still null when this runs from the constructor's first-run dialog,
            // before the sender is created.
            if (volleyHubStatusSender != null)
                volleyHubStatusSender.VHD = legaConnector.deviceId;
            App.config.SetValue("ESCONNECTOR", "deviceid", devicename);
            legaConnector.XSERVICEDEVICECODE = devicename;
            App.saveConfig();
            legaConnector.notifyChanged();
        }

        /// <summary>
        /// Runs a remote command and always replies with a result state. Com 5 sends debug data, 8
        /// changes the address, and 9 renames the device; these three end in state 2. Com 6 ends in
        /// 3 unless a "matchid" argument is present, and any other Com replies with 0.
        /// </summary>
        private void volleyStatusCommandEvent(object sender, VolleyHubStatusCommand cmd)
        {            
            Int32 nextstate = 0;
            string infoFeedback = "";
            switch (cmd.Com)
            {
                case 5:
                    legaConnector.sendDebug(null);
                    nextstate = 2;
                    break;
                case 6:
                    nextstate = 3;
                    // For example, arguments [matchid, x] give state 2, while no arguments or only
                    // [x] give 3.
                    foreach(VolleyHubStatusCommandArguments arg in cmd.Args)
                    {
                        if (arg.N == "matchid")
                            nextstate = 2; 
                    }
                    break;
                case 8:                    
                    nextstate = 2;
                    string ip = "", port = "";
                    foreach (VolleyHubStatusCommandArguments arg in cmd.Args)
                    {
                        if (arg.N == "ip")
                            ip = arg.V;
                        if (arg.N == "port")
                            port = arg.V;
                    }
                    // The address is applied only when both "ip" and "port" arguments are present
                    // and non-empty.
                    if ((ip != "")&&(port!=""))
                        changeVolleyhubAddress(ip,port);
                    break;
                case 9:
                    nextstate = 2;
                    foreach (VolleyHubStatusCommandArguments arg in cmd.Args)
                    {
                        // Each "devicename" argument is applied in order, so the last one wins.
                        if (arg.N == "devicename")
                            _changeDeviceId(arg.V);
                    }
                    break;

                default:
                    // 1 - accettato
                    // 2 - conclusa
                    // 3 - fallita                    
                    break;
            }
            // The reply echoes AC, Com, ID and Args from the command, adds the new state, and is
            // sent as a one-element array.
            List<VolleyHubStatusCommand> Commands = new List<VolleyHubStatusCommand>();
            VolleyHubStatusCommand res = new VolleyHubStatusCommand();
            res.AC = cmd.AC;
            res.Com = cmd.Com;
            res.ID = cmd.ID;
            res.S = nextstate;
            res.Args = cmd.Args;
            res.InfoFB = infoFeedback;
            Commands.Add(res);
            volleyHubStatusSender.sendResultCommand(Commands.ToArray());
        }

        /// <summary>
        /// Opens the modal LoginWindow; the login button passes false, so it does not log in
        /// automatically.
        /// </summary>
        public void login(bool autologin=true)
        {         
            LoginWindow loginWindow = new LoginWindow(volleyHubApi, autologin);
            loginWindow.ShowDialog();
            
        }
        /// <summary>
        /// After logout, copies the client's connection flag and username to the connector and
        /// refreshes the bindings.
        /// </summary>
        public void logout()
        {
            volleyHubApi.logout();
            legaConnector.ApiV2Connected = volleyHubApi.connected;
            legaConnector.user = volleyHubApi.username;
            legaConnector.notifyChanged();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            login(false);
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            logout();
        }
    }
}
