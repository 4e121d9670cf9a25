// Стенд-ин страниц UserMonitorGUI (монитора пользователя, другой программы): вход пользователя проекта
// через CoreService.Login на сервер активного соединения.
using System.Windows;
using System.Windows.Controls;
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using DesktopCore;

namespace UserMonitorGUI.ProjectLogin
{
    public partial class LoginProject : UserControl
    {
        public delegate void LogedInContainer(Session session);
        public event LogedInContainer OnLogedIn;

        private readonly LoginListener loginListener = new LoginListener();

        public LoginProject()
        {
            InitializeComponent();
            loginListener.OnTaskStart += () => SetLoading(true);
            loginListener.OnTaskFinished += () => SetLoading(false);
            loginListener.OnLoginError += (reason, message) =>
            {
                ErrorMSGBox.Text = message;
                ErrorMSGBox.Visibility = Visibility.Visible;
            };
            loginListener.OnLogin += session => OnLogedIn?.Invoke(session);
            //Нажатие внутри окна входа не доходит до страницы под ним
            MouseDown += (s, e) => e.Handled = true;
        }

        /// <summary>
        /// Подготовка к входу в проект projectName
        /// </summary>
        public void Init(string projectName)
        {
            ProjectTextBox.Text = projectName;
            PasswordBox.Password = "";
            ErrorMSGBox.Visibility = Visibility.Collapsed;
        }

        private void SetLoading(bool loading)
        {
            LoginControls.Visibility = loading ? Visibility.Hidden : Visibility.Visible;
            LoginIndicator.Visibility = loading ? Visibility.Visible : Visibility.Hidden;
        }

        private void btLogin_Click(object sender, RoutedEventArgs e)
        {
            var active = CoreService.aConfig.GetActive();
            if (active == null)
                return;
            ErrorMSGBox.Visibility = Visibility.Collapsed;
            CoreService.Login(new Session
            {
                login = LoginTextBox.Text,
                passwordEncoded = PasswordBox.Password,
                project = ProjectTextBox.Text,
                address = active.ConnectionAddress
            }, loginListener);
        }
    }
}
