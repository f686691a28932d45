using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Bricscad.ApplicationServices;
using SpreadsheetLight;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace BELDAVIO.Visio
{
    /// <summary>
    /// The schematic import of the BELDAVIO window's Excel tab: reads the sheet that the Scheme
    /// Manager's coordinates export writes, and draws the panel rows of it.
    /// </summary>
    public static class Visio
    {
        /// <summary>
        /// One item per row below the header, in sheet order, from the export's columns: Type,
        /// Counter, Sysname, Manufacturer, Model, Description, Filters, X, Y, Location,
        /// BlockWidth, PanelWidth, ConnectorsIns, DistancesIns, ConnectorsOuts, DistancesOuts,
        /// BlockHeight and Note. The export counts its rows from 1, so the item at index Counter
        /// is the row after the one that names it.
        /// </summary>
        public static List<GalririoItemCoordinates> GetVisioData(string xlsxPath)
        {
            List<GalririoItemCoordinates> items = new List<GalririoItemCoordinates>();
            using (SLDocument sl = new SLDocument(xlsxPath))
            {
                // The export names its sheet; a sheet without that name is read from its first one.
                sl.SelectWorksheet("Coordinates");
                SLWorksheetStatistics stat = sl.GetWorksheetStatistics();
                for (int r = 2; r <= stat.EndRowIndex; r++)
                {
                    items.Add(new GalririoItemCoordinates
                    {
                        Type = sl.GetCellValueAsString(r, 1),
                        Counter = sl.GetCellValueAsString(r, 2),
                        Sysname = sl.GetCellValueAsString(r, 3),
                        Manufacturer = sl.GetCellValueAsString(r, 4),
                        Model = sl.GetCellValueAsString(r, 5),
                        Description = sl.GetCellValueAsString(r, 6),
                        Filters = Split(sl.GetCellValueAsString(r, 7), ", "),
                        X = XmlConvert.ToDouble(sl.GetCellValueAsString(r, 8)),
                        Y = XmlConvert.ToDouble(sl.GetCellValueAsString(r, 9)),
                        Location = sl.GetCellValueAsString(r, 10),
                        // The export writes no IP or power: they are empty, and the import takes
                        // a device's power from the library.
                        IP = "",
                        Power = "",
                        BlockWidth = XmlConvert.ToDouble(sl.GetCellValueAsString(r, 11)),
                        PanelWidth = XmlConvert.ToDouble(sl.GetCellValueAsString(r, 12)),
                        ConnectorsIn = Split(sl.GetCellValueAsString(r, 13), "----"),
                        ConnectorsInDistances = Split(sl.GetCellValueAsString(r, 14), "----").Select(XmlConvert.ToDouble).ToList(),
                        ConnectorsOut = Split(sl.GetCellValueAsString(r, 15), "----"),
                        ConnectorsOutDistances = Split(sl.GetCellValueAsString(r, 16), "----").Select(XmlConvert.ToDouble).ToList(),
                        BlockHeight = XmlConvert.ToDouble(sl.GetCellValueAsString(r, 17)),
                        // The export writes a cable end's connector, "sysname description", as
                        // the note of its row.
                        FeatherNote = sl.GetCellValueAsString(r, 18)
                    });
                }
            }
            return items;
        }

        private static List<string> Split(string text, string separator) =>
            text == "" ? new List<string>() : text.Split(new[] { separator }, StringSplitOptions.None).ToList();

        /// <summary>
        /// Draws one connector row of a patch panel with its reference at the item's point, as
        /// CreatePanel.CreatePatch draws a row: the export writes one row per connector, its
        /// Sysname as "name|||number|||type", its Model as "Width w, Depth d, Height h" (h in mm,
        /// 44 a unit) and its Description as "Size is n, connectors type t".
        /// </summary>
        public static void CreatePatch(Transaction tr, GalririoItemCoordinates item, string A, string B) =>
            Panel(tr, item, ixsato.Properties.Settings.Default.PatchPanelWidth, global::CreatePanel.CreatePatch.MultipleConnector, A, B,
                "PATCH", "Patch", "QUANTITY", Regex.Match(item.Description, @"Size is (\d+)").Groups[1].Value);

        /// <summary>
        /// Draws one connector row of a termination panel as CreatePanel.CreateTerm draws a row;
        /// the Description is "Connectors: t1, t2, ...".
        /// </summary>
        public static void CreateTerm(Transaction tr, GalririoItemCoordinates item, string A, string B) =>
            Panel(tr, item, ixsato.Properties.Settings.Default.TerminationPanelWidth, global::CreatePanel.CreateTerm.MultipleConnector, A, B,
                "TERM", "Term", "FULL DESCRIPTION", item.Description.Replace("Connectors: ", "").Replace(", ", ",") + ",");

        /// <summary>
        /// A block for the row holding the connector that rows (the panel's MultipleConnector)
        /// draws for the row's number; the Sysname gives the panel's name, that number and the
        /// connector type.
        /// </summary>
        private static void Panel(Transaction tr, GalririoItemCoordinates item, double width,
            Func<string, double, DBObjectCollection, double, int, string, string, string, DBObjectCollection> rows, string A, string B,
            string tag, string layer, string sizeTag, string sizeText)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string[] name = item.Sysname.Split(new[] { "|||" }, StringSplitOptions.None);
            LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
            foreach (string suffix in new[] { "Name", "Number", "Conn", "Border", "Direction" })
            {
                if (lt.Has(layer + suffix)) continue;
                LayerTableRecord ltr = new LayerTableRecord();
                ltr.Name = layer + suffix;
                lt.Add(ltr);
                tr.AddNewlyCreatedDBObject(ltr, true);
            }

            // Each row has its own block, name_1, name_2, ...
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            string blockName = name[0] + "_1";
            while (bt.Has(blockName))
            {
                int separatorIndex = blockName.LastIndexOf('_');
                blockName = blockName.Substring(0, separatorIndex) + "_" + (Convert.ToInt32(blockName.Substring(separatorIndex + 1)) + 1);
            }
            BlockTableRecord btr = new BlockTableRecord();
            btr.Name = blockName;
            btr.Explodable = true;
            bt.Add(btr);
            tr.AddNewlyCreatedDBObject(btr, true);
            foreach (Entity ent in rows(name[0], width, new DBObjectCollection(), 0, Convert.ToInt32(name[1]) - 1, "F", A, B))
            {
                btr.AppendEntity(ent);
                tr.AddNewlyCreatedDBObject(ent, true);
            }

            BlockReference br = DrawRack.BlockItself.Insert(tr, db, btr, new Point3d(item.X, item.Y, 0));

            Match size = Regex.Match(item.Model, "Width (.*), Depth (.*), Height (\\d+)", RegexOptions.IgnoreCase);
            new AttributeAdd(new AttributeDefinition(), 1.8, tag + "NAME", name[0], layer + "Name", new Point3d(-1, -1.8, 0), false, btr, tr, br);
            new AttributeAdd(new AttributeDefinition(), 1.8, "LOCATION", item.Location, layer + "Name", new Point3d(-1, -1.8, 0), true, btr, tr, br);
            new AttributeAdd(new AttributeDefinition(), 1.8, sizeTag, sizeText, layer + "Name", new Point3d(-1, -1.8, 0), true, btr, tr, br);
            new AttributeAddFront(new AttributeDefinition(), 1.5, "TYPE", name[2], layer + "Conn", new Point3d(-(width / 2) - 1.7, -4, 0), false, btr, tr, br);
            new AttributeAdd(new AttributeDefinition(), 1.8, tag + "HEIGHT", (Convert.ToInt32(size.Groups[3].Value) / 44).ToString(),
                layer + "Name", new Point3d(-1, -1.8, 0), true, btr, tr, br);
            new AttributeAdd(new AttributeDefinition(), 1.8, tag + "WIDTH", size.Groups[1].Value, layer + "Name", new Point3d(-1, -1.8, 0), true, btr, tr, br);
            new AttributeAdd(new AttributeDefinition(), 1.8, tag + "DEPTH", size.Groups[2].Value, layer + "Name", new Point3d(-1, -1.8, 0), true, btr, tr, br);
        }
    }
}
