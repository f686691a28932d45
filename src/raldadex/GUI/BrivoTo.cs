/*
 * Turns AvcadItemsMethods.GetAllItems into Table rows, one per item with quantity 1. It also
 * measures the vertical span of everything in model space.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Bricscad.ApplicationServices;
using raldadex.Classes;
using Scheme_Manager;
using Teigha.DatabaseServices;

namespace raldadex.GUI
{
    /// <summary>
    /// The equipment of the active drawing (devices, chassis, panels and racks, as
    /// AvcadItemsMethods reads them) as rows of the Table window, one piece each.
    /// </summary>
    public class BrivoTo
    {
        public ObservableCollection<GalririoItem> GalririoItems { get; set; }

        public BrivoTo()
        {
            // Only the part of Sysname before the first "|||" is kept, so "AMP1|||rack" gives
            // "AMP1". Trim removes the space left when Manufacturer is empty.
            GalririoItems = new ObservableCollection<GalririoItem>(AvcadItemsMethods.GetAllItems().Select(x => new GalririoItem
            {
                Type = x.Type,
                Sysname = x.Sysname.Split(new string[] { "|||" }, StringSplitOptions.None).ElementAt(0),
                Description = x.Description,
                Model = (x.Manufacturer + " " + x.Model).Trim(),
                Location = x.Location,
                Quantity = "1",
                IP = x.IP,
                Power = x.Power
            }));
        }

        /// <summary>
        /// The height of everything in model space, 0 when it is empty.
        /// </summary>
        public double getHeight()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Starting from the opposite extremes makes the first measured entity's extents
            // replace both values.
            double minY = double.MaxValue, maxY = double.MinValue;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in ms)
                {
                    // An entity whose extents cannot be computed throws here and is skipped.
                    try
                    {
                        Extents3d ext = ((Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                        minY = Math.Min(minY, ext.MinPoint.Y);
                        maxY = Math.Max(maxY, ext.MaxPoint.Y);
                    }
                    catch (Exception) { }
                }
                tr.Commit();
            }
            // With nothing measured, minY stays above maxY and the result is 0. A single
            // horizontal line also gives 0, because maxY equals minY.
            return maxY > minY ? maxY - minY : 0;
        }
    }
}
