/*
 * Replaces selected block references that carry TERMNAME or PATCHNAME attributes with Flipped*
 * objects built from their data, then rewrites the related cable labels. The constructor is the
 * whole command. It prompts for block references and reads up to seven attributes per block into
 * tagInfo through GetTagData, which also counts matches in rvs. When the count is exactly 7, it
 * gathers the block definition's MText, sorts it by X, erases the reference and passes the data to
 * FlippedTerm, FlippedSinglePole or FlippedPatch. It then edits the pipe-separated from/to strings
 * in each related cable label's xdata. Blocks that match only six tags are selected and reported
 * at the end, and all edits share one transaction committed after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Text.RegularExpressions;
using Teigha.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;


namespace CreatePanel
{
    /// <summary>
    /// Runs entirely from its constructor. The three fields carry per-block state between the
    /// attribute loop and GetTagData; tagInfo is never cleared, so a row not matched in the current
    /// block keeps the previous block's values.
    /// </summary>
    class Flip_Panel
    {
        /// <summary>
        /// Attribute being examined in the loop. GetTagData reads its Tag and TextString, so it
        /// must be assigned before each GetTagData call.
        /// </summary>
        AttributeReference attRef_temp;
        /// <summary>
        /// Number of GetTagData calls for the current block. The flip paths run only at 7, and a
        /// count of 6 marks the block for the final report.
        /// </summary>
        int rvs = 0;
        /// <summary>
        /// Seven rows of tag name (column 0) and value (column 1): row 0 name, 1 TYPE, 2 width, 3
        /// height, 4 depth, 5 LOCATION, 6 FULL DESCRIPTION or QUANTITY. The whole table goes to the
        /// Flipped* constructors and to GetAllCableLabels.
        /// </summary>
        string[,] tagInfo = new string[7, 2];
        public Flip_Panel()
        {
            // Blocks that matched exactly six tags, gathered so they can become the editor
            // selection after the loop.
            List<ObjectId> selectedBlocks = new List<ObjectId>();
            string RV;
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) { return; }
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Restricts the pick to INSERT entities, so every selected id refers to a block
            // reference.
            TypedValue[] tvs = new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.Start, "INSERT"),
                            };
            SelectionFilter sf = new SelectionFilter(tvs);
            PromptSelectionResult acPSR = ed.GetSelection(sf);
            if (acPSR.Status == PromptStatus.OK)
            {
                SelectionSet selSet = acPSR.Value;
                ObjectIdCollection acObjIdColl = new ObjectIdCollection(selSet.GetObjectIds());
                DocumentLock docLock = doc.LockDocument();
                using (docLock)
                {
                    //Lock the Database     
                    using (Transaction trns = db.TransactionManager.StartTransaction())
                    {
                        // Each selected block is handled in turn inside the one transaction; the
                        // two attribute references are reset per block, but tagInfo is not.
                        foreach (ObjectId ent in acObjIdColl)
                        {
                            AttributeReference typeAttribRef = null;
                            AttributeReference locAttribRef = null;
                            // The INSERT filter means this cast yields a BlockReference, opened
                            // read-only until a flip path upgrades it.
                            BlockReference ent2 = trns.GetObject(ent, OpenMode.ForRead) as BlockReference;
                            AttributeCollection attributeCollection = ent2.AttributeCollection;
                            // Resetting the count per block stops a previous block's matches from
                            // reaching the thresholds below.
                            this.rvs = 0;
                            foreach (ObjectId attributeId in attributeCollection)
                            {
                                DBObject obj = trns.GetObject(attributeId, OpenMode.ForRead);
                                this.attRef_temp = obj as AttributeReference;
                                // Tag comparisons are exact and case-sensitive. Row 0 takes
                                // whichever of TERMNAME or PATCHNAME is present, and its tag name
                                // later decides the flip path.
                                if (this.attRef_temp.Tag.Equals("TERMNAME") || this.attRef_temp.Tag.Equals("PATCHNAME"))
                                {
                                    locAttribRef = this.attRef_temp;
                                    this.GetTagData(0, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("TYPE"))
                                {
                                    // TYPE's position is the X reference used below to decide
                                    // which side the block is on.
                                    typeAttribRef = this.attRef_temp;
                                    this.GetTagData(1, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("TERMWIDTH") || this.attRef_temp.Tag.Equals("PATCHWIDTH"))
                                {
                                    this.GetTagData(2, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("TERMHEIGHT") || this.attRef_temp.Tag.Equals("PATCHHEIGHT"))
                                {
                                    this.GetTagData(3, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("TERMDEPTH") || this.attRef_temp.Tag.Equals("PATCHDEPTH"))
                                {
                                    this.GetTagData(4, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("LOCATION"))
                                {
                                    this.GetTagData(5, 0);
                                }
                                // FULL DESCRIPTION and QUANTITY both fill row 6, so the one met
                                // later wins that row. Each also raises rvs, so a block carrying
                                // both counts one extra match.
                                if (this.attRef_temp.Tag.Equals("FULL DESCRIPTION"))
                                {
                                    this.GetTagData(6, 0);
                                }
                                if (this.attRef_temp.Tag.Equals("QUANTITY"))
                                {
                                    this.GetTagData(6, 0);
                                }
                            }
                            // Needs exactly seven matches and TERMNAME in row 0. For example,
                            // name, TYPE, width, height, depth, LOCATION and QUANTITY reach 7;
                            // adding FULL DESCRIPTION makes 8, and the block is left as it is.
                            if (this.rvs == 7 && locAttribRef != null && this.tagInfo[0, 0] == "TERMNAME")
                            {
                                // Reopens the reference for write so it can be erased below.
                                ent2.UpgradeOpen();
                                ObjectId btrId = ent2.BlockTableRecord;
                                // Opens the block definition, which is shared by every reference
                                // to this block, not just ent2.
                                BlockTableRecord btr = (BlockTableRecord)trns.GetObject(btrId, OpenMode.ForWrite);
                                List<MTextData> textList = new List<MTextData>();
                                int numberOfEntities = 0;
                                // numberOfEntities counts every entity in the definition, MText or
                                // not. The count later selects the constructor and decides whether
                                // cable labels are updated.
                                foreach (ObjectId id in btr)
                                {
                                    numberOfEntities++;
                                    // Checks the class name from the ObjectId before opening, so
                                    // only MText entities are opened.
                                    if (id.ObjectClass.Name != "AcDbMText")
                                        continue;
                                    MText mText = trns.GetObject(id, OpenMode.ForWrite) as MText;
                                    if (mText != null)
                                    {
                                        MTextData mTextData = this.GetMTextData(mText);
                                        textList.Add(mTextData);
                                    }
                                }
                                //left
                                if (locAttribRef.Position.X < typeAttribRef.Position.X)
                                {
                                    // The name attribute lies left of TYPE, so texts are ordered
                                    // by descending X: X values 10, 40, 25 become 40, 25, 10. RV
                                    // "F" is passed on to the constructor.
                                    textList = textList.OrderByDescending(x => x.X).ToList<MTextData>();
                                    RV = "F";
                                    // The insertion point is read before erasing and passed to the
                                    // constructor as the origin.
                                    Point3d origin = ent2.Position;
                                    ent2.Erase();
                                    // A definition with 20 or 22 entities goes to FlippedTerm;
                                    // every other count goes to FlippedSinglePole.
                                    if (numberOfEntities == 20 || numberOfEntities == 22)
                                    {
                                        DBObjectCollection dbObjCol = new DBObjectCollection();
                                        // Explode fills dbObjCol with the reference's component
                                        // entities without adding them to the database. Here they
                                        // serve only to find the top line's Y.
                                        ent2.Explode(dbObjCol);
                                        double topLinePoint = GetTopLineY(dbObjCol);
                                        // The instance is not kept, so whatever it does happens
                                        // during construction.
                                        FlippedTerm flippedTerm = new FlippedTerm(this.tagInfo, textList, origin, topLinePoint, RV);
                                    }
                                    else
                                    {
                                        DBObjectCollection dbObjCol = new DBObjectCollection();
                                        ent2.Explode(dbObjCol);
                                        double topLinePoint = GetTopLineY(dbObjCol);
                                        FlippedSinglePole flippedTerm = new FlippedSinglePole(this.tagInfo, textList, origin, topLinePoint, RV);
                                    }
                                }
                                //right
                                else
                                {
                                    // Otherwise texts are ordered by ascending X and RV is "R";
                                    // the rest mirrors the left branch.
                                    textList = textList.OrderBy(x => x.X).ToList<MTextData>();
                                    RV = "R";
                                    Point3d origin = ent2.Position;
                                    ent2.Erase();
                                    if (numberOfEntities == 20 || numberOfEntities == 22)
                                    {
                                        DBObjectCollection dbObjCol = new DBObjectCollection();
                                        ent2.Explode(dbObjCol);
                                        double topLinePoint = GetTopLineY(dbObjCol);
                                        FlippedTerm flippedTerm = new FlippedTerm(this.tagInfo, textList, origin, topLinePoint, RV);
                                    }
                                    else
                                    {
                                        DBObjectCollection dbObjCol = new DBObjectCollection();
                                        ent2.Explode(dbObjCol);
                                        double topLinePoint = GetTopLineY(dbObjCol);
                                        FlippedSinglePole flippedTerm = new FlippedSinglePole(this.tagInfo, textList, origin, topLinePoint, RV);
                                    }
                                }
                                // Zeroing rvs here also stops the PATCHNAME check and the six-tag
                                // report below from firing for this block.
                                this.rvs = 0;
                                // Cable labels are rewritten only when the definition has 20 or 22
                                // entities.
                                if (numberOfEntities == 20 || numberOfEntities == 22)
                                {
                                    // Receives the xdata application name, the tag table and the
                                    // sorted texts, and returns the MText labels whose xdata is
                                    // rewritten below.
                                    List<ObjectId> cableLabelIds = ChangeCableLabels.GetAllCableLabels("BELDAVIOMarkCablesReport", this.tagInfo, textList);
                                    foreach (ObjectId cableLabel in cableLabelIds)
                                    {
                                        // Each label is opened for write because its xdata is
                                        // replaced.
                                        MText cable = (MText)trns.GetObject(cableLabel, OpenMode.ForWrite);
                                        // Labels without xdata for this application are skipped.
                                        ResultBuffer rbb = cable.GetXDataForApplication("BELDAVIOMarkCablesReport");
                                        if (rbb != null)
                                        {
                                            // Extract the Xdata
                                            Regex regex = new Regex(@"([a-zA-z0-9., -/\\]+)?([|])?");   //<-for parsing string
                                            // The xdata is read by position: [0] application name,
                                            // [1] a value written back as a string, [2] the from
                                            // string and [3] the to string.
                                            TypedValue regAppNameTV = rbb.AsArray()[0];
                                            TypedValue appStr = rbb.AsArray()[1];
                                            string fromString = rbb.AsArray()[2].Value.ToString();
                                            MatchCollection fromStringMatches = regex.Matches(fromString);

                                            // Each from/to string must split on '|' into at least
                                            // six fields, or ElementAt throws
                                            // ArgumentOutOfRangeException. Fields 0, 1, 2, 4 and 5
                                            // are kept, and field 3 is rebuilt empty.
                                            string fN = fromString.Split('|').ElementAt(0);
                                            string fT = fromString.Split('|').ElementAt(1);
                                            string fL = fromString.Split('|').ElementAt(2);
                                            string fD = fromString.Split('|').ElementAt(4);
                                            string fH = fromString.Split('|').ElementAt(5);
                                            string toString = rbb.AsArray()[3].Value.ToString();
                                            MatchCollection toStringMatches = regex.Matches(toString);
                                            string fN1 = toString.Split('|').ElementAt(0);
                                            string fT1 = toString.Split('|').ElementAt(1);
                                            string fL1 = toString.Split('|').ElementAt(2);
                                            string fD1 = toString.Split('|').ElementAt(4);
                                            string fH1 = toString.Split('|').ElementAt(5);
                                            // Swaps the location field between the two ends of the
                                            // sorted text list, which needs at least four entries.
                                            // Example: texts X, 1, 2, Y with from string
                                            // A|B|X1|q|D|H; X+1 equals X1, so the result is
                                            // A|B|Y2||D|H. If neither pair matches, only field 3
                                            // is emptied.
                                            if (textList[0].Text + textList[1].Text == fL)
                                            {
                                                fromString = $"{fN}|{fT}|{textList[3].Text + textList[2].Text}||{fD}|{fH}";
                                            }
                                            else if (textList[3].Text + textList[2].Text == fL)
                                            {
                                                fromString = $"{fN}|{fT}|{textList[0].Text + textList[1].Text}||{fD}|{fH}";
                                            }
                                            else
                                                fromString = $"{fN}|{fT}|{fL}||{fD}|{fH}";
                                            // The to string gets the same swap, tested against its
                                            // own location field.
                                            if (textList[0].Text + textList[1].Text == fL1)
                                            {
                                                toString = $"{fN1}|{fT1}|{textList[3].Text + textList[2].Text}||{fD1}|{fH1}";
                                            }
                                            else if (textList[3].Text + textList[2].Text == fL1)
                                            {
                                                toString = $"{fN1}|{fT1}|{textList[0].Text + textList[1].Text}||{fD1}|{fH1}";
                                            }
                                            else
                                                toString = $"{fN1}|{fT1}|{fL1}||{fD1}|{fH1}";
                                            // Replaces the label's xdata with four values in the
                                            // order they were read, carrying the rebuilt from and
                                            // to strings.
                                            using (ResultBuffer rb = new ResultBuffer(
                                                 new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppNameTV.Value.ToString()),
                                                 new TypedValue((int)DxfCode.ExtendedDataAsciiString, appStr.Value.ToString()),
                                                 new TypedValue((int)DxfCode.ExtendedDataAsciiString, fromString),
                                                 new TypedValue((int)DxfCode.ExtendedDataAsciiString, toString)))
                                            {
                                                cable.XData = rb;
                                            }

                                        }
                                    }
                                }
                            }
                            // PATCHNAME path. It uses the same seven-match rule, but keeps no
                            // entity count, and every block goes to FlippedPatch.
                            if (rvs == 7 && locAttribRef != null && this.tagInfo[0, 0] == "PATCHNAME")
                            {
                                ent2.UpgradeOpen();
                                ObjectId btrId = ent2.BlockTableRecord;
                                BlockTableRecord btr = (BlockTableRecord)trns.GetObject(btrId, OpenMode.ForWrite);
                                List<MTextData> textList = new List<MTextData>();
                                foreach (ObjectId id in btr)
                                {
                                    if (id.ObjectClass.Name != "AcDbMText")
                                        continue;
                                    MText mText = trns.GetObject(id, OpenMode.ForWrite) as MText;
                                    if (mText != null)
                                    {
                                        MTextData mTextData = this.GetMTextData(mText);
                                        textList.Add(mTextData);
                                    }
                                }
                                //left
                                if (ent2.Position.X < typeAttribRef.Position.X)
                                {
                                    textList = textList.OrderByDescending(x => x.X).ToList<MTextData>();
                                    RV = "F";
                                    Point3d origin = ent2.Position;
                                    // Unlike the TERMNAME path, the reference is exploded before
                                    // it is erased.
                                    DBObjectCollection dbObjCol = new DBObjectCollection();
                                    ent2.Explode(dbObjCol);
                                    double topLinePoint = GetTopLineY(dbObjCol);
                                    ent2.Erase();
                                    FlippedPatch flippedTerm = new FlippedPatch(this.tagInfo, textList, origin, topLinePoint, RV);
                                }
                                else //right
                                {
                                    textList = textList.OrderBy(x => x.X).ToList<MTextData>();
                                    RV = "R";
                                    Point3d origin = ent2.Position;
                                    DBObjectCollection dbObjCol = new DBObjectCollection();
                                    ent2.Explode(dbObjCol);
                                    double topLinePoint = GetTopLineY(dbObjCol);
                                    ent2.Erase();
                                    FlippedPatch flippedTerm = new FlippedPatch(this.tagInfo, textList, origin, topLinePoint, RV);
                                }
                                this.rvs = 0;
                                // Cable labels are rewritten for every block on this path, with
                                // the same from/to location swap as above.
                                List<ObjectId> cableLabelIds = ChangeCableLabels.GetAllCableLabels("BELDAVIOMarkCablesReport", this.tagInfo, textList);
                                foreach (ObjectId cableLabel in cableLabelIds)
                                {
                                    MText cable = (MText)trns.GetObject(cableLabel, OpenMode.ForWrite);
                                    ResultBuffer rbb = cable.GetXDataForApplication("BELDAVIOMarkCablesReport");
                                    if (rbb != null)
                                    {
                                        // Extract the Xdata
                                        Regex regex = new Regex(@"([a-zA-z0-9., -/\\]+)?([|])?");   //<-for parsing string
                                        TypedValue regAppNameTV = rbb.AsArray()[0];
                                        TypedValue appStr = rbb.AsArray()[1];
                                        string fromString = rbb.AsArray()[2].Value.ToString();
                                        MatchCollection fromStringMatches = regex.Matches(fromString);

                                        string fN = fromString.Split('|').ElementAt(0);
                                        string fT = fromString.Split('|').ElementAt(1);
                                        string fL = fromString.Split('|').ElementAt(2);
                                        string fD = fromString.Split('|').ElementAt(4);
                                        string fH = fromString.Split('|').ElementAt(5);
                                        string toString = rbb.AsArray()[3].Value.ToString();
                                        MatchCollection toStringMatches = regex.Matches(toString);
                                        string fN1 = toString.Split('|').ElementAt(0);
                                        string fT1 = toString.Split('|').ElementAt(1);
                                        string fL1 = toString.Split('|').ElementAt(2);
                                        string fD1 = toString.Split('|').ElementAt(4);
                                        string fH1 = toString.Split('|').ElementAt(5);
                                        if (textList[0].Text + textList[1].Text == fL)
                                        {
                                            fromString = $"{fN}|{fT}|{textList[3].Text + textList[2].Text}||{fD}|{fH}";
                                        }
                                        else if (textList[3].Text + textList[2].Text == fL)
                                        {
                                            fromString = $"{fN}|{fT}|{textList[0].Text + textList[1].Text}||{fD}|{fH}";
                                        }
                                        else
                                            fromString = $"{fN}|{fT}|{fL}||{fD}|{fH}";
                                        if (textList[0].Text + textList[1].Text == fL1)
                                        {
                                            toString = $"{fN1}|{fT1}|{textList[3].Text + textList[2].Text}||{fD1}|{fH1}";
                                        }
                                        else if (textList[3].Text + textList[2].Text == fL1)
                                        {
                                            toString = $"{fN1}|{fT1}|{textList[0].Text + textList[1].Text}||{fD1}|{fH1}";
                                        }
                                        else
                                            toString = $"{fN1}|{fT1}|{fL1}||{fD1}|{fH1}";
                                        using (ResultBuffer rb = new ResultBuffer(
                                             new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppNameTV.Value.ToString()),
                                             new TypedValue((int)DxfCode.ExtendedDataAsciiString, appStr.Value.ToString()),
                                             new TypedValue((int)DxfCode.ExtendedDataAsciiString, fromString),
                                             new TypedValue((int)DxfCode.ExtendedDataAsciiString, toString)))
                                        {
                                            cable.XData = rb;
                                        }

                                    }
                                }
                            }
                            // Collects blocks with exactly six matches and a recognised name tag.
                            // Flipped blocks never get here, because their rvs was reset to 0.
                            if ((this.rvs == 6 && tagInfo[0, 0] == "TERMNAME") || (this.rvs == 6 && tagInfo[0, 0] == "PATCHNAME"))
                            {
                                selectedBlocks.Add(ent);
                            }
                        }
                        if (selectedBlocks.Count > 0)
                        {
                            // The collected blocks become the editor's pickfirst selection, so
                            // they are selected when the alert appears.
                            ed.SetImpliedSelection(selectedBlocks.ToArray());
                            selectedBlocks.Clear();
                            Bricscad.ApplicationServices.Application.ShowAlertDialog("Selected connectors were made with the old version");
                        }
                        // One commit after the loop keeps all erasures, definition opens and xdata
                        // edits together. If an exception leaves the using block first, the
                        // transaction is disposed uncommitted and nothing is kept.
                        trns.Commit();
                    }
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// Returns the largest StartPoint.Y among the Line entities in the exploded set, ignoring
        /// end points: lines starting at Y 0, 50 and 120 give 120. First throws
        /// InvalidOperationException when the set holds no Line.
        /// </summary>
        private static double GetTopLineY(DBObjectCollection dbObjCol)
        {
            List<Line> lines = new List<Line>();
            foreach (Entity entity in dbObjCol)
            {
                if (entity is Line)
                {
                    Line l = (Line)entity;
                    lines.Add(l);
                }
            }
            var temp = lines.OrderByDescending(x => x.StartPoint.Y).First();
            Point3d tempPoint = temp.StartPoint;
            double bottomY = tempPoint.Y;
            return bottomY;
        }

        public void _takeNeededXYZfromAttribute(AttributeReference attrib, double alignment_X, double position_X, double position_Y, AttributeReference attrib_this, bool rvs) //take attribute, to save needed values
        {
            alignment_X = attrib.AlignmentPoint.X;
            position_X = attrib.Position.X;
            position_Y = attrib.Position.Y;
            attrib_this = attrib;
            rvs = true;
        }

        /// <summary>
        /// Copies the text and location X and Y into a plain MTextData, so the list can be sorted
        /// by X and passed on.
        /// </summary>
        private MTextData GetMTextData(MText mText)
        {
            MTextData mTextData = new MTextData()
            {
                Text = mText.Text,
                X = mText.Location.X,
                Y = mText.Location.Y
            };
            return mTextData;
        }
        /// <summary>
        /// this function writes data to needed fields in tagInfo array
        /// </summary>
        /// <param name="i">filed1</param>
        /// <param name="j">field2</param>
        private void GetTagData(int i, int j)
        {
            // Column j gets the tag name and column j+1 the value, so j must be 0 for the 7x2
            // table. Each call raises rvs by one, even when it overwrites a row already filled.
            this.tagInfo[i, j] = this.attRef_temp.Tag.ToString();
            this.tagInfo[i, j + 1] = this.attRef_temp.TextString;
            this.rvs++;
        }
    }
}
