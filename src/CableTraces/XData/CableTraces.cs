/*
 * Writes a unique id, model and length as extended data on an entity under an application name and
 * reads them back into a CableTrace, by the same scheme as the cable route code. CheckRegApp
 * registers the name within the caller's transaction and has to come before SetXData. The entity
 * passed to SetXData must be open for write. GetXData depends on the entries staying in the order
 * SetXData writes them.
 */
using System.Linq;
using Bricscad.ApplicationServices;
using Scheme_Manager.Floorplans;
using Teigha.DatabaseServices;

namespace CableTraces.XData
{
    public static class CableTraces
    {
        public static void CheckRegApp(string appName, Transaction tr, Database db)
        {
            RegAppTable acRegAppTbl;
            acRegAppTbl = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
            // The record is created only when the name is missing, so calling this again for the
            // same name adds nothing.
            if (!acRegAppTbl.Has(appName))
            {
                using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                {
                    acRegAppTblRec.Name = appName;
                    acRegAppTbl.UpgradeOpen();
                    acRegAppTbl.Add(acRegAppTblRec);
                    // Registering the new record with the transaction lets it be saved or
                    // discarded along with the caller's other changes.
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

        public static CableTrace GetXData(string appName, Entity ent)
        {
            CableTrace cableTrace = new CableTrace();
            // XData is read only for appName.
            ResultBuffer rb = ent.GetXDataForApplication(appName);
            if (rb == null)
            {
                return cableTrace;
            }

            TypedValue[] typedValue = rb.AsArray();
            // Entry 0 is the application name, 1 the id, 2 the model and 3 the length. Missing
            // trailing entries leave those fields unset.
            for (int i = 0; i < typedValue.Count(); i++)
            {
                if (i == 1)
                {
                    cableTrace.UniqueId = typedValue[i].Value.ToString();
                }

                if (i == 2)
                {
                    cableTrace.Model = typedValue[i].Value.ToString();
                }

                if (i == 3)
                {
                    cableTrace.Length = typedValue[i].Value.ToString();
                }
            }

            return cableTrace;
        }
    }
}
