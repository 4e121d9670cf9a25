/*
 * Connection-management screen. ConnectionList loads the configured connections into a local
 * observable list and shows them through a collection view. It applies every add, edit and delete
 * both to the shared configuration and to that list at the same index, which keeps the two in
 * step. Adding and editing share one overlay form: EditConnection blurs and disables the main
 * controls and shows the form, and EditCancel undoes that. The isEdit flag and editIDX tell the
 * apply button whether to replace an entry or append one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Prism.Mvvm;
using DesktopCore.Config;
using System.Collections.ObjectModel;

namespace AdminMonitor
{
    /// <summary>
    /// Holds one hard-coded connection in a private list exposed through a read-only wrapper.
    /// Consumers can observe the entry but cannot add or remove entries.
    /// </summary>
    internal class ConnectionListViewModel : BindableBase
    {
        public ConnectionListViewModel()
        {
            _connectionListItems.Add(new ServerConnection("Боевой сервер", "http://server-api.example"));
            ConnectionListItems = new ReadOnlyObservableCollection<ServerConnection>(_connectionListItems);
            RaisePropertyChanged("ConnectionListItems");
        }

        public readonly ReadOnlyObservableCollection<ServerConnection> ConnectionListItems;
        private readonly ObservableCollection<ServerConnection> _connectionListItems = new ObservableCollection<ServerConnection>();

    }

    /// <summary>
    /// Логика взаимодействия для ServerConnectionsList.xaml
    /// </summary>
    public partial class ServerConnectionsList : UserControl
    {
        public ServerConnectionsList()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Логика взаимодействия для ConnectionList.xaml
    /// </summary>
    public partial class ConnectionList : Page
    {
        public delegate void AddConnectionCont();
        public event AddConnectionCont OnAddConnection;
        public delegate void BackToLoginCont();
        public event BackToLoginCont OnBackToLogin;


        public System.ComponentModel.ICollectionView ConnectionListItems
        {
            get { return this.queryCollection.View; }
        }

        private ObservableCollection<ServerConnection> _connectionListItems = new ObservableCollection<ServerConnection>();
        System.Windows.Data.CollectionViewSource queryCollection = new System.Windows.Data.CollectionViewSource();

        /// <summary>
        /// Position of the entry being edited, in both the local list and the configuration. A
        /// value of -1 means no entry, and the index is only used while isEdit is true.
        /// </summary>
        private int editIDX = -1;
        public ConnectionList()
        {
            InitializeComponent();
            _connectionListItems = new ObservableCollection<ServerConnection>(DesktopCore.CoreService.aConfig.GetConnectionList());
            queryCollection.Source = _connectionListItems;
            this.lvConnectionList.ItemsSource = ConnectionListItems;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btAddConnection_Click(object sender, RoutedEventArgs e)
        {
            AliasNameBox.Text = "";
            HostNameTextBox.Text = "";
            SetConnectionTitle.Text = "Добавить соединение";
            EditConnection();
        }

        private void btBackToLogin_Click(object sender, RoutedEventArgs e)
        {
            // Clears edit mode so that a later add is not taken for an edit of an old index.
            isEdit = false;
            OnBackToLogin?.Invoke();
        }

        private void DeleteConnection_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button sits inside an item template. Walking up the visual tree from it
            // to the enclosing ListBoxItem (ListViewItem derives from it) shows which row was
            // clicked. A click outside any row does nothing.
            DependencyObject container = ((DependencyObject)e.OriginalSource);
            while (container != null && !(container is ListBoxItem))
            {
                container = VisualTreeHelper.GetParent(container);
            }
            if (container == null) return;
            // The view's index serves both the configuration and the list, and they line up while
            // the view is neither sorted nor filtered. For example, deleting the second of three
            // entries removes index 1 from each.
            int idx = this.lvConnectionList.ItemContainerGenerator.IndexFromContainer(container);

            DesktopCore.CoreService.aConfig.Remove(idx);
            _connectionListItems.RemoveAt(idx);

        }

        private void EditConnection_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject container = ((DependencyObject)e.OriginalSource);
            while (container != null && !(container is ListBoxItem))
            {
                container = VisualTreeHelper.GetParent(container);
            }
            if (container == null) return;
            // IndexFromContainer returns -1 for a container this list does not own, and the check
            // below then does nothing.
            editIDX = this.lvConnectionList.ItemContainerGenerator.IndexFromContainer(container);
            var selected = (ServerConnection)this.lvConnectionList.ItemContainerGenerator.ItemFromContainer(container);

            if (editIDX > -1)
            {
                // Set before the form opens, so the apply button replaces the entry at editIDX
                // instead of appending.
                isEdit = true;
                AliasNameBox.Text = selected.ConnectionName;
                HostNameTextBox.Text = selected.ConnectionAddress;
                SetConnectionTitle.Text = "Редактировать соединение";
                EditConnection();
            }
        }

        private void EditCancel()
        {
            MainControls.Effect = null;
            MainControls.IsEnabled = true;
            SetConnection.Visibility = Visibility.Hidden;
        }

        private void EditConnection()
        {
            // A blur radius of 15 obscures the list behind the overlay. Disabling MainControls
            // keeps its buttons from being used while the form is open.
            System.Windows.Media.Effects.BlurEffect objBlur = new System.Windows.Media.Effects.BlurEffect();
            objBlur.Radius = 15;
            MainControls.Effect = objBlur;
            MainControls.IsEnabled = false;
            SetConnection.Visibility = Visibility.Visible;
        }

        private void btCancelconnection_Click(object sender, RoutedEventArgs e)
        {
            EditCancel();
            this.isEdit = false;
        }

        bool isEdit = false;
        private void btApplyConnection_Click(object sender, RoutedEventArgs e)
        {
            // A new object replaces the old one rather than changing it, so the observable list
            // raises a replace notification and the row is redrawn.
            ServerConnection newClient = new ServerConnection(AliasNameBox.Text, HostNameTextBox.Text);
            if (isEdit)
            {
                // The local list and the configuration are both updated at the index captured when
                // the form was opened.
                _connectionListItems[editIDX] = newClient;
                DesktopCore.CoreService.aConfig.Edit(editIDX, newClient);
                editIDX = -1;
            }
            else
            {
                DesktopCore.CoreService.aConfig.Add(newClient);
                _connectionListItems.Add(newClient);
            }

            // Clearing the boxes and the flag here leaves the form ready for a fresh add the next
            // time it opens.
            AliasNameBox.Text = "";
            HostNameTextBox.Text = "";
            this.isEdit = false;
            EditCancel();

        }
    }
}
