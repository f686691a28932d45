/*
 * Lists the drawing's structural raster groups in a grid bound to a Structural view model and acts
 * on the selected rows in the active BricsCAD document. Selecting rows zooms to the images and
 * selects them. Delete erases each image with its linked MText labels, and replace removes the
 * labels and passes each row to InsertImage.AttachRasterImage. Labels are found by scanning model
 * space for MText whose "GALRIRIORasterId" xdata refers to the image's handle. Each drawing change
 * locks the document and runs in its own transaction, after which the grid is reloaded through
 * UpdateStructural.
 */
using cysaria.VM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Bricscad.EditorInput;
using Bricscad.ApplicationServices;
using Teigha.Geometry;
using Color = System.Windows.Media.Color;
using Teigha.DatabaseServices;
using Teigha.Colors;
using CreatePanel;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Drawing.Printing;
using System.IO;
using System.Data;
using System.Globalization;
using Font = Teigha.GraphicsInterface.Font;
using cysaria.GUI;

namespace cysaria.GUI
{
    /// <summary>
    /// Interaction logic for MainManager.xaml
    /// </summary>
    public partial class MainManager : Window
    {
        /// <summary>
        /// View model shared by all handlers: the grid's DataContext, the source of the exported
        /// rows, and what UpdateStructural reloads after each drawing change.
        /// </summary>
        Structural sgvm;
        /// <summary>
        /// Sysname captured when a cell edit starts; CellEditEnding compares the typed text against
        /// it to skip drawing writes when nothing changed.
        /// </summary>
        string _oldSysname;

        public MainManager()
        {
            InitializeComponent();
            sgvm = new Structural();
            // Binding happens after InitializeComponent because the grid control only exists from
            // that point on.
            StructuralDataGrid.DataContext = sgvm;
        }



        /// <summary>
        /// Zooms to and selects every row chosen in the grid. Errors are swallowed, so an empty
        /// selection, for which GoToGroup throws at First, leaves the view as it was.
        /// </summary>
        private void StructuralDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IList selItems = StructuralDataGrid.SelectedItems;
            List<StructuralGroup> assigns = new List<StructuralGroup>();
            foreach (StructuralGroup selItem in selItems)
            {
                assigns.Add(selItem);
            }
            try
            {
                MainManager.GoToGroup(assigns);
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }
        }

        /// <summary>
        /// Frames the union of the items' bounding boxes in the current view and makes the items
        /// the implied selection. It needs at least one item, because First throws on an empty
        /// list.
        /// </summary>
        public static void GoToGroup(List<StructuralGroup> assigns)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            var ssobj = new List<ObjectId>();
            var box = new List<Extents3d>();
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (StructuralGroup assign in assigns)
                    {
                        // GeometricExtents gives each entity's box in world coordinates; the
                        // as-cast assumes every ID refers to an Entity.
                        Entity ent = tr.GetObject(assign.ID, OpenMode.ForRead) as Entity;
                        Extents3d tempbox = ent.GeometricExtents;
                        box.Add(tempbox);
                        ssobj.Add(assign.ID);
                    }
                    // Union of the boxes from per-axis minima and maxima, with Z flattened to 0:
                    // boxes (0,0)-(4,2) and (3,1)-(10,5) give (0,0)-(10,5).
                    Point3d minPoint = new Point3d(box.OrderBy(x => x.MinPoint.X).First().MinPoint.X, box.OrderBy(x => x.MinPoint.Y).First().MinPoint.Y, 0);
                    Point3d maxPoint = new Point3d(box.OrderByDescending(x => x.MaxPoint.X).First().MaxPoint.X, box.OrderByDescending(x => x.MaxPoint.Y).First().MaxPoint.Y, 0);

                    Extents3d extents = new Extents3d(minPoint, maxPoint);

