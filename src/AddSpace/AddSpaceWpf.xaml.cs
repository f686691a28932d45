/*
 * Lets the user edit a device's input and output connector columns, then rebuilds the device's
 * block in the active BricsCAD drawing. The constructor, RefreshBlock and the rotate handler keep
 * the preview canvas and the two columns of row button controls in step with the device's INs and
 * OUTs strings. On OK, the connector strings are parsed into rows and BlockHeight sets the shared
 * static height. BlockEntities then builds the border, connector texts, lead lines and
 * manufacturer and model texts into a new block definition, and the attributes are placed relative
 * to that height. The single path replaces the reference held in BrObjId; the multiple path
 * replaces each selected reference whose MODEL attribute matches the device, carrying over
 * SYSNAME, LOCATION and IP. Each path writes inside one transaction with the document locked, so
 * the drawing changes only if the commit is reached.
 */
using BELDAVIO;
using BELDAVIO.Additional;
using Scheme_Manager.BELDAVIOLight.Additional;
using ixsato.SHARED;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = System.Exception;
using Application = Bricscad.ApplicationServices.Application;
using ChangeVariable = Scheme_Manager.ChangeVariable;

namespace AddSpace
{
    /// <summary>
    /// Interaction logic for AddSpaceWpf.xaml
    /// </summary>
    public partial class AddSpaceWpf : Window
    {
        /// <summary>
        /// Signal types handed to CanvasClass.CanvasDrawAddSpace for the preview; GetConnectors
        /// keeps only connectors whose layer is in this list when its filter is anything other than
        /// "Full".
        /// </summary>
        private readonly List<string> _typeOfSignal = new List<string>();
        /// <summary>
        /// The device being edited: RefreshBlock and AddSpaceRotate_Click overwrite its INs and
        /// OUTs, and mod_manuf_attribute may replace its Model before the block is built.
        /// </summary>
        private Device DV = new Device();
        private string LeftConnector;
        private List<string> LSC = new List<string>(); // Левая и правая колонки входов/выходов.
        private string RightConnector;
        /// <summary>
        /// These statics are shared by every instance of the window. The constructor re-reads them
        /// from SharedData, so all instances use the values read by the most recently constructed
        /// window.
        /// </summary>
        private static double length = SharedData.Length; // Allow to make adjustments to other scripts
        private static double connHeight = SharedData.Height;
        private static bool addSpace = SharedData.AddFLSpace;

        /// <summary>
        /// Group 2 is the layer before ':', group 4 the digit quantity, group 6 the connector info
        /// between '_' and '(', and group 10 the description after '(' up to the next backslash.
        /// For example, "Video:2_HDMI(Input\" gives layer "Video", quantity "2", info "HDMI" and
        /// description "Input".
        /// </summary>
        private readonly Regex _connectorsRegex = new Regex("((.[^:]+)(:)(\\d+)(_)((^$)|([^(]*))?([(])(.[^\\\\]*)?([\\\\])?)"); //Regex to find connectors
        /// <summary>
        /// Written only by BlockHeight, and read by BordersSquare and by every attribute offset, so
        /// BlockHeight must run before either of them; both click handlers get this order by
        /// calling BlockEntities before adding attributes.
        /// </summary>
        private static int height; // Allow to make adjustments to other scripts

        /// <summary>
        /// Always 0, so subtracting it from the attribute offsets leaves them unchanged.
        /// </summary>
        private readonly double _formConstant = 0;
        private List<string> RSC = new List<string>();
        /// <summary>
        /// Block reference that the OK button replaces. After a replacement it is reset to the last
        /// created entity, so a second OK acts on the new reference.
        /// </summary>
        private ObjectId BrObjId;

        /// <summary>
        /// lsc and rsc are the row lists for the left and right button columns. The canvases are
        /// filled only after InitializeComponent, because the named XAML elements are created
        /// there.
        /// </summary>
        public AddSpaceWpf(Device dv, List<string> lsc, List<string> rsc, ObjectId brObjId)
        {
            DV = dv;
            LeftConnector = DV.INs;
            RightConnector = DV.OUTs;
            LSC = lsc;
            RSC = rsc;

            BrObjId = brObjId;

            InitializeComponent();

            // Refreshes the shared statics in case SharedData changed since the static
            // initializers ran.
            length = SharedData.Length;
            connHeight =SharedData.Height;
            addSpace =SharedData.AddFLSpace;

            // Draws the block preview from the device's current INs and OUTs.
            CanvasClass.CanvasDrawAddSpace(DV, BlockCanvas_AddSpace, _typeOfSignal);

            // The loop runs to Count inclusive, so each column gets one more control than it has
            // rows. For 3 rows, 4 controls are placed at tops 0, 15, 30 and 45.
            for (int i = 0; i <= LSC.Count(); i++)
            {
                var uc = new UC_AddS_BTN(DV, LSC, i, RSC);
                BlockCanvas_AddSpace_Left.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }

            for (int i = 0; i <= RSC.Count(); i++)
            {
                var ucr = new UcAddsBtnRight(DV, RSC, i, LSC);
                BlockCanvasAddSpaceRight.Children.Add(ucr);
                Canvas.SetTop(ucr, i * 15);
            }
        }

