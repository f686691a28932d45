/*
 * Handles the equipment, cable list, notes and floor-plan commands of the SchemeManager window by
 * reading and writing attributes and xdata in the active drawing, then refreshing the view models.
 * The xdata handlers take the rows selected in a grid, lock the document, open a transaction,
 * register an xdata app name if it is missing, tag matching MText or block references, and finish
 * with clvm.CableListUpdate, a regen and ScanAgain. Device replacement depends on the shared
 * CheckFrameList, which must be cleared and refilled by GetListOfFramesViews before
 * getListOfFrames reads it. Floor-plan paths are kept in Settings.Default.floor_plans and passed
 * to the trace, route and symbol view models.
 */
using ixsato.CommonMethods;
using ixsato.Properties;
using raldadex.XData;
using raldadex.XML;
using Bricscad.ApplicationServices;
using Microsoft.Win32;
using Scheme_Manager.BELDAVIOLight;
using Scheme_Manager.BELDAVIOLight.Additional;
using Scheme_Manager.CableList;
using Scheme_Manager.Excel;
using Scheme_Manager.Floorplans;
using Scheme_Manager.GUI;
using Scheme_Manager.Notes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;
using Document = Bricscad.ApplicationServices.Document;
using BlockReference = Teigha.DatabaseServices.BlockReference;
using BetterDataGrid;
using Scheme_Manager.EquipmentList;
using Scheme_Manager.Attributes.Classes;
using Scheme_Manager.Symbol;

namespace Scheme_Manager
{
    /// <summary>
    /// Interaction logic for SchemeManager.xaml
    /// </summary>
    public partial class SchemeManager : System.Windows.Window
    {
        /// <summary>
        /// Replaces the selected devices through the BELDAVIO dialog, then erases every cable block
        /// whose input or output sysname matches a replaced device and refreshes the lists and
        /// symbols. It refuses to proceed when a selected device is also a modular chassis in the
        /// drawing.
        /// </summary>
        private void Replace_Device_by_Sysname_Click(object sender, RoutedEventArgs e)
        {            
            // The acDoc field is refreshed on each click, so the handler works on whichever
            // drawing is active at that moment.
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc is null) return;
            IList selectedItems = Equipment_Datagrid.SelectedItems;
            List<EquipmentItems> newselectedItems = new List<EquipmentItems>();

            // Copies the untyped grid selection into a typed list. getListOfFrames and the cable
            // matching use this copy, while the BELDAVIO dialog gets the raw IList.
            foreach(EquipmentItems item in selectedItems)
            {
                newselectedItems.Add(item);
            }

            // GetListOfFramesViews only appends, so the list is emptied first. Without this,
            // frames found by earlier clicks would still count in the chassis check.
            CheckFrameList.Clear();

            GetListOfFramesViews();

