/*
 * Drives a dialog for choosing a rack and the views to add. Before the window is built, it reads
 * the active drawing's block references, listing the distinct RACKNAME values and recording which
 * RACKVIEW values each rack has. Picking a rack resets the view boxes and enables only the views
 * found for it. Front and Rear exclude each other, and Add enables only when a start unit, Front
 * or Rear, and a rack are all set. On Add the dialog returns true, and the caller reads the choice
 * through getSelectedRack, getSelectedUnit and getChecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace DrawRack
{
    /// <summary>
    /// Interaction logic for FillRack_WPF.xaml
    /// </summary>
    public partial class FR : Window
    {
        /// <summary>
        /// Holds every RACKNAME value found, one per attribute, duplicates included; the
        /// constructor removes the duplicates before display.
        /// </summary>
        private List<string> RackList = new List<string>();
        /// <summary>
        /// Holds one entry per block reference that has both a RACKNAME and a RACKVIEW attribute;
        /// these entries decide which view boxes a rack enables.
        /// </summary>
        private List<CheckRack> CheckRackList = new List<CheckRack>();

        public FR()
        {
            // Both scans fill only the lists and touch no controls, so they can run before
            // InitializeComponent, but they must run before the list box gets its items.
            getListOfRacks();
            getListOfRacksViews();

            InitializeComponent();
            // Side stays disabled until Check_Allviews finds a SIDE record for the selected rack,
            // and Add waits for SetButton.
            SideOfRack.IsEnabled = false;
            Add.IsEnabled = false;

            // Set RackList items to the list box. Sorted.
            List<string> AlreadySort = RackList.Distinct().ToList();
            AlreadySort.Sort();
            for (int i = 0; i < AlreadySort.Count(); i++)
            {
                ListOfRacks_Listbox.ItemsSource = AlreadySort;
            }
        }

        /// <summary>
        /// Walks every block table record, layouts and block definitions alike, and collects each
        /// RACKNAME attribute text. A Teigha exception on one reference is swallowed, so the scan
        /// moves on to the next one.
        /// </summary>
        private void getListOfRacks()
        {
            Document docActive = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database database = docActive.Database;
            HostApplicationServices hostApplicationServices = HostApplicationServices.Current;

            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);

                foreach (ObjectId blockId in blockTable)
                {
                    BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
                    foreach (ObjectId entityId in blockTableRecord)
                    {
                        DBObject dbObject = tr.GetObject(entityId, OpenMode.ForRead);
                        if (dbObject is BlockReference)
                        {
                            try
                            {
                                BlockReference blockReference = (BlockReference)dbObject;
                                ObjectId ObjId = blockReference.ObjectId;
                                AttributeCollection attCol = blockReference.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("RACKNAME"))
                                    {
                                        RackList.Add(attRef.TextString);
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {
                            }
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Uses the same walk as getListOfRacks, but builds one CheckRack per block reference and
        /// keeps it only when both attributes were found. If a tag appears twice, the later value
        /// wins. Values read before a swallowed exception still count, so RACKNAME A and RACKVIEW
        /// FRONT give the record (A, FRONT).
        /// </summary>
        private void getListOfRacksViews()
        {
            Document docActive = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (docActive == null) return;
            Database database = docActive.Database;
            HostApplicationServices hostApplicationServices = HostApplicationServices.Current;

            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);

                foreach (ObjectId blockId in blockTable)
                {
                    BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
                    foreach (ObjectId entityId in blockTableRecord)
                    {
                        DBObject dbObject = tr.GetObject(entityId, OpenMode.ForRead);
                        if (dbObject is BlockReference)
                        {
                            CheckRack CheckRackObj = new CheckRack();
                            try
                            {
                                BlockReference blockReference = (BlockReference)dbObject;
                                ObjectId ObjId = blockReference.ObjectId;
                                AttributeCollection attCol = blockReference.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("RACKNAME"))
                                    {
                                        CheckRackObj.Check_RackName = attRef.TextString;
                                    }
                                    if (attRef.Tag.Equals("RACKVIEW"))
                                    {
                                        CheckRackObj.Check_RackView = attRef.TextString;
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {
                            }
                            if (CheckRackObj.Check_RackName != null && CheckRackObj.Check_RackView != null)
                            {
                                CheckRackList.Add(CheckRackObj);
                            }
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Add enables only with a selected item, so SelectedItem is set once the dialog returns
        /// true.
        /// </summary>
        public String getSelectedRack()
        {
            String Rackname = ListOfRacks_Listbox.SelectedItem.ToString();

            return Rackname;
        }

        /// <summary>
        /// Add needs non-empty text and the input handlers admit only digits, so Convert sees a
        /// digit string, e.g. 12 gives 12.
        /// </summary>
        public int getSelectedUnit()
        {
            int Unit = System.Convert.ToInt32(StartUnit.Text);
            return Unit;
        }

        private void ListOfRacks_Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Check_Allviews unchecks every view box, so the following SetButton always disables
            // Add until Front or Rear is ticked again.
            Check_Allviews();
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            SetButton();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // Setting DialogResult to true ends ShowDialog with true for the caller. With no
            // active document the dialog stays open.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Runs only from SelectionChanged; a cleared selection leaves every view box disabled.
        /// </summary>
        private void Check_Allviews()
        {
            FrontOfRack.IsChecked = false;
            SideOfRack.IsChecked = false;
            RearOfRack.IsChecked = false;

            FrontOfRack.IsEnabled = false;
            SideOfRack.IsEnabled = false;
            RearOfRack.IsEnabled = false;
            if (ListOfRacks_Listbox.SelectedItem == null) return;

            // Name and view must match exactly, case included. With records (A, FRONT) and (A,
            // REAR) and A selected, Front and Rear are enabled while Side stays disabled.
            foreach (CheckRack CR in CheckRackList)
            {
                if (CR.Check_RackName == ListOfRacks_Listbox.SelectedItem.ToString() && CR.Check_RackView == "FRONT")
                {
                    FrontOfRack.IsEnabled = true;
                }

                if (CR.Check_RackName == ListOfRacks_Listbox.SelectedItem.ToString() && CR.Check_RackView == "SIDE")
                {
                    SideOfRack.IsEnabled = true;
                }

                if (CR.Check_RackName == ListOfRacks_Listbox.SelectedItem.ToString() && CR.Check_RackView == "REAR")
                {
                    RearOfRack.IsEnabled = true;
                }
            }
        }

        public List<string> getChecked()
        {
            // Codes follow box order F, S, R; with Front and Side ticked the result is [F, S].
            List<string> CheckViews = new List<string>();
            if ((bool)FrontOfRack.IsChecked) CheckViews.Add("F");
            if ((bool)SideOfRack.IsChecked) CheckViews.Add("S");
            if ((bool)RearOfRack.IsChecked) CheckViews.Add("R");

            return CheckViews;
        }

        private void FrontOfRack_Click(object sender, RoutedEventArgs e)
        {
            // Front and Rear exclude each other, and Side is left as it is.
            if ((bool)RearOfRack.IsChecked)
            {
                RearOfRack.IsChecked = false;
            }
            SetButton();
        }

        private void SetButton()
        {
            // Side alone doesn't count: Add needs start-unit text, Front or Rear ticked, and a
            // selected rack.
            if (StartUnit.Text != "" && ((bool)FrontOfRack.IsChecked || (bool)RearOfRack.IsChecked) && ListOfRacks_Listbox.SelectedItems.Count > 0)
            {
                Add.IsEnabled = true;
            }
            else
            {
                Add.IsEnabled = false;
            }
        }

        private void RearOfRack_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)FrontOfRack.IsChecked)
            {
                FrontOfRack.IsChecked = false;
            }
            SetButton();
        }

        private void StartUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        // Spacebar not working in only the StartUnit textbox.
        private void StartUnit_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // WPF text boxes don't raise PreviewTextInput for a space, so the digit filter below
            // can't catch it; marking the key handled here blocks it.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }

        // Only number allowed in StartUnit textbox.
        private void StartUnit_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The first character decides, and control characters pass, so typing 7 is accepted
            // and typing a is blocked.
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }
    }
}
