using System.Windows;

namespace LegaConnector
{
    /// <summary>
    /// Logs in through api and closes once connected; with autologin the stored credentials are
    /// tried as soon as the window opens.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly VolleyHubApi api;

        public LoginWindow(VolleyHubApi api, bool autologin)
        {
            InitializeComponent();
            this.api = api;
            usernameTxt.Text = api.username;
            passwordTxt.Password = api.password ?? "";
            if (autologin)
                Loaded += BtLogin_Click;
        }

        private void BtLogin_Click(object sender, RoutedEventArgs e)
        {
            api.login(usernameTxt.Text, passwordTxt.Password);
            if (api.connected)
                Close();
            else
                messageLbl.Content = "Login non riuscito";
        }
    }
}
