/*
 * Lets the user pick a block reference in the active drawing, reads its connectors and device
 * details, and opens a modal WPF dialog showing them. The constructor does all the work. It checks
 * the picked block, explodes it and treats each line whose rounded length equals six times the X
 * scale as a connector stub, sorting stubs into left and right by the sign of their X delta. Each
 * stub end point is resolved to connector details, which fill LSC, RSC and a Device whose INs and
 * OUTs hold the joined connector strings. The device, both lists and the block id then go to
 * AddSpaceWpf.
 */
using BELDAVIO;
using BELDAVIO.Additional;
using Scheme_Manager.BELDAVIOLight.Additional;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ixsato.SHARED;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Teigha.DatabaseServices;
using static System.Net.Mime.MediaTypeNames;
using Line = Teigha.DatabaseServices.Line;
using Polyline = Teigha.DatabaseServices.Polyline;
using Wpf = System.Windows;

namespace AddSpace
{
    public class AddSpace
    {
        private static double length = SharedData.Length;
        private static int height;

        private ObjectId BrObjId;
        private List<string> _typeOfSignal = new List<string>();
        private Device _dv = new Device();
        /// <summary>
        /// LSC and RSC get one entry per left or right stub, in the order the exploded lines were
        /// enumerated, each still ending in a backslash.
        /// </summary>
        private List<string> LSC = new List<string>();
        private List<string> RSC = new List<string>();
        /// <summary>
        /// Matches one piece of the connector format built below,
        /// Layer:digits_Connector(Description followed by an optional backslash.
        /// </summary>
        private Regex _connectorsRegex = new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");


        private double _formConstant = 0;

