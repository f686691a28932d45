/*
 * Dialog that lists trace names and returns the chosen ones as a single comma-joined string
 * through GetRouteTitle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Scheme_Manager.GUI
{
    /// <summary>
    /// Interaction logic for SelectCableTrace.xaml
    /// </summary>
    public partial class SelectCableTrace
    {
        private string _routeName;


        public SelectCableTrace(List<string> traces)
        {
            InitializeComponent();
            CableRoutesListBox.ItemsSource = traces;
        }
        
        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            var l = new List<string>();
            foreach (string t in CableRoutesListBox.SelectedItems)
            {
                l.Add(t);
            }
            // With nothing selected, this gives an empty string, and the dialog still reports
            // success.
            _routeName = string.Join(",", l);
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// DialogResult is not set here, and _routeName stays null.
        /// </summary>
        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        public string GetRouteTitle()
        {
            return _routeName;
        }

    }
    
}
