/*
 * Reads the active drawing's polylines that carry XData under either of two application names and
 * turns them into CableRoute or CableTrace rows, with each length recomputed from the geometry.
 * The two view models hold those rows for binding and replace the whole collection on each update.
 * It also handles a conduit catalogue XML: GetAdditionalComponents loads a conduit's component
 * list, and SetAdditionalComponents replaces that list and saves the file. Each drawing read opens
 * and ends its own transaction, and each catalogue call loads the file afresh, so nothing is
 * cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Bricscad.ApplicationServices;
using raldadex.XML;
using Teigha.DatabaseServices;

namespace raldadex.Classes
{
    /// <summary>
    /// A route polyline of the active drawing with its XData: UniqueId is the hex handle of its
    /// outline, Length the route length rounded up, as text.
    /// </summary>
    public class CableRoute : Scheme_Manager.Floorplans.CableRoute { }

    /// <summary>
    /// A polyline of the active drawing that carries a trace title (Model) in its XData.
    /// </summary>
    public class CableTrace : Scheme_Manager.Floorplans.CableTrace { }

    /// <summary>
    /// Holds the route rows for a bound list. It reads the drawing once when built and again on
    /// each CableRouteUpdate.
    /// </summary>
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
            // Setting a new collection raises PropertyChanged, so bindings switch to it. A reload
            // always goes through here, since GetCableRoutes returns a new instance each time.
            set
            {
                cableRouteItems = value;
                OnPropertyChanged("CableRouteItems");
            }
        }

        public CableRouteViewModel()
        {
            CableRouteItems = CableRoutesMethods.GetCableRoutes();
        }

        /// <summary>
        /// This replaces the collection rather than editing it, so anything still holding the
        /// previous collection keeps the old rows.
        /// </summary>
        public void CableRouteUpdate()
        {
            CableRouteItems = CableRoutesMethods.GetCableRoutes();
        }
    }

    /// <summary>
    /// Follows the same pattern as CableRouteViewModel, but for traces, which come back sorted by
    /// title.
    /// </summary>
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

        public CableTraceViewModel()
        {
            CableTraceItems = CableRoutesMethods.GetCableTraces();
        }

        public void CableTraceUpdate()
        {
            CableTraceItems = CableRoutesMethods.GetCableTraces();
        }
    }

    public static class CableRoutesMethods
    {
        /// <summary>
        /// The application names that CT and AddCableRoute write.
        /// </summary>
        static string _appName = "AVCADCableRoutes";
        /// <summary>
        /// AddCableRoute registers and writes under this public name, and GetCableTraces reads with
        /// it, so both sides depend on the same text.
        /// </summary>
        public static string TracesAppName = "GALRIRIORoutesTitle";

        /// <summary>
        /// The model-space polylines of the active drawing that carry the given application's XData.
        /// </summary>
        private static List<Polyline> GetPolylines(Transaction tr, string appName)
        {
            // The database comes from the active document, so tr must be a transaction of that
            // database; both callers start it from the same document.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
            List<Polyline> polylines = new List<Polyline>();
            foreach (ObjectId objId in modelSpace)
            {
                // Only AcDbPolyline entities are opened. Other kinds, including old-style 2D and
                // 3D polylines, are skipped without being read.
                if (objId.ObjectClass.Name == "AcDbPolyline")
                {
                    var poly = (Polyline)tr.GetObject(objId, OpenMode.ForRead);
                    // An entity with no XData for appName gives null here and is left out. The
                    // returned polylines are usable only while tr is open.
                    if (poly.GetXDataForApplication(appName) != null) polylines.Add(poly);
                }
            }
            return polylines;
        }

        public static ObservableCollection<CableRoute> GetCableRoutes()
        {
            ObservableCollection<CableRoute> cableRouteItems = new ObservableCollection<CableRoute>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return cableRouteItems;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (Polyline poly in GetPolylines(tr, _appName))
                {
                    var route = XData.CableRoutes.GetXData(_appName, poly);
                    // The length shown comes from the current geometry, rounded up: 12.3 gives
                    // "13", and 12.0 stays "12".
                    route.Length = Math.Ceiling(poly.Length).ToString();
                    route.ObjectId = poly.ObjectId;
                    cableRouteItems.Add(route);
                }
                tr.Commit();
            }
            return cableRouteItems;
        }

        /// <summary>
        /// The traces of the active drawing, sorted by title.
        /// </summary>
        public static ObservableCollection<CableTrace> GetCableTraces()
        {
            List<CableTrace> cableTraceItems = new List<CableTrace>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return new ObservableCollection<CableTrace>();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (Polyline poly in GetPolylines(tr, TracesAppName))
                {
                    var trace = XData.CableTraces.GetXData(TracesAppName, poly);
                    trace.Length = Math.Ceiling(poly.Length).ToString();
                    trace.ObjectId = poly.ObjectId;
                    cableTraceItems.Add(trace);
                }
                tr.Commit();
            }
            // OrderBy is stable, so traces with equal titles keep their model-space order.
            return new ObservableCollection<CableTrace>(cableTraceItems.OrderBy(x => x.Model));
        }

        /// <summary>
        /// The first Conduit of the catalogue whose Model attribute equals model, or null.
        /// </summary>
        private static XmlElement FindConduit(XmlDocument xmlDoc, string model)
        {
            foreach (XmlElement conduit in xmlDoc.SelectNodes("/Conduits/Conduit"))
            {
                // GetAttribute gives "" for a missing attribute, so a null model matches the first
                // Conduit that has no Model attribute.
                if (conduit.GetAttribute("Model") == (model ?? "")) return conduit;
            }
            return null;
        }

        public static List<Scheme_Manager.Floorplans.PeriodicComponentClass> GetPeriodicComponents(string xmlPath, CableRoute cr) =>
            Scheme_Manager.Floorplans.CableRoutesMethods.GetPeriodicComponents(xmlPath, cr);

        /// <summary>
        /// The conduit's AdditionalComponent entries (Model, Quantity), empty when it has none.
        /// </summary>
        public static List<AdditionalItem> GetAdditionalComponents(string xmlPath, string model)
        {
            List<AdditionalItem> items = new List<AdditionalItem>();
            XmlDocument xmlDoc = new XmlDocument();
            // The catalogue is loaded again on each call. A missing or malformed file makes Load
            // throw, and the exception goes to the caller.
            xmlDoc.Load(xmlPath);
            // An unknown model, or a conduit without AdditionalComponents, ends in an empty list.
            XmlElement components = FindConduit(xmlDoc, model)?["AdditionalComponents"];
            if (components == null) return items;
            // GetElementsByTagName searches all descendants, not only direct children.
            foreach (XmlElement component in components.GetElementsByTagName("AdditionalComponent"))
            {
                // TryParse leaves quantity at 0 when Quantity is missing or is not an integer; for
                // example, "two" gives 0.
                int.TryParse(component["Quantity"]?.InnerText, out int quantity);
                items.Add(new AdditionalItem { Model = component["Model"]?.InnerText, Quantity = quantity });
            }
            return items;
        }

        /// <summary>
        /// Replaces the conduit's AdditionalComponents with the given list and saves the catalogue.
        /// </summary>
        public static void SetAdditionalComponents(string xmlPath, string model, List<AdditionalItem> items)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlPath);
            // The model is expected to name a Conduit that exists in the catalogue, since its
            // children are read next.
            XmlElement conduit = FindConduit(xmlDoc, model);
            XmlElement components = conduit["AdditionalComponents"];
            // A conduit without the container gets an empty one appended, so the rest of the
            // method always has a container to write into.
            if (components == null) components = (XmlElement)conduit.AppendChild(xmlDoc.CreateElement("AdditionalComponents"));
            // RemoveAll clears the old entries and any attributes of the container. The saved list
            // is therefore exactly the one passed in, minus blank rows.
            components.RemoveAll();
            // Rows with a null or empty Model are dropped, so a blank row added in the grid is not
            // saved.
            foreach (AdditionalItem item in items.Where(x => !string.IsNullOrEmpty(x.Model)))
            {
                XmlElement component = xmlDoc.CreateElement("AdditionalComponent");
                component.AppendChild(xmlDoc.CreateElement("Model")).InnerText = item.Model;
                component.AppendChild(xmlDoc.CreateElement("Quantity")).InnerText = item.Quantity.ToString();
                components.AppendChild(component);
            }
            xmlDoc.Save(xmlPath);
        }
    }
}
