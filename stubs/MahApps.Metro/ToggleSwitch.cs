// Stand-in (MahApps.Metro): a switch with a header. It is a WPF ToggleButton that shows its
// Header as content and raises IsCheckedChanged whenever it is checked or unchecked (by a click or by code).
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(ToggleSwitch),
            new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).Content = e.NewValue));

        /// <summary>The text shown with the switch.</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>Raised after IsChecked changed.</summary>
        public event EventHandler IsCheckedChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
