/*
 * Collects cable traces from a list of drawing files and hands them to a bound view.
 * GetAllCableTraces reads each file into a separate database and maps xdata-tagged model-space
 * polylines to CableTrace items. GetCableTraces joins the per-file results and sorts them by
 * Model. The view model replaces its collection with that sorted list when it is built or when
 * CableTraceUpdate is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System.Windows;

namespace Scheme_Manager.Floorplans
{
    /// <summary>
    /// One trace polyline from a drawing, with its length rounded up to a whole number and stored
    /// as text.
    /// </summary>
    public class CableTrace
    {
        public ObjectId ObjectId { get; set; }
        public string UniqueId { get; set; }
        public string Model { get; set; }
        public string Length { get; set; }
        public string File { get; set; }
    }

    public class CableTraceViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private ObservableCollection<CableTrace> cableTraceItems = new ObservableCollection<CableTrace>();

        public ObservableCollection<CableTrace> CableTraceItems
        {
            get { return cableTraceItems; }
            set
            {
                cableTraceItems = value;
                OnPropertyChanged("CableTraceItems");
            }
        }

        public CableTraceViewModel(List<string> files)
        {
            CableTraceItems = CableTracesMethods.GetCableTraces(files);
        }

        public void CableTraceUpdate(List<string> files)
        {
            CableTraceItems = CableTracesMethods.GetCableTraces(files);
        }
    }

    public static class CableTracesMethods
    {
        /// <summary>
        /// Application name of the extended data that marks a polyline as a cable trace.
        /// </summary>
        static string _appName = "GALRIRIORoutesTitle";
        public static List<CableTrace> GetAllCableTraces(string file)
        {
            List<CableTrace> cableTraceItems = new List<CableTrace>();
            using (Teigha.DatabaseServices.Database db = new Teigha.DatabaseServices.Database(false, true))
            {
                // Any exception during reading or scanning, whatever its cause, shows a message
                // box naming the file. The traces collected before the failure are returned.
                try
                {
                    db.ReadDwgFile(file, System.IO.FileShare.ReadWrite, false, "");
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                        foreach (ObjectId objId in modelSpace)
                        {
                            if (objId.ObjectClass.Name == "AcDbPolyline")
                            {
                                var poly = (Polyline)tr.GetObject(objId, OpenMode.ForRead);
                                if (objId.ObjectClass.Name == "AcDbPolyline" && poly.GetXDataForApplication(_appName) != null)
                                {
                                    // The xdata reader fills the remaining fields. Length,
                                    // ObjectId and File are then set from the polyline; for
                                    // example, length 7.01 becomes "8".
                                    var route = CableTraces.XData.CableTraces.GetXData(_appName, poly);
                                    route.Length = Math.Ceiling(poly.Length).ToString();
                                    route.ObjectId = poly.ObjectId;
                                    route.File = file;

                                    cableTraceItems.Add(route);
                                }
                            }
                        }
                        tr.Commit();
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(string.Format("File {0} was not found", file));
                }
                    
            }
            return cableTraceItems;
        }

        public static ObservableCollection<CableTrace> GetCableTraces(List<string> files)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            ObservableCollection<CableTrace> cableTraceItems = new ObservableCollection<CableTrace>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (var file in files)
                {
                    var routes = GetAllCableTraces(file);
                    foreach (var route in routes)
                    {
                        cableTraceItems.Add(route);
                    }
                }
                tr.Commit();
            }

            // OrderBy is a stable sort, so traces with the same Model keep their file-then-drawing
            // order. Null models sort before all others.
            cableTraceItems = new ObservableCollection<CableTrace>(cableTraceItems.OrderBy(
                x => x.Model
            ));

            return cableTraceItems;
        }
    }

    
}
