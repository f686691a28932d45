using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixsato.CommonMethods;
using Scheme_Manager.Assignments;
using Scheme_Manager.CableList;
using Scheme_Manager.EquipmentList;
using Scheme_Manager.GUI;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;

namespace Scheme_Manager
{
    /// <summary>
    /// The handlers that the code-built view wires and the other pieces don't declare.
    /// </summary>
    public partial class SchemeManager
    {
        private const string AssignmentApp = "GALRIRIOEquipmentAssignment";

        #region Equipment
        // The power of all rows when Sum is ticked, otherwise of the selected rows.
        private void SumCheckBox_Click(object sender, RoutedEventArgs e)
        {
            GetAllPower(SumCheckBox.IsChecked == true ? (IList)Equipment_Datagrid.Items : Equipment_Datagrid.SelectedItems);
        }

        private void SumCheckBox_Checked(object sender, RoutedEventArgs e) => SumCheckBox_Click(sender, e);

        private void Autofocus_EQ_Click(object sender, RoutedEventArgs e) => Equipment_Datagrid_SelectionChanged(sender, null);

        private void Equipment_Datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AllRowsTextBlock.Text = "Rows: " + Equipment_Datagrid.Items.Count;
            SelectedRowsTextBlock.Text = "Selected: " + Equipment_Datagrid.SelectedItems.Count;
            SumCheckBox_Click(sender, null);
            if (Autofocus_EQ.IsChecked != true || !(Equipment_Datagrid.SelectedItem is EquipmentItems item) || item.Sysname == "") return;
            ObjectId id = ScanDrawingToFindBlock(item.Sysname).Keys.FirstOrDefault();
            if (!id.IsNull) AssignmentMethods.GoToAssignment(new Assignment.Assignment { ID = id });
        }

        // Rack properties of the selected rack.
        private void RackProperties_Click(object sender, RoutedEventArgs e)
        {
            if (!(Equipment_Datagrid.SelectedItem is EquipmentItems item) || item.Type != "Rack") return;
            new Racks.ChangeRackProperties(item.Sysname);
            ScanAgain(false);
        }

