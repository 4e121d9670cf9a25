// Стенд-ин DevExpress WPF (реестр его не раздаёт): таблица GridControl и дерево TreeListControl
// на DataGrid и TreeView из WPF, только то, что использует AdminMonitor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None = 0,
        Ascending = 1,
        Descending = 2
    }
}

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode
    {
        None = 0,
        AddNew = 1
    }

    public enum TreeDerivationMode
    {
        Selfreference = 0,
        ChildNodesSelector = 1
    }

    public enum TreeListViewHitTest
    {
        None = 0,
        RowCell = 1
    }

    public class GridColumn
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
    }

    /// <summary>
    /// Настройки отображения таблицы
    /// </summary>
    public class TableView
    {
        public bool AllowEditing { get; set; } = true;
        public bool AutoWidth { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool IsColumnMenuEnabled { get; set; } = true;
        public bool AllowPerPixelScrolling { get; set; }
        public bool AllowColumnFiltering { get; set; } = true;
    }

    /// <summary>
    /// Таблица: строки из ItemsSource (коллекция или DataTable), CurrentItem следует за выбранной строкой
    /// </summary>
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).grid.ItemsSource = e.NewValue is DataTable table ? table.DefaultView : (IEnumerable)e.NewValue));

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            "CurrentItem", typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single };
        private TableView view = new TableView();

        public GridControl()
        {
            Content = grid;
            grid.SelectionChanged += (s, e) => CurrentItem = grid.SelectedItem;
            // Only added columns reach the DataGrid in this stub. Removing or replacing entries in
            // Columns leaves the displayed columns unchanged, whereas the DevExpress GridControl
            // keeps its columns in step with the collection.
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (GridColumn column in e.NewItems ?? new GridColumn[0])
                    grid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.FieldName) });
            };
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public TableView View
        {
            get { return view; }
            // This stub copies the settings once, when View is assigned, and ignores
            // ShowGroupPanel, IsColumnMenuEnabled and AllowColumnFiltering. DevExpress applies
            // these settings and follows later changes to them.
            set
            {
                view = value;
                grid.IsReadOnly = !view.AllowEditing;
                grid.ColumnWidth = view.AutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
                grid.HeadersVisibility = view.ShowIndicator ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column;
                ScrollViewer.SetCanContentScroll(grid, !view.AllowPerPixelScrolling);
            }
        }

        /// <summary>
        /// EnableSmartColumnsGeneration and IsFilterEnabled are stored but have no effect in this
        /// stub.
        /// </summary>
        public bool EnableSmartColumnsGeneration { get; set; }

        public bool IsFilterEnabled { get; set; }

        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get { return grid.AutoGenerateColumns ? AutoGenerateColumnsMode.AddNew : AutoGenerateColumnsMode.None; }
            set { grid.AutoGenerateColumns = value != AutoGenerateColumnsMode.None; }
        }
    }

    public class TreeListColumn
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
    }

    /// <summary>
    /// Дерево: узлы из ItemsSource, дочерние - из свойства View.ChildNodesPath; строка показывает значения столбцов
    /// </summary>
    public class TreeListControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).View.ItemsSource = ((TreeListControl)d).Sorted(e.NewValue)));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();

        public TreeListView View
        {
            get { return (TreeListView)Content; }
            set { Content = value; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (TreeListColumn column in Columns)
            {
                FrameworkElementFactory cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding(column.FieldName));
                cell.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
                row.AppendChild(cell);
            }
            View.ItemTemplate = new HierarchicalDataTemplate
            {
                VisualTree = row,
                ItemsSource = new Binding(View.ChildNodesPath) { Converter = new SortConverter(this) }
            };
        }

        /// <summary>
        /// Узлы одного уровня в порядке столбца с SortOrder
        /// </summary>
        private IEnumerable Sorted(object items)
        {
            TreeListColumn sortColumn = Columns.FirstOrDefault(c => c.SortOrder != ColumnSortOrder.None);
            if (!(items is IList list) || sortColumn == null)
                return items as IEnumerable;
            int sign = sortColumn.SortOrder == ColumnSortOrder.Ascending ? 1 : -1;
            // The stub sorts each level by the first column that has a SortOrder and compares
            // values as text, so 10 comes before 9. DevExpress compares the typed values.
            Func<object, string> value = item => item.GetType().GetProperty(sortColumn.FieldName)?.GetValue(item)?.ToString();
            return new ListCollectionView(list)
            {
                CustomSort = Comparer<object>.Create((x, y) => sign * string.Compare(value(x), value(y), StringComparison.CurrentCulture))
            };
        }

        private class SortConverter : IValueConverter
        {
            private readonly TreeListControl owner;
            public SortConverter(TreeListControl owner) { this.owner = owner; }
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => owner.Sorted(value);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }

    public class TreeListViewHitInfo
    {
        public TreeListViewHitTest HitTest { get; internal set; }
        public int RowHandle { get; internal set; } = -1;
    }

    /// <summary>
    /// Вид дерева на TreeView: строки, попадание мышью, узлы по номеру строки и узел в фокусе
    /// </summary>
    public class TreeListView : TreeView
    {
        private readonly List<TreeViewItem> rows = new List<TreeViewItem>();
        private TreeViewItem focused;

        public TreeListView()
        {
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((s, e) => focused = (TreeViewItem)e.OriginalSource));
        }

        public string ChildNodesPath { get; set; }
        /// <summary>
        /// TreeDerivationMode, AutoWidth, ShowColumnHeaders, ShowIndicator and AllowEditing are
        /// ignored here. Children always come from ChildNodesPath.
        /// </summary>
        public TreeDerivationMode TreeDerivationMode { get; set; }
        public bool AutoWidth { get; set; }
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowIndicator { get; set; }
        public bool AllowEditing { get; set; }

        /// <summary>
        /// Нажатие мыши в дереве, в том числе на строке, которая его уже обработала
        /// </summary>
        public new event MouseButtonEventHandler MouseDown
        {
            add { AddHandler(MouseDownEvent, value, true); }
            remove { RemoveHandler(MouseDownEvent, value); }
        }

        public TreeListNode FocusedNode => focused == null ? new TreeListNode() : NodeOf(focused);

        public TreeListViewHitInfo CalcHitInfo(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            if (element == null)
                return new TreeListViewHitInfo();
            if (!rows.Contains((TreeViewItem)element))
                rows.Add((TreeViewItem)element);
            // This stub numbers row handles in the order rows are first hit, not by their visible
            // position as DevExpress does, so GetNodeByRowHandle only accepts handles already
            // returned by CalcHitInfo.
            return new TreeListViewHitInfo { HitTest = TreeListViewHitTest.RowCell, RowHandle = rows.IndexOf((TreeViewItem)element) };
        }

        public TreeListNode GetNodeByRowHandle(int rowHandle) => NodeOf(rows[rowHandle]);

        private static TreeListNode NodeOf(TreeViewItem row)
        {
            TreeViewItem parent = ItemsControlFromItemContainer(row) as TreeViewItem;
            return new TreeListNode { Content = row.DataContext, ParentNode = parent == null ? null : NodeOf(parent) };
        }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListNode
    {
        public object Content { get; internal set; }
        public TreeListNode ParentNode { get; internal set; }
    }
}
