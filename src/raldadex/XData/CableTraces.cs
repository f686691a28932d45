/*
 * Stores and reads cable trace data as extended data on drawing entities. CheckRegApp registers
 * the application name in the drawing, which must exist before SetXData writes data under that
 * name. SetXData writes the application name followed by three strings: unique id, model and
 * length. GetXData reads those back by position into a CableTrace.
 */
using System;
using System.Linq;

using raldadex.Classes;

using Teigha.DatabaseServices;

namespace raldadex.XData
{
    public static class CableTraces
    {
        /// <summary>
        /// Adds the application name to the RegApp table only if it is missing; the caller's
        /// transaction must be committed for the new record to stay.
        /// </summary>
        public static void CheckRegApp(string appName, Transaction tr, Database db)
        {
            RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as
                                       RegAppTable;
            if (!rat.Has(appName))
            {
                using (RegAppTableRecord ratr = new RegAppTableRecord())
                {
                    ratr.Name = appName;
                    // The table is opened for read first and upgraded to write only when a record
                    // is added.
                    rat.UpgradeOpen();
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
            }
        }

        /// <summary>
        /// The entity must be open for write; the order of values added here is the order GetXData
        /// relies on.
        /// </summary>
        public static void SetXData(string appName, string uniqueId, string model, string length, Entity ent)
        {
            using (ResultBuffer rb = new ResultBuffer())
            {
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName));
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, uniqueId));
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, model));
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, length));
                ent.XData = rb;
            }
        }

        public static CableTrace GetXData(string appName, Entity ent)
        {
            CableTrace trace = new CableTrace();
            // Index 0 holds the application name, so the values start at index 1; indexes past 3
            // are ignored.
            TypedValue[] values = ent.GetXDataForApplication(appName).AsArray();
            for (int i = 0; i < values.Count(); i++)
            {
                if (i == 1)
                {
                    trace.UniqueId = values[i].Value.ToString();
                }
                if (i == 2)
                {
                    trace.Model = values[i].Value.ToString();
                }
				if (i == 3)
                {
                    trace.Length = values[i].Value.ToString();
                }

            }

            return trace;
        }
    }
}