            // True means some selected device matched a frame by sysname and some selected device
            // matched a frame by "Manufacturer Model". In that case nothing in the drawing is
            // changed.
            bool modelOK = getListOfFrames(newselectedItems, CheckFrameList);
            if (modelOK)
            {
                MessageBox.Show("Selected device exists as a Modular Chassis, remove it first");
            }
            else
            {
                var modelList = new SIforReplace();

                // The window is hidden while the modal BELDAVIO dialog runs. It is shown again on
                // every path that leaves the else branch, including a cancel.
                this.Hide();
                global::BELDAVIO.BELDAVIO_wpf aD = new global::BELDAVIO.BELDAVIO_wpf(selectedItems);
                aD.ShowDialog();
                // Cables are deleted only when the dialog returns true. A cancel skips straight to
                // showing the window again.
                if (aD.DialogResult == true)
                {
                    List<CableListItem> newList = new List<CableListItem>();
                    // The cable list is refreshed and then copied into a separate list. The loop
                    // below runs over that copy, so updates to clvm.CableListsItems during
                    // deletion do not affect it.
                    clvm.CableListUpdate();
                    foreach (CableListItem item in clvm.CableListsItems)
                    {
                        newList.Add(item);
                    }
                    foreach (EquipmentItems item in newselectedItems)
                    {
                        string newSysname = item.Sysname;
                        foreach (var CableItem in newList)
                        {
                            // A cable is removed when either end's sysname is a replaced device.
                            // For example, with RK1 replaced, cables RK1→RK2 and RK3→RK1 both go.
                            // A cable whose ends are both replaced devices matches twice, so
                            // DeleteBlockFromModel gets its number twice.
                            if (CableItem.SysnameIn == newSysname || CableItem.SysnameOut == newSysname)
                            {
                                DeleteBlockFromModel(CableItem.CableNumber);
                            }
                        }
                    }

                    // The list is refreshed again so the grid no longer shows the deleted cables
                    // before the screen is regenerated.
                    clvm.CableListUpdate();
                    Application.UpdateScreen();
                    Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Application.DocumentManager.MdiActiveDocument.Editor.Regen();

                    // The saved floor-plan paths are copied into a plain List<string> for
                    // SmSymbolUpdate, so symbols are rebuilt from the same files as the last load
                    // or sync.
                    List<string> filesList = new List<string>();
                    foreach (var item in Settings.Default.floor_plans)
                    {
                        filesList.Add(item);
                    }

                    svm.SmSymbolUpdate(source, filesList);

                    ScanAgain(false);
                    MessageBox.Show("The devices have been changed successfully!");
                }
                this.Show();
            }
        }

