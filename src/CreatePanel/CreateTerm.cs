/*
 * Draws a run of terminal connector blocks in the active drawing and keeps a shared description
 * attribute on them. Constructing CreateTerm does all the work. It stores the settings in fields
 * and makes sure six layers exist. It then builds one block definition per selected connector type
 * from line and MText entities made by OneConnector and MultipleConnector, lets the user drag the
 * first reference into place, and stacks the rest below it. References belong to a terminal
 * through their TERMNAME attribute; findTermDescription, ChangeTermDescription and findQuantity
 * scan every block table record for such references to read or rewrite FULL DESCRIPTION or
 * QUANTITY.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using BricscadApp = Bricscad.ApplicationServices.Application;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CreatePanel
{
	/// <summary>
	/// Holds the settings of one terminal and draws it from the constructor; the helper methods
	/// below read and update attributes on references that carry the same TERMNAME.
	/// </summary>
	class CreateTerm
	{

        /// <summary>
        /// Direction, Units, StartNumber, PatchName, Quantity, Type and Position are static, so
        /// they are shared by every instance and each constructor call overwrites them. Direction
        /// is compared with "F" and "R": "F" selects the front TYPE attribute, and any other value
        /// selects the rear one.
        /// </summary>
        private static string Direction = "F";
        private static int Units = 1;
        /// <summary>
        /// Number printed on the first connector; each further connector i is labelled StartNumber
        /// + i.
        /// </summary>
        private static int StartNumber = 1;
        private double RackInfo;
        private static string PatchName;
        private static int Quantity;
        private static string Type;
        /// <summary>
        /// Insertion point chosen by dragging the first reference; each later reference is placed
        /// at a fixed offset below it.
        /// </summary>
        private static Point3d Position;
        private string PatchDepth;
        private string direction_A;
        private string direction_B;

        /// <summary>
        /// One entry per connector to draw. Element 0 goes to the first block and element i to the
        /// i-th additional block. The constructor replaces this list with the caller's list object.
        /// </summary>
        private List<string> Types = new List<string>();
       
		/// <summary>
		/// Runs the whole command. When the drag is confirmed, _ListOfSelectedConns must hold at
		/// least one entry, because element 0 is read for the first TYPE attribute. Returns early
		/// without drawing when no document is active.
		/// </summary>
		public CreateTerm(string _NameOfPanel_TextBox, int _StartNumber_Term_TextBox, double _RackInfoTerm, string _DirectionTerm, int _UnitsTerm, string _TermDepth, List<string> _ListOfSelectedConns, string _Direction_A, string _Direction_B)
        {
            PatchName = _NameOfPanel_TextBox;
            StartNumber = _StartNumber_Term_TextBox;
            RackInfo = _RackInfoTerm;
            direction_A = _Direction_A;
            direction_B = _Direction_B;
            Direction = _DirectionTerm;
            Units = _UnitsTerm;
            PatchDepth = _TermDepth;
            Types = _ListOfSelectedConns;

            //Insert reference to a block to a panel
            var layers = new List<string>();
            // Every entity and attribute created below is assigned to one of these layers, so all
            // six must exist before the geometry is appended.
            layers.Add("TermName");
            layers.Add("TermNumber");
            layers.Add("TermConn");
            layers.Add("TermBorder");
            layers.Add("TermDirection");
            layers.Add("TermDepth");

            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;

            if (null == doc)
                return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Each layer is checked under its own document lock and transaction. Commit is only
            // called when a layer was added; when the layer already exists, the transaction is
            // disposed uncommitted, which changes nothing.
            for (int counter = 0; counter < layers.Count(); counter++)
            {
                using (doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        LayerTable layerTable =
                        (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);
                        if (layerTable.Has(layers.ElementAt(counter)) != true)
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            ltr.Name = layers.ElementAt(counter);
                            // The table was opened ForRead, and Add needs it open for write, hence
                            // UpgradeOpen just before adding.
                            layerTable.UpgradeOpen();
                            ObjectId tableID = layerTable.Add(ltr);
                            trans.AddNewlyCreatedDBObject(ltr, true);
                            trans.Commit();
                        }
                    }
                }
            }


            // This lock covers block creation, the drag, all references and the description
            // update, because all of them write to the drawing.
            using (BricscadApp.DocumentManager.MdiActiveDocument.LockDocument())
            {
                //Name of block
                string blockName = PatchName + "_1";

                //Panel width which should be width of connector
                double PanelWidth = ixsato.Properties.Settings.Default.TerminationPanelWidth;

                // This single transaction is committed only at the end of the block. Any return or
                // exception before that discards the new block definitions, references and
                // attributes together.
                Transaction tr = db.TransactionManager.StartTransaction();

                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    string result = "";

                    // Finds a free block name by raising the number after the last underscore. For
                    // example, with PatchName "P" and blocks "P_1" and "P_2" present, the name
                    // goes "P_1" to "P_2" to "P_3", and the loop stops when the table has no such
                    // name.
                    do
                    {
                        // Check to see if the block exists
                        SymbolUtilityServices.ValidateSymbolName(blockName, false);

                        if (bt.Has(blockName))
                        {
                            // LastIndexOf keeps any underscores inside PatchName intact; only the
                            // part after the last one is parsed. That part is always a number
                            // here, because the name starts as "_1" and is only rebuilt with a
                            // number.
                            int separatorIndex = blockName.LastIndexOf('_');
                            int number = Convert.ToInt32(blockName.Substring(separatorIndex + 1));

                            number += 1;
                            blockName = blockName.Substring(0, separatorIndex) + "_" + number;
                            result = blockName;
                        }
                        else
                        {
                            result = blockName;
                        }
                    } while (bt.Has(blockName));

                    // Create a new block table record
                    BlockTableRecord btr = new BlockTableRecord();
                    // Name the block and add the block definition to the drawing database
                    btr.Name = result;
                    // The block table is still open ForRead from above; it must be upgraded before
                    // Add can insert the new record.
                    bt.UpgradeOpen();
                    BricscadApp.UpdateScreen();
                    // Adding the record to the table and then to the transaction gives btr a valid
                    // ObjectId, which the jig below needs, and lets the transaction own it.
                    ObjectId idbtr = bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);

                    DBObjectCollection ents = new DBObjectCollection();

                    // OneConnector fills ents in place with geometry drawn around the block
                    // origin. The returned collection is the same object, so it is not kept.
                    OneConnector(PatchName, PanelWidth, ents, Direction,direction_A, direction_B);

                    // Every entity becomes part of the block definition and is registered with the
                    // transaction, so the commit at the end persists it.
                    foreach (Entity ent in ents)
                    {
                        btr.AppendEntity(ent);
                        btr.Explodable = true;
                        tr.AddNewlyCreatedDBObject(ent, true);
                    }

                    MyBlockJig myBlockJig = new MyBlockJig();
                    Point3d dragPosition;
                    // DragMe is given the definition's id and returns the user's prompt status,
                    // with the chosen point passed back through dragPosition. The point is also
                    // stored in Position so the additional blocks can be offset from it.
                    PromptResult pr = myBlockJig.DragMe(btr.ObjectId, out dragPosition);
                    Position = dragPosition;

                    // The lookup runs before any new reference exists, so it can only find the
                    // FULL DESCRIPTION of terminals with this name that were placed earlier.
                    string description = "";
                    string localLabel = "";
                    description = findTermDescription(PatchName, localLabel);

                    string separatedBy = "";
                    // Joins the selected types with a comma after each one; for example, ["LC",
                    // "SC"] gives "LC,SC,". A list with no entries gives "".
                    for (int foundVar = 0; foundVar < Types.Count(); foundVar++)
                    {
                        separatedBy = separatedBy + Types.ElementAt(foundVar) + ",";
                    }
                    // An existing description is put in front unchanged. Because stored
                    // descriptions keep their trailing comma, "LC,SC," followed by "FC," gives
                    // "LC,SC,FC,".
                    if (!description.Equals(""))
                    {
                        separatedBy = description + separatedBy;
                    }

                    // The reference and its attributes for the first type are created only when
                    // placement is confirmed.
                    if (pr.Status == PromptStatus.OK)
                    {
                        // The reference always goes into model space, whatever space is current,
                        // and model space has to be opened for write to append it.
                        BlockTableRecord currSpace =
                        	(BlockTableRecord)tr.GetObject(
                           bt[BlockTableRecord.ModelSpace],
                           OpenMode.ForWrite
                          );

                        //Reference a block to the panel
                        BlockReference br = new BlockReference(dragPosition, idbtr);

                        //Add the block reference to the owner space (e.g. Model space), specify
                        currSpace.AppendEntity(br);
                        // Tags the reference's block units as millimetres.
                        br.BlockUnit = Teigha.DatabaseServices.UnitsValue.Millimeters;
                        // Add to the transaction
                        tr.AddNewlyCreatedDBObject(br, true);

                        //Add attributes to the block
                        AttributeDefinition attribDef = new AttributeDefinition();
                        // Each AttributeAdd call gets a fresh AttributeDefinition, a text height,
                        // the tag, the value, the layer, an offset, a flag, the definition, the
                        // transaction and the reference. The flag is false for TERMNAME and TYPE
                        // and true for every other tag here.
                        AttributeAdd attrib = new AttributeAdd(attribDef, 1.8, "TERMNAME", PatchName, "TermName", new Point3d(-1, -1.8, 0), false, btr, tr, br);

                        AttributeDefinition attribDef_location = new AttributeDefinition();
                        AttributeAdd attrib_location = new AttributeAdd(attribDef_location, 1.8, "LOCATION", "", "TermName", new Point3d(-1, -1.8, 0), true, btr, tr, br);

                        //To change dimentions to inches do unit = unit/25.4
                        if (Direction.Equals("F"))
                        {
                            // Front TYPE sits left of the left box and rear TYPE sits right of
                            // centre. With PanelWidth 20, the x offsets are -11.7 for front and
                            // 9.4 for rear, both at y -4.
                            AttributeDefinition attribDef_type = new AttributeDefinition();
                            //If want to see a name of type, then put it as tfvalue
                            AttributeAddFront attrib_type = new AttributeAddFront(attribDef_type, 1.5, "TYPE", Types.ElementAt(0), "TermConn", new Point3d(-PanelWidth / 2 - 1.7, -4, 0), false, btr, tr, br);
                        }
                        else
                        {
                            AttributeDefinition attribDef_type = new AttributeDefinition();
                            //If want to see a name of type, then put it as tfvalue
                            AttributeAddRear attrib_type = new AttributeAddRear(attribDef_type, 1.5, "TYPE", Types.ElementAt(0), "TermConn", new Point3d(PanelWidth / 2 + 0.2 - 0.8, -4, 0), false, btr, tr, br);
                        }

                        AttributeDefinition attribDef_height = new AttributeDefinition();
                        // TERMHEIGHT stores the Units count as text. TERMWIDTH stores RackInfo
                        // through double.ToString, which formats with the current culture's
                        // decimal separator.
                        AttributeAdd attrib_height = new AttributeAdd(attribDef_height, 1.8, "TERMHEIGHT", Units.ToString(), "TermName", new Point3d(-1, -1.8, 0), true, btr, tr, br);

                        AttributeDefinition attribDef_width = new AttributeDefinition();
                        AttributeAdd attrib_width = new AttributeAdd(attribDef_width, 1.8, "TERMWIDTH", RackInfo.ToString(), "TermName", new Point3d(-1, -1.8, 0), true, btr, tr, br);

                        AttributeDefinition attribDef_description = new AttributeDefinition();
                        // The first reference receives the combined list as its FULL DESCRIPTION;
                        // the call to ChangeTermDescription after the loop sets the same value on
                        // every reference of this terminal.
                        AttributeAdd attrib_description = new AttributeAdd(attribDef_description, 1.8, "FULL DESCRIPTION", separatedBy, "TermName", new Point3d(-1, -1.8, 0), true, btr, tr, br);

                        AttributeDefinition attribDef_depth = new AttributeDefinition();
                        AttributeAdd attrib_depth = new AttributeAdd(attribDef_depth, 1.8, "TERMDEPTH", PatchDepth, "TermName", new Point3d(-1, -1.8, 0), true, btr, tr, br);
                    }

                    // A cancelled drag draws nothing: the transaction is dropped uncommitted.
                    if (pr.Status != PromptStatus.OK) return;
                    // Starts at 1 because Types[0] is already drawn. With a single selected type
                    // the loop body never runs.
                    for (int i=1;i< Types.Count();i++)
                    {
                        //Name of block
                        string blockName2 = PatchName + "_1";

                        // Fetches the same block table again; it is already open for write from
                        // the first block, so later Add calls work.
                        BlockTable bt2 = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        string result2 = "";


                        // The name search starts again from "_1" each time and walks past every
                        // name already taken, including those made earlier in this loop. For
                        // example, after "P_1" is used, the second block gets "P_2".
                        do
                        {
                            // Check to see if the block exists
                            SymbolUtilityServices.ValidateSymbolName(blockName, false);

                            if (bt2.Has(blockName2))
                            {
                                int separatorIndex = blockName2.LastIndexOf('_');
                                int number = Convert.ToInt32(blockName2.Substring(separatorIndex + 1));

                                number += 1;
                                blockName2 = blockName2.Substring(0, separatorIndex) + "_" + number;
                                result2 = blockName2;
                            }
                            else
                            {
                                result2 = blockName2;
                            }
                        } while (bt2.Has(blockName2));

                        // Create a new block table record
                        BlockTableRecord btr2 = new BlockTableRecord();
                        // Name the block and add the block definition to the drawing database
                        btr2.Name = result2;
                        bt2.UpgradeOpen();
                        BricscadApp.UpdateScreen();
                        ObjectId idbtr2 = bt2.Add(btr2);
                        tr.AddNewlyCreatedDBObject(btr2, true);

                        DBObjectCollection ents2 = new DBObjectCollection();

                        // Passes k = i + StartNumber - 1, and MultipleConnector prints k + 1. With
                        // StartNumber 5, the first extra block shows 6 and the second shows 7,
                        // continuing the first block's label 5. The y offset is 0, so the geometry
                        // stays around the origin like the first block.
                        MultipleConnector(PatchName, PanelWidth, ents2, 0, i+ StartNumber-1, Direction,direction_A, direction_B);

                        foreach (Entity ent in ents2)
                        {
                            btr2.AppendEntity(ent);
                            btr2.Explodable = true;
                            tr.AddNewlyCreatedDBObject(ent, true);
                        }

                        BlockTableRecord currSpace2 =
                        (BlockTableRecord)tr.GetObject(
                       bt2[BlockTableRecord.ModelSpace],
                       OpenMode.ForWrite
                      );

                        //Reference a block to the block in patch panel
                        BlockReference br2 = new BlockReference(new Point3d(Position.X, Position.Y - i * 4, 0), idbtr2);

                        //Add the block reference to the owner space (e.g. Model space), specify
                        currSpace2.AppendEntity(br2);
                        br2.BlockUnit = Teigha.DatabaseServices.UnitsValue.Millimeters;
                        // Add to the transaction
                        tr.AddNewlyCreatedDBObject(br2, true);

                        AttributeDefinition attribDef2 = new AttributeDefinition();
                        AttributeAdd attrib2 = new AttributeAdd(attribDef2, 1.8, "TERMNAME", PatchName, "TermName", new Point3d(-1, -1.8, 0), false, btr2, tr, br2);

                        AttributeDefinition attribDef_location2 = new AttributeDefinition();
                        // On these references, LOCATION, TERMHEIGHT and TERMWIDTH use offset (0,
                        // -2) instead of the first block's (-1, -1.8).
                        AttributeAdd attrib_location2 = new AttributeAdd(attribDef_location2, 1.8, "LOCATION", "", "TermName", new Point3d(0, -2, 0), true, btr2, tr, br2);

                        if (Direction.Equals("F"))
                        {
                            AttributeDefinition attribDef_type = new AttributeDefinition();
                            //If want to see a name of type, then put it as tfvalue
                            AttributeAddFront attrib_type = new AttributeAddFront(attribDef_type, 1.5, "TYPE", Types.ElementAt(i), "TermConn", new Point3d(-PanelWidth / 2 - 1.7, -4, 0), false, btr2, tr, br2);
                        }
                        else
                        {
                            AttributeDefinition attribDef_type = new AttributeDefinition();
                            //If want to see a name of type, then put it as tfvalue
                            AttributeAddRear attrib_type = new AttributeAddRear(attribDef_type, 1.5, "TYPE", Types.ElementAt(i), "TermConn", new Point3d(PanelWidth / 2 + 0.2 - 0.8, -4, 0), false, btr2, tr, br2);
                        }

                        AttributeDefinition attribDef_height = new AttributeDefinition();
                        AttributeAdd attrib_height = new AttributeAdd(attribDef_height, 1.8, "TERMHEIGHT", Units.ToString(), "TermName", new Point3d(0, -2, 0), true, btr2, tr, br2);

                        AttributeDefinition attribDef_width = new AttributeDefinition();
                        AttributeAdd attrib_width = new AttributeAdd(attribDef_width, 1.8, "TERMWIDTH", RackInfo.ToString(), "TermName", new Point3d(0, -2, 0), true, btr2, tr, br2);

                        AttributeDefinition attribDef_description = new AttributeDefinition();
                        // Every reference receives the same combined description string that the
                        // first one received.
                        AttributeAdd attrib_description = new AttributeAdd(attribDef_description, 1.8, "FULL DESCRIPTION", separatedBy, "TermName", new Point3d(-1, -1.8, 0), true, btr2, tr, br2);

                        AttributeDefinition attribDef_depth = new AttributeDefinition();
                        AttributeAdd attrib_depth = new AttributeAdd(attribDef_depth, 1.8, "TERMDEPTH", PatchDepth, "TermName", new Point3d(-1, -1.8, 0), true, btr2, tr, br2);
                    }
                    // Rewrites FULL DESCRIPTION on every reference whose TERMNAME equals
                    // PatchName, including terminals placed by earlier runs, so all of them list
                    // the same combined types. It opens its own transaction while tr is still
                    // open.
                    ChangeTermDescription(PatchName, separatedBy);
                    // The only commit of the drawing work; nothing from the block creation above
                    // persists without it.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the geometry of one connector around the origin and adds it to ents. It draws two
        /// 3-by-3 boxes at the ends of a width of RackWidth, a middle line and two outward stubs at
        /// y -2, the StartNumber label in each box and optional direction letters. Everything is
        /// shifted 1 unit left.
        /// </summary>
        private DBObjectCollection OneConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, string Direction, string _A, string _B)
        {

            Point3d[] points =
            {
                new Point3d(-RackWidth/2 - 1,-0.5,0),
                new Point3d(-RackWidth/2+3 - 1, -0.5,0),
                new Point3d(-RackWidth/2+3 - 1, -3.5,0),
                new Point3d(-RackWidth/2 - 1, -3.5,0)
            };

            // GetUpperBound(0) is 3 for the four corners. When i reaches 3, endIndex wraps to 0,
            // so the four lines close the rectangle.
            int maxPoints = points.GetUpperBound(0);

            for (int i = 0; i <= maxPoints; i++)
            {
                // Loop from zero to 1, and then for the last "slice",
                // we connect the end of the line back to the start
                int endIndex = (i == maxPoints ? 0 : i + 1);
                Line line = new Line(points[i], points[endIndex]);
                line.Layer = "TermBorder";
                ents.Add(line);
            }

            //Printing a top line of rack
            Point3d[] top_points =
            {
                new Point3d(RackWidth/2-3 - 1,-0.5,0),
                new Point3d(RackWidth/2 - 1,-0.5,0),
                new Point3d(RackWidth/2 - 1,-3.5,0),
                new Point3d(RackWidth/2-3 - 1,-3.5,0)
            };

            // Both corner arrays have four points, so this bound is also 3 and closes the right
            // box the same way.
            int maxPoints_top = points.GetUpperBound(0);

            for (int j = 0; j <= maxPoints_top; j++)
            {
                // Loop from zero to 1, and then for the last "slice",
                // we connect the end of the line back to the start
                int endIndex = (j == maxPoints_top ? 0 : j + 1);
                Line line_top = new Line(top_points[j], top_points[endIndex]);
                line_top.Layer = "TermBorder";
                ents.Add(line_top);
            }

            // Joins the inner edges of the two boxes at their mid-height y = -2. With RackWidth 20
            // it runs from x 6 to x -8.
            Line top = new Line(new Point3d(RackWidth / 2 - 3 - 1, -2 , 0), new Point3d(-RackWidth / 2 + 3 - 1, -2, 0));
            top.Layer = "TermBorder";
            ents.Add(top);

            // The stubs run 2 units outward from each box's outer edge. With RackWidth 20, the
            // left stub runs from x -11 to -13 and the right stub from x 9 to 11.
            Line left = new Line(new Point3d(-RackWidth / 2 - 1, -2 , 0), new Point3d(- RackWidth / 2 -3 , -2, 0));
            left.Layer = "TermBorder";
            ents.Add(left);

            Line right = new Line(new Point3d(RackWidth / 2 - 1, -2 , 0), new Point3d(RackWidth / 2 + 1, -2, 0));
            right.Layer = "TermBorder";
            ents.Add(right);

            //Add numeration to a line for Connector patch panels
            //Left
            MText letter = new MText();
            // The label is nudged left as its digit count grows so it stays inside the box.
            // Numbers above 99 also use a smaller height and the MText width-factor code \W0.9 to
            // narrow the three digits.
            letter.Layer = "TermNumber";
            if (StartNumber > 99)
            {
                letter.Location = new Point3d(-RackWidth / 2 + 0.1 - 1, -1, 0);
                letter.TextHeight = 1.4;
                letter.Contents = @"\W0.9;"+StartNumber.ToString();
            } else if (StartNumber > 9)
            {
                letter.Location = new Point3d(-RackWidth / 2 + 0.5 - 1, -1, 0);
                letter.TextHeight = 1.5;
                letter.Contents = StartNumber.ToString();
            } else
            {
                letter.Location = new Point3d(-RackWidth / 2 + 1 - 1, -1 , 0);
                letter.TextHeight = 1.5;
                letter.Contents = StartNumber.ToString();
            }

            //Right
            MText Rletter = new MText();
            Rletter.Layer = "TermNumber";
            // Mirrors the left label's three cases inside the right box, shifting left by 0.5 per
            // extra digit from x RackWidth/2 - 2.9.
            if (StartNumber > 99)
            {
                Rletter.Location = new Point3d(RackWidth / 2 - 2.9 - 1 , -1, 0);
                Rletter.TextHeight = 1.4;
                Rletter.Contents = @"\W0.9;" + StartNumber.ToString();
            }
            else if (StartNumber > 9)
            {
                Rletter.Location = new Point3d(RackWidth / 2 - 2.4 - 1, -1, 0);
                Rletter.TextHeight = 1.5;
                Rletter.Contents = StartNumber.ToString();
            }
            else
            {
                Rletter.Location = new Point3d(RackWidth / 2 - 1.9 - 1, -1, 0);
                Rletter.TextHeight = 1.5;
                Rletter.Contents = StartNumber.ToString();
            }

            ents.Add(letter);
            ents.Add(Rletter);

            //Add direction according to box
            if (Direction.Equals("F"))
            {
                // For "F" the caller's _A and _B texts go to the left and right of the middle
                // line. For "R" the fixed letters "B" and "A" are written instead. Any other
                // Direction draws no direction text.
                MText direc_A = new MText();
                direc_A.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, -2.2, 0);
                direc_A.TextHeight = 1.0;
                direc_A.Layer = "TermDirection";
                direc_A.Contents = _A;
                ents.Add(direc_A);

                MText direc_B = new MText();
                direc_B.Location = new Point3d(RackWidth / 2 - 4 - 1, -2.2, 0);
                direc_B.TextHeight = 1.0;
                direc_B.Layer = "TermDirection";
                direc_B.Contents = _B;
                ents.Add(direc_B);

            } else if (Direction.Equals("R")) {
                // The rear view ignores _A and _B and writes the fixed letters swapped, so "B"
                // sits on the left and "A" on the right.
                MText direc_A = new MText();
                direc_A.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, -2.2, 0);
                direc_A.TextHeight = 1.0;
                direc_A.Layer = "TermDirection";
                direc_A.Contents = "B";
                ents.Add(direc_A);

                MText direc_B = new MText();
                direc_B.Location = new Point3d(RackWidth / 2 - 4 - 1, -2.2, 0);
                direc_B.TextHeight = 1.0;
                direc_B.Layer = "TermDirection";
                direc_B.Contents = "A";
                ents.Add(direc_B);
            }
            // Returns the same collection it was given, now holding the added entities.
            return ents;
        }

        /// <summary>
        /// Same drawing as OneConnector, but shifted vertically by position and labelled with k + 1
        /// instead of StartNumber. It reads no instance or static fields, so it can be called
        /// statically with any label.
        /// </summary>
        internal static DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction, string _A, string _B)
        {
            // Each y coordinate is offset by position; with position 0, as the constructor passes,
            // the corners match OneConnector's exactly.
            Point3d[] points =
            {
                new Point3d(-RackWidth/2 - 1,(position-0.5),0),
                new Point3d(-RackWidth/2+3 - 1, (position-0.5),0),
                new Point3d(-RackWidth/2+3 - 1, (position-3.5),0),
                new Point3d(-RackWidth/2 - 1, (position-3.5),0),

            };

            int maxPoints = points.GetUpperBound(0);

            for (int i = 0; i <= maxPoints; i++)
            {
                // Loop from zero to 1, and then for the last "slice",
                // we connect the end of the line back to the start
                int endIndex = (i == maxPoints ? 0 : i + 1);
                Line line = new Line(points[i], points[endIndex]);
                line.Layer = "TermBorder";
                ents.Add(line);
            }

            //Printing a top line of rack
            Point3d[] top_points =
            {
                new Point3d(RackWidth/2-3 - 1,(position-0.5),0),
                new Point3d(RackWidth/2 - 1,(position-0.5),0),
                new Point3d(RackWidth/2 - 1,(position-3.5),0),
                new Point3d(RackWidth/2-3 - 1,(position-3.5),0)
            };

            // Both corner arrays have four points, so this bound is 3 and closes the right box.
            int maxPoints_top = points.GetUpperBound(0);

            for (int j = 0; j <= maxPoints_top; j++)
            {
                // Loop from zero to 1, and then for the last "slice",
                // we connect the end of the line back to the start
                int endIndex = (j == maxPoints_top ? 0 : j + 1);
                Line line_top = new Line(top_points[j], top_points[endIndex]);
                line_top.Layer = "TermBorder";
                ents.Add(line_top);
            }

            Line top = new Line(new Point3d(RackWidth / 2 - 3 - 1, (position - 2), 0), new Point3d(-RackWidth / 2 + 3 - 1, (position - 2), 0));
            top.Layer = "TermBorder";
            ents.Add(top);

            Line left = new Line(new Point3d(-RackWidth / 2 - 1, (position - 2), 0), new Point3d(-RackWidth / 2 - 3, (position - 2), 0));
            left.Layer = "TermBorder";
            ents.Add(left);

            Line right = new Line(new Point3d(RackWidth / 2 - 1, (position - 2), 0), new Point3d(RackWidth / 2 + 1, (position - 2), 0));
            right.Layer = "TermBorder";
            ents.Add(right);

            //Add numeration to a line for Connector patch panels
            //Left
            if (k < 9)
            {
                // The thresholds test k against the printed value k + 1. For example, k = 8 prints
                // "9" in the single-digit place, k = 9 prints "10" in the two-digit place, and k =
                // 99 prints "100" with the narrowed three-digit format.
                MText letter = new MText();
                letter.Location = new Point3d(-RackWidth / 2 + 1 -1, position - 1, 0);
                letter.TextHeight = 1.5;
                letter.Layer = "TermNumber";
                letter.Contents = (k + 1).ToString();
                ents.Add(letter);
            }
            else if (k < 99)
            {
                MText letter = new MText();
                letter.Location = new Point3d(-RackWidth / 2 + 0.5 - 1, position - 1, 0);
                letter.TextHeight = 1.5;
                letter.Layer = "TermNumber";
                letter.Contents = (k + 1).ToString();
                ents.Add(letter);
            }
            else
            {
                MText letter = new MText();
                letter.Location = new Point3d(-RackWidth / 2 + 0.1 - 1, position - 1, 0);
                letter.TextHeight = 1.4;
                letter.Layer = "TermNumber";
                letter.Contents = @"\W0.9;" + (k + 1).ToString();
                ents.Add(letter);
            }

            //Right
            if (k < 9)
            {
                // The right label uses the same thresholds on k, with the same x positions as
                // OneConnector's right label.
                MText Rletter = new MText();
                Rletter.Location = new Point3d(RackWidth / 2 - 1.9 - 1 , position - 1, 0);
                Rletter.TextHeight = 1.5;
                Rletter.Layer = "TermNumber";
                Rletter.Contents = (k + 1).ToString();
                ents.Add(Rletter);
            }
            else if (k < 99)
            {
                MText Rletter = new MText();
                Rletter.Location = new Point3d(RackWidth / 2 - 2.4 - 1, position - 1, 0);
                Rletter.TextHeight = 1.5;
                Rletter.Layer = "TermNumber";
                Rletter.Contents = (k + 1).ToString();
                ents.Add(Rletter);
            }
            else
            {
                MText Rletter = new MText();
                Rletter.Location = new Point3d(RackWidth / 2 - 2.9 - 1, position - 1, 0);
                Rletter.TextHeight = 1.4;
                Rletter.Layer = "TermNumber";
                Rletter.Contents = @"\W0.9;" + (k + 1).ToString();
                ents.Add(Rletter);
            }

            //Add direction according to box
            if (Direction.Equals("F"))
            {
                // Same rule as OneConnector: "F" uses _A and _B, "R" uses fixed swapped letters,
                // and anything else draws no direction text. Each letter is placed at position -
                // 2.2.
                MText direc_A = new MText();
                direc_A.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, position - 2.2, 0);
                direc_A.TextHeight = 1.0;
                direc_A.Layer = "TermDirection";
                direc_A.Contents = _A;
                ents.Add(direc_A);

                MText direc_B = new MText();
                direc_B.Location = new Point3d(RackWidth / 2 - 4 - 1, position - 2.2, 0);
                direc_B.TextHeight = 1.0;
                direc_B.Layer = "TermDirection";
                direc_B.Contents = _B;
                ents.Add(direc_B);
            } else if (Direction.Equals("R")) {
                MText direc_A = new MText();
                direc_A.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, position - 2.2, 0);
                direc_A.TextHeight = 1.0;
                direc_A.Layer = "TermDirection";
                direc_A.Contents = "B";
                ents.Add(direc_A);

                MText direc_B = new MText();
                direc_B.Location = new Point3d(RackWidth / 2 - 4 - 1, position - 2.2, 0);
                direc_B.TextHeight = 1.0;
                direc_B.Layer = "TermDirection";
                direc_B.Contents = "A";
                ents.Add(direc_B);
            }

            // Returns the collection it was given, with the entities appended.
            return ents;
        }
        /// <summary>
        /// Writes Quantity into the QUANTITY attribute of every reference whose TERMNAME equals
        /// BlockName. It looks in every block table record, so model space, paper spaces and block
        /// definitions are all searched. The Quantity parameter hides the static field of the same
        /// name.
        /// </summary>
        void findQuantity(string BlockName, double Quantity)
        {
            //part to detect the array of blocks and to find Quantity

            // Open the active document and database      
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;

            if (null == doc)
                return;

            Database db = doc.Database;

            HostApplicationServices hs = HostApplicationServices.Current;

            Transaction myT = db.TransactionManager.StartTransaction();

            using (myT)
            {
                BlockTable bt = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
               

                // Every record in the block table is opened and each of its entities is inspected,
                // so the cost grows with the whole drawing.
                foreach (ObjectId btrId in bt)
                {
                   
                    BlockTableRecord btr = myT.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                    

                    foreach (ObjectId entId in btr)
                    {
                        
                        
                        DBObject obj = myT.GetObject(entId, OpenMode.ForRead);

                        if (obj is BlockReference)
                        {

                          
                            // The catch clause uses the Teigha.Runtime.Exception alias, so only
                            // Teigha exceptions are swallowed per reference and any other
                            // exception type still propagates.
                            try
                            {
                                BlockReference br1 = (BlockReference)obj;
                                ObjectId anObjectId = br1.ObjectId;


                                AttributeCollection atts = br1.AttributeCollection;

                               
                                foreach (ObjectId attrObjId in atts)
                                {
                                    AttributeReference attrRef =
                                        myT.GetObject(
                                            attrObjId,
                                            OpenMode.ForRead
                                        ) as AttributeReference;


                                    // Tags and names are compared with string.Equals, which is
                                    // exact and case-sensitive.
                                    if (attrRef.Tag.Equals("TERMNAME"))
                                    {
                                        if (attrRef.TextString.Equals(BlockName))
                                        {
                                            // Hands the matching reference to setLocation with
                                            // Quantity formatted as text; for example, 3.0 becomes
                                            // "3".
                                            BlockReference BR_Updated = br1;
                                                //Update quantity.
                                                
                                                setLocation(BR_Updated, myT, Quantity.ToString());
                                        }
                                    }
                                }
                            }
                             catch (Exception e){ 

                                }
                        }

                    }
                }

                // Commits any QUANTITY values written during the scan.
                myT.Commit();
            }
        }

        /// <summary>
        /// Sets TextString of every attribute tagged QUANTITY on the reference to Unit; other tags
        /// are left as they are, and a reference without that tag is left unchanged.
        /// </summary>
        void setLocation(BlockReference BRforLocation, Transaction trans, string Unit)
        {
            AttributeCollection atts = BRforLocation.AttributeCollection;

            foreach (ObjectId attrObjId in atts)
            {
                // Each attribute is a separate object, so it can be opened for write even though
                // the owning reference was opened ForRead.
                AttributeReference attrRef =
                    trans.GetObject(
                        attrObjId,
                        OpenMode.ForWrite
                    ) as AttributeReference;

                if (attrRef.Tag.Equals("QUANTITY"))
                {
                    attrRef.TextString = Unit;
                }
            }
        }

        /// <summary>
        /// Applies UnitDescription to the FULL DESCRIPTION attribute of every reference named
        /// BlockName, across all block table records, using the same scan as findQuantity. It
        /// returns without changes when no document is active.
        /// </summary>
        void ChangeTermDescription(string BlockName, string UnitDescription)
        {
            // Open the active document and database      
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;

            if (null == doc)
                return;

            Database db = doc.Database;

            HostApplicationServices hs = HostApplicationServices.Current;

            Transaction myT = db.TransactionManager.StartTransaction();

            using (myT)
            {
                BlockTable bt = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;


                foreach (ObjectId btrId in bt)
                {

                    BlockTableRecord btr = myT.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;


                    foreach (ObjectId entId in btr)
                    {


                        DBObject obj = myT.GetObject(entId, OpenMode.ForRead);

                        if (obj is BlockReference)
                        {
                            try
                            {
                                BlockReference br1 = (BlockReference)obj;
                                ObjectId anObjectId = br1.ObjectId;
                                AttributeCollection atts = br1.AttributeCollection;

                                foreach (ObjectId attrObjId in atts)
                                {
                                    AttributeReference attrRef =
                                        myT.GetObject(
                                            attrObjId,
                                            OpenMode.ForRead
                                        ) as AttributeReference;


                                    if (attrRef.Tag.Equals("TERMNAME"))
                                    {
                                        if (attrRef.TextString.Equals(BlockName))
                                        {
                                            BlockReference BR_Updated = br1;
                                            // Done for each TERMNAME match, so a reference with
                                            // several such attributes is updated once per matching
                                            // one.
                                            ChangeDescription(BR_Updated, myT, UnitDescription);
                                        }
                                    }
                                }
                            }
                            catch (Exception e) { }
                        }
                    }
                }

                // Commits the description changes. When called from the constructor, this
                // transaction is opened while the constructor's transaction is still active.
                myT.Commit();
            }
        }
        /// <summary>
        /// Replaces FULL DESCRIPTION with Unit on one reference.
        /// </summary>
        void ChangeDescription(BlockReference BRforLocation, Transaction trans, string Unit)
        {
            AttributeCollection atts = BRforLocation.AttributeCollection;

            foreach (ObjectId attrObjId in atts)
            {
                AttributeReference attrRef =
                    trans.GetObject(
                        attrObjId,
                        OpenMode.ForWrite
                    ) as AttributeReference;

                if (attrRef.Tag.Equals("FULL DESCRIPTION"))
                {

                    // An empty Unit never clears an existing description, and an equal value is
                    // not rewritten.
                    if (!attrRef.TextString.Equals(Unit) && !Unit.Equals(""))
                    {
                        attrRef.TextString = Unit;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the FULL DESCRIPTION of the last reference named BlockName in scan order, or ""
        /// when none is found or the value is empty. A comma is added to each hit and the final
        /// character is stripped, so a stored "LC,SC," comes back as "LC,SC,".
        /// </summary>
        string findTermDescription(string BlockName, string UnitDescription)
        {
            string result ="";

            // Open the active document and database      
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            HostApplicationServices hs = HostApplicationServices.Current;

            Transaction myT = db.TransactionManager.StartTransaction();

            using (myT)
            {
                BlockTable bt = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;


                foreach (ObjectId btrId in bt)
                {

                    BlockTableRecord btr = myT.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;


                    foreach (ObjectId entId in btr)
                    {


                        DBObject obj = myT.GetObject(entId, OpenMode.ForRead);

                        if (obj is BlockReference)
                        {

                            try
                            {
                                BlockReference br1 = (BlockReference)obj;

                                ObjectId anObjectId = br1.ObjectId;


                                AttributeCollection atts = br1.AttributeCollection;


                                foreach (ObjectId attrObjId in atts)
                                {
                                    AttributeReference attrRef =
                                        myT.GetObject(
                                            attrObjId,
                                            OpenMode.ForRead
                                        ) as AttributeReference;


                                    if (attrRef.Tag.Equals("TERMNAME"))
                                    {
                                        if (attrRef.TextString.Equals(BlockName))
                                        {
                                            BlockReference BR_Updated = br1;
                                            
                                            // GetFullDescription opens each attribute for write even
                                            // though it only reads TextString here. It is called
                                            // twice for a matching reference.
                                            if (!GetFullDescription(BR_Updated, myT, UnitDescription).Equals(""))
                                            {
                                                // Overwrites result on each match instead of
                                                // appending, so earlier matches are dropped.
                                                result = GetFullDescription(BR_Updated, myT, UnitDescription) + ",";
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                            }
                        }

                    }
                }

                myT.Commit();
            }

            // Strips the comma added above; when nothing matched, result is empty and is returned
            // as is.
            if (result.Length > 0)
                result = result.Remove(result.Length - 1);
            
            return result;
        }

        /// <summary>
        /// Returns the TextString of the last attribute tagged FULL DESCRIPTION on the reference,
        /// or "" when there is none.
        /// </summary>
        string GetFullDescription(BlockReference BRforLocation, Transaction trans, string Unit)
        {
            string result = "";
            AttributeCollection atts = BRforLocation.AttributeCollection;

            foreach (ObjectId attrObjId in atts)
            {
                AttributeReference attrRef =
                    trans.GetObject(
                        attrObjId,
                        OpenMode.ForWrite
                    ) as AttributeReference;

                if (attrRef.Tag.Equals("FULL DESCRIPTION"))
                {
                    result = attrRef.TextString;
                }
            }
            return result;
        }
    }
}
