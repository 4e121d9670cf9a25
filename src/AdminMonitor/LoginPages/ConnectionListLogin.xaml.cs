/*
 * View model for the login page's connection picker. At construction it copies the configured
 * connections into an observable list once. It writes each change of the selected connection into
 * the shared configuration, so the chosen server is what the login code later reads back as
 * active. Login holds the typed user name for binding.
 */
using Prism.Mvvm;
using DesktopCore.Config;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CarabiServerAPI;

namespace AdminMonitor
{
    public class ConnectionListLoginViewModel : BindableBase
    {
        public ConnectionListLoginViewModel()
        {
            // This is a snapshot: connections added to the configuration afterwards appear only in
            // a newly built instance of this view model.
            ConnectionListItems = new ObservableCollection<ServerConnection>(DesktopCore.CoreService.aConfig.GetConnectionList());
            var c = DesktopCore.CoreService.aConfig.GetActive();
            if (c != null)
            {
                // Assigning through the property setter means SetActive is called again with the
                // connection that is already active.
                CurrentConnection = c;
            }
            RaisePropertyChanged("ConnectionListItems");
        }
        private int _valueIndex;

        public ObservableCollection<ServerConnection> ConnectionListItems { get; set; }

        public int ValueIndex
        {
            get { return _valueIndex; }
            set
            {

                if (_valueIndex == value)
                    return;
                _valueIndex = value;

                RaisePropertyChanged("ValueIndex");
            }
        }

        private ServerConnection _currentConnection;

        public ServerConnection CurrentConnection
        {
            get { return _currentConnection; }
            set
            {
                if (_currentConnection == value)
                    return;
                _currentConnection = value;
                // Each change is written to the configuration at once, so the selection becomes
                // active immediately. LoginServer.LoginServ reads the address back with GetActive,
                // not from this object.
                DesktopCore.CoreService.aConfig.SetActive(CurrentConnection);
                RaisePropertyChanged("CurrentConnection");
            }
        }

        private string _login;

        public string Login
        {
            get { return _login; }
            set
            {
                if (_login == value)
                    return;
                _login = value;

                RaisePropertyChanged("Login");
            }
        }

    }

}