        /// <summary>
        /// Stores the new connector string sss on DV, on the input side when ii is "IN" and the
        /// output side for any other value. It then redraws the preview and rebuilds the buttons of
        /// that side only.
        /// </summary>
        public void RefreshBlock(string sss, List<string> ls, string ii)
        {
            if (ii == "IN")
            {
                DV.INs = sss;
            }
            else
            {
                DV.OUTs = sss;
            }

            CanvasClass.CanvasDrawAddSpace(DV, BlockCanvas_AddSpace, _typeOfSignal);

            if (ii == "IN")
            {
                BlockCanvas_AddSpace_Left.Children.Clear();
                // The number of controls comes from ls, while each control is built with the field
                // lists LSC and RSC.
                for (int i = 0; i <= ls.Count(); i++)
                {
                    var uc = new UC_AddS_BTN(DV, LSC, i, RSC);
                    BlockCanvas_AddSpace_Left.Children.Add(uc);
                    Canvas.SetTop(uc, i * 15);
                }
            }
            else
            {
                BlockCanvasAddSpaceRight.Children.Clear();
                for (int i = 0; i <= ls.Count(); i++)
                {
                    var ucr = new UcAddsBtnRight(DV, RSC, i, LSC);
                    BlockCanvasAddSpaceRight.Children.Add(ucr);
                    Canvas.SetTop(ucr, i * 15);
                }
            }
        }

        /// <summary>
        /// Builds a new block definition from DV and swaps it in for the reference in BrObjId at
        /// the same position. It then lets AttributesPropertiesPosition place the attributes of the
        /// new reference.
        /// </summary>
        private void AddSpaceOK_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            //get the database and the editor
            Database db = doc.Database;
            Editor ed = doc.Editor;

            //start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The document is locked because this runs from a window event rather than a
                // command, and the drawing database is written here.
                using (DocumentLock docloc = Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    //get the block table
                    BlockTable bt = (BlockTable) tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                    //get a unique block name
                    string blockname = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(bt, DV.FullName + "_1");

                    //create a new block table record
                    BlockTableRecord space = new BlockTableRecord();
                    // Special characters are stripped after the name was made unique, from
                    // DV.FullName plus "_1".
                    blockname = NamesAndSymbols.RemoveSpecialCharacters(blockname);
                    space.Name = blockname;

                    // The block table is opened for read, so it has to be upgraded before bt.Add
                    // can write the new record.
                    bt.UpgradeOpen();
                    Application.UpdateScreen();


                    //temp block id to pass to subroutine
                    ObjectId blockId = bt.Add(space);
                    tr.AddNewlyCreatedDBObject(space, true);

                    //call the subroutine
                    DBObjectCollection ents = BlockEntities(length, blockId, "Full");

                    //loop through the subroutine DBObject collection
                    foreach (Entity ent in ents)
                    {
                        //add each entity to the database
                        space.AppendEntity(ent);
                        // Lets users explode the new block back into its parts.
                        space.Explodable = true;
                        tr.AddNewlyCreatedDBObject(ent, true);
                    }

                    // The old reference is only read for its position here; it is erased at the
                    // end of the same transaction.
                    var br = tr.GetObject(BrObjId, OpenMode.ForWrite) as BlockReference;
                    Point3d pos = new Point3d(br.Position.X, br.Position.Y, br.Position.Z);
                    BlockTableRecord btr = (BlockTableRecord) tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    //create a new block reference at the new position
                    BlockReference blockref = new BlockReference(pos, blockId);
                    btr.AppendEntity(blockref);

                    // Block units are set to millimetres on the new reference.
                    blockref.BlockUnit = UnitsValue.Millimeters; //set UnitsValue to millimeters

                    tr.AddNewlyCreatedDBObject(blockref, true);



                    AttributeDefinition attdef1 = new AttributeDefinition();
                    // The attribute offsets depend on height, which BlockEntities has just set.
                    // With height 29, LOCATION sits at y -30, IP at -33, MODEL at -40, POWER at
                    // -26.5 and USER at -31.
                    AttributeAdd attadd1 = new AttributeAdd(attdef1, 2.5, "SYSNAME", DV.Sysname, "Device_Sysname",
                        new Point3d(0, 3, 0), false, space, tr, blockref);

                    AttributeDefinition attdef2 = new AttributeDefinition();
                    AttributeAdd attadd2 = new AttributeAdd(attdef2, 2, "LOCATION", DV.Location, "Comment",
                        new Point3d(0, -height - 1 - _formConstant, 0), false, space, tr, blockref);

                    AttributeDefinition attdef3 = new AttributeDefinition();
                    AttributeAdd attadd3 = new AttributeAdd(attdef3, 2, "IP", DV.IP, "Comment",
                        new Point3d(0, -height - 4 - _formConstant, 0), false, space, tr, blockref);

                    AttributeDefinition attdef4 = new AttributeDefinition();
                    AttributeAdd attadd4 = new AttributeAdd(attdef4, 2, "MODEL", DV.Manufacturer + " " + DV.Model, "Comment",
                        new Point3d(0, -height - 11 - _formConstant, 0), true, space, tr, blockref);

                    List<string> HardOptions = DV.HardOptionsList;
                    // Each hard option is placed at the same y as MODEL, tagged "HARD OPTION 1",
                    // "HARD OPTION 2" and so on.
                    for (int i = 0; i < HardOptions.Count; i++)
                    {
                        AttributeDefinition attdefOpt = new AttributeDefinition();
                        AttributeAdd attaddOpt = new AttributeAdd(attdefOpt, 2, "HARD OPTION " + (i + 1), HardOptions.ElementAt(i), "Comment",
                       new Point3d(0, -height - 11 - _formConstant, 0), true, space, tr, blockref);
                    }

                    // Soft options use text size 1 at y -12 - height, tagged "OPTION 1", "OPTION
                    // 2" and so on.
                    List<string> SoftOptions = DV.SoftOptionsList;
                    for (int i = 0; i < SoftOptions.Count; i++)
                    {
                        AttributeDefinition attdefOpt = new AttributeDefinition();
                        AttributeAdd attaddOpt = new AttributeAdd(attdefOpt, 1, "OPTION " + (i + 1), SoftOptions.ElementAt(i), "Comment",
                       new Point3d(0, -12 - height, 0), true, space, tr, blockref);
                    }

                    AttributeDefinition attdef5 = new AttributeDefinition();
                    AttributeAdd attadd5 = new AttributeAdd(attdef5, 2, "POWER", DV.PowerString.ToString(), "Comment",
                        new Point3d(0, -height + 2.5 - _formConstant, 0), false, space, tr, blockref);

                    AttributeDefinition attdef6 = new AttributeDefinition();
                    AttributeAdd attadd6 = new AttributeAdd(attdef6, 2, "USER", "Yes", "Comment",
                        new Point3d(0, -height - 2 - _formConstant, 0), true, space, tr, blockref);

                    // The old reference is erased only after the new one and its attributes exist,
                    // inside the same transaction.
                    br.Erase();

                    //commit the transaction
                    tr.Commit();
                }
            }

