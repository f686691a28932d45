/*
 * Collects floor-plan symbol blocks from a list of external drawing files and checks each one
 * against a per-manufacturer SQLite database and the block references in the active drawing.
 * GetAllFpSymbols first reads SYSNAME and MODEL from every block in the active drawing's model
 * space. It then loads symbols from each file through GetAllSymbolsFromExternalFile and finally
 * sets each symbol's State. A symbol is "Not In Database" when the lookup fails; otherwise it is
 * "OK" or "Different Model" by Sysname. SymbolViewModel exposes the result as a bindable
 * collection that is rebuilt on each load.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;
using AttributeCollection = Teigha.DatabaseServices.AttributeCollection;

namespace BELDAVIO.BELDAVIO.Floorplans
{
    /// <summary>
    /// Holds one symbol block found in an external drawing: its attribute values as text, the file
    /// it came from and the State set by the check.
    /// </summary>
    public class Symbol
    {
        public string DWGName { get; set; }
        public ObjectId ObjectId { get; set; }
        public string Sysname { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public string Scale { get; set; }
        public string RotateAngle { get; set; }
        public string File { get; set; }
        public string State { get; set; }
    }
    /// <summary>
    /// Holds the SYSNAME and MODEL attribute values of one block in the active drawing, used to
    /// match symbols by Sysname.
    /// </summary>
    public class DrawingDevice
    {
        public string Sysname { get; set; }
        public string Model { get; set; }
    }

    public static class Floorplans
    {
        public static ObservableCollection<Symbol> GetAllFpSymbols(List<string> files)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            //Get Current drawing elements to check
            ObservableCollection<Symbol> items = new ObservableCollection<Symbol>();
            List<DrawingDevice> drawingDevices = new List<DrawingDevice>();

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable bt =
             tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord btr =
                  tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                OpenMode.ForRead) as BlockTableRecord;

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
                //Open Files to check
                foreach (string file in files)
                {
                    List<Symbol> symbols = GetAllSymbolsFromExternalFile(file);
                    foreach (Symbol symbol in symbols)
                    {
                        items.Add(symbol);
                    }
                }
                tr.Commit();
            }
            //Set status based on DB data
            foreach (Symbol item in items)
            {
                // The FULL MODEL text is split at its first space into a manufacturer, which also
                // names the database file, and a model: "Abc Pro 200" gives "Abc" and "Pro 200".
                var manufacturer = item.Model.Split(' ').ElementAt(0);
                List<string> restList = item.Model.Split(' ').ToList().GetRange(1, item.Model.Split(' ').Length - 1);
                string model = string.Join(" ", restList);
                string query = "SELECT COUNT(1) FROM Full_Table WHERE Manufacturer = @manufacturer AND Model=@model";
                string queryResult = Additional.SQLite.GetInfoSQLite(manufacturer, query,
                    new SQLiteParameter("@manufacturer", manufacturer),
                    new SQLiteParameter("@model", model));
                // An empty result from GetInfoSQLite means a missing file or a failed query, so it
                // is treated like a zero count.
                if (queryResult == "0" || queryResult == "")
                {
                    item.State = "Not In Database";
                    continue;
                }
                // The last drawing device with the same Sysname decides the State, and no match
                // leaves State null. Model is compared as the whole FULL MODEL text against the
                // drawing's MODEL attribute.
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
            }
            return items;
        }
        /// <summary>
        /// Reads a drawing file into a separate Database with no document attached. It returns the
        /// block references in that file's model space whose block name or name starts with the
        /// symbol prefix. Any failure while reading shows a message naming the file and returns the
        /// symbols collected so far.
        /// </summary>
        public static List<Symbol> GetAllSymbolsFromExternalFile(string file)
        {
            List<Symbol> symbols = new List<Symbol> { };
            using (Database extDb = new Database(false, true))
            {
                try
                {
                    // FileShare.ReadWrite opens the file while allowing other processes to read
                    // and write it.
                    extDb.ReadDwgFile(file, FileShare.ReadWrite, false, "");
                    using (Transaction extDbTransaction = extDb.TransactionManager.StartTransaction())
                    {
                        BlockTable extDbBt =
                      extDbTransaction.GetObject(extDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                        BlockTableRecord extDbBltTblRcd =
                          extDbTransaction.GetObject(extDbBt[BlockTableRecord.ModelSpace],
                                                        OpenMode.ForRead) as BlockTableRecord;

                        foreach (ObjectId objectId in extDbBltTblRcd)
                        {
                           
                            if (objectId.ObjectClass.Name == "AcDbBlockReference")
                            {
                                BlockReference blockReference = (BlockReference)extDbTransaction.GetObject(objectId, OpenMode.ForRead);
                                
                                if (blockReference.BlockName.StartsWith("GALRIRIOSymbols") || blockReference.Name.StartsWith("GALRIRIOSymbols"))
                                {
                                    Symbol item = new Symbol();
                                    item.ObjectId = objectId;
                                    item.DWGName = blockReference.Name;
                                    // RotateAngle and State are not filled here; State is set
                                    // later by GetAllFpSymbols.
                                    item.Model = GetAttributeFromBlock(extDb, objectId, "FULL MODEL");
                                    item.Location = GetAttributeFromBlock(extDb, objectId, "LOCATION");
                                    item.Note = GetAttributeFromBlock(extDb, objectId, "NOTE");
                                    item.Sysname = GetAttributeFromBlock(extDb, objectId, "SYSNAME");
                                    item.Scale = GetAttributeFromBlock(extDb, objectId, "SCALE");
                                    item.File = file;
                                    symbols.Add(item);
                                }
                            }
                        }
                        extDbTransaction.Commit();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(String.Format("File {0} was not found", file));
                }
            }
            return symbols;
        }
        /// <summary>
        /// Returns the TextString of the first attribute whose Tag equals tag exactly, or "" if
        /// none matches. It runs in a transaction of the database passed in, so it works for the
        /// external files as well as the active drawing.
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
        /// <summary>
        /// Each constructor call and each SymbolUpdate rebuild the whole list, reading the active
        /// drawing, every file and each database again. The setter raises PropertyChanged so
        /// bindings refresh.
        /// </summary>
        public class SymbolViewModel : INotifyPropertyChanged
        {
            //Fields
            private ObservableCollection<Symbol> smSymbolItems = new ObservableCollection<Symbol>();
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string prop = "")
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            public ObservableCollection<Symbol> SmSymbolItems
            {
                get
                {
                    return smSymbolItems;
                }
                set
                {
                    smSymbolItems = value;
                    OnPropertyChanged("SmSymbolItems");
                }
            }
            public SymbolViewModel(List<string> files)
            {
                SmSymbolItems = Floorplans.GetAllFpSymbols(files);
            }

            public void SymbolUpdate(List<string> files)
            {
                SmSymbolItems = Floorplans.GetAllFpSymbols(files);
            }
        }
    }
}
