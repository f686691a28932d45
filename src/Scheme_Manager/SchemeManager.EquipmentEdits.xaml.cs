/*
 * Edits equipment blocks in the active drawing's model space on behalf of the equipment grid. It
 * can toggle a model caption on rack blocks, erase a device's blocks, rename a device and set its
 * location and IP attributes, and carry a rename into the extended data and text of cable labels.
 * Each edit walks model space in one transaction, picks block references by attribute tag and
 * text, and commits once; every method that writes locks the document, and several bracket their
 * work with UnSubscribeToDoc and SubscribeToDoc. The button handlers redraw afterwards.
 * FindVersionsOfBlock separately labels block references by the connector kinds found in their
 * definitions' layer names and numbers duplicate labels.
 */
#region Import

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BetterDataGrid;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Scheme_Manager.CableList;
using Scheme_Manager.EquipmentList;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Application = Bricscad.ApplicationServices.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridRow = System.Windows.Controls.DataGridRow;
using Editor = Bricscad.EditorInput.Editor;
using Exception = System.Exception;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Path = System.IO.Path;

// ReSharper disable CompareOfFloatsByEqualityOperator

#endregion

namespace Scheme_Manager
{
    /// <summary>
    ///     Логика взаимодействия для SchemeManager.xaml
    /// </summary>
    public partial class SchemeManager
    {
        #region Доп. функции

