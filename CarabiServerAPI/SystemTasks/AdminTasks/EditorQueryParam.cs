/*
 * Holds one query parameter edited in the catalog editor and tells WPF bindings about each change.
 * Every setter stores the value and then raises PropertyChanged with that property's name, even
 * when the new value equals the old one. AdminSetQuery sends only ParamName, ParamType and
 * ParamDir to the server, so ParamValue stays on the client.
 */
using System.ComponentModel;

namespace CarabiServerAPI.SystemTasks.AdminTasks
{
    /// <summary>
    /// Параметр запроса в редакторе каталога: имя, тип, направление (in, out, inout) и значение для запуска
    /// </summary>
    public class EditorQueryParam : INotifyPropertyChanged
    {
        private string _paramName;
        private string _paramType;
        private string _paramDir;
        private string _paramValue;

        /// <summary>
        /// ParamValue starts as null, and the constructor raises no PropertyChanged events.
        /// </summary>
        public EditorQueryParam(string name, string type, string dir)
        {
            _paramName = name;
            _paramType = type;
            _paramDir = dir;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ParamName
        {
            get { return _paramName; }
            set { _paramName = value; RaisePropertyChanged("ParamName"); }
        }

        public string ParamType
        {
            get { return _paramType; }
            set { _paramType = value; RaisePropertyChanged("ParamType"); }
        }

        public string ParamDir
        {
            get { return _paramDir; }
            set { _paramDir = value; RaisePropertyChanged("ParamDir"); }
        }

        public string ParamValue
        {
            get { return _paramValue; }
            set { _paramValue = value; RaisePropertyChanged("ParamValue"); }
        }

        private void RaisePropertyChanged(string name)
        {
            // Nothing is raised while no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
