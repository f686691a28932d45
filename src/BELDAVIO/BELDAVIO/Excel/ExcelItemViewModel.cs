/*
 * Checks the rows of an Excel specification against the block references in the active drawing's
 * model space and against SQLite databases. GetExcelItems reads the SYSNAME and MODEL attributes
 * of each block reference through GetAttributeFromBlock and counts devices per model with
 * GetQuantityDict. It then reads the workbook from row 2, sorts rows by which of columns 2 and 3
 * are empty, rewrites manufacturer names with aliases from LoadManufacturerAliases and
 * NormalizeModel, and looks each model up in the database. Two passes then set row states by
 * comparing Excel quantities with the drawing counts, and the view model publishes the finished
 * collection through ExcelItems.
 */
using BELDAVIO;
using Bricscad.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;

namespace BELDAVIO.BELDAVIO.Excel
{
    public class ExcelItemViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the calling member's name, so the ExcelItems setter
        /// raises the event for "ExcelItems".
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "") { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop)); }

        ObservableCollection<ExcelItem> excelItems = new ObservableCollection<ExcelItem>();
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged, so bindings pick up the new
        /// instance rather than relying on collection-change events.
        /// </summary>
        public ObservableCollection<ExcelItem> ExcelItems { get => excelItems; set { excelItems = value; OnPropertyChanged(); } }

        /// <summary>
        /// Builds the list at once, so an open document and a readable workbook must exist when
        /// this constructor runs.
        /// </summary>
        public ExcelItemViewModel(string file)
        {

            ExcelItems = GetExcelItems(file);

        }


        public ExcelItemViewModel()
        {

            ExcelItems = new ObservableCollection<ExcelItem>();

        }


        /// <summary>
        /// Swaps in a freshly built collection instead of editing the existing items in place.
        /// </summary>
        public void ExcelItemUpdate(string file)
        {

            ExcelItems = GetExcelItems(file);

        }

        /// <summary>
        /// Counts distinct Sysnames per Model, and each Sysname is counted only once across all
        /// models. Devices (A,s1),(A,s2),(A,s1),(B,s2) give {A:2}: the repeated s1 is skipped, and
        /// B never gets a key because s2 was already seen.
        /// </summary>
        private static Dictionary<string, int> GetQuantityDict(List<DrawingDevice> list)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            List<string> sysnames = new List<string>();
            foreach (var item in list)
            {
                if (!dict.ContainsKey(item.Model) && !sysnames.Contains(item.Sysname))
                {
                    dict[item.Model] = 1;
                    sysnames.Add(item.Sysname);
                }
                else if (dict.ContainsKey(item.Model) && !sysnames.Contains(item.Sysname))
                {
                    dict[item.Model] += 1;
                    sysnames.Add(item.Sysname);
                }
            }
            return dict;
        }

        /// <summary>
        /// Reads the alias pairs from a SQLite file at a fixed path and returns an empty list when
        /// the ManufacturerAliases table does not exist.
        /// </summary>
        public static List<ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes.ManufacturerAlias> LoadManufacturerAliases()
        {
            var aliases = new List<ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes.ManufacturerAlias>();

            string dbPath = @"C:\Users\Public\SharedLibrary\Parameters.sqlite3";
            string connString = "Data Source=" + dbPath + ";Version=3;";


            using (var conn = new System.Data.SQLite.SQLiteConnection(connString))
            {
                conn.Open();

                // 1. Проверяем наличие таблицы ManufacturerAliases
                string checkTableSql = @"SELECT name FROM sqlite_master WHERE type='table' AND name='ManufacturerAliases';";
                using (var checkCmd = new System.Data.SQLite.SQLiteCommand(checkTableSql, conn))
                {
                    // ExecuteScalar returns null when the sqlite_master query finds no row, which
                    // is how a missing table is detected.
                    var exists = checkCmd.ExecuteScalar();
                    if (exists == null)
                    {
                        // Если таблицы нет, возвращаем пустой список
                        return aliases;
                    }
                }

                // 2. Запрос на получение данных
                string sql = "SELECT Name1, Name2, UseAsDefaultExport FROM ManufacturerAliases";
                using (var cmd = new System.Data.SQLite.SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        aliases.Add(new ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes.ManufacturerAlias
                        {
                            Name1 = reader.GetString(0),
                            Name2 = reader.GetString(1),
                            UseAsDefaultExport = reader.GetInt32(2) == 1
                        });
                    }
                }
            }
            return aliases;
        }

        // Нормализует строку модели по псевдонимам производителей
        public static string NormalizeModel(string fullModel, List<ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes.ManufacturerAlias> aliases)
        {
            // Null or blank input is returned unchanged.
            if (string.IsNullOrWhiteSpace(fullModel))
                return fullModel;

            // Longest Name2 first, so with aliases "AB" and "AB CD" the input "AB CD X1" matches
            // "AB CD".
            foreach (var alias in aliases.OrderByDescending(a => a.Name2.Length))
            {
                // A match needs the whole alias followed by a space, or the whole string, so "ABX"
                // does not match alias "AB"; case is ignored.
                if (fullModel.StartsWith(alias.Name2 + " ", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fullModel, alias.Name2, StringComparison.OrdinalIgnoreCase))
                {
                    // For Name2 "AB CD", Name1 "Z" and input "ab cd  X1", the suffix is "X1" after
                    // trimming, giving "Z X1".
                    string suffix = fullModel.Length > alias.Name2.Length
                        ? fullModel.Substring(alias.Name2.Length).TrimStart()
                        : string.Empty;
                    return alias.Name1 + (string.IsNullOrEmpty(suffix) ? "" : " " + suffix);
                }
            }
            return fullModel;
        }

        public static ObservableCollection<ExcelItem> GetExcelItems(string filePath)
        {
            ObservableCollection<ExcelItem> ExcelItemList = new ObservableCollection<ExcelItem>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            List<DrawingDevice> DrawingDeviceList = new List<DrawingDevice>();

            // The model-space pass only reads, and each attribute lookup opens its own nested
            // transaction.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (var id in btr)
                {
                    // Compares the runtime class name, so only block references are read and other
                    // entities are skipped.
                    if (id.ObjectClass.Name == "AcDbBlockReference")
                    {
                        // A block that fails to read is skipped rather than stopping the scan.
                        try
                        {
                            var device = new DrawingDevice();
                            // A missing attribute comes back as an empty string, so such devices
                            // are counted under an empty model.
                            device.Sysname = GetAttributeFromBlock(db, id, "SYSNAME");
                            device.Model = GetAttributeFromBlock(db, id, "MODEL");
                            DrawingDeviceList.Add(device);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
                tr.Commit();
            }

            SpreadsheetLight.SLDocument excelDocument = new SpreadsheetLight.SLDocument(filePath);
            var QuantityDict = GetQuantityDict(DrawingDeviceList);
            // EndRowIndex bounds the row loop; row 1 is never read.
            var stats = excelDocument.GetWorksheetStatistics();

            var manAliases = LoadManufacturerAliases();

            for (int row = 2; row <= stats.EndRowIndex; row++)
            {
                try
                {
                    var excelItem = new ExcelItem();
                    // Columns 2 and 3 both empty mark a "Kit" row with a blank quantity.
                    if (String.IsNullOrEmpty(excelDocument.GetCellValueAsString(row, 2)) && String.IsNullOrEmpty(excelDocument.GetCellValueAsString(row, 3)))
                    {
                        excelItem.Model = excelDocument.GetCellValueAsString(row, 1);
                        excelItem.State = "Kit";
                        excelItem.Quantity = "";
                        ExcelItemList.Add(excelItem);
                    }
                    else if (String.IsNullOrEmpty(excelDocument.GetCellValueAsString(row, 2)) && !String.IsNullOrEmpty(excelDocument.GetCellValueAsString(row, 3)))
                    {
                        // Column 3 alone filled marks "Additional to Kit", but the quantity is
                        // still left blank.
                        excelItem.Model = excelDocument.GetCellValueAsString(row, 1);
                        excelItem.State = "Additional to Kit";
                        excelItem.Quantity = "";
                        ExcelItemList.Add(excelItem);
                    }
                    else
                    {
                        // Columns 1 and 2 are joined and normalized, so the stored Model is the
                        // alias-resolved name used in the later comparisons.
                        excelItem.Model = excelDocument.GetCellValueAsString(row, 1) + " " + excelDocument.GetCellValueAsString(row, 2);
                        excelItem.Model = NormalizeModel(excelItem.Model, manAliases);
                        excelItem.Quantity = excelDocument.GetCellValueAsString(row, 3);
                        // The first word is the manufacturer and the rest is the model: "Z X1 Y"
                        // gives "Z" and "X1 Y".
                        String manufacturer = excelItem.Model.Split(' ').ElementAt(0);
                        var modelParts = excelItem.Model.Split(' ').ToList();
                        var modelList = modelParts.GetRange(1, excelItem.Model.Split(' ').Length - 1);
                        String model = String.Join(" ", modelList);
                        // Both sides are upper-cased and single quotes are doubled so the values
                        // stay inside the SQL string literals.
                        String sqlReq = $"SELECT COUNT(1) FROM Full_Table WHERE UPPER(Manufacturer) = '{manufacturer.ToUpper().Replace("'", "''")}' AND UPPER(Model) = '{model.ToUpper().Replace("'", "''")}'";
                        string check = global::BELDAVIO.Additional.SQLite.GetInfoSQLite(manufacturer, sqlReq);
                        // A count of "0" or an empty answer marks the row "Not In Database"; other
                        // rows are added without a state here and may get one in the passes below.
                        if (check == "0" || check == "")
                        {
                            excelItem.State = "Not In Database";
                            ExcelItemList.Add(excelItem);
                            continue;
                        }
                        else
                            ExcelItemList.Add(excelItem);
                    }
                }
                catch (Exception)
                {
                    // The row is still listed, so the user sees that it was not checked.
                    ExcelItemList.Add(new ExcelItem { Model = excelDocument.GetCellValueAsString(row, 1) + " " + excelDocument.GetCellValueAsString(row, 2), Quantity = excelDocument.GetCellValueAsString(row, 3), State = "Not Checked" });
                }
            }

            // Each drawing model has a running remainder, and every Excel row with the same model
            // subtracts its quantity from it.
            var dictList = QuantityDict.ToList();
            foreach (var kvp in dictList)
            {

                var tempValue = kvp.Value;
                foreach (var item in ExcelItemList)
                {
                    // The match is exact and case-sensitive against the MODEL attribute, and it
                    // can overwrite an earlier "Not In Database" state.
                    if (item.Model == kvp.Key && tempValue >= 0)
                    {
                        tempValue -= Convert.ToInt32(item.Quantity);
                        // With a drawing count of 5 and rows of 3 and 4, the remainder goes 2 then
                        // -2, so only the first row becomes "OK".
                        if (tempValue >= 0)
                            item.State = "OK";
                    }
                }
            }

            foreach (var kv in QuantityDict)
            {
                // Sums the Excel quantities for one drawing model to compare with its drawing
                // count.
                var sum_of_bricsc_elems_of_each_type = ExcelItemList.Where(x => x.Model == kv.Key).Sum(x => Convert.ToInt32(x.Quantity));
                var quantity_of_elems_of_each_type = QuantityDict[kv.Key];
                // With a drawing count of 5 and Excel rows of 2 and 2, the sum 4 is short, so both
                // rows are marked "More than in Excel", overriding "OK".
                if (sum_of_bricsc_elems_of_each_type < quantity_of_elems_of_each_type)
                {
                    foreach (var item in ExcelItemList)
                    {
                        if (item.Model == kv.Key)
                            item.State = "More than in Excel";
                    }
                }
            }

            return ExcelItemList;
        }

        /// <summary>
        /// Returns the text of the first attribute whose tag equals tag exactly, or an empty
        /// string; objId must refer to a block reference or the cast throws.
        /// </summary>
        public static string GetAttributeFromBlock(Teigha.DatabaseServices.Database db, Teigha.DatabaseServices.ObjectId objId, string tag)
        {
            string attributeValue = "";

            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Get the block reference
                Teigha.DatabaseServices.BlockReference blockRef = (Teigha.DatabaseServices.BlockReference)tr.GetObject(objId, Teigha.DatabaseServices.OpenMode.ForRead);
                // Get the attribute collection
                Teigha.DatabaseServices.AttributeCollection attCol = blockRef.AttributeCollection;

                // Iterate through each attribute
                foreach (Teigha.DatabaseServices.ObjectId attId in attCol)
                {
                    // Open each attribute
                    Teigha.DatabaseServices.AttributeReference attRef = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(attId, Teigha.DatabaseServices.OpenMode.ForRead);

                    // If the attribute tag matches the tag we are looking for, set the value
                    if (attRef.Tag == tag)
                    {
                        attributeValue = attRef.TextString;
                        // Stops at the first matching tag, so later duplicates are ignored.
                        break;
                    }
                }
                tr.Commit();
            }

            // Return the attribute value
            return attributeValue;
        }
    }
}
