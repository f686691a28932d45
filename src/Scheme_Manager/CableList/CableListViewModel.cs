/*
 * Holds the cable rows for data binding. The constructor and CableListUpdate both replace the
 * whole collection with a fresh one from CableListModel.SetSourceToCableList. The setter raises
 * PropertyChanged under the name "CableListsItems", which bindings must use.
 */
using System.Collections.ObjectModel;

namespace Scheme_Manager.CableList
{
    public class CableListViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<CableListItem> cableListItems = new ObservableCollection<CableListItem>();
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop)); }
        public ObservableCollection<CableListItem> CableListsItems
        {
            get
            {
                return cableListItems;
            }
            set
            {
                cableListItems = value;
                OnPropertyChanged("CableListsItems");
            }
        }
        public CableListViewModel()
        {
            CableListsItems = CableListModel.SetSourceToCableList();
        }
        /// <summary>
        /// Replaces the collection reference, so anyone holding the old collection does not see the
        /// new rows.
        /// </summary>
        public void CableListUpdate()
        {
            CableListsItems = CableListModel.SetSourceToCableList();
        }
    }
}
