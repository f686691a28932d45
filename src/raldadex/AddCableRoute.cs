using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using raldadex.Classes;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;

namespace raldadex
{
    /// <summary>
    /// Makes a picked polyline a cable trace: its XData under the traces application name holds
    /// its own handle, the trace title and its length rounded up. Cancelling the pick adds nothing.
    /// </summary>
    public class AddCableRoute
    {
        public AddCableRoute(string title)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            PromptEntityOptions optSelection = new PromptEntityOptions("\nSelect polyline");
            optSelection.SetRejectMessage("\nOnly polylines");
            optSelection.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult resSelection = ed.GetEntity(optSelection);
            if (resSelection.Status != PromptStatus.OK) return;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Polyline pl = tr.GetObject(resSelection.ObjectId, OpenMode.ForWrite) as Polyline;
                    XData.CableTraces.CheckRegApp(CableRoutesMethods.TracesAppName, tr, db);
                    XData.CableTraces.SetXData(CableRoutesMethods.TracesAppName, pl.ObjectId.Handle.ToString(), title, Math.Ceiling(pl.Length).ToString(), pl);
                    tr.Commit();
                }
            }
        }
    }
}
