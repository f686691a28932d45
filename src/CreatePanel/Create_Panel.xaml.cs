/*
 * Runs a BricsCAD dialog window that gathers settings for patch panels, termination panels and
 * single-pole panels and passes them to builder classes. Each create button hides the window and
 * can optionally scan model-space block attributes for a clashing name. It then checks the numeric
 * fields and turns radio buttons and text boxes into width, depth and direction values. These go
 * to the builder's constructor, and the window is shown again afterwards. The connector catalogue
 * lives in the application's saved settings: the left list box shows it, filtered by a search box,
 * and the right list box holds the user's ordered selection, which feeds termination and
 * single-pole builds. Preview input handlers limit what can be typed, and the import and export
 * buttons copy the catalogue to and from a text file, one connector per line.
 */
using System;
using System.IO;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using ixsato.Properties;

namespace CreatePanel
{
    public partial class Create_Panel : Window
    {
        /// <summary>
        /// Filled only by setConnectorList, which copies every saved connector in catalogue order.
        /// </summary>
        List<string> ConnectorList = new List<string>();

        /// <summary>
        /// Raised when a connector is added, lowered when one is removed and reset to 1 on clear;
        /// it does not bound or index the selection list.
        /// </summary>
        int i = 1;

        public Create_Panel()
        {
            // The controls defined in the window's markup exist only after InitializeComponent, so
            // the defaults below must follow it.
            InitializeComponent();
            // Units defaults to one, so a patch panel can be built without touching that field;
            // the text lives in the inner tbValue box of this composite control.
            NumberOfUnits_TextBox.tbValue.Text = "1";
            // The list box gets a copy of the saved catalogue, so later settings changes show only
            // when ItemsSource is set again, as the add, remove, import and search handlers do.
            this.AllConn_Listbox.ItemsSource = Settings.Default.Connectors_collection.Cast<string>().ToList();

        }



        private void Flip_Panel_button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The window is hidden while the other object's constructor runs and shown again once
            // it returns; the same wrapping is used by the other tool buttons.
            Hide();
            Flip_Panel FP = new Flip_Panel();
            Show();
        }

     

        private void CreatePatch_BTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // RNs1 stays false when the check box is cleared, so the duplicate test is skipped and
            // any name passes.
            bool RNs1 = false;
            string CheckSysname = PatchName_TextBox.Text;
            // A name counts as taken only when it is held in a TERMNAME, PATCHNAME or SYSNAME
            // attribute of a model-space block reference.
            if (CheckPatchSysname.IsChecked == true) FindExistedNames(CheckSysname, out RNs1);
            
