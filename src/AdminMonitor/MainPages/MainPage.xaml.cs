/*
 * Main page shown after login: a navigation frame whose content the menu handlers switch. Each
 * section page is created once with this page and reused, so its state survives switching away and
 * back. Opening a project from the project list goes through OpenProject. It shows the
 * opened-projects page, passes it the project and marks the matching menu entry as selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminMonitor
{
    /// <summary>
    /// Логика взаимодействия для MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so pl exists by the time its
        /// OnOpenProjectMonitor event is hooked up.
        /// </summary>
        MainPages.ProjectList pl = new MainPages.ProjectList();
        MainPages.QueryList ql = new MainPages.QueryList();
        MainPages.Dashboard db = new MainPages.Dashboard();
        MainPages.ProductVersion pv = new MainPages.ProductVersion();

        public MainPage()
        {
            InitializeComponent();
            pl.OnOpenProjectMonitor += OpenProject;
        }

        MainPages.OpenedProjects op = new MainPages.OpenedProjects();
        private void OpenProject(string projectName, string name)
        {
            _NavigationFrame.Navigate(op);
            // The same op instance is navigated to and then told which project to open, so earlier
            // opened projects stay on it.
            op.OpenProject(projectName, name);

            btOpenedProjectsNav.IsSelected = true;
        }

        private void HamburgerMenuNavigationButton_Click(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(op);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The dashboard is the section shown each time this page loads.
            _NavigationFrame.Navigate(db);
        }

        private void btProjectList_Click(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(pl);
        }

        private void btQueryList_Click(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(ql);
        }

        private void Dashboard_Click(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(db);
        }

        private void ProductVersions_Click(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(pv);
        }
    }
}
