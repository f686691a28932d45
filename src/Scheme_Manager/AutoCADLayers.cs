/*
 * Makes sure the active drawing has the layers the scheme tools draw on, creating any that are
 * missing with default properties. One overload uses a fixed list of device and cable layer names.
 * The other expands caller-supplied cable types into base, note and connector layers. Both return
 * at once when no document is active, and neither changes a layer that already exists.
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

namespace Scheme_Manager
{
    public static class AutoCADLayers
    {
        /// <summary>
        /// Добавление слоёв, если их нет
        /// </summary>
        public static void AddLayers()
        {
            // Cable types come in triples of base name, "_Note" and "_Conn"; the five device
            // layers and "Comment" stand alone.
            List<string> CableLayers = new List<string>()
            {
                //Название прибора
                "Device_Sysname",
                //Производитель прибора
                "Device_Manuf",
                //Модель прибора
                "Device_Model",
                //Комментарий
                "Device_Comment",
                //Рамка
                "Device_Border",
                
                //Видео-аналоговый сигнал
                "VideoA", "VideoD", "AudioA", "AudioD",
                "LAN", "CTRL", "PWR", "Sync", 
                "VideoA_Note", "VideoD_Note", "AudioA_Note", "AudioD_Note",
                "LAN_Note", "CTRL_Note", "PWR_Note", "Sync_Note",
                "VideoA_Conn", "VideoD_Conn", "AudioA_Conn", "AudioD_Conn",
                "LAN_Conn", "CTRL_Conn", "PWR_Conn", "Sync_Conn",
                "Comment",
                "Fibre", "Fibre_Note", "Fibre_Conn",
                "Data", "Data_Note", "Data_Conn",
                "PoE", "PoE_Note", "PoE_Conn",
                "RF", "RF_Note", "RF_Conn",
                "Hybrid", "Hybrid_Note", "Hybrid_Conn",
                "Intercom", "Intercom_Note", "Intercom_Conn"
            };

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The lock is held for the whole loop, so all new layers go in through one transaction
            // and are committed together at the end.
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    for (int i = 0; i < CableLayers.Count(); i++)
                    {
                        LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                        // Names already in the layer table are skipped, so repeated calls only add
                        // what is missing.
                        if (lt.Has(CableLayers.ElementAt(i)) == true) continue;

                        else
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            ltr.Name = CableLayers.ElementAt(i);
                            // The table stays read-only until a layer really has to be added;
                            // UpgradeOpen switches it to write just before Add.
                            lt.UpgradeOpen();
                            ObjectId id = lt.Add(ltr);
                            tr.AddNewlyCreatedDBObject(ltr, true);
                        }
                    }
                    tr.Commit();
                }
            }

        }

        public static void AddLayers(List<string> CustomLayers)
        {
            // Each custom name gives three layers: "Audio" gives "Audio", "Audio_Note" and
            // "Audio_Conn". An empty list adds nothing.
            List<string> Layers = new List<string>();
            foreach (string layer in CustomLayers)
            {
                Layers.Add(layer);
                Layers.Add(layer + "_Note");
                Layers.Add(layer + "_Conn");
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            for (int i = 0; i < Layers.Count(); i++)
            {
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                        // Here each name gets its own lock and transaction. Leaving through
                        // continue disposes the transaction unchanged. A name repeated in the
                        // input is found here on its second pass, because the first pass already
                        // committed it.
                        if (lt.Has(Layers.ElementAt(i)) == true) continue;

                        else
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            ltr.Name = Layers.ElementAt(i);
                            lt.UpgradeOpen();
                            ObjectId id = lt.Add(ltr);
                            tr.AddNewlyCreatedDBObject(ltr, true);
                            // The commit sits inside the add branch, so each new layer is saved
                            // before the next name is checked.
                            tr.Commit();
                        }
                    }
                }
            }
        }

    }
}