        //Функция возвращает DICTIONARY<ObjectID, string> и расставляет суффиксы (01 v 02... v 10 v 11)
        private Dictionary<ObjectId, string>
            FindVersionsOfBlock(Dictionary<ObjectId, Extents3d> dict)
        {
            // Maps each input block reference id to its connector label; keys come straight from
            // the input, so Add never meets a duplicate key.
            Dictionary<ObjectId, string> dictionary = new Dictionary<ObjectId, string>();
            
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            // Paired with SubscribeToDoc after the transaction has been disposed.
            UnSubscribeToDoc(acCurDb);
            
            // Read-only pass: nothing is written and no document lock is taken, so the commit
            // below only ends the transaction.
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                    OpenMode.ForRead) as BlockTable;
                foreach (KeyValuePair<ObjectId, Extents3d> pair in dict)
                {
                    BlockReference br = (BlockReference)acTrans.GetObject(pair.Key, OpenMode.ForRead);
                    // The definition is found by the reference's Name, so references of the same
                    // definition get the same connector string before numbering.
                    BlockTableRecord btr = acTrans.GetObject(acBlkTbl[br.Name], OpenMode.ForRead) as BlockTableRecord;
                    // Collects the layer of every entity directly inside the definition.
                    var layersList = new List<string>();
                    // ReSharper disable once PossibleNullReferenceException
                    foreach (ObjectId item in btr)
                    {
                        Entity ent = (Entity)acTrans.GetObject(item, OpenMode.ForRead);
                        layersList.Add(ent.Layer);
                    }
                    // Each distinct layer is tested once.
                    var layers = layersList.Distinct();
                    var connList = new List<string>();
                    // Every layer is tested against all seventeen keywords by case-sensitive
                    // substring, so one layer can add several kinds: a layer named "AudioData"
                    // adds both AudioD and Data.
                    foreach (string layer in layers)
                    {
                        if (layer.Contains("VideoD")) connList.Add("VideoD");
                        if (layer.Contains("VideoA")) connList.Add("VideoA");
                        if (layer.Contains("AudioD")) connList.Add("AudioD");
                        if (layer.Contains("AudioA")) connList.Add("AudioA");
                        if (layer.Contains("LAN")) connList.Add("LAN");
                        if (layer.Contains("CTRL")) connList.Add("CTRL");
                        if (layer.Contains("Sync")) connList.Add("Sync");
                        if (layer.Contains("Fibre")) connList.Add("Fibre");
                        if (layer.Contains("Data")) connList.Add("Data");
                        if (layer.Contains("PWR")) connList.Add("PWR");
                        if (layer.Contains("PoE")) connList.Add("PoE");
                        if (layer.Contains("RF")) connList.Add("RF");
                        if (layer.Contains("Hybrid")) connList.Add("Hybrid");
                        if (layer.Contains("Intercom")) connList.Add("Intercom");
                        if (layer.Contains("Rack")) connList.Add("Rack");
                        if (layer.Contains("Term")) connList.Add("Term");
                        if (layer.Contains("Patch")) connList.Add("Patch");
                    }
                    var connections = connList.Distinct();
                    // Builds a comma-joined list without spaces: kinds LAN and PWR give "LAN,PWR";
                    // a definition with no matching layer gives "No Connectors".
                    string connectorsString = "";
                    foreach (string conn in connections)
                    {
                        connectorsString += conn + ",";
                    }
                    if (connectorsString == "") connectorsString = "No Connectors";
                    else connectorsString = connectorsString.Remove(connectorsString.Length - 1);
                    dictionary.Add(br.ObjectId, connectorsString);
                }
                acTrans.Commit();
            }
            SubscribeToDoc(acCurDb);
            // Numbering pass. For entry i, every later entry with the same string gets " 02", "
            // 03" and so on, and entry i gets " 01" if any matched. Renamed entries no longer
            // equal the bare string, so they are not numbered twice. Example: three "LAN,PWR"
            // entries become "LAN,PWR 01", "LAN,PWR 02", "LAN,PWR 03"; a label used once keeps no
            // suffix.
            for (int i = 0; i < dictionary.Count; i++)
            {
                int t = 2;
                bool second = false;
                for (int j = i + 1; j < dictionary.Count; j++)
                {
                    // Whole-string comparison, so the same kinds listed in another order count as
                    // different labels.
                    if (dictionary.ElementAt(i).Value.Equals(dictionary.ElementAt(j).Value))
                    {
                        second = true;
                        string name = dictionary.ElementAt(j).Value;
                        // Numbers below 10 get a leading zero (2 gives " 02", 10 gives " 10"),
                        // which keeps string order equal to number order up to 99.
                        if (t < 10)
                        {
                            dictionary[dictionary.ElementAt(j).Key] = name + " 0" + t.ToString();
                        }
                        else
                        {
                            dictionary[dictionary.ElementAt(j).Key] = name + " " + t.ToString();
                        }
                        t += 1;
                    }
                }
                if (second)
                {
                    dictionary[dictionary.ElementAt(i).Key] = dictionary.ElementAt(i).Value + " 01";
                    second = false;
                }
            }
            // Entries are copied into a new dictionary in label order, using the default string
            // comparer.
            Dictionary<ObjectId, string> sortedDict = dictionary.OrderBy(x => x.Value)
                .ToDictionary(x => x.Key, x => x.Value);
            return sortedDict;
        }

        #endregion
        
        #region Кнопки

        private void ShowModel_Click(object sender, RoutedEventArgs e)
        {
            // Stores the active document in the class field; with no drawing open the handler does
            // nothing.
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // Toggles the model caption on each selected row. Any failure stops the loop without a
            // message, so rows after the failing one are left unchanged.
            // A copy of the selection, which the rescan after the first change clears.
            IList selectedList = Equipment_Datagrid.SelectedItems.Cast<object>().ToList();
            try
            {
                // Each selected object is cast to EquipmentItems; any other type throws here and
                // is swallowed by the catch below.
                foreach (EquipmentItems item in selectedList)
                {
                    string ItemSysname = item.Sysname;
                    SetVisibleAttribute(ItemSysname, "MODEL");
                }
            }
            catch (Exception)
            {
                /*ignore*/
            }
            // The redraw runs after the loop whether it finished or stopped on a failure.
            Application.UpdateScreen();
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            Application.DocumentManager.MdiActiveDocument.Editor.Regen();
        }

        /// <summary>
        /// Asks for confirmation, erases the blocks of every selected device, then rescans the
        /// drawing once.
        /// </summary>
        private void DeleteBlock_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // Only a No answer cancels.
            if (MessageBox.Show("Are you sure want to delete selected items from a drawing?", "Information",
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // Uses the live selection; the rescan that rebuilds the grid runs only after the loop.
            IList selectedList = Equipment_Datagrid.SelectedItems;
            foreach (EquipmentItems item in selectedList)
            {
                string itemSysname = item.Sysname;
                // The MODEL text to match is manufacturer and model joined by one space:
                // Manufacturer "M" and Model "X1" give "M X1".
                string itemModel = item.Manufacturer + ' ' + item.Model;
                DeleteBlockFromModel(itemSysname,itemModel);
            }
            // ScanAgain(false) runs once after all deletions rather than per device.
            ScanAgain(false);
            Application.UpdateScreen();
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            Application.DocumentManager.MdiActiveDocument.Editor.Regen();
        }

        /// <summary>
        /// Erases every model-space block reference that names Sysname, by either of two rules
        /// below; without an open drawing it returns without change.
        /// </summary>
        void DeleteBlockFromModel(string Sysname, string Model)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            UnSubscribeToDoc(acCurDb);
            // Locked because entities are erased.
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                        OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrecord = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId btrItem in btrecord)
                    {
                        // The class name is checked on the id, so only block references are
                        // opened.
                        if (btrItem.ObjectClass.Name != "AcDbBlockReference") continue;
                        BlockReference br = (BlockReference)acTrans.GetObject(btrItem,
                            OpenMode.ForRead);
                        AttributeCollection attsColl = br.AttributeCollection;
                        bool hasSysname = false;
                        bool hasModel = false;
                        ObjectId idModel = ObjectId.Null;
                        ObjectId idSysname = ObjectId.Null;
                        foreach (ObjectId attsItem in attsColl)
                        {
                            AttributeReference attRef =
                                (AttributeReference)acTrans.GetObject(attsItem, OpenMode.ForRead);
                            // RACKNAME, PATCHNAME and TERMNAME match on the name alone, and the
                            // reference is erased at once.
                            if (attRef.Tag.Equals("RACKNAME")
                                || attRef.Tag.Equals("PATCHNAME") || attRef.Tag.Equals("TERMNAME"))
                            {
                                if (attRef.TextString.Equals(Sysname))
                                {
                                    br.UpgradeOpen();
                                    br.Erase(true);
                                    // Stops reading attributes of a reference already erased; the
                                    // model-space walk continues, so every matching reference is
                                    // erased.
                                    break;
                                }
                            }
                            // SYSNAME and FRAMENAME only mark the match; erasing also needs the
                            // MODEL text below.
                            if (attRef.Tag.Equals("SYSNAME") || attRef.Tag.Equals("FRAMENAME"))
                            {
                                if (attRef.TextString.Equals(Sysname))
                                {
                                    hasSysname = true;
                                }
                            }
                            if (attRef.Tag.Equals("MODEL"))
                            {
                                // hasSysname must already be true when MODEL is read, so SYSNAME
                                // or FRAMENAME has to come before MODEL in the attribute order;
                                // otherwise the block is kept.
                                if (attRef.TextString.Equals(Model) & hasSysname)
//Проверка, что прочитали то имя, которое удаляем
                                {
                                    br.UpgradeOpen();
                                    br.Erase(true);
                                    break;
                                }
                            }
                        }
                    }
                    // Erasures reach the drawing only on commit; an exception before this discards
                    // them all.
                    acTrans.Commit();
                }
            }
            SubscribeToDoc(acCurDb);
        }
        
        /// <summary>
        /// Функция настраивает отображение Модели (показать и поменять высоту с позицией, или убрать и вернуть)
        /// </summary>
        void SetVisibleAttribute(string Sysname, string AttributeToShow)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            
            // Locked because attributes are written; unlike the other editors this method does not
            // call UnSubscribeToDoc.
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                        OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrecord = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId btrItem in btrecord)
                    {
                        if (btrItem.ObjectClass.Name != "AcDbBlockReference") continue;
                        BlockReference br = (BlockReference)acTrans.GetObject(btrItem,
                            OpenMode.ForRead);
                        AttributeCollection attsColl = br.AttributeCollection;
                        bool sysname = false;
                        bool rack = false;
                        ObjectId idModel = ObjectId.Null;
                        ObjectId idSysname = ObjectId.Null;
                        foreach (ObjectId attsItem in attsColl)
                        {
                            AttributeReference attRef =
                                (AttributeReference)acTrans.GetObject(attsItem, OpenMode.ForRead);
                            switch (attRef.Tag)
                            {
                                // A SYSNAME attribute counts only if its text equals Sysname and
                                // it is visible; an invisible match is ignored.
                                case "SYSNAME":
                                    if (!attRef.TextString.Equals(Sysname))
                                        break;
                                    if (attRef.Invisible)
                                        break;
                                    sysname = true;
                                    idSysname = attsItem;
                                    break;
                                // The MODEL id is kept whatever its text.
                                case "MODEL":
                                    idModel = attsItem;
                                    break;
                                // Only the presence of a RACK tag matters; its value is not read.
                                case "RACK":
                                    rack = true;
                                    break;
                            }
                        }
                        // Both are needed: a matching visible SYSNAME and a RACK attribute. A
                        // matching block without RACK is left untouched.
                        if (sysname & rack)
                        {
                            AttributeReference model =
                                (AttributeReference)acTrans.GetObject(idModel, OpenMode.ForWrite);
                            AttributeReference sysnameElement =
                                (AttributeReference)acTrans.GetObject(idSysname, OpenMode.ForWrite);
                            // With a gap of 1 and the .5 terms, showing moves the model down 0.5
                            // and the name up 1.5, and hiding moves them back by the same amounts.
                            // Example: name at Y=10 and model at Y=8 become 11.5 and 7.5 when
                            // shown, then 10 and 8 again when hidden.
                            double allignGap = 1;
                            // The current visibility of MODEL picks the direction, so each call
                            // flips the caption.
                            if (model.Invisible)
                            {
                                model.Invisible = false;
                                // Heights are absolute and positions relative; the model height
                                // stays 1.2 after hiding, and the name switches between 1.5 shown
                                // and 2.5 hidden.
                                model.Height = 1.2;
                                model.AlignmentPoint = new Point3d(
                                    model.AlignmentPoint.X,
                                    model.AlignmentPoint.Y - allignGap + .5,
                                    0);
                                sysnameElement.Height = 1.5;
                                sysnameElement.AlignmentPoint = new Point3d(
                                    sysnameElement.AlignmentPoint.X,
                                    sysnameElement.AlignmentPoint.Y + allignGap + .5,
                                    0);
                            }
                            else
                            {
                                model.Invisible = true;
                                model.AlignmentPoint = new Point3d(
                                    model.AlignmentPoint.X,
                                    model.AlignmentPoint.Y + allignGap - .5,
                                    0);
                                sysnameElement.Height = 2.5;
                                sysnameElement.AlignmentPoint = new Point3d(
                                    sysnameElement.AlignmentPoint.X,
                                    sysnameElement.AlignmentPoint.Y - allignGap - .5,
                                    0);
                            }

                            sysname = false;
                            rack = false;
                        }
                    }
                    // All toggles are committed together.
                    acTrans.Commit();
                }
            }
        }
        
        /// <summary>
        /// Устанавливает значения для оборудования
        /// </summary>
        void ChangeDescription(string newSysname, string oldSysname, string Location, string IP)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            UnSubscribeToDoc(acCurDb);
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                        OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrecord = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForRead) as BlockTableRecord;
                    // Every reference whose name matches is edited, not just the first.
                    foreach (ObjectId btrItem in btrecord)
                    {
                        if (btrItem.ObjectClass.Name != "AcDbBlockReference") continue;
                        BlockReference br = (BlockReference)acTrans.GetObject(btrItem,
                            OpenMode.ForRead);
                        AttributeCollection attsColl = br.AttributeCollection;
                        bool rightBlockCheck = false;
                        AttributeReference location = null;
                        foreach (ObjectId attsItem in attsColl)
                        {
                            AttributeReference attRef =
                                (AttributeReference)acTrans.GetObject(attsItem, OpenMode.ForWrite);
                            switch (attRef.Tag)
                            {
                                // Any of the five name tags equal to oldSysname is set to
                                // newSysname and marks the block as the right one.
                                case "SYSNAME":
                                        if (attRef.TextString.Equals(oldSysname))
                                        {
                                            attRef.TextString = newSysname;
                                            rightBlockCheck = true;
                                        }
                                        break;
                                case "FRAMENAME":
                                    if (attRef.TextString.Equals(oldSysname))
                                    {
                                        attRef.TextString = newSysname;
                                        rightBlockCheck = true;
                                    }
                                    break;
                                case "TERMNAME":
                                    if (attRef.TextString.Equals(oldSysname))
                                    {
                                        attRef.TextString = newSysname;
                                        rightBlockCheck = true;
                                    }
                                    break;
                                case "PATCHNAME":
                                    if (attRef.TextString.Equals(oldSysname))
                                    {
                                        attRef.TextString = newSysname;
                                        rightBlockCheck = true;
                                    }
                                    break;
                                case "RACKNAME":
                                    if (attRef.TextString.Equals(oldSysname))
                                    {
                                        attRef.TextString = newSysname;
                                        rightBlockCheck = true;
                                    }
                                    break;
                                // LOCATION and IP are written only after a matching name attribute
                                // has been read, so they must follow it in the attribute order;
                                // values are written even when empty, which clears the attribute.
                                case "LOCATION":
                                    if (rightBlockCheck)
                                    {
                                        attRef.TextString = Location;
                                    }
                                    break;
                                case "IP":
                                    if (rightBlockCheck)
                                    {
                                        attRef.TextString = IP;
                                    }
                                    break;
                            }
                        }
                    }
                    acTrans.Commit();
                }
            }
            // Resubscribed only after the lock is released.
            SubscribeToDoc(acCurDb);
        }
        
        /// <summary>
        /// Overload that sets only LOCATION on blocks naming sysname; unlike the other overload it
        /// does not match RACKNAME and never renames.
        /// </summary>
        void ChangeDescription(string Location, string sysname, bool location)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            UnSubscribeToDoc(acCurDb);
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                        OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrecord = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId btrItem in btrecord)
                    {
                        if (btrItem.ObjectClass.Name != "AcDbBlockReference") continue;
                        BlockReference br = (BlockReference)acTrans.GetObject(btrItem,
                            OpenMode.ForRead);
                        AttributeCollection attsColl = br.AttributeCollection;
                        bool rightBlockCheck = false;
                        AttributeReference locationReference = null;
                        foreach (ObjectId attsItem in attsColl)
                        {
                            AttributeReference attRef =
                                (AttributeReference)acTrans.GetObject(attsItem, OpenMode.ForWrite);
                            // Matching a name tag marks the block but leaves the name unchanged.
                            if ((attRef.Tag == "SYSNAME" || attRef.Tag == "PATCHNAME" || attRef.Tag == "TERMNAME")
                                || attRef.Tag == "FRAMENAME")
                            {
                                if (attRef.TextString == sysname)
                                {
                                    rightBlockCheck = true;
                                }
                            }
                            // The same order rule holds: a LOCATION attribute placed before the
                            // name attribute is not written.
                            if (attRef.Tag == "LOCATION" & rightBlockCheck)
                            {
                                attRef.TextString = Location;
                            }
                        }
                    }
                    acTrans.Commit();
                }
            }
            SubscribeToDoc(acCurDb);
        }

        /// <summary>
        /// Carries a device rename into cable labels: rewrites both ends stored in the extended
        /// data of cable-report labels, then renames advanced-cabling labels whose text is exactly
        /// the old name.
        /// </summary>
        void ChangeSysnameInCableList(string oldSysname, string newSysname)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            using (acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl =
                        acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Open the Block table record Model space for read
                    BlockTableRecord acBlkTblRec =
                        acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as
                            BlockTableRecord;
                    // The device list serves only to look up each cable end's location by Sysname.
                    List<EquipmentItems> list = getListOfItems(acDoc, acCurDb, false).Distinct().ToList();

                    // Labels come from the cable-report registered app name; each is opened for
                    // write, even if it turns out to have no data.
                    var allMtexts = CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");
                    foreach (ObjectId id in allMtexts)
                    {
                        var t = (MText) acTrans.GetObject(id, OpenMode.ForWrite);

                        // Labels without extended data for this app are left untouched.
                        ResultBuffer rs = t.GetXDataForApplication("BELDAVIOMarkCablesReport");
                        if (rs != null)
                        {
                            var reg = new System.Text.RegularExpressions.Regex("([a-zA-z0-9., -/\\\\]+)?([|])?");

                            // Expected layout: value 0 is the app name, 1 a handle string, 2 the
                            // out end and 3 the in end.
                            TypedValue navigation = rs.AsArray()[0];
                            TypedValue handle = rs.AsArray()[1];

                            #region Out
                            // The out end is '|'-separated and fields 0, 1, 2, 4 and 5 are read. A
                            // string with fewer than six fields makes ElementAt throw, which is
                            // not caught here; the transaction is then disposed without commit and
                            // no label changes.
                            string outSysnameLocation = rs.AsArray()[2].Value.ToString();
                            var match = reg.Matches(outSysnameLocation);
                            var outSysname = outSysnameLocation.Split('|').ElementAt(0);
                            var cableName = outSysnameLocation.Split('|').ElementAt(1);
                            var cableLength = outSysnameLocation.Split('|').ElementAt(2);
                            var outport = outSysnameLocation.Split('|').ElementAt(4);
                            // The rebuilt string keeps fields 0, 1, 2 and 5, leaves field 3 empty
                            // and writes the location into field 4; fields after 5 are dropped.
                            // Example: "A|C1|10|x|p|HDMI" with A renamed to B at location R2
                            // becomes "B|C1|10||R2|HDMI".
                            var outporttype = outSysnameLocation.Split('|').ElementAt(5);

                            //Найти новую локацию для устройства, если её там нет, то локация будет пустая
                            if (outSysname == oldSysname) outSysname = newSysname;
                            // Stays empty when the device is not in the list.
                            string outlocation = "";
                            try
                            {
                                // The location is looked up by the name after renaming. An
                                // unknown device throws in First, and the empty location is kept.
                                outlocation = (from x in list
                                    where x.Sysname == outSysname
                                    select x.Location).First();
                            }
                            catch (Exception)
                            {
                                /*ignore*/
                            }

                            //собираем локацию используя новый Sysname и новую локацию
                            outSysnameLocation = string.Format("{0}|{1}|{2}|" + "|" + "{3}|{4}",
                                                               outSysname, cableName, cableLength,
                                                               outlocation, outporttype);
                            #endregion

                            #region In
                            // The in end is handled like the out end, with the same field layout
                            // and the same six-field requirement.
                            string insysnameLocation = rs.AsArray()[3].Value.ToString();
                            var matchin = reg.Matches(insysnameLocation);
                            var insysname = insysnameLocation.Split('|').ElementAt(0);
                            var incableName = insysnameLocation.Split('|').ElementAt(1);
                            var incableLength = insysnameLocation.Split('|').ElementAt(2);
                            var inport = insysnameLocation.Split('|').ElementAt(4);
                            var intype = insysnameLocation.Split('|').ElementAt(5);

                            //Найти новую локацию для устройства, если её там нет, то локация будет пустая
                            if (insysname == oldSysname) insysname = newSysname;
                            string inlocation = "";
                            try
                            {
                                // Looked up by the name after renaming; an unknown device leaves
                                // the location empty.
                                inlocation = (from x in list
                                              where x.Sysname == insysname
                                              select x.Location).First();
                            }
                            catch (Exception)
                            {
                                /*ignore*/
                            }

                            //собираем локацию используя новый Sysname и новую локацию
                            insysnameLocation = string.Format("{0}|{1}|{2}|" + "|" + "{3}|{4}",
                                                               insysname, incableName, incableLength,
                                                               inlocation, intype);
                            #endregion

                            // The new buffer carries the same app name first, so assigning it
                            // replaces this app's data on the label; the handle is written back
                            // unchanged as a string.
                            using (var rsc = new ResultBuffer())
                            {
                                rsc.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, navigation.Value.ToString()));
                                rsc.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, handle.Value.ToString()));
                                rsc.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, outSysnameLocation));
                                rsc.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, insysnameLocation));
                                t.XData = rsc;
                            }
                        }
                    }

                    // Second pass over labels of the advanced-cabling app name; their extended
                    // data is not read.
                    var allAdvancedCables = CableLinesMethods.GetAllCableLabels("BELDAVIOAdvancedCabling");
                    foreach (ObjectId id in allAdvancedCables)
                    {
                        var t = (MText)acTrans.GetObject(id, OpenMode.ForWrite);
                        // Only labels whose text is exactly the old name are rewritten.
                        if (oldSysname != "" && t.Text == oldSysname)
                        {
                            // Since the whole text equals the old name, the new contents are just
                            // newSysname, written as plain text. The empty-name guard also matters
                            // because Replace throws on an empty old value, and it keeps empty
                            // labels from being renamed.
                            t.Contents = t.Text.Replace(oldSysname, newSysname);
                        }
                    }

                    // Both passes commit together, so a failure in either undoes both.
                    acTrans.Commit();
                }
            }
            // Runs after the commit and after the lock is released, so the rewritten labels are
            // already in the database.
            clvm.CableListUpdate();
        }

        #endregion
    }
}
