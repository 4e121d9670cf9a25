/*
 * Manages a page that lists product versions. On load it wires handlers to three task listeners
 * and requests the list. Each result table is kept in projDT and turned into a
 * ProductListViewModel, which is bound as the DataContext. Adding and editing share one overlay
 * editor: Apply starts a set task, and its success reloads the whole list. Deleting removes the
 * item locally once the task reports success. Search filters projDT through a DataView and
 * rebuilds the view model. EditableItem carries the item being edited or deleted from the click
 * through to the task callback.
 */
using CarabiServerAPI.SystemTasks;
using CarabiServerAPI.SystemTasks.AdminTasks;
using CarabiServerAPI.SystemTasks.AdminTasks.Products;
using DesktopCore;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AdminMonitor.MainPages
{
    /// <summary>
    /// Логика взаимодействия для ProductVersion.xaml
    /// </summary>
    public partial class ProductVersion : Page
    {
        /// <summary>
        /// Replaced on every list load and on every search keystroke, so code must always read the
        /// current field rather than keep an older reference.
        /// </summary>
        private ProductListViewModel productListVM;

        /// <summary>
        /// Shared by the first load, the refresh button and the reload after a save. Every success
        /// of this listener replaces projDT and the view model.
        /// </summary>
        private QueryTaskListener productListListener = new QueryTaskListener();

        /// <summary>
        /// Unfiltered result of the last list query. Search filters this table, and a confirmed
        /// delete removes rows from it so that later searches match the visible list.
        /// </summary>
        private DataTable projDT;

        public ProductVersion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Переключение отображения на индикатор загрузки
        /// </summary>
        private void setLoadingDisplay(bool loading)
        {
            // The grid is hidden rather than collapsed, so the page keeps its layout while the
            // indicator shows.
            if (loading)
            {
                MainGrid.Visibility = Visibility.Hidden;
                LoadingIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                 MainGrid.Visibility = Visibility.Visible;
                LoadingIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before the first task starts so that its start and finish
            // events reach the indicator. All three listeners share the start and finish handlers,
            // so any running task toggles the same loading display.
            setProductListener.OnTaskSuccess += SetProductListener_OnTaskSuccess;
            setProductListener.OnTaskStart += ProductListListener_OnTaskStart;
            setProductListener.OnTaskFinished += LoadingFinished;

            deleteProductListener.OnTaskSuccess += DeleteProductListener_OnTaskSuccess;
            deleteProductListener.OnTaskStart += ProductListListener_OnTaskStart;
            deleteProductListener.OnTaskFinished += LoadingFinished;

            productListListener.OnQueryTaskSuccess += ProductListListener_OnQueryTaskSuccess;
            productListListener.OnTaskStart += ProductListListener_OnTaskStart;
            productListListener.OnTaskFinished += LoadingFinished;

            CoreService.StartAdminTask(new ProductListTask(productListListener));
        }

        private void LoadingFinished()
        {
            setLoadingDisplay(false);
        }

        private void ProductListListener_OnTaskStart()
        {
            setLoadingDisplay(true);
        }

        private void ProductListListener_OnQueryTaskSuccess(string QueryName, QueryParamList OutParams)
        {
            // The "result" parameter carries the product table whose columns ProductListViewModel
            // reads.
            projDT = OutParams.GetParamByName("result").GetDataTable();

            productListVM = new ProductListViewModel(projDT);
            DataContext = productListVM;
        }

        /// <summary>
        /// По нажатию кнопки добавления
        /// </summary>
        private void btAddProduct_Click(object sender, RoutedEventArgs e)
        {
            SetProductDisplay();
        }

        /// <summary>
        /// Переключение на отображение окна
        /// добавлени/редактирования
        /// </summary>
        private void SetProductDisplay(bool isAdding = true)
        {
            if (isAdding)
            {
                EditorTitle.Text = "Добавить продукт";

                // Proposes the next product number as the largest shown number plus one. With
                // numbers 2 and 5 it proposes 6; with an empty list MaxNumber is -1, so it
                // proposes 0.
                ProductID.Text = (productListVM.MaxNumber + 1).ToString();
                VersionName.Text = "";
                DownloadURL.Text = "";
                Description.Text = "";

                // A fresh item has ProductVersionID 0. btApplyProd_Click passes that value to the
                // set task when adding.
                EditableItem = new ProductListItem();
            }
            else
            {
                // In edit mode the fields and EditableItem were already filled by
                // EditConnection_Click.
                EditorTitle.Text = "Редактировать продукт";
            }
            BlurEffect blur = new BlurEffect();
            blur.Radius = 15;
            // Blurring and disabling the list leaves the editor overlay as the only part of the
            // page that takes input.
            MainGrid.Effect = blur;
            MainGrid.IsEnabled = false;
            AddProductBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Отменить изменение/добавление
        /// </summary>
        private void SetProductCancel()
        {
            MainGrid.Effect = null;
            MainGrid.IsEnabled = true;
            AddProductBox.Visibility = Visibility.Hidden;
            // Cleared whenever the editor closes, including right after Apply has started the set
            // task.
            EditableItem = null;
        }

        /// <summary>
        /// Нажатие на кнопку отмены на окне
        /// добавления/редактирования
        /// </summary>
        private void btCancelProd_Click(object sender, RoutedEventArgs e)
        {
            SetProductCancel();
        }

        /// <summary>
        /// Объект, который необходимо изменить
        /// </summary>
        public ProductListItem EditableItem { get; set; } = new ProductListItem();

        //Листенер задачи установки продукта
        private TaskListener setProductListener = new TaskListener();

        //Листенер задачи удаления продукта
        private TaskListener deleteProductListener = new TaskListener();

        /// <summary>
        /// Обработка события нажатия кнопки
        /// удаления продукта в списке
        /// </summary>
        private void DeleteConnection_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from a control inside an item template. Walking up the visual
            // parents finds the ListBoxItem container, which maps back to the product it shows.
            DependencyObject item = (DependencyObject)e.OriginalSource;
            // iteratively traverse the visual tree
            while (item != null && !(item is ListBoxItem))
                item = VisualTreeHelper.GetParent(item);

            // A click that is not inside any list item has nothing to delete.
            if (item == null) return;

            ProductListItem selItem = (ProductListItem)ProductList.ItemContainerGenerator.ItemFromContainer(item);

            // Stored so that DeleteProductListener_OnTaskSuccess knows which item to drop once the
            // task succeeds.
            EditableItem = selItem;

            CoreService.StartAdminTask(new DeleteProductTask(selItem.ProductVersionID, deleteProductListener));
        }

        private void EditConnection_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject item = (DependencyObject)e.OriginalSource;
            // iteratively traverse the visual tree
            while (item != null && !(item is ListBoxItem))
                item = VisualTreeHelper.GetParent(item);

            if (item == null) return;

            ProductListItem selItem = (ProductListItem)ProductList.ItemContainerGenerator.ItemFromContainer(item);

            // Copies the selected item into the editor fields; the issue date is not shown in the
            // editor and is not sent on save.
            ProductID.Text = selItem.ProductID.ToString();
            VersionName.Text = selItem.VersionNumber;
            DownloadURL.Text = selItem.DownloadUrl;
            Description.Text = selItem.Description;

            EditableItem = selItem;

            SetProductDisplay(false);
        }

        /// <summary>
        /// A successful add or edit re-runs the list query, which rebuilds projDT and the view
        /// model rather than patching single items.
        /// </summary>
        private void SetProductListener_OnTaskSuccess(TaskResponse taskResponse)
        {
            CoreService.StartAdminTask(new ProductListTask(productListListener));
        }

        private void DeleteProductListener_OnTaskSuccess(TaskResponse taskResponse)
        {
            // The item is removed from both the shown list and projDT, so clearing or changing the
            // search does not bring it back. The row filter compares product_version_id with the
            // item's numeric id.
            productListVM.ListItems.Remove(EditableItem);
            if (EditableItem != null)
                foreach (DataRow row in projDT.Select($"product_version_id = '{EditableItem.ProductVersionID}'"))
                    projDT.Rows.Remove(row);
            EditableItem = null;
        }

        private void btApplyProd_Click(object sender, RoutedEventArgs e)
        {
            int productID;
            // The product number must parse as an int; otherwise an error is shown and the editor
            // stays open with its input.
            if (!int.TryParse(ProductID.Text, out productID))
            {
                MessageBox.Show("Номер продукта должен быть целым числом", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // For an add, the version id is 0 from the fresh EditableItem; for an edit, it is the
            // selected item's id. The editor closes at once without waiting for the result, and
            // the list reloads on success.
            CoreService.StartAdminTask(new SetProductTask(EditableItem.ProductVersionID, productID, VersionName.Text,
                                                          Description.Text, DownloadURL.Text,
                                                          setProductListener));

            SetProductCancel();
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            GetSearchResults((sender as TextBox).Text);
        }

        private void GetSearchResults(string searchstr)
        {
            
                // An empty search shows the whole projDT. Otherwise rows match when version_number
                // or singularity (the column shown as Description) contains the text.
                if (searchstr != "")
                {
                    var view = new DataView(projDT);
                    string pattern = EscapeFilterValue(searchstr);
                    view.RowFilter = $"version_number LIKE '%{pattern}%' or singularity LIKE '%{pattern}%' ";
                    // ToTable copies the filtered rows into a new table, so projDT itself stays
                    // complete for the next search.
                    productListVM = new ProductListViewModel(view.ToTable());
                }
                else
                {
                    productListVM = new ProductListViewModel(projDT);
                }
                
                DataContext = productListVM;
            
        }

        /// <summary>
        /// Экранирование строки для шаблона LIKE в фильтре DataView
        /// </summary>
        internal static string EscapeFilterValue(string value)
        {
            // A null value becomes an empty pattern.
            if (value == null)
                return "";

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // In a DataView LIKE pattern, brackets, * and % are special, so each is wrapped in
                // brackets to match literally: "50%" becomes "50[%]". A single quote would end the
                // string literal, so it is doubled: "it's" becomes "it''s".
                switch (c)
                {
                    case '[':
                    case ']':
                    case '*':
                    case '%':
                        sb.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void btrefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which rebinds the full current projDT before
            // the new list query replaces it.
            SearchTextBox.Text = "";
            CoreService.StartAdminTask(new ProductListTask(productListListener));
        }
    }


    /// <summary>
    /// Элемент списка
    /// </summary>
    public class ProductListItem : BindableBase
    {

        /// <summary>
        /// Each property below raises PropertyChanged only when its value really changes, so bound
        /// controls update only on actual edits.
        /// </summary>
        private int _product_id;
        private long _product_version_id;
        private string _version_number;
        private DateTime _issue_date;
        private string _description;
        private string _download_url;

        /// <summary>
        /// Свойства связывания
        /// </summary>
        public long ProductVersionID
        {
            get { return _product_version_id; }
            set
            {
                if (_product_version_id == value)
                    return;
                _product_version_id = value;
                RaisePropertyChanged("ProductVersionID");
            }
        }

        /// <summary>
        /// свойство связывания
        /// </summary>
        public int ProductID
        {
            get { return _product_id; }
            set
            {
                if (_product_id == value)
                    return;
                _product_id = value;
                RaisePropertyChanged("ProductID");
            }
        }

        /// <summary>
        /// свойство связывания
        /// </summary>
        public string VersionNumber
        {
            get { return _version_number; }
            set 
            {
                if (_version_number == value)
                    return;
                _version_number = value;
                RaisePropertyChanged("VersionNumber");
            }
        }

        /// <summary>
        /// свойство связывания
        /// </summary>
        public DateTime IssueDate
        {
            get { return _issue_date; }
            set 
            {
                if (_issue_date == value)
                    return;
                _issue_date = value;
                RaisePropertyChanged("IssueDate");
            }
        }

        /// <summary>
        /// свойство связывания
        /// </summary>
        public string Description
        {
            get { return _description; }
            set 
            {
                if (_description == value)
                    return;
                _description = value;
                RaisePropertyChanged("Description");
            }
        }


        public string DownloadUrl{
            get { return _download_url; }
            set {
                if (_download_url == value)
                    return;
                _download_url
                    = value; RaisePropertyChanged("DownloadUrl");
            }
        }
    }

    /// <summary>
    /// Вьюмодель списка продуктов
    /// </summary>
    public class ProductListViewModel : BindableBase
    {
        public ObservableCollection<ProductListItem> ListItems { get; set; }

        public int MaxNumber
        {
            get
            {
                // Starting at -1 makes an empty list report -1, which gives 0 as the proposed
                // number for a new product.
                int max = -1;

                foreach (ProductListItem prodItem in ListItems)
                {
                    if (prodItem.ProductID > max)
                        max = prodItem.ProductID;
                }

                return max;
            }
        }

        public ProductListItem EditableItem { get; set; } = new ProductListItem();

        /// <summary>
        /// Maps result columns to item properties; note that the singularity column fills
        /// Description.
        /// </summary>
        public ProductListViewModel(DataTable dt)
        {
            ListItems = new ObservableCollection<ProductListItem>();

            foreach (DataRow dr in dt.Rows)
            {
                // A row whose values fail to convert, such as an unparseable issue_date, is
                // skipped silently. The list can therefore hold fewer items than the table.
                try
                {
                    ProductListItem item = new ProductListItem();
                    item.ProductVersionID = Convert.ToInt64(dr["product_version_id"]);
                    item.ProductID = Convert.ToInt32(dr["product_id"]);
                    item.VersionNumber = dr["version_number"].ToString();
                    item.IssueDate = DateTime.Parse(dr["issue_date"].ToString());
                    item.Description = dr["singularity"].ToString();
                    item.DownloadUrl = dr["download_url"].ToString();

                    ListItems.Add(item);

                }
                catch { }
            }
        }

    }
}
