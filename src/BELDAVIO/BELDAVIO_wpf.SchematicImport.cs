/*
 * Imports a schematic from a user-chosen .xlsx file into the active drawing in two passes over the
 * items returned by Visio.Visio.GetVisioData. The first pass, inside one document lock and
 * transaction, dispatches each item on its Type string to draw racks, chassis frames, device
 * blocks, patch and termination panels, cable polylines, and labelled connector markers, then
 * commits. The second pass, in a new transaction, places rack-view blocks for items whose Location
 * names a unit or a row and slot, reading sizes, power and a 'Slot' parameter from SQLite. Both
 * passes share the same item objects, which the first pass may move or rename, and both silently
 * drop any item that throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using static BELDAVIO.AutoCADLayers;
using System.Data.SQLite;
using Bricscad.Windows;
using System.Windows.Forms;
using Application = Bricscad.ApplicationServices.Application;
using raldadex.XML;
using raldadex.SQLite;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using ITCC.ItemsFilter;
using WinForms = System.Windows.Forms;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : Window
    {
        

        /// <summary>
        /// Click handler for the import button. Nothing is drawn until a file is chosen. Every
        /// drawing step runs on the UI thread inside the two locked transactions below, so the
        /// window stays busy until both passes end or the handler returns early.
        /// </summary>
        private void VisioExcelBTN_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // The default extension and the filter both limit the dialog to .xlsx files. The path
            // is not checked any further before it is handed on.
            openFileDialog.DefaultExt = ".xlsx";
            openFileDialog.Filter = "Excel documents (.xlsx)|*.xlsx";
            // ShowDialog returns a nullable bool. A cancelled or closed dialog gives false, not
            // null, in the usual case, but both are treated the same by the test below.
            bool? result = openFileDialog.ShowDialog();
            string filename = "";
            // Only an explicit true starts the import. A cancelled dialog leaves the drawing
            // untouched and skips even the final message.
            if (result == true)
            {
                filename = openFileDialog.FileName;
                // The items from GetVisioData are enumerated several times and also indexed with
                // ElementAt using the items' own Counter values. The order of this sequence
                // therefore matters to the option scans and to the label handlers, which read the
                // items at positions Counter and Counter + 1.
                var importedItems = Visio.Visio.GetVisioData(filename);
                // The import always targets the document that is active when the button is
                // clicked.
                var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Teigha.DatabaseServices.Database db1 = doc.Database;
                // Called once with no arguments, before the document is locked. The device branch
                // later calls the overload that takes a layer list, for the layers its connectors
                // need.
                AutoCADLayers.AddLayers();
                // The document is locked for the whole first pass, and every item shares one
                // transaction that is committed once after the loop.
                using (doc.LockDocument())
                {
                    using (Teigha.DatabaseServices.Transaction trans = db1.TransactionManager.StartTransaction())
                    {
                        // Model space is reached through the block table. Every entity this
                        // handler draws itself (polylines and label text) is appended to btr.
                        Teigha.DatabaseServices.BlockTable bt =
                            trans.GetObject(db1.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as
                                Teigha.DatabaseServices.BlockTable;
                        Teigha.DatabaseServices.BlockTableRecord btr =
                            trans.GetObject(bt[Teigha.DatabaseServices.BlockTableRecord.ModelSpace],
                                    Teigha.DatabaseServices.OpenMode.ForRead) as
                                Teigha.DatabaseServices.BlockTableRecord;
                        // Sysnames of Hexagon, Rectangle and Rounded labels whose pair of end
                        // shapes has already been drawn. The three types share this one list, so a
                        // later label of any of them with the same Sysname gets only its text.
                        var alreadyDonePatchPanels = new List<string>();
                        // Sysnames whose cable polyline has already been built. The other Cable
                        // items of the same cable are skipped instead of being drawn again.
                        var alreadyDoneCables = new List<string>();

                        // Each item is dispatched on its Type string. The tests are separate ifs
                        // rather than else-ifs, but each compares Type, which nothing here
                        // changes, to an exact value, so at most one branch runs for an item.
                        foreach (var galririoItemCoordinates in importedItems)
                        {
                            // Any exception while handling one item lands in the empty catch at
                            // the bottom of the loop and silently drops the rest of that item.
                            // Whatever the item had already added to the transaction stays and is
                            // committed with everything else.
                            try
                            {
                                // Per-item cable state. It is reset for every item just before the
                                // Patch Panel test, whatever the item's Type.
                                string sysname;
                                int i;
                                string Counter;
                                if (galririoItemCoordinates.Type == "Rack")
                                {
                                    // For a description such as 'Rack A, width 60, 42 units, depth
                                    // 100', group 4 holds 60, group 6 holds 42 and group 10 holds
                                    // 100. Because the first group is greedy, the last matching
                                    // run in the text is the one captured.
                                    var neededSizes = new Regex("(.+)(, )(width )(\\d+)(, )(\\d+)( units)(, )(depth )(\\d+)");
                                    var match = neededSizes.Match(galririoItemCoordinates.Description);
                                    // The width given to every rack view is fixed at 4.4, whatever
                                    // the description says.
                                    double _Width = 4.4;
                                    string _Name = galririoItemCoordinates.Sysname;
                                    double _Height = System.Convert.ToDouble(match.Groups[6].Value);
                                    double _Depth = System.Convert.ToDouble(match.Groups[4].Value);
                                    double _Slots = System.Convert.ToDouble(match.Groups[10].Value);
                                    // Model selects the view. Only the exact, case-sensitive
                                    // values 'Front', 'Rear' and 'Side' draw anything; any other
                                    // value leaves the rack undrawn without an error.
                                    string _Face = galririoItemCoordinates.Model;
                                    if (_Face == "Front")
                                    {
                                        // The depth is divided by 10 before it is passed, so 60
                                        // becomes 6. The slot count is passed both as a number and
                                        // as text, and the item's X and Y give the placement. The
                                        // constructed object is not used after the constructor,
                                        // which receives the open transaction.
                                        RackFront frame = new RackFront(trans, _Height, _Name, _Width, _Depth / 10, _Slots, false, _Slots.ToString(), galririoItemCoordinates.X, galririoItemCoordinates.Y);
                                    }
                                    else if( _Face == "Rear" )
                                    {
                                        // The rear view gets exactly the same arguments as the
                                        // front view. Only the class differs.
                                        RackRear frame = new RackRear(trans, _Height, _Name, _Width, _Depth / 10, _Slots, false, _Slots.ToString(), galririoItemCoordinates.X, galririoItemCoordinates.Y);
                                    }
                                    else if(_Face == "Side")
                                    {
                                        // The side view gets the slot count divided by 10 in the
                                        // position where the other views get the depth, so 100
                                        // slots gives 10.
                                        RackSide frame = new RackSide(trans, _Height, _Name, _Width, _Slots/10, _Slots, false, _Slots.ToString(), galririoItemCoordinates.X, galririoItemCoordinates.Y);
                                    }
                                }

                                if (galririoItemCoordinates.Type == "Chassis")
                                {
                                    // Description must be exactly rows, 'x', slots, then an
                                    // optional '|H' or '|V'. For example, '2x8|V' gives rows 2,
                                    // slots 8 and direction 'V', while '2x8' leaves direction
                                    // empty. Anything else, such as spaces or a lowercase 'h',
                                    // fails the match and no frame is drawn.
                                    Match chassisString = Regex.Match(galririoItemCoordinates.Description, @"^(?<rows>\d+)x(?<slots>\d+)(?:\|(?<direction>[HV]))?$");

                                    if (chassisString.Success)
                                    {
                                        // Both numbers are only digits after the match, so
                                        // int.Parse fails only on values too large for an int, and
                                        // that drops the item through the outer catch.
                                        int rows = int.Parse(chassisString.Groups["rows"].Value);
                                        int slots = int.Parse(chassisString.Groups["slots"].Value);
                                        string direction = chassisString.Groups["direction"].Value;
                                        // DrawFrame receives slots before rows, then the direction
                                        // and the whole item. The object is not used after
                                        // construction.
                                        DrawRack.DrawFrame frame = new DrawRack.DrawFrame(slots, rows,direction ,galririoItemCoordinates);
                                    }
                                }


                                if (galririoItemCoordinates.Type == "Device")
                                {
                                    // _typeOfSignal and _dv are members of the window, not locals.
                                    // Each Device item overwrites them, and after the import they
                                    // still hold the values of the last device handled.
                                    _typeOfSignal = galririoItemCoordinates.Filters;
                                    try
                                    {
                                        // The device record is looked up by manufacturer and model
                                        // in Full_Table. Any failure replaces it with a freshly
                                        // constructed Device, so the fields set below are then the
                                        // only data the block receives.
                                        _dv = Additional.SQLite.GetDeviceInfo(galririoItemCoordinates.Manufacturer,
                                            "Full_Table", galririoItemCoordinates.Manufacturer,
                                            galririoItemCoordinates.Model);
                                    }
                                    catch (Exception e1)
                                    {
                                        _dv = new Scheme_Manager.BELDAVIOLight.Additional.Device();
                                    }

                                    // These assignments override whatever the lookup returned, so
                                    // the spreadsheet values win for sysname, manufacturer, model,
                                    // location and IP.
                                    _dv.Sysname = galririoItemCoordinates.Sysname;
                                    // FullName joins manufacturer and model with no separator. For
                                    // example, 'Mfr' and 'M1' give 'MfrM1_1', and this string is
                                    // the block name handed to CreateBlock.
                                    _dv.FullName = galririoItemCoordinates.Manufacturer + galririoItemCoordinates.Model + "_1";
                                    _dv.BlockForm = "Square";
                                    _dv.Manufacturer = galririoItemCoordinates.Manufacturer;
                                    _dv.Model = galririoItemCoordinates.Model;
                                    // HardOptions and SoftOptions are set to 'No' even when
                                    // options are collected below. The collected lists reach
                                    // CreateBlock as separate arguments.
                                    _dv.HardOptions = "No";
                                    _dv.SoftOptions = "No";
                                    _dv.Location = galririoItemCoordinates.Location;
                                    _dv.IP = galririoItemCoordinates.IP;
                                    // A null IP is replaced by an empty string, so _dv.IP is never
                                    // null when the block is created.
                                    if (string.IsNullOrEmpty(_dv.IP))
                                    {
                                        _dv.IP = "";
                                    }

                                    // These two lists are filled by the forward scan below and
                                    // then passed to CreateBlock.
                                    var hardOptions = new List<string>();
                                    var softOptions = new List<string>();
                                    // The entries of ConnectorsIn (and of ConnectorsOut below) are
                                    // concatenated with no separator before GetConnectors parses
                                    // them, so two entries 'a' and 'b' reach it as 'ab'.
                                    var BlockInputConnectors = GetConnectors(
                                        string.Join("", galririoItemCoordinates.ConnectorsIn), "Full");
                                    var BlockOutputConnectors = GetConnectors(
                                        string.Join("", galririoItemCoordinates.ConnectorsOut), "Full");
                                    // Layers are taken from both connector lists and de-duplicated
                                    // again after merging, because one layer can appear among both
                                    // inputs and outputs. For example, inputs on A and B plus
                                    // outputs on B give A, B.
                                    var layers = BlockInputConnectors.Select(x => x.Layer).Distinct()
                                        .ToList();
                                    layers.AddRange(BlockOutputConnectors.Select(x => x.Layer).Distinct()
                                        .ToList());
                                    layers = layers.Select(x => x).Distinct().ToList();
                                    // The layers named by the connectors are created before
                                    // CreateBlock runs.
                                    AutoCADLayers.AddLayers(layers);
                                    // Counter must hold an integer string. Otherwise
                                    // Convert.ToInt32 throws and the whole device is dropped by
                                    // the outer catch. The option scan starts at that position in
                                    // importedItems.
                                    int g = Convert.ToInt32(galririoItemCoordinates.Counter);
                                    // Walks forward and collects the Model of every Hard Option
                                    // and Soft Option item. Other types, such as cables, are
                                    // passed over. The scan stops at the next Device, Patch Panel,
                                    // Termination Panel or Rack. If the item at the start position
                                    // is itself one of those four types, no options are collected.
                                    while (true)
                                    {
                                        try
                                        {
                                            GalririoItemCoordinates q = importedItems.ElementAt(g);
                                            if (q.Type == "Device" || q.Type == "Patch Panel" ||
                                                q.Type == "Termination Panel" || q.Type == "Rack")
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                if (q.Type == "Hard Option")
                                                {
                                                    hardOptions.Add(q.Model);
                                                }

                                                if (q.Type == "Soft Option")
                                                {
                                                    softOptions.Add(q.Model);
                                                }

                                                g++;
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            // Running past the end of importedItems makes
                                            // ElementAt throw, and this catch turns that exception
                                            // into the normal end of the scan.
                                            break;
                                        }
                                    }

                                    // Adds each hard option's power to the device power. The query
                                    // joins four columns with '?'. For example, '2?4?X?12,5'
                                    // splits into four fields, and the last one becomes 12.5 once
                                    // its comma is turned into a point, because XmlConvert parses
                                    // only the invariant point form.
                                    for (int l = 0; l < hardOptions.Count; l++)
                                    {
                                        var optionName = hardOptions.ElementAt(l);
                                        string optionInfo = Additional.SQLite.GetInfoSQLite(galririoItemCoordinates.Manufacturer,
                                            "select INs || '?' || OUTs || '?' || Mod || '?' || Power  from Options_Hard WHERE upper(Model) =  '" +
                                            galririoItemCoordinates.Model.ToUpper().Replace("'", "''") + "' AND upper(OptName) = '" + optionName.ToUpper().Replace("'", "''") +
                                            "' ORDER BY Manufacturer");
                                        var optionFields = optionInfo.Split('?');
                                        // An empty or short result leaves the power unchanged. A
                                        // fourth field that is not a number throws, and that drops
                                        // the whole device, block included, because CreateBlock
                                        // runs after this loop.
                                        if (optionFields.Length > 3)
                                        {
                                            double power = XmlConvert.ToDouble(optionFields[3].Replace(",", "."));
                                            // Accumulates onto whatever Power the lookup, or the
                                            // blank Device, already held.
                                            _dv.Power += power;
                                        }
                                    }

                                    // X is shifted by half of BlockWidth minus 32, so BlockWidth
                                    // 40 at X 100 gives 104. Y is lowered by 6. The device record
                                    // and both option lists go along with the transaction.
                                    CreateBlock(trans, _dv.FullName,
                                        galririoItemCoordinates.X + (galririoItemCoordinates.BlockWidth - 32) / 2,
                                        galririoItemCoordinates.Y - 6, galririoItemCoordinates, _dv, hardOptions,
                                        softOptions);
                                }



                                // Runs for every item, so i is always 0 when the cable branch
                                // tests it.
                                sysname = "";
                                i = 0;
                                Counter = "";

                                if (galririoItemCoordinates.Type == "Patch Panel")
                                {
                                    // Patch and termination panels are moved in place: X becomes X
                                    // - 8 + (PanelWidth - 14) / 2 and Y rises by 2. For example,
                                    // PanelWidth 30 at X 50 gives 50 - 8 + 8 = 50. Because the
                                    // item object itself changes, the second pass, and any other
                                    // code that reads this item later, sees the moved coordinates.
                                    galririoItemCoordinates.X = galririoItemCoordinates.X - 8 +
                                                              (galririoItemCoordinates.PanelWidth - 14) / 2;
                                    galririoItemCoordinates.Y = galririoItemCoordinates.Y + 2;
                                    // CreatePatch receives the already-moved item, so its drawing
                                    // starts from the adjusted point.
                                    Visio.Visio.CreatePatch(trans, galririoItemCoordinates, "A", "B");
                                }

                                if (galririoItemCoordinates.Type == "Termination Panel")
                                {
                                    // Same placement rule as the patch panel above, but the panel
                                    // is drawn by CreateTerm.
                                    galririoItemCoordinates.X = galririoItemCoordinates.X - 8 +
                                                              (galririoItemCoordinates.PanelWidth - 14) / 2;
                                    galririoItemCoordinates.Y = galririoItemCoordinates.Y + 2;
                                    Visio.Visio.CreateTerm(trans, galririoItemCoordinates, "A", "B");
                                }

                                if (galririoItemCoordinates.Type == "Cable")
                                {
                                    // Only the first item of each cable Sysname builds the
                                    // polyline. Later items with that Sysname skip everything else
                                    // in this loop pass.
                                    if (alreadyDoneCables.Contains(galririoItemCoordinates.Sysname))
                                    {
                                        continue;
                                    }

                                    Teigha.DatabaseServices.Polyline cable = new Teigha.DatabaseServices.Polyline();
                                    if (i == 0)
                                    {
                                        // The polyline starts at this item's point. Every other
                                        // Cable item with the same Sysname then adds a vertex, in
                                        // the order of importedItems rather than by geometry. For
                                        // example, three cable items named 'C1' give a
                                        // three-vertex polyline starting at whichever of them the
                                        // loop meets first. A cable with no partners becomes a
                                        // one-vertex polyline.
                                        cable.AddVertexAt(i, new Teigha.Geometry.Point2d(galririoItemCoordinates.X, galririoItemCoordinates.Y), 0d, 0d, 0d);
                                        sysname = galririoItemCoordinates.Sysname;
                                        Counter = galririoItemCoordinates.Counter;
                                        foreach (var otherItem in importedItems)
                                        {
                                            // Items are told apart by Counter, so the starting
                                            // item is not added a second time. Any other item that
                                            // shares its Counter is passed over too.
                                            if (otherItem.Counter == Counter)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if (otherItem.Type == "Cable")
                                                {
                                                    if (otherItem.Sysname == sysname)
                                                    {
                                                        // Vertex indices grow by one for each partner, so
                                                        // each vertex is appended after the previous one.
                                                        i += 1;
                                                        cable.AddVertexAt(i, new Teigha.Geometry.Point2d(otherItem.X, otherItem.Y), 0d, 0d, 0d);
                                                    }
                                                }
                                            }
                                        }
                                        // Recording the Sysname here is what makes the check at
                                        // the top of this branch skip the cable's other items.
                                        alreadyDoneCables.Add(galririoItemCoordinates.Sysname);
                                        i = 0;
                                        // The polyline joins model space and is registered with
                                        // the transaction, so it is committed with the rest of the
                                        // first pass.
                                        btr.AppendEntity(cable);
                                        trans.AddNewlyCreatedDBObject(cable, true);
                                    }
                                }


                                if (galririoItemCoordinates.Type == "Cable Label")
                                {
                                    // XData may only carry a registered application name, so
                                    // 'BELDAVIOMarkCablesReport' is added to the RegAppTable the
                                    // first time any label needs it. Every later label finds it
                                    // through Has and skips this block.
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            // The table was opened for read, so it is upgraded to
                                            // write before the new record is added.
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    // The label text sits 0.5 above the item's point, with height
                                    // 1.8, and shows the item's Sysname.
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        // Group code 1001 names the registered application, and
                                        // each 1000 entry is a string. For Cable Label the order
                                        // is Sysname, Description, Model, while the Feather,
                                        // Hexagon, Rectangle, Rounded and Arrow labels store
                                        // Sysname, Model, Description. Code that reads this data
                                        // has to know which type wrote it.
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        mt.XData = rb;
                                    }

                                    // The label is appended to model space before anything else
                                    // can fail, so it survives even when the item is dropped
                                    // later.
                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);
                                }

                                // A Feather item gets the same registered-app check, text and
                                // XData as the other labels. It then gets one marker, placed at
                                // whichever of the items at positions Counter and Counter + 1 lies
                                // nearer to the label point.
                                if (galririoItemCoordinates.Type == "Feather")
                                {
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        mt.XData = rb;
                                    }

                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);

                                    // The two endpoint items are found by position, at Counter and
                                    // Counter + 1. If either position is past the end, ElementAt
                                    // throws and the feather is skipped, although its label is
                                    // already in the transaction.
                                    var firstItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter));
                                    var secondItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter) + 1);
                                    // Distances are measured from (X, Y - 0.5). For an item at
                                    // (10, 5.5), an endpoint at (10, 0) is 5 away and one at (20,
                                    // 5) is 10 away.
                                    double lenght1 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - firstItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - firstItem.Y - 0.5,
                                                                   2));
                                    double lenght2 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - secondItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - secondItem.Y - 0.5,
                                                                   2));
                                    // Description and Model must each split on '|' into at least
                                    // six fields, and field 3 is never read. For example,
                                    // 'S1|P1|Out|x|Room 1|M1' gives Sysname S1, Connector P1,
                                    // Description Out, Location Room 1 and Model M1. Fewer fields
                                    // throw IndexOutOfRangeException, which drops the rest of the
                                    // item after its label.
                                    var firstConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Description.Split('|')[0],
                                        Connector = galririoItemCoordinates.Description.Split('|')[1],
                                        Description = galririoItemCoordinates.Description.Split('|')[2],
                                        Location = galririoItemCoordinates.Description.Split('|')[4],
                                        Model = galririoItemCoordinates.Description.Split('|')[5]
                                    };
                                    // The item's Model string describes the second connector in
                                    // the same six-field layout.
                                    var secondConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Model.Split('|')[0],
                                        Connector = galririoItemCoordinates.Model.Split('|')[1],
                                        Description = galririoItemCoordinates.Model.Split('|')[2],
                                        Location = galririoItemCoordinates.Model.Split('|')[4],
                                        Model = galririoItemCoordinates.Model.Split('|')[5]
                                    };
                                    // Both lengths are rounded to five decimals before the
                                    // comparison, so nearly equal distances count as equal, and a
                                    // tie goes to the second endpoint. In the example above, the
                                    // first endpoint (5 against 10) gets the feather.
                                    if (Math.Round(lenght1, 5) < Math.Round(lenght2, 5))
                                    {
                                        var point = new Teigha.Geometry.Point3d(firstItem.X, firstItem.Y, 0);
                                        // An endpoint whose Model is exactly 'IN' gets an IN
                                        // feather. Any other value, empty included, gets OUT. The
                                        // endpoint's Description, the label Sysname and both
                                        // connector records go to CreateFeather.
                                        if (firstItem.Model == "IN")
                                        {
                                            bool mirror;
                                            if (firstItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateFeather(point, trans, db1, "IN", firstItem.Description,
                                                galririoItemCoordinates.Sysname, firstConnector, secondConnector);
                                        }
                                        else
                                        {
                                            bool mirror;
                                            if (firstItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateFeather(point, trans, db1, "OUT", firstItem.Description,
                                                galririoItemCoordinates.Sysname, firstConnector, secondConnector);
                                        }
                                    }
                                    else
                                    {
                                        // The same IN or OUT choice is made from the second
                                        // endpoint when it is the nearer one, or when the
                                        // distances tie.
                                        var point = new Teigha.Geometry.Point3d(secondItem.X,
                                            secondItem.Y, 0);
                                        if (secondItem.Model == "IN")
                                        {
                                            bool mirror;
                                            if (secondItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateFeather(point, trans, db1, "IN", secondItem.Description,
                                                galririoItemCoordinates.Sysname, firstConnector, secondConnector);
                                        }
                                        else
                                        {
                                            bool mirror;
                                            if (secondItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateFeather(point, trans, db1, "OUT", secondItem.Description,
                                                galririoItemCoordinates.Sysname, firstConnector, secondConnector);
                                        }
                                    }
                                }

                                // A Hexagon label always gets its text and XData. Its pair of
                                // chamfered shapes is drawn only for the first label of a Sysname
                                // across all Hexagon, Rectangle and Rounded items.
                                if (galririoItemCoordinates.Type == "Hexagon")
                                {
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        mt.XData = rb;
                                    }

                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);
                                    // This check comes after the text is appended, so duplicate
                                    // labels still add their text.
                                    if (alreadyDonePatchPanels.Contains(galririoItemCoordinates.Sysname))
                                    {
                                        continue;
                                    }

                                    // The endpoints are again the items at Counter and Counter +
                                    // 1, and both of them get a shape whichever is nearer. A
                                    // position past the end throws and leaves only the text.
                                    var firstItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter));
                                    var secondItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter) + 1);
                                    double lenght1 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - firstItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - firstItem.Y - 0.5,
                                                                   2));
                                    double lenght2 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - secondItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - secondItem.Y - 0.5,
                                                                   2));
                                    // Both connector records are built from the same six-field '|'
                                    // layout as for Feather, so a short Description or Model drops
                                    // the shapes.
                                    var firstConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Description.Split('|')[0],
                                        Connector = galririoItemCoordinates.Description.Split('|')[1],
                                        Description = galririoItemCoordinates.Description.Split('|')[2],
                                        Location = galririoItemCoordinates.Description.Split('|')[4],
                                        Model = galririoItemCoordinates.Description.Split('|')[5]
                                    };
                                    var secondConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Model.Split('|')[0],
                                        Connector = galririoItemCoordinates.Model.Split('|')[1],
                                        Description = galririoItemCoordinates.Model.Split('|')[2],
                                        Location = galririoItemCoordinates.Model.Split('|')[4],
                                        Model = galririoItemCoordinates.Model.Split('|')[5]
                                    };
                                    var firstPoint = new Teigha.Geometry.Point3d(firstItem.X, firstItem.Y, 0);
                                    var secondPoint = new Teigha.Geometry.Point3d(secondItem.X, secondItem.Y, 0);
                                    // Each endpoint gets a shape at its own point, with its own
                                    // Description and Model, and receives the other endpoint's
                                    // FeatherNote. All four IN/OUT pairings make the same calls. A
                                    // Model other than IN or OUT draws nothing, yet the Sysname is
                                    // still recorded below.
                                    if (firstItem.Model == "OUT" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateChamferedRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateChamferedRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateChamferedRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateChamferedRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "OUT" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateChamferedRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateChamferedRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateChamferedRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateChamferedRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }

                                    // The Sysname is recorded only after drawing. If a shape call
                                    // throws, the Sysname stays unrecorded and a later label with
                                    // the same Sysname tries again.
                                    alreadyDonePatchPanels.Add(galririoItemCoordinates.Sysname);
                                }

                                // A Rectangle label follows the Hexagon rules exactly, including
                                // the shared list of recorded Sysnames, but draws with
                                // CreateRectangle.
                                if (galririoItemCoordinates.Type == "Rectangle")
                                {
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        mt.XData = rb;
                                    }

                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);
                                    // Because this list is shared, a Rectangle whose Sysname was
                                    // already drawn as a Hexagon or Rounded shape gets only its
                                    // text.
                                    if (alreadyDonePatchPanels.Contains(galririoItemCoordinates.Sysname))
                                    {
                                        continue;
                                    }

                                    var firstItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter));
                                    var secondItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter) + 1);
                                    double lenght1 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - firstItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - firstItem.Y - 0.5,
                                                                   2));
                                    double lenght2 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - secondItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - secondItem.Y - 0.5,
                                                                   2));
                                    var firstConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Description.Split('|')[0],
                                        Connector = galririoItemCoordinates.Description.Split('|')[1],
                                        Description = galririoItemCoordinates.Description.Split('|')[2],
                                        Location = galririoItemCoordinates.Description.Split('|')[4],
                                        Model = galririoItemCoordinates.Description.Split('|')[5]
                                    };
                                    var secondConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Model.Split('|')[0],
                                        Connector = galririoItemCoordinates.Model.Split('|')[1],
                                        Description = galririoItemCoordinates.Model.Split('|')[2],
                                        Location = galririoItemCoordinates.Model.Split('|')[4],
                                        Model = galririoItemCoordinates.Model.Split('|')[5]
                                    };
                                    var firstPoint = new Teigha.Geometry.Point3d(firstItem.X, firstItem.Y, 0);
                                    var secondPoint = new Teigha.Geometry.Point3d(secondItem.X, secondItem.Y, 0);
                                    // As for hexagons, each end is passed the opposite endpoint's
                                    // FeatherNote.
                                    if (firstItem.Model == "OUT" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "OUT" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRectangle(firstPoint, trans, db1, firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRectangle(secondPoint, trans, db1, secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }

                                    alreadyDonePatchPanels.Add(galririoItemCoordinates.Sysname);
                                }

                                // A Rounded label follows the same rules. CreateRoundedRectangle
                                // is the only shape call here that also receives the document.
                                if (galririoItemCoordinates.Type == "Rounded")
                                {
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        mt.XData = rb;
                                    }

                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);
                                    // The same shared-list check as for Hexagon and Rectangle: a
                                    // Sysname already drawn by any of the three types gets text
                                    // only.
                                    if (alreadyDonePatchPanels.Contains(galririoItemCoordinates.Sysname))
                                    {
                                        continue;
                                    }

                                    var firstItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter));
                                    var secondItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter) + 1);
                                    double lenght1 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - firstItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - firstItem.Y - 0.5,
                                                                   2));
                                    double lenght2 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - secondItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - secondItem.Y - 0.5,
                                                                   2));
                                    var firstConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Description.Split('|')[0],
                                        Connector = galririoItemCoordinates.Description.Split('|')[1],
                                        Description = galririoItemCoordinates.Description.Split('|')[2],
                                        Location = galririoItemCoordinates.Description.Split('|')[4],
                                        Model = galririoItemCoordinates.Description.Split('|')[5]
                                    };
                                    var secondConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Model.Split('|')[0],
                                        Connector = galririoItemCoordinates.Model.Split('|')[1],
                                        Description = galririoItemCoordinates.Model.Split('|')[2],
                                        Location = galririoItemCoordinates.Model.Split('|')[4],
                                        Model = galririoItemCoordinates.Model.Split('|')[5]
                                    };
                                    var firstPoint = new Teigha.Geometry.Point3d(firstItem.X, firstItem.Y, 0);
                                    var secondPoint = new Teigha.Geometry.Point3d(secondItem.X, secondItem.Y, 0);
                                    if (firstItem.Model == "OUT" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        // The first endpoint's shape takes the second endpoint's
                                        // FeatherNote, and the second takes the first's.
                                        CreateRoundedRectangle(firstPoint, doc, trans, db1,
                                            firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRoundedRectangle(secondPoint, doc, trans, db1,
                                            secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRoundedRectangle(firstPoint, doc, trans, db1,
                                            firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRoundedRectangle(secondPoint, doc, trans, db1,
                                            secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "OUT" && secondItem.Model == "OUT")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRoundedRectangle(firstPoint, doc, trans, db1,
                                            firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRoundedRectangle(secondPoint, doc, trans, db1,
                                            secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }
                                    else if (firstItem.Model == "IN" && secondItem.Model == "IN")
                                    {
                                        string label =
                                            $"{secondConnector.Sysname} {secondConnector.Description}";
                                        string label2 =
                                            $"{firstConnector.Sysname} {firstConnector.Description}";
                                        CreateRoundedRectangle(firstPoint, doc, trans, db1,
                                            firstItem.Description,
                                            firstItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, secondItem.FeatherNote);
                                        CreateRoundedRectangle(secondPoint, doc, trans, db1,
                                            secondItem.Description,
                                            secondItem.Model, galririoItemCoordinates.Sysname, firstConnector,
                                            secondConnector, firstItem.FeatherNote);
                                    }

                                    alreadyDonePatchPanels.Add(galririoItemCoordinates.Sysname);
                                }

                                // Arrow labels are not recorded in any list, so every Arrow item
                                // draws an arrow.
                                if (galririoItemCoordinates.Type == "Arrow")
                                {
                                    var rat = (Teigha.DatabaseServices.RegAppTable) trans.GetObject(
                                        db1.RegAppTableId,
                                        Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (!rat.Has("BELDAVIOMarkCablesReport"))
                                    {
                                        using (Teigha.DatabaseServices.RegAppTableRecord ratr =
                                               new Teigha.DatabaseServices.RegAppTableRecord())
                                        {
                                            ratr.Name = "BELDAVIOMarkCablesReport";
                                            rat.UpgradeOpen();
                                            rat.Add(ratr);
                                            trans.AddNewlyCreatedDBObject(ratr, true);
                                        }
                                    }

                                    Teigha.DatabaseServices.MText mt = new Teigha.DatabaseServices.MText();
                                    mt.Location = new Teigha.Geometry.Point3d(galririoItemCoordinates.X,
                                        galririoItemCoordinates.Y + 0.5, 0);
                                    mt.TextHeight = 1.8;
                                    mt.Contents = galririoItemCoordinates.Sysname;
                                    using (Teigha.DatabaseServices.ResultBuffer rb =
                                           new Teigha.DatabaseServices.ResultBuffer())
                                    {
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1001,
                                            "BELDAVIOMarkCablesReport"));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Sysname));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Model));
                                        rb.Add(new Teigha.DatabaseServices.TypedValue(1000,
                                            galririoItemCoordinates.Description));
                                        mt.XData = rb;
                                    }

                                    btr.AppendEntity(mt);
                                    trans.AddNewlyCreatedDBObject(mt, true);
                                    // A Counter position past the end throws here and leaves only
                                    // the label.
                                    var firstItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter));
                                    var secondItem = importedItems.ElementAt(Convert.ToInt32(galririoItemCoordinates.Counter) + 1);
                                    // Distances are measured from the item's own point, without
                                    // the 0.5 offset used for Feather.
                                    double lenght1 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - firstItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - firstItem.Y,
                                                                   2));
                                    double lenght2 = Math.Sqrt(Math.Pow(galririoItemCoordinates.X - secondItem.X, 2) +
                                                               Math.Pow(galririoItemCoordinates.Y - secondItem.Y, 2));
                                    // The connector strings are still split here, so an Arrow item
                                    // also needs six '|' fields in both Description and Model, or
                                    // no arrow is drawn.
                                    var firstConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Description.Split('|')[0],
                                        Connector = galririoItemCoordinates.Description.Split('|')[1],
                                        Description = galririoItemCoordinates.Description.Split('|')[2],
                                        Location = galririoItemCoordinates.Description.Split('|')[4],
                                        Model = galririoItemCoordinates.Description.Split('|')[5]
                                    };
                                    var secondConnector = new ConnectorInfo()
                                    {
                                        Sysname = galririoItemCoordinates.Model.Split('|')[0],
                                        Connector = galririoItemCoordinates.Model.Split('|')[1],
                                        Description = galririoItemCoordinates.Model.Split('|')[2],
                                        Location = galririoItemCoordinates.Model.Split('|')[4],
                                        Model = galririoItemCoordinates.Model.Split('|')[5]
                                    };
                                    // The nearest endpoint wins as for Feather, and a tie goes to
                                    // the second. CreateArrow receives IN only for a Model of
                                    // exactly 'IN', plus the endpoint's Description and the
                                    // label's Sysname.
                                    if (Math.Round(lenght1, 5) < Math.Round(lenght2, 5))
                                    {
                                        var point = new Teigha.Geometry.Point3d(firstItem.X, firstItem.Y, 0);
                                        if (firstItem.Model == "IN")
                                        {
                                            bool mirror;
                                            if (firstItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateArrow(point, trans, db1, "IN", firstItem.Description,
                                                galririoItemCoordinates.Sysname);
                                        }
                                        else
                                        {
                                            bool mirror;
                                            if (firstItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateArrow(point, trans, db1, "OUT", firstItem.Description,
                                                galririoItemCoordinates.Sysname);
                                        }
                                    }
                                    else
                                    {
                                        var point = new Teigha.Geometry.Point3d(secondItem.X,
                                            secondItem.Y, 0);
                                        if (secondItem.Model == "IN")
                                        {
                                            bool mirror;
                                            if (secondItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateArrow(point, trans, db1, "IN", secondItem.Description,
                                                galririoItemCoordinates.Sysname);
                                        }
                                        else
                                        {
                                            bool mirror;
                                            if (secondItem.Description == "Right")
                                                mirror = false;
                                            else
                                                mirror = true;
                                            CreateArrow(point, trans, db1, "OUT", secondItem.Description,
                                                galririoItemCoordinates.Sysname);
                                        }
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                
                            }
                        }

                        // Committing here makes every first-pass entity permanent before the
                        // second pass starts. Items that failed are simply missing from the
                        // drawing.
                        trans.Commit();
                    }
                }
                // A separate lock and transaction hold the second pass. An early return inside it
                // disposes this transaction without Commit, which discards only the second pass's
                // work, while the first pass stays in the drawing.
                using (doc.LockDocument())
                {
                    using (Teigha.DatabaseServices.Transaction trans = db1.TransactionManager.StartTransaction())
                    {
                        // Model space is opened again inside the new transaction, because objects
                        // from the committed transaction must not be used here.
                        Teigha.DatabaseServices.BlockTable bt =
                            trans.GetObject(db1.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as
                                Teigha.DatabaseServices.BlockTable;
                        Teigha.DatabaseServices.BlockTableRecord btr =
                            trans.GetObject(bt[Teigha.DatabaseServices.BlockTableRecord.ModelSpace],
                                    Teigha.DatabaseServices.OpenMode.ForRead) as
                                Teigha.DatabaseServices.BlockTableRecord;
                        // Sysnames already placed in this pass, so a device or panel listed more
                        // than once is placed only once. Panel names are stored without their
                        // '|||' suffix.
                        var alradyDone = new List<string>();
                        foreach (var galririoItemCoordinates in importedItems)
                        {
                            try
                            {
                                // Both patterns are rebuilt for every item. A Location such as
                                // 'Rack A, Unit 12, Front' gives location 'Rack A', 12 and
                                // 'Front'. One such as 'Frame 1, Row 2, Slots 3-4' gives frame
                                // 'Frame 1', row '2' and slot text '3-4'. A Location that matches
                                // both patterns runs both blocks, and a null Location throws and
                                // skips the item.
                                var locParts = new Regex("(.+)(, )(Unit )(\\d+)(, )(.+)");
                                var locPartsSlot = new Regex("(.+)(, )(Row )(\\d+)(, )(Slot|Slots)( )(.+)");

                                if (locParts.IsMatch(galririoItemCoordinates.Location))
                                {
                                    var match = locParts.Match(galririoItemCoordinates.Location);
                                    var location = match.Groups[1].Value;
                                    // Group 4, the unit number, is converted with the current
                                    // culture. Group 6 is the rest of the text, lowercased and
                                    // then title-cased, so 'FRONT SIDE' becomes 'Front Side'.
                                    double slotsQuantity = Convert.ToDouble(match.Groups[4].Value);
                                    string slot = match.Groups[6].Value;
                                    List<string> slots = new List<string>();
                                    slot = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo
                                        .ToTitleCase(slot.ToLower());
                                    slots.Add(slot);
                                    double height1 = 0.0;
                                    double width1 = 0.0;
                                    double depth1 = 0.0;
                                    if (galririoItemCoordinates.Type == "Device")
                                    {
                                        // The skip happens inside the try, so continue moves
                                        // straight on to the next item.
                                        if (alradyDone.Contains(galririoItemCoordinates.Sysname))
                                        {
                                            continue;
                                        }

                                        // Width, Height and Depth come back joined with '?', for
                                        // example '482?44?300', and are parsed with XmlConvert,
                                        // which accepts only a point as the decimal mark. A comma,
                                        // an empty cell or an empty result throws and skips the
                                        // device.
                                        string filterRet = Additional.SQLite.GetInfoSQLite(
                                            galririoItemCoordinates.Manufacturer,
                                            "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '" +
                                            galririoItemCoordinates.Manufacturer.ToUpper().Replace("'", "''") +
                                            "' AND upper(Model) = '" + galririoItemCoordinates.Model.ToUpper().Replace("'", "''") + "'");
                                        var resfilt = filterRet.Split('?');
                                        width1 = XmlConvert.ToDouble(resfilt[0]);
                                        height1 = XmlConvert.ToDouble(resfilt[1]);
                                        depth1 = XmlConvert.ToDouble(resfilt[2]);
                                        List<string> hardOptions = new List<string>();
                                        List<string> softOptions = new List<string>();
                                        // The same forward option scan as in the first pass,
                                        // starting at Counter and stopping at the next Device,
                                        // panel or Rack, or at the end of the items.
                                        int i = Convert.ToInt32(galririoItemCoordinates.Counter);
                                        while (true)
                                        {
                                            try
                                            {
                                                GalririoItemCoordinates q = importedItems.ElementAt(i);
                                                if (q.Type == "Device" || q.Type == "Patch Panel" ||
                                                    q.Type == "Termination Panel" || q.Type == "Rack")
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    if (q.Type == "Hard Option")
                                                    {
                                                        hardOptions.Add(q.Model);
                                                    }

                                                    if (q.Type == "Soft Option")
                                                    {
                                                        softOptions.Add(q.Model);
                                                    }

                                                    i++;
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                break;
                                            }
                                        }

                                        string filterRetPower = Additional.SQLite.GetInfoSQLite(
                                            galririoItemCoordinates.Manufacturer,
                                            "SELECT Power from Full_Table WHERE upper(Manufacturer) =  '" +
                                            galririoItemCoordinates.Manufacturer.ToUpper().Replace("'", "''") +
                                            "' AND upper(Model) = '" + galririoItemCoordinates.Model.ToUpper().Replace("'", "''") + "'");
                                        // Power is written back onto the shared item as text with
                                        // ' W' appended, so '35' becomes '35 W'. An empty or null
                                        // result gives ' W'.
                                        galririoItemCoordinates.Power = filterRetPower + " W";
                                        // The sizes are divided by 10 and passed height first, so
                                        // width 482, height 44 and depth 300 arrive as 4.4, 48.2
                                        // and 30. The unit location, unit number, title-cased
                                        // remainder, type and both option lists go along. The
                                        // object is not used after construction.
                                        var BlockItself1 = new BlockItself(height1 / 10.0, width1 / 10.0,
                                            depth1 / 10.0, galririoItemCoordinates, location, slotsQuantity, slot,
                                            "Device", softOptions, hardOptions);
                                    }
                                    else if (galririoItemCoordinates.Type == "Patch Panel" ||
                                             galririoItemCoordinates.Type == "Termination Panel")
                                    {
                                        // Panel Sysnames may carry a '|||' suffix, and only the
                                        // part before it is compared. For example, 'PP1|||2' is
                                        // checked as 'PP1'.
                                        if (alradyDone.Contains(galririoItemCoordinates.Sysname.Split(
                                                new string[] { "|||" }, StringSplitOptions.None).ElementAt(0)))
                                        {
                                            continue;
                                        }

                                        // Panel sizes come from the Model text, matched
                                        // case-insensitively. For example, 'Width 482, Depth 100,
                                        // Height 44' gives 482, 100 and 44. The order must be
                                        // width, depth, height; a miss leaves empty groups, and
                                        // XmlConvert then throws.
                                        string reg =
                                            "(Width )(\\d+)(, )(Depth )(\\d+)(, )(Height )(\\d+)";
                                        Regex rgx = new Regex(reg, RegexOptions.IgnoreCase);
                                        Match match1 = rgx.Match(galririoItemCoordinates.Model);
                                        width1 = XmlConvert.ToDouble(match1.Groups[2].Value);
                                        depth1 = XmlConvert.ToDouble(match1.Groups[5].Value);
                                        height1 = XmlConvert.ToDouble(match1.Groups[8].Value);
                                        // The item's Sysname is cut to the part before '|||' for
                                        // good, so both BlockItself and the dedupe list below see
                                        // the short name.
                                        galririoItemCoordinates.Sysname = galririoItemCoordinates.Sysname
                                            .Split(new string[] { "|||" }, StringSplitOptions.None).ElementAt(0);
                                        List<string> hardOptions = new List<string>();
                                        List<string> softOptions = new List<string>();
                                        // A panel passes its own Type and empty option lists, with
                                        // the same height, width, depth order divided by 10.
                                        var BlockItself1 = new BlockItself(height1 / 10.0, width1 / 10.0,
                                            depth1 / 10.0, galririoItemCoordinates, location, slotsQuantity, slot,
                                            galririoItemCoordinates.Type, softOptions, hardOptions);
                                    }

                                    // Every item whose Location matched is recorded here, whatever
                                    // its Type, so a later Device or panel with the same Sysname
                                    // is skipped.
                                    alradyDone.Add(galririoItemCoordinates.Sysname);
                                }

                                if (locPartsSlot.IsMatch(galririoItemCoordinates.Location))
                                {
                                    var match = locPartsSlot.Match(galririoItemCoordinates.Location);
                                    var frameName = match.Groups[1].Value;
                                    var row = match.Groups[4].Value;
                                    var slot = match.Groups[8].Value;
                                    // A slot range keeps only its first number, so '3-4' becomes
                                    // '3'.
                                    if (slot.Contains("-"))
                                    {
                                        slot = slot.Split('-').ElementAt(0);
                                    }

                                    // The frame is the first item named by the Location's frame
                                    // part that is not a Chassis entry. Without one, nothing is
                                    // placed for this item.
                                    var frame = importedItems.FirstOrDefault(x => x.Sysname == frameName && x.Type != "Chassis");
                                    if (frame != null)
                                    {
                                        // The connection string is built from the frame's
                                        // manufacturer. The query lists Width, Height, Depth, and
                                        // the returned fields are stored in rackdepth1,
                                        // rackheight1 and rackwidth1 in that order, parsed with
                                        // XmlConvert.
                                        string filterRet =
                                            SQLiteMethods.ReturnValue(
                                                "Data Source=C:\\Users\\Public\\SharedLibrary\\" +
                                                frame.Manufacturer + ".xml;Version=3",
                                                "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '" +
                                                frame.Manufacturer.ToUpper().Replace("'", "''") +
                                                "' AND upper(Model) = '" + frame.Model.ToUpper().Replace("'", "''") + "'");
                                        var resfilt = filterRet.Split('?');
                                        double rackdepth1 = XmlConvert.ToDouble(resfilt[0]);
                                        double rackheight1 = XmlConvert.ToDouble(resfilt[1]);
                                        double rackwidth1 = XmlConvert.ToDouble(resfilt[2]);
                                        double brushsize = 0.0;
                                        // The power query names its database after the device's
                                        // own manufacturer, not the frame's, and its text result
                                        // is used as-is.
                                        string filterRetPower =
                                            SQLiteMethods.ReturnValue(
                                                "Data Source=C:\\Users\\Public\\SharedLibrary\\" +
                                                galririoItemCoordinates.Manufacturer + ".xml;Version=3",
                                                "SELECT Power from Full_Table WHERE upper(Manufacturer) =  '" +
                                                galririoItemCoordinates.Manufacturer.ToUpper().Replace("'", "''") +
                                                "' AND upper(Model) = '" + galririoItemCoordinates.Model.ToUpper().Replace("'", "''") + "'");
                                        try
                                        {
                                            // The 'Slot' value comes from joining Devices to
                                            // Parameters on the parameter id, filtered by the
                                            // device's manufacturer and model.
                                            string brushsize_ =
                                                SQLiteMethods.ReturnValue(
                                                    @"Data Source=C:\Users\Public\SharedLibrary\Parameters.sqlite3;Version=3",
                                                    "SELECT D.value FROM Devices as D,Parameters as P where upper(manufacturer) =  '" +
                                                    galririoItemCoordinates.Manufacturer.ToUpper().Replace("'", "''") +
                                                    "' AND upper(model) = '" +
                                                    galririoItemCoordinates.Model.ToUpper().Replace("'", "''") +
                                                    "' and D.parameter=P.id and P.parameter = 'Slot'");
                                            // A zero value, or any failure such as no row or
                                            // non-numeric text, shows the message and returns from
                                            // the whole handler. The second transaction is then
                                            // disposed uncommitted, the remaining items are not
                                            // visited, and the final screen update and success
                                            // message are skipped.
                                            brushsize = Convert.ToDouble(brushsize_);
                                            if (brushsize == 0.0)
                                            {
                                                System.Windows.MessageBox.Show("The value 'Slot' for " +
                                                                               galririoItemCoordinates.Manufacturer +
                                                                               " "
                                                                               + galririoItemCoordinates.Model +
                                                                               " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                                                return;
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            // This message is the same one shown for a zero value.
                                            // The return that follows sits inside the catch, so
                                            // the outer per-item catch never sees it.
                                            System.Windows.MessageBox.Show("The value 'Slot' for " +
                                                                           galririoItemCoordinates.Manufacturer + " "
                                                                           + galririoItemCoordinates.Model +
                                                                           " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                                            return;
                                        }

                                        if (rackwidth1 == 0.0)
                                        {
                                            rackwidth1 = 80.0;
                                        }

                                        // The frame's layout comes from the Chassis item with the
                                        // same Sysname, parsed with the same rows-x-slots pattern
                                        // as in the first pass. Without such an item, or if its
                                        // Description does not match, nothing is placed.
                                        var chassis = importedItems.FirstOrDefault(x => x.Sysname == frameName && x.Type == "Chassis");
                                        if (chassis!=null)
                                        {
                                            Match chassisString = Regex.Match(chassis.Description, @"^(?<rows>\d+)x(?<slots>\d+)(?:\|(?<direction>[HV]))?$");

                                            if (chassisString.Success)
                                            {
                                                int rows = int.Parse(chassisString.Groups["rows"].Value);
                                                int slots = int.Parse(chassisString.Groups["slots"].Value);
                                                string direction = chassisString.Groups["direction"].Value;
                                                AutoCADLayers.AddLayers();
                                                // BlockItself4 receives rackheight1 / 10 and
                                                // rackdepth1 / 10, the row number, the manufacturer
                                                // and model joined by a space, the Sysname and IP,
                                                // the power with ' W', the frame name, the slot
                                                // parameter, the first slot number as a 16-bit
                                                // integer, and the chassis rows, slots and
                                                // direction. A row or slot that is not numeric
                                                // throws and skips the item.
                                                var BlockItself1 = new DrawRack.BlockItself4(rackheight1 / 10.0,
                                                    rackdepth1 / 10.0,
                                                    Convert.ToDouble(row), galririoItemCoordinates.Manufacturer + " " + galririoItemCoordinates.Model,
                                                    galririoItemCoordinates.Sysname,
                                                    galririoItemCoordinates.IP, filterRetPower.ToString() + " W", "FACE", frameName, "", brushsize,
                                                    Convert.ToInt16(slot), "SIDE", "Device", false, new List<string>(),
                                                    new List<string>(), rows, slots, direction);
                                            }    
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Reached only when the loop finishes without an early return, and only
                        // then is the second pass kept.
                        trans.Commit();
                    }
                }
                // The screen is refreshed and the success message shown whenever both passes run
                // to the end, even if the empty catches dropped some items.
                doc.Editor.UpdateScreen();
                System.Windows.MessageBox.Show("Schematic was imported");
            }
        }
    }
}