            if (RNs1 == true)
            {
                MessageBox.Show(CheckSysname+" already exists. Please, choose another Sysname", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Show();
            }            
            else
            {
                string PatchName = PatchName_TextBox.Text;
                // An empty box is refused here: the input filters block letters and spaces but do
                // not stop the field from being cleared.
                int parsedValue;
                // TryParse also fails on values outside the int range, such as 99999999999, so
                // once this passes the Convert.ToInt32 calls below cannot throw; parsedValue
                // itself is discarded.
                if (!int.TryParse(StartNumber_TextBox.Text, out parsedValue) || !int.TryParse(Quantity_TextBox.Text, out parsedValue) || !int.TryParse(NumberOfUnits_TextBox.tbValue.Text, out parsedValue))
                {
                    MessageBox.Show("Please, enter a number.", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Show();
                    return;
                }
                int startNumber = Convert.ToInt32(StartNumber_TextBox.Text);
                string ConnectorType = ConnectorType_TextBox.Text;
                double RackWidth = getRackWidth();
                int quantity = Convert.ToInt32(Quantity_TextBox.Text);
                string Direction = getDirection();
                string PTB_A = Patch_TB_A.Text;
                string PTB_B = Patch_TB_B.Text;
                int Units = Convert.ToInt32(NumberOfUnits_TextBox.tbValue.Text);
                string Depth = getDepthOfPanel();
                // The builder receives every value through its constructor; the window reappears
                // after that constructor returns.
                CreatePatch f = new CreatePatch(PatchName, startNumber, ConnectorType, quantity, RackWidth, Direction, Units, Depth, PTB_A, PTB_B);
                Show();
            }
            
        }

        /// <summary>
        /// Maps the patch-panel radio buttons to a width: full gives 483, half gives 254, and with
        /// neither checked the result is 0. Half is tested last, so if both were checked 254 would
        /// win.
        /// </summary>
        public double getRackWidth()
        {
            double rackWidth = 0;
            if (FullRack_Radio.IsChecked == true)
            {
                rackWidth = 483;
            }
            if (HalfRack_Radio.IsChecked == true)
                rackWidth = 254;
            return rackWidth;
        }
        /// <summary>
        /// Returns the constant F; no control on the window changes it.
        /// </summary>
        public string getDirection()
        {
            return "F";
        }
        /// <summary>
        /// With the mm button checked the depth text is returned as typed; otherwise an inch mark
        /// is appended, so 12 becomes 12". An empty box gives 80 in both cases, without an inch
        /// mark.
        /// </summary>
        public string getDepthOfPanel()
        {
            if (mm_RBTN.IsChecked == true)
            {
                if (DepthOfRack_TextBox.Text.Equals(""))
                {
                    return "80";
                }
                else return DepthOfRack_TextBox.Text;
            }
            else
            {
                if (DepthOfRack_TextBox.Text.Equals(""))
                {
                    return "80";
                }
                else return DepthOfRack_TextBox.Text + "\"";
            }
        }
                 

            private void Create_BTN_Click(object sender, RoutedEventArgs e)
            {
                // Same flow as the patch button, but it reads the termination-panel controls and
                // also passes the ordered connector selection.
                Hide();
                bool RNs1 = false;
                string CheckSysname = NameOfPanel_TextBox.Text;
                if (Check_Sysname_Term.IsChecked == true) FindExistedNames(CheckSysname, out RNs1);

                if (RNs1 == true)
                {
                    MessageBox.Show(CheckSysname + " already exists. Please, choose another Sysname", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // After a clash the window is reopened with ShowDialog, which blocks until it
                    // closes, while the other paths here use Show.
                    ShowDialog();
                }
                else
                {
                    string NameOfTerminationPanel = NameOfPanel_TextBox.Text;
                    int parsedValue;
                    // Only the start number and units are checked; depth and the TB fields are
                    // passed on as text.
                    if (!int.TryParse(StartNumber_Term_TextBox.Text, out parsedValue) || !int.TryParse(Units_Term.tbValue.Text, out parsedValue))
                    {
                        MessageBox.Show("Please, enter a number.", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Show();
                        return;
                    }
                    var startNumber = Convert.ToInt32(StartNumber_Term_TextBox.Text);

                    double RackWidth = getRackWidthTerm();
                    string Direction = getDirectionTerm();
                    string TB_A_patchnumber = TB_A.Text;
                    string TB_B_patchnumber = TB_B.Text;

                    int count = Convert.ToInt32(Units_Term.tbValue.Text);
                    string depth = getDepthOfTerm();
                    // Returns the shared SelectedConn_List, filled from the right-hand list box in
                    // display order.
                    List<string> list = getListOfSelectedConns();
                    CreateTerm f = new CreateTerm(NameOfTerminationPanel, startNumber, RackWidth, Direction, count, depth, list, TB_A_patchnumber, TB_B_patchnumber);

                    // This clears the same list object that was passed to CreateTerm, so the next
                    // build does not append to this run's connectors; the list box keeps its
                    // items.
                    SelectedConn_List.Clear();
                    Show();
                }
            }

        /// <summary>
        /// Same mapping as getRackWidth but for the termination-panel buttons: 483 for full, 254
        /// for half, 0 when neither is checked.
        /// </summary>
        public double getRackWidthTerm()
        {
            double rackWidth = 0.00;

            if (FullRack_Radio_Term.IsChecked == true)
            {
                rackWidth = 483;
            }

            if (HalfRack_Radio_Term.IsChecked == true)
                rackWidth = 254;
            return rackWidth;
        }
        /// <summary>
        /// Returns the constant F, as for patch panels.
        /// </summary>
        public string getDirectionTerm()
        {

            return "F";
        }
        /// <summary>
        /// Same rule as getDepthOfPanel using the termination-panel controls: mm keeps the text,
        /// otherwise an inch mark is added, and an empty box gives 80.
        /// </summary>
        public string getDepthOfTerm()
        {
            if (mm_RBTN_Term.IsChecked == true)
            {
                if (DepthOfTerm.Text.Equals(""))
                {
                    return "80";
                }
                else return DepthOfTerm.Text;
            }
            else
            {
                if (DepthOfTerm.Text.Equals(""))
                {
                    return "80";
                }
                else return DepthOfTerm.Text + "\"";
            }
        }
          
        /// <summary>
        /// Reused across builds; getListOfSelectedConns only appends, so both create handlers clear
        /// it after building.
        /// </summary>
        List<string> SelectedConn_List = new List<string>();
        public List<string> getListOfSelectedConns()
        {

            // Items are read in list-box order, which the up and down buttons set, so that order
            // reaches the builders.
            foreach (string item in SelectedConn_Listbox.Items)
            {
                SelectedConn_List.Add(item);
            }

            return SelectedConn_List;

        }

        /// <summary>
        /// Appends to ConnectorList without clearing it first, so each call adds the whole
        /// catalogue again.
        /// </summary>
        private void setConnectorList()
        {
            foreach (string conn  in Settings.Default.Connectors_collection)
            {
                ConnectorList.Add(conn);
            }
        }

        private void Add_btn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens with no selection; the same connector may be added more than once,
            // giving repeated entries in the selection.
            if (AllConn_Listbox.SelectedItem == null) return;
            SelectedConn_Listbox.Items.Add(AllConn_Listbox.SelectedItem);
            i++;
        }

        /// <summary>
        /// Sets RNs1 to true when any block reference in the active drawing's model space has a
        /// TERMNAME, PATCHNAME or SYSNAME attribute whose text equals _Sysname exactly, case
        /// included. With no active document it returns false without scanning.
        /// </summary>
        public void FindExistedNames(string _Sysname, out bool RNs1)
        {
            RNs1 = false;
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            // Locking the document lets this window's event handler open database objects outside
            // a command context.
            using (doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord modelSpc =
                        tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId id in modelSpc)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity is BlockReference)
                        {
                            // The entity is opened again as a BlockReference so its attribute
                            // collection can be read.
                            BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                            AttributeCollection attCol = br.AttributeCollection;
                            foreach (ObjectId attId in attCol)
                            {
                                DBObject obj = tr.GetObject(attId, OpenMode.ForRead);
                                AttributeReference attRef = obj as AttributeReference;
                                if ((attRef.Tag.Equals("TERMNAME") && attRef.TextString.Equals(_Sysname)) || (attRef.Tag.Equals("PATCHNAME") && attRef.TextString.Equals(_Sysname)) || (attRef.Tag.Equals("SYSNAME") && attRef.TextString.Equals(_Sysname)))
                                {
                                    RNs1 = true;
                                    // The inner break leaves the attribute loop, and the check
                                    // after that loop leaves the entity loop, so scanning stops at
                                    // the first match.
                                    break;
                                }
                            }
                        }
                        if (RNs1) break;
                    }
                    // Committing ends the transaction; nothing was opened for write, so the
                    // drawing is unchanged.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Up is enabled for any index above 0 and Down for any index before the last: with three
        /// items, index 2 enables only Up. With no selection the index is -1, so Up is disabled and
        /// Down stays enabled whenever the list is not empty.
        /// </summary>
        private void selectedIndexChanged()
        {

            int indexOfSelectedItem = SelectedConn_Listbox.SelectedIndex;
            Up_BTN.IsEnabled = (indexOfSelectedItem > 0);
            Down_BTN.IsEnabled = (indexOfSelectedItem < SelectedConn_Listbox.Items.Count - 1);
        }

        private void SelectedConn_Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedIndexChanged();
        }

       
        private void OnKeyDownHandler(object sender, TextCompositionEventArgs e)

