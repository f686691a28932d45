/*
 * Builds a schematic block for one device in the active drawing. It turns the device's input and
 * output connector strings into Connector records. It then draws a bordered box with a labelled
 * stub line for each connector row, plus centred manufacturer and model labels, all as constant
 * attribute definitions of a new block definition. CreateBlock calls BlockEntities, which must
 * call BlockHeight before BordersSquare and the row helpers because they read the static height
 * field. After the user drags the block into place, CreateBlock inserts a reference in model space
 * and attaches per-instance attributes positioned with the same height.
 */
using BELDAVIO;
using Scheme_Manager.BELDAVIOLight.Additional;
using ChangeVariable = Scheme_Manager.ChangeVariable;
using ixsato.Properties;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using ixsato.SHARED;

namespace ChangeFilters
{
    class BlockCreator
    {
        private List<int> position_chosen = new List<int>();
        /// <summary>
        /// Device being drawn; CreateBlock replaces it with the caller's device, and every later
        /// helper reads connector strings, manufacturer and model from it.
        /// </summary>
        private Device _dv = new Device();
        /// <summary>
        /// Matches one connector entry. Group 2 is the layer before the colon and group 4 the digit
        /// count after it. Group 6 is the text between the underscore and the opening parenthesis,
        /// and group 10 the text after that parenthesis up to an optional backslash, which is
        /// consumed so consecutive entries match one after another.
        /// </summary>
        private Regex _connectorsRegex = new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");
        
        /// <summary>
        /// Static initialisers read SharedData only once per type, so CreateBlock reads these three
        /// values again on each call.
        /// </summary>
        private static double length = SharedData.Length;
        private static double connHeight = SharedData.Height;
        private static bool addSpace = SharedData.AddFLSpace;

        /// <summary>
        /// Box height in drawing units, written by BlockHeight and read by BordersSquare and the
        /// attribute offsets in CreateBlock; being static, it is shared by every instance.
        /// </summary>
        private static int height;
        private static string Ins1;
        private static string Outs1;
        private static List<string> _typeOfSignal;
        private static int number;
        private static int sum_ins;
        private static int sum_outs;
        private static int temps;
        private static int temp_ints;
        private static int temp_outs;
        private static string Description;
        private static string Type;
        private static string Layer_in;
        private static string Layer_out;
        private static int number_ins;
        private static int number_outs;
        private static string manuf;
        private static string mod;

        /// <summary>
        /// typeOfSignal picks which connector layers are drawn unless filterType is "Full", and it
        /// also switches the IP and POWER attribute calls; manuf is the manufacturer label text.
        /// </summary>
        public void CreateBlock(List<string> typeOfSignal, Device dv, string filterType, string manuf)
        {
            length = SharedData.Length;
            connHeight = SharedData.Height;
            addSpace = SharedData.AddFLSpace;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                _dv = dv;
                _typeOfSignal = typeOfSignal;
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                    return;

                Database db = doc.Database;
                Editor ed = doc.Editor;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);

                    string nameNewBlock = NamesAndSymbols.GetBlockNameForInserting(bt, dv.BlockName);

                    BlockTableRecord btr = new BlockTableRecord();
                    btr.Name = NamesAndSymbols.RemoveSpecialCharacters(nameNewBlock);

                    // The table is opened for write only now, and the record must be added to it
                    // before AddNewlyCreatedDBObject registers it with the transaction.
                    bt.UpgradeOpen();
                    Application.UpdateScreen();
                    ObjectId btrId = bt.Add(btr);
                    trans.AddNewlyCreatedDBObject(btr, true);

                    // BlockEntities also sets height, which every attribute position below depends
                    // on.
                    DBObjectCollection ents = BlockEntities(length, connHeight, btrId, filterType, manuf);

