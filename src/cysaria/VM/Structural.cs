using System.Collections.ObjectModel;
using Teigha.DatabaseServices;

namespace cysaria.VM
{
    /// <summary>
    /// The Structural window's list: one row per raster image in model space that carries
    /// "CysaRiaGroups" xdata.
    /// </summary>
    public class Structural
    {
        public ObservableCollection<StructuralGroup> StructuralItems { get; } = new ObservableCollection<StructuralGroup>();

        public Structural()
        {
            UpdateStructural();
        }

        /// <summary>
        /// Reads the list again from the active drawing. The xdata holds the app name, then
        /// Sysname, Description, Quantity and Size ("WxH").
        /// </summary>
        public void UpdateStructural()
        {
            StructuralItems.Clear();
            Database db = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in btr)
                {
                    if (id.ObjectClass.Name != "AcDbRasterImage") continue;
                    ResultBuffer rb = tr.GetObject(id, OpenMode.ForRead).GetXDataForApplication("CysaRiaGroups");
                    if (rb == null) continue;
                    TypedValue[] xdatas = rb.AsArray();
                    StructuralItems.Add(new StructuralGroup
                    {
                        ID = id,
                        Sysname = xdatas[1].Value.ToString(),
                        Description = xdatas[2].Value.ToString(),
                        Quantity = xdatas[3].Value.ToString(),
                        Size = xdatas[4].Value.ToString()
                    });
                }
                tr.Commit();
            }
        }
    }

    /// <summary>
    /// One inserted image: its id and the values kept in its xdata.
    /// </summary>
    public class StructuralGroup
    {
        public ObjectId ID { get; set; }
        public string Sysname { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Size { get; set; }
    }
}
