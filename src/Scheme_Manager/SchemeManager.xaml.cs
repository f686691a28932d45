/*
 * Builds the scheme manager window for the active BricsCAD drawing and assembles its equipment
 * list. The constructor takes the active document, restores saved settings into the text boxes and
 * SharedData, and binds a view model to each data grid. SetSourceToDataGrid rebuilds the shared
 * source list in a fixed order: it removes duplicate rows from origin and sorts them, places soft
 * and then hard options after their parent device, and appends the grouped assignment rows. Last,
 * it fills in device descriptions and numbers every row. Descriptions come from database files
 * named after each manufacturer and are kept in two in-memory caches. Assignment rows are read
 * from Parameters.sqlite3, and its Assignments table is created first if it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.SQLite;
using ixsato.SHARED;
using ixsato.Containers;
using Scheme_Manager.EquipmentList;
using Scheme_Manager.Attributes.Classes;
using Scheme_Manager.Attributes.VM;
using Scheme_Manager.Parameters.VM;
using Scheme_Manager.CableList;
using Scheme_Manager.Assignment;
using Scheme_Manager.Notes;
using Scheme_Manager.Floorplans;
using Scheme_Manager.Symbol;
using Application = Bricscad.ApplicationServices.Application;
using Document = Bricscad.ApplicationServices.Document;
using Database = Teigha.DatabaseServices.Database;

namespace Scheme_Manager
{
    public partial class SchemeManager : Window
    {
        private double blockWidthConstant = 22;
        /// <summary>
        /// These fields are static, so a value set through one SchemeManager instance is seen by
        /// every other instance.
        /// </summary>
        private static string _type;
        private static string _number;
        private static string _sysname;
        private static string _fullModel;
        private static string _description;
        private static string _quantity;
        private static string _power;
        private static string _location;
        private static string _ip;
        private static string _rackName;
        private static string _rackSize;
        private static string _depthOfRack;
        private static string _patchType;
        private static string _patchName;
        private static string _depthOfPanel;
        private static string _heightOfPanel;
        private static string _widthOfPanel;
        private static string _termName;
        private static string _termDescr;
        private static string _patchQuantity;
        private static string _commandName;
        private List<Scheme_Manager.EquipmentList.EquipmentAssignmentClass> _assignments = new List<Scheme_Manager.EquipmentList.EquipmentAssignmentClass>();
        /// <summary>
        /// Static as well, so the document and database stay set from the last constructor that
        /// found an active document, even after that window is gone.
        /// </summary>
        private static Document acDoc;
        private static Database acCurDb;
        /// <summary>
        /// Cache for device descriptions, checked by an exact, case-sensitive match on Manufacturer
        /// and Model before any database query; an entry is added for each successful lookup.
        /// </summary>
        private List<DeviceCache> devicesCache = new List<DeviceCache>();
        /// <summary>
        /// Cache for option descriptions keyed by Manufacturer, Model and OptName only, so a hard
        /// option and a soft option with the same name share one cached description.
        /// </summary>
        private List<OptionCache> optionsCache = new List<OptionCache>();
        private CableListViewModel clvm;
        private AssignmentVM asvm;
        private NotesViewModel nvm;
        private CableTraceViewModel ctvm;
        private CableRouteViewModel crvm;
        private SmSymbolViewModel svm;
        private ProjectAttributeVM pavm;
        private ParametersVM pvm;

        private List<CheckFrame> CheckFrameList = new List<CheckFrame>();
        private Dictionary<string, List<GalririoContainer>> properties =
            new Dictionary<string, List<GalririoContainer>>();
        private Dictionary<string, List<GalririoContainer>> cableProperties =
            new Dictionary<string, List<GalririoContainer>>();
        private double defaultPanelValue = 14;

        public SchemeManager()
        {
            InitializeComponent();
            // This handler is attached before the early return on a missing document. It passes
            // the static acCurDb as it stands when the window becomes visible, which may have been
            // set by an earlier instance.
            IsVisibleChanged += (s, e) => { if (IsVisible) SubscribeToDoc(acCurDb); };
            
            acDoc = Application.DocumentManager.MdiActiveDocument;
            // With no active document the constructor stops here, so none of the view models below
            // are created and no grid gets a DataContext.
            if (acDoc == null)
                return;
            
            acCurDb = acDoc.Database;
            Autofocus_EQ.IsChecked = false;
            
            clvm = new Scheme_Manager.CableList.CableListViewModel();
            CableList_Datagrid.DataContext = clvm;

            asvm = new Scheme_Manager.Assignment.AssignmentVM();
            Assignment_Datagrid.DataContext = asvm;

            // The text box shows twice the stored block width, while SharedData.Length gets the
            // raw value; a stored 11 shows as 22.
            BlockWidthTextBox.Text = (ixsato.Properties.Settings.Default.BlockWidth*2).ToString();
            SharedData.Length = ixsato.Properties.Settings.Default.BlockWidth;
            SpaceHeightTextBox.Text = ixsato.Properties.Settings.Default.SpaceHeight.ToString();
            SharedData.Height = ixsato.Properties.Settings.Default.SpaceHeight;
            
            SharedData.AddFLSpace = ixsato.Properties.Settings.Default.AddFirstLastSpace;
            AddFirstLastSpaceCheckBox.IsChecked = SharedData.AddFLSpace;
            
            PatchPanelTextBox.Text = ixsato.Properties.Settings.Default.PatchPanelWidth.ToString();
            TerminationPanelTextBox.Text = ixsato.Properties.Settings.Default.TerminationPanelWidth.ToString();

            CableLeftOffsetTextBox.Text = ixsato.Properties.Settings.Default.LeftSideLabel.ToString();
            CableRightOffsetTextBox.Text = ixsato.Properties.Settings.Default.RightSideLabel.ToString();
            
            // The saved path is shown only if it is non-empty and the file still exists; otherwise
            // the text block keeps its default text.
            if (!string.IsNullOrEmpty(ixsato.Properties.Settings.Default.ProjectAttributesPath) &&
                System.IO.File.Exists(ixsato.Properties.Settings.Default.ProjectAttributesPath))
            {
                PathToProjectAttributesTextBlock.Text = ixsato.Properties.Settings.Default.ProjectAttributesPath;
            }

            UseSelectedProjectAttributes.IsChecked = ixsato.Properties.Settings.Default.UseAnotherProjectAttribute;
            // Because the text block was filled only when the file exists, the label shows only
            // when the option is on and the saved file is present.
            if (ixsato.Properties.Settings.Default.UseAnotherProjectAttribute &&
                !string.IsNullOrEmpty(PathToProjectAttributesTextBlock.Text) && 
                System.IO.File.Exists(PathToProjectAttributesTextBlock.Text))
            {
                ProjectAttributesFilePathLabel.Visibility = Visibility.Visible;
                ProjectAttributesFilePathLabel.Content = "You are working with " + ixsato.Properties.Settings.Default.ProjectAttributesPath;
            }
            else
            {
                ProjectAttributesFilePathLabel.Visibility = Visibility.Hidden;
            }
            
            // Copies the floor_plans setting into a plain List<string>, which is handed to both
            // the trace and the route view models.
            var floors = new List<string>();
            foreach (var floor in ixsato.Properties.Settings.Default.floor_plans)
            {
                floors.Add(floor);
            }
            ctvm = new CableTraceViewModel(floors);
            CableTracesDataGrid.DataContext = ctvm;

            crvm = new CableRouteViewModel(floors);
            ConduitsDataGrid.DataContext = crvm;
            
            // The notes view model gets source before ScanAgain(false) runs, but its grid is bound
            // only after the scan. The symbol, project-attribute and parameter view models are
            // created after the scan and get source as it is then.
            nvm = new NotesViewModel(source);
            ScanAgain(false);
            NotesDatagrid.DataContext = nvm;

            svm = new SmSymbolViewModel(source, floors);
            SymbolDatagrid.DataContext = svm;
            // Runs after the symbol grid is bound, so it works on the view model that is already
            // in place.
            CheckSymbols();
            pavm = new ProjectAttributeVM(source);
            ProjectAttributesDataGrid.DataContext = pavm;
            pvm = new ParametersVM(source);
            ParametersDataGrid.DataContext = pvm;
        }

        /// <summary>
        /// Sums the power of the given rows and writes the total as "N Watt". The last two
        /// characters of each Power string are cut off before GetDouble parses it; "120 W" becomes
        /// "120", which adds 120. Strings shorter than two characters are skipped. Any exception,
        /// including a list element that is not an EquipmentItems, leaves the text block unchanged.
        /// </summary>
        private void GetAllPower(System.Collections.IList itemlist)
        {
            try
            {
                var Sum = 0.0;
                foreach (Scheme_Manager.EquipmentList.EquipmentItems s in itemlist)
                {
                    if (s.Power.Length > 1)
                    {
                        // GetDouble is called with a fallback of 0 for text that does not parse.
                        Sum += Convert.ToDouble(GetDouble(s.Power.Substring(0, s.Power.Length - 2), 0));
                    }
                }
                PowerTextBlock.Text = Convert.ToString(Sum) + " Watt";
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Returns a device's description, first from devicesCache and otherwise from the
        /// manufacturer's database file. A missing file or any exception returns the placeholder
        /// "Description" without caching it, so the next call tries again. A successful query is
        /// cached even if the comment it returns is empty.
        /// </summary>
        private string GetDescriptions(string Manufacturer, string Model)
        {
            try
            {
                var equip = devicesCache.Where(x => x.Manufacturer == Manufacturer && x.Model == Model);
                if (equip.Count() > 0)
                {
                    return equip.ElementAt(0).Description;
                }
                else
                {
                    if (!System.IO.File.Exists(_Address_Of_Bases + "\\" + Manufacturer + ".xml"))
                    {
                        return "Description";
                    }
                    DeviceCache tmp = new DeviceCache();
                    tmp.Manufacturer = Manufacturer;
                    tmp.Model = Model;
                    // Single quotes are doubled so the names fit inside SQL string literals.
                    // upper() on both sides makes the database match case-insensitive, while the
                    // cache check above is case-sensitive.
                    string comment = SoftDatabase.GetDescription($"Data Source={_Address_Of_Bases + "\\" + Manufacturer}.xml;Version=3", $"SELECT Comment FROM Full_Table WHERE upper(Manufacturer) = '{Manufacturer.ToUpper().Replace("'", "''")}' AND upper(Model) = '{Model.ToUpper().Replace("'", "''")}'");
                    tmp.Description = comment;
                    devicesCache.Add(tmp);
                    return comment;
                }
            }
            catch (Exception Ex)
            {
                return "Description";
            }
        }
        
        /// <summary>
        /// Option form of the description lookup. It works like the device form, but it keys the
        /// cache on OptName as well and chooses the table by OptionType.
        /// </summary>
        private string GetDescriptions(string Manufacturer, string Model, string OptionName, string OptionType)
        {
            try
            {
                var equip = optionsCache.Where(x => x.Manufacturer == Manufacturer && x.Model == Model && x.OptName == OptionName);
                if (equip.Count() > 0)
                {
                    return equip.ElementAt(0).Description;
                }
                else
                {
                    if (!System.IO.File.Exists(_Address_Of_Bases + "\\" + Manufacturer + ".xml"))
                    {
                        return "Description";
                    }
                    OptionCache tmp = new OptionCache();
                    tmp.Manufacturer = Manufacturer;
                    tmp.Model = Model;
                    tmp.OptName = OptionName;
                    string comment = "";
                    // "Hard Option" queries Options_Hard; every other type string queries Options.
                    if (OptionType == "Hard Option")
                    {
                        // The file was already checked above. If this check fails, the throw is
                        // caught below and the placeholder is returned.
                        if (!System.IO.File.Exists(_Address_Of_Bases + "\\" + Manufacturer + ".xml"))
                            throw new Exception();
                        comment = SoftDatabase.GetDescription($"Data Source={_Address_Of_Bases + "\\" + Manufacturer}.xml;Version=3", $"SELECT Comment FROM Options_Hard WHERE upper(Manufacturer) = '{Manufacturer.ToUpper().Replace("'", "''")}' AND upper(Model) = '{Model.ToUpper().Replace("'", "''")}' AND upper(OptName) = '{OptionName.ToUpper().Replace("'", "''")}'");
                    }
                    else
                    {
                        if (!System.IO.File.Exists(_Address_Of_Bases + "\\" + Manufacturer + ".xml"))
                            throw new Exception();
                        comment = SoftDatabase.GetDescription($"Data Source={_Address_Of_Bases + "\\" + Manufacturer}.xml;Version=3", $"SELECT Comment FROM Options WHERE upper(Manufacturer) = '{Manufacturer.ToUpper().Replace("'", "''")}' AND upper(Model) = '{Model.ToUpper().Replace("'", "''")}' AND upper(OptName) = '{OptionName.ToUpper().Replace("'", "''")}'");
                    }
                    tmp.Description = comment;
                    optionsCache.Add(tmp);
                    return comment;
                }
            }
            catch (Exception Ex)
            {
                return "Description";
            }
        }
        
        /// <summary>
        /// The steps must run in this order. Options need their parent rows already sorted in
        /// place, assignments are added after the options, and numbering has to see the final
        /// order.
        /// </summary>
        private void SetSourceToDataGrid()
        {
            // Clear empties the current list object in place before the field is pointed at the
            // new, sorted list.
            source.Clear();
            var distinctTeams = origin.Distinct();
            source = distinctTeams.OrderBy(x => x.Type).ThenBy(x => x.Sysname).ToList();
            // Soft options go in first and hard options second. Each one is inserted directly
            // after its parent, so the hard options end up between the parent and its soft
            // options.
            InsertOptions(_softOptions, "Soft Option");
            InsertOptions(_hardOptions, "Hard Option");
            InsertAssignments(AssignmentApp);
            int number = 0;
            int ignoredNumber = 0;
            foreach (var x in source)
            {
                // Only Device rows get their Description replaced here; option and assignment rows
                // keep the description they were built with.
                if (x.Type == "Device")
                    x.Description = GetDescriptions(x.Manufacturer, x.Model);
                // An option row with an empty Sysname takes the parent's number plus a sub-index.
                // Device A gives 0001.0, its two options give 0001.1 and 0001.2, and the next
                // device gives 0002.0. Assignment rows also have an empty Sysname, but their Type
                // is a family name, so each gets a new main number.
                if (x.Sysname.Equals("") && (x.Type.Equals("Hard Option") || x.Type.Equals("Soft Option")))
                {
                    ignoredNumber += 1;
                }
                else
                {
                    number += 1;
                    ignoredNumber = 0;
                }
                // D4 pads to four digits; values above 9999 simply print more digits.
                x.Number = string.Format($"{number.ToString("D4")}.{ignoredNumber.ToString()}");
            }
        }
        
        /// <summary>
        /// Besides returning the Sysname of each distinct, sorted item, this replaces the shared
        /// source field as a side effect. The returned list can hold empty strings.
        /// </summary>
        public List<string> GetEquipmentItems(Document doc, Database db)
        {
            List<Scheme_Manager.EquipmentList.EquipmentItems> ltItems = getListOfItems(doc, db, false);
            List<string> sysnamesList = new List<string>();

            var distinctTeams = ltItems.Distinct();
            source = distinctTeams.OrderBy(x => x.Type).ThenBy(x => x.Sysname).ToList();
            sysnamesList = source.Select(x => x.Sysname).ToList();
            return sysnamesList;
        }

        /// <summary>
        /// Returns the source field itself rather than a copy, so changes the caller makes to the
        /// list also show up in source.
        /// </summary>
        public List<Scheme_Manager.EquipmentList.EquipmentItems> GetAllItems(Document doc, Database db)
        {
            List<Scheme_Manager.EquipmentList.EquipmentItems> ltItems = getListOfItems(doc, db, false);
            List<string> sysnamesList = new List<string>();

            var distinctTeams = ltItems.Distinct();
            source = distinctTeams.OrderBy(x => x.Type).ThenBy(x => x.Sysname).ToList();
            return source;
        }

        /// <summary>
        /// Each option is inserted right after the first row with the same Sysname and
        /// Manufacturer. If no parent matches, FindIndex gives -1 and the option goes to index 0.
        /// Options for one parent end up in reverse order: X then Y for a parent at index 3 puts Y
        /// at 4 and X at 5.
        /// </summary>
        private void InsertOptions(List<Option> options, string typeOfOptions)
        {
            foreach (Option option in options)
            {
                int opt = source.FindIndex(x => x.Sysname.Equals(option.ParentSysName) && x.Manufacturer.Equals(option.Manufacturer));
                var ei = new Scheme_Manager.EquipmentList.EquipmentItems();
                ei.Type = typeOfOptions;
                ei.Number = "";
                ei.Sysname = "";
                ei.Manufacturer = option.Manufacturer;
                ei.Model = option.OptionName;
                ei.Quantity = "1";
                ei.Location = "";
                ei.Power = "";
                ei.IP = "";
                // The description is looked up with the parent's model and the option's name. For
                // a type other than these two strings, Description stays unset.
                if (typeOfOptions == "Hard Option")
                    ei.Description = GetDescriptions(option.Manufacturer, option.ParentModel, option.OptionName, typeOfOptions);
                if (typeOfOptions == "Soft Option")
                    ei.Description = GetDescriptions(option.Manufacturer, option.ParentModel, option.OptionName, typeOfOptions);
                source.Insert(opt+1, ei);
            }
        }

        /// <summary>
        /// Reads every row of the Assignments table. DBNull values become empty strings through
        /// ToString. Exceptions are not caught here, so they reach the caller.
        /// </summary>
        private List<equipment_assignment.EquipmentAssignment.Assignment> GetAssignments(string path)
        {
            string connectionString = "Data Source=" + path + ";";
            List<equipment_assignment.EquipmentAssignment.Assignment> assignments = new List<equipment_assignment.EquipmentAssignment.Assignment>();

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                connection.Open();

                // SQL-запрос для извлечения всех необходимых данных из столбцов Family, Manufacturer, Model и Description
                string query = "SELECT Family, Manufacturer, Model, Description FROM Assignments;";

                // Создаем команду
                using (SQLiteCommand command = new SQLiteCommand(query, connection))
                {
                    // Выполняем чтение данных
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            assignments.Add(new equipment_assignment.EquipmentAssignment.Assignment
                            {
                                Family = reader["Family"].ToString(),
                                Manufacturer = reader["Manufacturer"].ToString(),
                                Model = reader["Model"].ToString(),
                                Description = reader["Description"].ToString()
                            });
                        }
                    }
                }
            }
            return assignments;
        }

        /// <summary>
        /// Makes sure the Assignments table exists, creating it with four TEXT columns if it is
        /// absent. The column check afterwards only writes to the console and does not change the
        /// table, and the Family column is not checked. Any error is shown in a message box and
        /// swallowed.
        /// </summary>
        public void CheckIfTableExists(string path)
        {
            try
            {
                string connectionString = "Data Source=" + path + ";";

                using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                {
                    // Открываем соединение
                    connection.Open();

                    // SQL-запрос для проверки существования таблицы "Assignments"
                    string checkTableQuery = @"
                SELECT name FROM sqlite_master 
                WHERE type='table' AND name='Assignments';";

                    // Создаем команду для выполнения запроса
                    using (SQLiteCommand command = new SQLiteCommand(checkTableQuery, connection))
                    {
                        // Выполняем команду и проверяем результат
                        bool tableExists = false;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // HasRows is true only if sqlite_master lists a table of that exact
                            // name.
                            tableExists = reader.HasRows;
                        }

                        if (!tableExists)
                        {
                            // Если таблицы нет, создаем ее
                            string createTableQuery = @"
                    CREATE TABLE Assignments (
                        Family TEXT,
                        Manufacturer TEXT,
                        Model TEXT,
                        Description TEXT
                    );";
                            using (SQLiteCommand createCommand = new SQLiteCommand(createTableQuery, connection))
                            {
                                createCommand.ExecuteNonQuery();
                            }
                            Console.WriteLine("Table 'Assignments' has been created.");
                        }
                        else
                        {
                            Console.WriteLine("Table 'Assignments' already exists.");
                        }
                    }

                    // SQL-запрос для проверки типов данных и количества столбцов
                    string checkColumnsQuery = "PRAGMA table_info(Assignments);";

                    // Переменные для отслеживания наличия и типов столбцов
                    bool manufacturerColumn = false, modelColumn = false, descriptionColumn = false;

                    // Создаем команду для выполнения запроса
                    using (SQLiteCommand command = new SQLiteCommand(checkColumnsQuery, connection))
                    {
                        // Выполняем команду и проходим по результатам
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string columnName = reader["name"].ToString();  // Имя столбца
                                string columnType = reader["type"].ToString().ToUpper(); // Тип столбца (нормализуем к верхнему регистру)

                                // Проверяем каждый столбец
                                if (columnName == "Manufacturer" && columnType == "TEXT")
                                    manufacturerColumn = true;
                                else if (columnName == "Model" && columnType == "TEXT")
                                    modelColumn = true;
                                else if (columnName == "Description" && columnType == "TEXT")
                                    descriptionColumn = true;
                            }
                        }
                    }

                    // Проверяем, есть ли все необходимые столбцы с правильными типами
                    if (manufacturerColumn && modelColumn && descriptionColumn)
                    {
                        Console.WriteLine("All required columns are present.");
                    }
                    else
                    {
                        Console.WriteLine("Some required columns are missing or have wrong types.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Groups _assignments by Description, adds the quantities together, and appends one row
        /// per group to the end of source. Two entries described as "Acme X Cam" with quantities
        /// "2" and "3" give one row with quantity 5. That row keeps the first entry's Class and
        /// Family.
        /// </summary>
        private void InsertAssignments(string appName)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            string folderPath = _Address_Of_Bases;

            var P = System.IO.Path.Combine(folderPath, "Parameters.sqlite3");

            // Runs before GetAssignments so that the SELECT on Assignments has a table to read.
            CheckIfTableExists(P);

            var assigns = GetAssignments(System.IO.Path.Combine(folderPath, "Parameters.sqlite3"));
            List<Scheme_Manager.EquipmentList.EquipmentAssignmentQuantity> ass = new List<Scheme_Manager.EquipmentList.EquipmentAssignmentQuantity>();
            foreach (var assign in _assignments)
            {
                var descs = ass.Select(x => x.Description).ToList();
                if (!descs.Contains(assign.Description))
                {
                    Scheme_Manager.EquipmentList.EquipmentAssignmentQuantity i = new Scheme_Manager.EquipmentList.EquipmentAssignmentQuantity();
                    i.Class = assign;
                    // Convert.ToInt32 throws on text that is not a number, and nothing in this
                    // method catches it.
                    i.Quantity = Convert.ToInt32(assign.Quantity);
                    i.Family = assign.Family;
                    i.Description = assign.Description;
                    ass.Add(i);
                }
                else
                {
                    Scheme_Manager.EquipmentList.EquipmentAssignmentQuantity tmpClass = ass.Where(x => x.Description == assign.Description).ElementAt(0);
                    tmpClass.Quantity += Convert.ToInt32(assign.Quantity);
                }
            }

            foreach (var item in ass)
            {
                // A database row matches when "Manufacturer Model Description", joined with single
                // spaces, equals the grouped entry's Description exactly.
                var assignments = assigns.FirstOrDefault(x => $"{ x.Manufacturer} { x.Model} { x.Description}" == item.Class.Description);
                if (assignments != null)
                {
                    // On a match, the row takes its manufacturer, model and description from the
                    // database and its type from the first entry's Family.
                    Scheme_Manager.EquipmentList.EquipmentItems tmp = new Scheme_Manager.EquipmentList.EquipmentItems();
                        tmp.Type = item.Class.Family;
                        tmp.Number = "";
                        tmp.Sysname = "";
                        tmp.Manufacturer = assignments.Manufacturer;
                        tmp.Model = assignments.Model;
                        tmp.Description = assignments.Description;
                        tmp.Quantity = item.Quantity.ToString();
                        tmp.Location = "";
                        tmp.Power = "";
                        tmp.IP = "";
                    source.Add(tmp);
                }
                else
                {
                    // Without a match, the raw description text goes into Model and Manufacturer
                    // and Description stay empty.
                    Scheme_Manager.EquipmentList.EquipmentItems tmp = new Scheme_Manager.EquipmentList.EquipmentItems();
                        tmp.Type = item.Class.Family;
                        tmp.Number = "";
                        tmp.Sysname = "";
                        tmp.Manufacturer = "";
                        tmp.Model = item.Class.Description;
                        tmp.Description = "";
                        tmp.Quantity = item.Quantity.ToString();
                        tmp.Location = "";
                        tmp.Power = "";
                        tmp.IP = "";
                    source.Add(tmp);
                }
            }
        }
    }
}
