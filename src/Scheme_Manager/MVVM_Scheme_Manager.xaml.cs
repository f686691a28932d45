/*
 * Keeps the Equipment and Cable List grids of this window and the active drawing in step. Editing
 * an equipment row's Sysname, Location or IP rewrites LOCATION attributes of model-space block
 * references, renames the project attribute and the cable list entries, then calls ScanAgain and
 * redraws. SubscribeToDoc and UnSubscribeToDoc attach and detach document and database handlers
 * that call ScanAgain after commands, inserts, modifications and erasures. ChangeDescription and
 * DeleteBlockFromModel detach those handlers around their own transaction and reattach them
 * afterwards. Cable-list buttons erase a cable's labels and cabling entities, import cable types
 * from an Excel sheet into XData, export the list to Excel with container properties, and jump to
 * either end of a cable. The shared fields acDoc, acCurDb, _oldSysname, _commandName and source
 * link these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Application = Bricscad.ApplicationServices.Application;
using AttributeCollection = Teigha.DatabaseServices.AttributeCollection;
using Exception = System.Exception;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Scheme_Manager.Excel;
using Scheme_Manager.Floorplans;
using Scheme_Manager.EquipmentList;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using ixsato.Properties;
using System.IO;
using DataFormats = System.Windows.DataFormats;
using Scheme_Manager.CableList;
using ixsato.Containers;
using Scheme_Manager.Attributes.Static;
using Newtonsoft.Json;
using Scheme_Manager.Attributes.VM;
using System.Windows.Threading;
using System.Net.Http;

namespace Scheme_Manager {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class SchemeManager : System.Windows.Window {
        /// <summary>
        /// Runs before a cell enters edit mode. Only rows typed Device, Rack, Patch Panel or
        /// Termination Panel can be edited, and any other type cancels the edit. For an allowed row
        /// it stores the Sysname and IP as they are before the edit. EquipmentEdit_End uses
        /// _oldSysname to find the attributes to rewrite, so this handler must run first.
        /// </summary>
        private void EquipmentDatagrid_Update(object sender, DataGridBeginningEditEventArgs e) {
            EquipmentItems row = (EquipmentItems)Equipment_Datagrid.SelectedItem;
            if(row.Type == "Device" || row.Type == "Rack" || row.Type == "Patch Panel" || row.Type == "Termination Panel") {
                _oldSysname = row.Sysname;
                _oldIP = row.IP;
            } else {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Rewrites LOCATION attributes whose text matches "&lt;first&gt;, Row &lt;digits&gt;,
        /// &lt;rest&gt;" and whose first group equals oldLocation. Because the first group is
        /// greedy, it covers everything before the last ", Row n, " segment that still has text
        /// after it. For example, "SW1, Row 3, Slot 2" with oldLocation "SW1" and newLocation "SW2"
        /// becomes "SW2, Row 3, Slot 2". String.Replace swaps every occurrence of oldLocation in
        /// the text, not only the leading group.
        /// </summary>
        private void ChangeFrameCardsLocation(string oldLocation, string newLocation) {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            // The document is locked because this runs from a modeless window and not inside a
            // command. It is the only way the drawing can be written from here.
            using(acDoc.LockDocument()) {
                using(Transaction acTrans = acCurDb.TransactionManager.StartTransaction()) {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for read
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    // Loop through the elements of Model space
                    foreach(ObjectId id in acBlkTblRec) {
                        //Find model space block references
                        if(id.ObjectClass.Name != "AcDbBlockReference") {
                            continue;
                        }
                        // Open the block reference for write
                        BlockReference bRf = acTrans.GetObject(id, OpenMode.ForWrite) as BlockReference;

                        // Get attribute collection been assigned to block reference
                        AttributeCollection attCol = bRf.AttributeCollection;
                        // Get the attribute iterator
                        foreach(ObjectId arId in attCol) {
                            AttributeReference attRef = acTrans.GetObject(arId, OpenMode.ForWrite) as AttributeReference;
                            // Only the LOCATION tag is examined. All other attribute tags pass
                            // through unchanged, even though they were opened for write.
                            switch(attRef.Tag) {
                                //If the attribute is LOCATION.
                                case "LOCATION":
                                    try {
                                        var pattern = @"(.+)(, )(Row )(\d+)(, )(.+)";
                                        var rx = new Regex(pattern);
                                        if(rx.Match(attRef.TextString).Success) {
                                            // The whole leading group must equal oldLocation. A
                                            // text such as "SW10, Row 1, X" is therefore not
                                            // matched when oldLocation is "SW1".
                                            if(rx.Match(attRef.TextString).Groups[1].Value == oldLocation) {
                                                // Open the attribute reference for write and edit it
                                                attRef.TextString = attRef.TextString.Replace(oldLocation, newLocation);
                                            }
                                        }
                                    } catch(Exception) {
                                        // This continue applies to the attribute loop, so a
                                        // failing attribute is skipped and the next one is
                                        // processed.
                                        continue;
                                    }
                                    break;
                            }
                        }
                    }
                    // Without Commit the disposed transaction aborts, and all the attribute
                    // rewrites above are discarded.
                    acTrans.Commit();
                }
            }
        }
        /// <summary>
        /// Runs when a cell edit ends, before the new value is committed to the bound row. Because
        /// of this, row.Location and row.IP still hold the old values here. The column header
        /// chooses between three paths: Sysname, Location or IP. After any of them it clears
        /// _oldSysname, calls ScanAgain, refreshes the project attribute view model from source and
        /// redraws the screen. The cable list rename runs for every Sysname edit that passes the
        /// duplicate check.
        /// </summary>
        private void EquipmentEdit_End(object sender, DataGridCellEditEndingEventArgs e) {
            // This assigns the acDoc field rather than a local variable. SubscribeToDoc and
            // UnSubscribeToDoc read the same field.
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // A cancelled edit (for example, Escape) leaves the drawing and all other state
            // untouched.
            if (e.EditAction == DataGridEditAction.Cancel) return;
            // The edited column is treated as a text column. Its TextBox holds the value that is
            // about to be committed.
            System.Windows.Controls.TextBox editedTextBox = e.EditingElement as System.Windows.Controls.TextBox;
            DataGridColumn dataGridCol = e.Column;
            if (dataGridCol.Header.ToString().Equals("Sysname")) {
                if (editedTextBox.Text != _oldSysname) {
                    // The names come from source, which still contains the edited row's old name.
                    // A new name that equals any row's Sysname is therefore rejected. For example,
                    // with rows SW1 and SW2, renaming SW1 to SW2 shows "SW2 already exists!" and
                    // puts SW1 back.
                    IEnumerable<string> list = source.Select(x => x.Sysname);
                    if (list.Contains(editedTextBox.Text)) {
                        System.Windows.MessageBox.Show($"{editedTextBox.Text} already exists!", "Information", MessageBoxButton.OK);
                        // Writing the old text back into the editing TextBox means the grid
                        // commits the unchanged name.
                        editedTextBox.Text = _oldSysname;
                        return;
                    }
                    EquipmentItems row = (EquipmentItems)Equipment_Datagrid.SelectedItem;
                    if (row.Type == "Rack") {
                        // For a rack, Yes first moves every LOCATION whose part before the first
                        // comma is the old rack name to the new name, using the two-argument
                        // ChangeDescription. Both Yes and No then make the four-argument call with
                        // the new name, the old name, the row's location and its IP.
                        MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to change location of devices inside this rack?", "Information", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.No) {
                            ChangeDescription(editedTextBox.Text, _oldSysname, row.Location, row.IP);
                        }
                        if (result == MessageBoxResult.Yes) {
                            ChangeDescription(_oldSysname, editedTextBox.Text);
                            ChangeDescription(editedTextBox.Text, _oldSysname, row.Location, row.IP);
                        }
                    } else {
                        // For a device, the four-argument call is followed by
                        // ChangeFrameCardsLocation. That call also renames the device where it is
                        // the leading part of a "…, Row n, …" LOCATION text.
                        if (row.Type == "Device") {
                            var selMan = row.Manufacturer;
                            var selModel = row.Model;
                            ChangeDescription(editedTextBox.Text, _oldSysname, row.Location, row.IP);
                            ChangeFrameCardsLocation(_oldSysname, editedTextBox.Text);
                        } else {
                            ChangeDescription(editedTextBox.Text, _oldSysname, row.Location, row.IP);
                        }
                    }
                    try {
                        string activeFilePath = string.Empty;

                        // A separate project attribute file is used only when the setting is on,
                        // its path is non-empty and the file exists. Its directory is then passed
                        // on. Otherwise the path is derived from the drawing's database, and an
                        // empty result skips the rename.
                        if (Settings.Default.UseAnotherProjectAttribute &&
                            !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) &&
                            File.Exists(Settings.Default.ProjectAttributesPath)) {

                            activeFilePath = Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
                        }
                        else {
                            activeFilePath = ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
                        }

                        if (activeFilePath != "")
                            ProjectAttributesMethods.ChangeProjectAttributeSysname(_oldSysname, editedTextBox.Text, activeFilePath);

                    } catch (Exception ex) {
                        // Failures in the project attribute rename go to the command line, so the
                        // rest of the edit handling still runs.
                        acDoc.Editor.WriteMessage("GALRIRIO Message\n" + ex.Message);
                    }
                }
                try {
                    // This is reached for every Sysname edit that passed the duplicate check,
                    // including one where the text did not change. In that case the old and new
                    // names are equal.
                    ChangeSysnameInCableList(_oldSysname, editedTextBox.Text);
                } catch (Exception ex) {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            if (dataGridCol.Header.ToString().Equals("Location")) {
                EquipmentItems row = (EquipmentItems)Equipment_Datagrid.SelectedItem;
                // The row still holds the pre-edit location here, so an unchanged value causes no
                // drawing write.
                if(editedTextBox.Text != row.Location) {
                    // _oldSysname is passed as both the old and the new name, so only the location
                    // part is meant to change.
                    ChangeDescription(_oldSysname, _oldSysname, editedTextBox.Text, row.IP);
                }
            }
            if (dataGridCol.Header.ToString().Equals("IP")) {
                EquipmentItems row = (EquipmentItems)Equipment_Datagrid.SelectedItem;
                if (editedTextBox.Text != row.IP) {
                    // As with Location, the Sysname stays the same and only the IP value differs
                    // in the call.
                    ChangeDescription(_oldSysname, _oldSysname, row.Location, editedTextBox.Text);
                }
            }
            // Clearing the stored name means the next edit depends on EquipmentDatagrid_Update to
            // set it again.
            _oldSysname = "";
            ScanAgain(false);
            Equipment_Datagrid.UnselectAll();
            // ProjectAttributeVMUpdate receives source only after ScanAgain has run.
            pavm.ProjectAttributeVMUpdate(source);
            // The screen update and Regen make the rewritten attribute texts visible in the
            // drawing at once.
            Application.UpdateScreen();
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
        }
        /// <summary>
        /// Rewrites LOCATION attributes whose text before the first comma equals OldRack. A text
        /// with no comma is compared as a whole. For example, "RACK-A, Row 2, U10" with OldRack
        /// "RACK-A" and newRack "RACK-B" becomes "RACK-B, Row 2, U10". Replace swaps every
        /// occurrence of OldRack in the text. The database handlers are detached for the whole
        /// transaction, so these attribute writes do not reach db_ObjectModified_Handler.
        /// </summary>
        private void ChangeDescription(string OldRack, string newRack) {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            UnSubscribeToDoc(acCurDb);
            using(acDoc.LockDocument()) {
                using(Transaction acTrans = acCurDb.TransactionManager.StartTransaction()) {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for read
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    // Loop through the elements of Model space
                    foreach(ObjectId id in acBlkTblRec) {
                        //Find model space block references
                        if(id.ObjectClass.Name != "AcDbBlockReference") {
                            continue;
                        }
                        // Open the block reference for read
                        BlockReference bRf = (BlockReference)acTrans.GetObject(id, OpenMode.ForRead);

                        // Get attribute collection been assigned to block reference
                        AttributeCollection attCol = bRf.AttributeCollection;
                        // Get the attribute iterator
                        foreach(ObjectId arId in attCol) {
                            // Every attribute is opened for write before its tag is checked,
                            // including those that are not LOCATION.
                            AttributeReference attRef = (AttributeReference)acTrans.GetObject(arId, OpenMode.ForWrite);
                            switch(attRef.Tag) {
                                //If the attribute is LOCATION.
                                case "LOCATION":
                                    try {
                                        string ll = attRef.TextString.Split(',')[0];
                                        if(ll == OldRack) {
                                            string z = attRef.TextString.Replace(OldRack, newRack);
                                            attRef.TextString = z;
                                        }
                                    } catch(Exception) {
                                        // A failing attribute is skipped, and the loop moves on to
                                        // the next attribute of the same block.
                                        continue;
                                    }
                                    break;
                            }
                        }
                    }

                    acTrans.Commit();
                }
            }
            // Reattachment goes through SubscribeToDoc, which does nothing when the window is not
            // visible or the acDoc field is null.
            SubscribeToDoc(acCurDb);
        }

        /// <summary>
        /// Colours rows whose non-empty Sysname occurs more than once in source, so duplicates
        /// stand out. Neighbouring duplicate groups alternate between sky blue and light gray. The
        /// flag flips whenever a duplicated row loads with a Sysname different from the last
        /// duplicated one. For example, loading A, A, B, B in that order gives blue, blue, gray,
        /// gray. The result depends on the order in which the grid loads rows.
        /// </summary>
        private void Equipment_DataGrid_LoadingRow(object sender, DataGridRowEventArgs e) {
            SolidColorBrush lightBlue = new SolidColorBrush(Colors.SkyBlue);
            SolidColorBrush lightGray = new SolidColorBrush(Colors.LightGray);
            SolidColorBrush orange = new SolidColorBrush(Colors.Orange);

            // Any exception, such as a DataContext that is not an EquipmentItems, leaves the row's
            // background as it was.
            try {
                EquipmentItems item = (EquipmentItems)e.Row.DataContext;
                // The item.Sysname != "" term makes empty names count zero, so rows without a
                // Sysname are never treated as duplicates.
                int count = source.Count(n => n.Sysname == item.Sysname && item.Sysname != "");
                if (count > 1) {
                    // An empty _highlightSysname means no duplicate has been seen yet, so the
                    // first group keeps the flag's current colour.
                    if (_highlightSysname != item.Sysname && _highlightSysname != "") {
                        _highlightDuplicateRowColor = !_highlightDuplicateRowColor;
                    }
                    if (!_highlightDuplicateRowColor) {
                        e.Row.Background = lightBlue;
                    }
                    else {
                        e.Row.Background = lightGray;
                    }
                    _highlightSysname = item.Sysname;
                }
            }
            catch (Exception) { }
        }
        private void SubscribeToDoc(Database db) {
            // Detaching first prevents double subscription. C# += adds a delegate again even if it
            // is already attached, which would make every event trigger a rescan twice.
            UnSubscribeToDoc(db);
            // Only a shown window follows the drawing; the windows that build one to read its
            // lists never show it.
            if (acDoc == null || db == null || !IsVisible) return;
            acDoc.CommandWillStart += acDoc_CommandStarted;
            acDoc.CommandEnded += acDoc_CommandEnded;
            acDoc.CommandCancelled += acDoc_CommandCancelled;
            db.InsertEnded += db_InsertEnded_Handler;
            db.ObjectModified += db_ObjectModified_Handler;
            db.ObjectAppended += db_ObjectAppended_Handler;
            db.ObjectErased += db_ObjectErased_Handler;
        }
        private void UnSubscribeToDoc(Database db) {
            // Removing a delegate that is not attached has no effect in C#, so this is called
            // freely before writes and on closing.
            if (acDoc == null || db == null) return;
            acDoc.CommandWillStart -= acDoc_CommandStarted;
            acDoc.CommandEnded -= acDoc_CommandEnded;
            acDoc.CommandCancelled -= acDoc_CommandCancelled;
            db.InsertEnded -= db_InsertEnded_Handler;
            db.ObjectModified -= db_ObjectModified_Handler;
            db.ObjectAppended -= db_ObjectAppended_Handler;
            db.ObjectErased -= db_ObjectErased_Handler;
        }
        private void acDoc_CommandStarted(object sender, CommandEventArgs e) {
            // Stores the command's global name, which db_ObjectModified_Handler uses to decide
            // whether a modification should cause a rescan.
            _commandName = e.GlobalCommandName;
        }
        // Objects created after command ends
        private void acDoc_CommandCancelled(object sender, CommandEventArgs e) {
            ScanAgain(false);
        }
        // Moved objects
        private void acDoc_CommandEnded(object sender, CommandEventArgs e) {
            // SCHEMEMANAGER and BELDAVIO end without a rescan.
            if (e.GlobalCommandName.ToUpper() == "SCHEMEMANAGER") return;
            if (e.GlobalCommandName.ToUpper() == "BELDAVIO") return;
            // After FILLRACK or DRAWFREE the stored name is cleared, so db_ObjectModified_Handler
            // ignores modifications until the next command starts. The rescan below still runs.
            if (e.GlobalCommandName.ToUpper() == "FILLRACK" || e.GlobalCommandName.ToUpper() == "DRAWFREE") _commandName = "";
            ScanAgain(false);
        }

        //Objects created after insert ends
        public void db_InsertEnded_Handler(object sender, EventArgs e) {
            ScanAgain(false);
        }

        //Objects edited with right-click menu
        public void db_ObjectModified_Handler(object sender, ObjectEventArgs e) {
            // With no recorded command name, modifications are ignored. This is also the state
            // after FILLRACK or DRAWFREE has ended.
            if (string.IsNullOrEmpty(_commandName)) {
                return;
            } else {
                // FILLRACK and DRAWFREE produce no rescans while they run. Their rescan happens
                // once in acDoc_CommandEnded.
                if (_commandName.ToUpper() == "FILLRACK" || _commandName.ToUpper() == "DRAWFREE") {
                    return;
                }
                else if (_commandName.ToUpper() == "DRAWRACK" || _commandName.ToUpper() == "CREATEPATCH" || _commandName.ToUpper() == "CREATETERM" || _commandName.ToUpper() == "BELDAVIO" || _commandName.ToUpper() == "CHANGEFILTERS") {

                    var rxClassName = e.DBObject.GetRXClass().Name;

                    // For the listed commands, only modified block references trigger a rescan,
                    // and other object types are ignored.
                    if (e.DBObject.GetRXClass().Name != "AcDbBlockReference") {
                        return;
                    }
                    ScanAgain(false);
                } else if (_commandName == "AcDbMText" || _commandName.ToUpper() == "MTEDIT") {
                    ScanAgain(false);
                }
                else {
                    // These four commands never cause a rescan from modifications. Every command
                    // not named in any branch reaches ScanAgain below.
                    if (_commandName.ToUpper() == "MARKCABLES" || _commandName.ToUpper() == "ARR" || _commandName.ToUpper() == "FEATH" || _commandName.ToUpper() == "ABOC") {
                        return;
                    }
                    ScanAgain(false);
                    // After one rescan for an unknown command, the name is set to BELDAVIO so that
                    // later modifications of the same command fall into the block-reference-only
                    // branch instead of rescanning every time.
                    _commandName = "BELDAVIO";
                }
            }
        }
        //Object appended
        public void db_ObjectAppended_Handler(object sender, ObjectEventArgs e) {
           
        }
        //Object erased
        public void db_ObjectErased_Handler(object sender, ObjectErasedEventArgs e) {
            var name = e.DBObject.GetRXClass().Name;
            // Only erased block references trigger a rescan, and other erased objects are ignored.
            if (e.DBObject.GetRXClass().Name != "AcDbBlockReference") {
                return;
            }
            ScanAgain(false);
        }
        //On document close
        public void db_Disposed_Handler(object sender, EventArgs e) {
            ScanAgain(false);
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            // Handlers are detached from the acCurDb field's database when the window closes, so a
            // closed window no longer rescans on drawing events.
            UnSubscribeToDoc(acCurDb);
        }

        private void CL_ScanAgain_Click(object sender, RoutedEventArgs e) {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // Rebuilding the cable list is left to the cable list view model. This handler only
            // requires an active document.
            clvm.CableListUpdate();
        }
        private void RemoveLabel_Click(object sender, RoutedEventArgs e) {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // Answering No leaves the drawing untouched. Only Yes goes on to erase entities.
            if (System.Windows.MessageBox.Show("Are you sure want to delete selected items from a drawing?", "Information", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.No) {
                return;
            }
            // Each selected row's cable number is passed as the key. The grid is refreshed only
            // after all deletions, so the selection is not changed while it is being iterated.
            IList items = CableList_Datagrid.SelectedItems;
            foreach (CableListItem item in items) {
                string s = item.CableNumber;
                DeleteBlockFromModel(s);
            }
            clvm.CableListUpdate();
            Application.UpdateScreen();
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
        }
        /// <summary>
        /// Erases everything in model space that belongs to one cable number, despite the parameter
        /// name. This covers the labels returned by GetAllCableLabels whose text equals the value,
        /// and polylines and MTexts carrying that value under any of three XData applications. All
        /// erasures happen in one transaction with the database handlers detached, so the many
        /// erase events do not each trigger a rescan.
        /// </summary>
        private void DeleteBlockFromModel(string Sysname) {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            Editor editor = acDoc.Editor;
            UnSubscribeToDoc(acCurDb);
            using (acDoc.LockDocument()) {
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction()) {
                    BlockTable acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for read
                    BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    List<ObjectId> allCables = CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");

                    foreach (var id in allCables) {
                        // The ids from GetAllCableLabels are cast straight to MText. A different
                        // object type would throw and end the method before Commit.
                        MText item = (MText)tr.GetObject(id, OpenMode.ForRead);
                        if (item.Text == Sysname) {
                            // UpgradeOpen switches the read-opened label to write, which Erase
                            // requires.
                            item.UpgradeOpen();
                            item.Erase(true);
                            continue;
                        }
                    }

                    // Loop through the elements of Model space
                    foreach (ObjectId id in acBlkTblRec) {
                        //Find model space polylines and multiline texts
                        if (id.ObjectClass.Name != "AcDbPolyline" && id.ObjectClass.Name != "AcDbMText")
                            continue;
                        // Open the entity for read
                        var acEnt = (Entity)tr.GetObject(id, OpenMode.ForRead);
                        // The returned buffer starts with the application name entry, so that name
                        // is compared against the cable number like any other value.
                        var entXData = acEnt.GetXDataForApplication("BELDAVIOAdvancedCabling");
                        if (entXData != null) {
                            var enumerator = entXData.GetEnumerator();
                            while (enumerator.MoveNext()) {
                                // Only the cabling of this very cable number is erased, and
                                // an entity with several matching values only once.
                                if (enumerator.Current.Value.ToString() == Sysname && !acEnt.IsErased) {
                                    // The IsErased check stops a second Erase when several values
                                    // match. It also lets a later application block skip an entity
                                    // that an earlier block already erased.
                                    acEnt.UpgradeOpen();
                                    acEnt.Erase(true);
                                }
                            }
                        }
                        entXData = acEnt.GetXDataForApplication("GALRIRIOLabelsBoundingBox");
                        if (entXData != null) {
                            var enumerator = entXData.GetEnumerator();
                            while (enumerator.MoveNext()) {
                                if (enumerator.Current.Value.ToString() == Sysname && !acEnt.IsErased) {
                                    acEnt.UpgradeOpen();
                                    acEnt.Erase(true);
                                }
                            }
                        }
                        entXData = acEnt.GetXDataForApplication("GALRIRIOCableTypes");
                        if (entXData != null) {
                            var enumerator = entXData.GetEnumerator();
                            while (enumerator.MoveNext()) {
                                if (enumerator.Current.Value.ToString() == Sysname && !acEnt.IsErased) {
                                    acEnt.UpgradeOpen();
                                    acEnt.Erase(true);
                                }
                            }
                        }
                    }

                    tr.Commit();
                }
            }
            // Handlers are reattached only after Commit, so events raised by the commit itself do
            // not trigger rescans.
            SubscribeToDoc(acCurDb);
        }

        /// <summary>
        /// Reads cable types from an Excel sheet and stores each one as XData on the matching cable
        /// label in the drawing. Row 1 must contain a "CableNumber" header and a "CableType" or
        /// "Cable Type" header, matched case-insensitively. Rows 2 to the last row fill a
        /// cable-number-to-type dictionary. Then, for each grid item found in that dictionary,
        /// model-space MTexts are examined to erase old type labels and to tag the label itself.
        /// </summary>
        private void ImportCab_BTN_Click(object sender, RoutedEventArgs e) {
            try {
                Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog {
                    Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                    Title = "Choose an Excel file"
                };
                Dictionary<string, string> cableNumberAndType = new Dictionary<string, string>();
                if (openFileDialog.ShowDialog() == Forms.DialogResult.OK) {

                    string excelPath = openFileDialog.FileName;
                    using (SpreadsheetLight.SLDocument sl = new SpreadsheetLight.SLDocument(excelPath)) {
                        int rowCount = sl.GetWorksheetStatistics().NumberOfRows;
                        int columnNumberCableNumber = -1;
                        int columnNumberCableType = -1;

                        // Find the column indices for "CableNumber" and "CableType"
                        for (int col = 1; col <= sl.GetWorksheetStatistics().NumberOfColumns; col++) {
                            string headerValue = sl.GetCellValueAsString(1, col);
                            if (headerValue.Equals("CableNumber", StringComparison.OrdinalIgnoreCase)) {
                                columnNumberCableNumber = col;
                            } else if (headerValue.Equals("CableType", StringComparison.OrdinalIgnoreCase)) {
                                columnNumberCableType = col;
                            } else if(headerValue.Equals("Cable Type", StringComparison.OrdinalIgnoreCase)) {
                                columnNumberCableType = col;
                            }
                        }

                        // Ensure both columns were found
                        if (columnNumberCableNumber == -1 || columnNumberCableType == -1) {
                            System.Windows.MessageBox.Show("Could not find one or both columns: CableNumber or CableType");
                            return;
                        }

                        // Iterate through the rows, starting after the header row
                        for (int row = 2; row <= rowCount; row++) {
                            string cableNumber = sl.GetCellValueAsString(row, columnNumberCableNumber);
                            string cableType = sl.GetCellValueAsString(row, columnNumberCableType);

                            // Skip empty rows or invalid data
                            if (!string.IsNullOrWhiteSpace(cableNumber)) {
                                // The indexer overwrites earlier entries, so a repeated cable
                                // number keeps its last row's type. For example, rows "C1 / Cat6"
                                // then "C1 / Cat6A" give C1 → Cat6A.
                                cableNumberAndType[cableNumber] = cableType;
                            }
                        }
                    }
                }
                acDoc = Application.DocumentManager.MdiActiveDocument;
                if (acDoc == null) return;
                try {
                    ItemCollection items = CableList_Datagrid.Items;
                    using (acDoc.LockDocument()) {
                        using (Transaction transact = acCurDb.TransactionManager.StartTransaction()) {
                            // Add regapp
                            foreach (CableListItem item in items) {
                                if (cableNumberAndType.ContainsKey(item.CableNumber)) {
                                    RegAppTable acRegAppTbl;
                                    // XData can be attached only under a registered application
                                    // name. The name is therefore added to the RegApp table once,
                                    // inside the same transaction, before any label is tagged.
                                    acRegAppTbl = transact.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                                    if (!acRegAppTbl.Has("BELDAVIOMarkCablesType")) {
                                        using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord()) {
                                            acRegAppTblRec.Name = "BELDAVIOMarkCablesType";
                                            acRegAppTbl.UpgradeOpen();
                                            acRegAppTbl.Add(acRegAppTblRec);
                                            transact.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                                        }
                                    }

                                    BlockTable acBlkTbl = transact.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                                    BlockTableRecord acBlkTblRec = transact.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                                    // The whole of model space is scanned again for each matching
                                    // grid item, so the work grows with items times entities.
                                    foreach (ObjectId id in acBlkTblRec) {
                                        //Find model space multiline texts
                                        if (id.ObjectClass.Name != "AcDbMText")
                                            continue;
                                        var acEnt = (MText)transact.GetObject(id, OpenMode.ForRead);

                                        // MTexts whose text is not this cable number but which
                                        // carry a GALRIRIOCableTypes value equal to it are erased,
                                        // so old type labels for the cable are removed.
                                        if (acEnt.Text != item.CableNumber) {
                                            // Get XData for the specified RegApp
                                            ResultBuffer _mainCountBuffer = acEnt.GetXDataForApplication("GALRIRIOCableTypes");
                                            if (_mainCountBuffer != null) {
                                                var enumerator = _mainCountBuffer.GetEnumerator();
                                                while (enumerator.MoveNext()) {
                                                    if (enumerator.Current.Value.ToString() == item.CableNumber) {
                                                        acEnt.UpgradeOpen();
                                                        acEnt.Erase(true);
                                                    }
                                                }

                                            } else {
                                                // MTexts that have neither the cable number as text
                                                // nor GALRIRIOCableTypes XData are left alone.
                                                continue;
                                            }
                                        }

                                        // The cable label itself receives the type as
                                        // BELDAVIOMarkCablesType XData.
                                        if (acEnt.Text == item.CableNumber) {
                                            using (ResultBuffer rb = new ResultBuffer()) {
                                                // Setting XData with this buffer replaces only the
                                                // BELDAVIOMarkCablesType data. XData of other
                                                // applications on the same label stays in place.
                                                rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "BELDAVIOMarkCablesType"));
                                                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, cableNumberAndType[item.CableNumber]));
                                                acEnt.UpgradeOpen();
                                                acEnt.XData = rb;
                                            }
                                        }
                                    }
                                }
                            }
                            transact.Commit();

                        }
                    }
                    // After Commit the cable list is rebuilt and the screen is redrawn, so the new
                    // types show in the grid.
                    clvm.CableListUpdate();
                    Application.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                    ScanAgain(false);
                    System.Windows.MessageBox.Show("Cable type has been added successfully!");
                }
                catch (Exception) {
                    // A failure while writing to the drawing returns without a message. Only
                    // errors from the dialog or spreadsheet reading reach the outer message box.
                    return;
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports the cable grid to Excel. Before the export, it finds which container blocks
        /// enclose each cable label. A label is tied to every container for which
        /// GalririoContainers.IsInside returns true on the two geometric extents, provided the
        /// container's ApplyTo contains "Cables". The result, keyed by the label's trimmed
        /// contents, is passed to the exporter with the grid rows, the header names and a
        /// model-to-length map built from the cable trace items.
        /// </summary>
        private void ExportCab_BTN_Click(object sender, RoutedEventArgs e) {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            // The field is reset on every click, even when no document is open, so an earlier
            // export's containers are never reused.
            cableProperties = new Dictionary<string, List<GalririoContainer>>();
            if (acDoc == null) return;
            bool includeContainers = true;
            List<BlockReference> containers = new List<BlockReference>();
            List<ObjectId> allCableLabels = CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");
            // The transaction is used only for reading, and its Commit has no drawing changes to
            // save.
            using (Transaction transaction = acDoc.TransactionManager.StartTransaction()) {
                if (includeContainers) {
                    List<ObjectId> avContainersIds = GalririoContainers.GetGALRIRIOContainersIds(acCurDb);
                    foreach (var c in avContainersIds) {
                        BlockReference br = (BlockReference)transaction.GetObject(c, OpenMode.ForRead);
                        containers.Add(br);
                    }
                }

                foreach (ObjectId labelId in allCableLabels) {
                    // Which containers include the cable label
                    MText label = (MText)transaction.GetObject(labelId, OpenMode.ForRead);
                    foreach (var obj in containers) {
                        if (GalririoContainers.IsInside(label.GeometricExtents, obj.GeometricExtents, 1e-6)) {
                            // This object is inside
                            var container = GalririoContainers.FromBlockReference(obj, transaction);
                            if (container.ApplyTo.Contains("Cables")) {
                                // A label inside several qualifying containers gets all of them,
                                // in the order the container ids were returned.
                                if (cableProperties.ContainsKey(label.Contents.Trim())) {
                                    cableProperties[label.Contents.Trim()].Add(container);
                                }
                                else {
                                    cableProperties[label.Contents.Trim()] = new List<GalririoContainer>() { container };
                                }
                            }
                        }
                    }
                }
                transaction.Commit();
            }
            ItemCollection items = CableList_Datagrid.Items;
            List<CableListItem> displayCableListItems = new List<CableListItem>();
            foreach (CableListItem item in items) {
                displayCableListItems.Add(item);
            }
            // These header names, in this order, are passed to the exporter together with the
            // rows.
            List<string> columnNames = new List<string>();
            columnNames.Add("CableNumber");
            columnNames.Add("SysnameOut");
            columnNames.Add("ConnectorOut");
            columnNames.Add("PortOut");
            columnNames.Add("LocationOut");
            columnNames.Add("ModelOut");
            columnNames.Add("SysnameIn");
            columnNames.Add("ConnectorIn");
            columnNames.Add("PortIn");
            columnNames.Add("LocationIn");
            columnNames.Add("ModelIn");
            columnNames.Add("Cable Type");
            columnNames.Add("CableLength");
            columnNames.Add("CableRoutes");

            Dictionary<string, string> model_length = new Dictionary<string, string>();
            foreach (CableTrace i in ctvm.CableTraceItems) {
                // Dictionary.Add throws on a repeated key, so each Model must be unique among the
                // trace items. A repeated one ends the export with an exception.
                model_length.Add(i.Model, i.Length);
            }

            WorkWithExcel.ExportDataGridToExcel(displayCableListItems, "N", columnNames, "Cable List", model_length, cableProperties);
        }

        private void BeginningOfLine_Click(object sender, RoutedEventArgs e) {
            try {
                // With no selection, the cast yields null and reading CableNumber throws. The
                // catch then returns without doing anything.
                CableListItem row = (CableListItem)CableList_Datagrid.SelectedItem;
                // The label is looked up with the cable number and the outgoing end's Sysname.
                GoToLabel(row.CableNumber, row.SysnameOut);
            }
            catch(Exception) {
                return;
            }
        }
        private void EndOfLine_Click(object sender, RoutedEventArgs e) {
            try {
                CableListItem row = (CableListItem)CableList_Datagrid.SelectedItem;
                // Same as BeginningOfLine_Click, but uses the incoming end's Sysname.
                GoToLabel(row.CableNumber, row.SysnameIn);
            }
            catch (Exception) {
                return;
            }
        }
    }
}
