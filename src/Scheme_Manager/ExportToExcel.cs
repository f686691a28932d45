/*
 * Reads block references from the active drawing's model space into AvcadItem records. GetAllItems
 * opens one transaction and sorts each insert by the type StaticGeometry reports. It passes
 * recognised inserts to GetItem, which fills the record from that block's named attributes.
 * GetItem keeps rack width and name in static fields between calls, so a "Side" rack view can
 * reuse the width measured on an earlier front or rear view of the same rack. ToList is a
 * process-wide holder for a string list and a few shared values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using SpreadsheetLight;
using System.Data.SqlTypes;
using System.Data.SQLite;

namespace Scheme_Manager
{
    /// <summary>
    /// Every member is static, so the list and fields are shared by all callers for the life of the
    /// process.
    /// </summary>
    internal static class ToList
    {
        private static List<string> list_hard_options = new List<string>();

        /// <summary>
        /// Appends even when the name is already present; use setList_no_double to keep entries
        /// unique.
        /// </summary>
        public static void setList(string fullname)
        {
            list_hard_options.Add(fullname);
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it change the shared list.
        /// </summary>
        public static List<string> getList()
        {
            return list_hard_options;
        }

        public static void purgeList()
        {

            // Removing from index 0 for Count items empties the list and keeps the same instance
            // that getList handed out.
            list_hard_options.RemoveRange(0, list_hard_options.Count());
        }

        public static System.Windows.Controls.ListBox lb_so_temp;
        public static BELDAVIOLight.Additional.Device main_device;
        //Things to save on exit N close from AVCAD
        public static string SaveFilters_Checkbox_Checked;
        public static List<string> typeOfSignal_stored;

        /// <summary>
        /// Contains uses ordinal, case-sensitive string equality, so "abc" and "ABC" are both kept.
        /// </summary>
        public static void setList_no_double(string fullname)
        {
            if (list_hard_options.Contains(fullname))
            {
                //nothin
            }
            else list_hard_options.Add(fullname);
        }
    }

    public static class AvcadItemsMethods
    {
        /// <summary>
        /// Works on whichever drawing is active and returns items in model-space iteration order,
        /// which GetItem's rack-width carry-over depends on.
        /// </summary>
        public static List<AvcadItem> GetAllItems()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            List<AvcadItem> list = new List<AvcadItem>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId item in btr)
                {
                    // Checking the class name before opening skips every other entity type without
                    // loading it.
                    if (item.ObjectClass.Name == "AcDbBlockReference")
                    {
                        BlockReference insert = (BlockReference)tr.GetObject(item, OpenMode.ForRead);

                        string type = StaticGeometry.CheckTypeOfBlockReference(insert);

                        // An empty type means the block is not one of the recognised kinds, and it
                        // is left out of the list.
                        if (type != "")
                        {
                            if (type == "Device")
                            {
                                AvcadItem i = GetItem(tr, insert, "Device");
                                list.Add(i);
                            }

                            // PP and TP are mapped to the "Patch Panel" and "Termination Panel"
                            // labels that GetItem tests for.
                            if (type == "Chassis")
                            {
                                AvcadItem i = GetItem(tr, insert, "Chassis");
                                list.Add(i);
                            }

                            else if (type == "PP")
                            {
                                AvcadItem i = GetItem(tr, insert, "Patch Panel");
                                list.Add(i);
                            }

                            else if (type == "TP")
                            {
                                AvcadItem i = GetItem(tr, insert, "Termination Panel");
                                list.Add(i);
                            }

                            else if (type == "Rack")
                            {
                                AvcadItem i = GetItem(tr, insert, "Rack");
                                list.Add(i);
                            }
                        }
                    }
                }

                // Nothing is written; committing just ends the read transaction normally.
                tr.Commit();
            }

            return list;
        }

        /// <summary>
        /// Width and name of the last non-side rack view processed; read back when a "Side" view of
        /// the same rack follows it.
        /// </summary>
        private static int _width = 0;
        private static string _rackname = "";

        /// <summary>
        /// Fills an AvcadItem from the insert's attributes according to type; any other type string
        /// yields an item with only BlockId set.
        /// </summary>
        public static AvcadItem GetItem(Transaction tr, BlockReference br, string type)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            AvcadItem item = new AvcadItem();

            item.BlockId = br.Id;
            AttributeCollection attributes = br.AttributeCollection;

            if (type == "Device")
            {
                item.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "SYSNAME");
                item.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                string m = StaticGeometry.GetAttributeReferenceValue(br, "MODEL");
                // MODEL is split on single spaces: the first word becomes Manufacturer and the
                // rest are rejoined. For example, "Acme X 200" gives "Acme" and "X 200", and a
                // one-word MODEL leaves Model empty.
                item.Manufacturer = m.Split(' ').ElementAt(0);

                item.Model = "";

                for (int i = 1; i < m.Split(' ').Count(); i++)
                {
                    item.Model += m.Split(' ').ElementAt(i);
                    item.Model += " ";
                }

                // The loop adds a space after every word, so the last one is trimmed. With a
                // double space, "A  B" splits to "A", "" and "B" and ends as " B".
                if (item.Model.EndsWith(" "))
                {
                    item.Model = item.Model.Remove(item.Model.Length - 1);
                }

                item.Description = "";
                item.Power = StaticGeometry.GetAttributeReferenceValue(br, "POWER");
                item.IP = StaticGeometry.GetAttributeReferenceValue(br, "IP");
                item.Type = "Device";

            }

            //Добавление шасси
                
                if (type == "Chassis")
            {
                // Same parsing as Device, but the name comes from FRAMENAME.
                item.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "FRAMENAME");
                item.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                string m = StaticGeometry.GetAttributeReferenceValue(br, "MODEL");
                item.Manufacturer = m.Split(' ').ElementAt(0);

                item.Model = "";

                for (int i = 1; i < m.Split(' ').Count(); i++)
                {
                    item.Model += m.Split(' ').ElementAt(i);
                    item.Model += " ";
                }

                if (item.Model.EndsWith(" "))
                {
                    item.Model = item.Model.Remove(item.Model.Length - 1);
                }

                item.Description = "";
                item.Power = StaticGeometry.GetAttributeReferenceValue(br, "POWER");
                item.IP = StaticGeometry.GetAttributeReferenceValue(br, "IP");
                item.Type = "Chassis";

            }

            if (type == "Patch Panel")
            {
                // If a lookup or conversion throws, the fields assigned before it keep their
                // values and the rest stay null. For example, a non-numeric PATCHHEIGHT leaves
                // Model and Description unset.
                try
                {
                    // Name, connector number and connector type are packed into one string
                    // separated by "|||".
                    item.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "PATCHNAME") + "|||" + StaticGeometry.GetConnectorNumber(br.ObjectId) + "|||" + StaticGeometry.GetAttributeReferenceValue(br, "TYPE");
                    item.Type = "Patch Panel";
                    item.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                    item.Manufacturer = "";

                    string width = StaticGeometry.GetAttributeReferenceValue(br, "PATCHWIDTH");
                    string depth = StaticGeometry.GetAttributeReferenceValue(br, "PATCHDEPTH");
                    string height = StaticGeometry.GetAttributeReferenceValue(br, "PATCHHEIGHT");
                    //Конвертация из юнитов в ммм
                    item.Model = string.Format("Width {0}, Depth {1}, Height {2}", width, depth, ((Convert.ToInt32(height)) * 44).ToString());
                    // QUANTITY is shown as the panel size together with the connector type.
                    item.Description = string.Format("Size is {0}, connectors type {1}",
                        StaticGeometry.GetAttributeReferenceValue(br, "QUANTITY"),
                        StaticGeometry.GetAttributeReferenceValue(br, "TYPE"));
                }
                catch (Exception) { }


            }
            if (type == "Termination Panel")
            {
                try
                {
                    // Packed in the same "|||" form as patch panels, from TERMNAME.
                    item.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "TERMNAME") + "|||" + StaticGeometry.GetConnectorNumber(br.ObjectId) + "|||" + StaticGeometry.GetAttributeReferenceValue(br, "TYPE");
                    item.Type = "Termination Panel";

                    item.Location = StaticGeometry.GetAttributeReferenceValue(br, "LOCATION");
                    item.Manufacturer = "";
                    //Конвертация из юнитов в мм
                    item.Model = string.Format("Width {0}, Depth {1}, Height {2}", StaticGeometry.GetAttributeReferenceValue(br, "TERMWIDTH"),
                        StaticGeometry.GetAttributeReferenceValue(br, "TERMDEPTH"),
                        ((Convert.ToInt32(StaticGeometry.GetAttributeReferenceValue(br, "TERMHEIGHT"))) * 44).ToString());

                    // A comma-separated connector list; one trailing comma is dropped, then the
                    // entries are rejoined with ", ". For example, "LC,SC," becomes "LC, SC".
                    string type_temp = StaticGeometry.GetAttributeReferenceValue(br, "FULL DESCRIPTION");

                    if (type_temp.EndsWith(","))
                    {
                        type_temp = type_temp.Remove(type_temp.Length - 1);
                    }

                    item.Description = string.Format("Connectors: {0}",
                        string.Join(", ", type_temp.Split(',')));
                }
                catch (Exception) { }

            }

            if (type == "Rack")
            {


                item.Sysname = StaticGeometry.GetAttributeReferenceValue(br, "RACKNAME");
                item.Type = "Rack";
                item.Location = "";
                item.Manufacturer = "";

                item.Model = StaticGeometry.GetAttributeReferenceValue(br, "RACKVIEW");
                // Lower-casing and then title-casing normalises the view name, so "SIDE" or "side"
                // both become "Side" for the check below.
                item.Model = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(item.Model.ToLower());

                DBObjectCollection dBObjectCollection = new DBObjectCollection();
                // Explode fills the collection with in-memory copies of the block's parts; the
                // drawing is not changed.
                br.Explode(dBObjectCollection);

                int width = 0;

                // Non-side views set _rackname and measure width from the first Line whose length,
                // rounded to one decimal, is 48.3 (483) or 25.4 (254). If no line matches, width
                // stays 0 and _width keeps its old value.
                if (item.Model != "Side")
                {
                    _rackname = item.Sysname;
                    foreach (DBObject item1 in dBObjectCollection)
                    {
                        Entity ent = (Entity)item1;
                        if (ent is Line)
                        {
                            Line line = (Line)ent;


                            if ((Math.Round(line.Length, 1) == 48.3))
                            {
                                width = 483;
                                _width = width;
                                break;

                            }
                            else if ((Math.Round(line.Length, 1) == 25.4))
                            {
                                width = 254;
                                _width = width;
                                break;
                            }
                        }


                    }
                }
                else
                {


                    // A side view takes the stored width only when its name matches the last
                    // non-side rack processed; otherwise the width shown is 0.
                    if (item.Sysname == _rackname)
                    {
                        width = _width;

                    }
                }

                item.Description = string.Format("Rack, width {0}, {1} units, depth {2}",
                        width.ToString(),
                        StaticGeometry.GetAttributeReferenceValue(br, "SIZE"),
                        StaticGeometry.GetAttributeReferenceValue(br, "DEPTH"));


            }



            return item;

        }



    }

    /// <summary>
    /// GetItem never sets Quantity, Note or Rack, so they stay null unless a caller fills them.
    /// </summary>
    public class AvcadItem
    {
        public string Type { get; set; }
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Power { get; set; }
        public string IP { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public string Rack { get; set; }
        public ObjectId BlockId { get; set; }
    }
}
