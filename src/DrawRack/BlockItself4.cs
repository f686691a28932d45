/*
 * Inserts one device into a frame (rack) drawn in the active BricsCAD drawing, all from the
 * constructor. It first reads every model-space block reference carrying FRAMENAME/FRAMEVIEW
 * attributes (FindFrames) and picks the one matching the requested frame name and view. It then
 * defines a new uniquely named block holding a rectangle sized to one row by `unit` slots, inserts
 * it at the position computed from Row and Slot, and attaches SYSNAME, LOCATION, MODEL and other
 * attributes through Attribute_Add. After committing, it passes the sysname and the formatted
 * location string to ChangeLocationOfBlock. The private helpers erase a reference, search
 * references by SYSNAME, read width/height/depth from an SQLite table, and sanitize block names.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using System.Xml;
using ixsato.CommonMethods;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;

namespace DrawRack
{
    class BlockItself4
    {
        /// <summary>
        /// Captures a run of digits followed by any single character.
        /// </summary>
        Regex regex = new Regex(@"(\d+)(.)");


        /// <summary>
        /// Filled from the database by GetDimensionsFromDatabase.
        /// </summary>
        private double _width;
        private double _height;
        private double _depth;
        /// <summary>
        /// Raw '?'-separated parts of the last dimension query, kept alongside the parsed values.
        /// </summary>
        private string[] _splitResult;

        /// <summary>
        /// frameSA "V" lays slots out along X and rows along Y, with firstSide as the frame's Y
        /// extent and secondSide its X extent; any other value swaps the roles so rows run along X
        /// and slots along Y. Row and Slot are 1-based, and `unit` is how many consecutive slots
        /// the device occupies. The incoming `location` argument is replaced in every branch below
        /// before it is used.
        /// </summary>
        public BlockItself4(double firstSide, double secondSide, double Row, string model, string sysname, string ip,
            string power, string view, string framename, string location, double unit, int Slot,
            string firstOption, string typeOfDevice, bool inchesPanels, List<string> options, List<string> hard_option, int frameRows, int frameSlots, string frameSA)
        {
            // The lock covers both the transaction and the final ChangeLocationOfBlock call.
            using (DocumentLock doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                Document curDoc = Application.DocumentManager.MdiActiveDocument;
                if (curDoc == null)
                    return;
                Database db = curDoc.Database;
                Editor ed = curDoc.Editor;
                // FindFrames runs and commits its own transaction, so only ObjectIds, names and
                // views are carried into the transaction below.
                List<Frame> _framesFromDrawing = FindFrames();
                ObjectId objForErase = ObjectId.Null;
                Point3d position = new Point3d();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt1 = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // The first frame whose name and view both match is used; if none match,
                    // ElementAt(0) throws here, outside the try block, and nothing is added.
                    var result2 = _framesFromDrawing.Where(x => (x.FrameName == framename) && (x.View == view)).ToList();
                    Frame frame = result2.ElementAt(0);
                    BlockReference acBlkRef = tr.GetObject(frame.Obj, OpenMode.ForRead) as BlockReference;
                    objForErase = acBlkRef.ObjectId;
                    // The frame reference's insertion point is the origin for all device offsets
                    // computed later.
                    position = acBlkRef.Position;

                    try
                    {
                        // Example: model "AB-12/X" becomes "AB12X_1", since
                        // RemoveSpecialCharacters drops '-' and '/'.
                        string blockName = model + "_1";
                        blockName = RemoveSpecialCharacters(blockName);
                        bt1 = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        string end = "";
                        // While the name is taken, the number after the last '_' is incremented
                        // and the other segments are rejoined with '_', e.g. "AB12X_1" → "AB12X_2"
                        // → "AB12X_3", until a free name is found; `end` then holds that name.
                        // ValidateSymbolName throws on an invalid name, which lands in the catch
                        // below.
                        do
                        {
                            SymbolUtilityServices.ValidateSymbolName(
                                blockName, false);
                            if (bt1.Has(blockName))
                            {
                                string blockNameFix = "";
                                string[] split4 = blockName.Split('_');
                                int len = split4.Length;
                                int number = Convert.ToInt32(split4[len - 1]);
                                number++;
                                for (int j = 0; j < len - 1; j++)
                                {
                                    blockNameFix = blockNameFix + split4[j] + "_";
                                }
                                blockName = blockNameFix + number.ToString();
                                end = blockName;
                            }
                            else
                                end = blockName;
                        } while (bt1.Has(blockName));

                        var btr = new BlockTableRecord();
                        btr.Name = end;

                        // The block table was opened for read and must be upgraded to write before
                        // a new record can be added.
                        bt1.UpgradeOpen();
                        Application.UpdateScreen();
                        ObjectId btrId = bt1.Add(btr);
                        tr.AddNewlyCreatedDBObject(btr, true);

                        DBObjectCollection objs = new DBObjectCollection();
                        // V layout example: secondSide 200, frameSlots 20, unit 2 gives width 20;
                        // firstSide 100, frameRows 4 gives height 25. Otherwise the rectangle is
                        // secondSide/frameRows wide and firstSide/frameSlots*unit tall. The fifth
                        // vertex repeats the first so the outline closes without setting Closed.
                        var polyline = new Polyline();
                        if (frameSA == "V")
                        {
                            polyline.AddVertexAt(0, new Point2d(0, 0), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(1, new Point2d(0, 0 + firstSide / frameRows), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(2, new Point2d(0 + (secondSide / frameSlots) * unit, 0 + firstSide / frameRows), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(3, new Point2d(0 + (secondSide / frameSlots) * unit, 0), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(4, new Point2d(0, 0), 0.0, 0.0, 0.0);
                        }
                        else
                        {
                            polyline.AddVertexAt(0, new Point2d(0, 0), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(1, new Point2d(0, firstSide / frameSlots * unit), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(2, new Point2d(secondSide / frameRows, firstSide / frameSlots * unit), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(3, new Point2d(secondSide / frameRows, 0), 0.0, 0.0, 0.0);
                            polyline.AddVertexAt(4, new Point2d(0, 0), 0.0, 0.0, 0.0);
                        }

                        objs.Add(polyline);

                        foreach (Entity ent in objs)
                        {
                            btr.AppendEntity(ent);
                            btr.Explodable = true;
                            tr.AddNewlyCreatedDBObject(ent, true);
                        }

                        // Model space is opened for write to receive the new reference.
                        BlockTableRecord btr2 = (BlockTableRecord)tr.GetObject(bt1[BlockTableRecord.ModelSpace],
                                                                OpenMode.ForWrite);
                        BlockReference acBlkRefAdd = null;
                        // V: Slot 1 sits at the frame's left edge and Row 1 at the top, e.g.
                        // frameRows 4, Row 1, firstSide 100 gives a Y offset of 75. Otherwise Row
                        // 1 is leftmost and Slot 1 is topmost, with the block extending `unit`
                        // slots downward: frameSlots 10, Slot 3, unit 2 gives (10-3-1)=6 slot
                        // heights up, covering slots 3 and 4 from the top.
                        if (frameSA == "V")
                        {
                            acBlkRefAdd = new BlockReference(new Point3d(
                            acBlkRef.Position.X + (secondSide / frameSlots) * (Slot - 1),
                            acBlkRef.Position.Y + (frameRows - Row) * firstSide / frameRows,
                            0), btrId);
                        }
                        else
                        {
                            acBlkRefAdd = new BlockReference(new Point3d(
                            acBlkRef.Position.X + (secondSide / frameRows) * (Row - 1),
                            acBlkRef.Position.Y + (frameSlots - Slot - (unit - 1)) * firstSide / frameSlots,
                            0), btrId);
                        }
                        btr2.AppendEntity(acBlkRefAdd);
                            // Insertion units are set to millimetres.
                            acBlkRefAdd.BlockUnit = UnitsValue.Millimeters;
                        tr.AddNewlyCreatedDBObject(acBlkRefAdd, true);

                        // Initial text height; both SYSNAME branches below overwrite it before
                        // MODEL reuses it.
                        double height = firstSide / frameRows - 0.4;
                        // Single-slot devices get "Slot", e.g. framename "F1", Row 2, Slot 5 →
                        // "F1, Row 02, Slot 05". Multi-slot devices get "Slots first-last", with a
                        // leading zero on each number below 10: Slot 8, unit 3 → "Slots 08-10";
                        // Slot 12, unit 2 → "Slots 12-13". The three else-branch tests cover every
                        // integer Slot, so location is always assigned. Row is rounded to an int
                        // and padded to two digits.
                        if (Math.Truncate(Convert.ToDouble(unit)) == 1)
                        {
                            if (Math.Truncate(Convert.ToDouble(Slot)) < 10)
                            {
                                location = String.Format("{0}, Row {1}, Slot 0{2}", framename, Convert.ToInt32(Row).ToString("D2"), Math.Truncate(Convert.ToDouble(Slot)));
                            }
                            else
                            {
                                location = String.Format("{0}, Row {1}, Slot {2}", framename, Convert.ToInt32(Row).ToString("D2"), Math.Truncate(Convert.ToDouble(Slot)));
                            }
                        }
                        else
                        {
                            if (Math.Truncate(Convert.ToDouble(Slot)) < 10 && Math.Truncate(Convert.ToDouble(Slot + unit - 1)) < 10)
                            {
                                location = String.Format("{0}, Row {1}, Slots 0{2}-0{3}", framename, Convert.ToInt32(Row).ToString("D2"), Math.Truncate(Convert.ToDouble(Slot)), Math.Truncate(Convert.ToDouble(Slot + unit - 1)));
                            }
                            else if (Math.Truncate(Convert.ToDouble(Slot)) < 10 && Math.Truncate(Convert.ToDouble(Slot + unit - 1)) > 9)
                            {
                                location = String.Format("{0}, Row {1}, Slots 0{2}-{3}", framename, Convert.ToInt32(Row).ToString("D2"), Math.Truncate(Convert.ToDouble(Slot)), Math.Truncate(Convert.ToDouble(Slot + unit - 1)));
                            }
                            else if (Math.Truncate(Convert.ToDouble(Slot)) > 9)
                            {
                                location = String.Format("{0}, Row {1}, Slots {2}-{3}", framename, Convert.ToInt32(Row).ToString("D2"), Math.Truncate(Convert.ToDouble(Slot)), Math.Truncate(Convert.ToDouble(Slot + unit - 1)));
                            }
                        }
                        string prefix = "";
                        prefix = "SYSNAME";
                        // SYSNAME text height follows the cell's smaller dimension minus 0.4, then
                        // 2.5 or more becomes 2 and 0 or less becomes 1.8; values in between stay,
                        // e.g. a 2.2-unit cell gives 1.8 and a 25-unit cell gives 2.
                        var attSysname = new AttributeDefinition();
                        if (frameSA == "V")
                        {
                            // Wider than tall: height follows the row height, the text is centred
                            // horizontally and lowered by half its height, and the last argument
                            // is false.
                            if ((secondSide / frameSlots) > (firstSide / frameRows))
                            {
                                height = firstSide / frameRows - 0.4;
                                if (height >= 2.5)
                                {
                                    height = 2;
                                }
                                if (height <= 0)
                                {
                                    height = 1.8;
                                }
                                Point3d sysLocation = new Point3d(secondSide / frameSlots * unit / 2,
                                                                    firstSide / frameRows / 2 - height / 2, 0);
                                var attDev1 = new Attribute_Add(attSysname, height, prefix, sysname, "FrameDeviceSysname",
                                                                sysLocation, false, btr, tr, acBlkRefAdd, false);
                            } 
                            else
                            {
                                // Taller than wide: height follows the slot width, the point is
                                // shifted by half the height along X instead of Y, and the last
                                // argument is true.
                                height = secondSide / frameSlots - 0.4;
                                if (height >= 2.5)
                                {
                                    height = 2;
                                }
                                if (height <= 0)
                                {
                                    height = 1.8;
                                }
                                Point3d sysLocation = new Point3d(secondSide / frameSlots * unit / 2 + height / 2,
                                                                    firstSide / frameRows / 2, 0);
                                var attDev1 = new Attribute_Add(attSysname, height, prefix, sysname, "FrameDeviceSysname",
                                                                sysLocation, false, btr, tr, acBlkRefAdd, true);
                            }

                        }
                        else
                        {
                            // Same rule for the other layout, where the cell is
                            // secondSide/frameRows wide and firstSide/frameSlots tall per slot.
                            if ((secondSide / frameRows) > (firstSide / frameSlots))
                            {
                                height = firstSide / frameSlots - 0.4;
                                if (height >= 2.5)
                                {
                                    height = 2;
                                }
                                if (height <= 0)
                                {
                                    height = 1.8;
                                }
                                // secondSide/frameRows minus half of itself is the horizontal
                                // centre of the cell; the Y value is the vertical centre of the
                                // unit-slot block.
                                Point3d sysLocation = new Point3d(secondSide / frameRows - secondSide/ frameRows/2, firstSide * unit / frameSlots / 2 - height / 2, 0);
                                var attDev1 = new Attribute_Add(attSysname, height, prefix, sysname, "FrameDeviceSysname",
                                                                                sysLocation, false, btr, tr, acBlkRefAdd, false);
                            }
                            else
                            {
                                height = secondSide / frameRows - 0.4;
                                if (height >= 2.5)
                                {
                                    height = 2;
                                }
                                if (height <= 0)
                                {
                                    height = 1.8;
                                }
                                Point3d sysLocation = new Point3d(secondSide / frameRows - secondSide / frameRows / 2 + height / 2, firstSide * unit / frameSlots / 2, 0);
                                var attDev1 = new Attribute_Add(attSysname, height, prefix, sysname, "FrameDeviceSysname",
                                                                sysLocation, false, btr, tr, acBlkRefAdd, true);
                            }
                        }

                        
                        // These attributes use a fixed height of 2 and the same placement point,
                        // and pass true where SYSNAME passes a size-dependent flag.
                        var attDevice = new AttributeDefinition();
                        var attDev = new Attribute_Add(attDevice, 2, "LOCATION", location, "FrameDeviceProperties",
                                                            new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);

                        var attRack2 = new AttributeDefinition();
                        // FRAME is created with an empty value.
                        var attDev2 = new Attribute_Add(attRack2, 2, "FRAME", "", "FrameDeviceProperties",
                                                            new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);

                        var attDevice1 = new AttributeDefinition();
                        // MODEL is placed from the frame's full dimensions rather than the cell's,
                        // using the SYSNAME height chosen above.
                        var attDev3 = new Attribute_Add(attDevice1, 2, "MODEL", model, "FrameDeviceProperties",
                                                            new Point3d(secondSide / 2, firstSide / 2 - height / 2, 0), true, btr, tr, acBlkRefAdd);

                        var attIP = new AttributeDefinition();
                        var attDev6 = new Attribute_Add(attIP, 2, "IP", ip, "FrameDeviceProperties",
                                                            new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);

                        var attUser = new AttributeDefinition();
                        // USER is always set to "Yes".
                        var attDev7 = new Attribute_Add(attUser, 2, "USER", "Yes", "FrameDeviceProperties",
                                                            new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);

                        var attPower = new AttributeDefinition();
                        var attDev8 = new Attribute_Add(attPower, 2, "POWER", power, "FrameDeviceProperties",
                                                            new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);

                        // Tags are numbered from 1 in list order, e.g. two entries produce "HARD
                        // OPTION 1" and "HARD OPTION 2".
                        for (int c = 0; c < hard_option.Count; c++)
                        {
                            var attPortM = new AttributeDefinition();
                            var attDevPortM = new Attribute_Add(attPortM, 2, "HARD OPTION " + (c+1).ToString(), hard_option.ElementAt(c), "FrameDeviceProperties",
                                                                new Point3d(0,3,0), true, btr, tr, acBlkRefAdd);
                        }

                        // Same numbering scheme for ordinary options, giving "OPTION 1", "OPTION
                        // 2" and so on.
                        for (int c = 0; c < options.Count; c++)
                        {
                            var attPortM = new AttributeDefinition();
                            var attDevPortM = new Attribute_Add(attPortM, 2, "OPTION " + (c+1).ToString(), options.ElementAt(c), "FrameDeviceProperties",
                                                                new Point3d(0, 3, 0), true, btr, tr, acBlkRefAdd);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    // Commit runs whether or not the try block threw, so everything added before
                    // an exception stays in the drawing.
                    tr.Commit();
                }
                // Runs after the commit, with the location string built above.
                ixsato.CommonMethods.CommonMethods.ChangeLocationOfBlock(sysname, location);
            }

        }

        /// <summary>
        /// The id must refer to a BlockReference; it is opened for write and erased in its own
        /// locked transaction.
        /// </summary>
        private void DeleteBlockFromDrawing(ObjectId obj)
        {
            Document curDoc = Application.DocumentManager.MdiActiveDocument;
            if (curDoc == null)
                return;
            Database db = curDoc.Database;
            Editor ed = curDoc.Editor;
            using (DocumentLock doc = curDoc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockReference acBlkRef = tr.GetObject(obj, OpenMode.ForWrite) as BlockReference;
                    acBlkRef.Erase(true);
                    tr.Commit();
                }

            }
        }
        /// <summary>
        /// Returns ids of model-space block references whose SYSNAME attribute equals Sysname
        /// exactly; when Rack is true, the reference must also carry a RACK attribute, whatever its
        /// value.
        /// </summary>
        private List<ObjectId> SearchBlock(string Sysname, bool Rack)
        {
            Document curDoc = Application.DocumentManager.MdiActiveDocument;
            Database db = curDoc.Database;
            Editor ed = curDoc.Editor;
            List<ObjectId> objects = new List<ObjectId>();
            using (DocumentLock doc = curDoc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead)
                                                        as BlockTableRecord;
                    foreach (ObjectId asObj in btr)
                    {
                        // Filters by runtime class name before opening, so only block references
                        // are read.
                        if (asObj.ObjectClass.Name != "AcDbBlockReference")
                            continue;

                        BlockReference br = tr.GetObject(asObj, OpenMode.ForRead) as BlockReference;
                        AttributeCollection attCol = br.AttributeCollection;
                        bool sysnameMatch = false;
                        bool rackbool = false;
                        foreach (ObjectId asObjAtt in attCol)
                        {
                            AttributeReference attRef =
                                tr.GetObject(asObjAtt, OpenMode.ForRead) as AttributeReference;
                            if (attRef.Tag.Equals("SYSNAME"))
                            {
                                if (attRef.TextString.Equals(Sysname))
                                {
                                    sysnameMatch = true;
                                }
                            }
                            if (Rack)
                            {
                                if (attRef.Tag.Equals("RACK"))
                                {
                                    rackbool = true;
                                }
                                if (sysnameMatch & rackbool)
                                {
                                    objects.Add(br.ObjectId);
                                }
                            }
                            else
                            {
                                if (sysnameMatch)
                                {
                                    objects.Add(br.ObjectId);
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return objects;
        }
        /// <summary>
        /// DivideFullModel's first item serves as both the first getInfoSQLite argument and the
        /// manufacturer, and its second as the model. Both are upper-cased and have single quotes
        /// doubled before being placed in the SQL text; matching is case-insensitive through
        /// upper() on the columns.
        /// </summary>
        private void GetDimensionsFromDatabase(string model)
        {
            var result = ixsato.CommonMethods.CommonMethods.DivideFullModel(model);
            // The three columns are joined with '?' into one string so a single value comes back.
            var value = DatabaseMethods.getInfoSQLite(result.Item1, "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '" + result.Item1.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + result.Item2.ToUpper().Replace("'", "''") + "'");
            _splitResult = value.Split('?');
            // XmlConvert parses culture-invariantly with '.' as the decimal separator, e.g.
            // "482.6?44.5?300" gives 482.6, 44.5 and 300.
            _width = XmlConvert.ToDouble(_splitResult[0]);
            _height = XmlConvert.ToDouble(_splitResult[1]);
            _depth = XmlConvert.ToDouble(_splitResult[2]);
        }
        /// <summary>
        /// Keeps only ASCII digits, ASCII letters, '.' and '_', so "Rack-01 A" becomes "Rack01A"
        /// and accented letters are dropped; empty input returns an empty string.
        /// </summary>
        public string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds one Frame per model-space block reference that has a FRAMENAME attribute, taking
        /// its name, the reference's ObjectId and, if present, its FRAMEVIEW value.
        /// </summary>
        private List<Frame> FindFrames()
        {
            List<Frame> frames = new List<Frame>();

            Document curDoc = Application.DocumentManager.MdiActiveDocument;
            Database db = curDoc.Database;
            Editor ed = curDoc.Editor;
            using (DocumentLock doc = curDoc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead)
                                                            as BlockTableRecord;
                    List<MText> _listMtext = new List<MText>();
                    foreach (ObjectId asObj in btr)
                    {
                        // Entities other than block references are skipped without being opened.
                        if (asObj.ObjectClass.Name != "AcDbBlockReference")
                            continue;
                        BlockReference acBlkRef = tr.GetObject(asObj, OpenMode.ForRead) as BlockReference;
                        AttributeCollection attCol = acBlkRef.AttributeCollection;
                        // The Frame is added to the list as soon as FRAMENAME is seen, and View is
                        // set on that same object, so it is filled whether FRAMEVIEW comes before
                        // or after FRAMENAME. References with only FRAMEVIEW are not returned.
                        Frame frame = new Frame();
                        foreach (ObjectId asObjAtt in attCol)
                        {
                            AttributeReference attRef =
                                tr.GetObject(asObjAtt, OpenMode.ForRead) as AttributeReference;
                            if (attRef.Tag == "FRAMENAME")
                            {
                                frame.FrameName = attRef.TextString;
                                frame.Obj = acBlkRef.ObjectId;
                                frames.Add(frame);
                            }
                            if (attRef.Tag == "FRAMEVIEW")
                            {
                                frame.View = attRef.TextString;
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return frames;
        }
    }
}
