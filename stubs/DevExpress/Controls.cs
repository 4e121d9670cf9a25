// Стенд-ин DevExpress WPF (реестр его не раздаёт): HamburgerMenu, DXTabControl и TextEdit на элементах WPF,
// только то, что использует AdminMonitor.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/windowsui", "DevExpress.Xpf.WindowsUI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.WindowsUI
{
    /// <summary>
    /// Меню: кнопки навигации столбцом слева, содержимое (Content) справа
    /// </summary>
    [ContentProperty("Items")]
    public class HamburgerMenu : DockPanel
    {
        private readonly StackPanel buttons = new StackPanel { MinWidth = 180, Margin = new Thickness(4) };
        private readonly ContentPresenter content = new ContentPresenter();

        public HamburgerMenu()
        {
            SetDock(buttons, Dock.Left);
            Children.Add(buttons);
            Children.Add(content);
        }

        public UIElementCollection Items => buttons.Children;

        public object Content
        {
            get { return content.Content; }
            set { content.Content = value; }
        }
    }

    /// <summary>
    /// Кнопка навигации; выбранная выделена, выбор одной снимает выбор с остальных
    /// </summary>
    public class HamburgerMenuNavigationButton : Button
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(HamburgerMenuNavigationButton),
            new PropertyMetadata(false, (d, e) => ((HamburgerMenuNavigationButton)d).SelectedChanged((bool)e.NewValue)));

        public HamburgerMenuNavigationButton()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Padding = new Thickness(8, 4, 8, 4);
            Margin = new Thickness(0, 0, 0, 2);
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        protected override void OnClick()
        {
            IsSelected = true;
            base.OnClick();
        }

        private void SelectedChanged(bool selected)
        {
            FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
            if (selected && Parent is Panel panel)
                foreach (HamburgerMenuNavigationButton other in panel.Children.OfType<HamburgerMenuNavigationButton>().Where(b => b != this))
                    other.IsSelected = false;
        }
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Вкладки по ItemsSource: ItemHeaderTemplate - заголовок вкладки, ItemTemplate - её содержимое
    /// </summary>
    public class DXTabControl : TabControl
    {
        public DataTemplate ItemHeaderTemplate { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TabItem tab = (TabItem)element;
            tab.HeaderTemplate = ItemHeaderTemplate;
            tab.ContentTemplate = ItemTemplate;
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Поле ввода, текст которого - EditValue
    /// </summary>
    public class TextEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEdit)d).Text = e.NewValue?.ToString() ?? ""));

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (EditValue?.ToString() != Text)
                SetCurrentValue(EditValueProperty, Text);
        }
    }
}
