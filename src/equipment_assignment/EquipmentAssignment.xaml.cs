/*
 * Lets the user attach equipment entries to entities in the active drawing as extended data. The
 * constructor binds a view model to EquipmentDataGrid, fills the family filter, makes sure an
 * SQLite Assignments table exists and loads its rows into AssignmentsDatagrid. Both assign
 * handlers follow the same path: copy the selected rows into a list of EquipmentAssignmentClass,
 * hide the window, lock the document and prompt for a selection. They then write the whole list
 * under "GALRIRIOEquipmentAssignment" to each picked entity except MText and hatches, and show the
 * window again. The search and family handlers only re-filter; the remove handler deletes entries
 * from the XML assignments file.
 */
using ixsato;
using ixsato.Properties;
using raldadex.CAD;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Path = System.IO.Path;
using Application = Bricscad.ApplicationServices.Application;
using System.Windows.Threading;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace equipment_assignment
{
    /// <summary>
    /// Interaction logic for EquipmentAssignment.xaml
    /// </summary>
    public partial class EquipmentAssignment : Window
    {
        /// <summary>
        /// View model behind EquipmentDataGrid; its EquipAssigns feeds the family list, and
        /// UpdateWithFilter and ViewModelUpdate refresh the grid.
        /// </summary>
        EquipmentAssignmentViewModel eavm;
        String _assignmentsFolder = ixsato.Properties.Settings.Default.AssignmentFolder;
        /// <summary>
        /// XML file that RemoveBTN_Click deletes entries from; it is read from the application
        /// settings once, when the window is built.
        /// </summary>
        String _assignmentsFile = ixsato.Properties.Settings.Default.AssignmentFile;
        Document acDoc;
        /// <summary>
        /// Full, unfiltered table contents. SearchTextBox_TextChanged always filters from this list
        /// rather than from what the grid currently shows, so widening a search brings rows back.
        /// </summary>
        private List<Assignment> allAssignments = new List<Assignment>();

        private List<EquipAssignment> allEquipmentAssignments = new List<EquipAssignment>();

        #region Frontend
        /// <summary>
        /// Builds the grid and filters first, then prepares and reads the SQLite table; an
        /// exception from LoadAssignments is not caught here and ends construction.
        /// </summary>
        public EquipmentAssignment()
        {
            InitializeComponent();

            eavm = new EquipmentAssignmentViewModel();
            EquipmentDataGrid.DataContext = eavm;
            string _parametersFolder = "C:\\Users\\Public\\SharedLibrary";
            // Family choices are the distinct families in the view model, with "No Filter" put
            // first; setting SelectedIndex raises SelectionChanged, so UpdateWithFilter already
            // runs once during construction.
            List<string> allFamilies = eavm.EquipAssigns.Select(x => x.Family).Distinct().ToList();
            allFamilies.Insert(0, "No Filter");
            FamilyComboBox.ItemsSource = allFamilies;
            FamilyComboBox.SelectedIndex = 0;
            // CheckIfTableExists must run first: it creates the Assignments table when missing,
            // and the SELECT in LoadAssignments would fail without it.
            CheckIfTableExists(Path.Combine(_parametersFolder,"Parameters.sqlite3"));
            LoadAssignments(Path.Combine(_parametersFolder, "Parameters.sqlite3"));
        }

        /// <summary>
        /// Writes the selected EquipmentDataGrid rows as extended data onto entities the user
        /// picks; with no active document it returns before hiding the window.
        /// </summary>
        private void AssignBTN_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The window is hidden so the user can pick in the drawing; Show at the end brings it
            // back.
            Hide();

            // Rows are copied out before prompting, so the list stays fixed while the window is
            // hidden. Each picked entity receives this whole list, not one row.
            var chosenItems = EquipmentDataGrid.SelectedItems;
            List<EquipmentAssignmentClass> list = new List<EquipmentAssignmentClass>();
            foreach (EquipmentAssignmentClass e1 in chosenItems)
            {
                list.Add(e1);
            }
            bool hatch = false;
            // The lock and transaction are held across the selection prompt and all writes; the
            // transaction is committed even when the prompt is cancelled, in which case nothing
            // was written.
            using (doc.LockDocument()) {
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    var blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var btr = tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    PromptSelectionOptions prmtSelOpt = new PromptSelectionOptions();
                    prmtSelOpt.MessageForAdding = "Choose entities";

                    PromptSelectionResult prmtSelRes = doc.Editor.GetSelection(prmtSelOpt);
                    if (prmtSelRes.Status == PromptStatus.OK)
                    {
                        SelectionSet selSet = prmtSelRes.Value;
                        foreach (SelectedObject id in selSet)
                        {
                            // MText and hatch entities are recognised by class name without
                            // opening them, skipped, and reported once after the loop.
                            if (id.ObjectId.ObjectClass.Name == "AcDbMText" || id.ObjectId.ObjectClass.Name == "AcDbHatch")
                            {
                                hatch = true;
                                continue;
                            }
                            XData xdata = new XData();
                            xdata.SetXData("GALRIRIOEquipmentAssignment", list, id.ObjectId);
                        }
                            
                    }

                    tr.Commit();
                }
            }
            // The message appears only after the lock and transaction have been released.
            if (hatch)
            {
                MessageBox.Show("You selected MText and Hatches. They will not have assignments");
            }
           
            Show();
        }

        private void FamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both filter handlers pass the current family and description text together, so the
            // two filters always apply in combination.
            eavm.UpdateWithFilter((string)FamilyComboBox.SelectedItem, DescriptionSearchTextBox.Text);
        }

        private void DescriptionSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            eavm.UpdateWithFilter((string)FamilyComboBox.SelectedItem, DescriptionSearchTextBox.Text);
        }

        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            GUI.xmlEntityCreator creator = new GUI.xmlEntityCreator();

            creator.ShowDialog();

            // A null DialogResult (window closed without a result) counts as success just like
            // true, so the grid refreshes in both cases.
            if (creator.DialogResult != false)
            {
                eavm.ViewModelUpdate();
            }
        }

        private void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
            // Each selected entry is deleted from the XML file. The view model then reloads and
            // the family list is rebuilt, since a family may have no entries left; the filter
            // resets to "No Filter".
            var chosenItems = EquipmentDataGrid.SelectedItems;

            List<EquipmentAssignmentClass> list = new List<EquipmentAssignmentClass>();
            foreach (EquipmentAssignmentClass e1 in chosenItems)
            {
                XML.RemoveFromXML(_assignmentsFile, e1);
            }
            eavm.ViewModelUpdate();
            List<string> allFamilies = eavm.EquipAssigns.Select(x => x.Family).Distinct().ToList();
            allFamilies.Insert(0, "No Filter");
            FamilyComboBox.ItemsSource = allFamilies;
            FamilyComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Ensures Parameters.sqlite3 holds an Assignments table with Family, Manufacturer, Model
        /// and Description TEXT columns; column findings are only written to the console, and
        /// nothing is altered when they differ.
        /// </summary>
        public void CheckIfTableExists(string path)
        {
            try
            {
                string connectionString = $"Data Source={path};";

                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    // Opening a System.Data.SQLite connection creates the file if it does not
                    // exist, so the steps below can create the table in a new, empty database.
                    conn.Open();

                    // 1. Check if the table "Assignments" exists
                    string checkTableQuery = @"
                SELECT name FROM sqlite_master 
                WHERE type='table' AND name='Assignments';";

                    bool tableExists = false;
                    using (SQLiteCommand checkTableCommand = new SQLiteCommand(checkTableQuery, conn))
                    using (SQLiteDataReader reader = checkTableCommand.ExecuteReader())
                    {
                        // HasRows is true whenever sqlite_master lists a table of that name,
                        // whatever the table contains.
                        tableExists = reader.HasRows;
                    }

                    if (!tableExists)
                    {
                        // 2. If it doesn't exist, create the table
                        string createTableQuery = @"
                    CREATE TABLE Assignments (
                        Family TEXT,
                        Manufacturer TEXT,
                        Model TEXT,
                        Description TEXT
                    );";
                        using (SQLiteCommand createTableCommand = new SQLiteCommand(createTableQuery, conn))
                        {
                            createTableCommand.ExecuteNonQuery();
                        }
                        Console.WriteLine("Table 'Assignments' has been created.");
                    }
                    else
                    {
                        Console.WriteLine("Table 'Assignments' already exists.");
                    }

                    // 3. Check columns and their types
                    string checkColumnsQuery = "PRAGMA table_info(Assignments);";
                    bool hasManufacturerText = false;
                    bool hasModelText = false;
                    bool hasDescriptionText = false;

                    using (SQLiteCommand checkColumnsCommand = new SQLiteCommand(checkColumnsQuery, conn))
                    using (SQLiteDataReader columnReader = checkColumnsCommand.ExecuteReader())
                    {
                        while (columnReader.Read())
                        {
                            // PRAGMA table_info returns a row for each column, where:
                            // [0] = column id, [1] = column name, [2] = column type
                            string colName = columnReader["name"].ToString();
                            // The type is upper-cased so a column declared as "text" also passes.
                            string colType = columnReader["type"].ToString().ToUpper();

                            // Family is not checked; only these three columns decide which message
                            // is logged.
                            if (colName == "Manufacturer" && colType == "TEXT")
                                hasManufacturerText = true;
                            else if (colName == "Model" && colType == "TEXT")
                                hasModelText = true;
                            else if (colName == "Description" && colType == "TEXT")
                                hasDescriptionText = true;
                        }
                    }

                    if (!hasManufacturerText || !hasModelText || !hasDescriptionText)
                    {
                        Console.WriteLine("Some required columns are missing or have wrong types.");
                    }
                    else
                    {
                        Console.WriteLine("All required columns are present.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any database error is shown and swallowed, so the constructor still goes on to
                // LoadAssignments.
                MessageBox.Show(e.Message);
            }
        }

        #endregion
        /// <summary>
        /// One row of the Assignments table.
        /// </summary>
        public class Assignment
        {
            public string Family { get; set; }
            public string Manufacturer { get; set; }
            public string Model { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Reads every row into a list and binds that list to AssignmentsDatagrid; SQL NULLs become
        /// empty strings through ToString on DBNull.
        /// </summary>
        private void LoadAssignments(string path)
        {
            string connectionString = $"Data Source={path};";

            List<Assignment> assignmentsList = new List<Assignment>();

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                string query = "SELECT Family, Manufacturer, Model, Description FROM Assignments;";
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        assignmentsList.Add(new Assignment
                        {
                            Family = reader["Family"].ToString(),
                            Manufacturer = reader["Manufacturer"].ToString(),
                            Model = reader["Model"].ToString(),
                            Description = reader["Description"].ToString()
                        });
                    }
                }
            }

            // allAssignments gets its own copy, so the bound list and the master list are separate
            // objects.
            allAssignments = new List<Assignment>(assignmentsList);

            // Bind to the DataGrid
            AssignmentsDatagrid.ItemsSource = assignmentsList;
        }

        public class EquipAssignment
        {
            public string Family { get; set; }
            public string Description { get; set; }
            public string Quantity { get; set; }
        }

        /// <summary>
        /// Same pick-and-tag flow as AssignBTN_Click, but rows come from the SQLite-backed grid and
        /// are converted first. The catch shows any error and lets Show run, so the hidden window
        /// always returns.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

             
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;
            Hide();

            var chosenItems = AssignmentsDatagrid.SelectedItems;
            List<EquipmentAssignmentClass> list = new List<EquipmentAssignmentClass>();
            foreach (Assignment e1 in chosenItems)
            {
                // Each row becomes one entry with Quantity "1" and a space-joined description:
                // Manufacturer "M1", Model "X200", Description "Pump" gives "M1 X200 Pump". An
                // empty Manufacturer gives " X200 Pump".
                list.Add(new EquipmentAssignmentClass()
                {
                    Family = e1.Family,
                    Quantity = "1",
                    Description = e1.Manufacturer + " " + e1.Model + " " + e1.Description
                });
            }
            bool hatch = false;
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    var blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var btr = tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    PromptSelectionOptions prmtSelOpt = new PromptSelectionOptions();
                    prmtSelOpt.MessageForAdding = "Choose entities";

                    PromptSelectionResult prmtSelRes = doc.Editor.GetSelection(prmtSelOpt);
                    if (prmtSelRes.Status == PromptStatus.OK)
                    {
                        SelectionSet selSet = prmtSelRes.Value;
                        foreach (SelectedObject id in selSet)
                        {
                            if (id.ObjectId.ObjectClass.Name == "AcDbMText" || id.ObjectId.ObjectClass.Name == "AcDbHatch")
                            {
                                hatch = true;
                                continue;
                            }
                            XData xdata = new XData();
                            xdata.SetXData("GALRIRIOEquipmentAssignment", list, id.ObjectId);
                        }

                    }
                    tr.Commit();
                }
            }
            if (hatch)
            {
                MessageBox.Show("You selected MText and Hatches. They will not have assignments");
            }
            }
            catch (Exception f) 
            {
                MessageBox.Show(f.Message);
            }
            Show();
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-insensitive substring match on manufacturer, model and description. An empty or
            // blank box matches every row because Contains("") is true, which restores the full
            // list. Family is not searched.
            string filter = SearchTextBox.Text.Trim().ToLower();
            List<Assignment> filteredAssignments = allAssignments.FindAll(
                a => (a.Manufacturer != null && a.Manufacturer.ToLower().Contains(filter))
                  || (a.Model != null && a.Model.ToLower().Contains(filter))
                  || (a.Description != null && a.Description.ToLower().Contains(filter))
            );
            AssignmentsDatagrid.ItemsSource = filteredAssignments;
        }
    }
    /// <summary>
    /// Payload type handed to XData.SetXData by both assign handlers, and the row type of
    /// EquipmentDataGrid.
    /// </summary>
    public class EquipmentAssignmentClass
    {
        public string Family { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
    }
}
