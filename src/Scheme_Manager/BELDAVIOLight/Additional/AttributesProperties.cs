/*
 * Reads and rearranges the four text attributes SYSNAME, POWER, LOCATION and IP on a block
 * reference. GetAttributesPropertiesPosition opens the block in its own transaction and returns an
 * AttributeProperty record for each of those tags it finds. AttributesPropertiesPosition turns the
 * saved settings into a ranked list and passes it, with the block opened for write, to
 * SetAttributesPropertiesPosition. That method records the current Y of each field, sorts those Y
 * values top to bottom, and calls SetNewComm with the four references in the ranked order, so each
 * field takes one slot's position, height and visibility. All methods share the static fields
 * below, so SetNewComm depends on a scan filling them first, and calls from two places must not
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

namespace Scheme_Manager.BELDAVIOLight.Additional
{
    /// <summary>
    /// Holds scan results in static fields rather than locals, so a call overwrites whatever the
    /// previous call left behind.
    /// </summary>
    public static class AttributesProperties
    {
        private static string _sys = "SYSNAME";
        private static string _pow = "POWER";
        private static string _loc = "LOCATION";
        private static string _ip = "IP-address";

        private static double _opacity = 0.4;

        /// <summary>
        /// Found flags for the last scan: rvs1 is POWER, rvs2 is LOCATION, rvs3 is IP and rvs4 is
        /// RACK. SYSNAME is tracked by attRef_SYS being non-null instead.
        /// </summary>
        private static bool rvs1_temp, rvs2_temp, rvs3_temp, rvs4_temp;

        /// <summary>
        /// References to the attributes found by the last scan. SetNewComm moves these objects, so
        /// they must come from a scan run in the caller's write transaction.
        /// </summary>
        private static AttributeReference attRef_SYS, attRef_POW, attRef_LOC, attRef_IP;

        /// <summary>
        /// A scan writes Y values by field: index 0 is SYSNAME, 1 is POWER, 2 is LOCATION and 3 is
        /// IP. The array is then replaced by a copy sorted from highest to lowest, so index 0
        /// becomes the top slot.
        /// </summary>
        private static double[] _Ytemp = new double[4];

        /// <summary>
        /// The requested order, sorted by PositionY from highest to lowest. SetNewComm reads
        /// IsInvisible from it by rank.
        /// </summary>
        private static List<AttributeProperty> _attributes = new List<AttributeProperty>();

        /// <summary>
        /// X of the block's insertion point. Every moved attribute is aligned to this X.
        /// </summary>
        private static double _Xtemp;

        /// <summary>
        /// Returns one record per matching tag, in the block's attribute order, with Name set to
        /// the short key "sys", "pow", "loc" or "ip". If no tag matches, the list is empty. As a
        /// side effect, it also overwrites the shared flags, Y values, references and X.
        /// </summary>
        public static List<AttributeProperty> 
            GetAttributesPropertiesPosition(ObjectId id)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;


            List<AttributeProperty> comAtts = new List<AttributeProperty>();

            using (doc.LockDocument()) //TRANSACTION LOCK
            {
                using (Teigha.DatabaseServices.Transaction tr =
                            db.TransactionManager.StartTransaction())
                {
                    // If the id is not a block reference, this gives null and the next line
                    // throws.
                    BlockReference reference = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                    _Xtemp = reference.Position.X;

                    Teigha.DatabaseServices.AttributeCollection attCol = reference.AttributeCollection;

                    rvs1_temp = false;
                    rvs2_temp = false;
                    rvs3_temp = false;
                    rvs4_temp = false;

                    foreach (ObjectId dbObjId in attCol)
                    {
                        DBObject dbObj = tr.GetObject(dbObjId, OpenMode.ForRead);
                        AttributeReference obj = dbObj as AttributeReference;

                        // Tags are compared by exact, case-sensitive match. Any other tag is
                        // skipped, and RACK only sets its flag.
                        if (obj.Tag.Equals("POWER"))
                        {
                            rvs1_temp = true;
                            _Ytemp[1] = obj.AlignmentPoint.Y;
                            attRef_POW = obj;

                            comAtts.Add(new AttributeProperty
                            {
                                Name = "pow",
                                PositionY = obj.AlignmentPoint.Y,
                                IsInvisible = obj.Invisible,
                                Value = obj.TextString,
                                Layer = obj.Layer,
                                Tag = obj.Tag
                            });
                        }
                        if (obj.Tag.Equals("LOCATION"))
                        {
                            rvs2_temp = true;
                            _Ytemp[2] = obj.AlignmentPoint.Y;
                            attRef_LOC = obj;
                            comAtts.Add(new AttributeProperty
                            {
                                Name = "loc",
                                PositionY = obj.AlignmentPoint.Y,
                                IsInvisible = obj.Invisible,
                                Value = obj.TextString,
                                Layer = obj.Layer,
                                Tag = obj.Tag
                            });
                        }
                        if (obj.Tag.Equals("IP"))
                        {
                            rvs3_temp = true;
                            _Ytemp[3] = obj.AlignmentPoint.Y;
                            attRef_IP = obj;
                            comAtts.Add(new AttributeProperty
                            {
                                Name = "ip",
                                PositionY = obj.AlignmentPoint.Y,
                                IsInvisible = obj.Invisible,
                                Value = obj.TextString,
                                Layer = obj.Layer,
                                Tag = obj.Tag
                            });
                        }
                        if (obj.Tag.Equals("SYSNAME"))
                        {
                            // SYSNAME sets no flag. Its presence shows only through attRef_SYS.
                            _Ytemp[0] = obj.AlignmentPoint.Y;
                            attRef_SYS = obj;
                            comAtts.Add(new AttributeProperty
                            {
                                Name = "sys",
                                PositionY = obj.AlignmentPoint.Y,
                                IsInvisible = obj.Invisible,
                                Value = obj.TextString,
                                Layer = obj.Layer,
                                Tag = obj.Tag
                            });
                        }
                        // RACK adds no record. In SetAttributesPropertiesPosition, finding it
                        // blocks any rearranging.
                        if (obj.Tag.Equals("RACK"))
                        {
                            rvs4_temp = true;
                        }
                    }
                    // The transaction only read objects, so committing just ends it without
                    // changes.
                    tr.Commit();
                }
                return comAtts;
            }
        }

        /// <summary>
        /// Lays out a newly placed symbol's four fields in the order and visibility that the
        /// settings keep: GalririoBlockConfiguration names them top to bottom, and a "0" in
        /// GalririoBlockHidden hides the field at that rank.
        /// </summary>
        public static void AttributesPropertiesPosition(ObjectId id)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            var configuration = ixsato.Properties.Settings.Default.GalririoBlockConfiguration;
            var hidden = ixsato.Properties.Settings.Default.GalririoBlockHidden;

            List<AttributeProperty> attributes = new List<AttributeProperty>();
            // Rank i becomes PositionY -i, so the first configured name gets 0, the next -1, and
            // so on. Sorting from highest to lowest later restores the configured order. For
            // example, configuration ["pow","sys","ip","loc"] gives 0, -1, -2 and -3. The hidden
            // list must have at least as many entries as the configuration.
            for (int i = 0; i < configuration.Count; i++)
            {
                attributes.Add(new AttributeProperty { Name = configuration[i], PositionY = -i, IsInvisible = hidden[i] == "0" });
            }

            using (doc.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    // The block is opened for write because its attributes are changed through
                    // this same transaction. The cast throws if the id is not a block reference.
                    BlockReference insert = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                    // The changes to the attributes take effect only through the Commit below.
                    SetAttributesPropertiesPosition(attributes, tr, insert);
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// The caller owns the transaction and must commit it. The attributes are opened for write
        /// through tr. The list needs at least four entries: the chain reads three names by index,
        /// and SetNewComm reads four visibility flags.
        /// </summary>
        public static void SetAttributesPropertiesPosition(List<AttributeProperty> attributes, Teigha.DatabaseServices.Transaction tr, BlockReference insert)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument()) //TRANSACTION LOCK
            {
                BlockReference reference = insert;

                _Xtemp = reference.Position.X;

                Teigha.DatabaseServices.AttributeCollection attCol = reference.AttributeCollection;

                rvs1_temp = false;
                rvs2_temp = false;
                rvs3_temp = false;
                rvs4_temp = false;
                // Only attRef_SYS is cleared. The other references may still point at objects from
                // an earlier block, but the reset flags keep them from being used.
                attRef_SYS = null;

                foreach (ObjectId dbObjId in attCol)
                {
                    // Opened for write, since SetNewComm assigns to these objects.
                    DBObject dbObj = tr.GetObject(dbObjId, OpenMode.ForWrite);
                    AttributeReference obj = dbObj as AttributeReference;

                    if (obj.Tag.Equals("POWER"))
                    {
                        rvs1_temp = true;
                        _Ytemp[1] = obj.AlignmentPoint.Y;
                        attRef_POW = obj;
                    }
                    if (obj.Tag.Equals("LOCATION"))
                    {
                        rvs2_temp = true;
                        _Ytemp[2] = obj.AlignmentPoint.Y;
                        attRef_LOC = obj;
                    }
                    if (obj.Tag.Equals("IP"))
                    {
                        rvs3_temp = true;
                        _Ytemp[3] = obj.AlignmentPoint.Y;
                        attRef_IP = obj;
                    }
                    if (obj.Tag.Equals("SYSNAME"))
                    {
                        _Ytemp[0] = obj.AlignmentPoint.Y;
                        attRef_SYS = obj;
                    }
                    if (obj.Tag.Equals("RACK"))
                    {
                        rvs4_temp = true;
                    }
                }
                // Rearranges only when SYSNAME, POWER, LOCATION and IP are all present and RACK is
                // absent.
                if (attRef_SYS != null && rvs1_temp && rvs2_temp && rvs3_temp && !rvs4_temp)
                {
                    // Slots are taken from the fields' current Y values, not from fixed spacing.
                    // For example, SYSNAME 10, POWER 12, LOCATION 4 and IP 1 become [12, 10, 4,
                    // 1], with 12 as the top slot.
                    _Ytemp = _Ytemp.ToList().OrderByDescending(x => x).ToArray();
                    // Sorting by PositionY from highest to lowest turns the ranks 0, -1, -2, -3
                    // back into top-to-bottom order.
                    List<AttributeProperty> newAtts = attributes.OrderByDescending(x => x.PositionY).ToList();

                    List<string> settings = newAtts.Select(x => x.Name).ToList();
                    _attributes = newAtts;

                    // With four distinct names, the first three fix the fourth, so these 24
                    // branches cover every order. Each branch passes the references top to bottom.
                    // For example, ["ip","sys","pow","loc"] takes the branch that puts IP in the
                    // top slot. A name list that matches no branch leaves every attribute
                    // unchanged.
                    if (settings[0] == "sys" && settings[1] == "pow" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_SYS, attRef_POW, attRef_LOC, attRef_IP);
                    }
                    else if (settings[0] == "sys" && settings[1] == "pow" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_SYS, attRef_POW, attRef_IP, attRef_LOC);
                    }
                    else if (settings[0] == "sys" && settings[1] == "loc" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_SYS, attRef_LOC, attRef_POW, attRef_IP);
                    }
                    else if (settings[0] == "sys" && settings[1] == "loc" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_SYS, attRef_LOC, attRef_IP, attRef_POW);
                    }
                    else if (settings[0] == "sys" && settings[1] == "ip" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_SYS, attRef_IP, attRef_POW, attRef_LOC);
                    }
                    else if (settings[0] == "sys" && settings[1] == "ip" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_SYS, attRef_IP, attRef_LOC, attRef_POW);
                    }
                    else if (settings[0] == "pow" && settings[1] == "sys" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_POW, attRef_SYS, attRef_LOC, attRef_IP);
                    }
                    else if (settings[0] == "pow" && settings[1] == "sys" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_POW, attRef_SYS, attRef_IP, attRef_LOC);
                    }
                    else if (settings[0] == "pow" && settings[1] == "loc" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_POW, attRef_LOC, attRef_SYS, attRef_IP);
                    }
                    else if (settings[0] == "pow" && settings[1] == "loc" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_POW, attRef_LOC, attRef_IP, attRef_SYS);
                    }
                    else if (settings[0] == "pow" && settings[1] == "ip" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_POW, attRef_IP, attRef_SYS, attRef_LOC);
                    }
                    else if (settings[0] == "pow" && settings[1] == "ip" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_POW, attRef_IP, attRef_LOC, attRef_SYS);
                    }
                    else if (settings[0] == "loc" && settings[1] == "sys" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_LOC, attRef_SYS, attRef_POW, attRef_IP);
                    }
                    else if (settings[0] == "loc" && settings[1] == "sys" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_LOC, attRef_SYS, attRef_IP, attRef_POW);
                    }
                    else if (settings[0] == "loc" && settings[1] == "pow" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_LOC, attRef_POW, attRef_SYS, attRef_IP);
                    }
                    else if (settings[0] == "loc" && settings[1] == "pow" && settings[2] == "ip")
                    {
                        SetNewComm(attRef_LOC, attRef_POW, attRef_IP, attRef_SYS);
                    }
                    else if (settings[0] == "loc" && settings[1] == "ip" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_LOC, attRef_IP, attRef_SYS, attRef_POW);
                    }
                    else if (settings[0] == "loc" && settings[1] == "ip" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_LOC, attRef_IP, attRef_POW, attRef_SYS);
                    }
                    else if (settings[0] == "ip" && settings[1] == "sys" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_IP, attRef_SYS, attRef_POW, attRef_LOC);
                    }
                    else if (settings[0] == "ip" && settings[1] == "sys" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_IP, attRef_SYS, attRef_LOC, attRef_POW);
                    }
                    else if (settings[0] == "ip" && settings[1] == "pow" && settings[2] == "loc")
                    {
                        SetNewComm(attRef_IP, attRef_POW, attRef_LOC, attRef_SYS);
                    }
                    else if (settings[0] == "ip" && settings[1] == "pow" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_IP, attRef_POW, attRef_SYS, attRef_LOC);
                    }
                    else if (settings[0] == "ip" && settings[1] == "loc" && settings[2] == "sys")
                    {
                        SetNewComm(attRef_IP, attRef_LOC, attRef_SYS, attRef_POW);
                    }
                    else if (settings[0] == "ip" && settings[1] == "loc" && settings[2] == "pow")
                    {
                        SetNewComm(attRef_IP, attRef_LOC, attRef_POW, attRef_SYS);
                    }
                }
            }
        }

        /// <summary>
        /// The arguments fill the slots in order. The first goes to the highest Y with height 2.5,
        /// and the other three go to the lower slots with height 2. All four take X from _Xtemp and
        /// Z of 0.
        /// </summary>
        private static void SetNewComm(AttributeReference commREF0, AttributeReference commREF1, AttributeReference commREF2, AttributeReference commREF3)
        {
            commREF0.AlignmentPoint = new Point3d(_Xtemp, _Ytemp[0], 0);
            commREF0.Height = 2.5;

            commREF1.AlignmentPoint = new Point3d(_Xtemp, _Ytemp[1], 0);
            commREF1.Height = 2;

            commREF2.AlignmentPoint = new Point3d(_Xtemp, _Ytemp[2], 0);
            commREF2.Height = 2;

            commREF3.AlignmentPoint = new Point3d(_Xtemp, _Ytemp[3], 0);
            commREF3.Height = 2;

            // The flags come from _attributes in the same sorted order as the names that chose the
            // argument order. So invisibles[k] belongs to commREFk, and the k-th configured field
            // is hidden whatever its tag.
            List<bool> invisibles = _attributes.Select(x => x.IsInvisible).ToList();
            if (invisibles[0])
            {
                commREF0.Invisible = true;
            }
            else
                commREF0.Invisible = false;
            if (invisibles[1])
            {
                commREF1.Invisible = true;
            }
            else
                commREF1.Invisible = false;
            if (invisibles[2])
            {
                commREF2.Invisible = true;
            }
            else
                commREF2.Invisible = false;
            if (invisibles[3])
            {
                commREF3.Invisible = true;
            }
            else
                commREF3.Invisible = false;
        }
    }

    /// <summary>
    /// Only Name, PositionY and IsInvisible are read by the layout code. PositionY holds a real Y
    /// when filled by GetAttributesPropertiesPosition, but a rank such as 0 or -1 when built from
    /// the settings. Layer, Value and Tag are filled only by GetAttributesPropertiesPosition.
    /// </summary>
    public class AttributeProperty
    {
        public string Name { get; set; }
        public string Layer { get; set; }
        public string Value { get; set; }
        public string Tag { get; set; }
        public double PositionY { get; set; }
        public bool IsInvisible { get; set; }
    }
}