                    foreach (Entity e in ents)
                    {
                        btr.AppendEntity(e);
                        btr.Explodable = true;
                        trans.AddNewlyCreatedDBObject(e, true);
                    }
                    // Only an OK result from the drag inserts a reference, but the transaction is
                    // committed either way, so a cancelled drag still leaves the block definition
                    // in the drawing.
                    MyBlockJig bj = new MyBlockJig();
                    PromptResult r = bj.DragMe(btr.ObjectId, out Point3d origin);
                    if (r.Status == PromptStatus.OK)
                    {
                        BlockTableRecord curSpace = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        BlockReference br = new BlockReference(origin, btrId);

                        curSpace.AppendEntity(br);
                        br.BlockUnit = UnitsValue.Centimeters;
                        trans.AddNewlyCreatedDBObject(br, true);

                        // Attributes sit relative to the box: SYSNAME 3 above the origin, LOCATION
                        // at -height - 1, IP at -height - 4. With height 28 the box bottom is at
                        // -26, LOCATION at -29 and IP at -32.
                        AttributeDefinition atr1 = new AttributeDefinition();
                        AttributeAdd att1 = new AttributeAdd(atr1, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname", new Point3d(0, 3, 0), false, btr, trans, br);
                        AttributeDefinition atr0 = new AttributeDefinition();
                        AttributeAdd att0 = new AttributeAdd(atr0, 2, "LOCATION", _dv.Location, "Comment", new Point3d(0, -height - 1, 0), false, btr, trans, br);
                        // The two IP calls differ only in the boolean argument: false when LAN or
                        // PoE is among the signal types, true otherwise.
                        if (_typeOfSignal.Contains("LAN") || _typeOfSignal.Contains("PoE"))
                        {
                            AttributeDefinition atr3 = new AttributeDefinition();
                            AttributeAdd att3 = new AttributeAdd(atr3, 2, "IP", _dv.IP, "Comment", new Point3d(0, -height - 4, 0), false, btr, trans, br);
                        }
                        else
                        {
                            AttributeDefinition atr3 = new AttributeDefinition();
                            AttributeAdd att3 = new AttributeAdd(atr3, 2, "IP", _dv.IP, "Comment", new Point3d(0, -height - 4, 0), true, btr, trans, br);
                        }
                        AttributeDefinition atr2 = new AttributeDefinition();
                        AttributeAdd att2 = new AttributeAdd(atr2, 2, "MODEL", _dv.Manufacturer + " " + _dv.Model, "Comment", new Point3d(0, -height - 11, 0), true, btr, trans, br);


                        for (int i = 0; i < _dv.HardOptionsList.Count(); i++)
                        {
                            AttributeDefinition atr8 = new AttributeDefinition();
                            AttributeAdd att8 = new AttributeAdd(atr8, 2, "HARD OPTION " + (i + 1).ToString(), _dv.HardOptionsList.ElementAt(i), "Comment", new Point3d(0, -height - 11, 0), true, btr, trans, br);
                        }

                        for (int i = 0; i < _dv.SoftOptionsList.Count(); i++)
                        {
                            AttributeDefinition atr8 = new AttributeDefinition();
                            AttributeAdd att8 = new AttributeAdd(atr8, 2, "OPTION " + (i + 1).ToString(), _dv.SoftOptionsList.ElementAt(i), "Comment", new Point3d(0, -height - 11, 0), true, btr, trans, br);
                        }

                        // POWER switches the same boolean on whether PWR is among the signal
                        // types; USER always passes true.
                        if (_typeOfSignal.Contains("PWR"))
                        {
                            AttributeDefinition atr5 = new AttributeDefinition();
                            AttributeAdd att5 = new AttributeAdd(atr5, 2, "POWER", _dv.PowerString, "Comment", new Point3d(0, -height + 2.5, 0), false, btr, trans, br);
                        }
                        else
                        {

                            AttributeDefinition atr5 = new AttributeDefinition();
                            AttributeAdd att5 = new AttributeAdd(atr5, 2, "POWER", _dv.PowerString, "Comment", new Point3d(0, -height + 2.5, 0), true, btr, trans, br);
                        }
                        AttributeDefinition atr6 = new AttributeDefinition();
                        AttributeAdd att6 = new AttributeAdd(atr6, 2, "USER", _dv.User, "Comment", new Point3d(0, -height + 2.5, 0), true, btr, trans, br);
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Parses both sides, computes height, draws the border, then lays out one row per
        /// connector unit top to bottom on each side, and adds the manufacturer and model labels
        /// last.
        /// </summary>
        private DBObjectCollection BlockEntities(double length, double connHeight, ObjectId btrId, string filterType, string manuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            DBObjectCollection ents = new DBObjectCollection();

            List<Connector> ins = GetConnectors(_dv.INs, filterType);
            List<Connector> outs = GetConnectors(_dv.OUTs, filterType);

            double connectorHeight = connHeight;
            // With AddFirstLastSpace set, every row moves down by connectorHeight - 4: 2 units for
            // a height of 6, none for 4.
            double addedPosition = ixsato.Properties.Settings.Default.AddFirstLastSpace ? connectorHeight - 4 : 0;

            BlockHeight(ins, outs);

            BordersSquare(ents);

            // j is the row index; it advances once per unit of Quantity and once per SPACE
            // placeholder, so a placeholder leaves an empty row. Placeholders reach here only with
            // the Full filter.
            int j = 0;
            foreach (Connector connector in ins)
            {
                if (connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE")
                {
                    j++;
                    continue;
                }
                // Quantity holds digits because the pattern requires them, but a count beyond the
                // int range makes Convert.ToInt32 throw. The type text sits 0.5 above the row's y
                // of -6 - j * connectorHeight - addedPosition and the description 0.6 below; with
                // height 4 and no added space, row 2 gives -13.5 and -14.6.
                for (int i = 0; i < Convert.ToInt32(connector.Quantity); i++)
                {
                    AddAttributeDefinition(connector.Layer, 1.6, new Point3d(-length - 1, -6 - j * connectorHeight + 0.5 - addedPosition, 0), "IN", connector.ConnectorInfo, connector.ConnectorInfo, "Type", ents);
                    // Several units get two-digit suffixes: Quantity 3 with description Port
                    // yields Port 01, Port 02 and Port 03.
                    if (Convert.ToInt32(connector.Quantity) > 1)
                    {
                        AddAttributeDefinition(connector.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - j * connectorHeight - 0.6 - addedPosition, 0), "IN", connector.Description, connector.Description + " " + (i + 1).ToString("D2"), "Description", ents);
                    }
                    else
                    {
                        AddAttributeDefinition(connector.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - j * connectorHeight - 0.6 - addedPosition, 0), "IN", connector.Description, connector.Description, "Description", ents);
                    }
                    ConnectorLines(ents, connector.Layer, "IN", j);
                    j += 1;
                }
            }
            // Outputs restart at the top row and mirror the inputs at +length, with the alignment
            // in AddAttributeDefinition flipped.
            j = 0;
            foreach (Connector connector in outs)
            {
                if (connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE")
                {
                    j++;
                    continue;
                }
                for (int i = 0; i < Convert.ToInt32(connector.Quantity); i++)
                {
                    AddAttributeDefinition(connector.Layer, 1.6, new Point3d(length + 1, -6 - j * connectorHeight + 0.5 - addedPosition, 0), "OUT", connector.ConnectorInfo, connector.ConnectorInfo, "Type", ents);
                    if (Convert.ToInt32(connector.Quantity) > 1)
                    {
                        AddAttributeDefinition(connector.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - j * connectorHeight - 0.6 - addedPosition, 0), "OUT", connector.Description, connector.Description + " " + (i + 1).ToString("D2"), "Description", ents);
                    }
                    else
                    {
                        AddAttributeDefinition(connector.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - j * connectorHeight - 0.6 - addedPosition, 0), "OUT", connector.Description, connector.Description, "Description", ents);
                    }

                    ConnectorLines(ents, connector.Layer, "OUT", j);
                    j += 1;
                }
            }
            mod_manuf_attribute(ents, db, manuf);

            return ents;
        }

