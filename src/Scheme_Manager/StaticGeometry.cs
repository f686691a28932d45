/*
 * Geometry and block-reading helpers for the scheme drawings, mostly working on the active
 * document. The point-in-rectangle test compares triangle areas computed with Heron's formula, and
 * GetExtents builds the ordered rectangle such a test takes. Block references are classified by
 * the attribute tags they carry. GetConnectorInfo uses that class to choose how to read a
 * connector's name, description and device data from the exploded block and its attributes. Other
 * helpers read single or option attributes, add a note MText and report which numbered device
 * names already appear as MText in model space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Bricscad.Windows;
using Document = Bricscad.ApplicationServices.Document;
using Teigha.Geometry;
using System.Data;
using System.Windows.Documents;

namespace Scheme_Manager
{
    public static class StaticGeometry
    {
        /// <summary>
        /// A point inside or on the rectangle splits it into four triangles, one per side, that
        /// exactly cover it, so their areas add up to width times height; outside, the sum is
        /// larger. For (0,0)-(4,2), with area 8, the point (1,1) gives 1+2+3+2 = 8, a difference of
        /// 0 and true. The point (5,1) gives 5+2+1+2 = 10, a difference of -2 and false.
        /// </summary>
        public static bool IsPointInsideExtends3d(Point3d locationPoint, Extents3d rack)
        {
            bool result = false;

            Point3d p1 = rack.MinPoint;
            // The corners run p1 to p4 around the rectangle, so each pair of neighbours forms one
            // side.
            Point3d p2 = new Point3d(rack.MinPoint.X, rack.MaxPoint.Y, 0);
            Point3d p3 = rack.MaxPoint;
            Point3d p4 = new Point3d(rack.MaxPoint.X, rack.MinPoint.Y, 0);

            double area1 = ReturnTriangleArea(p1, p2, locationPoint);
            double area2 = ReturnTriangleArea(p2, p3, locationPoint);
            double area3 = ReturnTriangleArea(p3, p4, locationPoint);
            double area4 = ReturnTriangleArea(p4, p1, locationPoint);

            // Side p1-p2 is the height and side p2-p3 the width, so their product is the
            // rectangle's area.
            double fullArea = Math.Sqrt((Math.Pow((p2.X - p1.X), 2) + Math.Pow((p2.Y - p1.Y), 2) + Math.Pow((p2.Z - p1.Z), 2))) * Math.Sqrt((Math.Pow((p3.X - p2.X), 2) + Math.Pow((p3.Y - p2.Y), 2) + Math.Pow((p3.Z - p2.Z), 2)));

            // Rounding to a whole number means an excess below 0.5 square units still counts as
            // inside, so points just past an edge can pass.
            double difference = Math.Round(fullArea - (area1 + area2 + area3 + area4));
            if (difference == 0) result = true;

            return result;
        }


        /// <summary>
        /// Heron's formula: from the side lengths a, b, c and half the perimeter s, the area is
        /// sqrt(s(s-a)(s-b)(s-c)). A 3-4-5 triangle has s = 6 and area sqrt(6·3·2·1) = 6.
        /// </summary>
        public static double ReturnTriangleArea(Point3d a, Point3d b, Point3d c)
        {      
            double ab = Math.Sqrt(Math.Pow((b.X - a.X), 2) + Math.Pow((b.Y - a.Y), 2) + Math.Pow((b.Z - a.Z), 2));
            
            double bc = Math.Sqrt(Math.Pow((c.X - b.X), 2) + Math.Pow((c.Y - b.Y), 2) + Math.Pow((c.Z - b.Z), 2));
            
            double ca = Math.Sqrt(Math.Pow((a.X - c.X), 2) + Math.Pow((a.Y - c.Y), 2) + Math.Pow((a.Z - c.Z), 2));
            
            double half_square = (ab + bc + ca) / 2;
            
            double result = Math.Sqrt(half_square * (half_square - ab) * (half_square - bc) * (half_square - ca));     

            return result;
        }
        /// <summary>
        /// Создание Extents3d при заданых первом и втором углах
        /// </summary>
        /// <param name="firstPoint"></param>
        /// <param name="secondPoint"></param>
        /// <returns></returns>
        public static Extents3d GetExtents(Point3d firstPoint, Point3d secondPoint)
        {
            // Each axis is sorted separately, so either pair of opposite corners works: (5,1) and
            // (2,3) give min (2,1) and max (5,3), both with Z = 0.
            double x_min, x_max, y_min, y_max;
            if (firstPoint.X <= secondPoint.X)
            {
                x_min = firstPoint.X;
                x_max = secondPoint.X;
            }
            else
            {
                x_min = secondPoint.X;
                x_max = firstPoint.X;
            }
            if (firstPoint.Y <= secondPoint.Y)
            {
                y_min = firstPoint.Y;
                y_max = secondPoint.Y;
            }
            else
            {
                y_min = secondPoint.Y;
                y_max = firstPoint.Y;
            }

            return (new Extents3d(new Point3d(x_min, y_min, 0), new Point3d(x_max, y_max, 0)));
        }

        /// <summary>
        /// Получение номера коннектора, на основании его объекта (блока)
        /// </summary>
        /// <param name="objId"></param>
        /// <returns></returns>
        public static string GetConnectorNumber(ObjectId objId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string conectorNumber = "";

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                BlockReference blockReference = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                DBObjectCollection entitySet = new DBObjectCollection();
                // Explode returns in-memory copies of the block's entities. The transaction is
                // needed only to open the reference by its ObjectId.
                blockReference.Explode(entitySet);
                foreach (DBObject dbObject in entitySet)
                {
                    Entity entity = (Entity)dbObject;
                    if (entity is MText mt)
                    {

                        // The number is recognised only by an exact text height of 1.5. If several
                        // MTexts match, the last one wins; if none matches, the result stays
                        // empty.
                        if (mt.TextHeight == 1.5)
                        {
                            
                            conectorNumber = mt.Contents;
                        }
                    }

                }
                tr.Commit();
            }
            return conectorNumber;
        }

        /// <summary>
        /// Получение информации о конкретном кучкере 
        /// </summary>
        /// <param name="br"></param>
        /// <param name="circlePoint"></param>
        /// <returns></returns>
        public static ConnectorInfo GetConnectorInfo(BlockReference br, Point3d circlePoint)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem;
            Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem.Inverse();

            DBObjectCollection entitySet = new DBObjectCollection();
            // Attribute definitions and MTexts are gathered separately because devices label
            // connectors with attributes and panels use MText.
            br.Explode(entitySet);
            List<AttributeDefinition> attributeDefinitions = new List<AttributeDefinition>();
            List<MText> mTexts = new List<MText>();

            foreach (Entity entity in entitySet)
            {
                if (entity is AttributeDefinition attdef)
                {
                    attributeDefinitions.Add(attdef);
                }

                if (entity is MText mt)
                {
                    mTexts.Add(mt);
                }


            }
            ConnectorInfo connInfo = new ConnectorInfo();

            // Any type other than "Device", "PP" or "TP" returns a ConnectorInfo with every
            // property null.
            string typeBr = CheckTypeOfBlockReference(br);

            if (typeBr == "Device")
            {
                // Positions are moved through the current UCS matrix before measuring, so
                // distances are taken in world coordinates. The nearest definition supplies the
                // connector, so this branch needs at least one.
                attributeDefinitions = attributeDefinitions.OrderBy(x => circlePoint.DistanceTo(x.Position.TransformBy(ucs2wcs))).ToList();
                
                connInfo.Connector = attributeDefinitions.ElementAt(0).TextString; // Значение коннектора
                
                // The description is the definition whose Y is closest to one unit below the
                // circle; X is ignored.
                Point3d newPoint = new Point3d(circlePoint.X, circlePoint.Y - 1, 0);
                attributeDefinitions = attributeDefinitions.OrderBy(x => Math.Abs(newPoint.Y - x.Position.TransformBy(ucs2wcs).Y)).ToList();
                connInfo.Description = attributeDefinitions.ElementAt(0).TextString;
                
                connInfo.Sysname = GetAttributeReferenceValue(br, "SYSNAME");
                connInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                connInfo.FullModel = GetAttributeReferenceValue(br, "MODEL");
                connInfo.Power = GetAttributeReferenceValue(br, "POWER");
                connInfo.IP = GetAttributeReferenceValue(br, "IP");
                connInfo.Quantity = "1";
                // The layer is the part before the first underscore of the description
                // definition's layer, so "VideoA_Note" gives "VideoA".
                connInfo.Layer = attributeDefinitions.ElementAt(0).Layer.Split('_').ElementAt(0);
                // The first word of MODEL is the manufacturer, and the remaining words are joined
                // without spaces: "ABC X 200" gives "ABC" and "X200". With a single word, Model
                // stays null.
                connInfo.Manufacturer = connInfo.FullModel.Split(' ').ElementAt(0);
                for (int i = 1; i < connInfo.FullModel.Split(' ').Count(); i++)
                {
                    connInfo.Model += connInfo.FullModel.Split(' ').ElementAt(i);
                }
                connInfo.HardOptions = GetAttributeReferenceValue(br, true);
                connInfo.SoftOptions = GetAttributeReferenceValue(br, false);
            }
            else if (typeBr == "PP")
            {
                // Panels take the connector from the TYPE attribute and join the contents of the
                // two MTexts nearest the circle, so the block needs at least two MTexts.
                mTexts = mTexts.OrderBy(x => circlePoint.DistanceTo(x.Location.TransformBy(ucs2wcs))).ToList();
                connInfo.Connector = GetAttributeReferenceValue(br, "TYPE"); // Значение коннектора
                connInfo.Description = mTexts.ElementAt(0).Contents + mTexts.ElementAt(1).Contents;
                connInfo.Sysname = GetAttributeReferenceValue(br, "PATCHNAME"); 
                connInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                connInfo.Model = "Panel";
            }
            else if (typeBr == "TP")
            {
                mTexts = mTexts.OrderBy(x => circlePoint.DistanceTo(x.Location.TransformBy(ucs2wcs))).ToList();
                connInfo.Connector = GetAttributeReferenceValue(br, "TYPE"); // Значение коннектора
                connInfo.Description = mTexts.ElementAt(0).Contents + mTexts.ElementAt(1).Contents;
                connInfo.Sysname = GetAttributeReferenceValue(br, "TERMNAME");
                connInfo.Location = GetAttributeReferenceValue(br, "LOCATION");
                connInfo.Model = "Panel";
            }

            return connInfo;
        }

        /// <summary>
        /// Получение конкретного атрибута по тегу
        /// </summary>
        /// <param name="br"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static string GetAttributeReferenceValue(BlockReference br, string tag)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string atrValue = "";
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                AttributeCollection attCol = br.AttributeCollection;
                foreach (ObjectId attId in attCol)
                {
                    AttributeReference attr = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    // The tag must match exactly, case included. The first match wins, and the
                    // result is an empty string when none matches.
                    if (attr.Tag == tag)
                    {
                        atrValue = attr.TextString;
                        break;
                    }
                }
                tr.Commit();
            }
            return atrValue;
        }

        /// <summary>
        /// Получение списка опций по тегу Soft/Hard
        /// </summary>
        /// <param name="br"></param>
        /// <param name="hardOptions"></param>
        /// <returns></returns>
        private static List<string> GetAttributeReferenceValue(BlockReference br, bool hardOptions)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            List<string> atrValue = new List<string>();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                AttributeCollection attCol = br.AttributeCollection;
                foreach (ObjectId attId in attCol)
                {
                    AttributeReference attr = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    // Hard options have "HARD" in the tag. Soft options need "OPTION" and no
                    // "HARD", so "HARD_OPTION1" goes only to the hard list. Values keep the
                    // collection order.
                    if (hardOptions)
                    {
                        if (attr.Tag.Contains("HARD"))
                        {
                            atrValue.Add(attr.TextString);
                        }
                    }
                    else
                    {
                        if (attr.Tag.Contains("OPTION") && !attr.Tag.Contains("HARD"))
                        {
                            atrValue.Add(attr.TextString);
                        }
                    }
                    
                    
                }
                tr.Commit();
            }
            return atrValue;
        }

        /// <summary>
        /// Tags are checked in collection order. FRAMENAME, PATCHNAME, TERMNAME and RACKNAME end
        /// the scan at once, while SYSNAME and FRAME are only remembered and can be replaced by a
        /// later tag. SYSNAME then FRAME gives "CardInChassis", SYSNAME then RACKNAME gives "Rack",
        /// and none of these tags gives an empty string.
        /// </summary>
        public static string CheckTypeOfBlockReference(BlockReference br)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string atrTag = "";
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                AttributeCollection attCol = br.AttributeCollection;
                foreach (ObjectId attId in attCol)
                {
                    bool IsDevice = false;
                    AttributeReference attr = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (attr.Tag == "SYSNAME")
                    {
                        atrTag = "Device";

                    }
                    if (attr.Tag == "FRAME")
                    {
                        atrTag = "CardInChassis";
                    }
                    if (attr.Tag == "FRAMENAME")
                    {
                        atrTag = "Chassis";
                        break;
                    }
                    if (attr.Tag == "PATCHNAME")
                    {
                        atrTag = "PP";
                        break;
                    }
                    if (attr.Tag == "TERMNAME")
                    {
                        atrTag = "TP";
                        break;
                    }
                    if (attr.Tag == "RACKNAME")
                    {
                        atrTag = "Rack";
                        break;
                    }

                }
                tr.Commit();
            }
            return atrTag;
        }

        /// <summary>
        /// Добавление текста (заметки)
        /// </summary>
        /// <param name="location"></param>
        /// <param name="content"></param>
        /// <param name="tr"></param>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static ObjectId AddMText(Point3d location, string content, Transaction tr, BlockTableRecord ms)
        {
            // The text is appended to the given record inside the caller's transaction, which the
            // caller must commit. The using block only disposes the managed wrapper, and the
            // returned ObjectId stays valid.
            using (MText text = new MText())
            {
                text.Location = location;
                text.Contents = content;
                text.TextHeight = 1.8;
                ms.AppendEntity(text);
                tr.AddNewlyCreatedDBObject(text, true);
                return text.ObjectId;
            }
        }

        /// <summary>
        /// Each candidate name is firstPart plus a number padded to two digits when it is 9 or
        /// less: "CAM", 8 and 3 give CAM08, CAM09 and CAM10.
        /// </summary>
        public static string GetDuplicates(string firstPart, double startNumber, int counter)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string errorDevices = " ";
            List<string> listDevices = new List<string>();
            List<string> startDeviceList = new List<string>();
            for (int i = 0; i < counter; i++)
            {
                string newNum = ((startNumber + i > 9) ? string.Format("{0}", (startNumber + i).ToString()) : string.Format("{0}{1}", "0", (startNumber + i).ToString()));
                listDevices.Add(string.Format("{0}{1}", firstPart, newNum));
            }

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                //Находим все MText
                foreach (ObjectId idMText in btr)
                {
                    // Model space is filtered by class name before opening, so only MText objects
                    // are opened; their contents must equal a candidate exactly.
                    if (idMText.ObjectClass.Name == "AcDbMText")
                    {
                        MText mText = (MText)tr.GetObject(idMText, OpenMode.ForRead);
                        //Если содержимое MText содержится в списке новых устройств, добавляем в список проблемных
                        if (listDevices.Contains(mText.Contents))
                        {
                            startDeviceList.Add(mText.Contents);
                        }
                    }
                }
                tr.Commit();
            }

            // Each duplicate is reported once. The text starts with a space and every name adds a
            // trailing comma, which Remove trims. Finding CAM09 and CAM10 gives " CAM09,CAM10",
            // and finding none leaves an empty string.
            startDeviceList = startDeviceList.Distinct().ToList();

            foreach (var item in startDeviceList)
            {
                errorDevices += item + ",";
            }
            errorDevices = errorDevices.Remove(errorDevices.Length - 1);
            return errorDevices;
        }
    }

    /// <summary>
    /// Data holder filled by GetConnectorInfo; the properties it sets depend on the block type, and
    /// the rest stay null.
    /// </summary>
    public class ConnectorInfo
    {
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

        public ConnectorInfo()
        {
        }

    }
}
