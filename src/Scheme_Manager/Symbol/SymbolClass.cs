/*
 * Compares equipment from a schematic list with symbol blocks placed in floorplan drawings.
 * GetAllFpSymbols reads every file through GetAllSymbolsFromExternalFile. That method picks
 * matching block references and reads their attributes with GetAttributeFromBlock. GetSymbols then
 * pairs each named equipment item with the first floorplan symbol that has the same Sysname and
 * flags model mismatches. The view model replaces its collection with that result on construction
 * and on SmSymbolUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System.Linq;
using Teigha.DatabaseServices;
using System.Collections.ObjectModel;
using Scheme_Manager.EquipmentList;
using AttributeCollection = Teigha.DatabaseServices.AttributeCollection;

namespace Scheme_Manager.Symbol
{
    /// <summary>
    /// Attribute values of one floorplan symbol block, plus where it was found.
    /// </summary>
    public class Symbol
    {
        public string DWGName {  get; set; }
        public ObjectId ObjectId { get; set; }
        public string Sysname { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public string Scale { get; set; }
        public string RotateAngle { get; set; }
        public string File { get; set; }
    }

    /// <summary>
    /// One schematic item beside its floorplan match. The floorplan fields are empty strings when
    /// no match exists. Status is "Red" on a model mismatch and empty otherwise.
    /// </summary>
    public class SmSymbol
    {
        public string SchematicSysname { get; set; }
        public string SchematicFullModel { get; set; }
        public string SchematicLocation { get; set; }

        public string FloorplanSysname { get; set; }
        public string FloorplanFullModel { get; set; }
        public string FloorplanLocation { get; set; }
        public string FloorplanFile { get; set; }
        public string Status { get; set; }
    }

    public class SmSymbolViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private ObservableCollection<SmSymbol> smSymbolItems = new ObservableCollection<SmSymbol>();

        public ObservableCollection<SmSymbol> SmSymbolItems
        {
            get { return smSymbolItems; }
            set
            {
                smSymbolItems = value;
                OnPropertyChanged("SmSymbolItems");
            }
        }

        public SmSymbolViewModel(List<EquipmentItems> equipmentList, List<string> files)
        {
            SmSymbolItems = SymbolMethods.GetSymbols(equipmentList, files);
        }

        public void SmSymbolUpdate(List<EquipmentItems> equipmentList, List<string> files)
        {
            SmSymbolItems = SymbolMethods.GetSymbols(equipmentList, files);
        }
    }

    public static class SymbolMethods
    {
        /// <summary>
        /// Equipment items with a null or empty Sysname are skipped. All others produce exactly one
        /// entry, in list order, whether or not a floorplan match exists.
        /// </summary>
        public static ObservableCollection<SmSymbol> GetSymbols(List<EquipmentItems> equipmentList, List<string> files)
        {
            ObservableCollection<SmSymbol> smSymbols = new ObservableCollection<SmSymbol>();
            List<Symbol> fpDevices = GetAllFpSymbols(files);

            foreach (var eq in equipmentList)
            {
                if (!string.IsNullOrEmpty(eq.Sysname))
                {
                    SmSymbol symb = new SmSymbol();
                    symb.SchematicSysname = eq.Sysname;
                    // A null Manufacturer or Model joins as empty text; for example, a null
                    // Manufacturer with Model "100" gives " 100".
                    symb.SchematicFullModel = eq.Manufacturer + " " + eq.Model;
                    symb.SchematicLocation = eq.Location;
                    try
                    {
                        // When several symbols share the Sysname, the first in file order wins.
                        // When none does, First throws, and the catch sets the floorplan fields to
                        // empty.
                        var fpSymbol = fpDevices.Where(x => x.Sysname == symb.SchematicSysname).First();
                        symb.FloorplanSysname = fpSymbol.Sysname;
                        symb.FloorplanFullModel = fpSymbol.Model;
                        symb.FloorplanLocation = fpSymbol.Location;
                        symb.FloorplanFile = fpSymbol.File;
                        // The comparison is an exact, case-sensitive match. Example: schematic "M
                        // 100" against floorplan "M 200" is Red. An empty floorplan model is never
                        // flagged.
                        if (symb.SchematicFullModel != symb.FloorplanFullModel && symb.FloorplanFullModel != "")
                        {
                            symb.Status = "Red";
                        }
                        else
                        {
                            symb.Status = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        symb.FloorplanSysname = "";
                        symb.FloorplanFullModel = "";
                        symb.FloorplanLocation = "";
                        symb.FloorplanFile = "";
                        symb.Status = "";
                    }

                    smSymbols.Add(symb);
                }
            }
            return smSymbols;
        }

        /// <summary>
        /// Concatenates the symbols of each file in the given order. An active document is
        /// required, because its database is opened first.
        /// </summary>
        public static List<Symbol> GetAllFpSymbols(List<string> files)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            List<Symbol> fpDevices = new List<Symbol>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (var file in files)
                {
                    var symbols = GetAllSymbolsFromExternalFile(file);
                    foreach (var symb in symbols)
                    {
                        fpDevices.Add(symb);
                    }
                }
                tr.Commit();
            }
            return fpDevices;
        }

        /// <summary>
        /// Reads the file into a document-less database and keeps block references whose BlockName
        /// or Name starts with the symbol prefix. Each attribute is read by tag, and a missing tag
        /// leaves an empty string. Any exception shows a message box naming the file, and the
        /// symbols found before it are returned.
        /// </summary>
        public static List<Symbol> GetAllSymbolsFromExternalFile(string file)
        {
            List<Symbol> symbs = new List<Symbol>();
            using (Teigha.DatabaseServices.Database db = new Teigha.DatabaseServices.Database(false, true))
            {
                try
                {
                    db.ReadDwgFile(file, System.IO.FileShare.ReadWrite, false, "");
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                        foreach (ObjectId objId in modelSpace)
                        {
                            if (objId.ObjectClass.Name == "AcDbBlockReference")
                            {
                                var blRef = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                                if (blRef.BlockName.StartsWith("GALRIRIOSymbols") || blRef.Name.StartsWith("GALRIRIOSymbols"))
                                {
                                    var symb = new Symbol();
                                    symb.ObjectId = objId;
                                    symb.DWGName = blRef.Name;
                                    symb.Model = GetAttributeFromBlock(db, objId, "FULL MODEL");
                                    symb.Location = GetAttributeFromBlock(db, objId, "LOCATION");
                                    symb.Note = GetAttributeFromBlock(db, objId, "NOTE");
                                    symb.Sysname = GetAttributeFromBlock(db, objId, "SYSNAME");
                                    symb.Scale = GetAttributeFromBlock(db, objId, "SCALE");


                                    symb.File = file;
                                    symbs.Add(symb);
                                }
                            }
                        }
                        tr.Commit();
                    }
                } 
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("File {0} was not found", file));
                }
            }
            
            return symbs;
        }

    

        /// <summary>
        /// Opens its own transaction on the given database, which nests inside the caller's open
        /// one. It returns the TextString of the first attribute whose tag matches exactly and
        /// case-sensitively, or an empty string when none does. objId must refer to a block
        /// reference, or the cast throws.
        /// </summary>
        public static string GetAttributeFromBlock(Database db, ObjectId objId, string tag)
        {
            string val = "";
            using (Transaction btrTr = db.TransactionManager.StartTransaction())
            {
                BlockReference btr = (BlockReference)btrTr.GetObject(objId, OpenMode.ForRead);
                AttributeCollection attCol = btr.AttributeCollection;
                foreach (ObjectId arId in attCol)
                {
                    AttributeReference ar = (AttributeReference)btrTr.GetObject(arId, OpenMode.ForRead);
                    if (ar.Tag == tag)
                    {
                        val = ar.TextString;
                        break;
                    }
                }
                btrTr.Commit();
            }
            return val;
        }
    }


}
