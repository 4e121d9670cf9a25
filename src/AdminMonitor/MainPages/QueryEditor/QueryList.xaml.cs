/*
 * Shows a tree of query categories with their queries and opens a query editor for the item the
 * user picks. On page load the full query list is fetched first and copied into a local DataTable;
 * only after that succeeds are the categories fetched, because building the tree pulls each
 * category's queries out of that table. Two loading flags are shared by the task listeners, and
 * the grid stays hidden while either flag is set. Typing in the search box swaps the tree for a
 * flat list of matches, and clearing it rebuilds the tree from the saved category JSON. Whole
 * query structures can be saved to a file and loaded back, wrapped under a "children" property.
 */
using CarabiServerAPI.SystemTasks;
using CarabiServerAPI.SystemTasks.AdminTasks;
using DesktopCore;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AdminMonitor.MainPages
{
   
    public partial class QueryList : Page
    {

        /// <summary>
        /// The download and upload listeners reuse the query-list start handler, so file transfers
        /// also set list_loading and hide the grid.
        /// </summary>
        TaskListener downloadQueriesListener = new TaskListener();
        TaskListener uploadQueriesListener = new TaskListener();

        ObservableCollection<QueryListItem> queryItems = new ObservableCollection<QueryListItem>();

        /// <summary>
        /// The grid is hidden while either flag is true, so overlapping category and list tasks
        /// keep it hidden until both have finished.
        /// </summary>
        bool category_loading = false;
        bool list_loading = false;

        QueryTaskListener categoryListener = new QueryTaskListener();
        QueryTaskListener QueryListener = new QueryTaskListener();
        QueryTaskListener QueryListListener = new QueryTaskListener();

        /// <summary>
        /// Flat copy of every query (name, sysname, query_id, category_id). Tree building, search
        /// and save updates all read from or write to this table.
        /// </summary>
        DataTable dt = new DataTable();
        CollectionViewSource queryCollection = new CollectionViewSource();
        int category_id = -1;
        /// <summary>
        /// Root nodes of the category tree. They are cleared and rebuilt each time the categories
        /// arrive or the search box is emptied.
        /// </summary>
        List<QueryTreeItem> Items = new List<QueryTreeItem>();
        
        QueryTreeViewModel TreeViewModel;
        /// <summary>
        /// The editor last opened by clicking a query row. The refresh button calls Refresh on it.
        /// </summary>
        QueryEditor.QueryEditor qe;

        protected System.Threading.SynchronizationContext context;

        public QueryList()
        {

            InitializeComponent();

            // query_id and category_id must be Int32 columns, because GetQueryList,
            // GetSearchResults and buildList read them back with a direct (int) cast.
            DataColumn _colName = new DataColumn("name");
            _colName.DataType = System.Type.GetType("System.String");

            DataColumn _colSysName = new DataColumn("sysname");
            _colSysName.DataType = System.Type.GetType("System.String");

            DataColumn _colQueryID = new DataColumn("query_id");
            _colQueryID.DataType = System.Type.GetType("System.Int32");

            DataColumn _colCategoryID = new DataColumn("category_id");
            _colCategoryID.DataType = System.Type.GetType("System.Int32");

            dt.Columns.Add(_colName);
            dt.Columns.Add(_colSysName);
            dt.Columns.Add(_colQueryID);
            dt.Columns.Add(_colCategoryID);


            categoryListener.OnQueryTaskSuccess += CategoryListener_OnQueryTaskSuccess;
            this.categoryListener.OnTaskStart += CategoryListener_OnTaskStart;
            this.categoryListener.OnTaskFinished += CategoryListener_OnTaskFinished;

            this.QueryListener.OnQueryTaskSuccess += QueryListener_OnQueryTaskSuccess;
            this.QueryListener.OnTaskStart += QueryListener_OnTaskStart;
            this.QueryListener.OnTaskFinished += QueryListener_OnTaskFinished;

            this.QueryListListener.OnQueryTaskSuccess += QueryListListener_OnQueryTaskSuccess;


            CategoryNameCLN.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

            downloadQueriesListener.OnTaskStart += QueryListener_OnTaskStart;
            downloadQueriesListener.OnTaskFinished += QueryListener_OnTaskFinished;
            downloadQueriesListener.OnTaskSuccess += DownloadQueriesSuccess;

            uploadQueriesListener.OnTaskStart += QueryListener_OnTaskStart;
            // A finished upload does not clear the loading display through the shared handler;
            // UploadQueriesFinished clears it and then reloads the full list.
            uploadQueriesListener.OnTaskFinished += UploadQueriesFinished;
            uploadQueriesListener.OnTaskError += UploadQueriesError;
        }

        public System.ComponentModel.ICollectionView QueryItems { get { return queryCollection.View; } }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the load chain: list success builds the table, then requests the categories,
            // and those in turn build the tree.
            CoreService.StartAdminTask(new QueryListFull(QueryListener));
            SearchTextBox.Focus();
        }

        /// <summary>
        /// Fills the table from the shorter "QUERY_LIST" output. Unlike the full-list handler, it
        /// does not go on to request categories.
        /// </summary>
        private void QueryListListener_OnQueryTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            this.buildList(OutParams.GetParamByName("QUERY_LIST").ParamValue);
            list_loading = false;

        }

        /// <summary>
        /// The grid and the loading indicator swap visibility, and the search box, buttons and
        /// options menu are disabled while loading.
        /// </summary>
        private void setLoadingDisplay(bool loading)
        {
            if (loading)
            {
                this.grData.Visibility = Visibility.Hidden;
                this.LoadingIndicator.Visibility = Visibility.Visible;

            }
            else
            {
                this.grData.Visibility = Visibility.Visible;
                this.LoadingIndicator.Visibility = Visibility.Hidden;

            }

            SearchTextBox.IsEnabled = !loading;
            btrefresh.IsEnabled = !loading;
            btAddQuery.IsEnabled = !loading;
            btAddCategory.IsEnabled = !loading;
            QueryListOptions.IsEnabled = !loading;
        }

        private void CategoryListener_OnTaskFinished()
        {
            this.category_loading = false;

            // Passes the OR of both flags, so when the categories finish while the list is still
            // loading, the grid stays hidden.
            this.setLoadingDisplay(this.category_loading || this.list_loading);
        }

        private void CategoryListener_OnTaskStart()
        {
            this.category_loading = true;

            this.setLoadingDisplay(this.category_loading || this.list_loading);

        }

        private void QueryListener_OnTaskFinished()
        {
            this.list_loading = false;
            this.setLoadingDisplay(this.category_loading || this.list_loading);
        }

        private void UploadQueriesFinished()
        {
            this.list_loading = false;
            this.setLoadingDisplay(this.category_loading || this.list_loading);
            // Reloads the list after an upload so the table and tree match the new server state.
            // This runs the category reload too, through the success chain.
            CoreService.StartAdminTask(new QueryListFull(QueryListener));
        }

        private void QueryListener_OnTaskStart()
        {
            this.list_loading = true;
            this.setLoadingDisplay(this.category_loading || this.list_loading);
        }

        /// <summary>
        /// The table must be filled before the category task is started, because buildTree reads
        /// each category's queries from dt.
        /// </summary>
        private void QueryListener_OnQueryTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            this.buildList(OutParams.GetParamByName("QUERY_LIST_FULL").ParamValue);



            CoreService.StartAdminTask(new QueryCategoryTask(categoryListener));


        }

        string category_json = "";


       
        /// <summary>
        /// The raw JSON is kept so that clearing a search can rebuild the tree without another
        /// server call.
        /// </summary>
        private void CategoryListener_OnQueryTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            this.category_json = OutParams.GetParamByName("category").ParamValue;
            Items.Clear();
            this.buildTree(this.category_json);

            // A new view model is created and assigned as the DataContext each time, rather than
            // updating the existing one.
            TreeViewModel = new QueryTreeViewModel(Items);
            this.tlcCategory.DataContext = TreeViewModel;

        }
        /// <summary>
        /// Recursively adds one category under itemList. Its child categories are added first and
        /// its queries after them, so within a category the subcategories come before the queries.
        /// </summary>
        private void buildNode(JObject node, ObservableCollection<QueryTreeItem> itemList)
        {
            QueryCategoryItem item = new QueryCategoryItem() { CategoryName = node["name"].ToString() };
            item.category_id = (int)node["category_id"];
            itemList.Add(item);
            // "children" is serialised and parsed again as an array. Only the object elements
            // become nodes.
            foreach (var child in JArray.Parse(node["children"].ToString()).Children<JObject>())
            {
                buildNode(child, item.Items);
            }

            foreach (var qItem in this.GetQueryList(item.category_id))
            {
                item.Items.Add(qItem);
            }

        }



        private void buildTree(string json_tree)
        {
            // Expects an object with a "Categories" array. Each entry needs "name", "category_id"
            // and "children", or the indexer or cast fails.
            foreach (var category in JArray.Parse(JObject.Parse(json_tree)["Categories"].ToString()).Children<JObject>())
            {

                QueryCategoryItem category_node = new QueryCategoryItem() { CategoryName = category["name"].ToString() };
                category_node.category_id = (int)category["category_id"];
                Items.Add(category_node);

                foreach (var child in JArray.Parse(category["children"].ToString()).Children<JObject>())
                {
                    this.buildNode(child, category_node.Items);
                }

                // Queries are attached by matching category_id in the table, so a query whose
                // category is missing from the JSON appears nowhere in the tree.
                foreach (var qItem in this.GetQueryList(category_node.category_id))
                {
                    category_node.Items.Add(qItem);
                }
            }
        }

        /// <summary>
        /// Builds fresh QueryListItem objects from the table rows of one category. For category 7
        /// the filter is "category_id = 7", and an unknown id gives an empty list.
        /// </summary>
        private List<QueryTreeItem> GetQueryList(int category_id)
        {
            List<QueryTreeItem> items = new List<QueryTreeItem>();

            DataView dv = new DataView(dt);
            dv.RowFilter = string.Format("category_id = {0}", category_id);


            foreach (DataRowView item in dv)
            {
                QueryListItem queryItem = new QueryListItem()
                {
                    category_id = (int)item["category_id"],
                    query_id = (int)item["query_id"],
                    QueryName = item["sysname"].ToString(),
                    QueryDescr = item["name"].ToString()
                };
                items.Add(queryItem);


            }
            return items;
        }

        /// <summary>
        /// Returns matches from all categories as one flat list, with no category nodes.
        /// </summary>
        private List<QueryTreeItem> GetSearchResults(string s)
        {
            List<QueryTreeItem> items = new List<QueryTreeItem>();
            DataView dv = new DataView(dt);
            // The text is trimmed and passed through EscapeFilterValue before being put inside
            // quotes. For "abc" the filter becomes "(sysname Like '%abc%') or (name Like
            // '%abc%')", which matches either column anywhere in the text.
            s = ProductVersion.EscapeFilterValue(s.Trim());
            dv.RowFilter = string.Format("(sysname Like '%{0}%') or (name Like '%{0}%')", s);
            foreach (DataRowView item in dv)
            {
                QueryListItem queryItem = new QueryListItem()
                {
                    category_id = (int)item["category_id"],
                    query_id = (int)item["query_id"],
                    QueryName = item["sysname"].ToString(),
                    QueryDescr = item["name"].ToString()
                };
                items.Add(queryItem);

            }

            return items;
        }

        /// <summary>
        /// Expects a JSON object with a "Queries" array. Both the table and queryItems are cleared
        /// first, so each call replaces the previous list instead of appending to it.
        /// </summary>
        private void buildList(string list)
        {

            JArray QueryList = JArray.Parse(JObject.Parse(list)["Queries"].ToString());
            this.dt.Clear();
            this.queryItems.Clear();

            foreach (JObject query in QueryList.Children<JObject>())
            {
                DataRow row = dt.NewRow();
                row["name"] = query["name"].ToString();
                row["sysname"] = query["sysname"].ToString();
                // Ids are parsed from their string form, so a JSON number or a numeric string both
                // work. Anything non-numeric throws here, after the table has already been
                // cleared.
                row["query_id"] = int.Parse(query["query_id"].ToString());
                row["category_id"] = int.Parse(query["category_id"].ToString());
                dt.Rows.Add(row);

                this.queryItems.Add(new QueryListItem()
                {
                    category_id = (int)row["category_id"],
                    query_id = (int)row["query_id"],
                    QueryName = row["sysname"].ToString(),
                    QueryDescr = row["name"].ToString()
                });


            }
        }

       

        private void tcCategory_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left-button presses open an editor.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            TreeListViewHitInfo hitInfo =
                this.tcCategory.CalcHitInfo(e.OriginalSource as DependencyObject);


            
            // Clicks outside a row cell (headers, empty space, expand buttons) are ignored.
            if (hitInfo.HitTest == TreeListViewHitTest.RowCell)
            {
                TreeListNode node = this.tcCategory.GetNodeByRowHandle(hitInfo.RowHandle);

                QueryTreeItem item = (QueryTreeItem)node.Content;
                QueryCategoryItem category = null;
                // Root nodes have no parent, so a query at root level is opened with a null
                // category.
                if (node.ParentNode != null)
                {
                    category = node.ParentNode.Content as QueryCategoryItem;
                }
               
                

                if (item is QueryListItem)
                {
                    this._NavigationFrame.Visibility = Visibility.Visible;

                    // A new editor is created for every click. Its save event feeds Qe_OnSave,
                    // which keeps the table and tree in step with the saved values.
                    qe = new QueryEditor.QueryEditor();
                    qe.queryListItem = item as QueryListItem;
                    qe.Category = category;
                    qe.OnSave += this.Qe_OnSave;
                    this._NavigationFrame.Navigate(qe); ;

                }


            }


        }

        /// <summary>
        /// For a new query, the item is added under its category and a matching table row is
        /// appended. For an existing query, the table rows with that query_id are updated, and then
        /// the tree items in the category.
        /// </summary>
        private void Qe_OnSave(QueryListItem queryListItem, QueryCategoryItem Category, bool isNew)
        {
            // A new query without a category has nowhere to go in the tree, so nothing is
            // recorded.
            if (Category == null && isNew)
                return;

            if (isNew)
            {
                Category.Items.Add(queryListItem);

                var row = dt.NewRow();
                row["name"] = queryListItem.QueryDescr;
                row["sysname"] = queryListItem.QueryName;
                row["query_id"] = queryListItem.query_id;
                row["category_id"] = queryListItem.category_id;
                dt.Rows.Add(row);


                return;
            }


            DataView view = new DataView(this.dt);
            // Filters on query_id alone, so every table row carrying that id gets the new name and
            // description.
            view.RowFilter = string.Format("query_id  = {0}", queryListItem.query_id);

            foreach (DataRowView rv in view)
            {
                rv.Row["sysname"] = queryListItem.QueryName;
                rv.Row["name"] = queryListItem.QueryDescr;

            }

          
            // In search mode the tree shows items built from the table, not category children, so
            // only the table update applies.
            if (searchMode || Category == null)
                return;

            // Only the direct children of the category are scanned, not nested subcategories.
            foreach (QueryTreeItem item in Category.Items)
            {
              
                if (item is QueryListItem)
                {
                    if (((QueryListItem)item).query_id == queryListItem.query_id)
                    {
                        ((QueryListItem)item).QueryName = queryListItem.QueryName;
                        ((QueryListItem)item).QueryDescr = queryListItem.QueryDescr;
                    }
                }

               
            }
           



        }

        bool searchMode = false;
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text counts as a search. Adding categories or queries is disabled
            // while searching, because the flat result list has no category node to add to.
            this.searchMode = this.SearchTextBox.Text != "" ? true : false;
            this.btAddCategory.IsEnabled = !this.searchMode;
            this.btAddQuery.IsEnabled = !this.searchMode;
            if (searchMode)
            {
                TreeViewModel = new QueryTreeViewModel(GetSearchResults(SearchTextBox.Text));
                this.tlcCategory.DataContext = TreeViewModel;
            }
            else
            {
                // Restores the normal tree from the saved category JSON and the current table
                // contents, so edits made during a search show up.
                Items.Clear();
                this.buildTree(category_json);

                TreeViewModel = new QueryTreeViewModel(Items);
                this.tlcCategory.DataContext = TreeViewModel;
            }








        }

        private void btAddCategory_Click(object sender, RoutedEventArgs e)
        {

            // Blurs and disables the list behind the add-category box while it is open.
            // CloseCategoryBox undoes all three changes.
            System.Windows.Media.Effects.BlurEffect blur = new System.Windows.Media.Effects.BlurEffect();
            blur.Radius = 15;
            this.ListControls.Effect = blur;

            this.ListControls.IsEnabled = false;
            this.AddCategoryBox.Visibility = Visibility.Visible;
        }

        private void btAddQuery_Click(object sender, RoutedEventArgs e)
        {

            // The target category is the focused category itself, or the parent of a focused
            // query. With nothing focused, the method returns without opening an editor.
            QueryCategoryItem category = null;
            var _item = tcCategory.FocusedNode?.Content as QueryTreeItem;

            if (_item is QueryCategoryItem)
            {
                category = (QueryCategoryItem)tcCategory.FocusedNode.Content;
            }
            if (_item is QueryListItem)
            {
                category = (QueryCategoryItem)tcCategory.FocusedNode.ParentNode.Content;
            }

            if (category == null)
                return;

            QueryListItem queryListItem = new QueryListItem();
            // The new item only carries the category id. The editor fills in the rest and reports
            // back through OnSave with isNew set.
            queryListItem.category_id = category.category_id;


            this._NavigationFrame.Visibility = Visibility.Visible;

            QueryEditor.QueryEditor qe = new QueryEditor.QueryEditor();
            qe.isNew = true;
            qe.queryListItem = queryListItem;
            qe.Category = category;
            qe.OnSave += this.Qe_OnSave;
            this._NavigationFrame.Navigate(qe);
        }

        /// <summary>
        /// A mouse press on the list area dismisses the add-category box and discards the typed
        /// name.
        /// </summary>
        private void ListControls_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.CloseCategoryBox();
        }

        private void CloseCategoryBox()
        {

            this.CategoryTextBox.Text = "";

            this.ListControls.Effect = null;
            this.ListControls.IsEnabled = true;
            this.AddCategoryBox.Visibility = Visibility.Hidden;
        }

        private void btCancelCat_Click(object sender, RoutedEventArgs e)
        {
            this.CloseCategoryBox();

        }

        QueryTaskListener setCategoryListener = new QueryTaskListener();
        private void btApplyCat_Click(object sender, RoutedEventArgs e)
        {
            this.setLoadingDisplay(true);
            string cat_name = this.CategoryTextBox.Text;
            // -1 is sent as the parent when nothing is focused. Otherwise the parent is the
            // focused category, or the category that holds the focused query.
            int parent_id = -1;
            if (tcCategory.FocusedNode?.Content != null)
            {
                var _item = tcCategory.FocusedNode.Content as QueryTreeItem;

                if (_item is QueryCategoryItem)
                {
                    parent_id = ((QueryCategoryItem)tcCategory.FocusedNode.Content).category_id;
                }
                if (_item is QueryListItem)
                {
                    parent_id = ((QueryCategoryItem)tcCategory.FocusedNode.ParentNode.Content).category_id;
                }
            }

            // A new listener is made for each click, so handlers from earlier clicks are not
            // attached to this request.
            setCategoryListener = new QueryTaskListener();

            // On success the whole category list is requested again. The new node is also added at
            // once under the category that is focused when the reply arrives, which may differ
            // from the one focused at click time.
            setCategoryListener.OnQueryTaskSuccess += (string QueryName, QueryParamList OutParams) =>
            {
               

                    CoreService.StartAdminTask(new QueryCategoryTask(categoryListener));
                    QueryCategoryItem category = null;
                var _item2 = tcCategory.FocusedNode?.Content as QueryTreeItem;

                if (_item2 is QueryCategoryItem)
                {
                    category = (QueryCategoryItem)tcCategory.FocusedNode.Content;
                }
                if (_item2 is QueryListItem)
                {
                    category = (QueryCategoryItem)tcCategory.FocusedNode.ParentNode.Content;
                }

                if (category == null)
                    return;


                category.Items.Add(new QueryCategoryItem()
                    {
                        category_id = int.Parse(OutParams.GetParamByName("category_id").ParamValue),
                        CategoryName = cat_name
                    });
                


            };

            setCategoryListener.OnTaskFinished += () =>
            {
                // Loading was turned on directly at the start of this method, so this handler
                // turns it off directly, without the shared flags.
                this.setLoadingDisplay(false);


            };

            setCategoryListener.OnTaskError += (code, message) =>
            {
                MessageBox.Show(message);


            };

            CoreService.StartAdminTask(new AdminSetCategory(parent_id, cat_name, setCategoryListener));
            // The box is closed right after the task starts. The name was already copied into
            // cat_name, so clearing the text box does not affect the request.
            this.CloseCategoryBox();

        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // The matches are computed here, but the returned list is not used. The tree
                // itself is updated by the TextChanged handler.
                this.GetSearchResults((sender as TextBox).Text);
            }
        }

        private void btrefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text fires TextChanged, which leaves search mode before the reload
            // begins.
            this.SearchTextBox.Text = "";
            CoreService.StartAdminTask(new QueryListFull(QueryListener));
            if (qe != null)
            {
                qe.Refresh();
            }
        }

        private void DownloadQueries_Click(object sender, RoutedEventArgs e)
        {
            CoreService.StartAdminTask(new AdminGetQueryStructure(downloadQueriesListener));

        }

        private void DownloadQueriesSuccess(TaskResponse taskResponse)
        {
            JObject list = JObject.Parse(taskResponse.requestBody);
            // The server's "Data" node is wrapped as {"children": ...}. UploadQueries_Click looks
            // for the same property, so a saved file can be loaded back unchanged.
            list = new JObject(new Newtonsoft.Json.Linq.JProperty("children", list["Data"]));

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "JSON object file (*.jso)|*.jso|Text file (*.txt)|*.txt|Any file (*.*)|*.*";

            // The file is written only if the dialog is confirmed. Cancelling discards the
            // downloaded structure.
            if (sfd.ShowDialog() == true)
                System.IO.File.WriteAllText(sfd.FileName, list.ToString());
        }

        private void UploadQueries_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Запись запросов в систему занимает продолжительное время! Вы также должны убедиться, что никто не работает в данный момент в системе!",
                "Предупреждение",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "JSON object file (*.jso)|*.jso|Text file (*.txt)|*.txt|Any file (*.*)|*.*";

            // A cancelled dialog ends the upload before anything is read or sent.
            if (ofd.ShowDialog() == false)
                return;
            JObject list;
            try
            {
                list = JObject.Parse(System.IO.File.ReadAllText(ofd.FileName));
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                // A malformed file is reported through the same error dialog as a server failure,
                // and no task is started.
                UploadQueriesError(TaskErrorReason.Refused, ex.Message);
                return;
            }
            // Only the content of "children" is sent to the server. Any other properties in the
            // file are ignored.
            if (list["children"] == null)
            {
                UploadQueriesError(TaskErrorReason.Refused, "В файле нет списка запросов children");
                return;
            }
            CoreService.StartAdminTask(new AdminSetQueryStructure(list["children"].ToString(), uploadQueriesListener));



        }

        /// <summary>
        /// Shared by local file failures and server task errors. The reason code is not used; only
        /// the message is appended to the fixed text.
        /// </summary>
        private void UploadQueriesError(TaskErrorReason code, string message)
        {
            MessageBox.Show("При попытке записи запросов произошла ошибка, проверьте файл, а также соединение с сервером.\n\n" + message,
            "Ошибка",
            MessageBoxButton.OK, MessageBoxImage.Error);

        }
    }
}