                    using (ViewTableRecord vtr = ed.GetCurrentView())
                    {
                        // Matrix from eye coordinates to world built from view direction, target
                        // and twist; its inverse turns the world extents into the view's own
                        // plane, where Width, Height and CenterPoint are measured.
                        Matrix3d m = Matrix3d.Rotation(-vtr.ViewTwist, vtr.ViewDirection, vtr.Target) *
                                    Matrix3d.Displacement(vtr.Target - Point3d.Origin) *
                                    Matrix3d.PlaneToWorld(vtr.ViewDirection);
                        extents.TransformBy(m.Inverse());
                        // Doubling leaves a margin: extents of 10 by 5 in view coordinates give a
                        // 20 by 10 view centred on the box, so the group fills half of each axis.
                        vtr.Width = (extents.MaxPoint.X - extents.MinPoint.X) * 2;
                        vtr.Height = (extents.MaxPoint.Y - extents.MinPoint.Y) * 2;
                        vtr.CenterPoint = new Point2d((extents.MaxPoint.X + extents.MinPoint.X) / 2,
                                                    (extents.MaxPoint.Y + extents.MinPoint.Y) / 2);
                        ed.SetCurrentView(vtr);
                    }


                    SelectionSet ss = SelectionSet.FromObjectIds(ssobj.ToArray());
                    // The implied selection makes the items the current pick-first set, so a
                    // following command acts on them.
                    ed.SetImpliedSelection(ssobj.ToArray());

                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Erases each selected image after its labels, then reloads the grid and redraws. The
        /// refresh also runs when an erase throws, so the grid reflects whatever was erased before
        /// the failure.
        /// </summary>
        private void DeleteAssignment_Click(object sender, RoutedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            IList selItems = StructuralDataGrid.SelectedItems;
            try
            {
                foreach (StructuralGroup selItem in selItems)
                {
                    // Labels go first because RemoveText opens the image to read its handle, so it
                    // must run while the image still exists.
                    RemoveText(selItem.ID);
                    DeleteImage(selItem);
                }
                sgvm.UpdateStructural();
                ed.UpdateScreen();
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                sgvm.UpdateStructural();
                ed.UpdateScreen();
            }


        }