        /// <summary>
        /// Creates one constant, verifiable attribute definition in ents; a failure to set the
        /// layer is swallowed, leaving the default layer. Right-aligned text is anchored by
        /// AlignmentPoint and left-aligned text by Position. On the IN side the Type text ends at
        /// its anchor outside the left border while the description starts inside the box; OUT
        /// reverses this.
        /// </summary>
        internal static void AddAttributeDefinition(string layer, double textSize, Point3d position, string side, string tag, string textString, string type, DBObjectCollection ents)
        {
            AttributeDefinition AttDef = new AttributeDefinition();
            AttDef.Tag = tag;
            try { AttDef.Layer = layer; } catch (Teigha.Runtime.Exception) { }

            AttDef.TextString = textString;
            AttDef.Height = textSize;
            if (side == "IN")
            {
                if (type == "Type")
                {
                    AttDef.HorizontalMode = TextHorizontalMode.TextRight;
                    AttDef.AlignmentPoint = position;
                }
                else
                {

                    AttDef.Position = position;
                }
            }
            else
            {
                if (type == "Type")
                {
                    AttDef.Position = position;
                }
                else
                {
                    AttDef.HorizontalMode = TextHorizontalMode.TextRight;
                    AttDef.AlignmentPoint = position;
                }
            }
            AttDef.Constant = true;
            AttDef.Verifiable = true;
            ents.Add(AttDef);
        }

