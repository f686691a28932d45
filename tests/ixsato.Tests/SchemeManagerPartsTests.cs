using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Scheme_Manager;
using Scheme_Manager.Assignment;
using Scheme_Manager.Assignments;
using Scheme_Manager.Attributes.Classes;
using Scheme_Manager.CableList;
using Scheme_Manager.Floorplans;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ixsato.Tests
{
    public class SchemeManagerPartsTests
    {
        // --- Project parameters -------------------------------------------------------------

        static string ParametersDb(string folder, params (string Sysname, string Parameter, string Value)[] values)
        {
            string cs = "Data Source=" + folder + "\\GalririoParameters.sqlite3";
            SoftDatabase.RunQuery(cs, "CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
            SoftDatabase.RunQuery(cs, "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            foreach (string p in values.Select(v => v.Parameter).Distinct())
                SoftDatabase.RunQuery(cs, $"INSERT INTO Parameters(parameter) VALUES ('{p}')");
            foreach (var v in values)
                SoftDatabase.RunQuery(cs, $"INSERT INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('{v.Sysname}','Acme','X1','{v.Value}',(SELECT id FROM Parameters WHERE parameter='{v.Parameter}'))");
            return cs;
        }

        [Fact]
        public void ProjectParametersAreStoredPerDeviceAndFollowARename()
        {
            string folder = TestHost.TempFolder();
            string cs = ParametersDb(folder, ("CAM1", "Room", "101"), ("CAM1", "Floor", "1"), ("CAM2", "Room", "102"));

            Assert.Equal(new[] { "Room", "Floor" }, SoftDatabase.ReturnList(cs, "SELECT * FROM Parameters", "parameter"));
            Scheme_Manager.Attributes.Static.ProjectAttributesMethods.ChangeProjectAttributeSysname("CAM1", "CAM9", folder);

            List<ProjectAttribute> cam9 = SoftDatabase.ReturnProjectAttributes(cs, "SELECT * FROM Devices WHERE sysname='CAM9'");
            Assert.Equal(new[] { "Room=101", "Floor=1" }, cam9.Select(p => p.ParameterForeign + "=" + p.Value));
            Assert.Equal("", SoftDatabase.ReturnValue(cs, "SELECT ID FROM Devices WHERE sysname='CAM1'"));
        }

        [Fact]
        public void ATableOfDevicesAndParametersIsPlacedWhereTheUserPicks()
        {
            string folder = TestHost.TempFolder();
            ParametersDb(folder, ("CAM1", "Room", "101"), ("CAM2", "Floor", "2"));
            Document doc = TestHost.NewDrawing();
            doc.Editor.Queue(new Point3d(50, 20, 0));

            Scheme_Manager.Attributes.Drawing.Table.DrawTable(new List<string> { "Room", "Floor" }, new List<string> { "CAM1", "CAM2" }, folder);

            Table table = TestHost.All<Table>(doc).Single();
            Assert.Equal(new Point3d(50, 20, 0), table.Position);
            Assert.Equal(new[] { "", "Room", "Floor", "CAM1", "101", "", "CAM2", "", "2" },
                from r in Enumerable.Range(0, 3) from c in Enumerable.Range(0, 3) select table.Cells[r, c].TextString);
        }

        [Fact]
        public void AValueIsDrawnInARectangleThatTheUserDrags()
        {
            Document doc = TestHost.NewDrawing();
            doc.Editor.Queue(new Point3d(0, 0, 0), new Point3d(20, 6, 0));

            new ixsato.Customization.DrawRectangleWithText("101", "ProjectAttributeLayer");

            Polyline frame = TestHost.All<Polyline>(doc).Single();
            MText text = TestHost.All<MText>(doc).Single();
            Assert.Equal(new Point3d(20, 6, 0), frame.GetPoint3dAt(2));
            Assert.Equal(("101", new Point3d(10, 3, 0), "ProjectAttributeLayer"), (text.Contents, text.Location, text.Layer));
        }

        // --- Floor plans ----------------------------------------------------------------------

        [Fact]
        public void RoutesAreReadFromOtherDrawingsWithTheirConduitParts()
        {
            string folder = TestHost.TempFolder();
            string plan = Path.Combine(folder, "plan.dwg");
            // The route as the floor plans window draws it, on a polyline that already has another application's XData.
            Document drawn = TestHost.NewDrawing();
            var route = new Polyline();
            route.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            route.AddVertexAt(1, new Point2d(25.2, 0), 0, 0, 0);
            drawn.Editor.Queue(TestHost.Add(drawn, route, "OtherApp", "X", "Y", "Z"));
            TestHost.New("raldadex.CT", new raldadex.XML.XMLItem { Model = "Tray 100", Width = 10 }, new List<raldadex.XML.AdditionalItem>());
            drawn.Database.SaveAs(plan, DwgVersion.Current);
            string outline = TestHost.All<Polyline>(drawn).Single(p => p.Layer == "AVCADCableRoutes").Handle.ToString();
            string xml = Path.Combine(folder, "conduits.xml");
            File.WriteAllText(xml, "<Conduits><Conduit Model=\"Tray 100\"><PeriodicComponents><PeriodicComponent><Model>Clip</Model><Period>10</Period><Quantity>2</Quantity></PeriodicComponent></PeriodicComponents></Conduit></Conduits>");
            TestHost.NewDrawing();

            CableRoute found = new CableRouteViewModel(new List<string> { plan, Path.Combine(folder, "missing.dwg") }).CableRouteItems.Single();

            Assert.Equal((outline, "Tray 100", "26", plan), (found.UniqueId, found.Model, found.Length, found.File));
            PeriodicComponentClass part = CableRoutesMethods.GetPeriodicComponents(xml, found).Single();
            Assert.Equal(("Clip", "10", "2"), (part.Model, part.Period, part.Quantity));
            Assert.Empty(CableRoutesMethods.GetPeriodicComponents(xml, new CableRoute { Model = "Other" }));
        }

        // --- Equipment assignments ------------------------------------------------------------

        static ObjectId Host(Document doc) =>
            TestHost.Add(doc, new Circle(new Point3d(10, 10, 0), Vector3d.ZAxis, 2), "GALRIRIOEquipmentAssignment", "Cameras", "Dome camera", "2", "Mounts", "Wall mount", "1");

        [Fact]
        public void AssignmentsAreListedLabelledAndDeleted()
        {
            Document doc = TestHost.NewDrawing();
            ObjectId host = Host(doc);
            List<Assignment> assignments = new AssignmentVM().Assignments.ToList();
            Assert.Equal(new[] { "Cameras|Dome camera|2", "Mounts|Wall mount|1" }, assignments.Select(a => a.Family + "|" + a.Description + "|" + a.Quantity));
            Assert.All(assignments, a => Assert.Equal(host, a.ID));

            doc.Editor.Queue(new Point3d(30, 5, 0));
            AssignmentMethods.AddTextToDrawing(assignments[0], "GALRIRIOEquipmentAssignment");
            MText label = TestHost.All<MText>(doc).Single();
            Assert.Equal(("Dome camera", new Point3d(30, 5, 0), "GALRIRIOAssignmentText"), (label.Contents, label.Location, label.Layer));
            Assert.Equal(host.Handle.ToString(), label.GetXDataForApplication("GALRIRIOAssignmentText").AsArray()[1].Value);
            doc.Editor.Queue(new Point3d(30, 10, 0));
            AssignmentMethods.AddTextToDrawing(assignments[1], "GALRIRIOEquipmentAssignment");

            AssignmentMethods.DeleteAssignment(assignments[0], "GALRIRIOEquipmentAssignment");
            Assert.Equal(new[] { "Wall mount" }, new AssignmentVM().Assignments.Select(a => a.Description));
            Assert.Equal(new[] { "Wall mount" }, TestHost.All<MText>(doc).Select(m => m.Contents));
        }

        [Fact]
        public void CancellingTheLabelLeavesNoText()
        {
            Document doc = TestHost.NewDrawing();
            Host(doc);
            doc.Editor.Queue(PromptStatus.Cancel);
            AssignmentMethods.AddModelTextToDrawing(new AssignmentVM().Assignments[1], "GALRIRIOEquipmentAssignment");
            Assert.Empty(TestHost.All<MText>(doc));
        }

        // --- Cable labels and the cable list ------------------------------------------------

        static ObjectId Label(Document doc, string number, string outEnd, string inEnd, double x = 0) =>
            TestHost.Add(doc, new MText { Contents = number, Location = new Point3d(x, 0, 0), TextHeight = 1 }, "BELDAVIOMarkCablesReport", number, outEnd, inEnd);

        [Fact]
        public void TheCableListIsBuiltFromTheLabelsAndMarksSharedPorts()
        {
            Document doc = TestHost.NewDrawing();
            Label(doc, "C2", "SW1|LAN|1|x|Rack A|Acme S8", "CAM1|LAN|1|y|Roof|Acme D1|Cat6|40");
            Label(doc, "C1", "SW1|LAN|1|x|Rack A|Acme S8", "CAM2|LAN|1|y|Hall|Acme D1|Cat6|30");
            Label(doc, "C1", "SW1|LAN|1|x|Rack A|Acme S8", "CAM2|LAN|1|y|Hall|Acme D1|Cat6|30", 20);
            Label(doc, "C3", "|||x||", "|||y|||Cat6|5");
            Label(doc, "C4", "|||x||", "|||y|||Cat6|5");
            TestHost.Add(doc, new MText { Contents = "C1" }, "BELDAVIOMarkCablesType", "Cat7");

            List<CableListItem> cables = CableListModel.SetSourceToCableList().ToList();

            Assert.Equal(new[] { "C1", "C2", "C3", "C4" }, cables.Select(c => c.CableNumber));
            CableListItem c1 = cables[0];
            Assert.Equal(("SW1", "LAN", "1", "Rack A", "Acme S8", "CAM2", "Hall", "Cat7", "30"),
                (c1.SysnameOut, c1.ConnectorOut, c1.PortOut, c1.LocationOut, c1.ModelOut, c1.SysnameIn, c1.LocationIn, c1.CableType, c1.CableLength));
            Assert.Equal(new[] { "Yellow", "Yellow", "White", "White" }, cables.Select(c => c.CableColor));
        }

        [Fact]
        public void TheCableTypeIsPlacedAtEachLabelAndSkippedOnCancel()
        {
            Document doc = TestHost.NewDrawing();
            Label(doc, "C1", "SW1|LAN|1|x|A|M", "CAM1|LAN|1|y|B|M|Cat6|1");
            Label(doc, "C1", "SW1|LAN|1|x|A|M", "CAM1|LAN|1|y|B|M|Cat6|1", 40);
            doc.Editor.Queue(new Point3d(5, -3, 0), PromptStatus.Cancel);

            CableLinesMethods.AddCableTypeToDrawing(new CableListItem { CableNumber = "C1", CableType = "Cat6" }, "GALRIRIOCableTypes");

            MText type = TestHost.All<MText>(doc).Single(m => m.Layer == "GALRIRIOCableTypes");
            Assert.Equal(("Cat6", new Point3d(5, -3, 0)), (type.Contents, type.Location));
            Assert.Equal("C1", type.GetXDataForApplication("GALRIRIOCableTypes").AsArray()[1].Value);
        }

        [Theory]
        [InlineData("Rectangle", 5)]
        [InlineData("Hexagon", 7)]
        public void BoundingBoxesOfOneShapeReplaceTheOthers(string shape, int vertices)
        {
            Document doc = TestHost.NewDrawing();
            Label(doc, "C1", "SW1|LAN|1|x|A|M", "CAM1|LAN|1|y|B|M|Cat6|1");
            CableLinesMethods.SetBoundingBox("Parallelogram", "C1");
            CableLinesMethods.SetBoundingBox(shape, "C1");
            Polyline box = TestHost.All<Polyline>(doc).Single();
            Assert.Equal((vertices, "GALRIRIOLabelsBoundingBox"), (box.NumberOfVertices, box.Layer));
            CableLinesMethods.SetBoundingBox("None", "C1");
            Assert.Empty(TestHost.All<Polyline>(doc));
        }

        // --- Racks and free devices ---------------------------------------------------------

        [Fact]
        public void EveryViewOfARackIsRedrawnWithTheNewSize()
        {
            Document doc = TestHost.NewDrawing();
            TestHost.New("Scheme_Manager.Racks.RackFront", 24.0, "R1", 4.4, 48.3, 60.0, false, "600", new Point3d(0, 100, 0));
            TestHost.New("Scheme_Manager.Racks.RackRear", 24.0, "R1", 4.4, 48.3, 60.0, false, "600", new Point3d(100, 100, 0));
            TestHost.New("BELDAVIO.RackSide", 24.0, "R1", 4.4, 60.0, 60.0, (bool?)true, "23.6", 200.0, 100.0);

            var views = TestHost.All<BlockReference>(doc).Select(b => TestHost.Atts(b.ObjectId)).ToList();
            Assert.Equal(new[] { "FRONT", "REAR", "SIDE" }, views.Select(v => v["RACKVIEW"].TextString));
            Assert.All(views, v => Assert.Equal(("R1", "24"), (v["RACKNAME"].TextString, v["SIZE"].TextString)));
            Assert.Equal(new[] { "600", "600", "23.6\"" }, views.Select(v => v["DEPTH"].TextString));
            Assert.Equal(new[] { "R1_1", "R1_2", "R1_3" }, TestHost.All<BlockReference>(doc).Select(b => b.Name));
        }

        [Fact]
        public void TheCoordinatesExportGivesASideViewTheWidthOfItsOwnRacksFront()
        {
            TestHost.NewDrawing();
            TestHost.New("Scheme_Manager.Racks.RackFront", 24.0, "R1", 4.4, 48.3, 60.0, false, "600", new Point3d(0, 100, 0));
            TestHost.New("BELDAVIO.RackSide", 24.0, "R2", 4.4, 60.0, 60.0, (bool?)false, "600", 100.0, 100.0);
            TestHost.New("BELDAVIO.RackSide", 24.0, "R1", 4.4, 60.0, 60.0, (bool?)false, "600", 200.0, 100.0);

            Assert.Equal(new[] { "R1 Front: Rack, width 483, 24 units, depth 600", "R2 Side: Rack, width 0, 24 units, depth 600", "R1 Side: Rack, width 483, 24 units, depth 600" },
                AvcadItemsMethods.GetAllItems().Select(i => i.Sysname + " " + i.Model + ": " + i.Description));
        }

        [Fact]
        public void AFreeDeviceIsDrawnWhereTheUserPicksWithItsAttributes()
        {
            Document doc = TestHost.NewDrawing();
            doc.Editor.Queue(new Point3d(40, 40, 0));
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                TestHost.New("Scheme_Manager.BELDAVIOLight.DrawFreeLight.BlockItself", 48.26, 4.4, 60.0, "Acme S-8", "SW1", "10.0.0.2", "40 W", "Rack A", tr, doc);
                tr.Commit();
            }
            BlockReference device = TestHost.All<BlockReference>(doc).Single();
            var atts = TestHost.Atts(device.ObjectId);
            Assert.Equal(("AcmeS8_1", new Point3d(40, 40, 0)), (device.Name, device.Position));
            Assert.Equal(new[] { "SW1", "Acme S-8", "10.0.0.2", "40 W", "Rack A" }, new[] { "SYSNAME", "MODEL", "IP", "POWER", "LOCATION" }.Select(t => atts[t].TextString));
        }

        [Fact]
        public void NoFreeDeviceIsDrawnWhenThePickIsCancelled()
        {
            Document doc = TestHost.NewDrawing();
            doc.Editor.Queue(PromptStatus.Cancel);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                TestHost.New("Scheme_Manager.BELDAVIOLight.DrawFreeLight.BlockItself", 10.0, 4.4, 60.0, "M", "SW1", "", "", tr, doc);
                tr.Commit();
            }
            Assert.Empty(TestHost.All<BlockReference>(doc));
        }
    }
}
