using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using DrawRack;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;
using Scheme_Manager.CableList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;


namespace ixsato.CommonMethods
{
    public static class CommonMethods
    {
        private static readonly Regex regex = new Regex("([0-9]+(?:\\.[0-9]+)?)\\\"");

        /// <summary>
        /// Rewrites the location field of every cable label whose A or B end names sysname, keeping
        /// the label's other XData values as they were.
        /// </summary>
        public static void ChangeLocationInCableList(string sysname, string newLocation)
        {
            // Get the current document and database
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;

            Database acCurDb = acDoc.Database;

            using (acDoc.LockDocument())
            {
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                {
                    // Retrieve all cable labels with IDs from the general method
                    List<ObjectId> cableLabels = CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");

                    // Loop through each ObjectId and retrieve the corresponding MText object
                    foreach (ObjectId cableLabelId in cableLabels)
                    {
                        // Get the MText object using its ObjectId
                        MText mtextEntity = (MText)tr.GetObject(cableLabelId, OpenMode.ForRead);

                        // Retrieve the XData for the "BELDAVIOMarkCablesReport" application
                        ResultBuffer xdata = mtextEntity.GetXDataForApplication("BELDAVIOMarkCablesReport");

                        if (xdata == null)
                        {
                            continue;
                        }

                        // Convert the ResultBuffer to an array of TypedValue for easier access
                        TypedValue[] xdataArray = xdata.AsArray();
                        // Labels need the app name, one leading string, then the A and B end
                        // strings; shorter XData is left untouched.
                        if (xdataArray.Length < 4) 
                        {
                            continue;
                        }

                        // Retrieve cable A and end B values from the XData array
                        TypedValue valueRegApp = xdataArray[0]; // First element is the application name
                        TypedValue value1000 = xdataArray[1];

                        string cableA = xdataArray[2].Value.ToString(); // cableAValue
                        string cableB = xdataArray[3].Value.ToString(); // cableBValue


                        // Split cableA and cableB by '|' to access individual components
                        string[] cableAParts = cableA.Split('|');
                        string[] cableBParts = cableB.Split('|');

                        // Check if modifications are made
                        bool isModified = false;

                        // Check cableAParts to see if the sysname matches
                        if (cableAParts.Length > 4 && cableAParts[0] == sysname)
                        {
                            cableAParts[4] = newLocation; // Update location
                            cableA = string.Join("|", cableAParts); // Reconstruct cableA string
                            isModified = true; // Mark as modified
                        }

                        // Check cableBParts to see if the sysname matches
                        if (cableBParts.Length > 4 && cableBParts[0] == sysname)
                        {
                            cableBParts[4] = newLocation; // Update location
                            cableB = string.Join("|", cableBParts); // Reconstruct cableB string
                            isModified = true; // Mark as modified
                        }

                        // If modifications were made, update the entity's XData and Record
                        if (isModified)
                        {
                            // Update XData for the entity
                            mtextEntity.UpgradeOpen();

                            // Create a new ResultBuffer with updated XData
                            using (ResultBuffer updatedXData = new ResultBuffer())
                            {
                                // The whole XData for this app is rebuilt in the same order it was
                                // read, because assigning XData replaces the app's entire list.
                                updatedXData.Add(new TypedValue(1001, valueRegApp.Value.ToString()));   // Application name
                                updatedXData.Add(new TypedValue(1000, value1000.Value.ToString()));
                                updatedXData.Add(new TypedValue(1000, cableA));                          // Updated Cable A
                                updatedXData.Add(new TypedValue(1000, cableB));                          // Updated Cable B

                                // Set the new XData to the entity
                                mtextEntity.XData = updatedXData;
                            }
                        }
                    }
                    // Committing once after the loop writes all label changes together; an
                    // exception before this rolls every one back.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Sets the LOCATION attribute on every model-space block whose SYSNAME, TERMNAME,
        /// PATCHNAME or FRAMENAME value equals sysname, ignoring case.
        /// </summary>
        public static void ChangeLocationOfBlock(string sysname, string location)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    // Define the names of the blocks whose attributes you want to verify
                    HashSet<string> blockNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "SYSNAME", "TERMNAME", "PATCHNAME", "FRAMENAME"
                    };

                    // Iterate through all objects in ModelSpace to find all block references
                    foreach (ObjectId id in btr)
                    {
                        // Comparing the class name skips opening non-block entities at all.
                        if (id.ObjectClass.Name != "AcDbBlockReference") continue;

                        BlockReference blkRef = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                        AttributeCollection attCol = blkRef.AttributeCollection;

                        ObjectId blkObjId = ObjectId.Null; // To store the ObjectId of Location
                        bool foundValidBlock = false; // To track when a valid block is found

                        // Check attributes in the block reference
                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);

                            // Check if this is one of the blocks we're interested in
                            if (blockNames.Contains(attRef.Tag) && attRef.TextString.Equals(sysname, StringComparison.OrdinalIgnoreCase))
                            {
                                foundValidBlock = true; // We found a valid block with the matching name
                            }
                            // Store the ObjectId for Location if the tag is "Location"
                            else if (attRef.Tag.Equals("LOCATION", StringComparison.OrdinalIgnoreCase))
                            {
                                blkObjId = attId; // Store the ObjectId of the Location attribute
                            }

                            // If we found a valid block and a Location attribute, update the location
                            if (foundValidBlock && !blkObjId.IsNull)
                            {
                                AttributeReference blkRef2 = (AttributeReference)tr.GetObject(blkObjId, OpenMode.ForWrite);
                                blkRef2.TextString = location;
                                // Only the first LOCATION attribute found is updated per block.
                                break; // Exit after updating the location
                            }
                        }
                    }
                    tr.Commit();
                }
            }
        }

        public static Tuple<string, string> DivideFullModel(string model)
        {
            // Splits on single spaces only, so "Brand  X" gives an empty model part after the
            // double space is rejoined; a null model throws here.
            string[] partes = model.Split(' ');

            // The first word is the brand; a model with no spaces returns itself as brand and an
            // empty string as model.
            string primerPalabra = partes[0];
            string resto = "";

            for (int i = 1; i < partes.Count(); i++)
            {
                // Rejoins the remaining words with one space between them and no trailing space,
                // e.g. "Acme DSP 400" gives ("Acme", "DSP 400").
                resto += partes[i];
                if (i == partes.Count() - 1)
                {
                    break;
                }
                resto += " ";
            }

            return Tuple.Create(primerPalabra, resto);
        }

        /// <summary>
        /// Collects every model-space block that has a DEPTH attribute as a rack, with depth always
        /// held in millimetres.
        /// </summary>
        public static List<Rack> FindRacks()
        {
            List<Rack> allRacks = new List<Rack>();
            // Captures the leading digits of the depth, so fractional inches like 19.5" yield only
            // 19.
            Regex rx = new Regex(@"(\d+)(.)");

            // Get the current document and database
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            using (acDoc.LockDocument())
            {
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                {
                    // Get the entire block table                    
                    BlockTable acBlkTbl;
                    acBlkTbl = tr.GetObject(acCurDb.BlockTableId,
                                                    OpenMode.ForRead) as BlockTable;

                    // Get the entire model space block
                    BlockTableRecord block;
                    block = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    OpenMode.ForRead) as BlockTableRecord;

                    List<MText> labels = new List<MText>();

                    foreach (ObjectId objId in block)
                    {

                        if (objId.ObjectClass.Name != "AcDbBlockReference") continue;

                        BlockReference blkRef = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);

                        // Get the attribute collection of the block reference
                        AttributeCollection attCol = blkRef.AttributeCollection;

                        // A new Rack is built per block but only added once a DEPTH attribute
                        // parses, so blocks without one are dropped.
                        Rack rack = new Rack();

                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);

                            if (attRef.Tag == "RACKNAME")
                            {
                                rack.RackName = attRef.TextString;
                            }
                            if (attRef.Tag == "RACKVIEW")
                            {
                                rack.View = attRef.TextString;
                            }

                            if (attRef.Tag == "SIZE")
                            {
                                // A non-numeric SIZE leaves the rack's size unset.
                                int size;
                                if (int.TryParse(attRef.TextString, out size))
                                {
                                    rack.Size = size;
                                }
                            }

                            // A DEPTH value that does not parse as a number only drops that block
                            // instead of stopping the search.
                            try
                            {
                                if (attRef.Tag == "DEPTH")
                                {
                                    if (attRef.TextString.Contains("\""))
                                    {
                                        Match match = rx.Match(attRef.TextString);

                                        if (match.Success)
                                        {
                                            // Inch depths are converted to millimetres, e.g. 30"
                                            // becomes 762.
                                            rack.Depth = Convert.ToDouble(match.Groups[1].Value) * 25.4;
                                            rack.Obj = blkRef.ObjectId;
                                            rack.Inches = true;
                                            // RACKNAME, RACKVIEW or SIZE attributes after DEPTH
                                            // still update the rack already added, since it is the
                                            // same object.
                                            allRacks.Add(rack);
                                        }
                                    }
                                    else
                                    {
                                        // Depths without an inch mark are taken as millimetres
                                        // already.
                                        rack.Depth = Convert.ToDouble(attRef.TextString);
                                        rack.Obj = blkRef.ObjectId;
                                        rack.Inches = false;
                                        allRacks.Add(rack);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                    tr.Commit();
                }
            }
            return allRacks;
        }
    }
}
