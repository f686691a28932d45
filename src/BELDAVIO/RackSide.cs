/*
 * Builds a rack outline drawing as a new block definition and inserts one reference to it in model
 * space at (X, Y). Each constructor picks a free block name from NameOfRack and adds the block. It
 * fills the block with the border and view label from RearSide, unit ticks from Lines_Square_Ins
 * and unit numbers from Numbers. It then attaches name, view, size and depth attributes through
 * AttributeAdd. The first constructor locks the active document and commits its own transaction;
 * the other two work inside the caller's transaction and do not commit.
 */
using System;
using Bricscad.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using NamesAndSymbols = Scheme_Manager.BELDAVIOLight.Additional.NamesAndSymbols;

namespace BELDAVIO
{
    class RackSide
    {
        /// <summary>
        /// This constructor is self-contained: it does all its work in one transaction and commits
        /// at the end. RackHeight is NumberOfUnits * UnitSize, e.g. 42 units of 44.5 give 1869.
        /// </summary>
        public RackSide(double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack, bool? inches, string tempInches,
            double X, double Y)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; using (doc.LockDocument())
            {
                // set things before starting to create new block
                double RackHeight = (NumberOfUnits * UnitSize);

                string name = NameOfRack + "_1";

                // returns a valid block name 
                Document mDoc = Application.DocumentManager.MdiActiveDocument;
                if (mDoc == null)
                    return;
                Database db = mDoc.Database;
                Editor ed = mDoc.Editor;
                //start a transation
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    string actualBlockName = "";
                    // Starting from NameOfRack + "_1", the loop raises the numeric suffix until
                    // the block table has no such name: if "R1_1" and "R1_2" exist, it ends with
                    // "R1_3". ValidateSymbolName throws on a name the drawing cannot hold, which
                    // ends the constructor before anything is added.
                    do
                    {
                        name = NamesAndSymbols.RemoveSpecialCharacters(name);
                        SymbolUtilityServices.ValidateSymbolName(name, false);
                        if (bt.Has(name))
                        {
                            // Only the first and last '_'-separated parts are kept, so for a rack
                            // named "A_B" whose "A_B_1" exists, the next try is "A_2".
                            string[] SplitName = name.Split('_');
                            int number = Convert.ToInt32(SplitName[SplitName.Length - 1]);
                            number++;
                            name = SplitName[0] + "_" + number.ToString();
                            actualBlockName = name;
                        }
                        else
                        {
                            actualBlockName = name;
                        }
                    } while (bt.Has(name));
                    //create and the blocktable record
                    BlockTableRecord record = new BlockTableRecord();
                    record.Name = actualBlockName;

                    //upgrade and add the blocktable records to the blocktable
                    bt.UpgradeOpen();
                    Bricscad.ApplicationServices.Application.UpdateScreen();
                    ObjectId btrObjId = bt.Add(record);
                    trans.AddNewlyCreatedDBObject(record, true); // add to transaction so it can be properly disposed

                    //create new object collection 
                    //set these variables before creating the entities 
                    DBObjectCollection ents = new DBObjectCollection();
                    RearSide(NameOfRack, RackHeight, RackWidth, ents);
                    Lines_Square_Ins(ents, NumberOfUnits, RackWidth);
                    Numbers(ents, NumberOfUnits, RackWidth);

                    // Each entity built above is owned by the new block record and registered with
                    // the transaction. None of them is placed in model space directly.
                    foreach (Entity ent in ents)
                    {
                        record.AppendEntity(ent);
                        record.Explodable = true;
                        trans.AddNewlyCreatedDBObject(ent, true);
                    }

                    Point3d acInsPt = new Point3d(X, Y, 0);

                    BlockTableRecord acCurSpaceBlkTblRec;
                    acCurSpaceBlkTblRec = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // The reference is appended and registered before the AttributeAdd calls, each
                    // of which receives it together with the record and the transaction.
                    BlockReference acBlkRef = new BlockReference(acInsPt, btrObjId);
                    acCurSpaceBlkTblRec.AppendEntity(acBlkRef);
                    acBlkRef.BlockUnit = UnitsValue.Millimeters;
                    trans.AddNewlyCreatedDBObject(acBlkRef, true);
                    AttributeDefinition rackname = new AttributeDefinition();
                    // The name sits 3 above the block origin at height 3.5. The view, size and
                    // depth attributes share one point 2 below the rack bottom, e.g. y = -1871 for
                    // a rack 1869 high.
                    AttributeAdd RNAME = new AttributeAdd(rackname, 3.5, "RACKNAME", NameOfRack, "RackName", new Point3d(0, 3, 0), false, record, trans, acBlkRef);

                    AttributeDefinition rackview = new AttributeDefinition();
                    AttributeAdd RVIEW = new AttributeAdd(rackview, 2.0, "RACKVIEW", "SIDE", "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, trans, acBlkRef);

                    AttributeDefinition rackheight = new AttributeDefinition();
                    AttributeAdd RHEIGHT = new AttributeAdd(rackheight, 2.0, "SIZE", NumberOfUnits.ToString(), "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, trans, acBlkRef);

                    // add rack depth attribute
                    AttributeDefinition rackDepth = new AttributeDefinition();
                    // When inches is true the depth text gets a trailing double quote, so 24
                    // becomes 24". When it is false or null, tempInches is used as given.
                    if (inches == true)
                    {
                        AttributeAdd RDEPTH = new AttributeAdd(rackDepth, 2.0, "DEPTH", tempInches + '"', "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, trans, acBlkRef);
                    }
                    else
                    {
                        AttributeAdd RDEPTH = new AttributeAdd(rackDepth, 2.0, "DEPTH", tempInches, "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, trans, acBlkRef);
                    }


                    trans.Commit();
                }
            }
        }
        /// <summary>
        /// This constructor is for callers that already hold a transaction. It forwards "SIDE" as
        /// the view to the protected constructor, which does not commit, so committing is left to
        /// the caller.
        /// </summary>
        public RackSide(Transaction tr, double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack, bool? inches,
            string tempInches, double X, double Y) : this(tr, NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, X, Y, "SIDE")
        {
        }

        // The view this block shows: SIDE here, FRONT or REAR in RackFront and RackRear.
        private string _view = "SIDE";

        /// <summary>
        /// Runs the same steps as the first constructor but inside tr, with _view supplying both
        /// the RACKVIEW attribute and the label text. It returns with nothing created when no
        /// document is active.
        /// </summary>
        protected RackSide(Transaction tr, double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack, bool? inches,
            string tempInches, double X, double Y, string view)
        {
            _view = view;
            // set things before starting to create new block
            double RackHeight = (NumberOfUnits * UnitSize);

            string name = NameOfRack + "_1";

            // returns a valid block name 
            Document mDoc = Application.DocumentManager.MdiActiveDocument;
            if (mDoc == null)
                return;
            Database db = mDoc.Database;
            Editor ed = mDoc.Editor;

            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            string actualBlockName = "";
            do
            {
                name = NamesAndSymbols.RemoveSpecialCharacters(name);
                SymbolUtilityServices.ValidateSymbolName(name, false);
                if (bt.Has(name))
                {
                    string[] SplitName = name.Split('_');
                    int number = Convert.ToInt32(SplitName[SplitName.Length - 1]);
                    number++;
                    name = SplitName[0] + "_" + number.ToString();
                    actualBlockName = name;
                }
                else
                {
                    actualBlockName = name;
                }
            } while (bt.Has(name));
            //create and the blocktable record
            BlockTableRecord record = new BlockTableRecord();
            record.Name = actualBlockName;

            //upgrade and add the blocktable records to the blocktable
            bt.UpgradeOpen();
            Bricscad.ApplicationServices.Application.UpdateScreen();
            ObjectId btrObjId = bt.Add(record);
            tr.AddNewlyCreatedDBObject(record, true); // add to transaction so it can be properly disposed

            //create new object collection 
            //set these variables before creating the entities 
            DBObjectCollection ents = new DBObjectCollection();
            RearSide(NameOfRack, RackHeight, RackWidth, ents);
            Lines_Square_Ins(ents, NumberOfUnits, RackWidth);
            Numbers(ents, NumberOfUnits, RackWidth);

            foreach (Entity ent in ents)
            {
                record.AppendEntity(ent);
                record.Explodable = true;
                tr.AddNewlyCreatedDBObject(ent, true);
            }
            Point3d acInsPt = new Point3d(X, Y, 0);

            BlockTableRecord acCurSpaceBlkTblRec;
            acCurSpaceBlkTblRec = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            BlockReference acBlkRef = new BlockReference(acInsPt, btrObjId);
            acCurSpaceBlkTblRec.AppendEntity(acBlkRef);
            acBlkRef.BlockUnit = UnitsValue.Millimeters;
            tr.AddNewlyCreatedDBObject(acBlkRef, true);
            AttributeDefinition rackname = new AttributeDefinition();
            AttributeAdd RNAME = new AttributeAdd(rackname, 3.5, "RACKNAME", NameOfRack, "RackName", new Point3d(0, 3, 0), false, record, tr, acBlkRef);

            AttributeDefinition rackview = new AttributeDefinition();
            AttributeAdd RVIEW = new AttributeAdd(rackview, 2.0, "RACKVIEW", _view, "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, tr, acBlkRef);

            AttributeDefinition rackheight = new AttributeDefinition();
            AttributeAdd RHEIGHT = new AttributeAdd(rackheight, 2.0, "SIZE", NumberOfUnits.ToString(), "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, tr, acBlkRef);

            // add rack depth attribute
            AttributeDefinition rackDepth = new AttributeDefinition();
            if (inches == true)
            {
                AttributeAdd RDEPTH = new AttributeAdd(rackDepth, 2.0, "DEPTH", tempInches + '"', "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, tr, acBlkRef);
            }
            else
            {
                AttributeAdd RDEPTH = new AttributeAdd(rackDepth, 2.0, "DEPTH", tempInches, "RackProperties", new Point3d(0, -RackHeight - 2, 0), true, record, tr, acBlkRef);
            }

        }
        /// <summary>
        /// Draws the outline as a rectangle from (-RackWidth/2, -RackHeight) to (RackWidth/2, 0),
        /// so the block origin is the rack's top centre. The index q wraps the last corner back to
        /// the first, giving four closed lines. The "&lt;view&gt; VIEW" text is added just below
        /// the bottom edge.
        /// </summary>
        private DBObjectCollection RearSide(string NameOfRack, double RackHeight, double RackWidth, DBObjectCollection ents)
        {
            // Rack Borders
            Point3d[] pts =  {new Point3d(-RackWidth/2, -RackHeight, 0), new Point3d(RackWidth/2, -RackHeight, 0)
                                    , new Point3d(RackWidth/2, 0, 0), new Point3d(-RackWidth/2, 0, 0)
                                };
            int x = pts.GetUpperBound(0); for (int i = 0; i <= x; i++)  // draw lines between the points
            { int q = (i == x) ? 0 : i + 1; Line line = new Line(pts[i], pts[q]); line.LineWeight = LineWeight.LineWeight030; line.Layer = "RackBorder";

                ents.Add(line); }
            MText mt = new MText(); // Add Labels to each separate drawing in rack 
            mt.Location = new Point3d(-5, -RackHeight-1, 0);
            mt.TextHeight = 1.8; mt.Layer = "RackProperties";
            mt.Contents = _view + " VIEW"; ents.Add(mt); return ents;
        }
        /// <summary>
        /// Adds NumberOfUnits + 1 ticks, each 2 long, just left of the left edge, at a fixed 4.4
        /// spacing that does not use UnitSize. For 2 units they fall at y = -8.8, -4.4 and 0. A
        /// fractional NumberOfUnits is truncated.
        /// </summary>
        private DBObjectCollection Lines_Square_Ins(DBObjectCollection ents, double NumberOfUnits, double RackWidth)
        {
            for (int x = (int)NumberOfUnits; x >= 0; x--)
            {
                Point3d[] pts = {new Point3d(-RackWidth/2, (-x*4.4), 0), new Point3d((-RackWidth/2-2), (-x*4.4), 0)};
                Line line = new Line(pts[0], pts[1]);
                line.Layer = "RackLines";
                ents.Add(line);
            } return ents;
        }
        /// <summary>
        /// Labels each unit with a constant attribute definition, counting down from the top. For 3
        /// units, the texts "3", "2" and "1" are right-aligned at x = -RackWidth/2 - 2 and y =
        /// -3.2, -7.6 and -12.0, each one between two ticks.
        /// </summary>
        private DBObjectCollection Numbers(DBObjectCollection ents, double NumberOfUnits, double RackWidth)
        {
            for (int x = 0; x < (int)NumberOfUnits; x++)
            {
                AttributeDefinition E = new AttributeDefinition();
                E.Tag = "Units"; E.Layer = "RackUnits"; E.TextString = (NumberOfUnits - x).ToString();
                E.Height = 2;
                Point3d insPoint = new Point3d((-RackWidth / 2 - 2), (-x * 4.4) - 3.2, 0);
                // With right horizontal alignment the text is placed by AlignmentPoint, which is
                // why that is set rather than Position.
                E.HorizontalMode = TextHorizontalMode.TextRight;
                E.AlignmentPoint = insPoint;
                E.Constant = true;
                E.Verifiable = true;

                ents.Add(E); 
            } return ents;
        }
    }
}
