using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace equipment_assignment
{
    /// <summary>
    /// The equipment catalogue (Settings.AssignmentFile) as grid rows, optionally filtered by
    /// family ("No Filter" = all) and by a piece of the description.
    /// </summary>
    public class EquipmentAssignmentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private ObservableCollection<EquipmentAssignmentClass> equipAssigns = new ObservableCollection<EquipmentAssignmentClass>();

        public ObservableCollection<EquipmentAssignmentClass> EquipAssigns
        {
            get { return equipAssigns; }
            set
            {
                equipAssigns = value;
                OnPropertyChanged("EquipAssigns");
            }
        }

        public EquipmentAssignmentViewModel()
        {
            ViewModelUpdate();
        }

        public void ViewModelUpdate()
        {
            EquipAssigns = new ObservableCollection<EquipmentAssignmentClass>(XML.ReadFromXML(ixsato.Properties.Settings.Default.AssignmentFile));
        }

        /// <summary>
        /// The description is matched case-insensitively; an empty one matches every row.
        /// </summary>
        public void UpdateWithFilter(string family, string description)
        {
            string filter = (description ?? "").Trim().ToLower();
            List<EquipmentAssignmentClass> all = XML.ReadFromXML(ixsato.Properties.Settings.Default.AssignmentFile);
            EquipAssigns = new ObservableCollection<EquipmentAssignmentClass>(all.Where(x =>
                (family == null || family == "No Filter" || x.Family == family)
                && (x.Description ?? "").ToLower().Contains(filter)));
        }
    }
}
