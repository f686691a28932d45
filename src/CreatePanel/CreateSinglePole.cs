/*
 * Draws a numbered connector panel into the active BricsCAD drawing. The constructor does all the
 * work: it adds six named layers if they are missing, then creates a uniquely named block
 * definition from the panel name and fills it with one connector outline. The user drags that
 * block into place, and the constructor then adds one more stacked block for each further selected
 * connector type, each one 4 units lower. OneConnector and MultipleConnector only fill entity
 * collections. The description helpers scan every block reference for a TERMNAME attribute equal
 * to the panel name, to read its FULL DESCRIPTION before drawing and to rewrite it after. Static
 * fields carry the panel settings and the drop point between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Bricscad.EditorInput;

namespace CreatePanel
{
    /// <summary>
    /// Each construction draws one panel, so the static fields below are overwritten by every new
    /// instance and hold the values of the most recent one.
    /// </summary>
    class CreateSinglePole

    {
        /// <summary>
        /// "F" selects the branch that adds a TERMNAME attribute and places the TYPE text on the
        /// left side; any other value skips TERMNAME and puts TYPE on the right.
        /// </summary>
        static string Direction = "F";
        static string PatchName;
        /// <summary>
        /// Written into every block's TERMHEIGHT attribute as text.
        /// </summary>
        static int Units = 1;
        /// <summary>
        /// The number drawn on the first connector; stacked connector i shows StartNumber + i.
        /// </summary>
        static int StartNumber = 1;
        static int Quantity;
        static string Type;
        /// <summary>
        /// Set from the drag result, then used as the anchor for the stacked references placed
        /// below the first.
        /// </summary>
        static Point3d Position;
        /// <summary>
        /// Written into each block's TERMWIDTH attribute via its default ToString.
        /// </summary>
        double RackInfo;
        string PatchDepth;
        /// <summary>
        /// Entry 0 labels the first block; each entry after it gets its own stacked block, so the
        /// count of entries is the count of connectors drawn.
        /// </summary>
        List<string> Types = new List<string>();
        string direction_A;
        string direction_B;
        /// <summary>
        /// Everything is drawn during construction. Types must hold at least one entry when the
        /// drag succeeds, because ElementAt(0) is read for the first TYPE attribute.
        /// </summary>
        public CreateSinglePole(string _NameOfPanel_TextBox, int _StartNumber_Term_TextBox, double _RackInfoTerm, string _DirectionTerm, int _UnitsTerm, string _TermDepth, List<string> _ListOfSelectedConns, string _Direction_A, string _Direction_B)
        {
            PatchName = _NameOfPanel_TextBox;
            StartNumber = _StartNumber_Term_TextBox;
            RackInfo = _RackInfoTerm;
            this.direction_A = _Direction_A;
            this.direction_B = _Direction_B;
            Direction = _DirectionTerm;
            Units = _UnitsTerm;
            this.PatchDepth = _TermDepth;
            this.Types = _ListOfSelectedConns;
            // Создает слои. Если слой уже создан, то пропускается.
            List<string> listLayers = new List<string>();
            // TermBorder, TermNumber, TermName and TermConn are the layer names assigned to lines,
            // numbers and attributes further down, so they are created before any entity refers to
            // them.
            listLayers.Add("TermName");
            listLayers.Add("TermNumber");
            listLayers.Add("TermConn");
            listLayers.Add("TermBorder");
            listLayers.Add("TermDirection");
            listLayers.Add("TermDepth");
           
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // With no active document the constructor returns after storing its fields, and
            // nothing is drawn.
            if (null == doc)
                return;
            Database db = doc.Database;
            Bricscad.EditorInput.Editor ed = doc.Editor;

            // Each layer gets its own document lock and transaction. A transaction is committed
            // only when it added a layer; otherwise it only read the table and is disposed
            // uncommitted.
            for (int i = 0; i < listLayers.Count(); i++)
            {
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        LayerTable acLyrTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        //--------------search  Layer

                        if (!acLyrTbl.Has(listLayers.ElementAt(i)))
                        {
                            LayerTableRecord acLyrTblRec = new LayerTableRecord();
                            acLyrTblRec.Name = listLayers.ElementAt(i);
                            // The layer table was opened ForRead for the Has check and must be
                            // upgraded before Add.
                            acLyrTbl.UpgradeOpen();
                            ObjectId acObjId = acLyrTbl.Add(acLyrTblRec);
                            tr.AddNewlyCreatedDBObject(acLyrTblRec, true);
                            tr.Commit();
                        }
                    }
                }
            }


            //------------Searhing Block      
            using (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Candidate names start at PatchName_1, and the loop below raises the numeric
                // suffix until it finds a free name.
                string BlockName = PatchName + "_1";
                // The connector geometry and the TYPE attribute offsets are worked out from half
                // of this, 7.
                double Width = 14;
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    string LastCreatedBlockGUID = "";

                    //Проверка на наличие блока с добавлением "_1" в конец   
                    do
                    {
                        // Each pass tests the candidate. If it is taken, the text after the last
                        // underscore is parsed and incremented. For example, with Rack_1 and
                        // Rack_2 present: Rack_1, then Rack_2, then Rack_3, which is free and ends
                        // the loop. Because LastIndexOf is used, underscores inside PatchName do
                        // not disturb the parsing.
                        SymbolUtilityServices.ValidateSymbolName(BlockName, false);
                        if (bt.Has(BlockName))
                        {
                            int separator = BlockName.LastIndexOf('_');
                            int parsed = Convert.ToInt32(BlockName.Substring(separator + 1));
                            parsed += 1;
                            BlockName = BlockName.Substring(0, separator) + "_" + parsed;
                            LastCreatedBlockGUID = BlockName;
                        }
                        else
                        {
                            LastCreatedBlockGUID = BlockName;
                        }
                    } while (bt.Has(BlockName));
                    //------------------Block params
                    var btr = new BlockTableRecord();
                    // LastCreatedBlockGUID always ends up holding the free name found by the loop.
                    btr.Name = LastCreatedBlockGUID;
                    // The block table was read ForRead, so it is upgraded before the new record is
                    // added.
                    bt.UpgradeOpen();
                    Bricscad.ApplicationServices.Application.UpdateScreen();
                    //-------------------Block add 
                    var btrid = bt.Add(btr);
                    // The new definition must be registered with the transaction; otherwise it is
                    // not committed with the rest.
                    trans.AddNewlyCreatedDBObject(btr, true);
                    //--------------------Block add

                    //---------------add entity
                    DBObjectCollection ents = new DBObjectCollection();
                    // The geometry is appended into ents in place; the returned collection is the
                    // same object, so the return value is not needed.
                    OneConnector(PatchName, Width, ents, Direction, direction_A, direction_B);
                    
                    foreach (Entity ent in ents)
                    {
                        btr.AppendEntity(ent);
                        // Set on the block definition on every pass. Setting it once would give
                        // the same result, and it lets references of the block be exploded.
                        btr.Explodable = true;
                        trans.AddNewlyCreatedDBObject(ent, true);
                    }
                    //-------------------------------         
                    MyBlockJig jig = new MyBlockJig();
                    // The drag happens inside the open transaction.
                    PromptResult pr = jig.DragMe(btr.ObjectId, out Point3d pt);
                    // Position is static, so the stacked connectors below read it.
                    Position = pt;
                    string description="";
                    string oldNamePatch="";
                    // findTermDescription opens its own transaction while this one is still open,
                    // and returns the FULL DESCRIPTION stored on an existing reference of the same
                    // panel name, or "" if there is none.
                    description = findTermDescription(PatchName, oldNamePatch);
                    string newDescription = "";
                    // Each selected type is followed by a comma. For example, ["SC","ST"] gives
                    // "SC,ST,".
                    for (int i = 0; i < this.Types.Count();i++ )
                    {
                        newDescription = newDescription + this.Types.ElementAt(i) + ",";
                    }
                    if (!description.Equals(""))
                    {
                        // An earlier description is placed in front. Stored descriptions keep
                        // their trailing comma, so "LC," plus "SC," gives "LC,SC,".
                        newDescription = description + newDescription;
                    }
                    if (pr.Status == PromptStatus.OK)
                    {
                        // Model space is opened for write because the new reference is appended to
                        // it.
                        BlockTableRecord acBlkTblRecSP = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        // The reference is placed at the point the drag returned, and uses the new
                        // definition id.
                        BlockReference br = new BlockReference(pt, btrid);
                        acBlkTblRecSP.AppendEntity(br);                            
                        br.BlockUnit = UnitsValue.Millimeters;
                        trans.AddNewlyCreatedDBObject(br, true);
                        //Text under Connector
                        if (Direction.Equals("F"))
                        {
                            AttributeDefinition attTerm = new AttributeDefinition();
                            AttributeAddRear AttTermName = new AttributeAddRear(attTerm, 1.8, "TERMNAME", PatchName, "TermName", new Point3d(-4.2, -2.8, 0), false, btr, trans, br);
                            AttributeDefinition attTermLocation = new AttributeDefinition();
                            AttributeAdd AttTermLocat = new AttributeAdd(attTermLocation, 1.8, "LOCATION", "", "TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);
                            AttributeDefinition attTypeLoc = new AttributeDefinition();
                            AttributeAddFront AttType = new AttributeAddFront(attTypeLoc, 1.5, "TYPE", this.Types.ElementAt(0), "TermConn", new Point3d(-Width / 2 - 1.7, -4, 0), false, btr, trans, br);
                        }
                        else
                        {
                            AttributeDefinition attTermLocation = new AttributeDefinition();
                            AttributeAdd AttTermLocat = new AttributeAdd(attTermLocation, 1.8, "LOCATION", "", "TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);
                            AttributeDefinition attTypeLoc = new AttributeDefinition();
                            AttributeAddRear AttType = new AttributeAddRear(attTypeLoc, 1.5, "TYPE", this.Types.ElementAt(0), "TermConn", new Point3d(Width / 2+ 0.2 - 0.8, -4, 0), false, btr, trans, br);
                        }


                        // The attributes from here on are added in both layouts and store the
                        // panel data: units, rack info, the combined description and the depth.
                        // All of them pass true where TERMNAME and TYPE pass false.
                        AttributeDefinition attTermHeightLoc = new AttributeDefinition();
                        AttributeAdd AttTermHeight = new AttributeAdd(attTermHeightLoc, 1.8, "TERMHEIGHT", Units.ToString(), "TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);
                        AttributeDefinition attTermWidthLoc = new AttributeDefinition();
                        AttributeAdd AttTermWidth = new AttributeAdd(attTermWidthLoc, 1.8, "TERMWIDTH", RackInfo.ToString(), "TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);
                        AttributeDefinition attTermDescriptionLoc = new AttributeDefinition();
                        AttributeAdd AttTermDescriptionn = new AttributeAdd(attTermDescriptionLoc, 1.8, "FULL DESCRIPTION", newDescription,"TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);

                        AttributeDefinition attTermDepth = new AttributeDefinition();
                        AttributeAdd AttTermDepth= new AttributeAdd(attTermDepth, 1.8, "TERMDEPTH", PatchDepth, "TermName", new Point3d(-1, -1.8, 0), true, btr, trans, br);
                    }

                    // A cancelled drag draws nothing: the transaction is dropped uncommitted.
                    if (pr.Status != PromptStatus.OK) return;
                    // Starts at 1 because Types[0] is already on the dragged block; each further
                    // type gets a new definition and reference.
                    for (int i = 1; i < Types.Count(); i++)
                    {
                        // The name search starts again from PatchName_1. The table now already
                        // holds the first block, so the search moves past it. For example, if the
                        // first block took Rack_3, i = 1 gets Rack_4.
                        string BlockNameLocal = PatchName + "_1";
                        // This re-reads the same block table inside the same transaction, so it
                        // includes the records added earlier in this loop.
                        BlockTable btLocal = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        string LastCreatedBlockGUIDLocal = "";

                        //Проверка на наличие блока с добавлением "_1" в конец   
                        do
                        {
                            SymbolUtilityServices.ValidateSymbolName(BlockName, false);
                            if (btLocal.Has(BlockNameLocal))
                            {
                                int separator = BlockNameLocal.LastIndexOf('_');
                                int parsed = Convert.ToInt32(BlockNameLocal.Substring(separator + 1));
                                parsed += 1;
                                BlockNameLocal = BlockNameLocal.Substring(0, separator) + "_" + parsed;
                                LastCreatedBlockGUIDLocal = BlockNameLocal;
                            }
                            else
                            {
                                LastCreatedBlockGUIDLocal = BlockNameLocal;
                            }
                        } while (btLocal.Has(BlockNameLocal));
                        //------------------Block params
                        var btrLocal = new BlockTableRecord();
                        btrLocal.Name = LastCreatedBlockGUIDLocal;
                        btLocal.UpgradeOpen();
                        Bricscad.ApplicationServices.Application.UpdateScreen();
                        //-------------------Block add 
                        var btridLocal = btLocal.Add(btrLocal);
                        trans.AddNewlyCreatedDBObject(btrLocal, true);
                        //--------------------Block add

                        //---------------add entity
                        DBObjectCollection entsLocal = new DBObjectCollection();
                        // position 0 keeps the outline at the block origin, since the vertical
                        // offset goes into the reference instead. k = i + StartNumber - 1, and
                        // MultipleConnector shows k + 1. For example, with StartNumber 5 and i =
                        // 1, k is 5 and the label is "6", following the "5" on the first block.
                        MultipleConnector(PatchName, Width, entsLocal, 0, i + StartNumber - 1, Direction, direction_A, direction_B);

                        foreach (Entity ent in entsLocal)
                        {
                            btrLocal.AppendEntity(ent);
                            btrLocal.Explodable = true;
                            trans.AddNewlyCreatedDBObject(ent, true);
                        }
                        //-------------------------------            


                        BlockTableRecord acBlkTblRecSM = (BlockTableRecord)trans.GetObject(btLocal[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        // Each stacked reference sits 4 units below the previous one. The outline
                        // is 3 units high (y from -0.5 to -3.5), which leaves a gap of 1 unit.
                        BlockReference brm = new BlockReference(new Point3d(Position.X, Position.Y - i * 4, 0), btridLocal);
                        acBlkTblRecSM.AppendEntity(brm);
                       
                        brm.BlockUnit = UnitsValue.Millimeters;
                        trans.AddNewlyCreatedDBObject(brm, true);
                        //Text under Connector

                        if (Direction.Equals("F"))
                        {
                            AttributeDefinition attTerm = new AttributeDefinition();
                            AttributeAddRear AttTermName = new AttributeAddRear(attTerm, 1.8, "TERMNAME", PatchName, "TermName", new Point3d(-4.2, -2.8, 0), false, btrLocal, trans, brm);
                            AttributeDefinition attTermLocation = new AttributeDefinition();
                            // The stacked blocks place LOCATION at (0, -2), while the first block
                            // uses (-1, -1.8).
                            AttributeAdd AttTermLocat = new AttributeAdd(attTermLocation, 1.8, "LOCATION", "", "TermName", new Point3d(0, -2, 0), true, btrLocal, trans, brm);
                            AttributeDefinition attTypeLoc = new AttributeDefinition();
                            AttributeAddFront AttType = new AttributeAddFront(attTypeLoc, 1.5, "TYPE", this.Types.ElementAt(i), "TermConn", new Point3d(-Width / 2 - 1.7, -4, 0), false, btrLocal, trans, brm);
                        }
                        else
                        {
                            AttributeDefinition attTermLocation = new AttributeDefinition();
                            AttributeAdd AttTermLocat = new AttributeAdd(attTermLocation, 1.8, "LOCATION", "", "TermName", new Point3d(0, -2, 0), true, btrLocal, trans, brm);
                            AttributeDefinition attTypeLoc = new AttributeDefinition();
                            AttributeAddRear AttType = new AttributeAddRear(attTypeLoc, 1.5, "TYPE", this.Types.ElementAt(i), "TermConn", new Point3d(Width / 2 + 0.2 - 0.8, -4, 0), false, btrLocal, trans, brm);
                        }
                        AttributeDefinition attTermHeightLoc = new AttributeDefinition();
                        AttributeAdd AttTermHeight = new AttributeAdd(attTermHeightLoc, 1.8, "TERMHEIGHT", Units.ToString(), "TermName", new Point3d(0, -2, 0), true, btrLocal, trans, brm);
                        AttributeDefinition attTermWidthLoc = new AttributeDefinition();
                        AttributeAdd AttTermWidth = new AttributeAdd(attTermWidthLoc, 1.8, "TERMWIDTH", RackInfo.ToString(), "TermName", new Point3d(0, -2, 0), true, btrLocal, trans, brm);
                        AttributeDefinition attTermDescriptionLoc = new AttributeDefinition();
                        // Every stacked block gets the same combined description as the first.
                        AttributeAdd AttTermDescriptionn = new AttributeAdd(attTermDescriptionLoc, 1.8, "FULL DESCRIPTION", newDescription, "TermName", new Point3d(-1, -1.8, 0), true, btrLocal, trans, brm);

                        AttributeDefinition attTermDepth = new AttributeDefinition();
                        AttributeAdd AttTermDepth = new AttributeAdd(attTermDepth, 1.8, "TERMDEPTH", PatchDepth, "TermName", new Point3d(-1, -1.8, 0), true, btrLocal, trans, brm);
                    }
                    // Runs in its own transaction while trans is still open. It writes
                    // newDescription into FULL DESCRIPTION on every reference whose TERMNAME
                    // equals PatchName, including panels of the same name drawn earlier.
                    ChangeTermDescription(PatchName, newDescription);
                    // One commit makes all new definitions, references and attributes persistent
                    // together.
                    trans.Commit();
                }
            }
        }
        

        //--------------------------------Create Connectors--------------------------------------------

        private DBObjectCollection OneConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, string Direction, string _A, string _B)
        {
            //--------Create block

            Point3d[] pts = new Point3d[] {
                  new Point3d(-RackWidth / 2-1, -0.5,0),
                   new Point3d(-RackWidth / 2 + 3-1, -0.5,0),
                    new Point3d(-RackWidth / 2 + 3-1, -3.5,0),
                    new Point3d(-RackWidth / 2-1, -3.5,0)};

            // The corners span x from -8 to -5 and y from -0.5 to -3.5 when RackWidth is 14, a
            // 3-by-3 square. j wraps to 0 on the last corner, so the four lines close the square.
            int n = pts.GetUpperBound(0);
            for (int i = 0; i <= n; i++)
            {
                var j = (i == n) ? 0 : i + 1;
                var line = new Line(pts[i], pts[j]);
                line.Layer = "TermBorder";
                ents.Add(line);
            }
            // Lead line from the middle of the square's left edge (y = -2), reaching 2 units
            // further left to x = -RackWidth/2 - 3.
            var leadLine = new Line(new Point3d(-RackWidth / 2-1, -2, 0),new Point3d(-RackWidth / 2 -3, -2, 0));

            leadLine.Layer = "TermBorder";
            ents.Add(leadLine);

            var text = new MText();
            text.Layer = "TermNumber";
            // The number comes from the static StartNumber, and its size and offset depend on its
            // digit count. Three or more digits use height 1.4 and the MText width code \W0.9 to
            // narrow the glyphs, for example "\W0.9;100". Two digits shift 0.5 left of the
            // one-digit position.
            if (StartNumber>99)
            {
                text.Location = new Point3d(-RackWidth / 2 + 0.1-1, -1, 0);
                text.TextHeight = 1.4;
                text.Contents = "\\W0.9;" + StartNumber;
            }
            else if (StartNumber > 9)
            {
                text.Location = new Point3d(-RackWidth / 2 + 0.5-1, -1, 0);
                text.TextHeight = 1.5;
                text.Contents = StartNumber + "";
            }
            else
            {
                text.Location = new Point3d(-RackWidth / 2 + 1-1, -1, 0);
                text.TextHeight = 1.5;
                text.Contents = StartNumber + "";
            }
            ents.Add(text);
            //-------------------------End create block               
            return ents;
        }

        /// <summary>
        /// Same square and lead line as OneConnector, moved down by position, but labelled with k +
        /// 1. The thresholds on k match labels of at most 9 and at most 99. For example, k = 9
        /// shows "10" using the two-digit branch.
        /// </summary>
        private DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction, string _A, string _B)
        {


            var pts = new Point3d[] {
                new Point3d(-RackWidth / 2 - 1, position - 0.5, 0),
                new Point3d(-RackWidth / 2 + 3 -1, position - 0.5, 0),
                new Point3d(-RackWidth / 2 + 3 - 1, position - 3.5, 0),
                new Point3d(-RackWidth / 2-1, position - 3.5, 0)};
            var n = pts.GetUpperBound(0);
            for (var i = 0; i <= n; i++)
            {
                var j = (i == n) ? 0 : i + 1;
                var line = new Line(pts[i], pts[j]);
                line.Layer = "TermBorder";
                ents.Add(line);
            }
            var leadLine = new Line(new Point3d(-RackWidth / 2 - 1, position-2, 0), new Point3d(-RackWidth / 2 - 3,position - 2, 0));
            leadLine.Layer = "TermBorder";
            ents.Add(leadLine);
            //Number of Connectors
            if (k < 9)
            {
                var text = new MText();
                text.Location = new Point3d(-RackWidth / 2 + 1 - 1, position - 1, 0);
                text.TextHeight = 1.5;
                text.Layer = "TermNumber";
                text.Contents = (k + 1) + "";
                ents.Add(text);
            }
            else if (k < 99)
            {
                var text = new MText();
                text.Location = new Point3d(-RackWidth / 2 + 0.5 - 1, position - 1, 0);
                text.TextHeight = 1.5;
                text.Layer = "TermNumber";
                text.Contents = (k + 1) + "";
                ents.Add(text);
            }
            else
            {
                var text = new MText();
                text.Location = new Point3d(-RackWidth / 2 + 0.1 - 1, position - 1, 0);
                text.TextHeight = 1.4;
                text.Layer = "TermNumber";
                text.Contents =  "\\W0.9;" + (k + 1);
                ents.Add(text);
            }
            return ents;
        }
        //----------------------------------------End Create Connectors----------------------------------------
        //---------------------------------------------------find Quantity
        private void findQuantity(string BlockName, double Quantity)
        {
            // Walks every block table record, including model space and block definitions, and
            // visits each block reference in it. Where a reference's TERMNAME text equals
            // BlockName, it hands that reference to setLocation with Quantity as text; for
            // example, 3 becomes "3".
            BlockReference brForLocation = null;
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;
            Database db = doc.Database;
            HostApplicationServices ha = HostApplicationServices.Current;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = trans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId entId in btr)
                    {
                        DBObject obj = trans.GetObject(entId, OpenMode.ForRead);
                        if (obj is BlockReference)
                        {
                            // A Teigha exception on one reference ends the attribute scan for that
                            // reference only, and the walk goes on.
                            try
                            {
                                BlockReference br = (BlockReference)obj;
                                ObjectId idBlkRef = br.ObjectId;
                                AttributeCollection attCol = br.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("TERMNAME"))
                                    {
                                        //--------equals name of block
                                        if (attRef.TextString.Equals(BlockName))
                                        {
                                            brForLocation = br;
                                            //--------------set Location
                                            setLocation(brForLocation, trans, Quantity + "");
                                        }
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {

                            }
                        }
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Opens each attribute of the reference for write and replaces the text of any attribute
        /// tagged QUANTITY. A reference with no such tag is left as it was.
        /// </summary>
        private void setLocation(BlockReference BRforLocation, Transaction trans, string Unit)
        {

            AttributeCollection attCol = BRforLocation.AttributeCollection;
            foreach (ObjectId attId in attCol)
            {
                AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForWrite);
                if (attRef.Tag.Equals("QUANTITY"))
                {
                    attRef.TextString = Unit;
                }
            }
        }


        //-------------------------------------------------Change description
        private void ChangeTermDescription(string BlockName, string UnitDescription)
        {
            // Uses the same scan as findQuantity, but passes each matching reference to
            // ChangeDescription. The changes last only because this transaction is committed
            // below.
            BlockReference brForLocation = null;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;
            Database db = doc.Database;
            HostApplicationServices ha = HostApplicationServices.Current;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = trans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId entId in btr)
                    {
                        DBObject obj = trans.GetObject(entId, OpenMode.ForRead);
                        if (obj is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)obj;
                                ObjectId idBlkRef = br.ObjectId;
                                AttributeCollection attCol = br.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("TERMNAME"))
                                    {
                                        //--------equals name of block
                                        if (attRef.TextString.Equals(BlockName))
                                        {
                                            brForLocation = br;
                                            ChangeDescription(brForLocation, trans, UnitDescription);
                                        }
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {

                            }
                        }
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// FULL DESCRIPTION is overwritten only when the new text is not empty and differs from the
        /// current text. An empty string leaves the existing description in place.
        /// </summary>
        private void ChangeDescription(BlockReference BRforLocation, Transaction trans, string Unit)
        {

            AttributeCollection attCol = BRforLocation.AttributeCollection;
            foreach (ObjectId attId in attCol)
            {
                AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForWrite);
                if (attRef.Tag.Equals("FULL DESCRIPTION"))
                {
                    if (!attRef.TextString.Equals(Unit) && !Unit.Equals(""))
                    {
                        attRef.TextString = Unit;
                    }
                }
            }
        }

        //--------------------find Old Description---------------
        private string findTermDescription(string BlockName, string UnitDescription)
        {
            // Each matching reference with a non-empty FULL DESCRIPTION overwrites this, so the
            // last one met in block table order is the one returned.
            string newDescription="";
            BlockReference brForLocation = null;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            HostApplicationServices ha = HostApplicationServices.Current;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId btrId in bt)
                {
                    BlockTableRecord btr = trans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId entId in btr)
                    {
                        DBObject obj = trans.GetObject(entId, OpenMode.ForRead);
                        if (obj is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)obj;
                                ObjectId idBlkRef = br.ObjectId;
                                AttributeCollection attCol = br.AttributeCollection;
                               
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("TERMNAME"))
                                    {
                                        //--------equals name of block
                                        if (attRef.TextString.Equals(BlockName))
                                        {
                                            brForLocation = br;
                                            // GetFullDescription is called twice here, once to test
                                            // and once to read, returning the same attribute
                                            // value.
                                            if (!GetFullDescription(brForLocation, trans, UnitDescription).Equals(""))
                                            {
                                                // A comma is added here and removed after the scan,
                                                // so the returned text equals the stored attribute
                                                // value. For example, a stored "SC," comes back as
                                                // "SC,".
                                                newDescription = GetFullDescription(brForLocation, trans, UnitDescription)+",";
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {

                            }
                        }
                    }
                }
                // Nothing was changed, so this commit only ends the transaction.
                trans.Commit();
            }
            // Guarded because Remove with index -1 would throw on an empty string.
            if(newDescription.Length >0)
            {
                newDescription = newDescription.Remove(newDescription.Length - 1);
            }
            return newDescription;
        }

        //--------------------find Old Description---------------
        private string GetFullDescription(BlockReference BRforLocation, Transaction trans, string Unit)
        {
            // Returns the text of the last attribute tagged FULL DESCRIPTION on the reference, or
            // "" if it has none.
            string fullDescription="";//Full Term description
            AttributeCollection attCol = BRforLocation.AttributeCollection;
            foreach (ObjectId attId in attCol)
            {
                AttributeReference attRef = (AttributeReference)trans.GetObject(attId, OpenMode.ForWrite);
                if (attRef.Tag.Equals("FULL DESCRIPTION"))
                {
                    fullDescription = attRef.TextString;
                }
            }
            return fullDescription;
        }
    }
}
