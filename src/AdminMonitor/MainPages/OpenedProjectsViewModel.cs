/*
 * Holds the state behind the project tab control. ProjectTabItem pairs a header text with the tab
 * content, which is a Frame. OpenedProjectsViewModel keeps the tabs in an observable collection
 * and tracks the selected index. It adds tabs through OpenedProjects and removes the one at the
 * active index through the close command.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using DesktopCore;

namespace AdminMonitor
{
    using AdminMonitor.MainPages;
    using Prism.Commands;
    using Prism.Mvvm;
    using UserMonitorGUI.ProjectPages.MenuPages;
    
    namespace MainPages
    {
        public class ProjectTabItem
        {
            //###########################################
            //  Во вкладке будем хранить фрэйм
            public object TabContent { get; set; }
            //###########################################
            public string HeaderText { get; set; }
        }

        public class OpenedProjectsViewModel : BindableBase
        {
            private int _activeObjectIndex;
            private readonly ICommand _itemCloseCommand;
            public ObservableCollection<ProjectTabItem> ProjectTabs { get; set; }
            public ProjectTabItem ActiveObject { get; set; }
            public int ActiveObjectIndex
            {
                get
                {
                    return _activeObjectIndex;
                }
                set
                {
                    // Returning early on an unchanged value means PropertyChanged is raised only
                    // on a real change of selection.
                    if (_activeObjectIndex == value)
                        return;
                    _activeObjectIndex = value;
                    RaisePropertyChanged("ActiveObjectIndex");
                }
            }
            public OpenedProjectsViewModel()
            {
                ProjectTabs = new ObservableCollection<ProjectTabItem>();
                _itemCloseCommand  = new DelegateCommand(_ItemCloseCommand);
            }

            private void _ItemCloseCommand()
            {
                // Closes whichever tab ActiveObjectIndex points at, so it depends on the index
                // matching the tab control's selection.
                ProjectTabs.RemoveAt(ActiveObjectIndex);
            }

            public void OpenedProjects(string projectName, string name)
            {
                ProjectTabItem projectTabItem = new ProjectTabItem();
                // Each tab gets its own Frame, so every opened project keeps a separate navigation
                // history inside its tab.
                var navFrame = new Frame { Name = "_navFrame", Focusable = false };
                projectTabItem.TabContent = navFrame;              
                projectTabItem.HeaderText = $"{name} - монитор";
                // The page is built with the project name, while the header uses the display name
                // passed as name.
                navFrame.Navigate(new MainProjectPage(projectName));
                ProjectTabs.Add(projectTabItem);
            }

            public ICommand ItemCloseCommand
            {
                get
                {
                    return _itemCloseCommand;
                }
            }
        }

    }

}
