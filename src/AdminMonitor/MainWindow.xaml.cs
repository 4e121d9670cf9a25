/*
 * Window that runs the login flow by swapping pages in its navigation frame. On load it shows a
 * LoginServer page, whose login event goes to CoreService.AdminLogin together with
 * adminLoginListener. The listener's callbacks toggle the login page's controls, busy indicator
 * and error text, and on success they replace the page with a new MainPage. Connection editing
 * moves to a ConnectionList page and back. Each return to login builds a new page with new event
 * subscriptions.
 */
using AdminMonitor;
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using DesktopCore;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls;


namespace AdminMonitor
{
    public partial class MainWindow
    {
        LoginServer pg;
        ConnectionList cl;
        AddConnection aConnection;
        MainPage mPage;


        /// <summary>
        /// adminLoginListener lives as long as the window and is subscribed once in the
        /// constructor. Its handlers act on pg, which refers to the login page most recently built
        /// by toLogin.
        /// </summary>
        LoginListener adminLoginListener = new LoginListener();
        LoginListener loginListener = new LoginListener();

        public MainWindow()
        {
            InitializeComponent();

            adminLoginListener.OnLogin += AdminLoginListener_OnLogin;
            adminLoginListener.OnLoginError += AdminLoginListener_OnLoginError;
            adminLoginListener.OnTaskStart += AdminLoginListener_OnTaskStart;
            adminLoginListener.OnTaskFinished += AdminLoginListener_OnTaskFinished;
        }

        private void Login(string Login, string Password, string HostName)
        {
            DesktopCore.CoreService.AdminLogin(new Session { login = Login, passwordEncoded = Password, address = HostName }, adminLoginListener);
        }

        /// <summary>
        /// Restores the form and hides the busy indicator. Any message set by the error handler is
        /// left visible.
        /// </summary>
        private void AdminLoginListener_OnTaskFinished()
        {
            pg.LoginControls.Visibility = Visibility.Visible;
            pg.LoginIndicator.Visibility = Visibility.Hidden;
        }

        private void AdminLoginListener_OnTaskStart()
        {
            // Clears the error from a previous attempt before the new one starts.
            pg.ErrorMSGBox.Visibility = Visibility.Hidden;
            pg.LoginControls.Visibility = Visibility.Hidden;
            pg.LoginIndicator.Visibility = Visibility.Visible;
        }

        private void AdminLoginListener_OnLoginError(LoginErrorReason loginErrorReason, string Message)
        {
            pg.ErrorMSGBox.Visibility = Visibility.Visible;
            pg.ErrorMSGBox.Text = Message;
        }

        private void AdminLoginListener_OnLogin(Session session)
        {
            mPage = new MainPage();
            navTo(mPage);
        }

        private void ShowConnectionsEdit()
        {
            cl = new ConnectionList();
            cl.OnAddConnection += addConnection;
            cl.OnBackToLogin += toLogin;
            navTo(cl);
        }

        private void addConnection()
        {
            aConnection = new AddConnection();
            // Going back rebuilds the connection list page from the configuration rather than
            // returning to the earlier instance.
            aConnection.OnBack += ShowConnectionsEdit;
            navTo(aConnection);
        }

        private void toLogin()
        {
            //Новая страница входа показывает список соединений таким, какой он сейчас
            pg = new LoginServer();
            pg.OnEditConnections += ShowConnectionsEdit;
            pg.OnLogin += Login;
            navTo(pg);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            toLogin();
        }
        private void navTo(Page pg)
        {
            _NavigationFrame.Navigate(pg);
        }
    }
}
