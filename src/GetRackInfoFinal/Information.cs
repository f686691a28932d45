using System.Windows;
using System.Windows.Controls;

namespace GetRackInfoFinal
{
    /// <summary>
    /// A message dialog: the text and an OK button that closes it.
    /// </summary>
    public class Information : Window
    {
        public Information(string message)
        {
            Title = "Information";
            // Sizing to the content lets the window grow with the message text, since no fixed
            // size is set.
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            // IsDefault and IsCancel are both set, so both Enter and Escape press this button and
            // close the dialog.
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(10), IsDefault = true, IsCancel = true };
            ok.Click += (s, e) => Close();
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(20, 20, 20, 0) });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
