/*
 * Groups helpers used by the drawing commands. These cover a point-in-extents test built from
 * triangle areas, extents from two picked corners, and connector data read from a block reference
 * by its attribute tags and nearest texts. Other helpers add MText to model space, report which
 * generated names already exist as MText, and write or read cable xdata. The attribute, duplicate
 * and xdata helpers open their own transaction on the active document. AddMText and the xdata
 * remover work on a transaction and objects the caller has already opened.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenraRia.VM;

namespace ZenraRia
{
    public static class StaticGeometry
    {
        /// <summary>
        /// Tests whether a point lies in the rectangle spanned by the extents. It compares the
        /// rectangle's area with the summed areas of the four triangles the point forms with each
        /// side; the sums match inside or on the border and the triangle sum is larger outside.
        /// Example: extents (0,0)-(4,2) have area 8; point (1,1) gives 1+2+3+2 = 8 and is inside,
        /// while point (5,1) gives 5+2+1+2 = 10 and is outside.
        /// </summary>
        public static bool IsPointInsideExtends3d(Point3d locationPoint, Extents3d rack)
        {
            bool blPointIsInside = false;

            Point3d rectanglePoint0 = rack.MinPoint;
            // The corners run min, upper-left, max, lower-right, so consecutive pairs are the
            // sides; the two built corners take Z 0.
            Point3d rectanglePoint1 = new Point3d(rack.MinPoint.X, rack.MaxPoint.Y, 0);
            Point3d rectanglePoint2 = rack.MaxPoint;
            Point3d rectanglePoint3 = new Point3d(rack.MaxPoint.X, rack.MinPoint.Y, 0);

            double firstInsideTriangleArea = ReturnTriangleArea(rectanglePoint0, rectanglePoint1, locationPoint);
            double secondInsideTriangleArea = ReturnTriangleArea(rectanglePoint1, rectanglePoint2, locationPoint);
            double thirdInsideTriangleArea = ReturnTriangleArea(rectanglePoint2, rectanglePoint3, locationPoint);
            double fourthInsideTriangleArea = ReturnTriangleArea(rectanglePoint3, rectanglePoint0, locationPoint);

            // Rectangle area as the length of the left side times the length of the top side.
            double locationArea = Math.Sqrt(Math.Pow(rectanglePoint1.X - rectanglePoint0.X, 2) + Math.Pow(rectanglePoint1.Y - rectanglePoint0.Y, 2) + Math.Pow(rectanglePoint1.Z - rectanglePoint0.Z, 2))
    * Math.Sqrt(Math.Pow(rectanglePoint2.X - rectanglePoint1.X, 2) + Math.Pow(rectanglePoint2.Y - rectanglePoint1.Y, 2) + Math.Pow(rectanglePoint2.Z - rectanglePoint1.Z, 2));
            // Math.Round rounds the difference to a whole number, so any difference below 0.5
            // square units counts as equal.
            double delta = Math.Round(locationArea - (firstInsideTriangleArea + secondInsideTriangleArea + thirdInsideTriangleArea + fourthInsideTriangleArea));
            if (delta == 0)
                blPointIsInside = true;
            return blPointIsInside;
        }
        /// <summary>
        /// Uses Heron's formula: from side lengths a, b, c and half-perimeter s, the area is
        /// sqrt(s(s-a)(s-b)(s-c)).
        /// </summary>
        public static double ReturnTriangleArea(Point3d a, Point3d b, Point3d c)
        {
            //Get distance between points a and b
            double distAB = Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2) + Math.Pow(b.Z - a.Z, 2));
            //Get distance between points b and c
            double distBC = Math.Sqrt(Math.Pow(c.X - b.X, 2) + Math.Pow(c.Y - b.Y, 2) + Math.Pow(c.Z - b.Z, 2));
            //Get distance between points c and a
            double distCA = Math.Sqrt(Math.Pow(a.X - c.X, 2) + Math.Pow(a.Y - c.Y, 2) + Math.Pow(a.Z - c.Z, 2));
            // Calculate the semi-perimeter
            double s = (distAB + distBC + distCA) / 2;
            // Calculate the area
            double area = Math.Sqrt(s * (s - distAB) * (s - distBC) * (s - distCA));
            // Example: sides 3, 4, 5 give s 6 and sqrt(6*3*2*1) = 6. Points on one line such as
            // (0,0), (1,0), (2,0) give sides 1, 1, 2, s 2 and area 0.
            return area;
        }
        /// <summary>
        /// Method gets extents.
        /// </summary>
        /// <param name="firstPoint">
        /// First point.
        /// </param>
        /// <param name="secondPoint">
        /// Second point.
        /// </param>
        /// <returns>
        /// A Teigha.Extents3d.
        /// </returns>
        public static Extents3d GetExtents(Point3d firstPoint, Point3d secondPoint)
        {
            //lower-left & upper-right corner
            double x1, y1, x2, y2;

            //first compare the Xs
            if (firstPoint.X <= secondPoint.X)
            {
                // Each axis is sorted on its own, so the pick order does not matter: (5,1) and
                // (2,4) give min (2,1) and max (5,4). Both Z values are dropped and the extents
                // lie at Z 0.
                x1 = firstPoint.X;
                x2 = secondPoint.X;
            }
            else
            {
                x1 = secondPoint.X;
                x2 = firstPoint.X;
            }

            //after "sortin" X values, "sort" Y values
            if (firstPoint.Y <= secondPoint.Y)
            {
                y1 = firstPoint.Y;
                y2 = secondPoint.Y;
            }
            else
            {
                y1 = secondPoint.Y;
                y2 = firstPoint.Y;
            }

            //return new extents based on the sorted points
            return new Extents3d(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0));
        }
        /// <summary>
        /// Builds connector data for a point picked on a block reference. The block is exploded
        /// into a separate collection so its attribute definitions and MText can be measured. The
        /// block's attribute tags decide the branch, and named values come from its attribute
        /// references. When none of the three type tags is present, every property is left null.
        /// </summary>
        public static ConnectorInfo GetConnectorInfo(BlockReference br, Point3d circlePoint)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;

            Matrix3d ucs2wcs = acEd.CurrentUserCoordinateSystem;
            Matrix3d wcs2ucs = acEd.CurrentUserCoordinateSystem.Inverse();

            DBObjectCollection collection = new DBObjectCollection();
            // Explode fills the collection with new entities built from the block's contents and
            // leaves the block reference itself unchanged.
            br.Explode(collection);
            List<AttributeDefinition> dBTexts = new List<AttributeDefinition>();
            List<MText> mTexts = new List<MText>();
            // Each exploded entity goes into at most one list; other entity types are ignored.
            foreach (Entity item in collection)
            {
                if (item is AttributeDefinition)
                {
                    AttributeDefinition atr = (AttributeDefinition)item;
                    dBTexts.Add(atr);
                }
                if (item is MText)
                {
                    MText atr = (MText)item;
                    mTexts.Add(atr);
                }
            }
            ConnectorInfo connectorInfo = new ConnectorInfo();
            // An empty type string matches none of the branches below.
            string deviceType = CheckTypeOfBlockReference(br);
            if (deviceType == "Device")
            {
                // In the Device branch, the attribute definition nearest to circlePoint supplies
                // the connector text, measured in 3D after transforming its position by the
                // current UCS matrix. If the block has no attribute definitions, ElementAt(0)
                // throws ArgumentOutOfRangeException.
                dBTexts = dBTexts.OrderBy(x => circlePoint.DistanceTo(x.Position.TransformBy(ucs2wcs))).ToList();
                connectorInfo.Connector = dBTexts.ElementAt(0).TextString;
                // The reference point is one unit below the picked point, with Z set to 0.
                Point3d newPoint = new Point3d(circlePoint.X, circlePoint.Y - 1, 0);
                    
                // The description is the definition whose transformed Y is closest to that point,
                // ignoring X, so any text on that row can win, including the connector text.
                // Example: circlePoint Y 10 gives target Y 9; texts at Y 9.2 and 10 differ by 0.2
                // and 1, so the one at 9.2 is chosen.
                dBTexts = dBTexts.OrderBy(x => Math.Abs(newPoint.Y - x.Position.TransformBy(ucs2wcs).Y)).ToList();
                connectorInfo.Description = dBTexts.ElementAt(0).TextString;
                // These three values come from the block's attribute references, not from the
                // exploded definitions.
                connectorInfo.Sysname = GetAttributeReferenceValue(br, "SYSNAME");
                connectorInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                connectorInfo.Model = GetAttributeReferenceValue(br, "MODEL");

            }
            else if (deviceType == "PP") //Panel patchcord
            {
                // In the panel branch, MTexts are ordered by 3D distance from circlePoint and the
                // two nearest are joined without a separator. Fewer than two MTexts makes
                // ElementAt(1) throw.
                mTexts = mTexts.OrderBy(x => circlePoint.DistanceTo(x.Location.TransformBy(ucs2wcs))).ToList();
                connectorInfo.Connector = GetAttributeReferenceValue(br, "TYPE");
                connectorInfo.Description = mTexts.ElementAt(0).Contents + mTexts.ElementAt(1).Contents;
                connectorInfo.Sysname = GetAttributeReferenceValue(br, "PATCHNAME");
                connectorInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                // Model is a fixed label in this branch, not read from an attribute.
                connectorInfo.Model = "Panel";
            }
            else if (deviceType == "TP") //Termination plug
            {
                mTexts = mTexts.OrderBy(x => circlePoint.DistanceTo(x.Location.TransformBy(ucs2wcs))).ToList();
                connectorInfo.Connector = GetAttributeReferenceValue(br, "TYPE");
                // In the termination branch, a single MText is used alone, and with two or more
                // the two nearest are joined. With none, ElementAt(0) throws.
                if (mTexts.Count == 1)
                {
                    connectorInfo.Description = mTexts.ElementAt(0).Contents;
                }
                else
                {
                    connectorInfo.Description = mTexts.ElementAt(0).Contents + mTexts.ElementAt(1).Contents;
                }
                connectorInfo.Sysname = GetAttributeReferenceValue(br, "TERMNAME");
                connectorInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                connectorInfo.Model = "Panel";
            }
            return connectorInfo;
        }

        /// <summary>
        /// Returns the text of the first attribute reference whose tag equals the given tag exactly
        /// (case-sensitive), or an empty string when nothing matches or the block has no
        /// attributes. Each call opens its own read-only transaction, so GetConnectorInfo starts
        /// one per named field.
        /// </summary>
        private static string GetAttributeReferenceValue(BlockReference br, string tag)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            string attributeValue = "";

            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                AttributeCollection attCol = br.AttributeCollection;
                foreach (ObjectId attObjId in attCol)
                {
                    AttributeReference attRef = tr.GetObject(attObjId, OpenMode.ForRead) as AttributeReference;
                    if (attRef.Tag == tag)
                    {
                        attributeValue = attRef.TextString;
                        break;
                    }
                }
                tr.Commit();
            }
            return attributeValue;
        }
        /// <summary>
        /// Classifies the block by the first attribute reference, in collection order, whose tag is
        /// SYSNAME, PATCHNAME or TERMNAME, returning "Device", "PP" or "TP". The break means a
        /// block with several of these tags is classified by whichever comes first. An empty string
        /// means none was found.
        /// </summary>
        private static string CheckTypeOfBlockReference(BlockReference br)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            string attributeValue = "";

            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                AttributeCollection attCol = br.AttributeCollection;
                foreach (ObjectId attObjId in attCol)
                {
                    AttributeReference attRef = tr.GetObject(attObjId, OpenMode.ForRead) as AttributeReference;
                    if (attRef.Tag == "SYSNAME") //device type
                    {
                        attributeValue = "Device";
                        break;
                    }
                    if (attRef.Tag == "PATCHNAME") //panel patchcord
                    {
                        attributeValue = "PP";
                        break;
                    }
                    if (attRef.Tag == "TERMNAME") // termnation plug
                    {
                        attributeValue = "TP";
                        break;
                    }
                }
                tr.Commit();
            }
            return attributeValue;
        }

        /// <summary>
        /// Creates an MText at the given location with a fixed text height of 1.8 and appends it to
        /// the given record inside the caller's transaction. The caller must commit that
        /// transaction for the text to persist.
        /// </summary>
        public static ObjectId AddMText(Point3d location, string content, Transaction tr, BlockTableRecord ms)
        {
            using (MText acMText = new MText())
            {
                acMText.Location = location;
                acMText.Contents = content;
                acMText.TextHeight = 1.8;
                // The record is raised to write only for the append and lowered again, so the
                // caller can pass it opened for read.
                ms.UpgradeOpen();
                ms.AppendEntity(acMText);
                ms.DowngradeOpen();
                // Registering the new object with the transaction makes it commit or roll back
                // together with the caller's other changes.
                tr.AddNewlyCreatedDBObject(acMText, true);
                return acMText.ObjectId;
            }
        }
        /// <summary>
        /// Reports which generated names already exist as MText in model space. Each name is
        /// firstPart, a number counting up from startNumber, and suffix, with counter names in all.
        /// The result lists each existing name once, separated by commas with a leading space, or
        /// is an empty string when none exist.
        /// </summary>
        public static string GetDuplicates(string firstPart, double startNumber, string suffix, int counter)
        {

            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            string message = " ";
            List<string> allStrings = new List<string>();
            List<string> duplicates = new List<string>();

            for (int i = 0; i < counter; i++)
            {
                // Values up to 9 get a leading zero and larger ones are written as is. Example:
                // firstPart C, startNumber 8, suffix A and counter 3 yield C08A, C09A, C10A; a
                // counter of 0 or less builds no names.
                string num = startNumber + i > 9 ? string.Format("{0}", (startNumber + i).ToString()) : string.Format("{0}{1}", "0", (startNumber + i).ToString());
                allStrings.Add(string.Format("{0}{1}{2}", firstPart, num, suffix));
            }

            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                foreach (ObjectId item in ms)
                {
                    // MText is recognised by its runtime class name before opening, so other
                    // entities are never opened. Matches compare the whole raw Contents string
                    // exactly, so inline formatting codes prevent a match.
                    if (item.ObjectClass.Name == "AcDbMText")
                    {
                        MText acMText = (MText)tr.GetObject(item, OpenMode.ForRead);
                        if (allStrings.Contains(acMText.Contents))
                        {
                            duplicates.Add(acMText.Contents);
                        }
                    }
                }
                tr.Commit();
            }
            // Several texts carrying the same name are reported once.
            duplicates = duplicates.Distinct().ToList();
            foreach (string item in duplicates)
            {
                message += item + ",";
            }
            // Removing the last character drops the trailing comma, or the lone initial space when
            // nothing was found. Found C08A and C10A give " C08A,C10A", while none found gives an
            // empty string.
            message = message.Remove(message.Length - 1);
            return message;
        }
    }
    /// <summary>
    /// Holds the five connector fields that GetConnectorInfo fills; all stay null when the block
    /// type is not recognised.
    /// </summary>
    public class ConnectorInfo
    {
        public string Sysname { get; set; }
        public string Location { get; set; }
        public string Connector { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }
    }

    /// <summary>
    /// Reads and writes cable xdata on drawing entities.
    /// </summary>
    public class xDataClass
    {
        /// <summary>
        /// Xdata is written under two application names: the three value form under
        /// BELDAVIOMarkCablesReport and the single value form under BELDAVIOAdvancedCabling.
        /// </summary>
        List<String> AllXData = new List<string>();

        /// <summary>
        /// Attaches number, input and output data to the entity.
        /// </summary>
        /// <description>
        /// Attaches number, input and output data to the entity.
        /// </description>
        /// <param name="number"> String.</param>
        public void AttachXDataToSelectionSetObjects(String number, String dataIN, String dataOUT, ObjectId obj)
        {
            //BricsCAD
            Database activeDWG = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            if (acDoc == null)
                return; // Gone...

            // An application name must be in the RegAppTable before xdata can use it, so it is
            // added inside the same transaction when missing.
            String regAppName = "BELDAVIOMarkCablesReport";
            String dataInNumber = number;
            String dataInName = dataIN;
            String dataOutName = dataOUT;

            // Start a transaction
            using (Transaction tr = activeDWG.TransactionManager.StartTransaction())
            {
                // The table is opened for read and raised to write only when a record has to be
                // added.
                RegAppTable rat = (RegAppTable)tr.GetObject(activeDWG.RegAppTableId, OpenMode.ForRead);

                if (!rat.Has(regAppName))
                {
                    using (RegAppTableRecord ratr = new RegAppTableRecord())
                    {
                        ratr.Name = regAppName;
                        rat.UpgradeOpen();
                        rat.Add(ratr);
                        // The new record is registered with the transaction so it is committed
                        // together with the xdata.
                        tr.AddNewlyCreatedDBObject(ratr, true);
                    }
                }
                using (ResultBuffer rb = new ResultBuffer())
                {
                    // Layout: index 0 is the application name, followed by number, input and
                    // output as ASCII strings; getAllXdata reads indices 1 to 3 in this order.
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppName));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, dataInNumber));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, dataInName));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, dataOutName));

                    Entity entity = (Entity)tr.GetObject(obj, OpenMode.ForWrite);
                    // The cast fails if obj does not refer to an entity.
                    entity.XData = rb;
                }

                // Commit Transaction
                tr.Commit();
            }
        }
        /// <summary>
        /// Follows the same registration and write steps as the three-value overload, but uses the
        /// second application name and stores only the number after it.
        /// </summary>
        public void AttachXDataToSelectionSetObjects(String number, ObjectId obj)
        {
            //BricsCAD
            Database activeDWG = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            if (acDoc == null)
                return; // Gone...

            String regAppName = "BELDAVIOAdvancedCabling";
            String dataInNumber = number;

            // Start a transaction
            using (Transaction tr = activeDWG.TransactionManager.StartTransaction())
            {
                RegAppTable rat = (RegAppTable)tr.GetObject(activeDWG.RegAppTableId, OpenMode.ForRead);

                if (!rat.Has(regAppName))
                {
                    using (RegAppTableRecord ratr = new RegAppTableRecord())
                    {
                        ratr.Name = regAppName;
                        rat.UpgradeOpen();
                        rat.Add(ratr);
                        tr.AddNewlyCreatedDBObject(ratr, true);
                    }
                }
                using (ResultBuffer rb = new ResultBuffer())
                {
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppName));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, dataInNumber));

                    Entity entity = (Entity)tr.GetObject(obj, OpenMode.ForWrite);
                    entity.XData = rb;
                }

                // Commit Transaction
                tr.Commit();
            }
        }

        /// <summary>
        /// Removes xdata from the entity, keeping only the application names.
        /// </summary>
        /// <description> Removes xdata from the entity, keeping only the application names.</description>
        /// <param name="ent"> Entity object.</param>
        private void removeXdata(Entity ent)
        {
            if (ent == null)
                throw new ArgumentNullException("dbObj"); // Obviously a coding error

            Transaction t = ent.Database.TransactionManager.TopTransaction;
            ResultBuffer rb = ent.XData;

            if (rb != null)
            {
                foreach (TypedValue tv in rb)
                {
                    // Each application-name entry found replaces the entity's xdata with a buffer
                    // holding only that name. The entity has to be open for write for the
                    // assignment.
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                        ent.XData = new ResultBuffer(new TypedValue[] { tv });
                }
            }
        }
        /// <summary>
        /// Collects the cable report xdata of all MText entities in model space.
        /// </summary>
        /// <description>
        /// Collects the cable report xdata of all MText entities in model space.
        /// </description>
        private List<string> getAllXdata()
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            HostApplicationServices hs = Teigha.DatabaseServices.HostApplicationServices.Current;
            // Each result row has the form number|input|output, one row per distinct number.
            List<string> xdataList = new List<string>();

            List<String> XdataList = new List<string>();
            XdataList.Clear();
            String regAppName = "BELDAVIOMarkCablesReport";
            List<String> duplicates = new List<string>();
            // Start a transaction
            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId objId in ms)
                {
                    string dxfName = "";

                    Entity entity = (Entity)tr.GetObject(objId, OpenMode.ForRead);

                    if (entity is MText)
                    {
                        ResultBuffer rb;
                        // Only MText carrying xdata under the three-value application name is
                        // read; entities without it return null here and are skipped.
                        if ((rb = entity.GetXDataForApplication(regAppName)) != null)
                        {
                            string output = "";
                            bool emptyElem = false;
                            // Index 0 holds the application name and is skipped; indices 1 to 3
                            // are number, input and output as written by the three-value
                            // AttachXDataToSelectionSetObjects.
                            for (int i = 0; i < rb.AsArray().Length; i++)
                            {
                                if (i != 0)
                                {
                                    if (i == 1)
                                    {
                                    
                                        // The number acts as a key across all MText in model
                                        // space. The first entity with a given number produces a
                                        // row; later ones set emptyElem and stop before indices 2
                                        // and 3. Example: two texts both numbered 5 yield one row
                                        // such as 5|A|B.
                                        if (duplicates.Contains((string)rb.AsArray()[1].Value))
                                        {
                                    
                                            emptyElem = true;
                                            break;
                                        }
                                        else
                                        {
                                            duplicates.Add((string)rb.AsArray()[1].Value);
                                        }
                                        output += (string)rb.AsArray()[1].Value + "|";
                                    }
                                    if (i == 2)
                                    {
                                        if (emptyElem)
                                            break;
                                        output += (string)rb.AsArray()[2].Value + "|";
                                    }

                                    // A row is added only when index 3 is reached, so a buffer
                                    // with fewer than four values adds nothing, though its number
                                    // is still recorded as seen.
                                    if (i == 3)
                                    {
                                        if (emptyElem)
                                            break;
                                        output += (string)rb.AsArray()[3].Value;
                                        xdataList.Add(output);
                                        output = "";
                                    }

                                }

                            }
                        }
                        dxfName = "";
                    }
                }
                duplicates.Clear();
            }
            return xdataList;
        }



    }
}
