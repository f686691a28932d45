/*
 * Builds one rear-view rack drawing the same way as RackFront, with the caption REAR VIEW and the
 * RACKVIEW value REAR. A new, uniquely named block definition gets a border, a caption, unit tick
 * marks and numbered unit labels, and a model-space reference to it gets RACKNAME, RACKVIEW, SIZE
 * and DEPTH attributes. Everything runs in the constructor under a document lock, in one
 * transaction committed at the end. The helpers only fill the shared entity collection that the
 * constructor appends to the definition.
 */
using b = Bricscad.ApplicationServices;
using t = Teigha.DatabaseServices;
using e = Bricscad.EditorInput;
using System;
using Teigha.Geometry;
using Scheme_Manager.BELDAVIOLight.Additional;

namespace Scheme_Manager.Racks
{
    class RackRear
    {
        /// <summary>
        /// The height is NumberOfUnits times UnitSize. locationPoint is where the rack's top centre
        /// lands, because the block's origin is the top centre. tempInches is the depth text stored
        /// on DEPTH.
        /// </summary>
        public RackRear(double NumberOfUnits, string NameOfRack,
                         double UnitSize, double RackWidth,
                         double DepthOfRack, bool inches, string tempInches,
                         Point3d locationPoint)
        {
            using (b.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                double Rackheight = NumberOfUnits * UnitSize;
                // Name candidates begin with the suffix 1.
                string myBlockName = NameOfRack + "_" + (1);
                b.Document doc = b.Application.DocumentManager.MdiActiveDocument;
                t.Database db = doc.Database;
                e.Editor ed = doc.Editor;

                using (t.Transaction tr =
                       db.TransactionManager.StartTransaction())
                {
                    t.BlockTable bt =
                        (t.BlockTable)tr.GetObject(
                                     db.BlockTableId,
                                     t.OpenMode.ForRead);
                    string RackName = "";
                    // Each pass runs NamesAndSymbols.RemoveSpecialCharacters, then tests the block
                    // table. A taken name has its last underscore-separated number raised by one
                    // and is rebuilt from the first segment only. Example: Main_1 taken gives
                    // Main_2; Main_Rack_1 taken gives Main_2 as well.
                    while (true)
                    {
                        myBlockName = NamesAndSymbols.RemoveSpecialCharacters(myBlockName);
                        if (bt.Has(myBlockName)) //if rack with same parameters exists.
                        {
                            string[] spl = myBlockName.Split('_');
                            int index = Convert.ToInt32(spl[spl.Length - 1]);
                            index++;
                            myBlockName = spl[0] + "_" + index;
                            RackName = myBlockName;
                            continue;

                        }
                        else
                        {
                            RackName = myBlockName;
                            break;
                        }
                    }

                    // Define a new block to add the geometry to
                    t.BlockTableRecord btr = new t.BlockTableRecord();
                    btr.Name = RackName;
                    // The table is upgraded from read to write only at the point where the new
                    // definition is added.
                    bt.UpgradeOpen();
                    b.Application.UpdateScreen();
                    t.ObjectId btrId = bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);

                    // Define the geometry to add to the block's definition
                    t.DBObjectCollection ents = new t.DBObjectCollection();
                    // Entities are collected in order: outline and caption, then boundary ticks,
                    // then unit labels.
                    RearRack(NameOfRack, Rackheight, RackWidth, ents);
                    Lines_Square_Ins(ents, NumberOfUnits, RackWidth);
                    Numbers(ents, NumberOfUnits, RackWidth);
                    // Add each object to the database and the block definition
                    foreach (t.Entity ent in ents)
                    {
                        btr.AppendEntity(ent);
                        btr.Explodable = true;
                        // The definition owns each entity before the transaction registers it as
                        // newly created.
                        tr.AddNewlyCreatedDBObject(ent, true);
                    }
                    // Insert a block reference into the current space that
                    // references the previously created block
                    t.BlockTableRecord modelSpace =
                            (t.BlockTableRecord)tr.GetObject(
                                    bt[t.BlockTableRecord.ModelSpace],
                                    t.OpenMode.ForWrite);

                    // The block's outline spans y 0 to minus the height, so the reference's
                    // position is the rack's top centre.
                    t.BlockReference br = new t.BlockReference(locationPoint, btrId);
                    modelSpace.AppendEntity(br);
                    br.BlockUnit = t.UnitsValue.Millimeters;
                    tr.AddNewlyCreatedDBObject(br, true);

                    // Set up attributes

                    t.AttributeDefinition acAttRef = new t.AttributeDefinition();
                    // These four tags are what FindRackVersions reads. The RACKVIEW value REAR
                    // makes the dialog rebuild this view with RackRear.
                    AttributeAdd rackName = new AttributeAdd(acAttRef, 3.5, "RACKNAME", NameOfRack, "RackName", new Point3d(0, 3, 0), false, btr, tr, br);

                    t.AttributeDefinition acAttRefForView = new t.AttributeDefinition();
                    AttributeAdd rackView = new AttributeAdd(acAttRefForView, 2, "RACKVIEW", "REAR", "RackProperties", new Point3d(0, -Rackheight - 2, 0), true, btr, tr, br);

                    t.AttributeDefinition acAttSize = new t.AttributeDefinition();
                    // SIZE holds the unit count in default double formatting, which the dialog
                    // later reads back as the quantity.
                    AttributeAdd sizeOfRack = new AttributeAdd(acAttSize, 2, "SIZE", NumberOfUnits.ToString(), "RackProperties", new Point3d(0, -Rackheight - 2, 0), true, btr, tr, br);

                    t.AttributeDefinition acAttDepth = new t.AttributeDefinition();
                    // A trailing double quote marks an inch depth; without it the dialog treats
                    // the stored depth as millimetres.
                    if (inches)
                    {
                        AttributeAdd depthOfRack = new AttributeAdd(acAttDepth, 2, "DEPTH", tempInches + "\"", "RackProperties", new Point3d(0, -Rackheight - 2, 0), true, btr, tr, br);
                    }
                    else
                    {
                        AttributeAdd depthOfRack = new AttributeAdd(acAttDepth, 2, "DEPTH", tempInches, "RackProperties", new Point3d(0, -Rackheight - 2, 0), true, btr, tr, br);
                    }
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Outline of four corners, each joined to the next, with the last joined back to the
        /// first. It spans x -RackWidth/2 to RackWidth/2 and y 0 to -RackHeight. Example: width
        /// 25.4 and 10 units give corners at x ±12.7 and y 0 and -44.
        /// </summary>
        private t.DBObjectCollection RearRack(string NameOfRack, double RackHeight, double RackWidth, t.DBObjectCollection ents)
        {
            Point3d[] arrPoint3d = new Point3d[4]{
                         new Point3d(
                            -RackWidth/2,
                            -RackHeight,
                            0
                         ),
                         new Point3d(
                             RackWidth/2,
                             -RackHeight,
                             0
                         ),
                         new Point3d(
                             RackWidth/2,
                             0,
                             0
                         ),
                         new Point3d(
                             -RackWidth/2,
                             0,
                             0
                         )};
            int LastIndex = arrPoint3d.GetUpperBound(0);
            for (int i = 0; i <= LastIndex; i++)
            {
                int i2 = i == LastIndex ? 0 : (i + 1);
                t.Line border = new t.Line(arrPoint3d[i], arrPoint3d[i2]);
                border.LineWeight = t.LineWeight.LineWeight030;
                border.Layer = "RackBorder";
                ents.Add(border);
            }

            t.MText mtxtImage = new t.MText();
            // The caption is placed 1 below the bottom edge.
            mtxtImage.Location = new Point3d(-5, -RackHeight - 1, 0);
            mtxtImage.TextHeight = 1.8;
            mtxtImage.Layer = "RackProperties";
            mtxtImage.Contents = "REAR VIEW";

            ents.Add(mtxtImage);

            return ents;
        }
        /// <summary>
        /// One tick per unit boundary, NumberOfUnits + 1 in all, from the bottom (i =
        /// NumberOfUnits) up to y 0, each 2 long to the left of the left edge. The step is a fixed
        /// 4.4, and a fractional unit count is truncated.
        /// </summary>
        private t.DBObjectCollection Lines_Square_Ins(t.DBObjectCollection ents, double NumberOfUnits, double RackWidth)
        {
            for (int i = (int)NumberOfUnits; i >= 0; i--)
            {
                Point3d[] arrPoint3d = new Point3d[2]{
                         new Point3d(
                            -RackWidth/2,
                            -i*4.4,
                            0
                         ),
                         new Point3d(
                            -RackWidth/2 - 2,
                            -i*4.4,
                            0
                         )};
                t.Line LineWithTextForInfoField = new t.Line(arrPoint3d[0], arrPoint3d[1]);
                LineWithTextForInfoField.Layer = "RackLines";
                ents.Add(LineWithTextForInfoField);
            }

            return ents;
        }
        /// <summary>
        /// One constant attribute definition per unit, labelled NumberOfUnits for the top unit down
        /// to 1 for the bottom one. Each is right-aligned 2 left of the rack and 3.2 below its
        /// unit's upper boundary. Example: 2 units give labels 2 and 1 at y -3.2 and -7.6.
        /// </summary>
        private t.DBObjectCollection Numbers(t.DBObjectCollection ents, double NumberOfUnits, double RackWidth)
        {
            for (int i = 0; i < (int)NumberOfUnits; i++)
            {

                t.AttributeDefinition a = new t.AttributeDefinition();
                a.Tag = "Units";
                a.Layer = "RackUnits";
                a.TextString = (NumberOfUnits - i).ToString();
                a.Height = 2;
                Point3d NumbersOfUnitsLocation = new Point3d(-RackWidth / 2 - 2, -i * 4.4 - 3.2,
                                0);
                a.HorizontalMode = t.TextHorizontalMode.TextRight;
                a.AlignmentPoint = NumbersOfUnitsLocation;
                a.Constant = true;
                a.Verifiable = true;
                ents.Add(a);
            }
            return ents;
        }
    }
}
