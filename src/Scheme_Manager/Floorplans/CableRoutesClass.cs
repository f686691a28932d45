/*
 * Collects cable routes from a list of drawing files and hands them to a bound view. For each
 * path, GetAllCableRoutes reads the drawing into a separate database and picks model-space
 * lightweight polylines that carry extended data under _appName. Each becomes a CableRoute with
 * its rounded-up length, object id and source file. GetCableRoutes joins these in file order, and
 * the view model swaps its collection for the result. GetPeriodicComponents separately looks up a
 * route's Model in an XML catalogue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System.Xml;
using System.Windows;
using System.IO;

namespace Scheme_Manager.Floorplans
{
    /// <summary>
    /// One route polyline from a drawing. Length holds the whole-number ceiling of the polyline
    /// length as text, and File is the path it was read from.
    /// </summary>
    public class CableRoute
    {
        public ObjectId ObjectId { get; set; }
        public string UniqueId { get; set; }
        public string Model { get; set; }
        public string Length { get; set; }
        public string File { get; set; }
    }

    public class PeriodicComponentClass
    {
        public string Model { get; set; }
        public string Period { get; set; }
        public string Quantity { get; set; }
    }

    public class CableRouteViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private ObservableCollection<CableRoute> cableRouteItems = new ObservableCollection<CableRoute>();

        public ObservableCollection<CableRoute> CableRouteItems
        {
            get { return cableRouteItems; }
            // Assigning a new collection raises PropertyChanged so a bound view rebinds to the new
            // instance. The constructor and CableRouteUpdate both load through this setter.
            set
            {
                cableRouteItems = value;
                OnPropertyChanged("CableRouteItems");
            }
        }

        public CableRouteViewModel(List<string> files)
        {
            CableRouteItems = CableRoutesMethods.GetCableRoutes(files);
        }

        public void CableRouteUpdate(List<string> files)
        {
            CableRouteItems = CableRoutesMethods.GetCableRoutes(files);
        }
    }

    public static class CableRoutesMethods
    {
        /// <summary>
        /// Application name whose extended data marks a polyline as a cable route. Polylines
        /// without xdata under this name are ignored.
        /// </summary>
        static string _appName = "AVCADCableRoutes";

        public static List<CableRoute> GetAllCableRoutes(string file)
        {
            List<CableRoute> cableRouteItems = new List<CableRoute>();
            // The database has no default drawing and no document, so the file is read in the
            // background without being opened in the editor. The using block disposes it after the
            // scan.
            using (Teigha.DatabaseServices.Database db = new Teigha.DatabaseServices.Database(false, true))
            {
                // Any exception is swallowed. The method then returns the routes gathered before
                // the failure, or an empty list if the file could not be read.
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
                                    // The xdata reader supplies the other fields, and Length,
                                    // ObjectId and File are then set from the polyline. Example: a
                                    // polyline 12.3 units long gets Length "13".
                                    var route = CableRoutes.XData.CableRoutes.GetXData(_appName, poly);
                                    route.Length = Math.Ceiling(poly.Length).ToString();
                                    route.ObjectId = poly.ObjectId;
                                    route.File = file;

                                    cableRouteItems.Add(route);
                                }
                            }
                        }
                        tr.Commit();
                    }
                } 
                catch (Exception ex)
                {
                }
            }
            return cableRouteItems;
        }

        /// <summary>
        /// Concatenates the routes of each file in the given order and keeps duplicates across
        /// files. An empty path list yields an empty collection. An active document must exist,
        /// because its database is opened first.
        /// </summary>
        public static ObservableCollection<CableRoute> GetCableRoutes(List<string> files)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            ObservableCollection<CableRoute> cableRouteItems = new ObservableCollection<CableRoute>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (var file in files)
                {
                    var routes = GetAllCableRoutes(file);
                    foreach (var route in routes)
                    {
                        cableRouteItems.Add(route);
                    }
                }
                tr.Commit();
            }
             return cableRouteItems;
        }

        /// <summary>
        /// Returns the components under the first Conduit whose Model attribute equals the route's
        /// Model; a null Model matches an empty attribute. The result is empty when nothing matches
        /// or there is no PeriodicComponents element. A missing or malformed file throws from Load.
        /// </summary>
        public static List<PeriodicComponentClass> GetPeriodicComponents(string xmlPath, CableRoute cr)
        {
            List<PeriodicComponentClass> periodicComponents = new List<PeriodicComponentClass>();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlPath);
            XmlNode conduitChildNode = null;
            foreach (XmlElement conduit in xmlDoc.SelectNodes("/Conduits/Conduit"))
            {
                if (conduit.HasAttribute("Model") && conduit.GetAttribute("Model") == (cr.Model ?? ""))
                {
                    conduitChildNode = conduit;
                    break;
                }
            }
            if (conduitChildNode == null) return periodicComponents;

            XmlElement peridicComponents = (XmlElement)conduitChildNode["PeriodicComponents"];
            if (peridicComponents != null)
            {
                foreach (XmlNode periodicComponent in peridicComponents.ChildNodes)
                {
                    // Only PeriodicComponent children are read. Model, Period and Quantity are
                    // matched by exact name, and if one repeats, the last value wins.
                    if (periodicComponent.Name == "PeriodicComponent")
                    {
                        PeriodicComponentClass pcc = new PeriodicComponentClass();
                        foreach (XmlNode pc in periodicComponent.ChildNodes)
                        {
                            if (pc.Name == "Model")
                            {
                                pcc.Model = pc.InnerText;
                            }

                            if (pc.Name == "Period")
                            {
                                pcc.Period = pc.InnerText;
                            }

                            if (pc.Name == "Quantity")
                            {
                                pcc.Quantity = pc.InnerText;
                            }

                        }
                        periodicComponents.Add(pcc);
                    }
                }
            }
            return periodicComponents;
        }

    }

    


}
