/*
 * Edits and runs one stored server query. On load it fetches the query named by queryListItem and
 * parses the JSON reply into name, description, SQL and parameters. It keeps two parameter lists:
 * all parameters for editing, and only the 'in' ones as launch inputs, which also drive the
 * generated source code. Saving posts the fields and the full parameter list as an admin task and
 * raises OnSave once the server returns the query id. Executing sends the filled launch values
 * over the session chosen in ProjectLoginViewModel and shows each output parameter in its own tab.
 */
using CarabiServerAPI;
using CarabiServerAPI.SysObjects;
using CarabiServerAPI.SystemTasks.AdminTasks;
using DesktopCore;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AdminMonitor.MainPages.QueryEditor
{
    /// <summary>
    /// Supplies the session picker: the sessions CoreService knows at construction time and the
    /// selected one. The page builds a new instance each time it sets up its session list, so later
    /// logins appear only after that rebuild.
    /// </summary>
    public class ProjectLoginViewModel : BindableBase
    {
        private int _valueIndex;

        public ObservableCollection<Session> ConnectionListItems { get; set; }

        public int ValueIndex
        {
            get { return _valueIndex; }
            set
            {
                if (_valueIndex == value) return;
                _valueIndex = value;
                RaisePropertyChanged("ValueIndex");
            }
        }

        private Session _currentConnection;

        public Session CurrentConnection
        {
            get { return _currentConnection; }
            set
            {
                // The equality guard keeps re-selecting the same session from calling
                // SetActiveSession again or raising a change event.
                if (_currentConnection == value) return;
                _currentConnection = value;
                // Picking a session here also makes it CoreService's active session, not just this
                // page's choice.
                CoreService.SetActiveSession(CurrentConnection);
                RaisePropertyChanged("CurrentConnection");
            }
        }

        public ProjectLoginViewModel()
        {
            ConnectionListItems = new ObservableCollection<Session>(CoreService.GetAvailableSessions());

            Session _current = CoreService.GetCurrentSession();
            // A null current session leaves the selection empty; otherwise assigning through the
            // setter also calls SetActiveSession with that same session.
            if (_current != null) CurrentConnection = _current;
            RaisePropertyChanged("ConnectionListItems");
        }
    }
    public partial class QueryEditor : Page
    {
        /// <summary>
        /// Must be set before the page loads, since Loaded reads its name, id and category; a
        /// successful save writes the description, name and server id back into it.
        /// </summary>
        public QueryListItem queryListItem;
        /// <summary>
        /// Passed to OnSave on the first successful save, then cleared so later saves of the same
        /// page report false.
        /// </summary>
        public bool isNew;
        private bool saved = false;

        public QueryCategoryItem Category { get; set; }

        /// <summary>
        /// OnSave receives the updated list item, Category and isNew as it stood before that save.
        /// </summary>
        public delegate void SaveDelegate(QueryListItem queryListItem, QueryCategoryItem Category, bool isNew);

        public event SaveDelegate OnSave;

        private QueryCodeGenerator queryCodeGenerator = new QueryCodeGenerator();

        /// <summary>
        /// Holds only parameters whose direction is exactly 'in'; these are offered for execution
        /// and passed to the code generator.
        /// </summary>
        private ObservableCollection<EditorQueryParam> LaunchParamList = new ObservableCollection<EditorQueryParam>();

        private ObservableCollection<EditorQueryParam> ParamList = new ObservableCollection<EditorQueryParam>();
        
        private List<EditorQueryParam> OutParamList = new List<EditorQueryParam>();

        /// <summary>
        /// Replaced and subscribed in Loaded; until then this instance has no success handler.
        /// </summary>
        private CarabiServerAPI.SystemTasks.QueryTaskListener getQueryListener = new CarabiServerAPI.SystemTasks.QueryTaskListener();

        public string CurrentSessionAlias { get; set; }

        public string QueryName
        {
            get
            {
                return ESysName.Text;
            }
            set
            {
                ESysName.Text = value;
            }
        }

        public string QueryDescr
        {
            get
            {
                return EDescr.Text;
            }
            set
            {
                EDescr.Text = value;
            }
        }

        public string QuerySQL
        {
            get
            {
                return ESQL.Text;
            }
            set
            {
                ESQL.Text = value;
            }
        }

        public int QueryID { set; get; }
        public int CategoryID { set; get; }

        private ObservableCollection<SessionItem> SessionsExecutable = new ObservableCollection<SessionItem>();

        private ProjectLoginViewModel projectLoginVM { get; set; }

        private CarabiServerAPI.SystemTasks.LoginListener userLoginListener = new CarabiServerAPI.SystemTasks.LoginListener();

        private CarabiServerAPI.SystemTasks.QueryTaskListener requestListener = new CarabiServerAPI.SystemTasks.QueryTaskListener();

        public QueryEditor()
        {
            InitializeComponent();

            // Request and save errors share one message-box handler; setQueryListener already
            // exists here because field initializers run before the constructor body.
            requestListener.OnQueryTaskSuccess += RequestListener_OnQueryTaskSuccess;
            requestListener.OnTaskStart += RequestTaskStart;
            requestListener.OnTaskFinished += RequestFinished;
            requestListener.OnTaskError += SetQueryListener_OnTaskError;
            setQueryListener.OnTaskError += SetQueryListener_OnTaskError;

            tcSourceCode.DataContext = queryCodeGenerator;

            LoginProjectHW.OnLogedIn += LogedIn;
        }

        /// <summary>
        /// Shows the execute controls when CoreService has at least one session and the login
        /// prompt otherwise, then rebinds the picker to a fresh view model listing the sessions
        /// available now.
        /// </summary>
        private void SetupExecutableSessionList()
        {
            if (CoreService.GetAvailableSessions().Count > 0)
            {
                grExecute.Visibility = Visibility.Visible;
                ExecuteAuth.Visibility = Visibility.Hidden;
            }
            else
            {
                grExecute.Visibility = Visibility.Hidden;
                ExecuteAuth.Visibility = Visibility.Visible;
            }

            projectLoginVM = new ProjectLoginViewModel();
            ExecutableSessionList.DataContext = projectLoginVM;
        }

        /// <summary>
        /// Each load starts from new empty collections and a fresh listener, binds them, then
        /// copies name and ids from queryListItem. An item with an empty name skips the fetch,
        /// leaving description, SQL and parameters blank.
        /// </summary>
        private void pgQueryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            LaunchParamList = new ObservableCollection<EditorQueryParam>();
            ParamList = new ObservableCollection<EditorQueryParam>();
            OutParamList = new List<EditorQueryParam>();

            getQueryListener = new CarabiServerAPI.SystemTasks.QueryTaskListener();
            
            SessionsExecutable = new ObservableCollection<SessionItem>();

            getQueryListener.OnQueryTaskSuccess += GetQueryListener_OnQueryTaskSuccess;

            lvParams.ItemsSource = ParamList;
            lvLaunchParams.ItemsSource = LaunchParamList;

            SetupExecutableSessionList();

            QueryName = queryListItem.QueryName;
            QueryID = queryListItem.query_id;
            CategoryID = queryListItem.category_id;

            if (!String.IsNullOrEmpty(queryListItem.QueryName))
            {
                CoreService.StartAdminTask(new AdminGetQuery(queryListItem.QueryName, getQueryListener));
            }
        }

        /// <summary>
        /// Relies on the listener subscribed in Loaded; called before the first load, the reply
        /// would have no handler.
        /// </summary>
        public void Refresh()
        {
            if (!String.IsNullOrEmpty(queryListItem.QueryName))
            {
                CoreService.StartAdminTask(new AdminGetQuery(queryListItem.QueryName, getQueryListener));
            }
        }

        /// <summary>
        /// The fetched query arrives as one output parameter named QUERY holding JSON text.
        /// </summary>
        private void GetQueryListener_OnQueryTaskSuccess(string QueryName, CarabiServerAPI.SystemTasks.QueryParamList OutParams)
        {
            BuildUI(OutParams.GetParamByName("QUERY").ParamValue);
        }

        private void BuildUI(string body)
        {
            // The 'Query' member is turned back into text and parsed again, which accepts it
            // either as a nested object or as a JSON-encoded string.
            JObject o = JObject.Parse(JObject.Parse(body)["Query"].ToString());

            QueryName = o["query_name"].ToString();

            QueryDescr = o["query_descr"].ToString();

            QuerySQL = o["query_text"].ToString();

            QueryID = int.Parse(o["query_id"].ToString());

            CategoryID = int.Parse(o["category_id"].ToString());

            // Names, types and directions are lower-cased, so the exact 'in' checks here and in
            // RefillLaunchParams match whatever case the server used.
            IEnumerable<EditorQueryParam> QueryParamList = from query_params in o["query_params"] select new EditorQueryParam(query_params["name"].ToString().ToLower(), query_params["type"].ToString().ToLower(), query_params["isInOrOut"].ToString().ToLower());
            
            // Cleared in place rather than replaced, so the controls bound in Loaded keep showing
            // these lists.
            LaunchParamList.Clear();
            ParamList.Clear();

            foreach (EditorQueryParam param in QueryParamList)
            {
                // An 'in' parameter goes into both lists; any other direction appears only in the
                // full list.
                if (param.ParamDir == "in") LaunchParamList.Add(param);
                ParamList.Add(param);
            }

            queryCodeGenerator.Generate(QueryName,LaunchParamList.ToList());
        }

        /// <summary>
        /// Creates a new collection rather than clearing, so lvLaunchParams must be rebound;
        /// btExecuteRequest reads the same field and so uses the latest list.
        /// </summary>
        private void RefillLaunchParams()
        {
            LaunchParamList = new ObservableCollection<EditorQueryParam>();
            foreach (EditorQueryParam param in ParamList)
            {
                if (param.ParamDir == "in")
                {
                    LaunchParamList.Add(param);
                }
            }
            lvLaunchParams.ItemsSource = LaunchParamList;
        }

        private void btLogin_Click(object sender, RoutedEventArgs e)
        {
            UserLogin();
        }

        private void mgr_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LoginCancel();
        }

        private void LoginCancel()
        {
            MainGrid.Effect = null;
            MainGrid.IsEnabled = true;
            LoginProjectHW.Visibility = Visibility.Hidden;
            
        }

        /// <summary>
        /// Blurs and disables the page behind the login overlay so only the overlay takes input
        /// until LoginCancel or a successful login.
        /// </summary>
        private void UserLogin()
        {
            System.Windows.Media.Effects.BlurEffect Effect = new System.Windows.Media.Effects.BlurEffect();
            Effect.Radius = 15;
            MainGrid.Effect = Effect;
            MainGrid.IsEnabled = false;
            LoginProjectHW.Visibility = Visibility.Visible;
            LoginProjectHW.Init("");
        }

        /// <summary>
        /// Rebuilding the picker lets the new session appear and the execute controls replace the
        /// login prompt.
        /// </summary>
        private void LogedIn(CarabiServerAPI.Session session)
        {
            LoginCancel();
            SetupExecutableSessionList();
        }

        private void ExecuteAuth_Click(object sender, RoutedEventArgs e)
        {
            UserLogin();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Only launch inputs with a non-empty value are sent, so a blank field leaves that
        /// parameter out of the call rather than sending an empty string. The task runs under the
        /// alias of the session selected in the picker, so a selection is needed first.
        /// </summary>
        private void btExecuteRequest_Click(object sender, RoutedEventArgs e)
        {
            CarabiServerAPI.SystemTasks.QueryParamList InParams = new CarabiServerAPI.SystemTasks.QueryParamList();

            foreach (EditorQueryParam param in LaunchParamList)
            {
                if (!String.IsNullOrEmpty(param.ParamValue)) InParams.Add(new CarabiServerAPI.SystemTasks.QueryParam(param.ParamName, param.ParamValue));
            }

            CoreService.StartTask( new CarabiServerAPI.SystemTasks.QueryTask(QueryName, InParams, 100, requestListener), projectLoginVM.CurrentConnection.SessionAlias);
        }

        /// <summary>
        /// Builds one tab per output parameter, clearing earlier results first. A CURSOR type, in
        /// any letter case, becomes a grid over the returned data table; anything else becomes a
        /// read-only text box with the value. The first tab is selected when any exist.
        /// </summary>
        private void RequestListener_OnQueryTaskSuccess(string QueryName, CarabiServerAPI.SystemTasks.QueryParamList OutParams)
        {
            tcOutParams.Items.Clear();

            foreach (CarabiServerAPI.SystemTasks.QueryParam param in OutParams.Params)
            {
                TabItem tbItem = new TabItem();
                tbItem.Header = param.ParamName;
                tbItem.Tag = param.ParamName;
                if (param.ParamType.ToUpper().CompareTo("CURSOR") == 0)
                {
                    DevExpress.Xpf.Grid.GridControl ParamsGrid = new DevExpress.Xpf.Grid.GridControl();
                    ParamsGrid.EnableSmartColumnsGeneration = true;
                    ParamsGrid.AutoGenerateColumns = AutoGenerateColumnsMode.AddNew;
                    ParamsGrid.IsFilterEnabled = false;
                    TableView ResultView = new TableView();
                    ResultView.IsColumnMenuEnabled = false;
                    ResultView.AllowPerPixelScrolling = true;
                    ResultView.ShowGroupPanel = false;
                    ResultView.ShowIndicator = false;
                    ResultView.AllowColumnFiltering = false;
                    ParamsGrid.View = ResultView;
                    ParamsGrid.ItemsSource = OutParams.GetParamByName(param.ParamName).GetDataTable();
                    tbItem.Content = ParamsGrid;
                } else
                {
                    TextBox txt = new TextBox();
                    txt.IsReadOnly = true;
                    txt.Text = OutParams.GetParamByName(param.ParamName).ParamValue;
                    tbItem.Content = txt;
                }

                tcOutParams.Items.Add(tbItem);
            }
            
            if(tcOutParams.Items.Count>0)tcOutParams.SelectedIndex = 0;

            
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its ListBoxItem container and maps
        /// that back to its parameter; a click outside any item does nothing.
        /// </summary>
        private void btDeleteParam_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject item = (DependencyObject)e.OriginalSource;
            while (item != null && !(item is ListBoxItem))
            {
                item = System.Windows.Media.VisualTreeHelper.GetParent(item);
            }
            if (item != null)
            {
                EditorQueryParam model = (EditorQueryParam)lvParams.ItemContainerGenerator.ItemFromContainer(item);
                ParamList.Remove(model);
                RefillLaunchParams();
            }
        }

        /// <summary>
        /// New parameters start with an empty name, type varchar and direction 'in', so they appear
        /// at once among the launch inputs.
        /// </summary>
        private void btAddParam_Click(object sender, RoutedEventArgs e)
        {
            EditorQueryParam param = new EditorQueryParam("", "varchar", "in");
            ParamList.Add(param);
            RefillLaunchParams();
        }

        /// <summary>
        /// Adds a varchar 'in' parameter for each :name placeholder in the current SQL not already
        /// listed, ignoring case; existing parameters stay, even ones no longer in the SQL.
        /// </summary>
        private void btRebuildParams_Click(object sender, RoutedEventArgs e)
        {
            SQLParser P = new SQLParser();

            P.sqlMergeParameters(ParamList, P.sqlScanParametersList(QuerySQL));

            RefillLaunchParams();
        }
        /// <summary>
        /// Disables the page until the save task finishes and sends the full parameter list. Each
        /// handler is removed before being added so repeated saves never attach it twice, which
        /// would raise OnSave more than once per reply.
        /// </summary>
        private void btSaveQuery_Click(object sender, RoutedEventArgs e)
        {
            queryCodeGenerator.Generate(QueryName, LaunchParamList.ToList());

            MainGrid.IsEnabled = false;

            setQueryListener.OnQueryTaskSuccess -= SetQueryListener_OnQueryTaskSuccess;
            setQueryListener.OnQueryTaskSuccess += SetQueryListener_OnQueryTaskSuccess;
            setQueryListener.OnTaskFinished -= SetQueryListener_OnTaskFinished;
            setQueryListener.OnTaskFinished += SetQueryListener_OnTaskFinished;

            CoreService.StartAdminTask(
              new AdminSetQuery(QueryID, CategoryID, QueryName, QueryDescr, QuerySQL, ParamList.ToList(), setQueryListener));
        }


        CarabiServerAPI.SystemTasks.QueryTaskListener setQueryListener = new CarabiServerAPI.SystemTasks.QueryTaskListener();
        /// <summary>
        /// Shows the server's message in an error box titled "Query error!" for both save and
        /// execute failures.
        /// </summary>
        private void SetQueryListener_OnTaskError(CarabiServerAPI.SystemTasks.TaskErrorReason code, string message)
        {
            MessageBox.Show(message, "Ошибка запроса!", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void SetQueryListener_OnTaskFinished()
        {
            // Re-enables the page disabled in btSaveQuery_Click, whether the save succeeded or
            // failed.
            MainGrid.IsEnabled = true;
        }

        /// <summary>
        /// Stores the server's id so the next save of a new query carries it. Example: the first
        /// save of a new item raises OnSave with isNew true; after that isNew is false and later
        /// saves pass false.
        /// </summary>
        private void SetQueryListener_OnQueryTaskSuccess(string QueryName, CarabiServerAPI.SystemTasks.QueryParamList OutParams)
        {
            saved = true;
            QueryID = int.Parse(OutParams.GetParamByName("query_id").ParamValue.ToString());
            queryListItem.QueryDescr = QueryDescr;
            queryListItem.QueryName = this.QueryName;
            queryListItem.query_id = QueryID;

            if (OnSave != null)
            {
                OnSave(queryListItem, Category, isNew);
            }
            if (isNew) isNew = false;
                
        }

        /// <summary>
        /// Recomputes the launch inputs whenever the bound combo box changes, so a parameter moved
        /// to or away from 'in' shows up or drops out.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefillLaunchParams();
        }

        /// <summary>
        /// Toggles the source panel, switching the caption between "Hide source code" and "Show
        /// source code".
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (tcSourceCode.Visibility == Visibility.Collapsed)
            {
                tcSourceCode.Visibility = Visibility.Visible;
                btsrcText.Text = "Скрыть исходный код";
            } else
            {
                tcSourceCode.Visibility = Visibility.Collapsed;
                btsrcText.Text = "Показать исходный код";
            }
        }

        private void RequestFinished()
        {
            RequestExecutiong(false);
        }

        private void RequestTaskStart()
        {
            RequestExecutiong(true);
        }

        /// <summary>
        /// While a request runs, the whole page is disabled and the loading indicator replaces the
        /// results tabs; the finish event restores both.
        /// </summary>
        private void RequestExecutiong(bool val)
        {
            if (val)
            {
                LoadingIndicator.Visibility = Visibility.Visible;
                tcOutParams.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoadingIndicator.Visibility = Visibility.Collapsed;
                tcOutParams.Visibility = Visibility.Visible;
            }

            this.IsEnabled = !val;
        }
    }
}
