// Стенд-ин MaterialDesignThemes (реестр его не раздаёт): Card, HintAssist.Hint и PopupBox на элементах WPF,
// только то, что использует AdminMonitor.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Карточка: содержимое с отступом на белом фоне с тенью
    /// </summary>
    public class Card : Border
    {
        public Card()
        {
            Background = Brushes.White;
            CornerRadius = new CornerRadius(4);
            Effect = new DropShadowEffect { BlurRadius = 12, Opacity = 0.4, ShadowDepth = 2 };
        }
    }

    /// <summary>
    /// Подсказка в пустом поле ввода
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, HintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        private static void HintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox box)
                return;
            box.TextChanged -= ShowHint;
            box.TextChanged += ShowHint;
            ShowHint(box, null);
        }

        private static void ShowHint(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            TextBlock hint = new TextBlock { Text = GetHint(box)?.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
            // The stub draws the hint as the TextBox background, which replaces any Background set
            // on the box and turns white once text is entered. MaterialDesign shows the hint as a
            // separate element and leaves the background alone.
            box.Background = box.Text.Length > 0 ? Brushes.White
                : new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
        }
    }

    /// <summary>
    /// Кнопка-переключатель, открывающая своё содержимое во всплывающем окне
    /// </summary>
    [ContentProperty("PopupContent")]
    public class PopupBox : ToggleButton
    {
        private readonly Popup popup = new Popup { StaysOpen = true };

        public PopupBox()
        {
            Content = "⋮";
            popup.PlacementTarget = this;
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = this, Mode = BindingMode.TwoWay });
        }

        public object PopupContent
        {
            get { return (popup.Child as Border)?.Child; }
            set { popup.Child = new Border { Child = (UIElement)value, Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) }; }
        }

        public bool StaysOpen
        {
            get { return popup.StaysOpen; }
            set { popup.StaysOpen = value; }
        }
    }
}
