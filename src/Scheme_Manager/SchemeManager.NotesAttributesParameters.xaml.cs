/*
 * Event handlers and geometry helpers for part of the SchemeManager window, covering the notes,
 * symbols, cable list, project attributes and parameters grids. Handlers that need a drawing first
 * reload the shared acDoc field from the active document and return when no document is open. The
 * project-attribute handlers each pick a folder the same way: the folder of a configured
 * attributes file when that option is usable, otherwise a path from the active drawing's database.
 * Handlers that write into the drawing hide the window during the call and show it afterwards. The
 * private helpers explode a block reference and read its horizontal lines and short connector
 * stubs to find the block's width, top edge, height and connector positions.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Application = Bricscad.ApplicationServices.Application;
using BrxApp = Bricscad.ApplicationServices.Application;
using Document = Bricscad.ApplicationServices.Document;
using Poly = Teigha.DatabaseServices.Polyline;
using Scheme_Manager.Parameters.Static;
using BetterDataGrid;
using ixsato;
using ixsato.Properties;
using Scheme_Manager.Notes;
using Scheme_Manager.CableList;
using Scheme_Manager.Excel;
using Scheme_Manager.Floorplans;
using Scheme_Manager.Symbol;

namespace Scheme_Manager
{
    /// <summary>
    /// Interaction logic for SchemeManager.xaml
    /// </summary>
    public partial class SchemeManager : Window
    {
        //--------------------------------View_Window_Methods Start---------------------------------------//
        private void ClearDWGsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the saved floor-plan list with an empty collection and saves the settings,
            // then passes empty lists to the ctvm, crvm and svm update methods so their grids
            // match the cleared setting.
            Settings.Default.floor_plans = new System.Collections.Specialized.StringCollection();
            Settings.Default.Save();
            ctvm.CableTraceUpdate(new List<string>());
            crvm.CableRouteUpdate(new List<string>());
            svm.SmSymbolUpdate(new List<EquipmentList.EquipmentItems> { }, new List<string>());
        }

        private void CheckSymbols()
        {

        }


        /// <summary>
        /// Exports every row of SymbolDatagrid, not only the selected rows, by copying them into a
        /// list; every row must be an SmSymbol, or the cast in the foreach throws.
        /// </summary>
        private void ExportSymbolsBTN_Click(object sender, RoutedEventArgs e)
        {
            var device_items = SymbolDatagrid.Items;
            List<Symbol.SmSymbol> devices = new List<Symbol.SmSymbol>();

            foreach (Symbol.SmSymbol item in device_items)
            {
                devices.Add(item);
            }
            WorkWithExcel.SaveExcel(devices);

        }

        /// <summary>
        /// Needs an open drawing and a selected note; the window is hidden only while
        /// AddNoteToDrawing runs with the note's text, then shown again.
        /// </summary>
        private void AddNoteToDrawing_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return
            Notes.Note dev = (Notes.Note)NotesDatagrid.SelectedItem;
            if (dev == null) return;
            Hide();
            raldadex.Classes.SymbolsMethods.AddNoteToDrawing(dev.Text);
            Show();
        }

        /// <summary>
        /// Runs only when a drawing is open and Autofocus_EQ is not unchecked; an indeterminate
        /// (null) checkbox state also passes. It finds model-space blocks with an attribute equal
        /// to the note's Sysname, zooms the view to their combined extents and selects them. When
        /// nothing matches, First throws on the empty list, and the empty catch ends the handler
        /// without changing the view or the selection.
        /// </summary>
        private void NotesDatagrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null || Autofocus_EQ.IsChecked == false) return; //If there are no open drawings -> return
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Notes.Note selectedNote = (Notes.Note)NotesDatagrid.SelectedItem;
                List<ObjectId> objectIdList = new List<ObjectId>();
                List<Extents3d> extents3ds = new List<Extents3d>();

                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    List<MText> TextList = new List<MText>();

                    foreach (ObjectId item in acBlkTblRec)
                    {
                        // Checks the runtime class name first, so only block references are opened
                        // from the transaction.
                        if (item.ObjectClass.Name != "AcDbBlockReference") continue;

                        BlockReference blkRef = (BlockReference)acTrans.GetObject(item, OpenMode.ForRead);

                        AttributeCollection collection = blkRef.AttributeCollection;
                        foreach (ObjectId id in collection)
                        {
                            AttributeReference attRef = acTrans.GetObject(id, OpenMode.ForRead) as AttributeReference;
                            // A block is added once for each matching attribute, so a block with
                            // two matching attributes appears twice in both lists.
                            if (attRef.TextString == selectedNote.Sysname)
                            {
                                objectIdList.Add(blkRef.ObjectId);
                                extents3ds.Add(blkRef.GeometricExtents);
                            }
                        }
                    }

                    // Builds one box from the smallest min X and Y and the largest max X and Y of
                    // all matches, with Z flattened to 0; for example, (0,0)-(10,5) and
                    // (20,-3)-(25,2) give (0,-3)-(25,5).
                    Point3d minPoint = new Point3d(extents3ds.OrderBy(x => x.MinPoint.X).First().MinPoint.X, extents3ds.OrderBy(x => x.MinPoint.Y).First().MinPoint.Y, 0);
                    Point3d maxPoint = new Point3d(extents3ds.OrderByDescending(x => x.MaxPoint.X).First().MaxPoint.X, extents3ds.OrderByDescending(x => x.MaxPoint.Y).First().MaxPoint.Y, 0);
                    Extents3d sumExtents3D = new Extents3d(minPoint, maxPoint);
                    // Margin factor: several matches get a 10% border, while a single match is
                    // shown at twice its size; a combined width of 25 gives a view width of 27.5
                    // or 50.
                    double multiply = extents3ds.Count > 1 ? 1.1 : 2;

                    using (ViewTableRecord view = ed.GetCurrentView())
                    {
                        // This matrix maps the view's own 2D coordinates to world coordinates by
                        // placing the plane along the view direction, moving it to the target and
                        // undoing the twist; its inverse moves the world extents into view
                        // coordinates, where Width, Height and CenterPoint are measured.
                        Matrix3d matrix = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) *
                          Matrix3d.Displacement(view.Target - Point3d.Origin) *
                          Matrix3d.PlaneToWorld(view.ViewDirection);

                        Matrix3d matrix2 = matrix.Inverse();

                        sumExtents3D.TransformBy(matrix2);

                        view.Width = multiply * (sumExtents3D.MaxPoint.X - sumExtents3D.MinPoint.X);
                        view.Height = multiply * (sumExtents3D.MaxPoint.Y - sumExtents3D.MinPoint.Y);
                        view.CenterPoint = new Point2d((sumExtents3D.MaxPoint.X + sumExtents3D.MinPoint.X) / 2, (sumExtents3D.MaxPoint.Y + sumExtents3D.MinPoint.Y) / 2);

                        // The view is applied before the selection is set, and the transaction is
                        // committed even though every object was opened for read only.
                        ed.SetCurrentView(view);
                    }
                    ed.SetImpliedSelection(objectIdList.ToArray());
                    acTrans.Commit();
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// For each selected cable row, the label found for the cable at its input device is given
        /// the output device's name, tagged "IN", and the label at the output device is given the
        /// input device's name, tagged "OUT"; every selected row must be a CableListItem.
        /// </summary>
        private void AddDeviceInfoToDrawing_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = CableList_Datagrid.SelectedItems;
            foreach (CableListItem item in items)
            {
                ObjectId label = FindLabel(item.CableNumber, item.SysnameIn);
                CableLinesMethods.AddDeviceInfo(item.CableNumber, label, item.SysnameOut, "IN");
                ObjectId label2 = FindLabel(item.CableNumber, item.SysnameOut);

                CableLinesMethods.AddDeviceInfo(item.CableNumber, label2, item.SysnameIn, "OUT");
            }
        }

        /// <summary>
        /// Exports all rows of the attributes grid. acDoc is not reloaded here, so the
        /// drawing-based path uses the document the field last held; any exception is shown in a
        /// message box.
        /// </summary>
        private void ExportExcelBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var device_items = ProjectAttributesDataGrid.Items;
                List<Attributes.Classes.ProjectAttributeItem> devices = new List<Attributes.Classes.ProjectAttributeItem>();

                foreach (Attributes.Classes.ProjectAttributeItem item in device_items)
                {
                    devices.Add(item);
                }

                string path = string.Empty;
                // The configured attributes file is used only when the option is on, its path is
                // non-empty and the file exists; the folder of that file is then used, not the
                // file itself.
                if (Settings.Default.UseAnotherProjectAttribute && !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) && File.Exists(Settings.Default.ProjectAttributesPath))
                {
                    path = System.IO.Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
                }
                else
                {
                    path = Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
                }

                Attributes.Excel.ProjectAttributesExcel.ExportToExcelProjectAttributes(devices, path);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Redraws the parameter canvas for the row just selected, using the same folder choice as
        /// the export handler.
        /// </summary>
        private void ProjectAttributesDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return
            string path = string.Empty;
            if (Settings.Default.UseAnotherProjectAttribute && !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) && File.Exists(Settings.Default.ProjectAttributesPath))
            {
                path = System.IO.Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
            }
            else
            {
                path = Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
            }


            // An empty path ends the handler before any canvas drawing is attempted.
            if (path == "") return;
            try
            {
                Attributes.Static.ProjectAttributesMethods.DrawOnCanvas(MainCanvas, ManufacturerLabel, path, ProjectAttributesDataGrid);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses acDoc as last set elsewhere. With no selected row the cast yields null, reading
        /// Sysname throws, and the catch reports it with the "Something went wrong!" prefix.
        /// </summary>
        private void SaveParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = string.Empty;
                if (Settings.Default.UseAnotherProjectAttribute && !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) && File.Exists(Settings.Default.ProjectAttributesPath))
                {
                    path = System.IO.Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
                }
                else
                {
                    path = Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
                }
                Attributes.Classes.ProjectAttributeItem device_selected = (Attributes.Classes.ProjectAttributeItem)ProjectAttributesDataGrid.SelectedItem;
                // The label is updated to the selected row's Sysname before the canvas contents
                // are saved for that row.
                ManufacturerLabel.Content = device_selected.Sysname;
                Attributes.Static.ProjectAttributesMethods.SaveParameters(MainCanvas, path, device_selected);

                MessageBox.Show("Parameters saved");
            }
            catch (System.Exception ex)
            {

                MessageBox.Show("Something went wrong! \n" + ex.Message);
            }
        }

        /// <summary>
        /// Makes sure the attributes database and the Parameters table exist, opens the parameter
        /// list modally, then redraws the canvas so that edits made in the dialog are shown.
        /// </summary>
        private void ShowParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return 
            string path = string.Empty;
            if (Settings.Default.UseAnotherProjectAttribute && !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) && File.Exists(Settings.Default.ProjectAttributesPath))
            {
                path = System.IO.Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
            }
            else
            {
                path = Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
            }
            // This call runs before the empty-path check below, so it receives the path even when
            // that path is empty.
            Attributes.Static.ProjectAttributesMethods.CreateProjectAttributesDataBase(path);

            if (path == "") return;
            // The data source is the folder followed by a backslash and the file name; for a
            // folder P it is P\GalririoParameters.sqlite3, the same file name that is passed to
            // the dialog.
            SoftDatabase.RunQuery($"Data Source={path}\\GalririoParameters.sqlite3", @"CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");

            Attributes.GUI.ParametersList parametersList = new Attributes.GUI.ParametersList(path, "GalririoParameters.sqlite3");
            parametersList.ShowDialog();

            try
            {
                Attributes.Static.ProjectAttributesMethods.DrawOnCanvas(MainCanvas, ManufacturerLabel, path, ProjectAttributesDataGrid);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Flags duplicated endpoints. Each end is keyed as sysname, port and connector joined by
        /// spaces, and both ends share one dictionary, so an output end equal to another row's
        /// input end also counts. The first row with a key stays uncolored, and each later row with
        /// that key turns Yellow; if rows A and B both have output "X 1 J1", only B turns Yellow. A
        /// row whose own input key equals its output key is counted twice and turns Yellow. Colors
        /// from earlier runs are never reset.
        /// </summary>
        private void FindIncorrectConnectors_BTN_Click(object sender, RoutedEventArgs e)
        {
            var items = clvm.CableListsItems;

            Dictionary<string, int> duplicateFinder = new Dictionary<string, int>();
            List<string> dublicateResult = new List<string>();
            foreach (var item in clvm.CableListsItems)
            {
                string combineOut = $"{item.SysnameOut} {item.PortOut} {item.ConnectorOut}";
                string combineIn = $"{item.SysnameIn} {item.PortIn} {item.ConnectorIn}";

                if (duplicateFinder.ContainsKey(combineOut))
                {
                    duplicateFinder[combineOut] += 1;
                    item.CableColor = "Yellow";

                }
                else
                {
                    duplicateFinder.Add(combineOut, 1);
                }

                if (duplicateFinder.ContainsKey(combineIn))
                {
                    duplicateFinder[combineIn] += 1;
                    item.CableColor = "Yellow";
                }
                else
                {
                    duplicateFinder.Add(combineIn, 1);
                }
            }

            // Each key seen more than once is listed once, whatever its count; the message box
            // appears even when the list is empty.
            foreach (var item in duplicateFinder)
            {
                if (item.Value > 1)
                {
                    dublicateResult.Add(item.Key);
                }
            }

            // Asks the grid to redo its layout after the color changes made in the loop.
            CableList_Datagrid.UpdateLayout();

            MessageBox.Show(string.Join("\n", dublicateResult));

        }


        /// <summary>
        /// Collects the selected rows' sysnames before checking for an open drawing; the table is
        /// drawn only when the parameter dialog closes with a true result.
        /// </summary>
        private void DrawProjectAttributeTable_Click(object sender, RoutedEventArgs e)
        {
            List<string> sysnames = new List<string>();
            foreach (Attributes.Classes.ProjectAttributeItem item in ProjectAttributesDataGrid.SelectedItems)
            {
                sysnames.Add(item.Sysname);
            }

            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return 
            // Like the other attribute handlers, this one reads from the separate attributes file's
            // folder when that option is on, and from the active drawing's folder otherwise.
            string path = string.Empty;
            if (Settings.Default.UseAnotherProjectAttribute && !string.IsNullOrEmpty(Settings.Default.ProjectAttributesPath) && File.Exists(Settings.Default.ProjectAttributesPath))
            {
                path = System.IO.Path.GetDirectoryName(Settings.Default.ProjectAttributesPath);
            }
            else
            {
                path = Attributes.Static.ProjectAttributesMethods.GetActiveFilePath(acDoc.Database);
            }
            Attributes.GUI.AttributesToExport attributesToExport = new Attributes.GUI.AttributesToExport(path);
            attributesToExport.ShowDialog();

            if (attributesToExport.DialogResult == true)
            {
                List<string> parameters = attributesToExport.GetSelectedParameters();

                Hide();

                Attributes.Drawing.Table.DrawTable(parameters, sysnames, path);

                Show();
            }
        }

        /// <summary>
        /// Opens the equipment color legend modally, but only while a drawing is open.
        /// </summary>
        private void EquipmentColorLegend_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return 

            ColorLegend colorLegend = new ColorLegend();
            colorLegend.ShowDialog();
        }

        /// <summary>
        /// Same check as the equipment legend, but for the cable color legend dialog.
        /// </summary>
        private void CableColorLegend_Click(object sender, RoutedEventArgs e)
        {
            acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return; //If there are no open drawings -> return 

            ColorLegend_CL colorLegend = new ColorLegend_CL();
            colorLegend.ShowDialog();
        }

        private void ParametersDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // This canvas reads from the _Address_Of_Bases field rather than from the folder
                // choice used by the attribute handlers.
                string path = _Address_Of_Bases;
                ParametersMethods.DrawParametersOnCanvas(MainCanvasParameters, ManufacturerLabelParameters, path, ParametersDataGrid);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #region static

        /// <summary>
        /// Builds a new list of the 14 layer names on each call, always in the same order, so a
        /// caller can change its copy without affecting other callers.
        /// </summary>
        public static List<string> GetLayers()
        {
            List<string> layers = new List<string>();
            layers.Add("VideoA");
            layers.Add("VideoD");
            layers.Add("AudioA");
            layers.Add("AudioD");
            layers.Add("LAN");
            layers.Add("CTRL");
            layers.Add("PWR");
            layers.Add("Sync");
            layers.Add("Fibre");
            layers.Add("Data");
            layers.Add("PoE");
            layers.Add("RF");
            layers.Add("Hybrid");
            layers.Add("Intercom");
            return layers;
        }
        /// <summary>
        /// Returns the length of the first horizontal line, in explode order, whose rounded length
        /// is at least 32, or 0 when there is none. Horizontal means exactly equal Y values, and
        /// Math.Round rounds halves to even: 31.6 qualifies, 31.4 does not, and 31.5 rounds to 32
        /// and qualifies.
        /// </summary>
        private double GetDeviceWidth(BlockReference br)
        {
            double deviceWidth = 0;

            DBObjectCollection objectCollection = new DBObjectCollection();
            br.Explode(objectCollection);

            List<Teigha.DatabaseServices.Line> lines = new List<Line>();
            foreach (var item in objectCollection)
            {
                if (item is Teigha.DatabaseServices.Line line)
                {

                    if (line.StartPoint.Y == line.EndPoint.Y)
                    {
                        if (System.Math.Round(line.Length) >= 32)
                        {
                            deviceWidth = line.Length;
                            break;
                        }
                    }
                }
            }

            return deviceWidth;
        }

        /// <summary>
        /// Same scan as GetDeviceWidth but with a threshold of 8, so shorter edges count; a line of
        /// 7.6 qualifies because it rounds to 8.
        /// </summary>
        private double GetPanelWidth(BlockReference br)
        {
            double panelWidth = 0;

            DBObjectCollection objectCollection = new DBObjectCollection();
            br.Explode(objectCollection);

            List<Teigha.DatabaseServices.Line> lines = new List<Line>();
            foreach (var item in objectCollection)
            {
                if (item is Teigha.DatabaseServices.Line line)
                {

                    if (line.StartPoint.Y == line.EndPoint.Y)
                    {
                        if (System.Math.Round(line.Length) >= 8)
                        {
                            panelWidth = line.Length;
                            break;
                        }
                    }
                }
            }

            return panelWidth;
        }

        /// <summary>
        /// Returns the start point of the highest horizontal line of rounded length 32 or more;
        /// ElementAt(0) throws when the block has no such line.
        /// </summary>
        private Point3d GetTopLine(BlockReference br)
        {
            List<Point3d> ys = new List<Point3d>();

            DBObjectCollection objectCollection = new DBObjectCollection();
            br.Explode(objectCollection);
            List<Line> lines = new List<Line>();
            foreach (var item in objectCollection)
            {
                if (item is Line line)
                {
                    if (line.StartPoint.Y == line.EndPoint.Y)
                    {
                        if (System.Math.Round(line.Length) >= 32)
                        {

                            ys.Add(line.StartPoint);
                        }
                    }
                }
            }

            var result = ys.OrderByDescending(x => x.Y).ElementAt(0);
            return result;
        }

        /// <summary>
        /// Height is the Y gap between the two highest qualifying horizontal lines, rounded and
        /// made positive; edges at Y 40 and 10 give 30. At least two such lines are needed or
        /// ElementAt(1) throws, and two lines at the same Y give 0.
        /// </summary>
        private double GetBlockHeight(BlockReference br)
        {
            List<Point3d> ys = new List<Point3d>();
            DBObjectCollection objectCollection = new DBObjectCollection();
            br.Explode(objectCollection);

            List<Teigha.DatabaseServices.Line> lines = new List<Line>();
            foreach (var item in objectCollection)
            {
                if (item is Teigha.DatabaseServices.Line line)
                {

                    if (line.StartPoint.Y == line.EndPoint.Y)
                    {
                        if (System.Math.Round(line.Length) >= 32)
                        {

                            ys.Add(line.StartPoint);
                        }
                    }
                }
            }

            double height = ys.OrderByDescending(x => x.Y).ElementAt(0).Y - ys.OrderByDescending(x => x.Y).ElementAt(1).Y;
            double result = System.Math.Round(System.Math.Abs(height));
            return result;
        }

        /// <summary>
        /// The out values are set at the start, so they hold empty lists and zeros if a later step
        /// throws. Each connector string and its coordinate share the same index in their paired
        /// lists.
        /// </summary>
        private void GetConnectors(BlockReference br, AvcadItem avi, out List<string> leftSideConns, out List<string> rightSideConns, out List<Point3d> leftSideCoordinates, out List<Point3d> rightSideCoordinates, out Point3d topPoint, out double blockHeight, out double blockWidth)
        {
            leftSideConns = new List<string>();
            rightSideConns = new List<string>();
            leftSideCoordinates = new List<Point3d>();
            rightSideCoordinates = new List<Point3d>();
            topPoint = new Point3d();
            blockHeight = 0;
            blockWidth = 0;
            DBObjectCollection objectCollection = new DBObjectCollection();

            List<Point3d> leftsideConn = new List<Point3d>();
            List<Point3d> rightSideConn = new List<Point3d>();
            List<Point3d> ys = new List<Point3d>();

            br.Explode(objectCollection);
            List<AttributeDefinition> list = new List<AttributeDefinition>();
            List<MText> TextList = new List<MText>();
            Scale3d scale3d = br.ScaleFactors;
            // Connector stubs are lines six units long in block units, scaled by the X scale
            // factor; at an X scale of 0.5 a stub is 3.00 long.
            double connectorLength = 6 * scale3d.X;

            foreach (Entity item in objectCollection)
            {
                if (item is Teigha.DatabaseServices.Line line)
                {

                    // Lengths are compared after rounding to two decimals. A stub drawn toward
                    // negative X is a left connector and one toward positive X is a right
                    // connector; its end point is recorded. A stub with no X change goes to
                    // neither side.
                    if (System.Math.Round(line.Length, 2) == System.Math.Round(connectorLength, 2) && line.Delta.X < 0)
                    {
                        leftsideConn.Add(line.EndPoint);

                    }
                    else if (System.Math.Round(line.Length, 2) == System.Math.Round(connectorLength, 2) && line.Delta.X > 0)
                    {
                        rightSideConn.Add(line.EndPoint);
                    }

                    // This check is independent of the stub check. Unlike GetDeviceWidth,
                    // blockWidth ends up as the length of the last qualifying edge, not the first.
                    if (line.StartPoint.Y == line.EndPoint.Y)
                    {
                        if (System.Math.Round(line.Length) >= 32)
                        {

                            ys.Add(line.StartPoint);
                            blockWidth = line.Length;
                        }
                    }
                }
            }

            for (int i = 0; i < leftsideConn.Count(); i++)
            {
                ConnectorInfo info = StaticGeometry.GetConnectorInfo(br, leftsideConn.ElementAt(i));

                // With layer LAN, connector J1 and description RJ45, the string is LAN:1_J1(RJ45\
                // with one trailing backslash and no closing parenthesis.
                string result = $"{info.Layer}:1_{info.Connector}({info.Description}\\";

                leftSideConns.Add(result);
                leftSideCoordinates.Add(leftsideConn.ElementAt(i));
            }

            for (int i = 0; i < rightSideConn.Count(); i++)
            {
                ConnectorInfo info = StaticGeometry.GetConnectorInfo(br, rightSideConn.ElementAt(i));

                string result = $"{info.Layer}:1_{info.Connector}({info.Description}\\";

                rightSideConns.Add(result);
                rightSideCoordinates.Add(rightSideConn.ElementAt(i));
            }

            // Height and top point follow the same rules as GetBlockHeight and GetTopLine, so
            // fewer than two qualifying edges makes this method throw.
            double height = ys.OrderByDescending(x => x.Y).ElementAt(0).Y - ys.OrderByDescending(x => x.Y).ElementAt(1).Y;
            blockHeight = System.Math.Round(System.Math.Abs(height));
            topPoint = ys.OrderByDescending(x => x.Y).ElementAt(0);
        }

        #endregion

        //---------------------------------View_Window_Methods End----------------------------------------//


    }
}
