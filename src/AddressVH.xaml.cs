using System.Windows;

namespace ScoreSender
{
    /// <summary>
    /// Asks the IP and port of VolleyHub; state is true once OK took a numeric port.
    /// </summary>
    public partial class AddressVH : Window
    {
        public bool state;
        public string IP;
        public int port;

        public AddressVH()
        {
            InitializeComponent();
        }

        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(portTxt.Text, out port))
            {
                MessageBox.Show("La porta deve essere un numero.", "ScoreSender");
                return;
            }
            IP = ipTxt.Text.Trim();
            state = true;
            Close();
        }
    }
}
