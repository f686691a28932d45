/*
 * Static drawing helpers that take the box size as arguments instead of reading instance state.
 * They build stub lines for connector rows at a fixed 4-unit pitch, a rectangular border, and the
 * centred manufacturer and model labels. Each adds entities to a collection supplied by the caller
 * and opens no transaction, so the caller appends the entities to a block record.
 */
using System;
using System.Runtime;
using System.Linq.Expressions;

using System.Windows;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

using System.Data.SQLite;

using BELDAVIO;
using ChangeVariable = Scheme_Manager.ChangeVariable;

namespace ChangeFilters {
    public static class LinesAndText
    {
        /// <summary>
        /// Row j's stub runs 6 units outward from x = ±length at y = -6 - 4j; with length 20 and j
        /// 3 the IN stub goes from (-20, -18) to (-26, -18), on layer name plus _Conn.
        /// </summary>
        public static void ConnectorsLines(DBObjectCollection ents, int j, string side, string Layer, double length)
        {
            Line line = null;
            Point3d pnt1; Point3d pnt2;
            if (side == "IN")
            {
                pnt1 = new Point3d(-length, -6 - j * 4, 0);
                pnt2 = new Point3d(-length - 6, -6 - j * 4, 0);
                line = new Line(pnt1, pnt2);
            }
            else if (side == "OUT")
            {
                pnt1 = new Point3d(length, -6 - j * 4, 0);
                pnt2 = new Point3d(length + 6, -6 - j * 4, 0);
                line = new Line(pnt1, pnt2);
            }
            try { line.Layer = Layer + "_Conn"; } catch (Teigha.Runtime.Exception) { }
            ents.Add(line);
        }
        /// <summary>
        /// Rectangle from -length to length and from y 2 down to -height + 2; the wrapped index
        /// makes the fourth line close the shape.
        /// </summary>
        public static void BordersSquare(DBObjectCollection ents, double length, double height)
        {
            Point3d[] pets = new Point3d[]
            {
                    new Point3d(-length, -height + 2, 0),
                    new Point3d(length, -height + 2, 0),
                    new Point3d(length, 2, 0),
                    new Point3d(-length, 2, 0)
            };

            int nMax = pets.GetUpperBound(0);
            for (int i = 0, pos = 0; i <= nMax; i++)
            {
                pos = i == nMax ? 0 : i + 1;
                Line line = new Line(pets[i], pets[pos]);
                line.LineWeight = LineWeight.ByLayer;
                try { line.Layer = "Device_Border"; } catch (Teigha.Runtime.Exception) { }
                ents.Add(line);
            }
        }
        /// <summary>
        /// Adds a further downward offset d to the fixed pitch, so j 3 with d 2 puts the stub at y
        /// -20.
        /// </summary>
        public static void ConnectorsLines(DBObjectCollection ents, int j, int d, string side, string Layer, double length)
        {
            Line line = null;
            Point3d pnt1; Point3d pnt2;
            if (side == "IN")
            {
                pnt1 = new Point3d(-length, -6 - j * 4 - d, 0);
                pnt2 = new Point3d(-length - 6, -6 - j * 4 - d, 0);
                line = new Line(pnt1, pnt2);
            }
            else if (side == "OUT")
            {
                pnt1 = new Point3d(length, -6 - j * 4 - d, 0);
                pnt2 = new Point3d(length + 6, -6 - j * 4 - d, 0);
                line = new Line(pnt1, pnt2);
            }
            try { line.Layer = Layer + "_Conn"; } catch (Teigha.Runtime.Exception) { }
            ents.Add(line);
        }
        /// <summary>
        /// mod is replaced by the ChangeVariable value when it is "No". Either label shrinks from
        /// height 2 to 1.5 above 15 characters, and with no try block here both manuf and mod must
        /// be non-null.
        /// </summary>
        public static void ModManufAttribute(DBObjectCollection ents, Database db, string mod, string manuf)
        {
            /*Label of Device's manufacturer*/

            AttributeDefinition AttDef_Manuf = new AttributeDefinition();
            AttDef_Manuf.Tag = "MANUFACTURER";
            try { AttDef_Manuf.Layer = "Device_Manuf"; } catch (Teigha.Runtime.Exception) { }
            Point3d Position = new Point3d(0, -0.8, 0);
            AttDef_Manuf.HorizontalMode = TextHorizontalMode.TextCenter;
            AttDef_Manuf.AlignmentPoint = Position;
            AttDef_Manuf.TextString = manuf;
            AttDef_Manuf.Constant = true;
            AttDef_Manuf.LockPositionInBlock = true;
            AttDef_Manuf.Height = 2;
            if (manuf.Length > 15) AttDef_Manuf.Height = 1.5;
            ents.Add(AttDef_Manuf);

            /*Label of Device's model*/

            if (mod.Equals("No"))
            {
                mod = ChangeVariable.getValueString(); ;
                ChangeVariable.purgeValueString(); ;
            }
            //Add definition of attribute of Model of Device
            AttributeDefinition AttDef_mod = new AttributeDefinition();
            AttDef_mod.Tag = "MODEL";
            try { AttDef_mod.Layer = "Device_Model"; } catch (Teigha.Runtime.Exception) { }
            AttDef_mod.TextString = mod;
            Point3d position = new Point3d(0, -3.5, 0);
            AttDef_mod.HorizontalMode = TextHorizontalMode.TextCenter;
            AttDef_mod.AlignmentPoint = position;
            AttDef_mod.TextStyleId = db.Textstyle;
            AttDef_mod.LockPositionInBlock = true;
            AttDef_mod.Constant = true;
            AttDef_mod.Height = 2;
            if (mod.Length > 15) AttDef_mod.Height = 1.5;
            ents.Add(AttDef_mod);
        }
    }
}