        /// <summary>
        /// Searches block references in every block table record, including model space, paper
        /// space and block definitions, for one whose FRAMENAME attribute equals frameName. It
        /// fills a CheckFrame from its MODEL, SA, SLOTS and ROWS attributes. Returns null when no
        /// document is open, and an empty CheckFrame when nothing matches. A match ends the scan of
        /// that record only, so a later match in another record replaces the result.
        /// </summary>
        private CheckFrame FindChassisOnDrawings(string frameName)
        {
            var curDoc = Application.DocumentManager.MdiActiveDocument;
            if (curDoc is null) return null;
            var curDb = curDoc.Database;
            HostApplicationServices hs = HostApplicationServices.Current;
            CheckFrame Frame = new CheckFrame();
            using (Transaction acTrans = curDb.TransactionManager.StartTransaction())
            {
                BlockTable bt = acTrans.GetObject(curDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = acTrans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId bcId in btr)
                    {
                        // A fresh CheckFrame per entity, so values read from one block never leak
                        // into the next.
                        CheckFrame properties = new CheckFrame();
                        DBObject obj = acTrans.GetObject(bcId, OpenMode.ForRead);
                        // skip over anything but block references
                        if (!(obj is BlockReference)) continue;
                        try
                        {
                            BlockReference blkref = (BlockReference)obj;
                            ObjectId blkid = blkref.ObjectId;
                            AttributeCollection atts = blkref.AttributeCollection;
                            bool check = false;
                            foreach (ObjectId arId in atts)
                            {
                                AttributeReference attRef = (AttributeReference)acTrans.GetObject(arId, OpenMode.ForRead);
                                // Attributes are read in collection order. A FRAMENAME that
                                // differs from frameName stops reading, so attributes stored after
                                // it are never read. Attributes before it are already copied into
                                // properties.
                                if (attRef.Tag.Equals("FRAMENAME"))
                                {
                                    properties.Check_FrameName = attRef.TextString;
                                    if (properties.Check_FrameName != frameName)
                                    {
                                        break;
                                    }
                                    check = true;
                                }
                                if (attRef.Tag.Equals("MODEL"))
                                {
                                    properties.Check_FrameModel = attRef.TextString;
                                }
                                if (attRef.Tag.Equals("SA"))
                                {
                                    properties.SA = attRef.TextString;
                                }
                                if (attRef.Tag.Equals("SLOTS"))
                                {
                                    // A SLOTS or ROWS text that is not a 16-bit number throws, and
                                    // the empty catch below swallows it. The block then keeps
                                    // whatever fields were read before the failure and is not
                                    // returned as the match.
                                    properties.Slots = Convert.ToInt16(attRef.TextString);
                                }
                                if (attRef.Tag.Equals("ROWS"))
                                {
                                    properties.Rows = Convert.ToInt16(attRef.TextString);
                                }
                            }
                            if (check)
                            {
                                // The matched frame is returned but never added to CheckFrameList,
                                // because the break skips the add below.
                                Frame = properties;
                                break;
                            }
                        }
                        catch (System.Exception) { }
                        // A non-matching block whose MODEL came before a differing FRAMENAME still
                        // has both fields set, so it is appended to CheckFrameList.
                        if (properties.Check_FrameName != null && properties.Check_FrameModel != null)
                        {
                            CheckFrameList.Add(properties);
                        }
                    }
                }
                acTrans.Commit();
            }
            return Frame;
        }


        /// <summary>
        /// Appends one CheckFrame to CheckFrameList for each block reference in any block table
        /// record that carries both a FRAMENAME and a MODEL attribute. Blocks missing either
        /// attribute are ignored. The caller clears the list first, and duplicates across records
        /// are kept.
        /// </summary>
        private void GetListOfFramesViews()
        {
            var curDoc = Application.DocumentManager.MdiActiveDocument;
            if (curDoc is null) return;
            var curDb = curDoc.Database;
            HostApplicationServices hs = HostApplicationServices.Current;
            using (Transaction acTrans = curDb.TransactionManager.StartTransaction())
            {
                BlockTable bt = acTrans.GetObject(curDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = acTrans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId bcId in btr)
                    {
                        DBObject obj = acTrans.GetObject(bcId, OpenMode.ForRead);
                        // skip over anything but block references
                        if (!(obj is BlockReference)) continue;
                        CheckFrame properties = new CheckFrame();
                        // A failure while reading attributes is swallowed. Whatever name and model
                        // were read before it still decide whether the block is listed.
                        try
                        {
                            BlockReference blkref = (BlockReference)obj;
                            ObjectId blkid = blkref.ObjectId;
                            AttributeCollection atts = blkref.AttributeCollection;
                            foreach (ObjectId arId in atts)
                            {
                                AttributeReference attRef = (AttributeReference)acTrans.GetObject(arId, OpenMode.ForRead);
                                if (attRef.Tag.Equals("FRAMENAME"))
                                {
                                    properties.Check_FrameName = attRef.TextString;
                                }
                                if (attRef.Tag.Equals("MODEL"))
                                {
                                    properties.Check_FrameModel = attRef.TextString;
                                }
                            }
                        }
                        catch (System.Exception) { }
                        // Both fields are required, so a block with FRAMENAME but no MODEL
                        // attribute does not count as a chassis.
                        if (properties.Check_FrameName != null && properties.Check_FrameModel != null)
                        {
                            CheckFrameList.Add(properties);
                        }
                    }
                }
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Returns true when, across CFL and the selected items ls, one item's Sysname equals a
        /// frame name and one item's "Manufacturer Model" string equals a frame model. Both
        /// variables must be set before an iteration ends. They are declared per block reference,
        /// so they can be set by different frames or items. The block reference itself supplies no
        /// data to the comparison. A drawing with no block references therefore returns false, and
        /// otherwise the first block reference decides the result.
        /// </summary>
        private bool getListOfFrames(List<EquipmentItems> ls, List<CheckFrame> CFL)
        {
            bool checkModel = false;
            var curDoc = Application.DocumentManager.MdiActiveDocument;
            // curDoc is used without a null check. The only caller shown has already returned when
            // no document is active.
            var curDb = curDoc.Database;
            HostApplicationServices hs = HostApplicationServices.Current;
            using (Transaction acTrans = curDb.TransactionManager.StartTransaction())
            {
                BlockTable bt = acTrans.GetObject(curDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = acTrans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId bcId in btr)
                    {
                        DBObject obj = acTrans.GetObject(bcId, OpenMode.ForRead);
                        // skip over anything but block references
                        if (!(obj is BlockReference)) continue;
                        try
                        {
                            BlockReference blkref = (BlockReference)obj;
                            ObjectId blkid = blkref.ObjectId;

                            string check_FrameName = null;
                            string check_FrameModel = null;

                            AttributeCollection atts = blkref.AttributeCollection;
                            foreach(CheckFrame item in CFL)
                            {
                                foreach (EquipmentItems i in ls)
                                {
                                    if(i.Sysname == item.Check_FrameName)
                                    {
                                        check_FrameName = item.Check_FrameName;
                                    }
                                    // The model is compared as Manufacturer, a single space and
                                    // Model. For example, "Acme" and "X200" match a frame MODEL of
                                    // "Acme X200", but not "Acme  X200" with two spaces.
                                    if(i.Manufacturer+" "+i.Model == item.Check_FrameModel)
                                    {
                                        // This variable is only tested for null, so storing the
                                        // frame name here instead of the model does not change the
                                        // result.
                                        check_FrameModel = item.Check_FrameName;
                                    }
                                    if(check_FrameName != null && check_FrameModel != null)
                                    {
                                        checkModel = true;
                                        break;
                                    }
                                }
                                if (checkModel) break;
                            }
                            
                        }
                        catch (System.Exception) { }
                        // Each break stops one level of loop, so the same flag is tested at every
                        // level to leave all loops once a match is found.
                        if (checkModel) break;
                    }
                    if (checkModel) break;
                }
                acTrans.Commit();

            }
            return checkModel;
        }

        /// <summary>
        /// Writes the typed cable type into BELDAVIOMarkCablesType xdata on each model-space MText
        /// whose text equals the cable number. Other MText that carries the cable number in
        /// GALRIRIOCableTypes xdata is erased. An empty entry changes nothing.
        /// </summary>
        private void SetCableType_Click(object sender, RoutedEventArgs e)
        {            
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc is null) return;
            try
            {
                // The location dialog is reused to ask for a cable type. The value it returns is
                // treated as the type.
                ChangeLocationForm cl = new ChangeLocationForm("Cable Type", "Enter cable type for selected cables");
                if(cl.ShowDialog() == true)
                {
                    string newLocation = cl.ReturnValue();
                    // An empty or null entry returns before anything is locked or written.
                    if (string.IsNullOrEmpty(newLocation))
                    {
                        return;
                    }
                    IList selectedItems = CableList_Datagrid.SelectedItems;                    
                    foreach (CableListItem item in selectedItems)
                    {
                        // Each selected cable gets its own lock and transaction. If a later cable
                        // throws, the cables already processed stay committed.
                        using (acDoc.LockDocument())
                        {
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {
                                // Open the RegApp (Name) table record for read
                                RegAppTable acRegAppTbl;
                                acRegAppTbl = acTrans.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;

                                // The xdata app name has to be registered in the RegApp table
                                // before xdata using it can be attached, so it is added once if
                                // absent.
                                if (acRegAppTbl.Has("BELDAVIOMarkCablesType"))
                                {
                                }
                                else
                                {
                                    using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                                    {
                                        acRegAppTblRec.Name = "BELDAVIOMarkCablesType";

                                        acRegAppTbl.UpgradeOpen();
                                        acRegAppTbl.Add(acRegAppTblRec);
                                        acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                                    }
                                }

                                BlockTable acBlkTbl;
                                acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                                BlockTableRecord acBlkTblRec;
                                acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                            OpenMode.ForRead) as BlockTableRecord;
                                foreach (ObjectId acObjId in acBlkTblRec)
                                {
                                    // Entities are filtered by class name from the ObjectId, so
                                    // only MText is opened.
                                    if (acObjId.ObjectClass.Name == "AcDbMText")
                                    {
                                        var acMText = (MText)acTrans.GetObject(acObjId, OpenMode.ForRead);

                                        // MText that is not the cable label is erased when its
                                        // GALRIRIOCableTypes xdata holds this cable number, which
                                        // removes older type labels. MText without that xdata is
                                        // skipped.
                                        if (acMText.Text != item.CableNumber)
                                        {
                                            ResultBuffer getRb = acMText.GetXDataForApplication("GALRIRIOCableTypes");
                                            if (getRb != null)
                                            {
                                                // Every typed value is compared as a string,
                                                // including the leading app-name entry. Any value
                                                // equal to the cable number marks the MText for
                                                // erasing.
                                                foreach (var dxfcode in getRb)
                                                    if (dxfcode.Value.ToString() == item.CableNumber)
                                                    {
                                                        acMText.UpgradeOpen();
                                                        acMText.Erase(true);
                                                    }
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }                                        

                                        // Only MText whose whole text equals the cable number is
                                        // tagged. For example, cable "C-101" with type "CAT6"
                                        // gives that MText {1001 BELDAVIOMarkCablesType, 1000
                                        // CAT6}.
                                        if (acMText.Text == item.CableNumber)
                                        {
                                            // Create an Xdata object of type strings
                                            using (ResultBuffer rb = new ResultBuffer())
                                            {
                                                // Adding to the ACAD data record and adding the app name.
                                                rb.Add(new TypedValue(1001, "BELDAVIOMarkCablesType"));
                                                rb.Add(new TypedValue(1000, newLocation));

                                                acMText.UpgradeOpen();
                                                // Setting XData replaces only the BELDAVIOMarkCablesType
                                                // data. Data stored under other app names on the
                                                // same MText stays.
                                                acMText.XData = (ResultBuffer)rb;
                                            }
                                        }
                                    }    
                                }
                                acTrans.Commit();
                            }
                        }
                    }
                    // Refreshing after all cables are written lets the grid read the new type
                    // xdata in one pass.
                    clvm.CableListUpdate();

                    Application.UpdateScreen();
                    Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                    ScanAgain(false);
                    MessageBox.Show("Cable type has been added successfully!");
                }
            }
            catch (System.Exception ex)
            {
                // Errors go to the command line, not to a message box, and no success message is
                // shown.
                acDoc.Editor.WriteMessage(ex.Message);
            }            
        }

        /// <summary>
        /// Stores the edited note text as BELDAVIONote xdata on every model-space block reference that
        /// has a SYSNAME, PATCHNAME, TERMNAME or RACKNAME attribute equal to the note's sysname.
        /// All exceptions are swallowed, so a failed save shows no message.
        /// </summary>
        private void NotesDatagrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc is null) return;
            // A cancelled edit writes nothing, so the drawing keeps its previous note.
            if (e.EditAction == DataGridEditAction.Cancel) return;
            try
            {
                // The selected row is taken as the edited note, and the TextBox holds the new text
                // before it is committed to that Note. If the editing element is not a TextBox, t
                // is null and the resulting exception is swallowed below.
                Note item = (Note)NotesDatagrid.SelectedItem;
                TextBox t = e.EditingElement as TextBox;
                
                using (acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        // Open the RegApp (Name) table record for read
                        RegAppTable acRegAppTbl;
                        acRegAppTbl = acTrans.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;

                        if (acRegAppTbl.Has("BELDAVIONote"))
                        {
                        }
                        else
                        {
                            using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                            {
                                acRegAppTblRec.Name = "BELDAVIONote";

                                acRegAppTbl.UpgradeOpen();
                                acRegAppTbl.Add(acRegAppTblRec);
                                acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                            }
                        }

                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord acBlkTblRec;
                        acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    OpenMode.ForRead) as BlockTableRecord;

                        foreach (ObjectId btrId in acBlkTblRec)
                        {
                            // Only block references in model space are checked. Notes are
                            // therefore not stored on blocks placed in paper space or nested in
                            // other blocks.
                            if (btrId.ObjectClass.Name == "AcDbBlockReference")
                            {
                                // Opened for write with openErased false and
                                // forceOpenOnLockedLayer true, so blocks on locked layers also
                                // receive the note.
                                BlockReference bref = (BlockReference)acTrans.GetObject(btrId, OpenMode.ForWrite, false, true);

                                foreach(ObjectId attr in bref.AttributeCollection)
                                {
                                    AttributeReference attrRef = (AttributeReference)acTrans.GetObject(attr, OpenMode.ForRead);
                                    // Devices, patches, terminals and racks are found by any of
                                    // their name attributes. A block with several matching tags
                                    // simply has its xdata set again with the same text.
                                    if(attrRef.Tag == "SYSNAME" || attrRef.Tag == "PATCHNAME" ||attrRef.Tag == "TERMNAME"|| attrRef.Tag == "RACKNAME")
                                    {
                                        if (attrRef.TextString == item.Sysname)
                                        {
                                            using (ResultBuffer rb = new ResultBuffer())
                                            {
                                                // Adding to the ACAD data record and adding the app name.
                                                rb.Add(new TypedValue(1001, "BELDAVIONote"));
                                                rb.Add(new TypedValue(1000, t.Text));
 
                                                // Assigning XData replaces only this block's
                                                // BELDAVIONote data. An empty note still writes an
                                                // entry, with empty text.
                                                bref.XData = rb;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        acTrans.Commit();
                    }
                }
            }
            catch(System.Exception)
            {

            }
        }

        /// <summary>
        /// Draws cable-type labels for the selected cables, tagged with GALRIRIOCableTypes.
        /// SetCableType_Click later erases those labels by the same app name.
        /// </summary>
        private void AddCableTypeToDrawing_Click(object sender, RoutedEventArgs e)
        {            
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc is null) return;
            IList selectedItems = CableList_Datagrid.SelectedItems;
            // One drawing call per selected row. An empty selection draws nothing and shows no
            // message.
            foreach (CableListItem item in selectedItems)
            {
                CableLinesMethods.AddCableTypeToDrawing(item, "GALRIRIOCableTypes");
            }                
        }

        private void ClearFiltersEQ_Click(object sender, RoutedEventArgs e)
        {
            // The location filter box is cleared as well, because ScanAgain rebuilds the equipment
            // list from the drawing.
            Location_TextBox.Text = "";
            Equipment_Datagrid.ClearFilter();
            ScanAgain(false);
        }

        private void ClearFiltersCL_Click(object sender, RoutedEventArgs e)
        {
            CableList_Datagrid.ClearFilter();
            clvm.CableListUpdate();
        }

        private void LoadDWGsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Picking files replaces the saved floor-plan list. Cancelling keeps the saved list,
            // but the three updates below still run with an empty file list.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = ".dwg";
            openFileDialog1.Filter = "Drawing documents (.dwg)|*.dwg";
            openFileDialog1.Multiselect = true;
            var result = openFileDialog1.ShowDialog();
            List<string> files = new List<string>();
            if (result == true)
            {
                // The cleared list is saved at once, and saved again after the new paths are
                // added.
                Settings.Default.floor_plans.Clear();
                Settings.Default.Save();
                files = openFileDialog1.FileNames.ToList();
            }
            foreach (var item in files)
            {
                Settings.Default.floor_plans.Add(item);
            }
            Settings.Default.Save();
            
            // The trace, route and symbol view models are all rebuilt from the same file list, so
            // they stay in step.
            ctvm.CableTraceUpdate(files);
            crvm.CableRouteUpdate(files);
            svm.SmSymbolUpdate(source, files);
        }
        private void SyncDWGsBTN_Click(object sender, RoutedEventArgs e)
        {
            List<string> files = new List<string>();
            // Reuses the saved paths without a dialog. CheckSymbols then runs against the symbols
            // just rebuilt.
            foreach (var item in Settings.Default.floor_plans)
            {
                files.Add(item);
            }
            ctvm.CableTraceUpdate(files);
            crvm.CableRouteUpdate(files);
            svm.SmSymbolUpdate(source, files);
            CheckSymbols();
        }

        private void ExportCableRoutesBTN_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Collects AVCADAdditionalComponents xdata from the model space of every saved floor
        /// plan, then exports the conduit grid rows, the chosen XML files and those components to a
        /// spreadsheet. Nothing is exported when the XML dialog is cancelled.
        /// </summary>
        private void ExportConduitsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Every grid item is cast to CableRoute when the dialog is confirmed. An item of
            // another type would throw there.
            ItemCollection cableconduits = ConduitsDataGrid.Items;
            List<CableRoute> cableconduitsList = new List<CableRoute>();
            List<string> dwgFiles = new List<string>();
            foreach(string item in Settings.Default.floor_plans)
            {
               dwgFiles.Add(item);
            }

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Select all xml files of conduits";
            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "XML documents (.xml)|*.xml";
            openFileDialog1.Multiselect = true;
            var result = openFileDialog1.ShowDialog();
            List<AdditionalItem> listAdd = new List<AdditionalItem>();
            List<string> dbIsOpenFiles = new List<string>();
            if (result == true)
            {
                var xmlFiles = openFileDialog1.FileNames.ToList();
                foreach (CableRoute item in cableconduits)
                {
                    cableconduitsList.Add((item));
                }
                foreach (string item in dwgFiles)
                {
                    // A side database with no default drawing and no document reads each floor
                    // plan without opening it in the editor.
                    using (Database db = new Database(false, true))
                    {
                        try
                        {
                            // Any failure to read or scan a file, such as the drawing being open
                            // or locked, is caught. The file is then listed, and its components
                            // are left out of the export.
                            db.ReadDwgFile(item, FileShare.Read, false, "");
                            using (Teigha.DatabaseServices.Transaction acTrans = db.TransactionManager.StartTransaction())
                            {
                                BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                             OpenMode.ForRead) as BlockTableRecord;
                                foreach (ObjectId acObjId in acBlkTblRec)
                                {
                                    Teigha.DatabaseServices.Entity ent = (Teigha.DatabaseServices.Entity)acTrans.GetObject(acObjId, OpenMode.ForRead);

                                    // Only entities that carry AVCADAdditionalComponents xdata are
                                    // parsed, and each can contribute several items.
                                    if (ent.GetXDataForApplication("AVCADAdditionalComponents") != null)
                                    {
                                        List<AdditionalItem> cableRoutes = raldadex.XData.CableRoutes.GetXDataList("AVCADAdditionalComponents", ent);
                                        listAdd.AddRange(cableRoutes);
                                    }
                                }
                                acTrans.Commit();
                            }
                        }
                        catch (System.Exception)
                        {
                            dbIsOpenFiles.Add(item);
                        }
                    }
                }

                if(dbIsOpenFiles.Count > 0)
                {
                    // Only file names are shown, not full paths, in a single message after all
                    // files are tried.
                    var fileNames = dbIsOpenFiles.Select(Path.GetFileName);
                    var result2 = "The following files were opened, so some information may not be up-to-date:\n\n" + string.Join("\n", fileNames);
                    MessageBox.Show(result2, "Information");
                }

                // The spreadsheet is written even when some floor plans failed, using what was
                // read from the rest.
                WorkWithExcel.SaveExcel(cableconduitsList, xmlFiles, listAdd);
            }
        }

        /// <summary>
        /// Lets the user pick a route from the cable-trace models, then writes it as BELDAVIORoutes
        /// xdata on each model-space MText whose text equals a selected cable number. Other MText
        /// already routed to that cable number is erased.
        /// </summary>
        private void SetCableRoute_Click(object sender, RoutedEventArgs e)
        {            
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc is null) return;
            try
            {
                // The route choices are the Model values of the loaded cable-trace items. With no
                // floor plans loaded the list is empty.
                List<String> modelList = ctvm.CableTraceItems.Select(x => x.Model).ToList();

                SelectCableTrace sct = new SelectCableTrace(modelList);
                sct.ShowDialog();
                // Closing or cancelling the route dialog returns before any drawing change.
                if (sct.DialogResult != true)
                {
                    return;
                }
                
                string RouteTitle = sct.GetRouteTitle();

                IList selectedItems = CableList_Datagrid.SelectedItems;
                foreach (CableListItem item in selectedItems)
                {
                    using (acDoc.LockDocument())
                    {
                        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                        {
                            // Open the RegApp (Name) table record for read
                            RegAppTable acRegAppTbl;
                            acRegAppTbl = acTrans.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;

                            if (acRegAppTbl.Has("BELDAVIORoutes"))
                            {
                            }
                            else
                            {
                                using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                                {
                                    acRegAppTblRec.Name = "BELDAVIORoutes";

                                    acRegAppTbl.UpgradeOpen();
                                    acRegAppTbl.Add(acRegAppTblRec);
                                    acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                                }
                            }

                            BlockTable acBlkTbl;
                            acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord acBlkTblRec;
                            acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                        OpenMode.ForRead) as BlockTableRecord;

                            foreach (ObjectId acObjId in acBlkTblRec)
                            {
                                if (acObjId.ObjectClass.Name == "AcDbMText")
                                {
                                    // Every MText is opened for write here, unlike the cable-type
                                    // handler, which upgrades only the entities it changes.
                                    var acMText = (MText)acTrans.GetObject(acObjId, OpenMode.ForWrite);

                                    // Older route labels are found by BELDAVIORoutes xdata that holds
                                    // the cable number, and they are erased. Any other MText is
                                    // skipped.
                                    if (acMText.Text != item.CableNumber)
                                    {
                                        ResultBuffer getRb = acMText.GetXDataForApplication("BELDAVIORoutes");
                                        if (getRb != null)
                                        {
                                            // The whole buffer is compared as strings, including
                                            // the app-name entry. Any value equal to the cable
                                            // number erases that MText.
                                            foreach (var dxfcode in getRb)
                                                if (dxfcode.Value.ToString() == item.CableNumber)
                                                {
                                                    acMText.UpgradeOpen();
                                                    acMText.Erase(true);
                                                }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    // For example, choosing route "R1" for cable "C-7" gives the
                                    // MText reading "C-7" the xdata {1001 BELDAVIORoutes, 1000
                                    // R1}.
                                    if (acMText.Text == item.CableNumber)
                                    {                                       
                                        // Create an Xdata object of type strings
                                        using (ResultBuffer rb = new ResultBuffer())
                                        {
                                            // Adding to the ACAD data record and adding the app name.
                                            rb.Add(new TypedValue(1001, "BELDAVIORoutes"));
                                            rb.Add(new TypedValue(1000, RouteTitle));

                                            // Assigning XData replaces only this MText's
                                            // BELDAVIORoutes data, so an earlier route on the
                                            // label is overwritten.
                                            acMText.XData = (ResultBuffer)rb;
                                        }
                                    }
                                }
                            }
                            acTrans.Commit();
                        }
                    }
                }
                clvm.CableListUpdate();

                Application.UpdateScreen();
                Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                ScanAgain(false);
                MessageBox.Show("Cable route has been added successfully!");
            }
            catch (System.Exception ex)
            {
                // Errors are shown in a message box. Cables processed before the error stay
                // written, because each had its own transaction.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
