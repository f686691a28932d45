using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Teigha.DatabaseServices;

namespace BELDAVIO.BELDAVIO.Excel
{
    /// <summary>
    /// The devices of other drawings for the BELDAVIO window's DWG tab: each block reference
    /// with a SYSNAME becomes a row, checked against the library and the active drawing as the
    /// Scheme Manager's Excel rows are.
    /// </summary>
    public static class DrawingDevices
    {
        public static List<SMExcelItem> Read(Database db)
        {
            List<SMExcelItem> devices = new List<SMExcelItem>();
            List<ObjectId> ids = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                    if (id.ObjectClass.Name == "AcDbBlockReference") ids.Add(id);
                tr.Commit();
            }
            foreach (ObjectId id in ids)
            {
                string sysname = SMExcelItemViewModel.GetAttributeFromBlock(db, id, "SYSNAME");
                if (sysname == "") continue;
                devices.Add(new SMExcelItem
                {
                    Sysname = sysname,
                    Model = SMExcelItemViewModel.GetAttributeFromBlock(db, id, "MODEL"),
                    Location = SMExcelItemViewModel.GetAttributeFromBlock(db, id, "LOCATION"),
                    IP = SMExcelItemViewModel.GetAttributeFromBlock(db, id, "IP"),
                    Quantity = 1
                });
            }
            return devices;
        }

        public static List<SMExcelItem> Check(IEnumerable<string> paths, Database current)
        {
            List<SMExcelItem> inDrawing = Read(current);
            List<SMExcelItem> items = new List<SMExcelItem>();
            foreach (string path in paths)
            {
                using (Database source = new Database(false, true))
                {
                    source.ReadDwgFile(path, System.IO.FileShare.Read, true, null);
                    items.AddRange(Read(source));
                }
            }
            foreach (SMExcelItem item in items)
            {
                string manufacturer = item.Model.Split(' ')[0];
                string model = string.Join(" ", item.Model.Split(' ').Skip(1));
                string count = Additional.SQLite.GetInfoSQLite(manufacturer, "SELECT COUNT(1) FROM Full_Table WHERE Manufacturer = @manufacturer AND Model=@model",
                    new SQLiteParameter("@manufacturer", manufacturer), new SQLiteParameter("@model", model));
                if (count == "0" || count == "")
                    item.State = "Not In Database";
                else if (inDrawing.Any(x => x.Sysname == item.Sysname))
                    item.State = inDrawing.Any(x => x.Sysname == item.Sysname && x.Model == item.Model) ? "OK" : "Different Model";
            }
            return items;
        }
    }
}