        {



        }

        private void StartNumber_Term_TextBox_TI(object sender, TextCompositionEventArgs e)
        {
            int inputfield;
            // Rejects any typed text that is not a whole integer, so letters, signs and symbols
            // never reach the start-number box.
            if (!int.TryParse(e.Text, out inputfield))
            { //number only
                e.Handled = true;
            }
        }

        private void StartNumber_Term_TextBox_KD(object sender, KeyEventArgs e)
        {

            // Space is blocked at key level because the space key does not reach the
            // PreviewTextInput filter above.
            if (e.Key == Key.Space)
            { //prevent space,used in name
                e.Handled = true;
            }

        }

        private void Depth_TextBox_TI(object sender, TextCompositionEventArgs e)
        {
            int inputfield;
            // Digits and a decimal point pass; each keystroke is checked alone, so a second point
            // is accepted too.
            if (!int.TryParse(e.Text, out inputfield) && e.Text != ".")
            { //number only
                e.Handled = true;
            }

        }

        private void NameOfPanel_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Control characters skip the filter; any other character must be a letter, digit,
            // dot, hyphen or underscore.
            if (!Char.IsControl(e.Text[0])) //exception (backspace works)
            {
                if (e.Text != "." && e.Text != "-" && e.Text != "_" && !Char.IsLetter(e.Text[0]) && !Char.IsDigit(e.Text[0]))
                { //prevent input like "%^&*#@!~/+=`|\<>,/:;" etc...(from spec)
                    e.Handled = true;
                }
            }
        }

        private void Quantity_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0])) //exception (backspace works)
            {
                // Only digits get through, so the quantity box can hold no sign or decimal point.
                if (!Char.IsDigit(e.Text[0]))
                { //number only
                    e.Handled = true;
                }
            }
        }

        private void DepthOfRack_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0])) //exception (backspace works)
            {
                // Digits and a point pass; as with Depth_TextBox_TI, several points can be typed.
                if (!Char.IsDigit(e.Text[0]) && e.Text != ".")
                { //number only
                    e.Handled = true;
                }
            }
        }

        private void HUH_Panel_button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            // Hidden and shown again around the other object's constructor, like the other tool
            // buttons.
            HideUnhide_Panel HUH = new HideUnhide_Panel();
            Show();
        }

        private void MoveSysname_Panel_button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            MoveSysname MS = new MoveSysname();
            Show();
        }

        private void ConnectorSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search restores the full catalogue.
            if (ConnectorSearch.Text == "")
            {
                this.AllConn_Listbox.ItemsSource = Settings.Default.Connectors_collection.Cast<string>().ToList();
                return;
            }
            List<string> coun = Settings.Default.Connectors_collection.Cast<string>().ToList();

            // Matching is a case-insensitive substring test: searching ab finds CAB1 and Abc
            // alike.
            this.AllConn_Listbox.ItemsSource = coun.Where(x => x.ToUpper().Contains(ConnectorSearch.Text.ToUpper()));


        }

        private void addCustom_BTN_Click2(object sender, MouseButtonEventArgs e)
        {
            // The typed text is added as is, with no check for blank or repeated entries, and
            // saved at once so it is kept after a restart.
            Settings.Default.Connectors_collection.Add(customConnector_Textbox.Text);
            Settings.Default.Save();
            // Rebinding shows the full catalogue, dropping any filter from the search box.
            this.AllConn_Listbox.ItemsSource = Settings.Default.Connectors_collection.Cast<string>().ToArray();
        }

        private void RemoveCustom_BTN_Click2(object sender, MouseButtonEventArgs e)
        {
            if (AllConn_Listbox.SelectedItem == null) return;
            // StringCollection.Remove deletes only the first matching entry, so a repeated name
            // loses one copy per click.
            Settings.Default.Connectors_collection.Remove(AllConn_Listbox.SelectedItem.ToString());
            Settings.Default.Save();
            this.AllConn_Listbox.ItemsSource = Settings.Default.Connectors_collection.Cast<string>().ToArray();
        }

        private void Up_BTN_Click2(object sender, MouseButtonEventArgs e)
        {
            int indexOfSelectedItem = SelectedConn_Listbox.SelectedIndex;
            // Returns when the first item is selected or nothing is (index -1).
            if (indexOfSelectedItem - 1 < 0) return;

            string val = (string)SelectedConn_Listbox.Items[indexOfSelectedItem];
            // Removing and then inserting one slot earlier swaps the item with its neighbour;
            // reselecting it lets repeated clicks keep moving the same connector.
            SelectedConn_Listbox.Items.RemoveAt(indexOfSelectedItem);
            SelectedConn_Listbox.Items.Insert(indexOfSelectedItem - 1, val);
            SelectedConn_Listbox.SelectedIndex = indexOfSelectedItem - 1;
            selectedIndexChanged();
        }

        private void Remove_btn_Click2(object sender, MouseButtonEventArgs e)
        {
            if (SelectedConn_Listbox.SelectedIndex < 0) return;
            SelectedConn_Listbox.Items.RemoveAt(SelectedConn_Listbox.SelectedIndex);
            i--;
            // Down is switched off after a removal until a new selection refreshes both buttons.
            Down_BTN.IsEnabled = false;
        }

        private void Down_BTN_Click2(object sender, MouseButtonEventArgs e)
        {
            int indexOfSelectedItem = SelectedConn_Listbox.SelectedIndex;
            // Returns with no selection or when the last item is selected, since there is no slot
            // below it.
            if (indexOfSelectedItem < 0 || indexOfSelectedItem + 1 >= SelectedConn_Listbox.Items.Count) return;

            string val = (string)SelectedConn_Listbox.Items[indexOfSelectedItem];
            SelectedConn_Listbox.Items.RemoveAt(indexOfSelectedItem);
            SelectedConn_Listbox.Items.Insert(indexOfSelectedItem + 1, val);
            SelectedConn_Listbox.SelectedIndex = indexOfSelectedItem + 1;
            selectedIndexChanged();
        }

        private void Clear_Btn_Term_Click2(object sender, MouseButtonEventArgs e)
        {
            // Clears only the list box; SelectedConn_List is emptied separately after each build.
            SelectedConn_Listbox.Items.Clear();
            i = 1;
        }

        private void ExportTxtBTN_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.FileName = "Termination_Panel_Connectors";
            saveFileDialog1.DefaultExt = ".txt";
            saveFileDialog1.Filter = "Text documents (.txt)|*.txt";

            if (saveFileDialog1.ShowDialog() == true)
            {
                string fileName1 = saveFileDialog1.FileName;
                List<string> list = new List<string>();
                foreach (string sConn in Settings.Default.Connectors_collection)
                {
                    list.Add(sConn);
                }
                // Writes the whole saved catalogue, not the filtered view, one connector per line,
                // replacing any existing file.
                File.WriteAllLines(fileName1, list.ToArray());
                MessageBox.Show("Export completed.");
            }
        }

        private void ImportTxtBTN_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog1 = new OpenFileDialog();

            dialog1.FileName = "Document"; // Default file name
            dialog1.DefaultExt = ".txt"; // Default file extension
            dialog1.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension

            // Show open file dialog box
            if (dialog1.ShowDialog() == true)
            {
                string fileName1 = dialog1.FileName;
                // The file is read before the saved list is emptied and saved, so if reading fails
                // the saved list is kept.
                string[] connFromTxt = File.ReadAllLines(fileName1);

                // The catalogue is replaced rather than merged, so the file's lines, blank ones
                // included, become the whole list in file order.
                Settings.Default.Connectors_collection = new System.Collections.Specialized.StringCollection { };
                Settings.Default.Save();

                foreach (string conn1 in connFromTxt.ToList())
                {
                    Settings.Default.Connectors_collection.Add(conn1);
                }

                Settings.Default.Save();

                // Rebinding shows the imported list; any search filter in effect is dropped.
                this.AllConn_Listbox.ItemsSource = Settings.Default.Connectors_collection.Cast<string>().ToList();
                MessageBox.Show("Import completed.");
            }

        }

        /// <summary>
        /// Mirrors Create_BTN_Click step by step but builds with CreateSinglePole; both read the
        /// same termination-panel controls and name check box.
        /// </summary>
        private void CreateSinglePoleBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            bool RNs1 = false;
            string CheckSysname = NameOfPanel_TextBox.Text;
            if (Check_Sysname_Term.IsChecked == true) FindExistedNames(CheckSysname, out RNs1);

            if (RNs1 == true)
            {
                MessageBox.Show(CheckSysname + " already exists. Please, choose another Sysname", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ShowDialog();
            }
            else
            {
                string NameOfTerminationPanel = NameOfPanel_TextBox.Text;
                int parsedValue;
                if (!int.TryParse(StartNumber_Term_TextBox.Text, out parsedValue) || !int.TryParse(Units_Term.tbValue.Text, out parsedValue))
                {
                    MessageBox.Show("Please, enter a number.", "Attention!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Show();
                    return;
                }
                var startNumber = Convert.ToInt32(StartNumber_Term_TextBox.Text);

                double RackWidth = getRackWidthTerm();
                string Direction = getDirectionTerm();
                string TB_A_patchnumber = TB_A.Text;
                string TB_B_patchnumber = TB_B.Text;

                int count = Convert.ToInt32(Units_Term.tbValue.Text);
                string depth = getDepthOfTerm();
                List<string> list = getListOfSelectedConns();
                CreateSinglePole f = new CreateSinglePole(NameOfTerminationPanel, startNumber, RackWidth, Direction, count, depth, list, TB_A_patchnumber, TB_B_patchnumber);

                // Clears the list object just passed to CreateSinglePole, so the next build starts
                // from an empty list.
                SelectedConn_List.Clear();
                Show();
            }
        }

        private void ChangeTextPropertiesBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            TextProperties tp = new TextProperties();
            // Unlike the other tool buttons, this reopens the window with ShowDialog, which blocks
            // the caller until it closes.
            ShowDialog();
        }

     
        private void Units_Term_Loaded(object sender, RoutedEventArgs e)
        {

        }

      
    }


}
