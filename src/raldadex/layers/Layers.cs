using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;

namespace raldadex.layers
{
    public static class Layers
    {
        /// <summary>
        /// Adds a layer with the given name if the drawing has none, locking the document first
        /// because the layer table is written. The transaction is committed whether or not a layer
        /// was added.
        /// </summary>
        public static void CreateLayerIfNotExists(Document doc, Database db, string layerName)
        {
            using (var docLock = doc.LockDocument())
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                    if (!lt.Has(layerName))
                    {
                        using (LayerTableRecord ltr = new LayerTableRecord())
                        {
                            ltr.Name = layerName;
                            // The layer table is upgraded to write only when a layer has to be
                            // added.
                            lt.UpgradeOpen();
                            lt.Add(ltr);
                            tr.AddNewlyCreatedDBObject(ltr, true);
                        }
                    }

                    tr.Commit();
                }
            }
        }
    }
}