            // Redraws after the commit so the new reference is shown before it is selected below.
            ed.UpdateScreen();
            ed.Regen();

            var selectedBlockObjId = Utils.EntLast();

            // The entity inserted last is now the new reference, so BrObjId follows it for later
            // clicks.
            BrObjId = Utils.EntLast();

            //получаем доступ к lastObject и обработка его как одиночного объекта
            Bricscad.EditorInput.SelectionSet ss;
            // Reselects the last object and positions attributes on any block reference in the
            // selection. Any exception is swallowed, which leaves the block as inserted.
            try
            {
                ss = ed.SelectLast().Value;
                foreach (SelectedObject soQSel in ss)
                {
                    if (soQSel.ObjectId.ObjectClass.Name == "AcDbBlockReference")
                    AttributesProperties.AttributesPropertiesPosition(soQSel.ObjectId);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// it create all needfull block Entities and return to the block and add to the block table
        /// </summary>
        /// <param name="length"></param>
        /// <returns> DB Object Collection for created Block Table Record</returns>
        private DBObjectCollection BlockEntities(double length, ObjectId btrId, string filterType)
        {
            //get the database and the editor
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The database is needed only for the current text style used by mod_manuf_attribute.
            Database db = doc.Database;

            // Collects every entity of the new block definition: border lines, per-row connector
            // attribute definitions and lead lines, then the manufacturer and model texts. The
            // caller appends them to the record.
            DBObjectCollection ents = new DBObjectCollection();

            //add the connectors
            List<Connector> listIns = GetConnectors(DV.INs, filterType);
            List<Connector> listOuts = new List<Connector>();

            listOuts = GetConnectors(DV.OUTs, filterType);

            double vv = connHeight; //4% of difference in heigth diag and bricscad
            // Extra top offset for the rows: with spacing vv 5 and AddFirstLastSpace set, the rows
            // shift down by 1; otherwise there is no shift.
            double st1 = ixsato.Properties.Settings.Default.AddFirstLastSpace ? vv - 4d : 0d;

            // Must run before BordersSquare, which sizes the border from the height computed here.
            BlockHeight(listIns, listOuts);

            BordersSquare(ents);

            //Создание блоков входных сигналов
            int i = 0;
            // Each connector yields Quantity rows. The row index i advances for every unit, SPACE
            // ones included, so a SPACE entry leaves an empty row in the column.
            foreach (Connector conn in listIns)
                for (int j = 0; j < Convert.ToInt32(conn.Quantity); j++)

                {
                    // A row whose info and description are both "SPACE" gets no text and no lead
                    // line.
                    if (conn.ConnectorInfo == "SPACE" && conn.Description == "SPACE")
                    {
                    }
                    else
                    {
                        // The left type text ends at x -length - 1, outside the border, and the
                        // description starts at -length + 1, inside it. With vv 5, st1 1 and row i
                        // 2, the type sits at y -16.5 and the description at y -17.6.
                        AddAttributeDefinition(conn.Layer, 1.6, new Point3d(-length - 1, (-6 - i * (vv) + 0.5) - st1, 0),
                            "IN", conn.ConnectorInfo, conn.ConnectorInfo, "Type", ents);
                        // A multi-unit connector numbers each description with two digits, so
                        // "Input" with quantity 3 gives "Input 01", "Input 02" and "Input 03". The
                        // tag stays "Input" for all three.
                        if (Convert.ToInt32(conn.Quantity) > 1)
                        {
                            AddAttributeDefinition(conn.Layer + "_Note", 1.8,
                           new Point3d(-length + 1, -6 - i * (vv) - 0.6 - st1, 0), "IN", conn.Description,
                           conn.Description + " " + (j + 1).ToString("D2"), "Description", ents);
                        }
                        else
                        {
                            AddAttributeDefinition(conn.Layer + "_Note", 1.8,
                            new Point3d(-length + 1, -6 - i * (vv) - 0.6 - st1, 0), "IN", conn.Description,
                            conn.Description, "Description", ents);
                        }
                        // Draws the lead line for the same row index, so the line and its texts
                        // stay aligned.
                        ConnectorLines(ents, conn.Layer, "IN", i);
                    }
                    i++;
                }


            //Создание блоков выходных сигналов
            i = 0;
            // Outputs restart the row index at 0 and mirror the input layout on the right edge:
            // the type starts outside at length + 1 and the description ends inside at length - 1.
            foreach (Connector conn in listOuts)
                for (int j = 0; j < Convert.ToInt32(conn.Quantity); j++)
                {
                    if (conn.ConnectorInfo == "SPACE" && conn.Description == "SPACE")
                    {
                    }
                    else
                    {
                        AddAttributeDefinition(conn.Layer, 1.6, new Point3d(length + 1, (-6 - i * (vv) + 0.5) - st1, 0),
                            "OUT", conn.ConnectorInfo, conn.ConnectorInfo, "Type", ents);
                        if (Convert.ToInt32(conn.Quantity) > 1)
                        {
                            AddAttributeDefinition(conn.Layer + "_Note", 1.8,
                            new Point3d(length - 1, -6 - i * (vv) - 0.6 - st1, 0), "OUT", conn.Description,
                            conn.Description + " " + (j + 1).ToString("D2"), "Description", ents);
                        }
                        else
                        {
                            AddAttributeDefinition(conn.Layer + "_Note", 1.8,
                            new Point3d(length - 1, -6 - i * (vv) - 0.6 - st1, 0), "OUT", conn.Description,
                            conn.Description, "Description", ents);
                        }
                        ConnectorLines(ents, conn.Layer, "OUT", i);
                    }
                    i++;
                }

            // Adds the centred manufacturer and model texts after the rows, and may replace
            // DV.Model.
            mod_manuf_attribute(ents, db);

            return ents;
        }

        /// <summary>
        ///     Сплитит коннекторы в список
        /// </summary>
        /// <param name="connectors"> строка с коннекторами</param>
        /// <returns> список коннекторов</returns>
        private List<Connector> GetConnectors(string connectors, string filterType)
        {
            // Returns an empty list when the string has no match.
            List<Connector> list = new List<Connector>();
            if (_connectorsRegex.IsMatch(connectors))
            {
                MatchCollection mat = _connectorsRegex.Matches(connectors);
                foreach (Match match in mat)
                {
                    // Re-matching the match's own text yields the same groups; the groups are read
                    // from this second match.
                    Match singleConnector = _connectorsRegex.Match(match.Value);
                    Connector connector = new Connector();
                    connector.Layer = singleConnector.Groups[2].Value;
                    connector.Quantity = singleConnector.Groups[4].Value;
                    connector.ConnectorInfo = singleConnector.Groups[6].Value;
                    connector.Description = singleConnector.Groups[10].Value;

                    // "Full" keeps every connector, SPACE entries included, so they still take up
                    // rows. Any other filter drops SPACE entries and connectors whose layer is not
                    // in _typeOfSignal.
                    if (filterType == "Full")
                    {
                        list.Add(connector);
                    }
                    else
                    {
                        if (connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE")
                        {
                            continue;
                        }
                        if (_typeOfSignal.Contains(connector.Layer))
                            list.Add(connector);
                    }
                }
            }

            return list;
        }

        private void BlockHeight(List<Connector> listIns, List<Connector> listOuts)
        {
            // The row spacing here comes from the SpaceHeight setting and is truncated to an
            // integer.
            int vv = Convert.ToInt32(ixsato.Properties.Settings.Default.SpaceHeight);
            // The first and last gap: with spacing 5, st1 is +1 when AddFirstLastSpace is set and
            // -1 otherwise.
            int st1 = ixsato.Properties.Settings.Default.AddFirstLastSpace ? vv - 4 : (-vv + 4);
            int x = listIns.Sum(c => Convert.ToInt32(c.Quantity));
            int y = listOuts.Sum(c => Convert.ToInt32(c.Quantity));
            // Height follows the larger column, counting every unit including SPACE rows. With
            // spacing 5, 3 input rows and 4 output rows, it is 4*5 + 8 + 1 = 29 with the flag set
            // and 27 without it.
            height = x < y ? y * vv + 8 + st1 : x * vv + 8 + st1;
        }

        /// <summary>
        ///     it create square of block
        /// </summary>
        /// <param name="ents"> collection of block objects</param>
        /// <returns> square of block</returns>
        private void BordersSquare(DBObjectCollection ents)
        {
            //edge points
            Point3d[] corners =
            {
                new Point3d(-length, -height + 2, 0), new Point3d(length, -height + 2, 0), new Point3d(length, 2, 0),
                new Point3d(-length, 2, 0)
            };

            //draw the lines
            int n = corners.GetUpperBound(0);
            // Joins consecutive corners, and the last index wraps to 0 to close the rectangle.
            // With length 20 and height 29 the corners are (-20,-27), (20,-27), (20,2) and
            // (-20,2).
            for (int i = 0; i <= n; i++)
            {
                //obtain the next point number
                int j = i == n ? 0 : i + 1;
                Line ln = new Line(corners[i], corners[j]);
                // Setting a layer that does not exist in the drawing throws; the exception is
                // swallowed and the line keeps whatever layer it had.
                try
                {
                    ln.Layer = "Device_Border";
                }
                catch (Teigha.Runtime.Exception)
                {
                }

                // Line weight follows the layer.
                ln.LineWeight = LineWeight.ByLayer;

                //addd the lines to the block
                ents.Add(ln);
            }
        }

        /// <summary>
        ///     it create tips for all connectors
        /// </summary>
        /// <param name="layer"> layer name</param>
        /// <param name="side"> left or right side of block</param>
        /// <param name="tag"> attribute tag prefix</param>
        /// <param name="textString">attribute tag</param>
        /// <param name="ents">collection of block objects</param>
        /// <returns>collection of block objects</returns>
        private void AddAttributeDefinition(string layer, double textSize,
            Point3d position, string side, string tag,
            string textString, string type, DBObjectCollection ents)
        {
            // Builds one constant attribute definition for a connector row. Its tag and text are
            // supplied by the caller, and its alignment depends on side and type.
            AttributeDefinition myAttDef = new AttributeDefinition();

            myAttDef.Tag = tag;
            try
            {
                // If the layer is missing, the definition keeps its default layer and is still
                // added.
                myAttDef.Layer = layer;
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            myAttDef.TextString = textString;
            myAttDef.Height = textSize;
            // On the left, type texts are right-aligned to their alignment point so they end
            // outside the border, and descriptions start at their position inside it. The right
            // side mirrors this, with type texts starting outside and descriptions right-aligned
            // inside.
            if (side == "IN")
                if (type == "Type")
                {
                    myAttDef.HorizontalMode = TextHorizontalMode.TextRight;
                    myAttDef.AlignmentPoint = position;
                }
                else
                {
                    myAttDef.Position = position;
                }
            else if (type == "Type")
            {
                myAttDef.Position = position;
            }
            else
            {
                myAttDef.HorizontalMode = TextHorizontalMode.TextRight;
                myAttDef.AlignmentPoint = position;
            }

            // A constant definition keeps one value in the block definition, shared by every
            // reference to it.
            myAttDef.Constant = true;
            myAttDef.Verifiable = true;
            ents.Add(myAttDef);
        }

        /// <summary>
        ///     it create leader lines to connectors
        /// </summary>
        /// <param name="ents">collection of block objects</param>
        /// <param name="layer"> layer name</param>
        /// <param name="side"> left or right side of block</param>
        /// <param name="j">i variable</param>
        /// <returns>collection of block objects</returns>
        private void ConnectorLines(DBObjectCollection ents, string layer, string side, int j)
        {
            // Draws a 6-unit lead line outward from the border edge at the row's base line. Its
            // side is chosen by "IN" or "OUT".
            Line ln = null;

            // The spacing here comes from the SpaceHeight setting, while BlockEntities spaces the
            // texts by SharedData.Height.
            double vv = ixsato.Properties.Settings.Default.SpaceHeight;// 4% of difference in heigth diag and bricscad
            double st1 = ixsato.Properties.Settings.Default.AddFirstLastSpace ? vv - 4d : 0d;

            if (side == "IN")
            {
                // With vv 5, st1 1 and row 2, the input line runs from (-length, -17) to (-length
                // - 6, -17), just below the type text at -16.5.
                Point3d from = new Point3d(-length, -6 - j * (vv) - st1, 0);
                Point3d to = new Point3d(-length - 6, -6 - j * (vv) - st1, 0);
                ln = new Line(from, to);
            }
            else if (side == "OUT")
            {
                Point3d from = new Point3d(length, -6 - j * (vv) - st1, 0);
                Point3d to = new Point3d(length + 6, -6 - j * (vv) - st1, 0);
                ln = new Line(from, to);
            }

            try
            {
                // The line goes on the connector's layer with "_Conn" appended; if that layer is
                // missing, the exception is swallowed.
                ln.Layer = layer + "_Conn";
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            ents.Add(ln);
        }

        /// <summary>
        /// Adds two centred constant texts near the top of the block: the manufacturer at y -0.8
        /// and the model at y -3.5.
        /// </summary>
        private void mod_manuf_attribute(DBObjectCollection ents, Database db)
        {
            AttributeDefinition attdef1 = new AttributeDefinition();
            attdef1.Tag = "MANUFACTURER";
            try
            {
                attdef1.Layer = "Device_Manuf";
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            Point3d point3 = new Point3d(0, -0.7999999999999998, 0);
            attdef1.HorizontalMode = TextHorizontalMode.TextCenter;
            attdef1.AlignmentPoint = point3;
            attdef1.TextString = DV.Manufacturer;
            attdef1.Constant = true;
            attdef1.LockPositionInBlock = true;
            attdef1.Height = 2;
            attdef1.TextString = DV.Manufacturer;
            try
            {
                // Names longer than 15 characters drop to height 1.5. The catch also covers a null
                // manufacturer, which then keeps height 2.
                if (DV.Manufacturer.Length > 15)
                    attdef1.Height = 1.5;
            }
            catch (Exception)
            {
            }

            ents.Add(attdef1);

            // A model of exactly "No" is replaced on DV with ChangeVariable's stored value, which
            // is then purged. The replacement also changes the MODEL attribute text the click
            // handlers build later.
            if (DV.Model.Equals("No"))
            {
                DV.Model = ChangeVariable.getValueString();
                ChangeVariable.purgeValueString();
            }

            AttributeDefinition attdef2 = new AttributeDefinition();
            attdef2.Tag = "MODEL";
            try
            {
                attdef2.Layer = "Device_Model";
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            attdef2.TextString = DV.Model;
            Point3d point4 = new Point3d(0, -3.5, 0);
            attdef2.HorizontalMode = TextHorizontalMode.TextCenter;
            attdef2.AlignmentPoint = point4;
            // The model text uses the drawing's current text style; the manufacturer text does not
            // set one.
            attdef2.TextStyleId = db.Textstyle;
            attdef2.LockPositionInBlock = true;
            attdef2.Constant = true;
            attdef2.Height = 2;
            try
            {
                // Same 15-character rule as the manufacturer text.
                if (DV.Model.Length > 15)
                    attdef2.Height = 1.5;
            }
            catch (Exception)
            {
            }

            ents.Add(attdef2);
        }

        /// <summary>
        /// Swaps the input and output strings on DV and the left and right row lists, then redraws
        /// the preview and rebuilds both button columns. A second click restores the original
        /// sides.
        /// </summary>
        private void AddSpaceRotate_Click(object sender, RoutedEventArgs e)
        {
            string leftCon = DV.INs;
            string rightCon = DV.OUTs;
            DV.INs =  rightCon;
            DV.OUTs = leftCon;
            List<string> ls = LSC;
            List<string> rs = RSC;
            LSC = rs;
            RSC = ls;


            CanvasClass.CanvasDrawAddSpace(DV, BlockCanvas_AddSpace, _typeOfSignal);

            BlockCanvas_AddSpace_Left.Children.Clear();
            // Inclusive bound as in the constructor: one control more than rows.
            for (int i = 0; i <= LSC.Count(); i++)
            {
                var uc = new UC_AddS_BTN(DV, LSC, i, RSC);
                BlockCanvas_AddSpace_Left.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }

            # region Делаем правые кнопки
            BlockCanvasAddSpaceRight.Children.Clear();
            for (int i = 0; i <= RSC.Count(); i++)
            {
                var ucr = new UcAddsBtnRight(DV, RSC, i, LSC);
                BlockCanvasAddSpaceRight.Children.Add(ucr);
                Canvas.SetTop(ucr, i * 15);
            }
            # endregion
        }

        private void AddSpaceClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds one new block definition from DV, then replaces each selected reference whose
        /// MODEL attribute matches the device. SYSNAME, LOCATION and IP are carried over from the
        /// old reference.
        /// </summary>
        private void MultipleBlocksBtn_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            //get the database and the editor
            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<ObjectId> addedBlocks = new List<ObjectId>();

            //start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                using (DocumentLock docloc = doc.LockDocument())
                {
                    PromptSelectionOptions psSelectOptions = new PromptSelectionOptions();
                    psSelectOptions.MessageForAdding = "\nChoose Block references:";

                    PromptSelectionResult res = ed.GetSelection(psSelectOptions);
                    // Returning here disposes the transaction uncommitted and releases the lock,
                    // so the drawing is left unchanged.
                    if (res.Status != PromptStatus.OK)
                    {
                        return;
                    }
                    //get the block table
                    BlockTable bt = (BlockTable) tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                    //get a unique block name
                    string blockname = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(bt, DV.FullName + "_1");

                    // The name is made unique from DV.FullName plus "_1" first and stripped of
                    // special characters afterwards, as in the OK handler.
                    blockname = NamesAndSymbols.RemoveSpecialCharacters(blockname);

                    //create a new block table record
                    BlockTableRecord space = new BlockTableRecord();
                    space.Name = blockname;

                    // Opened for read above, so the table is upgraded before adding the record.
                    bt.UpgradeOpen();

                    //temp block id to pass to subroutine
                    ObjectId blockId = bt.Add(space);
                    // The definition is added before the selection is checked, so it is committed
                    // even if no selected reference passes the checks below.
                    tr.AddNewlyCreatedDBObject(space, true);

                    //call the subroutine
                    DBObjectCollection ents = BlockEntities(length, blockId, "Full");

                    //loop through the subroutine DBObject collection
                    foreach (Entity ent in ents)
                    {
                        //add each entity to the database
                        space.AppendEntity(ent);
                        space.Explodable = true;
                        tr.AddNewlyCreatedDBObject(ent, true);
                    }

                    BlockTableRecord btr =
                        (BlockTableRecord) tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    // Each selected object is checked on its own; anything that is not a matching
                    // block reference is skipped and left in place.
                    foreach (SelectedObject ss in res.Value)
                    {
                        if (ss == null)
                        {
                            continue; // Object selection wrong, continue loop
                        }

                        var br = tr.GetObject(ss.ObjectId, OpenMode.ForWrite) as BlockReference;
                        if (br == null)
                        {
                            continue; // Object is not block reference
                        }

                        // The old reference's MODEL text must equal DV.Manufacturer + " " +
                        // DV.Model exactly, the same form AddAttributes writes.
                        bool checkBool = CheckBlockAttributes(br, tr, DV.Manufacturer+ " " + DV.Model);  // Model type
                        if (!checkBool)
                        {
                            continue;  //This attributes are not Device type.
                        }

                        //Получаем список всех атрибутов блока, которые заполнялись при вводе данных о блоке 
                        Dictionary<string, string> attributes = GetAttributesDict(br, tr);

                        // The new reference takes the old position but sets neither rotation nor
                        // scale.
                        Point3d position = br.Position;
                        BlockReference blockref = new BlockReference(position, blockId);

                        //В старых блоках сисим слетает на 90 градусов!!! Поэтому пока будем заменять блоки.

                        //create a new block reference at the new position
                        btr.AppendEntity(blockref);

                        blockref.BlockUnit = UnitsValue.Millimeters; //set UnitsValue to millimeters
                        tr.AddNewlyCreatedDBObject(blockref, true);

                        // The new ids are kept so attribute positioning can run on them after the
                        // commit.
                        addedBlocks.Add(blockref.ObjectId);

                        //Добавляем атрибуты в созданный блок
                        AddAttributes(blockref, space, tr, attributes);

                        // Erases the old reference after its attribute values were copied and the
                        // replacement was built.
                        br.Erase(true);
                    }

                    //commit the transaction
                    tr.Commit();
                }
            }

            ed.UpdateScreen();
            ed.Regen();
            // The OK button is disabled once the batch replacement has run.
            AddSpaceOK.IsEnabled = false;

            try
            {

                // Exceptions are swallowed, so positioning stops at the first failure while the
                // inserted blocks remain.
                foreach (var qqq in addedBlocks)
                {
                    if (qqq.ObjectClass.Name == "AcDbBlockReference")
                        AttributesProperties.AttributesPropertiesPosition(qqq);
                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Returns true only when the reference has a MODEL attribute, matched case-insensitively
        /// on the tag, whose text equals expectedModel exactly.
        /// </summary>
        private bool CheckBlockAttributes(BlockReference blkRef, Transaction tr, string expectedModel)
        {
            // A reference without attributes can never match.
            if (blkRef.AttributeCollection.Count == 0)
                return false;

            string expectedTag1 = null; // e.g. "SYSNAME"
            string expectedModel2 = null; // e.g. "ABBNew1 DEVICE"

            // If several MODEL attributes exist, the last one read decides.
            foreach (ObjectId attId in blkRef.AttributeCollection)
            {
                var attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                if (attRef == null){
                }
                else if (attRef.Tag.Equals("MODEL", StringComparison.OrdinalIgnoreCase))
                    expectedModel2 = attRef.TextString;
            }



            // Ordinal, case-sensitive comparison; with no MODEL attribute the value stays null and
            // the result is false.
            return expectedModel2 == expectedModel;

        }


        /// <summary>
        /// Collects the text of the SYSNAME, LOCATION, IP, MODEL, POWER and USER attributes of a
        /// reference, keyed by tag.
        /// </summary>
        private Dictionary<string, string> GetAttributesDict(BlockReference blkRef, Transaction tr)
        {
            string[] requiredTags = new string[] {
            "SYSNAME", "LOCATION", "IP", "MODEL", "POWER", "USER"
            };


            // Keys ignore case, so "sysname" and "SYSNAME" land on one entry.
            var attributesDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (ObjectId attId in blkRef.AttributeCollection)
            {
                var attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                if (attRef == null)
                    continue;

                // Filter by tag: we only want certain tags.
                // Adjust the logic as needed.
                if (requiredTags.Contains(attRef.Tag, StringComparer.OrdinalIgnoreCase))
                {
                    // A duplicate tag overwrites the earlier value, so the last one read is kept.
                    attributesDict[attRef.Tag] = attRef.TextString;

                }
            }

            return attributesDict;
        }


        private void SetAttributesDict(BlockReference blkRef, Transaction tr, Dictionary<string, string> attributes)
        {
            if (blkRef.AttributeCollection.Count == 0)
                return;

            string expectedTag1 = null; // e.g. "SYSNAME"
            string expectedModel2 = null; // e.g. "ABBNew1 DEVICE"

            foreach (ObjectId attId in blkRef.AttributeCollection)
            {
                var attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                if (attRef == null){
                }
                else if (attRef.Tag.Equals("MODEL", StringComparison.OrdinalIgnoreCase))
                    expectedModel2 = attRef.TextString;
            }
        }


        /// <summary>
        /// A missing tag yields an empty string, so the new attribute is still created, with empty
        /// text.
        /// </summary>
        private static string GetAttributeValue(Dictionary<string, string> attributes, string tag)
        {
            string value;
            return attributes.TryGetValue(tag, out value) ? value : string.Empty;
        }

        /// <summary>
        /// Adds the same attribute set and layout as the OK handler to a new reference. SYSNAME,
        /// LOCATION and IP come from the old reference's values; MODEL, the options, POWER and USER
        /// come from DV or fixed text.
        /// </summary>
        private void AddAttributes(BlockReference insert, BlockTableRecord btr, Transaction tr, Dictionary<string, string> attributes)
        {
            AttributeDefinition attdef1 = new AttributeDefinition();
            AttributeAdd attadd1 = new AttributeAdd(attdef1, 2.5, "SYSNAME", GetAttributeValue(attributes, "SYSNAME"), "Device_Sysname",
                new Point3d(0, 3, 0), false, btr, tr, insert);

            AttributeDefinition attdef2 = new AttributeDefinition();
            AttributeAdd attadd2 = new AttributeAdd(attdef2, 2, "LOCATION", GetAttributeValue(attributes, "LOCATION"), "Comment",
                new Point3d(0, -height - 1 - _formConstant, 0), false, btr, tr, insert);

            AttributeDefinition attdef3 = new AttributeDefinition();
            AttributeAdd attadd3 = new AttributeAdd(attdef3, 2, "IP", GetAttributeValue(attributes, "IP"), "Comment",
                new Point3d(0, -height - 4 - _formConstant, 0), false, btr, tr, insert);


            AttributeDefinition attdef4 = new AttributeDefinition();
            // MODEL is rebuilt from DV in the same form that CheckBlockAttributes compares
            // against.
            AttributeAdd attadd4 = new AttributeAdd(attdef4, 2, "MODEL", DV.Manufacturer + " " + DV.Model, "Comment",
                new Point3d(0, -height - 11 - _formConstant, 0), true, btr, tr, insert);

            for (int i = 0; i < DV.HardOptionsList.Count; i++)
            {
                AttributeDefinition attdefOpt = new AttributeDefinition();
                AttributeAdd attaddOpt = new AttributeAdd(attdefOpt, 2, "HARD OPTION " + (i + 1), DV.HardOptionsList[i], "Comment",
               new Point3d(0, -height - 11 - _formConstant, 0), true, btr, tr, insert);
            }

            for (int i = 0; i < DV.SoftOptionsList.Count; i++)
            {
                AttributeDefinition attdefOpt = new AttributeDefinition();
                AttributeAdd attaddOpt = new AttributeAdd(attdefOpt, 1, "OPTION " + (i + 1), DV.SoftOptionsList[i], "Comment",
               new Point3d(0, -12 - height, 0), true, btr, tr, insert);
            }

            AttributeDefinition attdef5 = new AttributeDefinition();
            // POWER is taken from DV, not from the copied values.
            AttributeAdd attadd5 = new AttributeAdd(attdef5, 2, "POWER", DV.PowerString, "Comment",
                new Point3d(0, -height + 2.5 - _formConstant, 0), false, btr, tr, insert);

            AttributeDefinition attdef6 = new AttributeDefinition();
            AttributeAdd attadd6 = new AttributeAdd(attdef6, 2, "USER", "Yes", "Comment",
                new Point3d(0, -height - 2 - _formConstant, 0), true, btr, tr, insert);
        }

    }
}
