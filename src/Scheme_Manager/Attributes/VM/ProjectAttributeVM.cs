/*
 * Turns an equipment list into a bindable list of attribute rows holding sysname, manufacturer and
 * model. The constructor and ProjectAttributeVMUpdate both build a brand-new collection through
 * the static GetProjectAttributes and assign it through the ProjectAttributeItems setter. That
 * setter raises PropertyChanged, so bound views rebind to the replacement collection rather than
 * seeing item-by-item changes. Equipment rows with a null or empty Sysname are left out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Scheme_Manager.Attributes.Classes;

namespace Scheme_Manager.Attributes.VM
{
    public class ProjectAttributeVM : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<ProjectAttributeItem> projectAttributeItems = new ObservableCollection<ProjectAttributeItem>();
        /// <summary>
        /// PropertyChanged subscriber
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property
        /// </summary>
        /// <param name="prop"></param>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            // With no subscribers the event is null, so raising it does nothing.
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        public ObservableCollection<ProjectAttributeItem> ProjectAttributeItems
        {
            get
            {
                return projectAttributeItems;
            }
            set
            {
                projectAttributeItems = value;
                // The setter swaps the collection reference, so code holding the old collection
                // keeps stale rows and must read the property again.
                OnPropertyChanged("ProjectAttributeItems");
            }
        }

        public ProjectAttributeVM(List<EquipmentList.EquipmentItems> equipmentList)
        {
            ProjectAttributeItems = GetProjectAttributes(equipmentList);
        }

        /// <summary>
        /// Works the same as the constructor on an existing instance: the rows are rebuilt, not
        /// edited in place.
        /// </summary>
        public void ProjectAttributeVMUpdate(List<EquipmentList.EquipmentItems> equipmentList)        {
            ProjectAttributeItems = GetProjectAttributes(equipmentList);
        }

        /// <summary>
        /// Return Observable collection of all (df baseline) attributes generated from equipment list (to fill attribute source in settings window)
        /// </summary>
        public static ObservableCollection<ProjectAttributeItem> GetProjectAttributes(List<EquipmentList.EquipmentItems> equipmentList)
        {
            ObservableCollection<ProjectAttributeItem> collection = new ObservableCollection<ProjectAttributeItem>();
            // A null list throws here. Order is kept and duplicates are not merged, so two
            // equipment rows with the same sysname give two attribute rows.
            foreach (var item in equipmentList)
            {
                // Only Sysname is checked; Manufacturer and Model are copied as they are, and may
                // be null.
                if (!string.IsNullOrEmpty(item.Sysname))
                {
                    ProjectAttributeItem newitem = new ProjectAttributeItem();
                    newitem.Sysname = item.Sysname;
                    newitem.Manufacturer = item.Manufacturer;
                    newitem.Model = item.Model;
                    collection.Add(newitem);
                }
            }
            return collection;
        }

    }
}
