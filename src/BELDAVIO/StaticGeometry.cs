/*
 * Reads and builds drawing data for BricsCAD block references through the Teigha database API.
 * Geometry helpers test whether a point lies in a rectangle and build normalised rectangles from
 * two corners. The connector and device readers classify a block by its attribute tags, then fill
 * a ConnectorInfo from nearby texts in the exploded block and from attribute values. Each database
 * reader opens the active document and runs its own short read transaction. AddMText and
 * AttributeAdd instead write into a caller-supplied transaction, and GetDuplicates scans model
 * space for MText that collides with a generated name sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Bricscad.Windows;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using TeighaGeometry = Teigha.Geometry;
using TeighaDataBaseService = Teigha.DatabaseServices;

namespace BELDAVIO
{
    /// <summary>
    /// Stateless helpers. Every member reads the active document on each call, so they must run
    /// while a document is open.
    /// </summary>
    public static class StaticGeometry
    {

        /// <summary>
        /// Tests the point against the rectangle's four corners. It takes p1 = min, p2 = (minX,
        /// maxY), p3 = max and p4 = (maxX, minY), and sums the areas of the four triangles formed
        /// by the point and each side. That sum equals the rectangle's area only when the point is
        /// inside or on the border; outside, it is larger. Example: for the rectangle 0..10 × 0..10
        /// and the point (5,5), four triangles of 25 sum to 100, which matches. For the point
        /// (15,5), the sum is 150, so the test is false.
        /// </summary>
        public static bool IsPointInsideExtends3d(TeighaGeometry.Point3d locationPoint, TeighaDataBaseService.Extents3d rack)
        {
            bool returnValue = false;
            TeighaGeometry.Point3d p1 = rack.MinPoint,
                p2 = new TeighaGeometry.Point3d(rack.MinPoint.X, rack.MaxPoint.Y, 0),
                p3 = rack.MaxPoint,
                p4 = new TeighaGeometry.Point3d(rack.MaxPoint.X, rack.MinPoint.Y, 0);
            double p12p2p = ReturnTriangleArea(p1, p2, locationPoint),
                p22p3p = ReturnTriangleArea(p2, p3, locationPoint),
                p32p4p = ReturnTriangleArea(p3, p4, locationPoint),
                p42p1p = ReturnTriangleArea(p4, p1, locationPoint);
            // Side lengths |p1p2| × |p2p3| give the area. Z is included, and p2 has Z = 0 while p3
            // keeps MaxPoint's Z, so a rectangle with non-zero Z extents changes this value.
            double rectangleArea = Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2) + Math.Pow(p2.Z - p1.Z, 2)) * Math.Sqrt(Math.Pow(p3.X - p2.X, 2) + Math.Pow(p3.Y - p2.Y, 2) + Math.Pow(p3.Z - p2.Z, 2));
            // Rounding to the nearest whole unit gives a tolerance: differences smaller than 0.5
            // drawing units count as inside.
            double haveToEqualZero = Math.Round(rectangleArea - (p12p2p + p22p3p + p32p4p + p42p1p));
            if (haveToEqualZero == 0) returnValue = true;
            return returnValue;
        }

        /// <summary>
        /// Heron's formula: p is the half perimeter, and the area is sqrt(p(p−a)(p−b)(p−c)).
        /// Example: for sides 3, 4 and 5, p = 6 and the area is sqrt(6·3·2·1) = 6. Collinear points
        /// give 0.
        /// </summary>
        public static double ReturnTriangleArea(TeighaGeometry.Point3d A, TeighaGeometry.Point3d B, TeighaGeometry.Point3d C)
        {
            double AB = Math.Sqrt(Math.Pow(B.X - A.X, 2) + Math.Pow(B.Y - A.Y, 2) + Math.Pow(B.Z - A.Z, 2));
            double BC = Math.Sqrt(Math.Pow(C.X - B.X, 2) + Math.Pow(C.Y - B.Y, 2) + Math.Pow(C.Z - B.Z, 2));
            double CA = Math.Sqrt(Math.Pow(A.X - C.X, 2) + Math.Pow(A.Y - C.Y, 2) + Math.Pow(A.Z - C.Z, 2));
            double p = (AB + BC + CA) / 2;
            double S = Math.Sqrt(p * (p - AB) * (p - BC) * (p - CA));
            return S;
        }

        /// <summary>
        /// Sorts the two corners per axis so that MinPoint holds the smaller X and Y and MaxPoint
        /// the larger, both with Z forced to 0. Example: (5,1) and (2,4) give min (2,1) and max
        /// (5,4). This is the form IsPointInsideExtends3d expects.
        /// </summary>
        public static TeighaDataBaseService.Extents3d GetExtents(TeighaGeometry.Point3d firstPoint, TeighaGeometry.Point3d secondPoint)
        {
            double p1x, p1y, p2x, p2y;
            if (firstPoint.X <= secondPoint.X)
            {
                p1x = firstPoint.X;
                p2x = secondPoint.X;
            }
            else
            {
                p1x = secondPoint.X;
                p2x = firstPoint.X;
            }
            if (firstPoint.Y <= secondPoint.Y)
            {
                p1y = firstPoint.Y;
                p2y = secondPoint.Y;
            }
            else
            {
                p1y = secondPoint.Y;
                p2y = firstPoint.Y;
            }
            TeighaDataBaseService.Extents3d rack = new TeighaDataBaseService.Extents3d(new TeighaGeometry.Point3d(p1x, p1y, 0), new TeighaGeometry.Point3d(p2x, p2y, 0));
            return rack;
        }

        /// <summary>
        /// Builds a ConnectorInfo for the connector nearest circlePoint on the given block.
        /// Exploding copies the block's contents into a collection without changing the block, so
        /// AttributeDefinition and MText entities can be searched by position. The block kind comes
        /// from CheckTypeOfBlockReference. For any other kind, the result keeps all properties
        /// null.
        /// </summary>
        public static ConnectorInfo GetConnectorInfo(TeighaDataBaseService.BlockReference br,TeighaGeometry.Point3d circlePoint)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            // Exploded entity positions are transformed with this matrix before they are measured
            // against circlePoint.
            TeighaGeometry.Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem;
            TeighaGeometry.Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem.Inverse();

            TeighaDataBaseService.DBObjectCollection collection = new TeighaDataBaseService.DBObjectCollection();
            br.Explode(collection);

            List<TeighaDataBaseService.AttributeDefinition> textes = new List<TeighaDataBaseService.AttributeDefinition>();
            List<TeighaDataBaseService.MText> mText = new List<TeighaDataBaseService.MText>();
            foreach (TeighaDataBaseService.Entity entity in collection)
            {
                // AttributeDefinition derives from DBText, which is why the sorts below can cast
                // to DBText to read Position and TextString.
                if (entity is TeighaDataBaseService.AttributeDefinition)
                {
                    TeighaDataBaseService.AttributeDefinition entityText = (TeighaDataBaseService.AttributeDefinition)entity;
                    textes.Add(entityText);
                }
                if (entity is TeighaDataBaseService.MText)
                {
                    TeighaDataBaseService.MText entityText = (TeighaDataBaseService.MText)entity;
                    mText.Add(entityText);
                }
            }
            ConnectorInfo sr = new ConnectorInfo();
            string typeBr = CheckTypeOfBlockReference(br);
            // For "Device" blocks, the connector label is the attribute-definition text whose
            // position is nearest circlePoint. The list must hold at least one entry, or
            // ElementAt(0) throws.
            if (typeBr == "Device")
            {
                //Connector
                textes = textes.OrderBy(x => (circlePoint).DistanceTo(((TeighaDataBaseService.DBText)x).Position.TransformBy(ucs2wcs))).ToList();
                sr.Connector = ((TeighaDataBaseService.DBText)textes.ElementAt(0)).TextString;

                //Description
                TeighaGeometry.Point3d newPoint = new TeighaGeometry.Point3d(circlePoint.X, circlePoint.Y - 1, 0);
                // The description is the text whose Y is closest to one unit below circlePoint,
                // measured on Y alone. This re-sort also decides which text supplies Layer below.
                textes = textes.OrderBy(x => Math.Abs(newPoint.Y - ((TeighaDataBaseService.DBText)x).Position.TransformBy(ucs2wcs).Y)).ToList();
                sr.Description = ((TeighaDataBaseService.DBText)textes.ElementAt(0)).TextString;
                //SYSNAME
                sr.Sysname = StaticGeometry.GetAttributeReferenceValue(br,"SYSNAME");
                //LOCATION
                sr.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                //MODEL
                sr.FullModel = StaticGeometry.GetAttributeReferenceValue(br, "MODEL");
                //POWER
                sr.Power = StaticGeometry.GetAttributeReferenceValue(br, "POWER");
                //IP
                sr.IP = StaticGeometry.GetAttributeReferenceValue(br, "IP");
                //QUANTITY
                sr.Quantity = "1";
                //LAYER
                sr.Layer = textes.ElementAt(0).Layer.Split('_').ElementAt(0);
                //MANUFACTURER & MODEL
                sr.Manufacturer = sr.FullModel.Split(' ').ElementAt(0);
                // MODEL is split on spaces. The first word becomes Manufacturer and the rest is
                // rejoined with single spaces into Model. Example: "ABC X 100" gives Manufacturer
                // "ABC" and Model "X 100". A one-word MODEL leaves Model null.
                for (int i = 1; i < sr.FullModel.Split(' ').Count(); i++)
                {
                    sr.Model += sr.FullModel.Split(' ').ElementAt(i) + " ";
                }
                // Drops the trailing space that the loop leaves after the last word.
                if (!string.IsNullOrEmpty(sr.Model))
                    sr.Model = sr.Model.Substring(0, sr.Model.Length - 1);
                //HARD OPTIONS
                sr.HardOptions = StaticGeometry.GetAttributeReferenceValue(br, true);
                //SOFTWARE OPTIONS
                sr.SoftOptions = StaticGeometry.GetAttributeReferenceValue(br, false);
            }
            // For "PP" blocks, Connector comes from the TYPE attribute. Description joins the
            // contents of the two MText entities nearest circlePoint, so the block needs at least
            // two MText entities.
            if (typeBr == "PP")
            {
                mText = mText.OrderBy(x => (circlePoint).DistanceTo(((TeighaDataBaseService.MText)x).Location.TransformBy(ucs2wcs))).ToList();
                sr.Connector = GetAttributeReferenceValue(br, "TYPE");
                sr.Description = ((TeighaDataBaseService.MText)mText.ElementAt(0)).Contents + ((TeighaDataBaseService.MText)mText.ElementAt(1)).Contents;
                sr.Sysname = GetAttributeReferenceValue(br, "PATCHNAME");
                sr.Location = GetAttributeReferenceValue(br, "LOCATION");
                sr.Model = "Panel";
            }
            // Same as the "PP" branch, except that Sysname comes from TERMNAME.
            if (typeBr == "TP")
            {
                mText = mText.OrderBy(x => (circlePoint).DistanceTo(((TeighaDataBaseService.MText)x).Location.TransformBy(ucs2wcs))).ToList();
                sr.Connector = GetAttributeReferenceValue(br, "TYPE");
                sr.Description = ((TeighaDataBaseService.MText)mText.ElementAt(0)).Contents + ((TeighaDataBaseService.MText)mText.ElementAt(1)).Contents;
                sr.Sysname = GetAttributeReferenceValue(br, "TERMNAME");
                sr.Location = GetAttributeReferenceValue(br, "LOCATION");
                sr.Model = "Panel";
            }
            return sr;
        }

        /// <summary>
        /// Device-level variant of GetConnectorInfo. It fills only the attribute-based fields and
        /// has no position input, so Connector and Description stay null. Layer comes from
        /// whichever attribute definition explodes first, and at least one must exist. Non-"Device"
        /// blocks return an empty ConnectorInfo.
        /// </summary>
        public static ConnectorInfo GetDeviceInfo(TeighaDataBaseService.BlockReference br)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            TeighaGeometry.Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem;
            TeighaGeometry.Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem.Inverse();

            TeighaDataBaseService.DBObjectCollection collection = new TeighaDataBaseService.DBObjectCollection();
            br.Explode(collection);

            List<TeighaDataBaseService.AttributeDefinition> textes = new List<TeighaDataBaseService.AttributeDefinition>();
            foreach (TeighaDataBaseService.Entity entity in collection)
            {
                if (entity is TeighaDataBaseService.AttributeDefinition)
                {
                    TeighaDataBaseService.AttributeDefinition entityText = (TeighaDataBaseService.AttributeDefinition)entity;
                    textes.Add(entityText);
                }
            }
            ConnectorInfo sr = new ConnectorInfo();
            string typeBr = CheckTypeOfBlockReference(br);
            if (typeBr == "Device")
            {
                //SYSNAME
                sr.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "SYSNAME");
                //LOCATION
                sr.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                //MODEL
                sr.FullModel = StaticGeometry.GetAttributeReferenceValue(br, "MODEL");
                //POWER
                sr.Power = StaticGeometry.GetAttributeReferenceValue(br, "POWER");
                //IP
                sr.IP = StaticGeometry.GetAttributeReferenceValue(br, "IP");
                //QUANTITY
                sr.Quantity = "1";
                //LAYER
                sr.Layer = textes.ElementAt(0).Layer.Split('_').ElementAt(0);
                //MANUFACTURER & MODEL
                sr.Manufacturer = sr.FullModel.Split(' ').ElementAt(0);
                // Same MODEL split as in GetConnectorInfo: the first word is Manufacturer and the
                // remaining words are rejoined into Model.
                for (int i = 1; i < sr.FullModel.Split(' ').Count(); i++)
                {
                    sr.Model += sr.FullModel.Split(' ').ElementAt(i) + " ";
                }
                if (!string.IsNullOrEmpty(sr.Model))
                    sr.Model = sr.Model.Substring(0, sr.Model.Length - 1);
                //HARD OPTIONS
                sr.HardOptions = StaticGeometry.GetAttributeReferenceValue(br, true);
                //SOFTWARE OPTIONS
                sr.SoftOptions = StaticGeometry.GetAttributeReferenceValue(br, false);
            }
            return sr;
        }

        /// <summary>
        /// Returns the TextString of the first attribute whose tag equals tag exactly, including
        /// case, or "" when none matches. Each call starts and commits its own read transaction.
        /// </summary>
        public static string GetAttributeReferenceValue(TeighaDataBaseService.BlockReference br, string tag)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            string value = "";
            using (TeighaDataBaseService.Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TeighaDataBaseService.AttributeCollection attCol = br.AttributeCollection;
                foreach (TeighaDataBaseService.ObjectId id in attCol)
                {
                    TeighaDataBaseService.AttributeReference br2 = tr.GetObject(id, TeighaDataBaseService.OpenMode.ForRead) as TeighaDataBaseService.AttributeReference;
                    if (br2.Tag == tag)
                    {
                        value = br2.TextString;
                        break;
                    }
                }
                tr.Commit();
            }
            return value;
        }
        /// <summary>
        /// Collects attribute values in collection order. With hardOptions true, it keeps tags
        /// containing "HARD". With false, it keeps tags containing "OPTION" but not "HARD", so the
        /// two lists never overlap. Matching is substring-based and case-sensitive. With no
        /// matches, it returns an empty list, not null.
        /// </summary>
        public static List<string> GetAttributeReferenceValue(TeighaDataBaseService.BlockReference br, bool hardOptions)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            List<string> value = new List<string>();
            using (TeighaDataBaseService.Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TeighaDataBaseService.AttributeCollection attCol = br.AttributeCollection;
                foreach (TeighaDataBaseService.ObjectId id in attCol)
                {
                    TeighaDataBaseService.AttributeReference br2 = tr.GetObject(id, TeighaDataBaseService.OpenMode.ForRead) as TeighaDataBaseService.AttributeReference;
                    if (hardOptions)
                    {
                        if (br2.Tag.Contains("HARD"))
                        {
                            value.Add(br2.TextString);
                        }
                    }
                    else
                    {
                        if (br2.Tag.Contains("OPTION") && !(br2.Tag.Contains("HARD")))
                        {
                            value.Add(br2.TextString);
                        }
                    }
                }
                tr.Commit();
            }
            return value;
        }

        /// <summary>
        /// Classifies a block by the first of SYSNAME, PATCHNAME or TERMNAME met in attribute
        /// order. It returns "Device", "PP" or "TP", or "" when none is present. The callers
        /// compare against these exact strings.
        /// </summary>
        static string CheckTypeOfBlockReference(TeighaDataBaseService.BlockReference br)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            string type = "";
            using (TeighaDataBaseService.Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TeighaDataBaseService.AttributeCollection attCol = br.AttributeCollection;
                foreach (TeighaDataBaseService.ObjectId id in attCol)
                {
                    TeighaDataBaseService.AttributeReference br2 = tr.GetObject(id, TeighaDataBaseService.OpenMode.ForRead) as TeighaDataBaseService.AttributeReference;
                    if (br2.Tag == "SYSNAME")
                    {
                        type = "Device";
                        break;
                    }
                    if (br2.Tag == "PATCHNAME")
                    {
                        type = "PP";
                        break;
                    }
                    if (br2.Tag == "TERMNAME")
                    {
                        type = "TP";
                        break;
                    }
                }
                tr.Commit();
            }
            return type;
        }

        /// <summary>
        /// Returns true only when the block has a SYSNAME attribute and no RACK or FRAME attribute.
        /// A RACK or FRAME tag forces false and stops the scan, whatever its position relative to
        /// SYSNAME.
        /// </summary>
        public static bool CheckTypeOfAddSpaceBlockReference(TeighaDataBaseService.BlockReference br)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            bool isLabel = false;
            using (TeighaDataBaseService.Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TeighaDataBaseService.AttributeCollection attCol = br.AttributeCollection;
                foreach (TeighaDataBaseService.ObjectId id in attCol)
                {
                    TeighaDataBaseService.AttributeReference br2 = tr.GetObject(id, TeighaDataBaseService.OpenMode.ForRead) as TeighaDataBaseService.AttributeReference;
                    if (br2.Tag == "SYSNAME")
                    {
                        isLabel = true;
                    }

                    if (br2.Tag == "RACK" || br2.Tag == "FRAME")
                    {
                        isLabel = false;
                        break;
                    }
                }
                tr.Commit();
            }
            return isLabel;
        }

        /// <summary>
        /// Adds a 1.8-high MText at location to the given block table record inside the caller's
        /// transaction. The caller must have ms open for write and must commit tr, or the text is
        /// discarded. The ObjectId stays valid after the using block disposes the wrapper.
        /// </summary>
        public static TeighaDataBaseService.ObjectId AddMText(TeighaGeometry.Point3d location, string content, TeighaDataBaseService.Transaction tr, TeighaDataBaseService.BlockTableRecord ms)
        {
            using (TeighaDataBaseService.MText mText = new TeighaDataBaseService.MText())
            {
                mText.Location = location;
                mText.Contents = content;
                mText.TextHeight = 1.8d;
                ms.AppendEntity(mText);
                tr.AddNewlyCreatedDBObject(mText, true);
                return mText.ObjectId;
            }
        }
        /// <summary>
        /// Reports which names in a generated sequence already exist as exact MText contents in
        /// model space. Returns a comma-separated list with a leading space, or "" when nothing
        /// matches.
        /// </summary>
        public static string GetDuplicates(string firstPart, double startNumber, int counter)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            TeighaDataBaseService.Database acCurDb = doc.Database;
            Editor ed = doc.Editor;
            string returnedDuplicates = " ";
            List<string> sysnames = new List<string>();
            List<string> duplicatesList = new List<string>();
            for (int i = 0; i < counter; i++)
            {
                // Numbers below 10 get a leading zero. Example: firstPart "SW", start 8 and
                // counter 3 give "SW08", "SW09" and "SW10".
                string second = (startNumber + i) > 9 ? String.Format("{0}", (startNumber + i).ToString()) : String.Format("{0}{1}", "0", (startNumber + i).ToString());
                sysnames.Add(String.Format("{0}{1}", firstPart, second));
            }

            using (TeighaDataBaseService.Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TeighaDataBaseService.BlockTable bt = tr.GetObject(acCurDb.BlockTableId, TeighaDataBaseService.OpenMode.ForRead) as TeighaDataBaseService.BlockTable;
                TeighaDataBaseService.BlockTableRecord ms = tr.GetObject(bt[TeighaDataBaseService.BlockTableRecord.ModelSpace], TeighaDataBaseService.OpenMode.ForWrite) as TeighaDataBaseService.BlockTableRecord;
                foreach (TeighaDataBaseService.ObjectId id in ms)
                {
                    // Checking the class name first means only MText objects are opened and cast.
                    if (id.ObjectClass.Name == "AcDbMText")
                    {
                        TeighaDataBaseService.MText mText = (TeighaDataBaseService.MText)tr.GetObject(id, TeighaDataBaseService.OpenMode.ForRead);
                        if (sysnames.Contains(mText.Contents))
                        {
                            duplicatesList.Add(mText.Contents);
                        }
                    }
                }
                tr.Commit();
            }
            // The same name may appear in several MText entities, so repeats are removed before
            // joining.
            duplicatesList = duplicatesList.Distinct().ToList();
            foreach (string nm in duplicatesList)
            {
                returnedDuplicates = returnedDuplicates + nm + ",";
            }
            // Removes the last character. With matches, that is the trailing comma: " SW08,SW10,"
            // becomes " SW08,SW10". With no matches, the lone starting space is removed, giving
            // "".
            returnedDuplicates = returnedDuplicates.Remove(returnedDuplicates.Length - 1);
            return returnedDuplicates;
        }

    }

    /// <summary>
    /// Plain data holder that GetConnectorInfo and GetDeviceInfo fill. Any property a branch does
    /// not set stays null, including the option lists.
    /// </summary>
    public class ConnectorInfo
    {
        public ConnectorInfo() { }
        public string Sysname { get; set; }
        public string Location { get; set; }
        public string Connector { get; set; }
        public string Description { get; set; }
        public string FullModel { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Quantity { get; set; }
        public string Layer { get; set; }
        public string Power { get; set; }
        public string IP { get; set; }
        public List<string> SoftOptions { get; set; }
        public List<string> HardOptions { get; set; }
    }

    /// <summary>
    /// Does all its work in the constructor and keeps no state. It configures comm and adds it to
    /// the block definition btr. Then it creates a matching AttributeReference on the insert,
    /// placed with the insert's BlockTransform. Both objects are registered with the caller's
    /// transaction, which must be committed with btr and insert open for write.
    /// </summary>
    public class AttributeAdd
    {
        public AttributeAdd(TeighaDataBaseService.AttributeDefinition comm, double Height, string Tag, string textString, string Layer, TeighaGeometry.Point3d position, bool Invisible, TeighaDataBaseService.BlockTableRecord btr, TeighaDataBaseService.Transaction tr, TeighaDataBaseService.BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            TeighaGeometry.Point3d newPosition = position;
            // With TextCenter alignment, the text is placed by AlignmentPoint rather than
            // Position.
            comm.HorizontalMode = TeighaDataBaseService.TextHorizontalMode.TextCenter;
            comm.AlignmentPoint = newPosition;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            // The reference is built from comm only after comm has been added to btr, so comm's
            // final properties carry over to the insert.
            TeighaDataBaseService.AttributeReference attRef = new TeighaDataBaseService.AttributeReference();
            attRef.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(attRef);
            tr.AddNewlyCreatedDBObject(attRef, true);
        }
    }

}
