/*
 * Shows the list of projects and passes the chosen one outward. ProjectListViewModel requests the
 * project table through an admin task when it is created and on refresh, and rebuilds ItemList
 * from the returned rows. Around each task it toggles IsActive and the loading indicator. Its view
 * command raises OnGoToProject with the current item, which the page turns into
 * OnOpenProjectMonitor with the project's sysname and display name. The close command removes the
 * item from the local list only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CarabiServerAPI.SystemTasks;
using CarabiServerAPI.SystemTasks.AdminTasks;

using DesktopCore;

using Prism.Commands;
using Prism.Mvvm;
using DesktopCore.DataBox;

namespace AdminMonitor.MainPages
{
    /// <summary>
    /// Логика взаимодействия для ProjectList.xaml
    /// </summary>
    public partial class ProjectList : Page
    {
        public delegate void OpenProjectMonitorDelegate(String projectName, String name);

        private ProjectListViewModel projectListVM;
        /// <summary>
        /// Subscribers receive the project's sysname as projectName and its display name as name.
        /// </summary>
        public ProjectList.OpenProjectMonitorDelegate OnOpenProjectMonitor;
        public ProjectList()
        {
            InitializeComponent();

            
            projectListVM = new ProjectListViewModel();
            projectListVM.OnGoToProject += GoToProject;
            DataContext = projectListVM;
        }

        private void GoToProject(ProjectListItem item)
        {
            // With no subscriber attached, choosing a project has no effect.
            OnOpenProjectMonitor?.Invoke(item.sysname, item.name);
        }
    }

    class ProjectListViewModel : BindableBase
    {
        public delegate void GoToProjectDelegate(ProjectListItem item);
        public ObservableCollection<ProjectListItem> ItemList { get; set; }
        /// <summary>
        /// Starts as an empty ProjectListItem rather than null, until the view sets the selection.
        /// </summary>
        public ProjectListItem CurrentItem { get; set; }

        public event GoToProjectDelegate OnGoToProject;

        private QueryTaskListener projectListListener = new QueryTaskListener();
        private bool _isActive = true;

        private Visibility _indicatorVisibility;

        public bool IsActive
        {
            get { return _isActive; }
            set {
                _isActive = value;
                RaisePropertyChanged("IsActive");
            }
        }

        public Visibility IndicatorVisibility {
            get { return _indicatorVisibility; }
            set {
                _indicatorVisibility = value;
                RaisePropertyChanged("IndicatorVisibility");
            }
        }

        public ICommand ItemCloseCommand { get; }

        public ICommand ItemViewCommand { get; }
        public ICommand ItemEditCommand { get; }

        public ICommand RefreshCommand { get; }

        private void _ItemCloseCommand()
        {
            if (CurrentItem == null) return;
            // Removes the item from the local collection only; no task is sent. GetData rebuilds
            // the whole list from the next query result.
            ItemList.Remove(CurrentItem);
        }

        private void _ItemViewCommand()
        {
            if (CurrentItem == null) return;
            
            OnGoToProject?.Invoke(CurrentItem);
        }

        private void _RefreshCommand()
        {
            GetData();
        }

        public ProjectListViewModel()
        {
            ItemList = new ObservableCollection<ProjectListItem>();
            CurrentItem = new ProjectListItem();
            ItemCloseCommand = new DelegateCommand(_ItemCloseCommand);
            ItemViewCommand = new DelegateCommand(_ItemViewCommand);
            RefreshCommand = new DelegateCommand(_RefreshCommand);

            // Handlers are attached before GetData so that the first task's start event already
            // disables the view and shows the indicator.
            projectListListener.OnQueryTaskSuccess += ProjectListTaskSuccess;
            projectListListener.OnTaskStart += ProjectListTaskStart;
            projectListListener.OnTaskFinished += ProjectListTaskFinished;

            GetData();
        }

        private void ProjectListTaskFinished()
        {
            // IsActive is false and the indicator is visible from task start until finish; both
            // are restored here when the task finishes.
            IsActive = true;
            IndicatorVisibility = Visibility.Collapsed;
        }

        private void ProjectListTaskStart()
        {
            IsActive = false;
            IndicatorVisibility = Visibility.Visible;
        }

        private void ProjectListTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            // A null OutParams or a missing table leaves the current list unchanged.
            DataTable queryResults = OutParams?.GetParamByName("result").GetDataTable();
            if (queryResults == null)
                return;

            //Разбираем таблицу с проектом
            var queryItems = queryResults.
                    AsEnumerable().
                    Select(prjDR => new ProjectListItem
                    {
                        schema_id = Int32.Parse(prjDR["schema_id"].ToString()),
                        jndi = prjDR["jndi"].ToString(),
                        address = prjDR["address"].ToString(),
                        login = prjDR["login"].ToString(),
                        password = prjDR["password"].ToString(),
                        name = prjDR["name"].ToString(),
                        sysname = prjDR["sysname"].ToString(),
                        description = prjDR["description"].ToString()
                    });

            // The Select above is lazy, so the rows are parsed only here, when the collection
            // copies them.
            ItemList = new ObservableCollection<ProjectListItem>(queryItems);

            // ItemList is a plain auto-property, so the binding sees the new collection only
            // because of this explicit notification.
            RaisePropertyChanged("ItemList");
        }


        public void GetData()
        {
            CoreService.StartAdminTask(new ProjectListTask(projectListListener));
        }
    }
}
