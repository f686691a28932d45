/*
 * Inserts a symbol block from an external drawing into the current drawing and tags it with
 * attributes. Each inserting SetBlock turns a ratio string such as "1:50" into a scale. It then
 * has InsertFile copy the named block definition under a fresh numbered name and build an
 * unattached reference at the origin. Next it places that reference by an interactive jig or at a
 * given point, appends it to the current space, and attaches SYSNAME, FULL MODEL, NOTE, LOCATION
 * and SCALE attributes through CreateAttributeReference. The third SetBlock overload only rescales
 * an existing reference. The static fields hold values from the most recent SetBlock call that
 * assigns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using raldadex.JIG;
using raldadex.Classes;
using Attribute = raldadex.CAD.Attribute;

namespace raldadex.CAD
{
    public static class ImportBlocks
    {
        // Variables
        static Database _db;
        static Document _doc;
        static string _sysname = "";
        /// <summary>
        /// Divisor for visible attribute height: a block 40 units tall gets text 40 / 20 = 2 units
        /// high.
        /// </summary>
        static double textHeightValue = 20;

        #region Public Methods
        /// <summary>
        /// Interactive placement: the user drags the new reference into position with JigBlockMove
        /// before it is added to the current space.
        /// </summary>
        public static PromptStatus SetBlock(Document doc, Database db, Editor ed, string filePath, string fileName, string scaleFactor, string fullModel, string sysname, string blockName, string note, string location)
        {
            // Setup
            _sysname = sysname;
            _db = db;
            _doc = doc;
            using (doc.LockDocument())
            {
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    List<Attribute> blockAttributeDefinitions = new List<Attribute>();
                    bool isDynamic = false;
                    double convertedScale = 1;
                    try
                    {
                        // Ratio "1:50" gives 1 / 50 = 0.02. A string with no colon, such as "50",
                        // or with a non-numeric part throws; the catch then falls back to scale 1
                        // and records "1:1", so the SCALE attribute matches.
                        convertedScale = Convert.ToDouble(scaleFactor.Split(':').ElementAt(0)) / Convert.ToDouble(scaleFactor.Split(':').ElementAt(1));
                    }
                    catch (Exception)
                    {
                        convertedScale = 1;
                        scaleFactor = "1:1";
                    }
                    // insert block
                    BlockReference br = InsertFile(filePath, fileName, db, trans, blockAttributeDefinitions, isDynamic, convertedScale, blockName);
                    // move block
                    JigBlockMove jigBlockMove = new JigBlockMove(br, false, 0);
                    PromptResult dragRes = ed.Drag(jigBlockMove);
                    // Only Cancel stops here, and the reference itself was never appended to the
                    // drawing. Any other drag status continues to placement.
                    if (dragRes.Status == PromptStatus.Cancel)
                    {
                        trans.Commit();
                        return PromptStatus.Cancel;
                    }
                    // add block to drawing
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite, true, true);
                    btr.AppendEntity(br);
                    string handle = br.Handle.Value.ToString();
                    trans.AddNewlyCreatedDBObject(br, true);

                    // add attributes
                    CreateAttributeReference(trans, br, db, "SYSNAME", sysname, 3, true);
                    CreateAttributeReference(trans, br, db, "FULL MODEL", fullModel, 2, true);
                    CreateAttributeReference(trans, br, db, "NOTE", note, 2, false);
                    CreateAttributeReference(trans, br, db, "LOCATION", location, 2, false);
                    CreateAttributeReference(trans, br, db, "SCALE", scaleFactor, 1, false);

                    trans.Commit();
                }
            }
            return PromptStatus.OK;
        }
        /// <summary>
        /// Same as the first overload but without a jig: the reference goes straight to the given
        /// point, and _doc is left as it was.
        /// </summary>
        public static PromptStatus SetBlock(Document doc, Database db, Editor ed, string filePath, string fileName, Point3d position, string scaleFactor, string fullModel, string sysname, string blockName, string note, string location)
        {
            // Setup
            _sysname = sysname;
            _db = db;
            using (doc.LockDocument())
            {
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    List<Attribute> blockAttributeDefinitions = new List<Attribute>();
                    bool isDynamic = false;
                    double convertedScale = 1;
                    try
                    {
                        convertedScale = Convert.ToDouble(scaleFactor.Split(':').ElementAt(0)) / Convert.ToDouble(scaleFactor.Split(':').ElementAt(1));
                    }
                    catch (Exception)
                    {
                        convertedScale = 1;
                        scaleFactor = "1:1";
                    }
                    // insert block
                    BlockReference br = InsertFile(filePath, fileName, db, trans, blockAttributeDefinitions, isDynamic, convertedScale, blockName);
                    // Setup Position
                    br.Position = position;
                    // add block to drawing
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite, true, true);
                    btr.AppendEntity(br);
                    string handle = br.Handle.Value.ToString();
                    trans.AddNewlyCreatedDBObject(br, true);

                    // add attributes
                    CreateAttributeReference(trans, br, db, "SYSNAME", sysname, 3, true);
                    CreateAttributeReference(trans, br, db, "FULL MODEL", fullModel, 2, true);
                    CreateAttributeReference(trans, br, db, "NOTE", note, 2, false);
                    CreateAttributeReference(trans, br, db, "LOCATION", location, 2, false);
                    CreateAttributeReference(trans, br, db, "SCALE", scaleFactor, 1, false);

                    trans.Commit();
                }
            }
            return PromptStatus.OK;
        }
        /// <summary>
        /// Rescales the existing reference behind symbol.ObjectId with the parsed ratio. Nothing is
        /// inserted, and the reference's attributes, including its SCALE text, are left unchanged.
        /// </summary>
        public static PromptStatus SetBlock(Document doc, Database db, Editor ed, Point3d position, string scaleFactor, Symbol symbol)
        {
            using (doc.LockDocument())
            {
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    List<Attribute> blockAttributeDefinitions = new List<Attribute>();
                    bool isDynamic = false;
                    double convertedScale = 1;
                    try
                    {
                        convertedScale = Convert.ToDouble(scaleFactor.Split(':').ElementAt(0)) / Convert.ToDouble(scaleFactor.Split(':').ElementAt(1));
                    }
                    catch (Exception)
                    {
                        convertedScale = 1;
                        scaleFactor = "1:1";
                    }
                    BlockReference br = (BlockReference)trans.GetObject(symbol.ObjectId, OpenMode.ForWrite);

                    Scale3d newscale = new Scale3d(convertedScale);
                    br.ScaleFactors = newscale;
                    trans.Commit();
                }
            }
            return PromptStatus.OK;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns a new reference that is not yet in any block table record; the caller must
        /// append it and add it to the transaction.
        /// </summary>
        private static BlockReference InsertFile(string filePath, string fileName, Database dwgdb, Transaction tr, List<Attribute> attributes, bool isDynamic, double scaleFactor, string blockName)
        {
            BlockReference br;
            using (Database sourceDb = new Database(false, true))
            {
                BlockTable bt = tr.GetObject(dwgdb.BlockTableId, OpenMode.ForWrite, false) as BlockTable;
                // Names follow "GALRIRIOSymbols_<fileName>_NNNN". If _0001 and _0002 already
                // exist, the loop settles on _0003. D4 keeps four digits up to 9999 and uses more
                // digits after that.
                string name = "GALRIRIOSymbols_" + fileName + "_0001";
                while (bt.Has(name))
                {
                    string[] nameTokens = name.Split('_');
                    int number = Convert.ToInt32(nameTokens[nameTokens.Length - 1], 10) + 1;
                    // Only the last token is renumbered and the rest are rejoined, so underscores
                    // inside fileName survive: "GALRIRIOSymbols_A_B_0001" becomes
                    // "GALRIRIOSymbols_A_B_0002".
                    name = String.Join("_", nameTokens.Take(nameTokens.Length - 1).ToArray()) + "_" + number.ToString("D4");
                }
                ObjectIdCollection blockIdCollection = new ObjectIdCollection();
                ObjectId btrId;
                if (!bt.Has(name))
                {
                    // The source drawing is read only once a free name has been found, and
                    // blockName is then looked up in its block table.
                    sourceDb.ReadDwgFile(filePath, System.IO.FileShare.Read, true, null);

                    using (Transaction tr2 = sourceDb.TransactionManager.StartTransaction())
                    {
                        BlockTable btable = tr2.GetObject(sourceDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        btrId = btable[blockName];
                        blockIdCollection.Add(btrId);
                        tr2.Commit();
                    }
                    IdMapping iMap = new IdMapping();
                    // Database.Insert copies the block named blockName from the source drawing
                    // into this one under the numbered name and returns the new definition's id.
                    // Passing true keeps the source database intact until the using block disposes
                    // it.
                    btrId = dwgdb.Insert(blockName, name, sourceDb, true);
                }
                else
                {
                    btrId = bt[name];
                }
                // The reference sits at the origin with the same scale on all three axes; SetBlock
                // moves it afterwards.
                br = new BlockReference(new Point3d(0, 0, 0), btrId);
                Scale3d newscale = new Scale3d(scaleFactor);
                br.ScaleFactors = newscale;
            }
            return br;
        }
        /// <summary>
        /// Adds a visible, middle-centred attribute definition of height 1 at the origin of btr and
        /// returns its id.
        /// </summary>
        private static ObjectId CreateAttributeDefinition(Transaction tr, BlockTableRecord btr, Database db, string tag, string text)
        {
            AttributeDefinition acAttDef = new AttributeDefinition();
            acAttDef.Position = new Point3d(0, 0, 0);
            acAttDef.Tag = tag;
            acAttDef.TextString = text;
            acAttDef.Height = 1.000;
            acAttDef.Visible = true;
            acAttDef.Justify = AttachmentPoint.MiddleCenter;
            btr.AppendEntity(acAttDef);
            tr.AddNewlyCreatedDBObject(acAttDef, true);
            return acAttDef.ObjectId;
        }
        /// <summary>
        /// Attaches one attribute directly to blockRef; no matching definition is added to the
        /// block.
        /// </summary>
        private static void CreateAttributeReference(Transaction tr, BlockReference blockRef, Database db, string tag, string text, int attributeNumber, bool visible)
        {
            BlockTableRecord attBtr = (BlockTableRecord)tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite);
            AttributeReference acAttRef = new AttributeReference();
            using (AttributeReference attRef0 = acAttRef)
            {
                attRef0.SetDatabaseDefaults(db);
                attRef0.Tag = tag;
                // Visible text is sized from the reference's current extents height divided by
                // textHeightValue; hidden text is fixed at 0.1.
                attRef0.Height = visible ? (blockRef.GeometricExtents.MaxPoint.Y - blockRef.GeometricExtents.MinPoint.Y) / textHeightValue : 0.1;
                attRef0.HorizontalMode = TextHorizontalMode.TextCenter;
                // The alignment point is attributeNumber text heights above the block origin in
                // block coordinates. It is then mapped through BlockTransform so it follows
                // position, scale and rotation; with height 2, row 3 lands at Y = 6 and row 2 at Y
                // = 4 before transforming.
                attRef0.AlignmentPoint = new Point3d(0, attRef0.Height * attributeNumber, 0).TransformBy(blockRef.BlockTransform);
                attRef0.TextString = text;
                attRef0.Invisible = !visible;
                blockRef.AttributeCollection.AppendAttribute(attRef0);
                tr.AddNewlyCreatedDBObject(attRef0, true);
            }
        }
        /// <summary>
        /// Walks every block reference in the current space whose definition name starts with
        /// "GALRIRIOSymbol" and targets the attributes whose tag matches exactly.
        /// </summary>
        private static void ChangeVisibilityAttributeReference(Transaction tr, Database db, string tag)
        {
            // Only direct children of the current space are examined, filtered by class name
            // before opening, so nested references are not reached.
            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
            foreach (ObjectId objId in btr)
            {
                if(objId.ObjectClass.Name == "AcDbBlockReference")
                {
                    BlockReference blockReference = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                    BlockTableRecord symBtr = (BlockTableRecord)tr.GetObject(blockReference.BlockTableRecord, OpenMode.ForWrite);
                    // The prefix "GALRIRIOSymbol" also matches the "GALRIRIOSymbols_" definitions
                    // that InsertFile creates.
                    if (symBtr.Name.StartsWith("GALRIRIOSymbol"))
                    {
                        AttributeCollection newAttColl = blockReference.AttributeCollection;
                        foreach (ObjectId attId in newAttColl)
                        {
                            AttributeReference att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                            if (att.Tag == tag)
                            {
                                att.Invisible = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// Tag, text, position and show flag of one attribute; SetBlock passes InsertFile an empty list
    /// of these.
    /// </summary>
    public class Attribute
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        public Point3d Position { get; set; }

        public bool Show { get; set; }
    }
}
