/*
 * Reads and writes route xdata. CheckRegApp registers an app name when it is missing. SetXData and
 * GetXData store and read a fixed route record, and SetXDataList and GetXDataList store and read
 * model/quantity pairs. Readers index the values by position, so each reader must match its
 * writer's layout exactly.
 */
using raldadex.Classes;
using raldadex.XML;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;

namespace raldadex.XData
{
    public static class CableRoutes
    {
        public static void CheckRegApp(string appName, Transaction tr, Database db)
        {
            // The table is opened for reading and upgraded for writing only when a record has to
            // be added.
            RegAppTable regAppTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);

            if (!regAppTable.Has(appName))
            {
                using (RegAppTableRecord rec = new RegAppTableRecord())
                {
                    rec.Name = appName;
                    regAppTable.UpgradeOpen();
                    regAppTable.Add(rec);
                    tr.AddNewlyCreatedDBObject(rec, true);
                }
            }
        }

        public static void SetXData(string appName, string uniqueId, string model, string length, Entity ent)
        {
            using (ResultBuffer rb = new ResultBuffer())
            {
                // Layout: index 0 is the app name (code 1001), followed by 1000-code strings, with
                // 1 the outline handle, 2 the model and 3 the length. GetXData reads these same
                // indexes.
                rb.Add(new TypedValue(1001, appName));
                rb.Add(new TypedValue(1000, uniqueId));
                rb.Add(new TypedValue(1000, model));
                rb.Add(new TypedValue(1000, length));

                ent.XData = rb;
            }
        }

        public static void SetXDataList(string appName, List<AdditionalItem> items, Entity ent)
        {
            using (ResultBuffer rb = new ResultBuffer())
            {
                // After the app name come pairs of model then quantity as text, so two items give
                // five values.
                rb.Add(new TypedValue(1001, appName));

                foreach (AdditionalItem ai in items)
                {
                    rb.Add(new TypedValue(1000, ai.Model));
                    rb.Add(new TypedValue(1000, Convert.ToString(ai.Quantity)));
                }

                ent.XData = rb;
            }
        }

        public static List<AdditionalItem> GetXDataList(string appName, Entity ent)
        {
            List<AdditionalItem> addItems = new List<AdditionalItem>();

            ResultBuffer resbuff1 = ent.GetXDataForApplication(appName);
            if (resbuff1 != null)
            {
                TypedValue[] arr = resbuff1.AsArray();
                string model = "";
                int quantity = 0;
                bool len = false;

                // An odd index is a model and the next even index is its quantity. For example,
                // [app, "A", "2", "B", "1"] yields A×2 and B×1. A trailing model with no quantity
                // is dropped, and a quantity that is not an integer throws.
                for (int i = 1; i < arr.Count(); i++)
                {
                    if (i % 2 == 1)
                    {
                        model = arr[i].Value.ToString();
                        len = true;
                    }
                    if (i % 2 == 0)
                    {
                        if (len)
                        {
                            AdditionalItem item = new AdditionalItem();

                            item.Model = model;
                            item.Quantity = Convert.ToInt32(arr[i].Value.ToString());

                            addItems.Add(item);

                            len = false;
                        }
                    }
                }
            }

            return addItems;
        }

        public static CableRoute GetXData(string appName, Entity ent)
        {
            // Without xdata for the app, a new CableRoute is returned with none of these fields
            // set. Values past index 3 are ignored.
            CableRoute conduitRoute = new CableRoute();
            ResultBuffer resbuff = ent.GetXDataForApplication(appName);
            if (resbuff != null)
            {
                TypedValue[] arr = resbuff.AsArray();
                for (int i = 0; i < arr.Count(); i++)
                {
                    if (i == 1)
                    {
                        conduitRoute.UniqueId = arr[i].Value.ToString();
                    }
                    if (i == 2)
                    {
                        conduitRoute.Model = arr[i].Value.ToString();
                    }
                    if (i == 3)
                    {
                        conduitRoute.Length = arr[i].Value.ToString();
                    }
                }
            }

            return conduitRoute;
        }
    }
}
