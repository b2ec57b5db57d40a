namespace ScoreSender
{
    /// <summary>
    /// Start-up check: when the login that MainWindow made left the program not connected, the
    /// login window opens.
    /// </summary>
    public class initialize
    {
        public void checkInit()
        {
            if (!App.main.legaConnector.ApiV2Connected)
                App.main.login();
        }
    }
}
