/*
 * Attaches one or two strings as extended data to an entity in the active drawing, under an
 * application name. Each overload works on its own: it starts a transaction on the active
 * document's database, registers the name if needed, opens the entity for write, sets the data and
 * commits. Because the commit comes after both steps, the registration and the data are kept or
 * lost together.
 */
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace XDATA
{
    public class XDataClass
    {
        public void SetXData(string appName, string data, ObjectId obj)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //here we check if the app name is registered in the bd
                //if the appname is not there we add it
                RegAppTable acRegAppTbl;
                acRegAppTbl = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!acRegAppTbl.Has(appName))
                {
                    using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                    {
                        acRegAppTblRec.Name = appName;
                        acRegAppTbl.UpgradeOpen();
                        acRegAppTbl.Add(acRegAppTblRec);
                        // The name must be registered before the entity below can be given data
                        // under it.
                        tr.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                    }
                }

                Entity ent = tr.GetObject(obj, OpenMode.ForWrite) as Entity;
                using (ResultBuffer rb = new ResultBuffer())
                {
                    rb.Add(new TypedValue((int) DxfCode.ExtendedDataRegAppName, appName));
                    rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, data));
                    // Entry 0 is the application name and entry 1 the string, which is the order a
                    // positional reader relies on.
                    ent.XData = rb;
                }

                // Without this commit, disposing the transaction would discard both the new
                // registration and the data.
                tr.Commit();
            }
        }

        public void SetXData(string appName, string data1, string data2, ObjectId obj)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //here we check if the app name is registered in the bd
                //if the appname is not there we add it
                RegAppTable acRegAppTbl;
                acRegAppTbl = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!acRegAppTbl.Has(appName))
                {
                    using (RegAppTableRecord acRegAppTblRec = new RegAppTableRecord())
                    {
                        acRegAppTblRec.Name = appName;
                        acRegAppTbl.UpgradeOpen();
                        acRegAppTbl.Add(acRegAppTblRec);
                        tr.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                    }
                }

                Entity ent = tr.GetObject(obj, OpenMode.ForWrite) as Entity;
                using (ResultBuffer rb = new ResultBuffer())
                {
                    rb.Add(new TypedValue((int) DxfCode.ExtendedDataRegAppName, appName));
                    rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, data1));
                    rb.Add(new TypedValue((int) DxfCode.ExtendedDataAsciiString, data2));
                    // This is the same layout as the one-string overload, with the second string
                    // added at entry 2.
                    ent.XData = rb;
                }

                // Both the registration and the two strings are saved only by this commit.
                tr.Commit();
            }
        }
    }
}