        /// <summary>
        /// Erases the row's entity in its own transaction; the as-cast assumes the ID refers to a
        /// RasterImage.
        /// </summary>
        private void DeleteImage(StructuralGroup raster)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    RasterImage img = tr.GetObject(raster.ID, OpenMode.ForWrite) as RasterImage;
                    img.Erase();
                    tr.Commit();
                }
            }

        }

        /// <summary>
        /// Lets the user pick a drawing in DrawingChange, then erases each selected row's labels
        /// and hands the row to InsertImage.AttachRasterImage. Closing or cancelling the dialog
        /// leaves the drawing untouched.
        /// </summary>
        private void ReplaceElements_Click(object sender, RoutedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            DrawingChange dw = new DrawingChange();
            dw.ShowDialog();
            if (!dw.DialogResult.GetValueOrDefault()) return;
            string drawing = dw.ReturnFilePath();
            string fdrawing = dw.ReturnFullModel();



            IList selItems = StructuralDataGrid.SelectedItems;
            foreach (StructuralGroup selItem in selItems)
            {
                RemoveText(selItem.ID);

                // Size holds width and height joined by 'x', parsed with the invariant culture:
                // "120x80" gives 120 and 80. A Size without 'x' makes ElementAt(1) throw, and
                // nothing here catches it.
                InsertImage.AttachRasterImage(drawing, fdrawing, selItem.Sysname, selItem.Quantity, Convert.ToDouble(selItem.Size.Split('x').ElementAt(0), CultureInfo.InvariantCulture), Convert.ToDouble(selItem.Size.Split('x').ElementAt(1), CultureInfo.InvariantCulture), selItem.ID);
            }
            sgvm.UpdateStructural();
            ed.UpdateScreen();
        }

        /// <summary>
        /// Erases every model-space MText whose "GALRIRIORasterId" xdata holds a value equal to the
        /// image's handle string. Only the first match in each text is needed, since the text is
        /// erased at that point.
        /// </summary>
        private void RemoveText(ObjectId objectId)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    RasterImage img = tr.GetObject(objectId, OpenMode.ForRead) as RasterImage;
                    foreach (ObjectId id in btr)
                    {
                        // Testing the class name on the ObjectId avoids opening entities that are
                        // not MText.
                        if (id.ObjectClass.Name != "AcDbMText") continue;
                        MText mt = tr.GetObject(id, OpenMode.ForWrite) as MText;
                        ResultBuffer rb = mt.GetXDataForApplication("GALRIRIORasterId");
                        if (rb == null)
                        {
                            continue;
                        }

                        ResultBufferEnumerator rbe = rb.GetEnumerator();
                        while (rbe.MoveNext())
                        {
                            TypedValue tvid = rbe.Current;
                            string mobjid = objectId.ToString();
                            // Every value in the buffer, the leading application-name entry
                            // included, is compared as a string with the handle's hexadecimal
                            // text.
                            if (tvid.Value.ToString() == img.Handle.ToString())
                            {
                                mt.Erase();
                                break;
                            }
                        }

                    }
                    tr.Commit();
                }
            }

        }



        /// <summary>
        /// Exports every view-model row to an .xlsx file the user picks. The header goes in row 1
        /// and the columns are Sysname, Description and Quantity, all with thick borders.
        /// Cancelling the save dialog returns without writing anything. Save errors and earlier
        /// errors are shown in a message box.
        /// </summary>
        private void ExcelBTN_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                using (SpreadsheetLight.SLDocument sl = new SpreadsheetLight.SLDocument())
                {
                    SpreadsheetLight.SLStyle headerStyle = sl.CreateStyle();
                    headerStyle.Fill.SetPattern(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid,
                   System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                    headerStyle.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    headerStyle.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    headerStyle.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    headerStyle.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    sl.SetCellValue(1, 1, "Sysname");
                    sl.SetCellValue(1, 2, "Description");
                    sl.SetCellValue(1, 3, "Quantity");
                    sl.SetCellStyle(1, 1, headerStyle);
                    sl.SetCellStyle(1, 2, headerStyle);
                    sl.SetCellStyle(1, 3, headerStyle);

                    SpreadsheetLight.SLStyle cellStyle = sl.CreateStyle();
                    cellStyle.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    cellStyle.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    cellStyle.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    cellStyle.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thick;
                    // Row offset 2 skips the header: the first item (i = 0) lands in row 2 and the
                    // fifth in row 6.
                    for (int i = 0; i < sgvm.StructuralItems.Count; i++)
                    {
                        var itemStructure = sgvm.StructuralItems.ElementAt(i);
                        sl.SetCellValue(i + 2, 1, itemStructure.Sysname);
                        sl.SetCellValue(i + 2, 2, itemStructure.Description);
                        sl.SetCellValue(i + 2, 3, itemStructure.Quantity);
                        sl.SetCellStyle(i + 2, 1, cellStyle);
                        sl.SetCellStyle(i + 2, 2, cellStyle);
                        sl.SetCellStyle(i + 2, 3, cellStyle);
                    }

                    sl.AutoFitColumn(1, 3);

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        try
                        {
                            sl.SaveAs(saveFileDialog.FileName);
                            System.Windows.MessageBox.Show("File saved");
                        }
                        catch (Exception exSave)
                        {
                            System.Windows.MessageBox.Show(exSave.Message);
                        }
                    }
                    else return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Records the selected row's Sysname before editing starts. With no selection the cast
        /// yields null and reading Sysname throws; the exception is ignored, so the previous value
        /// stays.
        /// </summary>
        private void StructuralDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            try
            {
                StructuralGroup selStructural = (StructuralGroup)StructuralDataGrid.SelectedItem;            
                _oldSysname = selStructural.Sysname;
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Applies a Sysname edit to the drawing. It updates the label text tagged "Sysname for
        /// GALRIRIO Structure &lt;handle&gt;" and rewrites the image's "CysaRiaGroups" xdata.
        /// </summary>
        private void StructuralDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits write nothing. Exceptions further down are swallowed, and a
            // transaction disposed without Commit is discarded.
            if (e.EditAction == DataGridEditAction.Cancel) return;
            try
            {
                // Assumes a text column: any other editor makes tb null, and the resulting
                // exception ends the method.
                TextBox tb = e.EditingElement as TextBox;
                string newSysname = tb.Text;
                if (_oldSysname != newSysname)
                {
                    StructuralGroup selRaster = (StructuralGroup)StructuralDataGrid.SelectedItem;
                    ObjectId rasterId = selRaster.ID;
                    Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;
                    

                    using (doc.LockDocument())
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            RasterImage img = tr.GetObject(rasterId, OpenMode.ForRead) as RasterImage;

                            foreach (ObjectId id in btr)
                            {
                                if (id.ObjectClass.Name != "AcDbMText") continue;
                                MText mt = tr.GetObject(id, OpenMode.ForWrite) as MText;
                                ResultBuffer rb = mt.GetXDataForApplication("GALRIRIORasterId");
                                if (rb == null)
                                {
                                    continue;
                                }

                                ResultBufferEnumerator rbe = rb.GetEnumerator();
                                while (rbe.MoveNext())
                                {
                                    TypedValue tvid = rbe.Current;
                                    string mobjid = rasterId.ToString();
                                    // Unlike RemoveText, this looks for the prefixed text rather
                                    // than the bare handle, and only the first matching value in
                                    // each MText is applied.
                                    if (tvid.Value.ToString().Equals("Sysname for GALRIRIO Structure " + img.Handle.ToString()))
                                    {
                                        mt.Contents = newSysname;
                                        break;
                                    }
                                }

                            }

                            ResultBuffer rbb = img.GetXDataForApplication("CysaRiaGroups");
                            StructuralGroup structItem = new StructuralGroup();
                            if (rbb != null)
                            {
                                TypedValue[] xdatas = rbb.AsArray();
                                // Index 0 holds the 1001 application name, so entries are read in
                                // groups of four from index 1, and only the last group survives.
                                // For example, 9 values give 2 groups, read from indices 1–4 and
                                // then 5–8.
                                int iterationBound = xdatas.Length / 4;
                                int xdataIndex = 1;
                                for (int k = 0; k < iterationBound; k++)
                                {

                                    structItem.Sysname = xdatas[xdataIndex].Value.ToString();
                                    structItem.Description = xdatas[xdataIndex + 1].Value.ToString();
                                    structItem.Quantity = xdatas[xdataIndex + 2].Value.ToString();
                                    structItem.Size = xdatas[xdataIndex + 3].Value.ToString();
                                    xdataIndex = xdataIndex + 4;

                                }



                            }


                            // Rebuilds the xdata as a single group holding the new Sysname and the
                            // old Description, Quantity and Size. Without existing CysaRiaGroups
                            // xdata, those three keep whatever a new StructuralGroup holds.
                            using (ResultBuffer xDataBuffer = new ResultBuffer())
                            {
                                xDataBuffer.Add(new TypedValue(1001, "CysaRiaGroups"));
                                xDataBuffer.Add(new TypedValue(1000, newSysname));
                                xDataBuffer.Add(new TypedValue(1000, structItem.Description));
                                xDataBuffer.Add(new TypedValue(1000, structItem.Quantity));
                                xDataBuffer.Add(new TypedValue(1000, structItem.Size));
                                // The image was opened for read, so UpgradeOpen is required before
                                // its XData is assigned.
                                img.UpgradeOpen();
                                img.XData = xDataBuffer;
                            }
                            tr.Commit();
                        }
                        ed.UpdateScreen();
                    }
                    // Runs after the commit so the grid reloads the new label and xdata values.
                    sgvm.UpdateStructural();
                }
                else
                    return;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Reloads the grid from the drawing on demand; errors are ignored.
        /// </summary>
        private void ScanBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                sgvm.UpdateStructural();
            }
            catch (Exception exxx)
            {

            }
        }
    }

    /// <summary>
    /// Converts a numeric value to 80 percent of its rounded integer for display, and divides by
    /// 0.8 on the way back.
    /// </summary>
    public class PercentConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
         System.Globalization.CultureInfo culture)
        {
            // A null value maps to 0.
            if (value == null)
                return 0;
            string del = value.ToString();
            double d;
            int k = 0;
            try
            {
                // Parses with the current culture first. If that throws, dots are replaced by
                // commas and parsing is retried, so "150.5" also parses where a comma is the
                // decimal separator. Convert.ToInt32 rounds half to even, so 150.5 gives 150.
                d = System.Convert.ToDouble(del);
                k = System.Convert.ToInt32(d);
            }
            catch
            {
                del = del.Replace(".", ",");
                d = System.Convert.ToDouble(del);
                k = System.Convert.ToInt32(d);
            }
            // Truncates 80 percent of the rounded value: 150 gives 120, and 7 gives 5 because 5.6
            // is truncated.
            return (int)(k * 0.8);
        }


        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts integer text only and truncates the quotient: "120" gives 150, and "5" gives
            // 6 because 6.25 is truncated.
            return (int)(int.Parse(value.ToString(), CultureInfo.InvariantCulture) / 0.8);

        }
    }

}
