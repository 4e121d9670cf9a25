/*
 * Page with name and address fields that reports the user's input through events and saves nothing
 * itself. The host decides what accepting or going back does.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminMonitor
{
    /// <summary>
    /// Логика взаимодействия для AddConnection.xaml
    /// </summary>
    public partial class AddConnection : Page
    {
        public delegate void AcceptContainer(string ConnectionName, string HostName);
        public delegate void BackContainer();

        public AddConnection()
        {
            InitializeComponent();
        }


        public event AcceptContainer OnAccept;
        public event BackContainer OnBack;

        private void btAccept_Click(object sender, RoutedEventArgs e)
        {
            // Passes the raw text of both boxes without checks, so empty strings reach
            // subscribers. Nothing happens when no handler is attached.
            OnAccept?.Invoke(ConnectionName.Text, ConnectionAddress.Text);
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            OnBack();
        }
    }
}
