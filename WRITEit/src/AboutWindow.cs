using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The tray menu's About window: the program's name and version. Closing it only hides it,
    /// so the tray can show the same window again.
    /// </summary>
    public class AboutWindow : Window
    {
        public AboutWindow()
        {
            string name = com.evritra.writeanywhere.Constants.Application.Name;
            Title = Resource.Menu_About;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StackPanel panel = new StackPanel() { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock() { Text = name, FontSize = 20 });
            panel.Children.Add(new TextBlock() { Text = SettingsUtil.GetExecutingApplicationVersion().ToString(), Margin = new Thickness(0, 8, 0, 0) });
            // IsDefault and IsCancel are both set so Enter and Esc each raise Click, which hides
            // the window.
            Button ok = new Button() { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Hide();
            panel.Children.Add(ok);
            Content = panel;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A closed WPF window cannot be shown again, so closing is cancelled and the window is
            // only hidden, keeping it reusable.
            e.Cancel = true;
            Hide();
        }
    }
}
