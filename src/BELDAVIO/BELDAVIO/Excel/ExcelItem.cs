/*
 * Builds the rows for a device check that compares a spreadsheet list of devices against the block
 * references in the active drawing and a per-manufacturer SQLite database. GetSMExcelItems first
 * gathers the SYSNAME and MODEL attributes of every block in model space. It then reads the
 * spreadsheet, checks its header row and turns each Device row into an SMExcelItem. An item is
 * marked "Not In Database" when its manufacturer and model are not counted in Full_Table;
 * otherwise it is marked "OK" or "Different Model" by matching Sysname against the drawing.
 * SMExcelItemViewModel holds the result as a bindable collection and rebuilds it whenever a file
 * is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Bricscad.ApplicationServices;
using SpreadsheetLight;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;
using AttributeCollection = Teigha.DatabaseServices.AttributeCollection;

namespace BELDAVIO.BELDAVIO.Excel
{
    public class ExcelItem
    {
        public string Model { get; set; }
        public string Quantity { get; set; }
        public string State { get; set; }
    }
    /// <summary>
    /// Holds one spreadsheet row plus the State set by the check; Model holds the manufacturer and
    /// model joined by a space.
    /// </summary>
    public class SMExcelItem
    {
        public string Sysname { get; set; }
        public string Model { get; set; }
        public double Quantity { get; set; }
        public string Location { get; set; }
        public string IP { get; set; }
        public string State { get; set; }
    }
    /// <summary>
    /// Holds the SYSNAME and MODEL attribute values of one block reference in the drawing; a
    /// missing attribute leaves "".
    /// </summary>
    public class DrawingDevice
    {
        public string Sysname { get; set; }
        public string Model { get; set; }
    }

    public class SMExcelItemViewModel : INotifyPropertyChanged
    {
        //Fields
        private ObservableCollection<SMExcelItem> excelItems = new ObservableCollection<SMExcelItem>();
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// The setter raises PropertyChanged so a bound view picks up the whole new collection,
        /// since loading replaces the collection instead of editing it.
        /// </summary>
        public ObservableCollection<SMExcelItem> ExcelItems
        {
            get
            {
                return excelItems;
            }
            set
            {
                excelItems = value;
                OnPropertyChanged("ExcelItems");
            }
        }

        /// <summary>
        /// Loading reads the active drawing, so a document must be open when this constructor runs.
        /// </summary>
        public SMExcelItemViewModel(string file)
        {
            ExcelItems = GetSMExcelItems(file);
        }
        public SMExcelItemViewModel()
        {
            ExcelItems = new ObservableCollection<SMExcelItem> { };
        }
        public void ExcelItemUpdate(string file)
        {
            ExcelItems = GetSMExcelItems(file);
        }

        /// <summary>
        /// Counts distinct Sysnames per Model. A Sysname is counted only the first time it appears
        /// in the whole list, under the model it first came with. For (S1,A), (S2,A), (S1,B) the
        /// result is {A: 2}, and B gets no entry.
        /// </summary>
        private static Dictionary<string, int> GetQuantityDict(List<DrawingDevice> list)
        {
            Dictionary<string, int> output = new Dictionary<string, int>();
            List<string> outputCounter = new List<string>();
            foreach (var item in list)
            {
                if (!output.ContainsKey(item.Model) && !outputCounter.Contains(item.Sysname))
                {
                    output[item.Model] = 1;
                    outputCounter.Add(item.Sysname);
                }
                else if (output.ContainsKey(item.Model) && !outputCounter.Contains(item.Sysname))
                {
                    output[item.Model] += 1;
                    outputCounter.Add(item.Sysname);
                }
            }
            return output;
        }

        public static ObservableCollection<SMExcelItem> GetSMExcelItems(string filePath)
        {
            ObservableCollection<SMExcelItem> items = new ObservableCollection<SMExcelItem>();

            //getting devices from drawing
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            List<DrawingDevice> drawingDevices = new List<DrawingDevice>();
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable bt =
             tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord btr =
                  tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                OpenMode.ForRead) as BlockTableRecord;

                // Only block references are read. Any block whose attributes can't be read is
                // skipped by the catch.
                foreach (ObjectId id in btr)
                {
                    if (id.ObjectClass.Name == "AcDbBlockReference")
                    {
                        try
                        {
                            DrawingDevice drawingDevice = new DrawingDevice();
                            drawingDevice.Sysname = GetAttributeFromBlock(acCurDb, id, "SYSNAME");
                            drawingDevice.Model = GetAttributeFromBlock(acCurDb, id, "MODEL");
                            drawingDevices.Add(drawingDevice);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
                tr.Commit();
            }
            //Getting model from Excel
            SLDocument slDocument = new SLDocument(filePath);
            var quantityDict = GetQuantityDict(drawingDevices);
            SLWorksheetStatistics stat = slDocument.GetWorksheetStatistics();
            List<string> headersNames = new List<string>();

            #region Checking if header names are correct
            //Getting header names
            for (int c = 1; c <= stat.EndColumnIndex; c++)
            {
                headersNames.Add(slDocument.GetCellValueAsString(1, c));
            }
            if (headersNames.Count == 0)
            {
                MessageBox.Show("No headers in Excel file. Operation stopped");
                return new ObservableCollection<SMExcelItem> { };
            }
            if (!headersNames.Contains("Manufacturer"))
            {
                MessageBox.Show("No Manufacturer header in Excel file. Operation stopped");
                return new ObservableCollection<SMExcelItem> { };
            }
            if (!headersNames.Contains("Model"))
            {
                MessageBox.Show("No Model header in Excel file. Operation stopped");
                return new ObservableCollection<SMExcelItem> { };
            }
            if (!headersNames.Contains("Quantity"))
            {
                MessageBox.Show("No Quantity header in Excel file. Operation stopped");
                return new ObservableCollection<SMExcelItem> { };
            }
            if (!headersNames.Contains("Type"))
            {
                MessageBox.Show("No Type header in Excel file. Operation stopped");
                return new ObservableCollection<SMExcelItem> { };
            }
            #endregion
            //Getting index of each header
            int manufacturerHeaderId = headersNames.IndexOf("Manufacturer");
            int sysNameHeaderId = headersNames.IndexOf("Sysname");
            int modelHeaderId = headersNames.IndexOf("Model");
            int quantityHeaderId = headersNames.IndexOf("Quantity");
            int typeHeaderId = headersNames.IndexOf("Type");
            int locationHeaderId = headersNames.IndexOf("Location");
            int ipHeaderId = headersNames.IndexOf("IP");

            // Data starts at row 2, under the header row. Any exception in a row, such as a
            // Quantity that Convert.ToInt32 can't parse, drops only that row.
            for (int r = 2; r <= stat.EndRowIndex; r++)
            {
                try
                {
                    SMExcelItem item = new SMExcelItem();
                    item.Sysname = slDocument.GetCellValueAsString(r, sysNameHeaderId + 1);
                    item.Model = slDocument.GetCellValueAsString(r, manufacturerHeaderId + 1) + " " + slDocument.GetCellValueAsString(r, modelHeaderId + 1);
                    item.Quantity = Convert.ToInt32(slDocument.GetCellValueAsString(r, quantityHeaderId + 1));
                    item.Location = slDocument.GetCellValueAsString(r, locationHeaderId + 1);
                    item.IP = slDocument.GetCellValueAsString(r, ipHeaderId + 1);
                    string type;
                    // Rows whose Type cell is not exactly "Device" are left out of the result.
                    if (typeHeaderId != -1 && slDocument.GetCellValueAsString(r, typeHeaderId + 1) != "Device")
                    {
                        continue;
                    }
                    // The joined Model is split back at its first space: "Abc Pro 200" gives
                    // manufacturer "Abc", which also names the database file, and model "Pro 200".
                    type = item.Model.Split(' ').ElementAt(0);
                    List<string> restList = item.Model.Split(' ').ToList().GetRange(1, item.Model.Split(' ').Length - 1);
                    string model = string.Join(" ", restList);
                    string query = "SELECT COUNT(1) FROM Full_Table WHERE Manufacturer = @manufacturer AND Model=@model";
                    string queryResult = Additional.SQLite.GetInfoSQLite(type, query,
                        new SQLiteParameter("@manufacturer", type),
                        new SQLiteParameter("@model", model));
                    // GetInfoSQLite returns "" for a missing database file or a failed query, so
                    // both that and a zero count mark the row as not in the database.
                    if (queryResult == "0" || queryResult == "")
                    {
                        item.State = "Not In Database";
                        items.Add(item);
                        continue;
                    }
                    // Every drawing device is checked, so when several share the Sysname the last
                    // one decides the State; with no match, State stays null. The comparison uses
                    // the joined "Manufacturer Model" text, so the drawing's MODEL attribute must
                    // hold that same form to count as OK.
                    foreach (DrawingDevice drawingDevice in drawingDevices)
                    {
                        if (item.Sysname == drawingDevice.Sysname)
                        {
                            item.State = "OK";
                        }
                        
                        if (item.Sysname == drawingDevice.Sysname && item.Model != drawingDevice.Model)
                        {
                            item.State = "Different Model";
                        }
                    }
                    items.Add(item);
                }

                catch (Exception)
                {
                    continue;
                }
            }
            return items;
        }
        /// <summary>
        /// Opens its own transaction and returns the TextString of the first attribute whose Tag
        /// equals tag exactly, case included, or "" when none matches. objId must refer to a block
        /// reference, or the cast throws.
        /// </summary>
        public static string GetAttributeFromBlock(Database db, ObjectId objId, string tag)
        {
            String output = "";
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference blockReference =
                    (BlockReference)tr.GetObject(objId, OpenMode.ForRead);

                AttributeCollection attributes = blockReference.AttributeCollection;

                foreach (ObjectId attributeId in attributes)
                {
                    AttributeReference attributeReference =
                        (AttributeReference)tr.GetObject(attributeId, OpenMode.ForRead);
                    if (attributeReference.Tag == tag)
                    {
                        output = attributeReference.TextString;
                        break;
                    }
                }

                tr.Commit();
            }
            return output;
        }
    }
}
