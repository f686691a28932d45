/*
 * Exports the drawing's equipment, cable paths and cable labels as rows of a coordinates
 * spreadsheet, and handles the window's equipment-list and settings controls. The export handler
 * reads everything inside one read-only transaction. It first turns each item from
 * AvcadItemsMethods.GetAllItems into a row with a label anchor point, connector offsets and layer
 * filters, followed by one row per hard or soft option. It then turns model-space polylines into
 * cable-vertex rows or label-shape records, and finally turns cable-label MTexts into label rows,
 * each followed by its feather/arrow rows. The equipment-list handlers walk the cable list
 * recursively to select every block connected to a chosen device. The settings handlers clamp
 * typed values to minimums and write them both to the shared runtime data and to the saved
 * settings.
 */
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Scheme_Manager
{
    public partial class SchemeManager : Window
    {

        #region [Export]

        /// <summary>
        /// Builds one flat list of GalririoItemCoordinates in a fixed order: equipment rows, each
        /// followed by its option rows, then cable-vertex rows, then label rows, each followed by
        /// its feather rows. The list is then written as the "Coordinates" sheet. Each row's Item
        /// supplies the text columns, and X/Y give the point read from the drawing.
        /// </summary>
        private void ExportToCadRevitEquipmentBTN_Click(object sender, RoutedEventArgs e)
        {
            #region [Collect all devices]

            List<AvcadItem> galririoItems = AvcadItemsMethods.GetAllItems();
            List<GalririoItemCoordinates> galririoItemCoordinates = new List<GalririoItemCoordinates>();
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            List<AvcadItem> cables = new List<AvcadItem>();
            // Numbers the plain cable polylines in model-space order, starting at 1. Only
            // non-label polylines advance it.
            int cableCount = 1;
            Dictionary<string, string> hyperlinks = new Dictionary<string, string>();
            List<FeatherArrowInfo> featherArrows = new List<FeatherArrowInfo>();
            // Every object in this transaction is opened ForRead, so the export never changes the
            // drawing.
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable acBlkTbl;
                acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;


                // Open the Block table record Model space for read
                BlockTableRecord acBlkTblRec;
                acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;


                // Each item is handled inside its own try, so an item whose block cannot be read
                // or cast is skipped silently. If the failure comes after its row was added, such
                // as while reading options, the row stays but some options are lost.
                foreach (AvcadItem item in galririoItems)
                {
                    try
                    {
                        GalririoItemCoordinates coordinates = new GalririoItemCoordinates();
                        coordinates.Item = item;
                        List<string> blockLayers = new List<string>();
                        List<Extents3d> blockExtents = new List<Extents3d>();
                        // The drawing's layer list is fetched again for each item. It limits
                        // Filters to names that GetLayers reports.
                        List<string> allLayers = GetLayers();
                        BlockReference blockRef = (BlockReference)tr.GetObject(item.BlockId, OpenMode.ForRead);
                        DBObjectCollection acDBObjColl = new DBObjectCollection();
                        // Explode fills the collection with new, non-database entities and leaves
                        // the block reference unchanged. Their extents are used to find the label
                        // anchor point.
                        blockRef.Explode(acDBObjColl);

                        // Reset to 0 for each item. The Chassis branch never sets it, so a chassis
                        // row always gets Y = minimum Y + 4.
                        double caadBlockHeight = 0;

                        foreach (DBObject obj in acDBObjColl)
                        {
                            // The per-entity try swallows failures such as an object that is not
                            // an Entity, extents that cannot be computed, or a bad SIZE value.
                            // That entity is skipped and the loop moves on.
                            try
                            {
                                Entity entity = (Entity)obj;
                                Extents3d extents = entity.GeometricExtents;
                                double minX = extents.MinPoint.X;
                                double minY = extents.MinPoint.Y;
                                double maxX = extents.MaxPoint.X;
                                double maxY = extents.MaxPoint.Y;
                                bool isInside = false;
                                // The Device branch ends with break, so it only ever sees the
                                // first exploded entity. blockExtents then holds exactly that
                                // entity's extents. The break also comes before the layer
                                // collection below, so Device rows always get an empty Filters
                                // list.
                                if (item.Type == "Device")
                                {
                                    blockExtents.Add(entity.GeometricExtents);
                                    GetConnectors(blockRef, item, out List<string> connectorsIn, out List<string> connectorsOut, out List<Point3d> coordinatesIn, out List<Point3d> coordinatesOut, out Point3d basePointfromBlock, out double blockHeight, out double blockWidth);
                                    coordinates.BlockWidth = blockWidth;
                                    List<double> distancesIn = new List<double>();
                                    foreach (Point3d coordinate in coordinatesIn)
                                    {
                                        // Each connector offset is its vertical distance from the
                                        // block's base point, rounded to a whole number. For
                                        // example, a connector at Y 37.6 with the base at Y 50
                                        // gives 12.4, which is stored as 12.
                                        double distance = Math.Abs(coordinate.Y - basePointfromBlock.Y);
                                        distancesIn.Add(Math.Round(distance));
                                    }
                                    List<double> distancesOut = new List<double>();
                                    foreach (Point3d coordinate in coordinatesOut)
                                    {
                                        double distance = Math.Abs(coordinate.Y - basePointfromBlock.Y);
                                        distancesOut.Add(Math.Round(distance));
                                    }
                                    coordinates.ConnectorsIn = connectorsIn;
                                    coordinates.ConnectorsOut = connectorsOut;
                                    coordinates.ConnectorsInDistances = distancesIn;
                                    coordinates.ConnectorsOutDistances = distancesOut;
                                    caadBlockHeight = coordinates.BlockHeight = blockHeight;
                                    var blockExtent = blockExtents.ElementAt(0);
                                    double blockMinX = blockExtent.MinPoint.X;
                                    double blockMinY = blockExtent.MinPoint.Y;
                                    double blockMaxX = blockExtent.MaxPoint.X;
                                    double blockMaxY = blockExtent.MaxPoint.Y;
                                    // Anchor point: 16 right of the first entity's left edge and 4
                                    // above its bottom plus the block height. For example, minimum
                                    // (100, 50) with height 20 gives X 116, Y 74.
                                    coordinates.X = blockMinX + 16;
                                    coordinates.Y = blockMinY + caadBlockHeight + 4;
                                    break;
                                }
                                // The Rack branch has no break, so it runs for every exploded
                                // entity. It always reads element 0, so X and Y are the same on
                                // every pass, and the entities also reach the layer collection.
                                if (item.Type == "Rack")
                                {
                                    blockExtents.Add(entity.GeometricExtents);
                                    string sizeValue = StaticGeometry.GetAttributeReferenceValue(blockRef, "SIZE");
                                    // SIZE is read as a whole number of units, each 4.4 high. For
                                    // example, "10" gives a height of 44, so Y = minimum Y + 48. A
                                    // non-numeric SIZE makes Convert.ToInt32 throw; the catch
                                    // below swallows it, and X and Y are then not set here.
                                    caadBlockHeight = (Convert.ToInt32(sizeValue) * 4.4);
                                    var blockExtent = blockExtents.ElementAt(0);
                                    double blockMinX = blockExtent.MinPoint.X;
                                    double blockMinY = blockExtent.MinPoint.Y;
                                    double blockMaxX = blockExtent.MaxPoint.X;
                                    double blockMaxY = blockExtent.MaxPoint.Y;
                                    // Only the Device branch assigns BlockWidth from the drawing.
                                    // Here, X is offset by half of whatever value the record holds
                                    // at this point.
                                    coordinates.X = blockMinX + coordinates.BlockWidth / 2;
                                    coordinates.Y = blockMinY + caadBlockHeight + 4;
                                }
                                if (item.Type == "Chassis")
                                {
                                    // Looked up again for every exploded entity. If the lookup
                                    // result is null, the property reads throw, and the catch
                                    // skips that entity.
                                    Scheme_Manager.Attributes.Classes.CheckFrame checkFrame = FindChassisOnDrawings(item.Sysname);
                                    // The item's own Description is overwritten with "rows x slots
                                    // | SA", so the exported row shows the frame layout. For
                                    // example, 2 rows, 10 slots and SA 1 give "2x10|1".
                                    item.Description = string.Format("{0}x{1}|{2}", checkFrame.Rows.ToString(), checkFrame.Slots.ToString(), checkFrame.SA.ToString());
                                    blockExtents.Add(entity.GeometricExtents);
                                    var blockExtent = blockExtents.ElementAt(0);
                                    double blockMinX = blockExtent.MinPoint.X;
                                    double blockMinY = blockExtent.MinPoint.Y;
                                    double blockMaxX = blockExtent.MaxPoint.X;
                                    double blockMaxY = blockExtent.MaxPoint.Y;
                                    coordinates.X = blockMinX + coordinates.BlockWidth / 2;
                                    coordinates.Y = blockMinY + caadBlockHeight + 4;
                                }
                                if (item.Type == "Patch Panel")
                                {
                                    // Panels whose Rack field is exactly "Rack" get no anchor
                                    // point here, and all their entities go on to the layer
                                    // collection.
                                    if (item.Rack != "Rack")
                                    {
                                        double leftLabelOffset = 8;
                                        // Only entities at least 8 wide count as the panel body.
                                        // The width is rounded to 5 decimals first, so a width of
                                        // 7.999999 rounds to 8 and passes. Narrower entities
                                        // before the first wide one fall through to the layer
                                        // collection.
                                        if (leftLabelOffset <= Math.Round((maxX - minX), 5))
                                        {
                                            blockExtents.Add(entity.GeometricExtents);
                                            coordinates.PanelWidth = GetPanelWidth(blockRef);
                                            // A height of -4 cancels the +4 below, so the anchor Y
                                            // is the body entity's bottom edge exactly.
                                            caadBlockHeight = -4;
                                            var blockExtent = blockExtents.ElementAt(0);
                                            double blockMinX = blockExtent.MinPoint.X;
                                            double blockMinY = blockExtent.MinPoint.Y;
                                            double blockMaxX = blockExtent.MaxPoint.X;
                                            double blockMaxY = blockExtent.MaxPoint.Y;
                                            coordinates.X = blockMinX + 16;
                                            coordinates.Y = blockMinY + caadBlockHeight + 4;
                                            break;
                                        }
                                    }
                                }
                                // Same rules as the Patch Panel branch: an 8-wide body, anchor at
                                // left edge + 16, Y at the bottom edge, and a break after the
                                // first match.
                                if (item.Type == "Termination Panel")
                                {
                                    if (item.Rack != "Rack")
                                    {
                                        double leftLabelOffset = 8;
                                        if (leftLabelOffset <= Math.Round((maxX - minX), 5))
                                        {
                                            blockExtents.Add(entity.GeometricExtents);
                                            coordinates.PanelWidth = GetPanelWidth(blockRef);
                                            caadBlockHeight = -4;
                                            var blockExtent = blockExtents.ElementAt(0);
                                            double blockMinX = blockExtent.MinPoint.X;
                                            double blockMinY = blockExtent.MinPoint.Y;
                                            double blockMaxX = blockExtent.MaxPoint.X;
                                            double blockMaxY = blockExtent.MaxPoint.Y;
                                            coordinates.X = blockMinX + 16;
                                            coordinates.Y = blockMinY + caadBlockHeight + 4;
                                            break;
                                        }
                                    }
                                }
                                // Reached only by entities that no branch broke out on. Each layer
                                // is kept once, in the order first seen, and only if it is in the
                                // drawing's layer list.
                                string layerName = entity.Layer;
                                if (!blockLayers.Contains(layerName))
                                {
                                    if (allLayers.Contains(layerName))
                                    {
                                        blockLayers.Add(layerName);
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                        coordinates.Filters = blockLayers;
                        galririoItemCoordinates.Add(coordinates);
                        // Option rows follow their parent row directly and copy only its
                        // Manufacturer. Their X and Y are never assigned, and Quantity is fixed at
                        // "1".
                        List<string> hardOptionsData = GetHardOptionsData(blockRef, tr);
                        foreach (string hardOption in hardOptionsData)
                        {
                            AvcadItem hardOptionItem = new AvcadItem();
                            hardOptionItem.Description = "";
                            hardOptionItem.IP = "";
                            hardOptionItem.Location = "";
                            hardOptionItem.Manufacturer = coordinates.Item.Manufacturer;
                            hardOptionItem.Note = "";
                            hardOptionItem.Power = "";
                            hardOptionItem.Quantity = "1";
                            hardOptionItem.Rack = "";
                            hardOptionItem.Sysname = "";
                            hardOptionItem.Type = "Hard Option";
                            hardOptionItem.Model = hardOption;
                            GalririoItemCoordinates hardOptionItemCoordinates = new GalririoItemCoordinates();
                            hardOptionItemCoordinates.Item = hardOptionItem;
                            hardOptionItemCoordinates.Filters = new List<string>();
                            galririoItemCoordinates.Add(hardOptionItemCoordinates);
                        }
                        List<string> softOptionsData = GetSoftOptionsData(blockRef, tr);
                        foreach (string softOption in softOptionsData)
                        {
                            AvcadItem softOptionItem = new AvcadItem();
                            softOptionItem.Description = "";
                            softOptionItem.IP = "";
                            softOptionItem.Location = "";
                            softOptionItem.Manufacturer = coordinates.Item.Manufacturer;
                            softOptionItem.Note = "";
                            softOptionItem.Power = "";
                            softOptionItem.Quantity = "1";
                            softOptionItem.Rack = "";
                            softOptionItem.Sysname = "";
                            softOptionItem.Type = "Soft Option";
                            softOptionItem.Model = softOption;
                            GalririoItemCoordinates softOptionItemCoordinates = new GalririoItemCoordinates();
                            softOptionItemCoordinates.Item = softOptionItem;
                            softOptionItemCoordinates.Filters = new List<string>();
                            galririoItemCoordinates.Add(softOptionItemCoordinates);
                        }
                    }
                    catch (Exception) { }
                }

                // Iterates every entity in model space. The class-name test lets non-polylines be
                // skipped without being opened.
                foreach (ObjectId layoutBlockId in acBlkTblRec)
                {
                    // Matches only lightweight polylines. Other polyline classes report a
                    // different class name and are ignored.
                    if (layoutBlockId.ObjectClass.Name == "AcDbPolyline")
                    {
                        Polyline newCableLine = (Polyline)tr.GetObject(layoutBlockId, OpenMode.ForRead);

                        // Polylines carrying "BELDAVIOAdvancedCabling" xdata are label shapes attached
                        // to a cable, not cables. The label shapes become FeatherArrowInfo
                        // records. All other polylines are exported vertex by vertex as cables.
                        ResultBuffer cableNamePairBuffer = newCableLine.GetXDataForApplication("BELDAVIOAdvancedCabling");
                        if (cableNamePairBuffer != null)
                        {
                            // The distance between vertices 2 and 3 tells the label shapes apart.
                            // A length of 1.5, within 1e-6, is taken as an arrow. Other lengths
                            // fall through to the X comparisons below. The polyline must have at
                            // least five vertices (indices 0 to 4), or GetPoint2dAt
                            // throws.
                            double length = newCableLine.GetPoint2dAt(2).GetDistanceTo(newCableLine.GetPoint2dAt(3));
                            string type = "";

                            if (Math.Abs(length - 1.5) < 1e-6)
                            {
                                type = "Arrow";
                            }
                            else if (newCableLine.GetPoint2dAt(1).X == newCableLine.GetPoint2dAt(2).X)
                            {
                                type = "Rectangle";
                            }
                            else if (newCableLine.GetPoint2dAt(1).X < newCableLine.GetPoint2dAt(2).X && newCableLine.GetPoint2dAt(3).X < newCableLine.GetPoint2dAt(4).X || newCableLine.GetPoint2dAt(1).X > newCableLine.GetPoint2dAt(2).X && newCableLine.GetPoint2dAt(3).X > newCableLine.GetPoint2dAt(4).X)
                            {
                                type = "Hexagon";
                            }
                            else if (newCableLine.GetPoint2dAt(1).X > newCableLine.GetPoint2dAt(2).X && newCableLine.GetPoint2dAt(3).X < newCableLine.GetPoint2dAt(4).X || newCableLine.GetPoint2dAt(1).X < newCableLine.GetPoint2dAt(2).X && newCableLine.GetPoint2dAt(3).X > newCableLine.GetPoint2dAt(4).X)
                            {
                                type = "Feather";
                            }
                            else
                            {
                                // Reached when vertices 3 and 4 share an X while vertices 1 and 2
                                // do not.
                                type = "Rounded";
                            }
                            // Entry 0 of an application's xdata is the registered application
                            // name, so entry 1 is read as the cable name. The buffer needs at
                            // least two entries.
                            string cableName = cableNamePairBuffer.AsArray()[1].Value.ToString();
                            FeatherArrowInfo info = new FeatherArrowInfo();
                            info.CableName = cableName;
                            info.Type = type;
                            info.StartX = newCableLine.GetPoint2dAt(0).X;
                            info.StartY = newCableLine.GetPoint2dAt(0).Y;
                            // Left when vertex 2 lies to the right of vertex 1. Equal X values
                            // give Right, though that case is already classed as Rectangle above.
                            if (newCableLine.GetPoint2dAt(1).X < newCableLine.GetPoint2dAt(2).X)
                            {
                                info.Position = "Left";
                            }
                            else
                            {
                                info.Position = "Right";
                            }

                            TypedValue[] filterlist = new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") };

                            // A fresh selection of every block reference in the drawing is made
                            // for each label polyline.
                            PromptSelectionResult impliedSelectionResult = acEd.SelectAll(new SelectionFilter(filterlist));
                            if (impliedSelectionResult.Value == null)
                            {
                                acEd.WriteMessage("\nNo Blocks found in this drawing !");
                                // Leaves the whole handler: the transaction is disposed without
                                // Commit, and no spreadsheet is written.
                                return;
                            }

                            foreach (ObjectId objId in impliedSelectionResult.Value.GetObjectIds())
                            {
                                BlockReference br = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                                Extents3d ext1 = br.GeometricExtents;
                                // The first block reference whose extents contain the label's
                                // start point wins, because of the break below.
                                bool isInside = StaticGeometry.IsPointInsideExtends3d(new Point3d(info.StartX, info.StartY, 0), ext1);
                                if (isInside)
                                {
                                    // Direction comes from which side edge of the block the start
                                    // point is nearer. With extents X 100 to 140, a start at 105
                                    // gives IN, 130 gives OUT, and an exact tie at 120 gives OUT.
                                    if (Math.Abs(info.StartX - ext1.MinPoint.X) < Math.Abs(info.StartX - ext1.MaxPoint.X))
                                    {
                                        info.Direction = "IN";
                                    }
                                    else
                                    {
                                        info.Direction = "OUT";
                                    }
                                    info.Connector = StaticGeometry.GetConnectorInfo(br, new Point3d(info.StartX, info.StartY, 0));
                                    break;
                                }
                            }
                            // Added even when no block contains the start point. In that case
                            // Direction and Connector keep their defaults.
                            featherArrows.Add(info);
                        }
                        else
                        {
                            // Each vertex becomes a row named by the cable counter and the vertex
                            // index. For example, vertex 4 of the third plain cable gets Sysname
                            // "003" and Description "04".
                            for (int i = 0; i < newCableLine.NumberOfVertices; i++)
                            {
                                GalririoItemCoordinates coordinates = new GalririoItemCoordinates();
                                AvcadItem item = new AvcadItem();
                                item.Type = "Cable";
                                item.Sysname = cableCount.ToString("D3");
                                item.Description = i.ToString("D2");
                                item.Manufacturer = "";
                                item.Model = "";
                                item.Note = "";
                                item.Power = "";
                                item.Location = "";
                                item.IP = "";
                                coordinates.Item = item;
                                coordinates.X = newCableLine.GetPoint2dAt(i).X;
                                coordinates.Y = newCableLine.GetPoint2dAt(i).Y;
                                coordinates.Filters = new List<string>();
                                galririoItemCoordinates.Add(coordinates);
                            }
                            cableCount += 1;
                        }
                    }
                }

                // Collects the MText labels carrying this application's xdata. Each one becomes a
                // label row.
                List<ObjectId> allMtexts = Scheme_Manager.CableList.CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");
                foreach (ObjectId id in allMtexts)
                {
                    MText text = (MText)tr.GetObject(id, OpenMode.ForRead);
                    ResultBuffer cableNamePairBuffer = text.GetXDataForApplication("BELDAVIOMarkCablesReport");
                    if (cableNamePairBuffer != null)
                    {
                        Regex rgx = new Regex(@"([a-zA-z0-9., -/\\]+)?([|])?");
                        TypedValue modelType = cableNamePairBuffer.AsArray()[0];
                        TypedValue groupInfo = cableNamePairBuffer.AsArray()[1];
                        // The buffer must have at least four entries, or AsArray()[3] throws. No
                        // try surrounds this loop, so the exception leaves the handler before any
                        // export.
                        string part = cableNamePairBuffer.AsArray()[2].Value.ToString();
                        string description = cableNamePairBuffer.AsArray()[3].Value.ToString();
                        GalririoItemCoordinates coordinates = new GalririoItemCoordinates();
                        AvcadItem item = new AvcadItem();
                        // Label-shape records are matched to a label by exact equality between the
                        // cable name from the polyline's xdata and the MText's Contents.
                        List<FeatherArrowInfo> feathersForThisCable = featherArrows.Where(x => x.CableName == text.Contents).ToList();
                        if (feathersForThisCable.Count > 0)
                        {
                            // When label shapes exist, the label row takes the shape type of the
                            // first match, such as Arrow or Hexagon, instead of "Cable Label".
                            item.Type = feathersForThisCable[0].Type;
                        }
                        else
                        {
                            item.Type = "Cable Label";
                        }
                        item.Sysname = text.Contents;
                        item.Description = description;
                        item.Manufacturer = "";
                        item.Model = part;
                        item.Note = "";
                        item.Power = "";
                        item.Location = "";
                        item.IP = "";
                        coordinates.Item = item;
                        coordinates.X = text.Location.X;
                        coordinates.Y = text.Location.Y;
                        coordinates.Filters = new List<string>();
                        galririoItemCoordinates.Add(coordinates);

                        // One row per matched shape, placed right after its label row. Position
                        // goes in Description, Direction in Model, and the connector's Sysname and
                        // Description in Note.
                        for (int i = 0; i < feathersForThisCable.Count; i++)
                        {
                            GalririoItemCoordinates featherCoord = new GalririoItemCoordinates();
                            AvcadItem featherItem = new AvcadItem();
                            featherItem.Sysname = text.Contents;
                            featherItem.Type = "FeatherArrowInfo";
                            featherItem.Description = feathersForThisCable[i].Position;
                            featherItem.Manufacturer = "";
                            featherItem.Model = feathersForThisCable[i].Direction;
                            // Without an enclosing block's connector, Note is left unassigned.
                            if (feathersForThisCable[i].Connector != null)
                                featherItem.Note = feathersForThisCable[i].Connector.Sysname + " " + feathersForThisCable[i].Connector.Description;
                            featherItem.Power = "";
                            featherItem.Location = "";
                            featherItem.IP = "";
                            featherCoord.Item = featherItem;
                            featherCoord.X = feathersForThisCable[i].StartX;
                            featherCoord.Y = feathersForThisCable[i].StartY;
                            featherCoord.Filters = new List<string>();
                            galririoItemCoordinates.Add(featherCoord);
                        }
                    }
                }
                // Commit only closes the transaction here, since every object was opened ForRead.
                tr.Commit();
            }

            // These names and their order are passed unchanged to the spreadsheet export, together
            // with the rows.
            List<string> allProperties = new List<string>();
            allProperties.Add("Type");
            allProperties.Add("Counter");
            allProperties.Add("Sysname");
            allProperties.Add("Manufacturer");
            allProperties.Add("Model");
            allProperties.Add("Description");
            allProperties.Add("Filters");
            allProperties.Add("X");
            allProperties.Add("Y");
            allProperties.Add("Location");
            allProperties.Add("BlockWidth");
            allProperties.Add("PanelWidth");
            allProperties.Add("ConnectorsIns");
            allProperties.Add("DistancesIns");
            allProperties.Add("ConnectorsOuts");
            allProperties.Add("DistancesOuts");
            allProperties.Add("BlockHeight");
            allProperties.Add("Note");

            Scheme_Manager.Excel.WorkWithExcel.ExportCoordinatesSpreadSheet(galririoItemCoordinates, allProperties, "Coordinates");
            #endregion
        }

        /// <summary>
        /// Returns the text of each attribute whose tag contains "OPTION" but not "HARD OPTION", in
        /// attribute order. The match is case-sensitive, so "Option" is not picked up. An empty
        /// list means no options.
        /// </summary>
        public static List<string> GetSoftOptionsData(BlockReference br, Transaction tr)
        {
            List<string> data = new List<string>();
            AttributeCollection attcol = br.AttributeCollection;
            foreach (ObjectId attId in attcol)
            {
                AttributeReference attRef = (AttributeReference)tr.GetObject(attId, Teigha.DatabaseServices.OpenMode.ForRead);
                if (attRef.Tag.Contains("OPTION") && !attRef.Tag.Contains("HARD OPTION"))
                {
                    data.Add(attRef.TextString);
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the text of each attribute whose tag contains "HARD OPTION", in attribute order.
        /// The case-sensitive match is the counterpart of GetSoftOptionsData's test, so each
        /// attribute can land in at most one of the two lists.
        /// </summary>
        public static List<string> GetHardOptionsData(BlockReference br, Transaction tr)
        {
            List<string> data = new List<string>();
            AttributeCollection attcol = br.AttributeCollection;
            foreach (ObjectId attId in attcol)
            {
                AttributeReference attRef = (AttributeReference)tr.GetObject(attId, Teigha.DatabaseServices.OpenMode.ForRead);
                if (attRef.Tag.Contains("HARD OPTION"))
                {
                    data.Add(attRef.TextString);
                }
            }
            return data;
        }

        /// <summary>
        /// Accepts either comma or dot as the decimal mark by turning commas into dots, then parses
        /// with a dot separator. For example, "3,5" gives 3.5, and "abc" gives defaultValue. value
        /// must not be null, because Replace is called on it.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            value = value.Replace(",", ".");
            double result;
            if (!double.TryParse(value, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "." }, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        #endregion
        /// <summary>
        /// Divides the input by 25.4. For example, 50.8 gives 2.
        /// </summary>
        private double InchesToMM(double value)
        {
            return value / 25.4;
        }

        #region [Equipment List events]

        /// <summary>
        /// Selects in the editor the selected device's blocks together with every device reachable
        /// from it through the cable list, in both directions. Nothing happens when no row is
        /// selected.
        /// </summary>
        private void HighlightItemsClick(object sender, RoutedEventArgs e)
        {
            Scheme_Manager.EquipmentList.EquipmentItems selectedItem = (Scheme_Manager.EquipmentList.EquipmentItems)Equipment_Datagrid.SelectedItem;
            if (selectedItem != null)
            {
                string sysname = selectedItem.Sysname;
                List<string> upstreamDevices = new List<string>();
                List<string> downstreamDevices = new List<string>();
                List<Scheme_Manager.CableList.CableListItem> cableList = new List<Scheme_Manager.CableList.CableListItem>();
                // The cable grid rows are copied into a list so the recursive walk works on a
                // fixed snapshot.
                foreach (Scheme_Manager.CableList.CableListItem item in CableList_Datagrid.Items)
                {
                    cableList.Add(item);
                }
                // With "OUT", the walk follows cables whose SysnameIn is the current device and
                // collects their SysnameOut ends, one hop after another.
                GetConnectedDevices(cableList, sysname, "OUT", upstreamDevices);
                GetConnectedDevices(cableList, sysname, "IN", downstreamDevices);

                // Each device name is looked up by scanning the drawing. The keys of each result
                // are the object ids passed to the selection.
                var allObjectIds = ScanDrawingToFindBlock(sysname).Keys.ToList();
                foreach (string device in upstreamDevices)
                {
                    allObjectIds.AddRange(ScanDrawingToFindBlock(device).Keys.ToList());
                }
                foreach (string device in downstreamDevices)
                {
                    allObjectIds.AddRange(ScanDrawingToFindBlock(device).Keys.ToList());
                }
                Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acEd = acDoc.Editor;
                // Replaces the editor's current pick-first selection with the collected ids.
                acEd.SetImpliedSelection(allObjectIds.ToArray());
            }
        }

        /// <summary>
        /// Depth-first walk over the cable list. It adds each newly reached device and then
        /// recurses from it, and the Contains check stops cycles from looping forever. For example,
        /// cables A→B and B→C with side "OUT" from A collect B, then C. A side other than "OUT" or
        /// "IN" collects nothing.
        /// </summary>
        private void GetConnectedDevices(List<Scheme_Manager.CableList.CableListItem> cableList, string sysname, string side, List<string> connectedDevices)
        {
            foreach (Scheme_Manager.CableList.CableListItem item in cableList)
            {
                if (side == "OUT")
                {
                    if (item.SysnameIn == sysname)
                    {
                        if (!connectedDevices.Contains(item.SysnameOut))
                        {
                            connectedDevices.Add(item.SysnameOut);
                            GetConnectedDevices(cableList, item.SysnameOut, side, connectedDevices);
                        }
                    }
                }
                if (side == "IN")
                {
                    if (item.SysnameOut == sysname)
                    {
                        if (!connectedDevices.Contains(item.SysnameIn))
                        {
                            connectedDevices.Add(item.SysnameIn);
                            GetConnectedDevices(cableList, item.SysnameIn, side, connectedDevices);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the window while the rectangle-drawing object is created with the selected row's
        /// model name and the layer name, then shows the window again. Nothing happens when no
        /// equipment row is selected.
        /// </summary>
        private void DrawModelClick(object sender, RoutedEventArgs e)
        {
            if (Equipment_Datagrid.SelectedItem is Scheme_Manager.EquipmentList.EquipmentItems selectedItem)
            {
                this.Hide();
                ixsato.Customization.DrawRectangleWithText drawRectangle = new ixsato.Customization.DrawRectangleWithText(selectedItem.Model, "GalririoModelLayer");
                this.Show();
            }
        }

        #endregion

        #region [Settings]

        /// <summary>
        /// Values below blockWidthConstant, or text that cannot be parsed, become
        /// blockWidthConstant. Half of the width is stored. For example, typing 40 saves 20.
        /// </summary>
        private void BlockWidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(BlockWidthTextBox.Text, blockWidthConstant);
            if (value < blockWidthConstant)
            {
                value = blockWidthConstant;
            }
            ixsato.SHARED.SharedData.Length = value / 2;
            ixsato.Properties.Settings.Default.BlockWidth = value / 2;
            ixsato.Properties.Settings.Default.Save();
        }

        private void SpaceHeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Parsed with a fallback of 4, and anything below 4 is raised to 4. The value is
            // stored unchanged in both the shared data and the saved settings.
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(SpaceHeightTextBox.Text, 4);
            if (value < 4)
            {
                value = 4;
            }
            ixsato.SHARED.SharedData.Height = value;
            ixsato.Properties.Settings.Default.SpaceHeight = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void AddFirstLastSpaceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. Value throws if the box is in the null, indeterminate
            // state.
            bool value = AddFirstLastSpaceCheckBox.IsChecked.Value;
            ixsato.SHARED.SharedData.AddFLSpace = value;
            ixsato.Properties.Settings.Default.AddFirstLastSpace = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void LeftSideLabelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reads CableLeftOffsetTextBox. Values below 1, or unparsable text, become 1 before
            // being saved as the left-side label offset.
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(CableLeftOffsetTextBox.Text, 1);
            if (value < 1)
            {
                value = 1;
            }
            ixsato.SHARED.SharedData.LSLabel = value;
            ixsato.Properties.Settings.Default.LeftSideLabel = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void RightSideLabelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reads CableRightOffsetTextBox, with the same minimum of 1 as the left-side offset.
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(CableRightOffsetTextBox.Text, 1);
            if (value < 1)
            {
                value = 1;
            }
            ixsato.SHARED.SharedData.RSLabel = value;
            ixsato.Properties.Settings.Default.RightSideLabel = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void BlockSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Stores 16 while the box shows 32, which keeps the halving rule of the width handler:
            // 32 / 2 = 16.
            ixsato.SHARED.SharedData.Length = 16;
            ixsato.Properties.Settings.Default.BlockWidth = 16;
            BlockWidthTextBox.Text = "32";
            ixsato.Properties.Settings.Default.Save();
        }

        private void ConnectorSettingsSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Restores the minimum space height of 4 in the shared data, the saved settings and
            // the text box.
            ixsato.SHARED.SharedData.Height = 4;
            ixsato.Properties.Settings.Default.SpaceHeight = 4;
            SpaceHeightTextBox.Text = "4";
            ixsato.Properties.Settings.Default.Save();
        }

        private void VerticalOffsetSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Restores the unchecked state in the shared data, the saved settings and the
            // checkbox.
            ixsato.SHARED.SharedData.AddFLSpace = false;
            ixsato.Properties.Settings.Default.AddFirstLastSpace = false;
            AddFirstLastSpaceCheckBox.IsChecked = false;
            ixsato.Properties.Settings.Default.Save();
        }

        private void LabelsOffsetDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets both label offsets to their minimum of 1, in the shared data, the saved
            // settings and the two text boxes.
            ixsato.SHARED.SharedData.LSLabel = 1;
            ixsato.Properties.Settings.Default.LeftSideLabel = 1;
            ixsato.SHARED.SharedData.RSLabel = 1;
            ixsato.Properties.Settings.Default.RightSideLabel = 1;
            CableLeftOffsetTextBox.Text = "1";
            CableRightOffsetTextBox.Text = "1";
            ixsato.Properties.Settings.Default.Save();
        }

        private void PatchPanelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clamped up to defaultPanelValue. Unlike the block width, the value is saved without
            // halving and only to the saved settings, not to the shared data.
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(PatchPanelTextBox.Text, defaultPanelValue);
            if (value < defaultPanelValue)
            {
                value = defaultPanelValue;
            }
            ixsato.Properties.Settings.Default.PatchPanelWidth = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void TerminationPanelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same clamp and save as the patch panel width, but written to TerminationPanelWidth.
            double value = global::BELDAVIO.Additional.SQLite.GetDouble(TerminationPanelTextBox.Text, defaultPanelValue);
            if (value < defaultPanelValue)
            {
                value = defaultPanelValue;
            }
            ixsato.Properties.Settings.Default.TerminationPanelWidth = value;
            ixsato.Properties.Settings.Default.Save();
        }

        private void PatchPanelSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Restores defaultPanelValue and writes it back into the text box as text.
            ixsato.Properties.Settings.Default.PatchPanelWidth = defaultPanelValue;
            PatchPanelTextBox.Text = defaultPanelValue.ToString();
            ixsato.Properties.Settings.Default.Save();
        }

        private void TerminationPanelSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Restores defaultPanelValue for the termination panel width and writes it back into
            // its text box.
            ixsato.Properties.Settings.Default.TerminationPanelWidth = defaultPanelValue;
            TerminationPanelTextBox.Text = defaultPanelValue.ToString();
            ixsato.Properties.Settings.Default.Save();
        }

        private void CableLeftOffsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CableRightOffsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void FeatherLeftOffsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void FeatherRightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CableLeftOffsetSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CableRightOffsetSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FeatherLeftOffsetSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FeatherRightOffsetSettingsDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