        /// <summary>
        /// With filterType Full every match is kept, placeholders included. Otherwise SPACE
        /// placeholders are dropped and only connectors whose layer is in the signal-type list
        /// survive. A string with no match yields an empty list.
        /// </summary>
        private List<Connector> GetConnectors(string connectors, string filterType)
        {
            List<Connector> list = new List<Connector>();
            if (_connectorsRegex.IsMatch(connectors))
            {
                MatchCollection matches = _connectorsRegex.Matches(connectors);
                foreach (Match match in matches)
                {
                    Match temp_match = _connectorsRegex.Match(match.Value);

                    Connector conn = new Connector();
                    conn.Layer = temp_match.Groups[2].Value;
                    conn.Quantity = temp_match.Groups[4].Value;
                    conn.ConnectorInfo = temp_match.Groups[6].Value;
                    conn.Description = temp_match.Groups[10].Value;
                    if (filterType == "Full")
                    {
                        list.Add(conn);

                        continue;
                    }
                    if (conn.ConnectorInfo == "SPACE" && conn.Description == "SPACE")
                        continue;

                    if (_typeOfSignal.Contains(conn.Layer))
                        list.Add(conn);
                }
            }
            return list;
        }

        /// <summary>
        /// Four lines from y 2 down to -height + 2 and from -length to length; the last index wraps
        /// to 0 so the fourth line closes the rectangle.
        /// </summary>
        private void BordersSquare(DBObjectCollection ents)
        {
            Point3d[] pets = new Point3d[]
            {
                new Point3d(-length, -height + 2, 0),
                new Point3d(length, -height + 2, 0),
                new Point3d(length, 2, 0),
                new Point3d(-length, 2, 0),
            };

            int nMax = pets.GetUpperBound(0);
            for (int i = 0, pos = 0; i <= nMax; i++)
            {
                pos = i == nMax ? 0 : i + 1;
                Line line = new Line(pets[i], pets[pos]);
                try { line.Layer = "Device_Border"; } catch (Teigha.Runtime.Exception) { }
                line.LineWeight = LineWeight.ByLayer;
                ents.Add(line);
            }
        }

