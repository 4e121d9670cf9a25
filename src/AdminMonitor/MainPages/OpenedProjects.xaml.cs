/*
 * Hosts the tabs of opened project monitors. The constructor creates an OpenedProjectsViewModel
 * and binds it as the DataContext. OpenProject hands the request to that view model, which adds a
 * tab, and then selects the new tab.
 */
using System.Windows;
using System.Windows.Controls;
using AdminMonitor.MainPages;
using DesktopCore;
using DesktopCore.DataBox;
using CarabiServerAPI.SystemTasks;
using CarabiServerAPI.SystemTasks.AdminTasks;
using AdminMonitor.MainPages;
using UserMonitorGUI.ProjectPages.MenuPages;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;
using UserMonitorGUI.ProjectPages.MenuPages;

namespace AdminMonitor.MainPages
{
    /// <summary>
    /// Логика взаимодействия для OpenedProjects.xaml
    /// </summary>
    public partial class OpenedProjects : Page
    {
        private OpenedProjectsViewModel openedProjectsVM;

        public OpenedProjects()
        {
            InitializeComponent();
            openedProjectsVM = new OpenedProjectsViewModel();
            DataContext = openedProjectsVM;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void OpenProject(string projectName, string name)
        {
            openedProjectsVM.OpenedProjects(projectName, name);
            // OpenedProjects appends the new tab at the end of ProjectTabs, so Count - 1 is its
            // index. For example, with two tabs already open the new one lands at index 2 and
            // becomes active.
            openedProjectsVM.ActiveObjectIndex = openedProjectsVM.ProjectTabs.Count - 1;
        }

    }
}
