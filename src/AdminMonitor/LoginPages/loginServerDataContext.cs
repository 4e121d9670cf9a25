/*
 * Bindable class with no properties; its constructor does nothing.
 */
using Prism.Mvvm;
using Prism.Mvvm;
using CarabiServerAPI;
using DesktopCore;
using System.Windows;
using System.Windows.Controls;


namespace AdminMonitor
{
    public class LoginServerDataContext : BindableBase
    {
        public LoginServerDataContext()
        {

        }
    }
}
