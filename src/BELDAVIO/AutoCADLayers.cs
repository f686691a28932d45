/*
 * Creates named layers in the active BricsCAD drawing. The names come either from a fixed built-in
 * list or from base names supplied by the caller. Both overloads get the active document and
 * return silently if there is none. For each name they lock the document, open a transaction and
 * read the layer table. They add a new layer record only when the name is missing, so existing
 * layers are left untouched and repeated calls add nothing new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using System.Windows.Controls;
using System.Windows;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

namespace BELDAVIO
{
    public static class AutoCADLayers
    {
        /// <summary>
        /// Parameterless overload that uses a hard-coded list of 58 distinct layer names, covering
        /// device text, signal types with their _Note and _Conn variants, and rack and frame parts.
        /// </summary>
        public static void AddLayers()
        {
            List<String> CustomLayers = new List<string>();

            CustomLayers.Add("Device_Sysname");
            CustomLayers.Add("Device_Manuf");
            CustomLayers.Add("Device_Model");
            CustomLayers.Add("Device_Comment");
            CustomLayers.Add("Device_Border");
            CustomLayers.Add("VideoA");
            CustomLayers.Add("VideoD");
            CustomLayers.Add("AudioA");
            CustomLayers.Add("AudioD");
            CustomLayers.Add("LAN");
            CustomLayers.Add("CTRL");
            CustomLayers.Add("PWR");
            CustomLayers.Add("Sync");
            CustomLayers.Add("VideoA_Note");
            CustomLayers.Add("VideoD_Note");
            CustomLayers.Add("AudioA_Note");
            CustomLayers.Add("AudioD_Note");
            CustomLayers.Add("LAN_Note");
            CustomLayers.Add("CTRL_Note");
            CustomLayers.Add("PWR_Note");
            CustomLayers.Add("Sync_Note");
            CustomLayers.Add("VideoA_Conn");
            CustomLayers.Add("VideoD_Conn");
            CustomLayers.Add("AudioA_Conn");
            CustomLayers.Add("AudioD_Conn");
            CustomLayers.Add("LAN_Conn");
            CustomLayers.Add("CTRL_Conn");
            CustomLayers.Add("PWR_Conn");
            CustomLayers.Add("Sync_Conn");
            CustomLayers.Add("Comment");
            CustomLayers.Add("Fibre");
            CustomLayers.Add("Fibre_Note");
            CustomLayers.Add("Fibre_Conn");
            CustomLayers.Add("Data");
            CustomLayers.Add("Data_Note");
            CustomLayers.Add("Data_Conn");
            CustomLayers.Add("PoE");
            CustomLayers.Add("PoE_Note");
            CustomLayers.Add("PoE_Conn");
            CustomLayers.Add("RF");
            CustomLayers.Add("RF_Note");
            CustomLayers.Add("RF_Conn");
            CustomLayers.Add("Hybrid");
            CustomLayers.Add("Hybrid_Note");
            CustomLayers.Add("Hybrid_Conn");
            CustomLayers.Add("Intercom");
            CustomLayers.Add("Intercom_Note");
            CustomLayers.Add("Intercom_Conn");
            CustomLayers.Add("RackBorder");
            CustomLayers.Add("RackUnits");
            CustomLayers.Add("RackName");
            CustomLayers.Add("RackLines");
            CustomLayers.Add("RackProperties");
            CustomLayers.Add("RackDeviceBorder");
            CustomLayers.Add("RackDeviceSysname");
            CustomLayers.Add("RackDeviceProperties");
            CustomLayers.Add("FrameDeviceSysname");
            CustomLayers.Add("FrameDeviceProperties");

            

            // With no active document there is no database to write to, so the method ends without
            // creating any layer.
            Bricscad.ApplicationServices.Document adoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (adoc == null) return;
            Database db = adoc.Database;
            Bricscad.EditorInput.Editor ed = adoc.Editor;

            // Each name gets its own lock and transaction, so a layer added for an earlier name
            // stays committed even if a later name fails.
            for (int i = 0; i < CustomLayers.Count(); ++i)
            {
            // The document lock lets the database be modified when the call comes from outside a
            // command context, such as from a modeless window.
            using (adoc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    // This check is what makes the method safe to run repeatedly. A name already
                    // in the table skips creation entirely.
                    if (!lt.Has((CustomLayers.ElementAt<String>(i)))) //(CustomLayers.ElementAt<String>(i) - це назва слою з масиву, і щоб отримати його значення ми використовуємо одразу ElementAt)
                    {
                    LayerTableRecord ltr = new LayerTableRecord(); //звертаємося до классу LayerTableRecord і цей елемент називаємо ltr
                    ltr.Name = CustomLayers.ElementAt<String>(i); //вказуємо назву, яку беремо з масива

                    // The table is opened for read first and upgraded to write only when a record
                    // will actually be added.
                    lt.UpgradeOpen(); //перемикаємося з режиму читання при відкритті на запис

                    ObjectId ot = lt.Add(ltr); //додаємо до цієї системної таблиці

                    // Registering the new record with the transaction makes it part of the commit.
                    // Without this, the record added to the table would not be finalised with the
                    // transaction.
                    tr.AddNewlyCreatedDBObject(ltr, true); //кажемо про те, що тут ми додаємо нову таблицю

                    // Commit happens only inside the branch. When the layer already exists, the
                    // transaction is disposed without commit, which discards just the read.
                    tr.Commit();
                    }
               }
            }
        }

        /// <summary>
        /// Expands each base name into three layer names; for example "Fibre" becomes "Fibre",
        /// "Fibre_Note" and "Fibre_Conn". An empty list creates nothing. Repeated base names are
        /// harmless, because the Has check sees layers committed by earlier iterations.
        /// </summary>
        public static void AddLayers(List<String> CustomLayers)
        {
            List<String> MovedCustomLayers = new List<string>();
            
            foreach (String lItem in CustomLayers)
            {
                MovedCustomLayers.Add(lItem);
                MovedCustomLayers.Add(lItem + "_Note");
                MovedCustomLayers.Add(lItem + "_Conn");
            }
            
            Bricscad.ApplicationServices.Document adoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (adoc == null) return;
            Database db = adoc.Database;
            Bricscad.EditorInput.Editor ed = adoc.Editor;

            // Same per-name lock, check, add and commit sequence as the parameterless overload,
            // applied to the expanded list.
            for (int i = 0; i < MovedCustomLayers.Count(); ++i)
            {
            using (adoc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    if (!lt.Has((MovedCustomLayers.ElementAt<String>(i)))) //(CustomLayers.ElementAt<String>(i) - це назва слою з масиву, і щоб отримати його значення ми використовуємо одразу ElementAt)
                    {
                    LayerTableRecord ltr = new LayerTableRecord(); //звертаємося до классу LayerTableRecord і цей елемент називаємо ltr
                    ltr.Name = MovedCustomLayers.ElementAt<String>(i); //вказуємо назву, яку беремо з масива

                    lt.UpgradeOpen(); //перемикаємося з режиму читання при відкритті на запис

                    ObjectId ot = lt.Add(ltr); //додаємо до цієї системної таблиці

                    tr.AddNewlyCreatedDBObject(ltr, true); //кажемо про те, що тут ми додаємо нову таблицю

                    tr.Commit();
                    }
               }
            }
        }
        
    }
}
