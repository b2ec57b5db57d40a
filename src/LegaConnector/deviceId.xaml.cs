using Newtonsoft.Json.Linq;
using ScoreSender;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LegaConnector
{
    /// <summary>
    /// Device picker: lists the devices of the user logged in on vhapi; an id can also be typed.
    /// </summary>
    public partial class deviceId : Window
    {
        public static VolleyHubApi vhapi;

        public deviceId()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK calls back with the id of the chosen device, or with the text typed.
        /// </summary>
        public static void ShowDialog(string current, Action<string> callback)
        {
            deviceId window = new deviceId();
            JArray devices = vhapi?.getDevices();
            if (devices != null)
                window.devicesCmb.ItemsSource = devices.ToObject<List<MainWindow.DeviceIdItem>>();
            window.devicesCmb.Text = current;
            if (window.ShowDialog() == true)
            {
                MainWindow.DeviceIdItem item = window.devicesCmb.SelectedItem as MainWindow.DeviceIdItem;
                callback(item != null ? item.id.ToString() : window.devicesCmb.Text);
            }
        }

        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