        // Selects in the drawing every block of the selected rows.
        private void SelectInDrawing_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            List<ObjectId> ids = new List<ObjectId>();
            foreach (EquipmentItems item in Equipment_Datagrid.SelectedItems)
                if (item.Sysname != "") ids.AddRange(ScanDrawingToFindBlock(item.Sysname).Keys);
            acDoc.Editor.SetImpliedSelection(ids.ToArray());
        }

        // A new LOCATION for the selected rows.
        private void Location_Click(object sender, RoutedEventArgs e)
        {
            ChangeLocationForm form = new ChangeLocationForm("Location", "Enter location for selected equipment");
            if (form.ShowDialog() != true || string.IsNullOrEmpty(form.ReturnValue())) return;
            foreach (EquipmentItems item in Equipment_Datagrid.SelectedItems)
                if (item.Sysname != "") ChangeDescription(form.ReturnValue(), item.Sysname, true);
            ScanAgain(false);
        }
        #endregion

        #region Cables
        // Rewrites the locations of the cable ends from the devices' current LOCATION.
        private void RescanLocations_BTN_Click(object sender, RoutedEventArgs e)
        {
            if (Application.DocumentManager.MdiActiveDocument == null) return;
            ChangeSysnameInCableList("", "");
        }

        // Lists the cables whose ends name a device that is missing or stands in another location.
        private void FindIncorrect_BTN_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(string.Join("\n", FindIncorrectCables(clvm.CableListsItems, origin)));
        }

        internal static List<string> FindIncorrectCables(IEnumerable<CableListItem> cables, List<EquipmentItems> equipment)
        {
            Dictionary<string, string> locations = new Dictionary<string, string>();
            foreach (EquipmentItems item in equipment)
                if (item.Sysname != "" && !locations.ContainsKey(item.Sysname)) locations[item.Sysname] = item.Location;
            return cables.Where(c => !locations.TryGetValue(c.SysnameOut, out string lo) || lo != c.LocationOut
                                  || !locations.TryGetValue(c.SysnameIn, out string li) || li != c.LocationIn)
                         .Select(c => c.CableNumber).ToList();
        }

        private void CreateTableBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            new raldadex.GUI.Table().ShowDialog();
            Show();
        }

        private void CableList_Datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Autofocus_CL.IsChecked == true && CableList_Datagrid.SelectedItem is CableListItem row)
                GoToLabel(row.CableNumber, row.SysnameOut);
        }

        private void CableList_Datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AllCablesTextBlock.Text = "Cables: " + CableList_Datagrid.Items.Count;
            SelectedCablesTextBlock.Text = "Selected: " + CableList_Datagrid.SelectedItems.Count;
        }

        // New numbers for the selected cables: prefix, start number counting up, suffix.
        private void MarkLabels_Click(object sender, RoutedEventArgs e)
        {
            CableRename rename = new CableRename();
            if (rename.ShowDialog() != true || !int.TryParse(rename.ReturnNumber(), out int number)) return;
            foreach (CableListItem item in CableList_Datagrid.SelectedItems.Cast<CableListItem>().ToList())
                CableLinesMethods.RenameCable(item.CableNumber, rename.ReturnLetter() + number++ + rename.ReturnSuffix());
            clvm.CableListUpdate();
        }

        private void SetBoundingBoxes(string boxType)
        {
            foreach (CableListItem item in CableList_Datagrid.SelectedItems)
                CableLinesMethods.SetBoundingBox(boxType, item.CableNumber);
        }

        private void BoundBox_Click_None(object sender, RoutedEventArgs e) => SetBoundingBoxes("None");
        private void BoundBox_Click_Rectangle(object sender, RoutedEventArgs e) => SetBoundingBoxes("Rectangle");
        private void BoundBox_Click_Parallelogram(object sender, RoutedEventArgs e) => SetBoundingBoxes("Parallelogram");
        private void BoundBox_Click_Hexagon(object sender, RoutedEventArgs e) => SetBoundingBoxes("Hexagon");

        private ObjectId FindLabel(string cable, string sysname) => CableLinesMethods.FindLabel(cable, sysname);

        private void GoToLabel(string cable, string sysname) => CableLinesMethods.GoToCableLabel(FindLabel(cable, sysname));
        #endregion

        #region Assignments
        private void Assign_ScanAgain_Click(object sender, RoutedEventArgs e)
        {
            if (Application.DocumentManager.MdiActiveDocument == null) return;
            asvm.UpdateAssignments();
        }

        private void AssignSelected_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            new equipment_assignment.EquipmentAssignment().ShowDialog();
            Show();
            asvm.UpdateAssignments();
            ScanAgain(false);
        }

        private void Assignment_Datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Autofocus_A.IsChecked == true && Assignment_Datagrid.SelectedItem is Assignment.Assignment assign)
                AssignmentMethods.GoToAssignment(assign);
        }

        private void AddTextToDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (!(Assignment_Datagrid.SelectedItem is Assignment.Assignment assign)) return;
            Hide();
            AssignmentMethods.AddTextToDrawing(assign, AssignmentApp);
            Show();
        }

        private void AddModelTextToDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (!(Assignment_Datagrid.SelectedItem is Assignment.Assignment assign)) return;
            Hide();
            AssignmentMethods.AddModelTextToDrawing(assign, AssignmentApp);
            Show();
        }

        private void DeleteAssignment_Click(object sender, RoutedEventArgs e)
        {
            foreach (Assignment.Assignment assign in Assignment_Datagrid.SelectedItems.Cast<Assignment.Assignment>().ToList())
                AssignmentMethods.DeleteAssignment(assign, AssignmentApp);
            asvm.UpdateAssignments();
            ScanAgain(false);
        }
        #endregion

        #region Frames, project attributes, settings
        // Lists the chassis of the drawing; with one selected, goes to it.
        private void Location_BTN_Click(object sender, RoutedEventArgs e)
        {
            if (Frames_ListBox.SelectedItem is string frame)
            {
                // A chassis is named by its FRAMENAME.
                var blocks = new Dictionary<ObjectId, Extents3d>();
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                        if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br && br.AttributeCollection.Cast<ObjectId>()
                            .Any(a => tr.GetObject(a, OpenMode.ForRead) is AttributeReference ar && ar.Tag == "FRAMENAME" && ar.TextString == frame))
                            blocks.Add(id, br.GeometricExtents);
                    tr.Commit();
                }
                new SelectFilter(blocks, FindVersionsOfBlock(blocks), frame).ShowDialog();
                return;
            }
            CheckFrameList.Clear();
            GetListOfFramesViews();
            Frames_ListBox.ItemsSource = CheckFrameList.Select(x => x.Check_FrameName).Distinct().OrderBy(x => x).ToList();
        }

        private void ImportExcelBTN_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dialog.ShowDialog() != true) return;
            string path = ixsato.Properties.Settings.Default.UseAnotherProjectAttribute && System.IO.File.Exists(ixsato.Properties.Settings.Default.ProjectAttributesPath)
                ? System.IO.Path.GetDirectoryName(ixsato.Properties.Settings.Default.ProjectAttributesPath)
                : Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
            try
            {
                Attributes.Excel.ProjectAttributesExcel.ImportFromExcelProjectAttributes(dialog.FileName, path);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UseSelectedProjectAttributes_Click(object sender, RoutedEventArgs e)
        {
            ixsato.Properties.Settings.Default.UseAnotherProjectAttribute = UseSelectedProjectAttributes.IsChecked == true;
            ixsato.Properties.Settings.Default.Save();
            bool shown = UseSelectedProjectAttributes.IsChecked == true && System.IO.File.Exists(PathToProjectAttributesTextBlock.Text);
            ProjectAttributesFilePathLabel.Visibility = shown ? Visibility.Visible : Visibility.Hidden;
            ProjectAttributesFilePathLabel.Content = "You are working with " + PathToProjectAttributesTextBlock.Text;
        }

        // Picks the parameters database of another project.
        private void SelectProjectAttributesFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "GalririoParameters.sqlite3|GalririoParameters.sqlite3" };
            if (dialog.ShowDialog() != true) return;
            ixsato.Properties.Settings.Default.ProjectAttributesPath = dialog.FileName;
            ixsato.Properties.Settings.Default.Save();
            PathToProjectAttributesTextBlock.Text = dialog.FileName;
            UseSelectedProjectAttributes_Click(sender, e);
        }
        #endregion
    }
}
