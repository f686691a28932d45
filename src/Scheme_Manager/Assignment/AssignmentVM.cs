/*
 * Reads equipment assignments from extended data on model-space entities and exposes them as a
 * bindable collection. GetAssignments locks the active drawing, opens a transaction and walks
 * every model-space entity. Each group of three strings in the named application's XData becomes
 * one Assignment that carries the host entity's ObjectId. The view model fills Assignments when it
 * is built and again on UpdateAssignments, each time replacing the whole collection so the
 * property-changed event fires and bound views read the new list.
 */
using Scheme_Manager.EquipmentList;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Scheme_Manager.Additional;

namespace Scheme_Manager.Assignment
{
    public class AssignmentVM: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the calling member's name by default; nothing is raised when
        /// no handler is attached.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        private ObservableCollection<Assignment> assignments = new ObservableCollection<Assignment>();

        public ObservableCollection<Assignment> Assignments
        {
            get
            {
                return assignments;
            }
            set
            {
                // Replacing the reference raises no collection events, so this notification is
                // what tells bindings to read the new collection.
                assignments = value;
                OnPropertyChanged("Assignments");
            }
        }
        public AssignmentVM()
        {
            this.Assignments = GetAssignments("GALRIRIOEquipmentAssignment");
        }
        public void UpdateAssignments()
        {
            this.Assignments = GetAssignments("GALRIRIOEquipmentAssignment");
        }
        public static ObservableCollection<Assignment> GetAssignments(string appName)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Bricscad.EditorInput.Editor editor = doc.Editor;
            ObservableCollection<Assignment> collection = new ObservableCollection<Assignment>();
            using (doc.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Teigha.DatabaseServices.BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable;
                    // Model space is opened read-only; entities in paper space or inside block
                    // definitions are not read.
                    Teigha.DatabaseServices.BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[Teigha.DatabaseServices.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTableRecord;
                    foreach (Teigha.DatabaseServices.ObjectId item in acBlkTblRec)
                    {
                        Teigha.DatabaseServices.Entity ent = tr.GetObject(item, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Entity;
                        Teigha.DatabaseServices.ResultBuffer orrb = ent.GetXDataForApplication(appName);
                        // Entities without XData for this application give null and are skipped.
                        if (orrb != null)
                        {
                            var array = orrb.AsArray();
                            // Entry 0 is the application-name group, so data starts at index 1 and
                            // comes in Family, Description, Quantity triples; with 7 entries, 7 /
                            // 3 gives 2 assignments, read from indexes 1-3 and 4-6.
                            int count = array.Length / 3;
                            int i = 1;
                            for (int j = 0; j < count; j++)
                            {
                                Assignment assignment = new Assignment();
                                assignment.Family = array[i].Value.ToString();
                                assignment.Description = array[i + 1].Value.ToString();
                                assignment.Quantity = array[i + 2].Value.ToString();
                                // ID holds the host entity, so one entity with several triples
                                // yields several assignments that share an ID.
                                assignment.ID = item;
                                collection.Add(assignment);
                                i = i + 3;
                            }
                        }
                    }
                    // Commit only closes the transaction; nothing was changed.
                    tr.Commit();
                }
            }
            return collection;
        }
    }
    public class Assignment
    {
        public string Family { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public Teigha.DatabaseServices.ObjectId ID { get; set; }
    }
}