        public AddSpace()
        {
            // The static field is initialised only once per process, so it is re-read here to give
            // every pick the current shared value.
            length = SharedData.Length;
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Teigha.DatabaseServices.Database curDb = doc.Database;
            Editor ed = doc.Editor;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect AVCAD's block");
            peo.SetRejectMessage("You should choose BELDAVIO block");

            // The second argument asks for an exact type match, so classes derived from
            // BlockReference are rejected at the prompt.
            peo.AddAllowedClass(typeof(Teigha.DatabaseServices.BlockReference), true);
            peo.AllowObjectOnLockedLayer = true;

            PromptEntityResult res = ed.GetEntity(peo);
            if (res.Status != Bricscad.EditorInput.PromptStatus.OK)
                return;
            Teigha.Geometry.Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem;
            Teigha.Geometry.Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem.Inverse();
            ObjectId BlockRefObjId = res.ObjectId;

            BrObjId = BlockRefObjId;
            DBObjectCollection br_collection = new DBObjectCollection();
            List<Teigha.Geometry.Point3d> l_line_list = new List<Teigha.Geometry.Point3d>();
            List<Teigha.Geometry.Point3d> r_line_list = new List<Teigha.Geometry.Point3d>();

            using (Teigha.DatabaseServices.Transaction tr = curDb.TransactionManager.StartTransaction())
            {
                Teigha.DatabaseServices.BlockReference br = (tr.GetObject(BlockRefObjId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockReference);
                bool IsValidBlock = BELDAVIO.StaticGeometry.CheckTypeOfAddSpaceBlockReference(br);
                if (!IsValidBlock)
                {
                    tr.Commit();
                    tr.Dispose();
                    Wpf.MessageBox.Show("\nYou did not select AVCAD block.");
                    return;
                }

                // Explode fills the collection with entities that are not added to the database,
                // so the selected block itself stays unchanged.
                br.Explode(br_collection);
                List<AttributeDefinition> att_def_list = new List<AttributeDefinition>();
                List<MText> mtext_list = new List<MText>();
                Teigha.Geometry.Scale3d s3d = br.ScaleFactors;
                // Connector stubs are recognised by length alone. With an X scale of 2, only lines
                // whose length rounds to 12.00 count.
                double requiendsolution = 6 * s3d.X;                
                foreach (Teigha.DatabaseServices.Entity ent in br_collection)
                {
                    if (ent is Line)
                    {
                        Line line = (Line) ent;
                        // A negative X delta puts the end point on the left, so it is taken as an
                        // input connector. A positive delta marks an output. Lines with zero X
                        // delta match neither branch and are skipped.
                        if (Math.Round(line.Length, 2) == Math.Round(requiendsolution, 2) && line.Delta.X < 0)
                        {
                            l_line_list.Add(line.EndPoint);
                        }
                        else if (Math.Round(line.Length, 2) == Math.Round(requiendsolution, 2) && line.Delta.X > 0)
                        {
                            r_line_list.Add(line.EndPoint);
                        }
                    }

                }

                string connector = null;
                for (int v = 0; v < l_line_list.Count(); v++)
                {
                    ConnectorInfo connectorInfo = StaticGeometry.GetConnectorInfo(br, l_line_list.ElementAt(v));
                    // For a layer "Video", connector "HDMI" and description "in", this builds
                    // "Video:1_HDMI(in\", with the trailing backslash acting as the separator.
                    connector = connectorInfo.Layer + ":1" + "_" + connectorInfo.Connector + "(" + connectorInfo.Description+"\\";
                    LSC.Add(connector);
                    // Only the first connector fills the device fields, so later connectors cannot
                    // change them.
                    if (v == 0)
                    {
                        _dv.FullName = connectorInfo.FullModel;
                        _dv.Manufacturer = connectorInfo.Manufacturer;
                        _dv.Model = connectorInfo.Model;
                        _dv.Sysname = connectorInfo.Sysname;
                        _dv.PowerString = connectorInfo.Power;
                        _dv.IP = connectorInfo.IP;
                        _dv.Location = connectorInfo.Location;
                        _dv.HardOptionsList = connectorInfo.HardOptions;
                        _dv.SoftOptionsList = connectorInfo.SoftOptions;
                    }

                }

                // Concatenating onto null gives the first entry unchanged, so connector stays null
                // only when there are no left stubs.
                connector = null;
                for (int d = 0; d < l_line_list.Count(); d++)
                {
                    connector += LSC.ElementAt(d);
                }

                // Drops the final backslash, leaving "A:1_X(a\B:1_Y(b" for two connectors.
                if (System.Object.ReferenceEquals(connector, null) == false)
                    connector = connector.Substring(0, connector.Length - 1);
         

                string connector2 = null;
                for (int v = 0; v < r_line_list.Count(); v++)
                {
                    ConnectorInfo connectorInfo2 = StaticGeometry.GetConnectorInfo(br, r_line_list.ElementAt(v));
                    connector2 = connectorInfo2.Layer + ":1" + "_" + connectorInfo2.Connector + "(" + connectorInfo2.Description + "\\";
                    RSC.Add(connector2);
                    // This runs after the left loop, so when both sides have stubs the first right
                    // connector's device details replace the left ones.
                    if (v == 0)
                    {
                        _dv.FullName = connectorInfo2.FullModel;
                        _dv.Manufacturer = connectorInfo2.Manufacturer;
                        _dv.Model = connectorInfo2.Model;
                        _dv.Sysname = connectorInfo2.Sysname;
                        _dv.PowerString = connectorInfo2.Power;
                        _dv.IP = connectorInfo2.IP;
                        _dv.Location = connectorInfo2.Location;
                        _dv.HardOptionsList = connectorInfo2.HardOptions;
                        _dv.SoftOptionsList = connectorInfo2.SoftOptions;
                    }

                }

                connector2 = null;
                for (int d = 0; d < r_line_list.Count(); d++)
                {
                    connector2 += RSC.ElementAt(d);
                }

                if (System.Object.ReferenceEquals(connector2, null) == false)
                    connector2 = connector2.Substring(0, connector2.Length - 1);
                
                // With no stubs on either side, the device details come from the block as a whole
                // instead of from a connector point.
                if (System.Object.ReferenceEquals(connector2, null) == true && System.Object.ReferenceEquals(connector, null) == true)
                {
                    ConnectorInfo connectorInfo2 = StaticGeometry.GetDeviceInfo(br);
                    _dv.FullName = connectorInfo2.FullModel;
                    _dv.Manufacturer = connectorInfo2.Manufacturer;
                    _dv.Model = connectorInfo2.Model;
                    _dv.Sysname = connectorInfo2.Sysname;
                    _dv.PowerString = connectorInfo2.Power;
                    _dv.IP = connectorInfo2.IP;
                    _dv.Location = connectorInfo2.Location;
                    _dv.HardOptionsList = connectorInfo2.HardOptions;
                    _dv.SoftOptionsList = connectorInfo2.SoftOptions;
                }
                // "No" stands for an empty side in INs and OUTs, and the dialog still receives the
                // empty lists.
                if (System.Object.ReferenceEquals(connector, null) == true)
                {
                    _dv.INs = "No";
                }
                else
                {
                    _dv.INs = connector;
                }
                if (System.Object.ReferenceEquals(connector2, null) == true)
                {
                    _dv.OUTs = "No";
                }
                else
                {
                    _dv.OUTs = connector2;
                }

                tr.Commit();
                tr.Dispose();

            }

            // ShowDialog is modal, so the constructor returns only after the dialog closes, and
            // the dialog gets the block id to act on.
            AddSpaceWpf wpf = new AddSpaceWpf(_dv, LSC, RSC, BrObjId);
            wpf.ShowDialog();
        }


    }
}
