/*
 * Plain container for query-editor state: executable sessions, the full and launch parameter
 * lists, the session alias, name, description, SQL text and ids.
 */
using CarabiServerAPI.SysObjects;

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AdminMonitor.MainPages.QueryEditor
{
    /// <summary>
    /// Does not derive from BindableBase, so assigning these properties raises no change
    /// notification to bound controls.
    /// </summary>
    public class QueryEditorViewModel
    {

        public ObservableCollection<SessionItem> SessionsExecutable { get; set; }

        public ObservableCollection<CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam> LaunchParamList { get; set; }

        public ObservableCollection<CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam> ParamList { get; set; }

        

        public string CurrentSessionAlias { get; set; }

        public string QueryName { get; set; }
        
        public string QueryDescr { get; set; }

        public string QuerySQL { get; set; }

        public int QueryID { set; get; }
        public int CategoryID { set; get; }

        

        private List<CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam> OutParamList = new List<CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam>();

        private CarabiServerAPI.SystemTasks.QueryTaskListener getQueryListener = new CarabiServerAPI.SystemTasks.QueryTaskListener();

        
        /// <summary>
        /// The constructor sets nothing, so the three public collection properties stay null until
        /// assigned.
        /// </summary>
        public QueryEditorViewModel()
        {
            
        }
    }
}
