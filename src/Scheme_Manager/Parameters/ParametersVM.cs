using Scheme_Manager.Attributes.GUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Scheme_Manager.Parameters.VM
{
    /// <summary>
    /// One row per model of the equipment list, for the library's parameters (Parameters.sqlite3).
    /// </summary>
    public class ParameterItem
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
    }

    public class ParametersVM : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<ParameterItem> parametersItems = new ObservableCollection<ParameterItem>();
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        public ObservableCollection<ParameterItem> ParametersItems
        {
            get { return parametersItems; }
            set { parametersItems = value; OnPropertyChanged("ParametersItems"); }
        }

        public ParametersVM(List<EquipmentList.EquipmentItems> equipmentList)
        {
            ParametersItems = new ObservableCollection<ParameterItem>(equipmentList
                .Where(x => !string.IsNullOrEmpty(x.Model))
                .GroupBy(x => x.Manufacturer + " " + x.Model)
                .Select(g => new ParameterItem { Manufacturer = g.First().Manufacturer, Model = g.First().Model }));
        }
    }
}

namespace Scheme_Manager.Parameters.Static
{
    public static class ParametersMethods
    {
        /// <summary>
        /// One Value row per parameter of the library for the model selected in the grid, as
        /// ProjectAttributesMethods.DrawOnCanvas does for a device.
        /// </summary>
        public static void DrawParametersOnCanvas(Canvas MainCanvas, Label ManufacturerLabel, string folder, DataGrid ParametersDataGrid)
        {
            MainCanvas.Children.Clear();
            MainCanvas.Height = 450;
            VM.ParameterItem item = ParametersDataGrid.SelectedItem as VM.ParameterItem;
            string file = folder + @"\Parameters.sqlite3";
            if (item == null || !File.Exists(file)) return;
            ManufacturerLabel.Content = item.Manufacturer + " " + item.Model;

            List<EquipmentList.Parameter> values = SoftDatabase.ReturnParameters("Data Source=" + file, "SELECT * FROM Devices")
                .Where(x => x.Manufacturer == item.Manufacturer && x.Model == item.Model).ToList();
            List<string> parameters = SoftDatabase.ReturnList("Data Source=" + file, "SELECT * FROM Parameters", "parameter");
            for (int j = 0; j < parameters.Count; j++)
            {
                Value a = new Value(parameters[j], values.FirstOrDefault(x => x.ParameterForeign == parameters[j])?.Value ?? "0");
                MainCanvas.Children.Add(a);
                Canvas.SetLeft(a, 20);
                Canvas.SetTop(a, j * 30);
            }
            if (parameters.Count * 30 + 30 > MainCanvas.Height) MainCanvas.Height = parameters.Count * 30 + 30;
        }
    }
}
