/*
 * Stores three strings (a unique id, a model and a length) as extended data on a drawing entity
 * under an application name, and reads them back into a CableRoute. CheckRegApp must run in the
 * caller's transaction before SetXData, since the name has to be registered in the drawing's
 * RegAppTable first. SetXData also needs the entity already open for write. GetXData reads the
 * entries by position, so it depends on the order SetXData writes them in.
 */
using System.Linq;
using Bricscad.ApplicationServices;
using Scheme_Manager.Floorplans;
using Teigha.DatabaseServices;

namespace CableRoutes.XData
{
    public static class CableRoutes
    {
        public static void CheckRegApp(string appName, Transaction tr, Database db)
        {
            RegAppTable acRegAppTbl;
            // The table is opened for read and upgraded only when a record must be added, so an
            // already registered name changes nothing.
            acRegAppTbl = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
            if (!acRegAppTbl.Has(appName))
            {
                using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                {
                    acRegAppTblRec.Name = appName;
                    acRegAppTbl.UpgradeOpen();
                    acRegAppTbl.Add(acRegAppTblRec);
                    // Adding the new record to the transaction makes it part of the caller's
                    // commit or rollback.
                    tr.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                }
            }
        }

        public static void SetXData(string appName, string uniqueId, string model, string length,
            Entity ent)
        {
            using (ResultBuffer rb = new ResultBuffer())
            {
                rb.Add(new TypedValue((int) DxfCode.ExtendedDataRegAppName, appName));
                rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, uniqueId));
                rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, model));
                rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, length));
                ent.XData = rb;
            }
        }

        public static CableRoute GetXData(string appName, Entity ent)
        {
            CableRoute cableTraceLocal = new CableRoute();
            // This reads only this application's extended data, so the positions match SetXData.
            TypedValue[] typedValue;
            using (ResultBuffer rb = ent.GetXDataForApplication(appName))
            {
                if (rb == null)
                {
                    // With no data under appName, the caller gets back a CableRoute whose fields
                    // this method never set.
                    return cableTraceLocal;
                }

                typedValue = rb.AsArray();
            }
            // Index 0 is the application name. A buffer shorter than four entries leaves the later
            // fields unset, and any entries past index 3 are ignored.
            for (int i = 0; i < typedValue.Count(); i++)
            {
                if (i == 1)
                {
                    cableTraceLocal.UniqueId = typedValue[i].Value.ToString();
                }

                if (i == 2)
                {
                    cableTraceLocal.Model = typedValue[i].Value.ToString();
                }

                if (i == 3)
                {
                    cableTraceLocal.Length = typedValue[i].Value.ToString();
                }
            }

            return cableTraceLocal;
        }
    }
}