        /// <summary>
        /// Adds centred MANUFACTURER and MODEL labels at y -0.8 and -3.5, constant and locked in
        /// the block. Each uses height 2, dropped to 1.5 when the device's Manufacturer or Model
        /// exceeds 15 characters; the try blocks swallow any exception from that check, such as a
        /// null value.
        /// </summary>
        private void mod_manuf_attribute(DBObjectCollection ents, Database db, string manuf)
        {
            AttributeDefinition AttDef_Manuf = new AttributeDefinition();
            AttDef_Manuf.Tag = "MANUFACTURER";
            try
            {
                AttDef_Manuf.Layer = "Device_Manuf";
            }
            catch (Teigha.Runtime.Exception) { }

            Point3d Position = new Point3d(0, -0.8, 0);
            AttDef_Manuf.HorizontalMode = TextHorizontalMode.TextCenter;
            AttDef_Manuf.AlignmentPoint = Position;
            AttDef_Manuf.Constant = true;
            AttDef_Manuf.LockPositionInBlock = true;
            AttDef_Manuf.Height = 2;
            AttDef_Manuf.TextString = manuf;
            try
            {
                if (_dv.Manufacturer.Length > 15)
                    AttDef_Manuf.Height = 1.5;
            }
            catch (System.Exception) { }

            ents.Add(AttDef_Manuf);
            // A model of "No" is replaced by the value held in ChangeVariable, which is then
            // purged; it is written back to the device, so the MODEL attribute added later in
            // CreateBlock also shows it.
            if (_dv.Model.Equals("No"))
            {
                _dv.Model = ChangeVariable.getValueString(); ;
                ChangeVariable.purgeValueString(); ;
            }
            //Add definition of attribute of Model of Device
            AttributeDefinition AttDef_mod = new AttributeDefinition();
            AttDef_mod.Tag = "MODEL";
            try
            {
                AttDef_mod.Layer = "Device_Model";
            }
            catch (Teigha.Runtime.Exception) { }
            AttDef_mod.TextString = _dv.Model;
            Point3d position = new Point3d(0, -3.5, 0);
            AttDef_mod.HorizontalMode = TextHorizontalMode.TextCenter;
            AttDef_mod.AlignmentPoint = position;
            AttDef_mod.TextStyleId = db.Textstyle;
            AttDef_mod.LockPositionInBlock = true;
            AttDef_mod.Constant = true;
            AttDef_mod.Height = 2;
            try
            {
                if (_dv.Model.Length > 15)
                    AttDef_mod.Height = 1.5;
            }
            catch (System.Exception) { }

            ents.Add(AttDef_mod);
        }

        /// <summary>
        /// Draws a 6-unit stub outward from the border on layer name plus _Conn, with pitch and
        /// offset taken from the SpaceHeight setting. With SpaceHeight 4 and no added space, row 2
        /// runs from -length to -length - 6 at y -14.
        /// </summary>
        private void ConnectorLines(DBObjectCollection ents, string layer, string side, int j)
        {
            Line line = null;
            Point3d pnt1, pnt2;
            double space = ixsato.Properties.Settings.Default.SpaceHeight;
            double addedPosition = ixsato.Properties.Settings.Default.AddFirstLastSpace ? space - 4 : 0;
            if (side == "IN")
            {
                pnt1 = new Point3d(-length, -6 - j * space - addedPosition, 0);
                pnt2 = new Point3d(-length - 6, -6 - j * space - addedPosition, 0);
                line = new Line(pnt1, pnt2);
            }
            else if (side == "OUT")
            {
                pnt1 = new Point3d(length, -6 - j * space - addedPosition, 0);
                pnt2 = new Point3d(length + 6, -6 - j * space - addedPosition, 0);
                line = new Line(pnt1, pnt2);
            }
            try { line.Layer = layer + "_Conn"; } catch (Teigha.Runtime.Exception) { }
            ents.Add(line);
        }

        /// <summary>
        /// height is the larger side's total Quantity times space, plus 8, plus space - 4 with
        /// AddFirstLastSpace or 4 - space without it. With space 4 the correction is 0, so 5 inputs
        /// and 3 outputs give 28; with space 6 and the setting on, 5 inputs give 30 + 8 + 2 = 40.
        /// Placeholders count with their Quantity.
        /// </summary>
        private void BlockHeight(List<Connector> listIns, List<Connector> listOuts)
        {
            int space = Convert.ToInt32(ixsato.Properties.Settings.Default.SpaceHeight);
            int addedPosition = ixsato.Properties.Settings.Default.AddFirstLastSpace ? space - 4 : -space + 4;
            int sumOfInputs = listIns.Sum(x => Convert.ToInt32(x.Quantity));
            int sumOfOutputs = listOuts.Sum(x => Convert.ToInt32(x.Quantity));
            height = sumOfInputs < sumOfOutputs ? sumOfOutputs * space + 8 + addedPosition : sumOfInputs * space + 8 + addedPosition;

        }
    }
}
