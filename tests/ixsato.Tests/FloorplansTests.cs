/*
 * Tests the floor plan features: the conduit catalogue XML, cable route and trace XData, symbol
 * insertion and editing, the equipment table and equipment assignment. xUnit builds a new class
 * instance for each test, so each test gets its own temporary folder, which Dispose deletes with
 * its contents. TestHost.Settings keys point the XML code at files in that folder before it is
 * used. Drawing tests write entities and XData in committed transactions through Write, construct
 * the view model that scans the drawing, and read results back with Open or TestHost.Atts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using raldadex.CAD;
using raldadex.Classes;
using raldadex.XML;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using RouteXData = raldadex.XData.CableRoutes;

namespace ixsato.Tests
{
    /// <summary>Floor plans (conduits, symbols, cable traces, equipment table) and equipment assignment.</summary>
    public class FloorplansTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder for each test instance, holding the catalogue, assignment,
        /// symbol and plan files.
        /// </summary>
        readonly string _folder = TestHost.TempFolder();

        /// <summary>
        /// Recursive, because tests write several files into the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Commits after the action; a transaction disposed without Commit would drop the changes,
        /// and later reads would not see them.
        /// </summary>
        static void Write(Document doc, Action<Transaction> action)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                action(tr);
                tr.Commit();
            }
        }

        /// <summary>
        /// Opens the object for read in its own transaction, so a test can read an entity without
        /// holding a transaction itself.
        /// </summary>
        static T Open<T>(ObjectId id) where T : DBObject
        {
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        // ---- Conduit catalogue ----

        [Fact]
        public void CatalogueIsCreatedAndConduitModelsAreAddedEditedAndRemoved()
        {
            string path = Path.Combine(_folder, "conduits.xml");
            XML.CreateXMLFile(path);
            // XML.AddNodeToXML and RemoveNode take no path, so the file must be set here first.
            TestHost.Settings["PathToXMLRoutes"] = path;

            XML.AddNodeToXML(new XMLItem { Model = "Tray 200x60", Type = "Tray", Width = 200.5, Height = 60, System = "Power" });
            XML.AddNodeToXML(new XMLItem { Model = "Tray 100x50", Type = "Tray", Width = 100, Height = 50, System = "Data" });
            // Editing is a remove followed by an add.
            XML.RemoveNode(new XMLItem { Model = "Tray 100x50" });
            XML.AddNodeToXML(new XMLItem { Model = "Tray 100x50", Type = "Tray", Width = 110, Height = 50, System = "Data" });
            XML.RemoveNode(new XMLItem { Model = "Tray 200x60" });

            XElement root = XDocument.Load(path).Root;
            Assert.Equal("Conduits", root.Name.LocalName);
            XElement conduit = Assert.Single(root.Elements("Conduit"));
            Assert.Equal("Tray 100x50", (string)conduit.Attribute("Model"));
            // The re-added entry keeps its edited width, 110, and the 200x60 entry is gone,
            // leaving a single Conduit element.
            Assert.Equal("110", (string)conduit.Element("Width"));
        }

        static string Catalogue(string folder) 
        {
            string path = Path.Combine(folder, "catalogue.xml");
            // The first conduit has a periodic bracket every 1000 with quantity 2; the second has
            // only a width, with no type or component lists.
            File.WriteAllText(path, "<Conduits><Conduit Model=\"Tray 200x60\"><Type>Tray</Type><Width>200</Width><Height>60</Height>" +
                "<PeriodicComponents><PeriodicComponent><Model>Bracket</Model><Period>1000</Period><Quantity>2</Quantity></PeriodicComponent></PeriodicComponents>" +
                "</Conduit><Conduit Model=\"Tray 100x50\"><Width>100</Width></Conduit></Conduits>");
            return path;
        }

        [Fact]
        public void AdditionalComponentsAreEditedPerConduitModel()
        {
            string path = Catalogue(_folder);
            // The model "Cover: 2m" contains a colon and a space. The entry with an empty model is
            // expected to be dropped, since it is missing from the final list.
            CableRoutesMethods.SetAdditionalComponents(path, "Tray 200x60", new List<AdditionalItem>
            {
                new AdditionalItem { Model = "Cover: 2m", Quantity = 3 }, new AdditionalItem { Model = "Bend", Quantity = 1 },
                new AdditionalItem { Model = "", Quantity = 5 }
            });
            // Saving again replaces the list.
            CableRoutesMethods.SetAdditionalComponents(path, "Tray 200x60",
                CableRoutesMethods.GetAdditionalComponents(path, "Tray 200x60").Where(x => x.Model != "Bend").ToList());

            var items = CableRoutesMethods.GetAdditionalComponents(path, "Tray 200x60");
            Assert.Equal("Cover: 2m 3", string.Join(";", items.Select(x => x.Model + " " + x.Quantity)));
            // A conduit with no component list gives an empty result rather than an error.
            Assert.Empty(CableRoutesMethods.GetAdditionalComponents(path, "Tray 100x50"));
            // The periodic components of the same conduit are untouched.
            Assert.Single(CableRoutesMethods.GetPeriodicComponents(path, new CableRoute { Model = "Tray 200x60" }));
        }

        // ---- Routes ----

        [Fact]
        public void RoutesOfTheDrawingAreListedWithOutlineModelLengthAndParts()
        {
            Document doc = TestHost.NewDrawing();
            // The polyline is 1000.4 long, but the length listed is the "1001" stored in its
            // XData.
            ObjectId route = TestHost.Pline(doc, 0, 0, 1000.4, 0);
            ObjectId outline = TestHost.Pline(doc, 0, -100, 1000, -100, 1000, 100, 0, 100);
            // This polyline carries only OTHER XData, so it must not be listed as a route.
            ObjectId other = TestHost.Pline(doc, 0, 500, 10, 500);
            // The XData as CT writes it.
            Write(doc, tr =>
            {
                // Each application name is registered before XData that names it is attached.
                RouteXData.CheckRegApp("AVCADCableRoutes", tr, doc.Database);
                RouteXData.CheckRegApp("AVCADAdditionalComponents", tr, doc.Database);
                RouteXData.CheckRegApp("OTHER", tr, doc.Database);
                var pl = (Polyline)tr.GetObject(route, OpenMode.ForWrite);
                // The OTHER XData is set first, so the route's own XData must be read beside
                // another application's entries on the same entity.
                pl.XData = new ResultBuffer(new TypedValue(1001, "OTHER"), new TypedValue(1000, "x"));
                // The route stores the outline's handle as its unique id, together with its model
                // and length.
                RouteXData.SetXData("AVCADCableRoutes", outline.Handle.ToString(), "Tray 200x60", "1001", pl);
                RouteXData.SetXDataList("AVCADAdditionalComponents",
                    new List<AdditionalItem> { new AdditionalItem { Model = "Bend", Quantity = 2 } }, (Entity)tr.GetObject(outline, OpenMode.ForWrite));
                ((Entity)tr.GetObject(other, OpenMode.ForWrite)).XData = new ResultBuffer(new TypedValue(1001, "OTHER"), new TypedValue(1000, "y"));
            });

            // Only the polyline with route XData is listed, and its unique id leads to the outline
            // that holds the additional components.
            CableRoute cr = Assert.Single(new CableRouteViewModel().CableRouteItems);
            Assert.Equal(route, cr.ObjectId);
            Assert.Equal(outline.Handle.ToString(), cr.UniqueId);
            Assert.Equal("Tray 200x60", cr.Model);
            Assert.Equal("1001", cr.Length);
            var parts = RouteXData.GetXDataList("AVCADAdditionalComponents", Open<Polyline>(outline));
            Assert.Equal("Bend 2", string.Join(";", parts.Select(p => p.Model + " " + p.Quantity)));
        }

        // ---- Cable traces ----

        [Fact]
        public void CableTracesAreCreatedOnPickedPolylinesAndListedByTitle()
        {
            Document doc = TestHost.NewDrawing();
            // A trace on this 10.2 long polyline is listed with length 11, so the length is raised
            // to the next whole number.
            ObjectId first = TestHost.Pline(doc, 0, 0, 10.2, 0);
            // This polyline runs from (0, 50) to (0, 70), so its length is 20.
            ObjectId second = TestHost.Pline(doc, 0, 50, 0, 70);
            // A route polyline: its own XData comes first and must not be read as the trace's.
            Write(doc, tr =>
            {
                RouteXData.CheckRegApp("AVCADCableRoutes", tr, doc.Database);
                RouteXData.SetXData("AVCADCableRoutes", "1F", "Tray 200x60", "20", (Entity)tr.GetObject(second, OpenMode.ForWrite));
            });

            // Each AddCableRoute asks for a polyline, so one pick is queued per call. The cancel
            // makes "C trace" add nothing.
            doc.Editor.Queue(second);
            new raldadex.AddCableRoute("B trace");
            doc.Editor.Queue(first);
            new raldadex.AddCableRoute("A trace");
            doc.Editor.Queue(PromptStatus.Cancel);
            new raldadex.AddCableRoute("C trace");

            var traces = new CableTraceViewModel().CableTraceItems;
            // Traces are listed by title, so "A trace" comes before "B trace" even though B was
            // created first.
            Assert.Equal("A trace 11 " + first.Handle + "|B trace 20 " + second.Handle,
                string.Join("|", traces.Select(t => t.Model + " " + t.Length + " " + t.UniqueId)));
            Assert.Equal(first, traces[0].ObjectId);
            // Adding a trace must leave the route XData already on the polyline intact.
            Assert.Equal("Tray 200x60", RouteXData.GetXData("AVCADCableRoutes", Open<Polyline>(second)).Model);
        }

        // ---- Symbols ----

        /// <summary>A drawing file holding the block "CAM" (a circle of radius 10 around its origin).</summary>
        string SymbolFile()
        {
            // The database is built with default objects and without a document, so the file can
            // be saved without opening a drawing window.
            var source = new Database(true, true);
            using (Transaction tr = source.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(source.BlockTableId, OpenMode.ForWrite);
                var btr = new BlockTableRecord { Name = "CAM" };
                bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);
                var circle = new Circle(Point3d.Origin, Vector3d.ZAxis, 10);
                btr.AppendEntity(circle);
                tr.AddNewlyCreatedDBObject(circle, true);
                tr.Commit();
            }
            // Saved in the test's temporary folder, so Dispose removes it.
            string path = Path.Combine(_folder, "cam.dwg");
            source.SaveAs(path, DwgVersion.Current);
            return path;
        }

        [Fact]
        public void SymbolsAreInsertedFromADrawingFileAndListed()
        {
            Document doc = TestHost.NewDrawing();
            Database db = doc.Database;
            string file = SymbolFile();

            // The first two insertions ask for a point; the third is given its point directly and
            // asks for none.
            doc.Editor.Queue(new Point3d(100, 100, 0));
            // SetBlock returns the status of the point prompt, so OK here and Cancel for the
            // cancelled call below.
            Assert.Equal(PromptStatus.OK, ImportBlocks.SetBlock(doc, db, doc.Editor, file, "cam", "1:2", "Acme C1", "CAM-1", "CAM", "", ""));
            doc.Editor.Queue(PromptStatus.Cancel);
            Assert.Equal(PromptStatus.Cancel, ImportBlocks.SetBlock(doc, db, doc.Editor, file, "cam", "1:2", "Acme C1", "CAM-2", "CAM", "", ""));
            ImportBlocks.SetBlock(doc, db, doc.Editor, file, "cam", new Point3d(300, 0, 0), "1:1", "Acme C2", "CAM-3", "CAM", "Ceiling", "Hall");

            var symbols = new SymbolViewModel().SymbolItems;
            // The cancelled insertion still copied its definition, as _0002.
            Assert.Equal("GALRIRIOSymbols_cam_0001 CAM-1 Acme C1 1:2 | GALRIRIOSymbols_cam_0003 CAM-3 Acme C2 1:1 Ceiling Hall",
                string.Join(" | ", symbols.Select(s => $"{s.DWGName} {s.Sysname} {s.Model} {s.Scale} {s.Note} {s.Location}".Trim())));
            var first = Open<BlockReference>(symbols[0].ObjectId);
            Assert.Equal(new Point3d(100, 100, 0), first.Position);
            // The scale text "1:2" gives a factor of 1 / 2 = 0.5.
            Assert.Equal(0.5, first.ScaleFactors.X, 6);
            // NOTE is hidden while SYSNAME is shown on the inserted symbol.
            Assert.True(TestHost.Atts(symbols[0].ObjectId)["NOTE"].Invisible);
            Assert.False(TestHost.Atts(symbols[0].ObjectId)["SYSNAME"].Invisible);
        }

        [Fact]
        public void TheDwgTabListsTheSymbolsOfOtherDrawingsAgainstLibraryAndDrawing()
        {
            using (var lib = new LibraryFolder())
            {
                // The library knows X1 and X2 but not Z9, which yields the "Not In Database" state
                // below.
                lib.AddDatabase("Acme.xml", LibraryFolder.FullTable, "INSERT INTO Full_Table (Manufacturer, Model) VALUES ('Acme', 'X1'), ('Acme', 'X2')");
                Document plan = TestHost.NewDrawing();
                string file = SymbolFile();
                foreach (var (sysname, model) in new[] { ("CAM-1", "Acme X1"), ("CAM-2", "Acme X1"), ("CAM-3", "Acme Z9"), ("CAM-4", "Acme X2") })
                    ImportBlocks.SetBlock(plan, plan.Database, plan.Editor, file, "cam", Point3d.Origin, "1:1", model, sysname, "CAM", "", "Hall");
                string path = Path.Combine(_folder, "plan.dwg"), missing = Path.Combine(_folder, "missing.dwg");
                plan.Database.SaveAs(path, DwgVersion.Current);

                Document doc = TestHost.NewDrawing();
                // CAM-1 is placed with the same model as the plan, CAM-2 with another, and CAM-4
                // is not placed at all, which gives the states "OK", "Different Model" and empty.
                TestHost.PlaceDevice(doc, "CAM-1", Point3d.Origin, "X1");
                TestHost.PlaceDevice(doc, "CAM-2", new Point3d(100, 0, 0), "X2");
                List<BELDAVIO.BELDAVIO.Floorplans.Symbol> symbols = null;
                // The missing file is listed with the real one; it is reported in the output and
                // gives no symbols.
                string output = TestHost.Output(() => symbols = BELDAVIO.BELDAVIO.Floorplans.Floorplans.GetAllFpSymbols(new List<string> { path, missing }).ToList());

                Assert.Equal("CAM-1 Acme X1 Hall OK|CAM-2 Acme X1 Hall Different Model|CAM-3 Acme Z9 Hall Not In Database|CAM-4 Acme X2 Hall ",
                    string.Join("|", symbols.Select(s => $"{s.Sysname} {s.Model} {s.Location} {s.State}")));
                Assert.Contains($"File {missing} was not found", output);
            }
        }

        [Theory]
        [InlineData("1:50", 0.02, "1:50")]
        [InlineData("abc", 1, "1:1")]
        public void TheScaleTextGivesTheSymbolsScale(string scale, double factor, string attribute)
        {
            Document doc = TestHost.NewDrawing();
            ImportBlocks.SetBlock(doc, doc.Database, doc.Editor, SymbolFile(), "cam", Point3d.Origin, scale, "", "", "CAM", "", "");
            Symbol symbol = new SymbolViewModel().SymbolItems.Single();
            Assert.Equal(factor, Open<BlockReference>(symbol.ObjectId).ScaleFactors.X, 6);
            Assert.Equal(attribute, symbol.Scale);
        }

        [Fact]
        public void ASymbolsModelTextScaleAndAttributesAreChanged()
        {
            Document doc = TestHost.NewDrawing();
            ImportBlocks.SetBlock(doc, doc.Database, doc.Editor, SymbolFile(), "cam", new Point3d(50, 50, 0), "1:1", "Acme C1", "CAM-1", "CAM", "", "");
            Symbol symbol = new SymbolViewModel().SymbolItems.Single();

            SymbolsMethods.SetAttributeFromBlock(doc, doc.Database, symbol.ObjectId, "FULL MODEL", "Acme C9");
            SymbolsMethods.SetAttributeFromBlock(doc, doc.Database, symbol.ObjectId, "LOCATION", "Roof");
            // Reinserting the listed symbol at "1:4" sets its factor to 1 / 4 = 0.25 while keeping
            // its attributes.
            ImportBlocks.SetBlock(doc, doc.Database, doc.Editor, Point3d.Origin, "1:4", symbol);
            // The rotation is given in degrees: 90 is read back as π/2 radians.
            SymbolsMethods.ChangeAttributeHeight(symbol.ObjectId, 3, 90, 0.8);

            // The list is built again so that it reflects the edited attributes.
            symbol = new SymbolViewModel().SymbolItems.Single();
            Assert.Equal("Acme C9 Roof CAM-1", $"{symbol.Model} {symbol.Location} {symbol.Sysname}");
            Assert.Equal(0.25, Open<BlockReference>(symbol.ObjectId).ScaleFactors.X, 6);
            AttributeReference sysname = TestHost.Atts(symbol.ObjectId)["SYSNAME"];
            Assert.Equal(3, sysname.Height);
            Assert.Equal(Math.PI / 2, sysname.Rotation, 6);
            Assert.Equal(0.8, sysname.WidthFactor);
        }

        [Fact]
        public void NotesAreAddedAndAttributesMoved()
        {
            Document doc = TestHost.NewDrawing();
            ImportBlocks.SetBlock(doc, doc.Database, doc.Editor, SymbolFile(), "cam", Point3d.Origin, "1:1", "Acme C1", "CAM-1", "CAM", "", "");
            Symbol symbol = new SymbolViewModel().SymbolItems.Single();
            AttributeReference sysname = TestHost.Atts(symbol.ObjectId)["SYSNAME"];
            Point3d before = sysname.Position;

            // Each note asks for its position, and the cancelled second note must add no MText.
            doc.Editor.Queue(new Point3d(40, 40, 0));
            SymbolsMethods.AddNoteToDrawing("Check the ceiling");
            doc.Editor.Queue(PromptStatus.Cancel);
            SymbolsMethods.AddNoteToDrawing("Not placed");
            // The attribute is picked and the point (5, 7) is taken as its displacement. The
            // cancel ends the command.
            doc.Editor.Queue(sysname.ObjectId, new Point3d(5, 7, 0), PromptStatus.Cancel);
            MoveAttributes.MoveAttribute();

            MText note = TestHost.All<MText>(doc).Single();
            Assert.Equal("Check the ceiling", note.Contents);
            Assert.Equal(new Point3d(40, 40, 0), note.Location);
            // The attribute moves by (5, 7) from where it was.
            Assert.Equal(before + new Vector3d(5, 7, 0), TestHost.Atts(symbol.ObjectId)["SYSNAME"].Position);
        }

        // ---- Equipment table ----

        [Fact]
        public void TheTableListsTheDrawingsEquipmentAndItsHeight()
        {
            Document doc = TestHost.NewDrawing();
            // The circle of radius 5 at y = 200 reaches y = 205, the height the table reports
            // below.
            Write(doc, tr => TestHost.Insert(tr, doc.Database, "DEV", new Point3d(0, 200, 0), new Entity[] { new Circle(Point3d.Origin, Vector3d.ZAxis, 5) },
                ("SYSNAME", "SW-1"), ("MODEL", "Acme Switch 24"), ("POWER", "40 W"), ("LOCATION", "Rack A")));
            // A polyline with no attributes must not appear in the table.
            TestHost.Pline(doc, 0, 0, 100, 0);

            var table = new raldadex.GUI.BrivoTo();
            var item = Assert.Single(table.GalririoItems);
            // The device is listed with its attribute values and a quantity of 1.
            Assert.Equal("Device SW-1 Acme Switch 24 Rack A 40 W 1", $"{item.Type} {item.Sysname} {item.Model} {item.Location} {item.Power} {item.Quantity}");
            Assert.Equal(205, table.getHeight(), 6);
        }

        // ---- Equipment assignment ----

        [Fact]
        public void CatalogueEntriesAreAddedFilteredAndRemoved()
        {
            string path = Path.Combine(_folder, "Assignments.xml");
            TestHost.Settings["AssignmentFile"] = path;
            // Before any entry has been written, the list is empty.
            Assert.Empty(new equipment_assignment.EquipmentAssignmentViewModel().EquipAssigns);
            equipment_assignment.XML.WriteToXML(path, new equipment_assignment.EquipmentAssignmentClass { Family = "Cameras", Description = "Dome camera", Quantity = "2" });
            equipment_assignment.XML.WriteToXML(path, new equipment_assignment.EquipmentAssignmentClass { Family = "Cameras", Description = "Bullet camera", Quantity = "1" });
            equipment_assignment.XML.WriteToXML(path, new equipment_assignment.EquipmentAssignmentClass { Family = "Speakers", Description = "Ceiling speaker", Quantity = "4" });
            // Removal matches the family, description and quantity given, so only the bullet
            // camera goes.
            equipment_assignment.XML.RemoveFromXML(path, new equipment_assignment.EquipmentAssignmentClass { Family = "Cameras", Description = "Bullet camera", Quantity = "1" });

            var vm = new equipment_assignment.EquipmentAssignmentViewModel();
            Assert.Equal("Dome camera|Ceiling speaker", string.Join("|", vm.EquipAssigns.Select(x => x.Description)));
        }

        [Theory]
        [InlineData("Cameras", "", "Dome camera|Bullet camera")]
        public void TheEquipmentListIsFilteredByFamilyAndDescription(string family, string search, string expected)
        {
            string path = Path.Combine(_folder, "Assignments.xml");
            TestHost.Settings["AssignmentFile"] = path;
            // Every entry is written with quantity "1"; only family and description differ.
            foreach (var (f, d) in new[] { ("Cameras", "Dome camera"), ("Cameras", "Bullet camera"), ("Speakers", "Ceiling speaker") })
                equipment_assignment.XML.WriteToXML(path, new equipment_assignment.EquipmentAssignmentClass { Family = f, Description = d, Quantity = "1" });
            var vm = new equipment_assignment.EquipmentAssignmentViewModel();
            // Filtering by family with an empty search keeps both cameras in the order they were
            // written.
            vm.UpdateWithFilter(family, search);
            Assert.Equal(expected, string.Join("|", vm.EquipAssigns.Select(x => x.Description)));
        }

        [Fact]
        public void AssignmentsAreAddedToAnEntitysXDataBesideOtherApplications()
        {
            Document doc = TestHost.NewDrawing();
            ObjectId route = TestHost.Pline(doc, 0, 0, 10, 0);
            Write(doc, tr =>
            {
                RouteXData.CheckRegApp("AVCADCableRoutes", tr, doc.Database);
                // The route XData is set first, so the assignment XData must be added beside it
                // and not replace it.
                RouteXData.SetXData("AVCADCableRoutes", "1F", "Tray 200x60", "10", (Entity)tr.GetObject(route, OpenMode.ForWrite));
            });
            var xdata = new equipment_assignment.XData();
            // The second call adds to the first list: both assignments are stored under the same
            // application name.
            xdata.SetXData("GALRIRIOEquipmentAssignment", new List<equipment_assignment.EquipmentAssignmentClass>
                { new equipment_assignment.EquipmentAssignmentClass { Family = "Cameras", Description = "Dome camera", Quantity = "2" } }, route);
            xdata.SetXData("GALRIRIOEquipmentAssignment", new List<equipment_assignment.EquipmentAssignmentClass>
                { new equipment_assignment.EquipmentAssignmentClass { Family = "Cables", Description = "Acme Cat6 cable", Quantity = "1" } }, route);

            var pl = Open<Polyline>(route);
            Assert.Equal("GALRIRIOEquipmentAssignment,Cameras,Dome camera,2,Cables,Acme Cat6 cable,1",
                string.Join(",", pl.GetXDataForApplication("GALRIRIOEquipmentAssignment").AsArray().Select(v => v.Value)));
            // The other application's XData survives both assignment writes.
            Assert.Equal("Tray 200x60", RouteXData.GetXData("AVCADCableRoutes", pl).Model);
        }

        [Fact]
        public void APanelsRowInTheTableNamesThePanelAlone()
        {
            Document doc = TestHost.NewDrawing();
            // The block carries a PATCHNAME and a text "24", and the table must list only the name
            // as the item's Sysname.
            Write(doc, tr => TestHost.Insert(tr, doc.Database, "PP", Point3d.Origin, new Entity[] { new MText { Contents = "24", TextHeight = 1.5 } },
                ("PATCHNAME", "PP-1"), ("TYPE", "RJ45"), ("PATCHHEIGHT", "1")));

            var item = Assert.Single(new raldadex.GUI.BrivoTo().GalririoItems);
            Assert.Equal("Patch Panel PP-1", $"{item.Type} {item.Sysname}");
        }
    }
}
