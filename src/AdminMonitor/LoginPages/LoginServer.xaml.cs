/*
 * Login page that collects a user name and password and hands them, with the address of the active
 * connection, to the subscriber of OnLogin. The user name is kept in a per-user registry key. It
 * is written on each login attempt and read back when the page loads, and that stored value
 * decides where keyboard focus starts. The password is not stored. Editing connections is left to
 * the host through OnEditConnections.
 */
using Prism.Mvvm;
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AdminMonitor
{
    /// <summary>
    /// Логика взаимодействия для LoginServer.xaml
    /// </summary>
    public partial class LoginServer : Page
    {
        public delegate void LoginContainer(string Login, string Password, string HostName);
        public event LoginContainer OnLogin;
        public delegate void EditConnectionsContainer();
        public event EditConnectionsContainer OnEditConnections;

        ConnectionListLoginViewModel listLoginViewModel;
        public LoginServer()
        {
            InitializeComponent();
            listLoginViewModel = new ConnectionListLoginViewModel();
            this.DataContext = listLoginViewModel;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnEditConnections?.Invoke();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            LoginServ();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks from Software down two subkey levels, creating any that are missing. Each
            // OpenKey call disposes the key it was given, so only the final key is disposed here.
            RegistryKey rootUserKey = Registry.CurrentUser.OpenSubKey("Software", true);

            rootUserKey = OpenKey(rootUserKey, "WELRANIX");
            rootUserKey = OpenKey(rootUserKey, "Monitor8");
            if (rootUserKey.GetValue("login") != null)
            {
                listLoginViewModel.Login = rootUserKey.GetValue("login").ToString();
            }
            rootUserKey.Dispose();

            // A remembered name means the user usually only has to type the password, so focus
            // goes there.
            if (!string.IsNullOrEmpty(listLoginViewModel.Login))
            {
                PasswordBox.Focus();
            }
            else
            {
                LoginTextBox.Focus();
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                LoginServ();
        }

        /// <summary>
        /// Opens name under k for writing and creates it first if it is absent, then disposes k.
        /// Ownership moves to the returned key: callers must not use k afterwards and must dispose
        /// the result.
        /// </summary>
        private RegistryKey OpenKey(RegistryKey k, string name)
        {
            RegistryKey rootUserKey = k.OpenSubKey(name, true);
            if (rootUserKey == null)
            {
                k.CreateSubKey(name).Dispose();
                rootUserKey = k.OpenSubKey(name, true);
            }
            k.Dispose();

            return rootUserKey;
        }

        private void LoginServ()
        {
            RegistryKey rootUserKey = Registry.CurrentUser.OpenSubKey("Software", true);

            rootUserKey = OpenKey(rootUserKey, "WELRANIX");
            rootUserKey = OpenKey(rootUserKey, "Monitor8");
            // A null name becomes an empty string so a value is always written. An empty box
            // therefore clears the remembered name.
            rootUserKey.SetValue("login", listLoginViewModel.Login ?? "");
            rootUserKey.Dispose();
            var active = CoreService.aConfig.GetActive();
            // With no active connection, the attempt ends quietly after the name is saved and no
            // error is shown.
            if (active != null)
                OnLogin?.Invoke(listLoginViewModel.Login, PasswordBox.Password, active.ConnectionAddress);
        }
    }
}
