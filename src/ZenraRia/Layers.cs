/*
 * Creates a layer with default properties in the given database when no layer of that name exists;
 * an existing name leaves the layer table unchanged.
 */
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZenraRia
{
    public static class Layers
    {
        public static void CreateLayerIfNotExists(Database acCurDb, string layerName)
        {
                using (var tr = acCurDb.TransactionManager.StartTransaction())
                {
                    var lt = tr.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;
                    var acLyrTblRec = lt;
                    var layerName2 = layerName;
                    // The table is upgraded to write only when a record must be added, and the
                    // transaction is committed either way.
                    if (!acLyrTblRec.Has(layerName2))
                    {
                        using (var newLt = new LayerTableRecord())
                        {
                            newLt.Name = layerName2;
                            lt.UpgradeOpen();
                            lt.Add(newLt);
                            tr.AddNewlyCreatedDBObject(newLt, true);
                        }
                    }

                    tr.Commit();
                }
        }
    }
}
