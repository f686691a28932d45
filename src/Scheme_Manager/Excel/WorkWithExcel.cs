/*
 * Builds Excel workbooks with SpreadsheetLight from lists supplied by the rest of the program:
 * symbols, cable routes, item coordinates, equipment and cables. Each export asks the user for a
 * target path in a save dialog, then writes a header row in a filled, bordered style and one
 * bordered row per source item, and finally saves and reports success or the exception message in
 * a message box. The equipment export adds columns read from two SQLite parameter databases and
 * from per-device property containers, and it also writes a second sheet of quantities summed per
 * model. Manufacturer names in that export are rewritten through an alias table read by
 * LoadManufacturerAliases and applied by ReplaceManufacturer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Drawing;
using raldadex.XML;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes;
using System.Xml.Linq;
using System.Xml;
using Microsoft.Win32;
using SpreadsheetLight;
using static Scheme_Manager.SchemeManager;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Data;
using System.Data.SQLite;
using Scheme_Manager.Symbol;
using Scheme_Manager.Attributes.Classes; // ProjectAttribute
using ixsato.Containers;              // GalririoContainer


namespace Scheme_Manager.Excel
{
    
    /// <summary>
    /// Stateless export helpers; the only shared state is the fixed base folder in _addressOfBases
    /// used by the equipment export.
    /// </summary>
    public static class WorkWithExcel
    {
        /// <summary>
        /// Writes one row per symbol into seven columns, schematic data in columns 1 to 3 and
        /// floor-plan data in columns 4 to 7. If the dialog is cancelled, nothing is built or
        /// saved.
        /// </summary>
        public static void SaveExcel(List<SmSymbol> crs)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            saveDialog.InitialDirectory = @"C:\";
            // ShowDialog returns a nullable bool, so the comparison with true also treats a null
            // result as a cancel.
            if (saveDialog.ShowDialog() == true)
            {
                string strLocFile = saveDialog.FileName;

                SLDocument sl = new SLDocument();
                sl.AddWorksheet("Symbols");

                // Header style: a solid sky-blue fill and thin borders on all four sides. Every
                // export in this class builds the same style.
                SLStyle slstyleHeader = sl.CreateStyle();
                slstyleHeader.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                slstyleHeader.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;


                sl.SetCellValue(1, 1, "Schematic Sysname");
                sl.SetCellStyle(1, 1, slstyleHeader);
                sl.SetCellValue(1, 2, "Schematic Model");
                sl.SetCellStyle(1, 2, slstyleHeader);
                sl.SetCellValue(1, 3, "Schematic Location");
                sl.SetCellStyle(1, 3, slstyleHeader);
                sl.SetCellValue(1, 4, "Floor Plan Sysname");
                sl.SetCellStyle(1, 4, slstyleHeader);
                sl.SetCellValue(1, 5, "Floor Plan Model");
                sl.SetCellStyle(1, 5, slstyleHeader);
                sl.SetCellValue(1, 6, "Floor Plan Location");
                sl.SetCellStyle(1, 6, slstyleHeader);
                sl.SetCellValue(1, 7, "Floor Plan File");
                sl.SetCellStyle(1, 7, slstyleHeader);

                // Body style: the same thin borders as the header but with no fill.
                SLStyle slstyle = sl.CreateStyle();
                slstyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                // Row 1 holds the headers, so data starts at row 2. An empty list leaves only the
                // header row.
                int rw = 2;
                foreach (SmSymbol cr in crs)
                {
                    sl.SetCellValue(rw, 1, cr.SchematicSysname);
                    sl.SetCellStyle(rw, 1, slstyle);
                    sl.SetCellValue(rw, 2, cr.SchematicFullModel);
                    sl.SetCellStyle(rw, 2, slstyle);
                    sl.SetCellValue(rw, 3, cr.SchematicLocation);
                    sl.SetCellStyle(rw, 3, slstyle);
                    sl.SetCellValue(rw, 4, cr.FloorplanSysname);
                    sl.SetCellStyle(rw, 4, slstyle);
                    sl.SetCellValue(rw, 5, cr.FloorplanFullModel);
                    sl.SetCellStyle(rw, 5, slstyle);
                    sl.SetCellValue(rw, 6, cr.FloorplanLocation);
                    sl.SetCellStyle(rw, 6, slstyle);
                    sl.SetCellValue(rw, 7, cr.FloorplanFile);
                    sl.SetCellStyle(rw, 7, slstyle);
                    rw++;
                }
                // Width is fitted only after every row is written, so that the longest value in
                // each of the seven columns counts.
                sl.AutoFitColumn(1, 7);
                // A failed save, for example when the file is open in Excel, only shows the
                // exception text; the user has no other sign that nothing was written.
                try
                {
                    sl.SaveAs(strLocFile);
                    MessageBox.Show("File has been saved");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
               
            }
        }
        /// <summary>
        /// Writes a bill of materials for cable routes. Each route gets a row with its id, model
        /// and length. Beneath it come rows for the periodic components found for that route in
        /// each XML source, with column 1 left empty so they read as children of the route.
        /// Additional items then follow, summed per model.
        /// </summary>
        public static void SaveExcel(List<Floorplans.CableRoute> crs, List<string> xmls, List<raldadex.XML.AdditionalItem> components)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            saveDialog.InitialDirectory = @"C:\";
            if (saveDialog.ShowDialog() == true)
            {
                string strLocFile = saveDialog.FileName;

                SLDocument sl = new SLDocument();
                sl.AddWorksheet("CableRoutes");

                SLStyle slstyleHeader = sl.CreateStyle();
                slstyleHeader.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                slstyleHeader.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;


                sl.SetCellValue(1, 1, "UniqueId");
                sl.SetCellStyle(1, 1, slstyleHeader);
                sl.SetCellValue(1, 2, "Model");
                sl.SetCellStyle(1, 2, slstyleHeader);
                sl.SetCellValue(1, 3, "Quantity");
                sl.SetCellStyle(1, 3, slstyleHeader);

                SLStyle slstyle = sl.CreateStyle();
                slstyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                int rw = 2;
                foreach (Floorplans.CableRoute cr in crs)
                {
                    sl.SetCellValue(rw, 1, cr.UniqueId);
                    sl.SetCellStyle(rw, 1, slstyle);
                    sl.SetCellValue(rw, 2, cr.Model);
                    sl.SetCellStyle(rw, 2, slstyle);
                    // The length is written as a whole number in the Quantity column, so the route
                    // row shows its length rounded to an integer.
                    sl.SetCellValue(rw, 3, Convert.ToInt64(cr.Length));
                    sl.SetCellStyle(rw, 3, slstyle);
                    rw++;

                    // The same route is checked against every XML source in turn, so components
                    // found in several sources produce several rows.
                    foreach (var xml in xmls)
                    {
                        List<Floorplans.PeriodicComponentClass> pp = Floorplans.CableRoutesMethods.GetPeriodicComponents(xml, cr);
                        if (pp.Count > 0)
                        {
                            foreach (Floorplans.PeriodicComponentClass p in pp)
                            {
                                // Quantity needed is length divided by period times quantity per
                                // period, rounded up. Example: length 25, period 10, quantity 2
                                // gives 2.5 × 2 = 5. Length 23 gives 4.6, which rounds up to 5.
                                double q = Math.Ceiling(Convert.ToDouble(cr.Length) / Convert.ToDouble(p.Period) * Convert.ToDouble(p.Quantity));
                                sl.SetCellValue(rw, 2, p.Model);
                                sl.SetCellStyle(rw, 2, slstyle);
                                sl.SetCellValue(rw, 3, q);
                                sl.SetCellStyle(rw, 3, slstyle);
                                rw++;
                            }
                        }
                    }

                  
                }

                // Additional items are grouped by Model and their quantities summed, so duplicate
                // entries for one model become a single row.
                var complist = from t in components
                               group t by t.Model into grp
                               select new { Model = grp.Key, Total = grp.Sum(item => item.Quantity) };
                foreach (var f in complist)
                {
                    // Models whose quantities sum to zero, including entries that cancel each
                    // other out, produce no row.
                    if (f.Total != 0)
                    {
                        sl.SetCellValue(rw, 2, f.Model);
                        sl.SetCellStyle(rw, 2, slstyle);
                        sl.SetCellValue(rw, 3, f.Total);
                        sl.SetCellStyle(rw, 3, slstyle);
                        rw++;
                    }
                }

                sl.AutoFitColumn(1, 3);
                try
                {
                    sl.SaveAs(strLocFile);
                    MessageBox.Show("File has been saved");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
        }
        /// <summary>
        /// Writes one row per coordinated item into 18 fixed columns, below headers taken from
        /// headerNames. k ends one past the last header column and bounds the styling and auto-fit.
        /// </summary>
        public static void ExportCoordinatesSpreadSheet(List<GalririoItemCoordinates> source, List<string> headerNames, string worksheetName)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            saveDialog.InitialDirectory = @"C:\";
            if (saveDialog.ShowDialog() == true)
            {
               
                using (SLDocument sl = new SLDocument())
                {

                    sl.AddWorksheet(worksheetName);
                    int k = 1;

                    SLStyle slstyleHeader = sl.CreateStyle();
                    slstyleHeader.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                    slstyleHeader.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyleHeader.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyleHeader.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyleHeader.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    // The header count comes from the caller, while the row writer always fills
                    // columns 1 to 18, whatever the number of headers.
                    foreach (var headerName in headerNames)
                    {
                        sl.SetCellValue(1, k, headerName);
                        sl.SetCellStyle(1, k, slstyleHeader);
                        k++;
                    }


                    List<string> connectorKeysAdded = new List<string>();

                    int i = 2;
                    SLStyle slstyle = sl.CreateStyle();
                    slstyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    slstyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;


                    // A running counter gives each row a sequence number independent of the item's
                    // own data.
                    var counter = 1;
                    foreach (var item in source)
                    {
                        sl.SetCellValue(i, 1, item.Item.Type);
                        // The D5 format pads the sequence number with zeros to five digits: 1
                        // becomes "00001" and 42 becomes "00042". It is written as text, so Excel
                        // keeps the leading zeros.
                        sl.SetCellValue(i, 2, counter.ToString("D5"));
                        sl.SetCellValue(i, 3, item.Item.Sysname);
                        sl.SetCellValue(i, 4, item.Item.Manufacturer);
                        sl.SetCellValue(i, 5, item.Item.Model);
                        sl.SetCellValue(i, 6, item.Item.Description);
                        // The filter list is flattened into one cell, separated by commas.
                        sl.SetCellValue(i, 7, string.Join(", ", item.Filters));
                        sl.SetCellValue(i, 8, item.X);
                        sl.SetCellValue(i, 9, item.Y);
                        sl.SetCellValue(i, 10, item.Item.Location);
                        sl.SetCellValue(i, 11, item.BlockWidth);
                        sl.SetCellValue(i, 12, item.PanelWidth);
                        // Connector names and distances are joined with "----" into single cells.
                        // A null list becomes an empty string instead of throwing.
                        sl.SetCellValue(i, 13, string.Join("----", item?.ConnectorsIn ?? new List<string>()));
                        sl.SetCellValue(i, 14, string.Join("----", item?.ConnectorsInDistances ?? new List<double>()));
                        sl.SetCellValue(i, 15, string.Join("----", item?.ConnectorsOut ?? new List<string>()));
                        sl.SetCellValue(i, 16, string.Join("----", item?.ConnectorsOutDistances ?? new List<double>()));
                        sl.SetCellValue(i, 17, item.BlockHeight);
                        sl.SetCellValue(i, 18, item.Item.Note);

                        // Every cell up to the header count gets the bordered style, including
                        // empty ones, so the grid looks uniform.
                        for (int j = 0; j < k; j++)
                        {
                            sl.SetCellStyle(i, j, slstyle);
                        }

                        i++;
                        counter++;
                    }

                    sl.AutoFitColumn(1, k);

                    // This sheet is made the selected sheet before saving, so the file opens on
                    // it.
                    sl.SelectWorksheet(worksheetName);
                    
                    try
                    {
                        sl.SaveAs(saveDialog.FileName);
                        MessageBox.Show("File successfully saved!");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Reads manufacturer renaming rules from a shared SQLite file. Each row pairs a source
        /// name (Name1) with an export name (Name2) and an export flag.
        /// </summary>
        public static List<ManufacturerAlias> LoadManufacturerAliases()
        {
            var aliases = new List<ManufacturerAlias>();
            string dbPath = @"C:\Users\Public\SharedLibrary\Parameters.sqlite3";
            string connectionString = $"Data Source={dbPath};Version=3;";

            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // Проверяем, существует ли таблица
                string checkTableSql = @"SELECT name FROM sqlite_master WHERE type='table' AND name='ManufacturerAliases';";
                using (var cmd = new SQLiteCommand(checkTableSql, conn))
                {
                    var result = cmd.ExecuteScalar();
                    if (result == null)
                    {
                        // Таблица не существует - возвращаем пустой список
                        return aliases;
                    }
                }

                string sql = @"SELECT Name1, Name2, UseAsDefaultExport FROM ManufacturerAliases";
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The flag counts as true only when the stored integer is exactly 1; 0, 2
                        // and other values all read as false. A NULL in any of the three columns
                        // makes the typed getters throw.
                        aliases.Add(new ManufacturerAlias
                        {
                            Name1 = reader.GetString(0),
                            Name2 = reader.GetString(1),
                            UseAsDefaultExport = reader.GetInt32(2) == 1
                        });
                    }
                }

                conn.Close();
            }

            return aliases;
        }
        /// <summary>
        /// Returns the export name of the first alias whose flag is set and whose Name1 matches the
        /// input, ignoring case. Otherwise the input comes back unchanged. Example: with an alias
        /// of "foo" to "Foo Ltd" and the flag set, "FOO" returns "Foo Ltd".
        /// </summary>
        public static string ReplaceManufacturer(string manufacturer, List<ManufacturerAlias> aliases)
        {
            // Null, empty and whitespace-only names come back as they are, so blank cells stay
            // blank.
            if (string.IsNullOrWhiteSpace(manufacturer))
                return manufacturer;

            var alias = aliases.FirstOrDefault(a => a.UseAsDefaultExport && string.Equals(a.Name1, manufacturer, StringComparison.OrdinalIgnoreCase));
            return alias != null ? alias.Name2 : manufacturer;
        }
        /// <summary>
        /// Exports equipment to two sheets. The named sheet has one row per device, with fixed
        /// columns followed by dynamic columns from the shared parameter database, from the project
        /// parameter database in filePath, and from property container keys. The "Sum" sheet has
        /// one row per model with quantities totalled. The save path is asked for first, and an
        /// empty result cancels before any work is done.
        /// </summary>
        public static void ExportEquipmentSpreadSheet(List<Scheme_Manager.EquipmentList.EquipmentItems> source, string letterFinish, List<string> headerNames, string worksheetName, ObservableCollection<Scheme_Manager.Notes.Note> notes, Dictionary<string, List<GalririoContainer>> properties, string filePath)
        {
            var aliases = LoadManufacturerAliases();
            var getReport = new GetReport();
            string res = getReport.SaveFileAs();
            // GetReport returns an empty string when the dialog is cancelled.
            if(res.Equals("")) return;

            // Groups devices by model only, so one model listed under two manufacturers collapses
            // into one row, which takes its manufacturer, type and description from the first
            // device in the group.
            var sortedSource = source
                .GroupBy(x => x.Model)                 // группируем по модели
                .Select(cl => new Scheme_Manager.EquipmentList.EquipmentItems()
                {
                    Manufacturer = ReplaceManufacturer(cl.First().Manufacturer, aliases),
                    Model = cl.First().Model,
                    Type = cl.First().Type,
                    Quantity = cl.Sum(c => Convert.ToInt32(c.Quantity)).ToString(),
                    Description = cl.First().Description
                })
                .OrderBy(x => string.IsNullOrEmpty(x.Manufacturer))
                .ThenBy(x => x.Type)
                .ThenBy(x => x.Manufacturer)
                .ToList();

            using (SLDocument sl = new SLDocument())
            {


                //! DEVICES

                sl.AddWorksheet(worksheetName);
                // k is the next free column. It grows across the caller headers and the three
                // kinds of dynamic columns that follow, so each kind is placed after the previous
                // one.
                int k = 1;

                SLStyle slstyleHeader = sl.CreateStyle();
                slstyleHeader.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                slstyleHeader.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                foreach (var headerName in headerNames)
                {
                    sl.SetCellValue(1, k, headerName);
                    sl.SetCellStyle(1, k, slstyleHeader);
                    k++;
                }

                var allParameters = new List<string>();
                // Parameter names from the shared database become extra header columns. A missing
                // file or a failed query silently leaves this list empty.
                if (File.Exists(_addressOfBases + @"\Parameters.sqlite3"))
                {
                    try
                    {
                        allParameters = SoftDatabase.ReturnList(@"Data Source=" + _addressOfBases + @"\Parameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
                    }
                    catch (Exception)
                    {

                    }
                }


                var parameters = new Dictionary<string, int>();
                foreach (var parameter in allParameters)
                {
                    sl.SetCellValue(1, k, parameter);
                    sl.SetCellStyle(1, k, slstyleHeader);
                    // The parameter name maps to its column so device values can be placed in it
                    // later. A duplicate name in the query result would make Add throw here,
                    // outside any try block.
                    parameters.Add(parameter, k);
                    k++;
                }

                var parameters_ = new List<EquipmentList.Parameter>();
                if (File.Exists(_addressOfBases + @"\Parameters.sqlite3"))
                {
                    try
                    {
                        // Per-model parameter values from the Devices table; they are matched to
                        // rows later by manufacturer and model.
                        parameters_ = SoftDatabase.ReturnParameters(@"Data Source=" + _addressOfBases + @"\Parameters.sqlite3", @"SELECT * FROM Devices");
                    }
                    catch (Exception)
                    {

                    }
                }
                //! PARAMETERS
                var galririoParameters = new List<string>();
                // The project-level parameter database lives in filePath rather than in the shared
                // folder, and its parameters are matched to devices by sysname instead of by
                // model.
                if (File.Exists(filePath + @"\GalririoParameters.sqlite3"))
                {
                    try
                    {
                        galririoParameters = SoftDatabase.ReturnList(@"Data Source=" + filePath + @"\GalririoParameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
                    
                    }catch(Exception)
                    {
                        
                    }
                   
                }
                var parametersGalririo = new Dictionary<string, int>();
                foreach (var parameter in galririoParameters)
                {
                    sl.SetCellValue(1, k, parameter);
                    sl.SetCellStyle(1, k, slstyleHeader);
                    parametersGalririo.Add(parameter, k);
                    k++;
                }
                var parameters_Galririo = new List<ProjectAttribute>();

                if (File.Exists(filePath + @"\GalririoParameters.sqlite3"))
                {
                    try
                    {
                        parameters_Galririo = SoftDatabase.ReturnProjectAttributes(@"Data Source=" + filePath + @"\GalririoParameters.sqlite3", $@"SELECT * FROM Devices");
                    }
                    catch (Exception)
                    {

                    }
                   
                }
              // === ШАПКА ДЛЯ КОЛОНОК ИЗ properties.Values ===
              var propColumns = new Dictionary<string, int>(); // PropName -> колонка
              // Each distinct property key across all containers of all devices gets one column,
              // in the order the keys are first met; later duplicates are skipped.
              foreach (var list in properties.Values)
              {
                  foreach (var container in list)
                  {
                      foreach (var key in container.Properties.Keys)
                      {
                          if (propColumns.ContainsKey(key)) continue;
                          sl.SetCellValue(1, k, key);
                          sl.SetCellStyle(1, k, slstyleHeader);
                          propColumns.Add(key, k);
                          k++;
                      }
                  }
              }


                int i = 2;
                SLStyle slstyle = sl.CreateStyle();
                slstyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                // Wrapping is on because property cells can hold several values separated by line
                // breaks.
                slstyle.Alignment.WrapText = true;

                // Rows come from the unsorted source, one per device, while the summary sheet uses
                // the grouped sortedSource.
                foreach (var device in source)
                {

                    sl.SetCellValue(i, 1, device.Type);
                    sl.SetCellValue(i, 2, device.Number);
                    sl.SetCellValue(i, 3, device.Sysname);
                    // The manufacturer is aliased in the sheet, but the parameter lookup below
                    // still compares the original device.Manufacturer.
                    sl.SetCellValue(i, 4, ReplaceManufacturer(device.Manufacturer, aliases));
                    sl.SetCellValue(i, 5, device.Model);
                    sl.SetCellValue(i, 6, device.Description);
                    sl.SetCellValue(i, 7, device.Quantity);
                    sl.SetCellValue(i, 8, device.Location);
                    sl.SetCellValue(i, 9, device.Power);
                    sl.SetCellValue(i, 10, device.IP);
                    // The text of the first note with the same sysname fills column 11. If there
                    // is no such note, First throws and the cell is set to empty.
                    try
                    {
                        sl.SetCellValue(i, 11, notes.Where(x => x.Sysname == device.Sysname).First().Text);
                    }
                    catch (Exception)
                    {
                        sl.SetCellValue(i, 11, "");
                    }

                    foreach (var parameter in parameters_)
                    {
                        // A parameter value is written only when both manufacturer and model
                        // match. A ParameterForeign with no header column throws
                        // KeyNotFoundException, which is caught, so that value is dropped.
                        if (parameter.Manufacturer == device.Manufacturer && parameter.Model == device.Model)
                        {
                            try
                            {
                                sl.SetCellValue(i, parameters[parameter.ParameterForeign], parameter.Value);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    foreach (var parameter in parameters_Galririo)
                    {
                        if (parameter.Sysname == device.Sysname)
                        {
                            try
                            {
                                sl.SetCellValue(i, parametersGalririo[parameter.ParameterForeign], parameter.Value);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    // Scans every entry but acts only on the one whose key equals the device
                    // sysname; entries with empty keys are skipped.
                    foreach (var kv in properties)
                    {
                        if(string.IsNullOrEmpty(kv.Key)) continue;
                        if (device.Sysname == kv.Key)
                        {
                            // сгруппировать контейнеры по имени устройства
                            List<GalririoContainer> containers;
                            if (properties.TryGetValue(device.Sysname, out containers))
                            {
                                // для каждого "говорящего" ключа собираем все значения через Environment.NewLine
                                var grouped = new Dictionary<string, List<string>>();
                                // Values of all containers for this device are merged per key,
                                // keeping only distinct non-empty strings; a null value counts as
                                // empty.
                                foreach (var container in containers)
                                {
                                    foreach (var kvp in container.Properties)
                                    {
                                        if (!grouped.ContainsKey(kvp.Key))
                                            grouped[kvp.Key] = new List<string>();

                                        string val = kvp.Value?.ToString() ?? "";
                                        if (!string.IsNullOrEmpty(val) && !grouped[kvp.Key].Contains(val))
                                            grouped[kvp.Key].Add(val);
                                    }
                                }

                                // раскладываем в таблицу по ключу-колонке
                                foreach (var kvp in grouped)
                                {
                                    int col;
                                    if (propColumns.TryGetValue(kvp.Key, out col))
                                    {
                                        // Values are sorted and joined with line breaks. Example:
                                        // "Red" and "Blue" under one key give "Blue" and "Red" on
                                        // two lines in one cell.
                                        var text = string.Join(Environment.NewLine,
                                            kvp.Value.Distinct().OrderBy(x => x));

                                        sl.SetCellValue(i, col, text);
                                        sl.SetCellStyle(i, col, slstyle);
                                    }
                                }
                            }

                        }
                    }


                    // Styles each column below k, so the dynamic parameter and property columns
                    // get borders too.
                    for (int j = 0; j < k; j++)
                    {
                        sl.SetCellStyle(i, j, slstyle);
                    }

                    i++;
                }
                sl.AutoFitColumn(1, k);
                // Row heights are fitted after wrapping so multi-line property cells show fully.
                sl.AutoFitRow(1, i);


                //!SUMMARY
                sl.AddWorksheet("Sum");
                sl.SelectWorksheet("Sum");

                sl.SetCellValue(1, 1, "Type");
                sl.SetCellStyle(1, 1, slstyleHeader);
                sl.SetCellValue(1, 2, "Manufacturer");
                sl.SetCellStyle(1, 2, slstyleHeader);
                sl.SetCellValue(1, 3, "Model");
                sl.SetCellStyle(1, 3, slstyleHeader);
                sl.SetCellValue(1, 4, "Description");
                sl.SetCellStyle(1, 4, slstyleHeader);
                sl.SetCellValue(1, 5, "Quantity");
                sl.SetCellStyle(1, 5, slstyleHeader);

                i = 2;

                foreach (var cl in sortedSource)
                {
                    sl.SetCellValue(i, 1, cl.Type);
                    sl.SetCellValue(i, 2, cl.Manufacturer);
                    sl.SetCellValue(i, 3, cl.Model);
                    sl.SetCellValue(i, 4, cl.Description);
                    sl.SetCellValue(i, 5, cl.Quantity);
                    sl.SetCellStyle(i, 1, slstyle);
                    sl.SetCellStyle(i, 2, slstyle);
                    sl.SetCellStyle(i, 3, slstyle);
                    sl.SetCellStyle(i, 4, slstyle);
                    sl.SetCellStyle(i, 5, slstyle);
                    i++;
                }
                sl.AutoFitColumn(1, 4);


                // The devices sheet is selected again before saving, so the workbook opens on it
                // rather than on "Sum".
                sl.SelectWorksheet(worksheetName);
                
                try
                {
                    sl.SaveAs(res);
                    MessageBox.Show("File successfully saved!");
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

            }
        }

        /// <summary>
        /// Folder holding the shared Parameters.sqlite3 used by the equipment export.
        /// </summary>
        static string _addressOfBases = @"C:\Users\Public\SharedLibrary";

        /// <summary>
        /// Entry point for equipment grids; passes every argument on to ExportEquipmentSpreadSheet.
        /// </summary>
        public static void ExportDataGridToExcel(
            List<EquipmentList.EquipmentItems> source,
            string letterFinish,
            List<string> headerNames,
            string worksheetName,
            ObservableCollection<Scheme_Manager.Notes.Note> notes,
            Dictionary<string, List<GalririoContainer>> properties,
            string filePath)
        {
            ExportEquipmentSpreadSheet(source, letterFinish, headerNames, worksheetName, notes, properties, filePath);
        }

        /// <summary>
        /// Exports cables with fixed columns 1 to 14, then one column per property key found in
        /// cableProperties. Rows are matched to containers by cable number. Column 13 holds the
        /// length total, and column 14 holds the raw length text.
        /// </summary>
        public static void ExportCablesSpreadSheet(List<CableList.CableListItem> source, string letterFinish, List<string> headerNames, string worksheetName, Dictionary<string, string> dictionaryLength, Dictionary<string, List<GalririoContainer>> cableProperties)
        {
            var getReport = new GetReport();
            string res = getReport.SaveFileAs();
            if (res.Equals("")) return;

            using (SLDocument sl = new SLDocument())
            {
                sl.AddWorksheet(worksheetName);
                int k = 1;

                SLStyle slstyleHeader = sl.CreateStyle();
                slstyleHeader.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                slstyleHeader.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyleHeader.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                foreach (var headerName in headerNames)
                {
                    sl.SetCellValue(1, k, headerName);
                    sl.SetCellStyle(1, k, slstyleHeader);
                    k++;
                }

                // === DYNAMIC CAD PROPERTIES COLUMNS (по ключам словаря cableProperties) ===
                // заголовки
                var propColumns = new Dictionary<string, int>(); // Key -> column index

                // Property columns are added in the order keys are first met across all
                // containers, each key only once.
                foreach (var list in cableProperties.Values)
                {
                    foreach (var container in list)
                    {
                        foreach (var key in container.Properties.Keys)
                        {
                            if (propColumns.ContainsKey(key)) continue;
                            sl.SetCellValue(1, k, key);
                            sl.SetCellStyle(1, k, slstyleHeader);
                            propColumns.Add(key, k);
                            k++;
                        }
                    }
                }

                int i = 2;
                SLStyle slstyle = sl.CreateStyle();
                slstyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                slstyle.Alignment.WrapText = true;

                foreach (var cablelist in source)
                {
                    sl.SetCellValue(i, 1, cablelist.CableNumber);
                    sl.SetCellValue(i, 2, cablelist.SysnameOut);
                    sl.SetCellValue(i, 3, cablelist.ConnectorOut);
                    sl.SetCellValue(i, 4, cablelist.PortOut);
                    sl.SetCellValue(i, 5, cablelist.LocationOut);
                    sl.SetCellValue(i, 6, cablelist.ModelOut);
                    sl.SetCellValue(i, 7, cablelist.SysnameIn);
                    sl.SetCellValue(i, 8, cablelist.ConnectorIn);
                    sl.SetCellValue(i, 9, cablelist.PortIn);
                    sl.SetCellValue(i, 10, cablelist.LocationIn);
                    sl.SetCellValue(i, 11, cablelist.ModelIn);
                    sl.SetCellValue(i, 12, cablelist.CableType);
                    try
                    {
                        // CableLength is a comma-separated list of keys into dictionaryLength.
                        // Each key's value is parsed with the current culture and summed; missing
                        // or unparsable keys are skipped. Example: "A,B" with A = "5" and B =
                        // "7.5" gives 12.5.
                        var lst = cablelist.CableLength.Split(',').ToList();
                        sl.SetCellValue(i, 14, cablelist.CableLength);
                        double res_ = 0;
                        foreach (var l in lst)
                        {
                            try
                            {
                                res_ += Convert.ToDouble(dictionaryLength[l]);
                            }
                            catch
                            {
                            }
                        }
                        // A total of zero, for instance when no key is found, falls back to the
                        // raw CableLength text.
                        sl.SetCellValue(i, 13,
                            res_ != 0 ? res_.ToString() : cablelist.CableLength);
                    }
                    catch
                    {
                        sl.SetCellValue(i, 13, cablelist.CableLength);
                    }

                    // === запись значений из cableProperties для текущей строки ===
                    List<GalririoContainer> containers;
                    if (cableProperties.TryGetValue(cablelist.CableNumber, out containers))
                    {
                        // группировать по ключу
                        var grouped = new Dictionary<string, List<string>>();
                        // Container values are merged per key as in the equipment export: distinct
                        // and non-empty, then sorted and joined with line breaks into the matching
                        // column.
                        foreach (var container in containers)
                        {
                            foreach (var kvp in container.Properties)
                            {
                                if (!grouped.ContainsKey(kvp.Key))
                                    grouped[kvp.Key] = new List<string>();

                                string val = kvp.Value?.ToString() ?? "";
                                if (!string.IsNullOrEmpty(val) && !grouped[kvp.Key].Contains(val))
                                    grouped[kvp.Key].Add(val);
                            }
                        }

                        // разложить в колонки
                        foreach (var kvp in grouped)
                        {
                            int col;
                            if (propColumns.TryGetValue(kvp.Key, out col))
                            {
                                var text = string.Join(Environment.NewLine,
                                    kvp.Value.Distinct().OrderBy(x => x));

                                sl.SetCellValue(i, col, text);
                                sl.SetCellStyle(i, col, slstyle);
                            }
                        }
                    }

                    // Only the fixed columns 1 to 14 are styled here; property cells receive the
                    // style when they are written above.
                    for (int j = 1; j <= 14; j++)
                        sl.SetCellStyle(i, j, slstyle);

                    i++;
                }

                // Because k is one past the last header column, k - 1 is the last used column.
                sl.AutoFitColumn(1, k - 1);
                sl.AutoFitRow(1, i);
               

                try
                {
                    sl.SaveAs(res);
                    MessageBox.Show("File successfully saved!");
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Entry point for cable grids; passes every argument on to ExportCablesSpreadSheet.
        /// </summary>
        public static void ExportDataGridToExcel(List<CableList.CableListItem> source, string letterFinish, List<string> headerNames, string worksheetName, Dictionary<string, string> dictionaryLength, Dictionary<string, List<GalririoContainer>> cableProperties)
        {
            ExportCablesSpreadSheet(source, letterFinish, headerNames, worksheetName, dictionaryLength, cableProperties);
        }

        public class GetReport
        {
            /// <summary>
            /// Returns the chosen path, or an empty string on cancel, which callers check to abort.
            /// AddExtension appends .xlsx when the user types a name without it.
            /// </summary>
            public string SaveFileAs()
            {
                var dlg = new SaveFileDialog();
                dlg.Filter = "Excel (*.xlsx)|*.xlsx";
                dlg.AddExtension = true;
                if (dlg.ShowDialog() == true)
                {
                    var filePath = dlg.FileName;
                    return filePath;
                }
                return "";
            }
        }

        public class Row
        {
            public string Manufacturer { get; set; }
            public string Model { get; set; }
        }

        /// <summary>
        /// Rows are equal only when both Manufacturer and Model match by ordinal, case-sensitive
        /// comparison. A null in either property throws.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<Row>
        {
            public bool Equals(Row x, Row y)
            {
                return x.Manufacturer.Equals(y.Manufacturer) && x.Model.Equals(y.Model);
            }

            public int GetHashCode(Row x)
            {
                // Equal rows have equal strings, so XOR of the two hashes is the same for them, as
                // IEqualityComparer requires.
                return x.Manufacturer.GetHashCode() ^ x.Model.GetHashCode();
            }
        }

    }


}
