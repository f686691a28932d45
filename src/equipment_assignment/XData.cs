using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace equipment_assignment
{
    /// <summary>
    /// Stores equipment entries as extended data on drawing entities. Each entry is three 1000
    /// strings (family, description, quantity) following a single 1001 app-name key.
    /// </summary>
    public class XData
    {
        /// <summary>
        /// The following Method adds XData to existing entities in DWG files.
        /// appName = This is a string that is associated with the XData and serves as our key to access it later.
        /// list = This is a list of our EquipmentAssignment classes that will contain all our mechanical and electrical equipment information.
        /// obj = The ObjectId for the entity you wish to attach the XData to.
        /// </summary>
        public void SetXData(string appName, List<EquipmentAssignmentClass> list, ObjectId obj)
        {
            // This lets us connect to DataBase
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            // This starts a new transaction
            using (Transaction transaction = db.TransactionManager.StartTransaction()) {

                // This attaches to our RegAppTable so we can register a new appName key if not already regisiterd
                RegAppTable rat = (RegAppTable)transaction.GetObject(db.RegAppTableId, OpenMode.ForRead);
                // The app name must be registered in the RegAppTable before any extended data that
                // uses it can be attached to an entity.
                if (!rat.Has(appName)) {
                    // This creates the NEW registered app
                    using (RegAppTableRecord ratr = new RegAppTableRecord()) {
                        // This sets the new app name
                        ratr.Name = appName;

                        // This opens the file and updates the appTable
                        rat.UpgradeOpen();
                        // The table was opened ForRead, so it has to be upgraded to write before a
                        // record can be added.
                        rat.Add(ratr);

                        // This adds a new appName to our doc file
                        transaction.AddNewlyCreatedDBObject(ratr, true);
                    }
                }

                // Opened ForWrite because the XData property is assigned further down.
                Entity entity = (Entity)transaction.GetObject(obj, OpenMode.ForWrite);

                // Entities with no extended data of this application return null, so they take the path that
                // builds a fresh buffer.
                if (entity.GetXDataForApplication(appName) != null) {

                    // Get old XData
                    TypedValue[] TV = entity.GetXDataForApplication(appName).AsArray();

                    // Check if it is the right appName
                    if (TV[0].Value.ToString() == appName) {
                        // When the first value matches appName, the new entries are appended after
                        // the ones already stored. Two stored items plus one new item give 1 + 9
                        // values.
                        ResultBuffer rb = entity.GetXDataForApplication(appName);

                        foreach (EquipmentAssignmentClass eac in list) {
                            // This adds our EquipmentAssignmentClasse values to the result buffer
                            rb.Add(new TypedValue(1000, eac.Family));
                            rb.Add(new TypedValue(1000, eac.Description));
                            rb.Add(new TypedValue(1000, eac.Quantity));
                        }

                        // Assigning the buffer back is what writes the appended values to the
                        // entity.
                        entity.XData = rb;
                    } else {
                        // This overrides old XData since they are another appName key has been submitted
                        using (ResultBuffer rbOverride = new ResultBuffer()) {

                            // This adds our appName key to our result buffer
                            rbOverride.Add(new TypedValue(1001, appName));

                            // With a different leading app name, the buffer is rebuilt from
                            // scratch, so the earlier values under that name are not carried over.
                            foreach (EquipmentAssignmentClass eac in list) {
                                // This adds our EquipmentAssignmentClasse values to the result buffer
                                rbOverride.Add(new TypedValue(1000, eac.Family));
                                rbOverride.Add(new TypedValue(1000, eac.Description));
                                rbOverride.Add(new TypedValue(1000, eac.Quantity));
                            }

                            entity.XData = rbOverride;
                        }
                    }

                } else {
                    // An empty list still writes the app-name key, leaving a buffer that holds one
                    // value.
                    using (ResultBuffer rb = new ResultBuffer()) {

                        // This adds our appName key to our result buffer
                        rb.Add(new TypedValue(1001, appName));

                        foreach (EquipmentAssignmentClass eac in list) {
                            // This adds our EquipmentAssignmentClasse values to the result buffer
                            rb.Add(new TypedValue(1000, eac.Family));
                            rb.Add(new TypedValue(1000, eac.Description));
                            rb.Add(new TypedValue(1000, eac.Quantity));
                        }

                        // Nothing is persisted unless the transaction below is committed.
                        entity.XData = rb;
                    }
                }

                // This saves our transaction to the database
                transaction.Commit();
            }
        }
    }
}
