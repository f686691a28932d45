using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ChangeFilters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : System.Windows.Window
    {
        //Start functions
        #region
        //Function imports table names from database project
        private void GetTablesFromDatabase()
            {
                try
                {
                    // Auxiliary and system tables are left out, so the remaining tables are the
                    // equipment categories offered in TablesComboBox.
                    string selectQuery = "SELECT name " +
                                   " FROM sqlite_master " + 
                                   "WHERE type='table' " +
                                   "AND name IS NOT 'sqlite_sequence' " +
                                   "AND name IS NOT 'Options' " +
                                   "AND name IS NOT 'Options_Hard' " +
                                   "AND name IS NOT 'Full_Table' " +
                                   "AND name IS NOT 'Options_Backup' " +
                                   "AND name IS NOT 'Parameters' " +
                                   "AND name IS NOT 'OptionsHard_Backup' " + 
                                   "ORDER BY name";
                    // Each manufacturer has its own SQLite file in the shared folder, named after
                    // the combo box entry with an .xml extension.
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                               ManufacturerComboBox.SelectedItem.ToString() + 
                               ".xml;Version=3";
                    string name = "name";
                    _tables = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    TablesComboBox.ItemsSource = _tables;
                }
                catch (Exception error)
                {
                    // for debugging
                    ixsato.Logger.Instance.Log("Error: " + error.Message + "\nStackTrace:\n" + error.StackTrace);
                    // On any failure, the error is logged and the category list is emptied rather
                    // than left stale.
                    _tables.Clear();
                    TablesComboBox.ItemsSource = _tables;
                }
            }

            //Imports models from selected table
            private void GetModelsFromDatabase()
            {
                try
                {
                    // Single quotes in the table name are doubled, since the name is embedded in a
                    // quoted literal.
                    string selectQuery = $"SELECT Model from '{TablesComboBox.SelectedItem.ToString().Replace("'", "''")}'";
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                ManufacturerComboBox.SelectedItem.ToString() + 
                                ".xml;Version=3";
                    string name = "Model";
                    _models = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    // Only the displayed list is sorted; _models keeps the database order.
                    DevicesListBox.ItemsSource = _models.OrderBy(x => x);
                }
                catch (Exception)
                {
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            //Imports Model from DB "Full_Table" if possible        
            private void GetModelsFromFull(string searchPattern)
            {
                try
                {
                    // Applying upper() on both sides makes the substring search case-insensitive.
                    // Quotes are doubled to keep the literal intact.
                    string selectQuery = $"SELECT Model FROM Full_Table WHERE upper(Model) LIKE '%{searchPattern.ToUpper().Replace("'", "''")}%' ORDER BY Model";
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                ManufacturerComboBox.SelectedItem.ToString() + 
                                ".xml;Version=3";
                    string name = "Model";
                    _models = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    DevicesListBox.ItemsSource = _models;
                }
                catch (Exception)
                {
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            // Imports Models from Full_Tables of every DB
            private void GetModelsFromAllDatabases(string searchPattern)
            {
                List<string> allResultFromDatabases = new List<string>();
                // _searchEverywhere maps each model to its manufacturer. Add throws on a duplicate
                // model, so the first manufacturer in combo box order wins, although every
                // duplicate still appears in the result list.
                _searchEverywhere.Clear();
                try
                {
                    ItemCollection items = ManufacturerComboBox.Items;
                    foreach (object manufacturerName in items)
                    {
                        // The Parameters entry in the manufacturer list is not a catalogue and is
                        // skipped.
                        if (manufacturerName.ToString() == "Parameters")
                            continue;
                        try
                        {
                            string selectQuery = $"SELECT Model FROM Full_Table WHERE upper(Model) LIKE '%{searchPattern.ToUpper().Replace("'", "''")}%' ORDER BY Model";
                            string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                        manufacturerName + 
                                        ".xml;Version=3";
                            string name = "Model";
                            List<string> resultFromDatabase = Additional.SQLite.ReturnList(connect, selectQuery, name);
                            foreach (string model in resultFromDatabase)
                            {
                                try
                                {
                                    _searchEverywhere.Add(model, manufacturerName.ToString());
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                            }
                            allResultFromDatabases.AddRange(resultFromDatabase);
                        }
                        catch (System.Data.SQLite.SQLiteException)
                        {
                           continue;
                        }
                    }
                    DevicesListBox.ItemsSource = allResultFromDatabases;
                }
                catch (Exception)
                {
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            //Checks which checkboxes are checked and adds theirs string parameters to list.
            private void GetSelectedTypes()
            {
                // These codes must match the connector Layer values, because GetConnectors keeps a
                // non-Full connector only when its Layer is in this list. Selected custom layers
                // are added by their layer name.
                _typeOfSignal.Clear();
                if (VideoDigitalCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("VideoD");
                }
                if (AudioDigitalCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("AudioD");
                }
                if (VideoAnalogCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("VideoA");
                }
                if (AudioAnalogCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("AudioA");
                }
                if (NetworkCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("LAN");
                }
                if (ControlCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("CTRL");
                }
                if (SyncCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Sync");
                }
                if (FibreCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Fibre");
                }
                if (PowerSupplyCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("PWR");
                }
                if (DataCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Data");
                }
                if (PoeCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("PoE");
                }
                if (RfCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("RF");
                }
                if (HybridCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Hybrid");
                }
                if (IntercomCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Intercom");
                }
                foreach (CustomLayer layer in CustomLayerComboBox.Items)
                {
                    if (layer.IsSelected)
                    {
                        _typeOfSignal.Add(layer.Layer);
                    }
                }
            }

            //Creates block of Many type at the given point inside a running transaction
            public void CreateBlock(Transaction tr, string block_name, double X, double Y, GalririoItemCoordinates avc, Additional.Device dv, List<string> hoList, List<string> soList)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                Database db = doc.Database;

                BlockTable acBlkTbl;
                acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId,
                                                    OpenMode.ForRead);
                // A name that is not yet used in the block table is chosen first, and special
                // characters are stripped from it afterwards.
                string block_name_true = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(acBlkTbl, block_name);
                BlockTableRecord AcBlkTblRec = new BlockTableRecord();
                AcBlkTblRec.Name = ChangeFilters.NamesAndSymbols.RemoveSpecialCharacters(block_name_true);

                // The block table was opened for read, so it must be upgraded before a record can
                // be added.
                acBlkTbl.UpgradeOpen();
                Application.UpdateScreen();

                ObjectId Id_true = acBlkTbl.Add(AcBlkTblRec);

                // Registering the new record with the transaction makes it committed or rolled
                // back together with the rest.
                tr.AddNewlyCreatedDBObject(AcBlkTblRec, true);

                DBObjectCollection ents = BlockEntities(avc, Id_true, "Full");

                foreach (Entity entity in ents)
                {
                    AcBlkTblRec.AppendEntity(entity);
                    // Setting Explodable inside the loop has the same effect as setting it once.
                    AcBlkTblRec.Explodable = true;
                    tr.AddNewlyCreatedDBObject(entity, true);
                }

                Point3d pointT = new Point3d(X, Y, 0);
                BlockTableRecord acBlkTblRecPoint = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                // Insert point block
                BlockReference acBlkRef = new BlockReference(pointT, Id_true);
                // The reference must be appended to model space before AddNewlyCreatedDBObject.
                // Attributes are attached to it afterwards, so it has to exist in the database by
                // then.
                acBlkTblRecPoint.AppendEntity(acBlkRef);
                // Change unit scale for block to millimeters:
                acBlkRef.BlockUnit = UnitsValue.Millimeters;

                tr.AddNewlyCreatedDBObject(acBlkRef, true);

                AttributeDefinition ad = new AttributeDefinition();
                // SYSNAME sits 3 units above the origin. The other attributes hang below the
                // block, offset by height and _formConstant.
                AttributeAdd ad1 = new AttributeAdd(ad, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname", new Point3d(0, 3, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad2 = new AttributeDefinition();
                AttributeAdd ad3 = new AttributeAdd(ad2, 2, "LOCATION", dv.Location, "Comment", new Point3d(0, -height - 1 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad4 = new AttributeDefinition();
                AttributeAdd ad5 = new AttributeAdd(ad4, 2, "IP", dv.IP, "Comment", new Point3d(0, -height - 4 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad6 = new AttributeDefinition();
                AttributeAdd ad7 = new AttributeAdd(ad6, 2, "MODEL", _dv.Manufacturer + " " + _dv.Model, "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                // Hard and soft options come from the caller's lists in this overload, not from
                // ToList or ChangeVariable.
                for (int i = 0; i < hoList.Count; i++)
                {
                    AttributeDefinition ad8 = new AttributeDefinition();
                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), hoList.ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                }

                for (int i = 0; i < soList.Count; i++)
                {
                    AttributeDefinition ad10 = new AttributeDefinition();
                    AttributeAdd ad11 = new AttributeAdd(ad10, 2, "OPTION " + (i + 1).ToString(), soList.ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                }

                AttributeDefinition ad12 = new AttributeDefinition();
                AttributeAdd ad13 = new AttributeAdd(ad12, 2, "POWER", (_dv.Power + full_power) + " W", "Comment", new Point3d(0, -height + 2.5 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);
                // This reset stops option power from carrying over into the next block built.
                full_power = 0;

                AttributeDefinition ad14 = new AttributeDefinition();
                AttributeAdd ad15 = new AttributeAdd(ad14, 2, "USER", _dv.User, "Comment", new Point3d(0, -height - 2 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                // The shared hard option list is cleared after each Many block, so the next device
                // starts empty.
                ToList.purgeList();
            }

            //Crates block for inserting in drawing
            public void CreateBlock(string block_name, string filterType)
            {
                LockDocument loc = Application.DocumentManager.MdiActiveDocument.LockDocument();
                using (loc)
                {
                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    if (doc == null) return;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;


                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId,
                                                            OpenMode.ForRead);
                        string block_name_true = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(acBlkTbl, block_name);
                        BlockTableRecord AcBlkTblRec = new BlockTableRecord();
                        AcBlkTblRec.Name = ChangeFilters.NamesAndSymbols.RemoveSpecialCharacters(block_name_true);

                        acBlkTbl.UpgradeOpen();
                        Application.UpdateScreen();

                        ObjectId Id_true = new ObjectId();
                        Id_true = acBlkTbl.Add(AcBlkTblRec);

                        tr.AddNewlyCreatedDBObject(AcBlkTblRec, true);

                        DBObjectCollection ents = BlockEntities(length, Id_true, filterType);

                        foreach (Entity entity in ents)
                        {
                            AcBlkTblRec.AppendEntity(entity);
                            AcBlkTblRec.Explodable = true;
                            tr.AddNewlyCreatedDBObject(entity, true);
                        }

                        blockJig = new MyBlockJig();
                        Point3d pointT;
                        var _dragResult = blockJig.DragMe(AcBlkTblRec.ObjectId, out pointT);
                        // A device without a location is labelled COMM1.
                        if (string.IsNullOrEmpty(_dv.Location))
                        {
                            _dv.Location = "COMM1";
                        }
                        if (string.IsNullOrEmpty(_dv.IP))
                        {
                            _dv.IP = "";
                        }
                        // Only the block reference depends on the drag. The new block definition
                        // and its entities are committed even when the drag is cancelled.
                        if (_dragResult.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            BlockTableRecord acBlkTblRecPoint = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            // Insert point block
                            BlockReference acBlkRef = new BlockReference(pointT, Id_true);
                            acBlkTblRecPoint.AppendEntity(acBlkRef);
                            // Change unit scale for dragging block to millimeters:
                            acBlkRef.BlockUnit = UnitsValue.Millimeters;

                            tr.AddNewlyCreatedDBObject(acBlkRef, true);

                            AttributeDefinition ad = new AttributeDefinition();
                            AttributeAdd ad1 = new AttributeAdd(ad, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname", new Point3d(0, 3, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad2 = new AttributeDefinition();
                            AttributeAdd ad3 = new AttributeAdd(ad2, 2, "LOCATION", _dv.Location, "Comment", new Point3d(0, -height - 1 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad4 = new AttributeDefinition();
                            AttributeAdd ad5 = new AttributeAdd(ad4, 2, "IP", _dv.IP, "Comment", new Point3d(0, -height - 4 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad6 = new AttributeDefinition();
                            AttributeAdd ad7 = new AttributeAdd(ad6, 2, "MODEL", _dv.Manufacturer + " " + _dv.Model, "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                            // After the first placement, the hard option counter moves from 1 to
                            // 2. Both branches write the same attributes from ToList, so only the
                            // counter differs.
                            if (_dv.NumberOfDevicesMoreThanOneHO == 1)
                            {
                                for (int i = 0; i < ToList.getList().Count; i++)
                                {
                                    AttributeDefinition ad8 = new AttributeDefinition();
                                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), ToList.getList().ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                                }
                                _dv.NumberOfDevicesMoreThanOneHO = 2;
                            }
                            else
                            {
                                for (int i = 0; i < ToList.getList().Count; i++)
                                {
                                    AttributeDefinition ad8 = new AttributeDefinition();
                                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), ToList.getList().ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                                }
                            }

                            // The soft option form opens only for the first placement of a device.
                            // After that, the values it stored in ChangeVariable are reused,
                            // written with text height 1 at y = -12-height.
                            if (_dv.NumberOfDevicesMoreThanOneSO == 0)
                            {
                                if (_dv.SoftOptions.Contains("Yes"))
                                {
                                    Options_form(manufacturer, model, AcBlkTblRec, tr, acBlkRef, Database);
                                }
                                _dv.NumberOfDevicesMoreThanOneSO = 1;
                            }
                            else if (_dv.NumberOfDevicesMoreThanOneSO == 1)
                            {
                                // A failure while reading the stored soft options is ignored, so
                                // the block is still placed, just without OPTION attributes.
                                try
                                {
                                    List<string> valuesSO = ChangeVariable.getValueSO();
                                    for (int i = 0; i < valuesSO.Count; i++)
                                    {
                                        string valueSO = valuesSO[i].ToString();
                                        AttributeDefinition ad10 = new AttributeDefinition();
                                        AttributeAdd ad11 = new AttributeAdd(ad10, 1, "OPTION " + (i + 1).ToString(), valueSO, "Comment", new Point3d(0, -12 - height, 0), true, AcBlkTblRec, tr, acBlkRef);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }



                            AttributeDefinition ad12 = new AttributeDefinition();
                            AttributeAdd ad13 = new AttributeAdd(ad12, 2, "POWER", (_dv.Power + full_power) + " W", "Comment", new Point3d(0, -height + 2.5 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);
                            // This reset stops option power from carrying over into the next
                            // placement.
                            full_power = 0;

                            AttributeDefinition ad14 = new AttributeDefinition();
                            AttributeAdd ad15 = new AttributeAdd(ad14, 2, "USER", _dv.User, "Comment", new Point3d(0, -height - 2 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                        }
                        tr.Commit();
                    }
                }
            }

            //Block entities collection for ordinary block type
            private DBObjectCollection BlockEntities(double length, ObjectId btrId, string filterType)
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                Database acCurDb = acDoc.Database;
                DBObjectCollection entColOut = new DBObjectCollection();

                // The hard option dialog opens only on the first placement, while the counter is
                // 0. Later placements reuse the connectors and extra power it left in
                // Change_In_Out and ChangeVariable. This must run before GetConnectors, because it
                // replaces INs and OUTs.
                if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO == 0)
                {
                    Hard_Options_wpf(_dv.Manufacturer, _dv.Model, Database, _dv.INs, _dv.OUTs);
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    // full_power holds the power added by the chosen hard options. It is added to
                    // the device power in the POWER attribute and reset to 0 afterwards.
                    full_power = ChangeVariable.getValueDouble();
                    _dv.NumberOfDevicesMoreThanOneHO = 1;
                }
                else if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO > 0)
                {
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                }

                List<Additional.Connector> toInList = GetConnectors(_dv.INs, filterType);
                List<Additional.Connector> toOutList = GetConnectors(_dv.OUTs, filterType);
                // A non-numeric row height throws here, before any entity is built.
                var spaceH = Convert.ToInt32(SpaceHeightTextBox.Text);
                // With first/last spacing on, every row shifts down by spaceH-4. With a pitch of
                // 5, rows drop by 1 unit. With spacing off, rows start directly at y = -6.
                var space = AddFirstLastSpaceCheckBox.IsChecked.GetValueOrDefault() ? spaceH - 4 : 0;

                BlockHeight(toInList, toOutList);
                if (_dv.BlockForm.Contains("Square"))
                    BordersSquare(entColOut);
                int iIn = 0;
                foreach (var itIn in toInList) // IN 
                {
                    // A SPACE/SPACE entry draws nothing but still uses up one row, leaving a gap
                    // in the column. Only the "Full" filter keeps these entries, because
                    // GetConnectors drops them for any other filter.
                    if (itIn.ConnectorInfo == "SPACE" && itIn.Description == "SPACE")
                    {
                        iIn++;
                    }
                    else
                    {
                        // Quantity comes from the regex as text, so a non-numeric value throws
                        // here and aborts building the whole block.
                        for (int i = 0; i < Convert.ToInt32(itIn.Quantity); i++)
                        {
                            // Row y is -6 - row*spaceH - space. The type label sits 0.5 above it
                            // and the description 0.6 below. With a pitch of 5, row 2 and no
                            // spacing, the type label is at -15.5 and the description at -16.6.
                            AddAttributeDefinition(itIn.Layer, 1.6, new Point3d(-length - 1, -6 - iIn * spaceH + .5 - space, 0), "IN", itIn.ConnectorInfo, itIn.ConnectorInfo, "Type", entColOut);
                            // When a connector has a quantity above 1, each copy's description
                            // gets a two-digit index, such as "HDMI 01" and "HDMI 02". A single
                            // connector keeps its bare description.
                            if (Convert.ToInt32(itIn.Quantity) > 1)
                                AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - iIn * spaceH - .6 - space, 0), "IN", itIn.Description, itIn.Description + " " + (i + 1).ToString("D2"), "Description", entColOut);
                            else
                                AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - iIn * spaceH - .6 - space, 0), "IN", itIn.Description, itIn.Description, "Description", entColOut);
                            ConnectorLines(entColOut, itIn.Layer, "IN", iIn, spaceH);
                            iIn++;
                        }
                    }
                }
                int iOut = 0;
                foreach (var itOut in toOutList) // OUT
                {
                    if (itOut.ConnectorInfo == "SPACE" && itOut.Description == "SPACE")
                    {
                        iOut++;
                    }
                    else
                    {
                        for (int i = 0; i < Convert.ToInt32(itOut.Quantity); i++)
                        {
                            AddAttributeDefinition(itOut.Layer, 1.6, new Point3d(length + 1, -6 - iOut * spaceH + .5 - space, 0), "OUT", itOut.ConnectorInfo, itOut.ConnectorInfo, "Type", entColOut);
                            if (Convert.ToInt32(itOut.Quantity) > 1)
                                AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - iOut * spaceH - .6 - space, 0), "OUT", itOut.Description, itOut.Description + " " + (i + 1).ToString("D2"), "Description", entColOut);
                            else
                                AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - iOut * spaceH - .6 - space, 0), "OUT", itOut.Description, itOut.Description, "Description", entColOut);
                            ConnectorLines(entColOut, itOut.Layer, "OUT", iOut, spaceH);
                            iOut++;
                        }
                    }
                }
                mod_manuf_attribute(entColOut, acCurDb); // Add "manufacturer" attribute definition to Block
                return entColOut;
            }

            //Block entities collection for Many block type
            private DBObjectCollection BlockEntities(GalririoItemCoordinates avc, ObjectId btrId, string filterType)
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                Database acCurDb = acDoc.Database;
                DBObjectCollection entColOut = new DBObjectCollection();

                // The same once-per-device hard option flow applies as in the ordinary block type.
                // The counter is set to 1 here and then moved on by CreateBlock.
                if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO == 0)
                {
                    Hard_Options_wpf(_dv.Manufacturer, _dv.Model, Database, _dv.INs, _dv.OUTs);
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                    _dv.NumberOfDevicesMoreThanOneHO = 1;
                }
                else if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO > 0)
                {
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                }
                // length and height are fields read later by CreateBlock for the attribute
                // offsets, so they must be set before the caller adds attributes.
                length = avc.BlockWidth / 2;
                // The connector strings are joined with no separator before parsing, so each
                // stored part must already be a complete regex match.
                List<Additional.Connector> toInList = GetConnectors(string.Join("", avc.ConnectorsIn), "Full");
                List<Additional.Connector> toOutList = GetConnectors(string.Join("", avc.ConnectorsOut), "Full");
                // Convert.ToInt32 rounds a fractional block height to the nearest integer.
                height = Convert.ToInt32(avc.BlockHeight);
                
                if (_dv.BlockForm.Contains("Square"))
                    BordersSquare(entColOut);
                for (int i = 0; i < toInList.Count; i++) // IN 
                {
                    var itIn = toInList[i];
                    // Distances are looked up by the connector's position in toInList, so
                    // ConnectorsInDistances needs at least as many entries as there are parsed IN
                    // connectors. All copies of one connector share the same distance, less 2.
                    double distIn = avc.ConnectorsInDistances[i]-2;
                    for (int j = 0; j < Convert.ToInt32(itIn.Quantity); j++)
                    {
                        AddAttributeDefinition(itIn.Layer, 1.6, new Point3d(-length - 1, -distIn + .5, 0), "IN", itIn.ConnectorInfo, itIn.ConnectorInfo, "Type", entColOut);
                        if (Convert.ToInt32(itIn.Quantity) > 1)
                            AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -distIn - .6, 0), "IN", itIn.Description, itIn.Description + " " + (j + 1).ToString("D2"), "Description", entColOut);
                        else
                            AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -distIn - .6, 0), "IN", itIn.Description, itIn.Description, "Description", entColOut);
                        // Unlike the ordinary block type, the row argument here is an absolute
                        // distance, and the half width is passed explicitly instead of a row
                        // pitch.
                        ConnectorLines(entColOut, itIn.Layer, "IN", distIn, avc.BlockWidth / 2);
                    }
                }
                for (int i = 0; i < toOutList.Count; i++) // OUT
                {
                    var itOut = toOutList[i];
                    double distOut = avc.ConnectorsOutDistances[i]-2;
                    for (int j = 0; j < Convert.ToInt32(itOut.Quantity); j++)
                    {
                        AddAttributeDefinition(itOut.Layer, 1.6, new Point3d(length + 1, -distOut + .5, 0), "OUT", itOut.ConnectorInfo, itOut.ConnectorInfo, "Type", entColOut);
                        if (Convert.ToInt32(itOut.Quantity) > 1)
                            AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -distOut - .6, 0), "OUT", itOut.Description, itOut.Description + " " + (j + 1).ToString("D2"), "Description", entColOut);
                        else
                            AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -distOut - .6, 0), "OUT", itOut.Description, itOut.Description, "Description", entColOut);
                        ConnectorLines(entColOut, itOut.Layer, "OUT", distOut, avc.BlockWidth / 2);
                    }
                }
                mod_manuf_attribute(entColOut, acCurDb); // Add "manufacturer" attribute definition to Block
                return entColOut;
            }
        
            //Imports connectors from DB to a list
            private List<Additional.Connector> GetConnectors(string connectors, string filterType)
            {
                var connectorsList = new List<Additional.Connector>();
                // Groups 2, 4, 6 and 10 of _connectorsRegex give the layer, quantity, type and
                // description. Changing the pattern's groups shifts these indexes.
                if (_connectorsRegex.IsMatch(connectors))
                {
                    var connectorsMatches = _connectorsRegex.Matches(connectors);
                    foreach (Match match in connectorsMatches)
                    {
                        // Each match is run through the regex again on its own text to read its
                        // groups.
                        var matches = _connectorsRegex.Match(match.Value);

                        var connector = new Additional.Connector();

                        connector.Layer = matches.Groups[2].Value;
                        connector.Quantity = matches.Groups[4].Value;
                        connector.ConnectorInfo = matches.Groups[6].Value;
                        connector.Description = matches.Groups[10].Value;

                        // "Full" keeps every connector, including SPACE placeholders, with no
                        // signal filter. Any other filter value drops placeholders and keeps only
                        // the checked signal types.
                        if (filterType == "Full")
                        {
                            connectorsList.Add(connector);
                        }
                        else
                        {
                            if (connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE")
                            {
                                continue;
                            }
                            else
                                if (_typeOfSignal.Contains(connector.Layer))
                                connectorsList.Add(connector);
                        }
                    }
                }
                return connectorsList;
            }

            //Calculates block height for ordinary block type
            private void BlockHeight(List<Additional.Connector> listIns, List<Additional.Connector> listOuts)
            {
                var spaceH = Convert.ToInt32(SpaceHeightTextBox.Text);
                // Unlike the row offset in BlockEntities, the unchecked case here is -spaceH+4
                // rather than 0, so the height shrinks by the same margin that the checked case
                // adds. With a pitch of 5 this is +1 or -1.
                var space = AddFirstLastSpaceCheckBox.IsChecked.GetValueOrDefault() ? spaceH - 4 : -spaceH + 4;
                int countIn = listIns.Sum(x => Convert.ToInt32(x.Quantity));//number of total inputs
                int countOut = listOuts.Sum(x => Convert.ToInt32(x.Quantity));//number of total outputs

                // The block height is the taller of the two columns: the larger total quantity
                // times the row pitch, plus 8, plus the end spacing. For example, with a pitch of
                // 5, 3 inputs and 4 outputs, this gives 4*5+8-1 = 27 unchecked, or 4*5+8+1 = 29
                // checked.
                height = countIn < countOut ? countOut * spaceH + 8 + space : countIn * spaceH + 8 + space;
            }
            #endregion
        //End functions

    }
}
