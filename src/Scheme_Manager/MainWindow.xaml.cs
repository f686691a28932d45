/*
 * Scans the model space of the active BricsCAD drawing for equipment blocks and turns their
 * attributes into rows of an equipment grid that can be filtered and exported. getListOfItems
 * reads each block reference's attribute tags, sets per-block flags, and adds a Device, Rack,
 * Termination Panel or Patch Panel row when the tags that category needs were found, then appends
 * aggregated Panel Connector rows. While scanning it also fills shared collections of hard and
 * soft options, connectors, XData assignments and, on request, container properties. ScanAgain
 * clears those collections, rebuilds the grid and the Type and Manufacturer filter lists, and
 * restores the location filter; the Scan and Export buttons both go through it. Three guard flags
 * keep the Type, Manufacturer and Location filters from triggering one another, and GoTo finds the
 * drawing blocks behind a selected row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Scheme_Manager;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System.Windows.Interop;
using Teigha.DatabaseServices;
using System.Windows.Controls;
using Teigha.Geometry;
using System.IO;
using Teigha.LayerManager;
using Bricscad.Runtime;
using Teigha.Runtime;
using ixsato.Containers;
using Teigha.Colors;
using System.CodeDom;
using System.Runtime.Remoting.Messaging;

namespace Scheme_Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    // Клас для роботи з вікном, тут знаходяться всі методи, які пов'язанні з роботою вікна.
    public partial class SchemeManager : Window
    {
        /// <summary>
        /// Counts how often each connector name occurs across every panel's ConnectorsList. The
        /// lists are joined with no separator, one trailing comma is dropped, the text is split on
        /// commas and then grouped. Example: "RJ45,RJ45,LC," and "LC" join to "RJ45,RJ45,LC,LC",
        /// which gives {RJ45: 2, LC: 2}.
        /// </summary>
        Dictionary<string, int> ReturnPanelConnectors()
        {
            string allpanels = "";
            foreach (EquipmentList.Connector str1 in _connectors)
            {
                allpanels += str1.ConnectorsList;
            }

            // Without this, a trailing comma would make Split produce an empty last element, which
            // would be counted under the key "". Only one trailing comma is removed.
            if (allpanels.EndsWith(","))
            {
                allpanels = allpanels.Remove(allpanels.Length - 1);
            }

            List<string> connectorsString = allpanels.Split(',').ToList();
            // With no connectors at all, allpanels is "" and Split returns one empty string, so
            // the result is {"": 1}. getListOfItems skips that key.
            Dictionary<string, int> CountEachConnector = connectorsString.GroupBy(x => x).ToDictionary(g => g.Key, g => g.Count());
            return CountEachConnector;
        }

        /// <summary>
        /// Resets the seventeen tag flags before each block reference's attributes are read, so the
        /// category checks in getListOfItems only see tags found on the current block. The captured
        /// string fields such as _location or _fullModel are not cleared here and keep values from
        /// earlier blocks.
        /// </summary>
        void FalseAllBools()
        {
            sysname = false;
            model = false;
            power = false;
            ip = false;
            location = false;
            rack = false;
            racksize = false;
            rackdepth = false;
            patch = false;
            term = false;
            termdepth = false;
            paneltype = false;
            paneldepth = false;
            panelwidth = false;
            panelheight = false;
            termdescr = false;
            quantity = false;
        }

        /// <summary>
        /// Builds one grid row. Number is always "1" and Description always empty; Quantity comes
        /// from the caller, which passes "1" for drawn equipment and the counted total for panel
        /// connectors.
        /// </summary>
        EquipmentList.EquipmentItems AddEquipmentItemToList(string Type, string Sysname, string Manufacturer,string Model ,string Location, string Power, string IP, string Quantity, bool device)
        {
            EquipmentList.EquipmentItems eq = new EquipmentList.EquipmentItems();
            eq.Type = Type;
            eq.Number = "1";
            eq.Sysname = Sysname;
            eq.Manufacturer = Manufacturer;
            eq.Model = Model;
            eq.Description = "";
            eq.Location = Location;
            eq.Power =  Power;
            eq.Quantity = Quantity;
            eq.IP = IP;
            return eq;
        }

        /// <summary>
        /// Reads model space once and returns the rows for the grid. As side effects it appends to
        /// _assignments, _connectors, _hardOptions and _softOptions. It only appends, so callers
        /// must clear those lists first, as ScanAgain does. When checkContainers is true it also
        /// rebuilds properties, which maps an equipment name to the containers that hold it. An
        /// exception ends the scan early, writes its message to the editor, and returns the rows
        /// collected so far.
        /// </summary>
        List<EquipmentList.EquipmentItems> getListOfItems(Document acDoc, Database acCurDb, bool checkContainers = false)
        {
            List<EquipmentList.EquipmentItems> result = new List<EquipmentList.EquipmentItems>();
            List<BlockReference> Containers = new List<BlockReference>();
            // Paired with SubscribeToDoc after the try/catch, so the subscription is restored both
            // after a normal scan and after an exception that the catch handles.
            UnSubscribeToDoc(acCurDb);
            try
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartOpenCloseTransaction())
                {
                    // properties is cleared only in container mode, so a plain scan leaves the
                    // container data from the last export in place.
                    if (checkContainers)
                    {
                        properties.Clear();
                        // The container block references are collected before the main loop so
                        // that every equipment block can be tested against each of them.
                        List<ObjectId> ContainersIds = GalririoContainers.GetGALRIRIOContainersIds(acCurDb);
                        foreach (ObjectId id in ContainersIds)
                        {
                            BlockReference brContainer = (BlockReference)acTrans.GetObject(id, OpenMode.ForRead);
                            Containers.Add(brContainer);

                        }
                    }

                    BlockTable acBlkTbl;

                    acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for read
                    BlockTableRecord acBlkTblRec;
                    acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    OpenMode.ForRead) as BlockTableRecord;

                    // Only entities directly in model space are scanned; blocks nested in other
                    // blocks or placed in paper space are not seen.
                    foreach (ObjectId acObjId in acBlkTblRec)
                    {
                        Entity acEnt = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;

                        // XData is read before the block-reference check, so any entity type, not
                        // just blocks, can add assignment records.
                        ResultBuffer rb = acEnt.GetXDataForApplication("GALRIRIOEquipmentAssignment");
                        if (rb != null)
                        {
                            TypedValue[] tvs = rb.AsArray();
                            // The first TypedValue of an application's XData is the registered
                            // application name, so reading starts at index 1 and takes Family,
                            // Description and Quantity triples. Example: 7 values give count 2 and
                            // read indices 1–3 and 4–6.
                            int count = (int)(tvs.Length / 3);

                            for (int i = 1, d = 0; d < count; d++)
                            {
                                EquipmentList.EquipmentAssignmentClass data = new EquipmentList.EquipmentAssignmentClass();
                                data.Family = tvs[i].Value.ToString();
                                data.Description = tvs[i + 1].Value.ToString();
                                data.Quantity = tvs[i + 2].Value.ToString();
                                _assignments.Add(data);
                                i = i + 3;
                            }
                        }

                        // Non-block entities stop here. Because of the continue they are also
                        // never added to _listOfSysnamesForOptions at the end of the loop body.
                        if (acObjId.ObjectClass.Name != "AcDbBlockReference")
                        {
                            continue;
                        }
                        BlockReference br = (BlockReference)acTrans.GetObject(acObjId, OpenMode.ForRead);
                        FalseAllBools();
                        Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                        // _sysname is reset so that a block without a SYSNAME attribute records ""
                        // instead of the previous block's name, both in option records and in the
                        // processed-names list.
                        _sysname = "";
                        foreach (ObjectId attId in attCol)
                        {
                            string s = attId.ObjectClass.Name;
                            AttributeReference attRef = (AttributeReference)acTrans.GetObject(attId, OpenMode.ForRead);
                            // Each known tag stores its text and raises its flag. TERM* and PATCH*
                            // depth, width and height tags write to the same _depthOfPanel,
                            // _widthOfPanel and _heightOfPanel fields and flags, so termination
                            // and patch panels share them.
                            switch (attRef.Tag)
                            {
                                case "SYSNAME":
                                    _sysname = attRef.TextString;
                                    sysname = true;
                                    break;
                                case "LOCATION":
                                    _location = attRef.TextString;
                                    location = true;
                                    break;
                                case "IP":
                                    _ip = attRef.TextString;
                                    ip = true;
                                    break;
                                case "MODEL":
                                    _fullModel = attRef.TextString;
                                    model = true;
                                    break;
                                case "POWER":
                                    _power = attRef.TextString;
                                    power = true;
                                    break;
                                case "RACKNAME":
                                    _rackName = attRef.TextString;
                                    rack = true;
                                    break;
                                case "SIZE":
                                    _rackSize = attRef.TextString;
                                    racksize = true;
                                    break;
                                case "DEPTH":
                                    _depthOfRack = attRef.TextString;
                                    rackdepth = true;
                                    break;
                                case "TERMNAME":
                                    _termName = attRef.TextString;
                                    term = true;
                                    break;
                                case "TYPE":
                                    _patchType = attRef.TextString;
                                    paneltype = true;
                                    break;
                                case "TERMDEPTH":
                                    _depthOfPanel = attRef.TextString;
                                    paneldepth = true;
                                    break;
                                case "TERMHEIGHT":
                                    _heightOfPanel = attRef.TextString;
                                    panelheight = true;
                                    break;
                                case "TERMWIDTH":
                                    _widthOfPanel = attRef.TextString;
                                    panelwidth = true;
                                    break;
                                case "FULL DESCRIPTION":
                                    _termDescr = attRef.TextString;
                                    // The connector takes its PanelName from _termName as it
                                    // stands at this point. It is only this block's name if
                                    // TERMNAME came earlier in the attribute collection; otherwise
                                    // it is the value left from an earlier block.
                                    EquipmentList.Connector ddd = new EquipmentList.Connector();
                                    ddd.PanelName = _termName;
                                    ddd.ConnectorsList = _termDescr;
                                    // An entry is skipped when _connectors already contains one
                                    // equal to it, as decided by Connector's equality. Each kept
                                    // entry adds its whole list to the counts in
                                    // ReturnPanelConnectors.
                                    if (!_connectors.Contains(ddd))
                                        _connectors.Add(ddd);
                                    termdescr = true;
                                    break;
                                case "PATCHNAME":
                                    _patchName = attRef.TextString;
                                    patch = true;
                                    break;
                                case "PATCHDEPTH":
                                    _depthOfPanel = attRef.TextString;
                                    paneldepth = true;
                                    break;
                                case "PATCHWIDTH":
                                    _widthOfPanel = attRef.TextString;
                                    panelwidth = true;
                                    break;
                                case "PATCHHEIGHT":
                                    _heightOfPanel = attRef.TextString;
                                    panelheight = true;
                                    break;
                                case "QUANTITY":
                                    _patchQuantity = attRef.TextString;
                                    quantity = true;
                                    break;
                                default:
                                    break;

                            }
                            // Options are recorded per attribute, and only while the current
                            // _sysname has not been processed yet. The first block carrying a
                            // given name supplies its options, and later blocks with that name add
                            // none.
                            if (!_listOfSysnamesForOptions.Contains(_sysname))
                            {
                                // Any tag containing "HARD" becomes a hard option. The parent
                                // model and manufacturer come from _fullModel as it stands, which
                                // depends on MODEL having been read before this attribute.
                                if (attRef.Tag.Contains("HARD"))
                                {
                                    EquipmentList.Option d = new EquipmentList.Option();
                                    d.ParentSysName = _sysname;
                                    // The first word of the model text is treated as the
                                    // manufacturer and the rest as the model. Example: "ABC Model
                                    // 12" gives Manufacturer "ABC" and ParentModel "Model 12".
                                    List<string> parts = _fullModel.Split(' ').ToList();
                                    string newModel = "";
                                    for (int i = 1; i < parts.Count; i++)
                                    {
                                        newModel += parts.ElementAt(i) + " ";
                                    }

                                    // This removes the trailing space that the loop leaves. When
                                    // the model has a single word, newModel is empty and is
                                    // kept empty.
                                    if (newModel.Length > 0)
                                        newModel = newModel.Remove(newModel.Length - 1);
                                    d.ParentModel = newModel;
                                    d.Manufacturer = _fullModel.Split(' ').ElementAt(0);
                                    d.OptionName = attRef.TextString;
                                    _hardOptions.Add(d);
                                }

                                // Tags containing "OPTION" but not "HARD" become soft options, so
                                // a tag such as "HARD OPTION" only goes into the hard list.
                                if (attRef.Tag.Contains("OPTION") && !attRef.Tag.Contains("HARD"))
                                {
                                    EquipmentList.Option d = new EquipmentList.Option();
                                    d.ParentSysName = _sysname;
                                    List<string> parts = _fullModel.Split(' ').ToList();
                                    string newModel = "";
                                    for (int i = 1; i < parts.Count; i++)
                                    {
                                        newModel += parts.ElementAt(i) + " ";
                                    }

                                    if (newModel.Length > 0)
                                        newModel = newModel.Remove(newModel.Length - 1);
                                    d.ParentModel = newModel;
                                    d.Manufacturer = _fullModel.Split(' ').ElementAt(0);
                                    d.OptionName = attRef.TextString;
                                    _softOptions.Add(d);
                                }
                            }

                        }
                        // A device row needs all five of SYSNAME, MODEL, LOCATION, IP and POWER on
                        // this block. A block that also matches another category can produce more
                        // than one row.
                        if (sysname && model && location && ip && power)
                        {
                            List<string> parts = _fullModel.Split(' ').ToList();
                            string newModel = "";
                            for (int i = 1; i < parts.Count; i++)
                            {
                                newModel += parts.ElementAt(i) + " ";
                            }

                            if (newModel.Length > 0)
                                newModel = newModel.Remove(newModel.Length - 1);

                            // Splits _fullModel the same way as the options: the first word
                            // becomes the manufacturer and the remaining words, re-joined, become
                            // the model.
                            EquipmentList.EquipmentItems eq = AddEquipmentItemToList("Device", _sysname, _fullModel.Split(' ').ElementAt(0), newModel, _location, _power, _ip, "1", true);
                            result.Add(eq);



                            if (checkContainers)
                            {
                                foreach (BlockReference brc in Containers)
                                {

                                    // Every container that GalririoContainers.IsBlockInside
                                    // reports as holding this block is considered. A container is
                                    // attached only if FromBlockReference returns one and its
                                    // ApplyTo includes "Devices".
                                    if (GalririoContainers.IsBlockInside(br, brc))
                                    {

                                        GalririoContainer currentContainer = GalririoContainers.FromBlockReference(brc, acTrans);
                                        if (currentContainer == null)
                                        {
                                            continue;
                                        }
                                        if (!currentContainer.ApplyTo.Contains("Devices"))
                                        {
                                            continue;
                                        }

                                        // properties is keyed by the equipment name. A second
                                        // block with the same name, or a second matching
                                        // container, appends to the existing list instead of
                                        // replacing it.
                                        if (!properties.ContainsKey(_sysname))
                                        {
                                            properties[_sysname] = new List<GalririoContainer>() { currentContainer };
                                        }
                                        else
                                        {
                                            properties[_sysname].Add(currentContainer);
                                        }


                                    }

                                }
                            }
                        }
                        // A rack row needs RACKNAME, SIZE and DEPTH. Its width is worked out from
                        // the block geometry rather than from an attribute.
                        if (rack && racksize && rackdepth)
                        {
                            DBObjectCollection entitySet = new DBObjectCollection();
                            // Explode puts copies of the block's entities into entitySet without
                            // adding them to the database. The first line whose length rounds to
                            // 48.3 or 25.4 decides the width; if there is none, the width stays 0.
                            // Example: a line of length 48.27 rounds to 48.3 and gives 483.
                            br.Explode(entitySet);
                            int rackconnectors = 0;
                            foreach (DBObject exp in entitySet)
                            {
                                Entity ent = (Entity)exp;
                                if (exp is Teigha.DatabaseServices.Line)
                                {
                                    Teigha.DatabaseServices.Line line = (Teigha.DatabaseServices.Line)ent;
                                    if (Math.Round(line.Length, 1) == 48.3)
                                    {
                                        rackconnectors = 483;
                                        break;
                                    }
                                    else if (Math.Round(line.Length, 1) == 25.4)
                                    {
                                        rackconnectors = 254;
                                        break;
                                    }
                                }
                                else continue;
                            }
                            string viewport = StaticGeometry.GetAttributeReferenceValue(br, "RACKVIEW");
                            // A rack drawn in side view produces no row. The continue skips the
                            // remaining category checks for this block and the sysname bookkeeping
                            // at the end of the loop body.
                            if (viewport == "SIDE")
                            {
                                continue;
                            }
                            // Example: width 483, SIZE "42" and DEPTH "1000" give the model text
                            // "Rack, width 483, 42 units, depth 1000". Rows are keyed by
                            // _rackName, so the rack's name fills the Sysname column.
                            EquipmentList.EquipmentItems eq = AddEquipmentItemToList("Rack", _rackName, "", $"Rack, width {rackconnectors}, {_rackSize} units, depth {_depthOfRack}", "", "", "", "1", false);

                            if (checkContainers)
                            {
                                foreach (BlockReference brc in Containers)
                                {
                                    if (GalririoContainers.IsBlockInside(br, brc))
                                    {
                                        GalririoContainer currentContainer = GalririoContainers.FromBlockReference(brc, acTrans);
                                        if (currentContainer == null)
                                        {
                                            continue;
                                        }
                                        if (!currentContainer.ApplyTo.Contains("Devices"))
                                        {
                                            continue;
                                        }

                                        if (!properties.ContainsKey(_rackName))
                                        {
                                            properties[_rackName] = new List<GalririoContainer>() { currentContainer };
                                        }
                                        else
                                        {
                                            properties[_rackName].Add(currentContainer);
                                        }

                                    }

                                }
                            }
                            result.Add(eq);
                        }
                        // A termination panel needs TERMNAME, TERMWIDTH, TERMHEIGHT, FULL
                        // DESCRIPTION, TYPE and LOCATION. The depth is not required, so
                        // _depthOfPanel may still hold a value from an earlier block.
                        if (term && panelwidth && panelheight && termdescr && paneltype && location)
                        {
                            EquipmentList.EquipmentItems eq = AddEquipmentItemToList("Termination Panel", _termName, "", $"Term Panel with connectors:{_termDescr}, depth is {_depthOfPanel}", _location, "", "", "1", false);

                            if (checkContainers)
                            {
                                foreach (BlockReference brc in Containers)
                                {
                                    if (GalririoContainers.IsBlockInside(br, brc))
                                    {
                                        GalririoContainer currentContainer = GalririoContainers.FromBlockReference(brc, acTrans);
                                        if (currentContainer == null)
                                        {
                                            continue;
                                        }
                                        if (!currentContainer.ApplyTo.Contains("Devices"))
                                        {
                                            continue;
                                        }

                                        if (!properties.ContainsKey(_termName))
                                        {
                                            properties[_termName] = new List<GalririoContainer>() { currentContainer };
                                        }
                                        else
                                        {
                                            properties[_termName].Add(currentContainer);
                                        }

                                    }

                                }
                            }
                            result.Add(eq);

                        }
                        // A patch panel needs PATCHNAME, the shared width, height and type flags,
                        // QUANTITY and LOCATION. QUANTITY goes into the description text, and the
                        // row's Quantity stays "1".
                        if (patch && panelwidth && panelheight && quantity && paneltype && location)
                        {
                            EquipmentList.EquipmentItems eq = AddEquipmentItemToList("Patch Panel", _patchName, "", $"Patch Panel, Size is {_patchQuantity}, Depth is {_depthOfPanel}, Connectors: {_patchType}", _location, "", "", "1", false);
                            result.Add(eq);

                            if (checkContainers)
                            {
                                foreach (BlockReference brc in Containers)
                                {
                                    if (GalririoContainers.IsBlockInside(br, brc))
                                    {
                                        GalririoContainer currentContainer = GalririoContainers.FromBlockReference(brc, acTrans);
                                        if (currentContainer == null)
                                        {
                                            continue;
                                        }
                                        if (!currentContainer.ApplyTo.Contains("Devices"))
                                        {
                                            continue;
                                        }

                                        if (!properties.ContainsKey(_patchName))
                                        {
                                            properties[_patchName] = new List<GalririoContainer>() { currentContainer };
                                        }
                                        else
                                        {
                                            properties[_patchName].Add(currentContainer);
                                        }

                                    }

                                }
                            }
                        }
                        // Marks this block's name as processed so that later blocks with the same
                        // name add no options. Blocks without SYSNAME add "" here, which blocks
                        // option records with an empty parent from then on.
                        _listOfSysnamesForOptions.Add(_sysname);
                    }

                    // The processed-names list only lasts for one scan, so the next scan collects
                    // options from scratch.
                    _listOfSysnamesForOptions.Clear();
                    // After all blocks are read, each distinct connector name becomes one "Panel
                    // Connector" row whose Quantity is its total count across panels.
                    Dictionary<string, int> CountEachConnector = ReturnPanelConnectors();
                    foreach (KeyValuePair<string, int> kvp in CountEachConnector)
                    {
                        // Skips the "" key that ReturnPanelConnectors produces from empty text or
                        // doubled commas.
                        if (kvp.Key.Equals(""))
                        {
                            continue;
                        }
                        EquipmentList.EquipmentItems eq = AddEquipmentItemToList("Panel Connector", "", "", kvp.Key, "", "", "", kvp.Value.ToString(), false);
                        result.Add(eq);

                    }
                    // Nothing was opened for write, so the commit only ends the read-only
                    // transaction.
                    acTrans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                string mes = ex.Message;
                // The parameters are replaced with the active document, so the message goes to its
                // editor and SubscribeToDoc below works on that document's database.
                acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                acCurDb = acDoc.Database;
                Editor ed = acDoc.Editor;
                ed.WriteMessage(mes);
                // Clears the processed-names list here as well, because an exception skips the
                // clear after the loop.
                _listOfSysnamesForOptions.Clear();
            }
            SubscribeToDoc(acCurDb);
            // After an exception this holds only the rows added before the failure, and no Panel
            // Connector rows.
            return result;
        }

       /// <summary>
       /// Rescans in container mode so that properties is up to date, then passes the grid's rows,
       /// eleven column headers, the notes and the container map to the export, together with the
       /// drawing's folder.
       /// </summary>
       private void Export_BTN_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            ScanAgain(true);
            // Items reflects the grid after ScanAgain, which may have restored a Type,
            // Manufacturer or Location filter, so the export can hold a subset of source.
            ItemCollection collection = Equipment_Datagrid.Items; ;
            List<EquipmentList.EquipmentItems> itemCollection = new List<EquipmentList.EquipmentItems>();
            foreach (EquipmentList.EquipmentItems item in collection)
            {
                itemCollection.Add(item);
            }

            Dictionary<string, List<GalririoContainer>> attachedProperies = properties;
            List<string> columnsNames = new List<string>();
            columnsNames.Add("Type");
            columnsNames.Add("Number");
            columnsNames.Add("Sysname");
            columnsNames.Add("Manufacturer");
            columnsNames.Add("Model");
            columnsNames.Add("Description");
            columnsNames.Add("Quantity");
            columnsNames.Add("Location");
            columnsNames.Add("Power");
            columnsNames.Add("IP");
            columnsNames.Add("Note");
            // acDoc.Name is the drawing's file path, and only its directory is passed on.
            string directory = System.IO.Path.GetDirectoryName(acDoc.Name);
            Excel.WorkWithExcel.ExportDataGridToExcel(itemCollection, "I", columnsNames, "Equipment List", nvm.NotesItems, attachedProperies, directory);
        }

        /// <summary>
        /// Rebuilds the grid from the drawing. The shared collections are cleared first because
        /// getListOfItems only appends to them.
        /// </summary>
        private void ScanAgain(bool checkContainers = false)
        {
            acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            _highlightDuplicateRowColor = false;
            _connectors.Clear();
            _hardOptions.Clear();
            _softOptions.Clear();
            _assignments.Clear();
            // The location filter is saved before the box is cleared. Clearing fires TextChanged,
            // which with empty text shows the full source, and the saved text is put back later so
            // the filter applies to the new rows.
            _oldLocation = Location_TextBox.Text;
            Location_TextBox.Clear();
            origin.Clear();
            // origin is replaced by the new scan result. SetSourceToDataGrid is then called before
            // source is bound to the grid.
            origin = getListOfItems(acDoc, acCurDb, checkContainers);
            SetSourceToDataGrid();
            try
            {
                Equipment_Datagrid.ItemsSource = source;
            }
            catch (System.Exception)
            {
                return;
            }
            // The conditional writes 0 into SelectedIndex when nothing is selected, then passes
            // the index on. This way FillCombobox restores the previous selection, or "No Filter"
            // on the first scan.
            FillCombobox(Type_ComboBox, "Type", Type_ComboBox.SelectedIndex == -1 ? Type_ComboBox.SelectedIndex = 0 : Type_ComboBox.SelectedIndex);
            FillCombobox(Manufacturer_ComboBox, "Manufacturer", Manufacturer_ComboBox.SelectedIndex == -1 ? Manufacturer_ComboBox.SelectedIndex = 0 : Manufacturer_ComboBox.SelectedIndex);
            // Setting the text again fires TextChanged, which reapplies the location filter to the
            // rebuilt rows.
            if (_oldLocation != "")
            {
                Location_TextBox.Text = _oldLocation;
            }
            Equipment_Datagrid.SelectedIndex = -1;
            // The notes view model is refreshed from the full source, not from the filtered grid
            // rows.
            nvm.NotesViewModelUpdate(source);
        }

        /// <summary>
        /// A plain scan without container checks, so properties keeps whatever the last export
        /// collected.
        /// </summary>
        private void Scan_BTN_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            ScanAgain(false);
        }

        /// <summary>
        /// _manuf and _locationDevice are set only while another filter handler is running, so this
        /// handler does nothing when the change comes from resetting controls. Example: choosing a
        /// Type sets _typeDevice, clears the location text and resets Manufacturer, and both of
        /// those handlers return at once before the Type filter applies.
        /// </summary>
        private void Type_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_manuf || _locationDevice)
            {

            }
            else
            {
                _typeDevice = true;
                Location_TextBox.Text = "";
                Manufacturer_ComboBox.SelectedIndex = 0;
                FilterList(Type_ComboBox, "Type");
                _typeDevice = false;
            }
        }

        /// <summary>
        /// Mirrors the Type handler: it resets the location text and Type to "No Filter" under the
        /// _manuf guard, then filters on Manufacturer.
        /// </summary>
        private void Manufacturer_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_typeDevice || _locationDevice)
            {

            }
            else
            {
                _manuf = true;
                Location_TextBox.Text = "";
                Type_ComboBox.SelectedIndex = 0;
                FilterList(Manufacturer_ComboBox, "Manufacturer");
                _manuf = false;
            }
        }

        /// <summary>
        /// Any edit resets both combo boxes under the _locationDevice guard, so only one filter is
        /// active at a time. The handler does nothing when no drawing is open.
        /// </summary>
        private void Location_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            if (_typeDevice || _manuf)
            {

            }
            else
            {
                _locationDevice = true;
                Manufacturer_ComboBox.SelectedIndex = 0;
                Type_ComboBox.SelectedIndex = 0;
                FilterList(Location_TextBox, "Location");
                _locationDevice = false;
            }
        }

        /// <summary>
        /// A null selection or "No Filter" shows the full source. Otherwise it keeps the rows whose
        /// column, read through the item indexer, equals the selected text, sorted by Sysname.
        /// </summary>
        private void FilterList(ComboBox comboBox, string parameter)
        {
            if(comboBox.SelectedItem == null || comboBox.SelectedItem.ToString() == "No Filter")
            {
                SetSourceToDataGrid();
                Equipment_Datagrid.ItemsSource = source;
            }
            else
            {
                List<EquipmentList.EquipmentItems> FilteredList = source.Where(x => x[parameter].Equals(comboBox.SelectedItem.ToString())).OrderBy(x => x.Sysname).ToList();

                Equipment_Datagrid.ItemsSource = FilteredList;
            }
            _selectedValue = "";
        }

        /// <summary>
        /// Matches the text as a case-insensitive substring of the column. Example: "srv" matches
        /// "Server Room". Empty text shows the full source.
        /// </summary>
        private void FilterList(TextBox textBox, string parameter)
        {
            if(textBox.Text == "")
            {
                SetSourceToDataGrid();
                Equipment_Datagrid.ItemsSource = source;
            }
            else
            {
                List<EquipmentList.EquipmentItems> FilteredList = source.Where(x => x[parameter].ToString().ToUpper().Contains(textBox.Text.ToUpper())).OrderBy(x => x.Sysname).ToList();

                Equipment_Datagrid.ItemsSource = FilteredList;
            }
            _selectedValue = "";
        }

        /// <summary>
        /// Builds the filter choices from the distinct values of one column in source. Empty values
        /// are dropped, the rest are sorted and "No Filter" is placed first. Example: Device, Rack,
        /// Rack and "" give ["No Filter", "Device", "Rack"].
        /// </summary>
        private void FillCombobox(ComboBox combobox, string Type, int selectedIndex)
        {
            List<string> comboboxItems = new List<string>();
            foreach (EquipmentList.EquipmentItems item in source)
            {
                if (comboboxItems.Contains(item[Type].ToString())) { }
                else
                    comboboxItems.Add(item[Type].ToString());
            }
            comboboxItems.Remove("");
            comboboxItems.Sort();
            comboboxItems.Insert(0, "No Filter");
            
            combobox.ItemsSource = comboboxItems;
            // Replacing ItemsSource clears the selection. Setting index 0 first and then the saved
            // index brings back the previous choice, and setting SelectedIndex fires the
            // SelectionChanged handlers, which reapply the filter.
            combobox.SelectedIndex = 0;
            combobox.SelectedIndex = selectedIndex;
        }

        private void GoTo_Click(object sender, RoutedEventArgs e)
        {
            Document document = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (document == null) return;
            Teigha.DatabaseServices.Database db = document.Database;
            Editor ed = document.Editor;
            try
            {
                // With no row selected this cast gives null and the next line throws. The empty
                // catch then ends the command without a message.
                EquipmentList.EquipmentItems item = (EquipmentList.EquipmentItems)Equipment_Datagrid.SelectedItem;
                string Sysname = item.Sysname;
                // Finds every model-space block whose name attribute matches, then gets version
                // data for those blocks before opening the modal SelectFilter dialog with both
                // maps.
                Dictionary<ObjectId, Teigha.DatabaseServices.Extents3d> ListOfBlocks = ScanDrawingToFindBlock(Sysname);
                Dictionary<ObjectId, string> ListOfVersions = FindVersionsOfBlock(ListOfBlocks);
                SelectFilter selectFilter = new SelectFilter(ListOfBlocks, ListOfVersions, item.Sysname);
                selectFilter.ShowDialog();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Returns each model-space block reference that has a SYSNAME, TERMNAME, PATCHNAME or
        /// RACKNAME attribute exactly equal to Sysname (case-sensitive), mapped to its geometric
        /// extents. Exceptions pass to the caller, and the finally block restores the document
        /// subscription first.
        /// </summary>
        Dictionary<ObjectId, Teigha.DatabaseServices.Extents3d> ScanDrawingToFindBlock(string Sysname)
        {
            Dictionary<ObjectId, Teigha.DatabaseServices.Extents3d> result = new Dictionary<ObjectId, Teigha.DatabaseServices.Extents3d>();
            Document document = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = document.Database;
            Editor ed = document.Editor;
            UnSubscribeToDoc(db);

            try
            {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt;
                bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                // Open the Block table record Model space for read
                BlockTableRecord btr;
                btr = tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                                OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId objId in btr)
                {
                    Entity ent = (Entity)tr.GetObject(objId, OpenMode.ForRead);
                    if (ent is BlockReference)
                    {
                        BlockReference br = (BlockReference)ent;
                        Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                            // The match is tested per attribute, so one block's ObjectId is added
                            // once for each name tag that equals Sysname.
                            switch (attRef.Tag)
                            {
                                case "SYSNAME":
                                    if (attRef.TextString.Equals(Sysname))
                                        result.Add(br.ObjectId, br.GeometricExtents);
                                    break;
                                case "TERMNAME":
                                    if (attRef.TextString.Equals(Sysname))
                                        result.Add(br.ObjectId, br.GeometricExtents);
                                    break;
                                case "PATCHNAME":
                                    if (attRef.TextString.Equals(Sysname))
                                        result.Add(br.ObjectId, br.GeometricExtents);
                                    break;
                                case "RACKNAME":
                                    if (attRef.TextString.Equals(Sysname))
                                        result.Add(br.ObjectId, br.GeometricExtents);
                                    break;
                            }
                        }
                    }
                }
                // Only reads were made, so the commit just closes the transaction.
                tr.Commit();
            }
            }
            finally
            {
                SubscribeToDoc(db);
            }
            return result;
        }

    }
}
