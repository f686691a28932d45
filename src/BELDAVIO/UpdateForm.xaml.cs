/*
 * Shows a window that announces a new version, with a button that closes it and a hyperlink that
 * opens outside the window.
 */
using Bricscad.ApplicationServices;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BELDAVIO
{
    /// <summary>
    /// Interaction logic for UpdateForm.xaml
    /// </summary>
    public partial class UpdateForm : Window
    {
        public UpdateForm()
        {
            InitializeComponent();
        }

        public UpdateForm(string versionNumber)
        {
            InitializeComponent();
            VersionLabel.Content = "New version " + versionNumber;
        }

        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Shell execution passes the URI to the system's default handler. Setting Handled
            // stops the Hyperlink from also trying to navigate inside the window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
