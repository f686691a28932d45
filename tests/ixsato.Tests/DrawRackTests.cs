/*
 * Tests the DrawRack drawing classes by building each one with input queued on the editor of a new
 * drawing, then reading back the block references, attributes and block definitions it leaves.
 * Rack views are drawn first, and devices are then placed into them by unit and view. A schematic
 * symbol at (500, 500) shows the location text written back to it. Chassis tests follow the same
 * pattern for rows and slots, and the last test reads device sizes from a manufacturer library
 * built by LibraryFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using DrawRack;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ixsato.Tests
{
    /// <summary>
    /// Racks and chassis: the classes that the Draw Rack palette, FILLRACK and DRAWFREE start.
    /// </summary>
    public class DrawRackTests
    {
        /// <summary>
        /// An empty list, passed wherever a constructor takes option lists that a test does not
        /// need.
        /// </summary>
        static readonly List<string> None = new List<string>();

        // The drawing classes are internal: they are made the way their callers make them.
        static void New(string type, params object[] args) => TestHost.New("DrawRack." + type, args);

        /// <summary>
        /// Every block reference in the drawing; the tests pick from it with Single or Where, so
        /// extra references make those lookups fail.
        /// </summary>
        static List<BlockReference> Refs(Document doc) => TestHost.All<BlockReference>(doc);

        /// <summary>
        /// The attributes of one reference, keyed by tag, so a missing tag throws
        /// KeyNotFoundException in the assertions.
        /// </summary>
        static Dictionary<string, AttributeReference> Atts(BlockReference br) => TestHost.Atts(br.ObjectId);

        /// <summary>
        /// Compares to 5 decimal places, because positions such as 213.333333 come from divisions
        /// and are not exact.
        /// </summary>
        static void AssertAt(double x, double y, Point3d actual)
        {
            Assert.Equal(x, actual.X, 5);
            Assert.Equal(y, actual.Y, 5);
        }

        /// <summary>
        /// Single throws unless exactly one reference matches. The marker tag separates a device or
        /// card from the schematic symbol that carries the same SYSNAME but no RACK or FRAME
        /// attribute.
        /// </summary>
        static BlockReference Named(Document doc, string tag, string value, string marker = "RACK") =>
            Refs(doc).Single(r => Atts(r).TryGetValue(tag, out var a) && a.TextString == value && Atts(r).ContainsKey(marker));

        // A rack of 42 units, 800 mm deep, drawn in the view at the point the user picks.
        static void DrawRackView(Document doc, string view, Point3d at)
        {
            // The point is queued before construction because the rack class asks for its
            // insertion point while it is being built.
            doc.Editor.Queue(at);
            // The side view is passed a width of 80 (the depth) instead of the 48.3 face width.
            // The null-able false means the depth "800" is in millimetres.
            New("Rack" + view, 42.0, "R1", 4.4, view == "Side" ? 80.0 : 48.3, 80.0, (bool?)false, "800");
        }

        /// <summary>
        /// Finds the symbol by the insertion point DrawSymbol uses, so no other reference may sit
        /// at (500, 500).
        /// </summary>
        static BlockReference Symbol(Document doc) => Refs(doc).Single(r => r.Position == new Point3d(500, 500, 0));

        // A device symbol of the schematic, as the library draws it: name, model and location.
        static void DrawSymbol(Document doc, string sysname)
        {
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The block has no geometry; only the attributes added below matter to the tests.
                BlockReference br = TestHost.Insert(tr, doc.Database, sysname + "_symbol", new Point3d(500, 500, 0), new Entity[0]);
                var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForWrite);
                new AttributeAdd(new AttributeDefinition(), 2.5, "SYSNAME", sysname, "0", new Point3d(0, 0, 0), false, btr, tr, br);
                new AttributeAdd(new AttributeDefinition(), 2, "MODEL", "Acme DSP 400", "0", new Point3d(0, -3, 0), true, btr, tr, br);
                // LOCATION starts empty, so a test can see that filling a rack or chassis writes
                // the location into it.
                new AttributeAdd(new AttributeDefinition(), 2, "LOCATION", "", "0", new Point3d(0, -6, 0), true, btr, tr, br);
                tr.Commit();
            }
        }

        /// <summary>
        /// Inch depths carry a trailing quote: "30\"" is passed as 30 with the inch flag set, and
        /// FindRacks reports 30 × 25.4 = 762 mm, while "800" stays 800 mm.
        /// </summary>
        [Theory]
        [InlineData("Front", "FRONT", "30\"", 762)]
        [InlineData("Side", "SIDE", "30\"", 762)]
        [InlineData("Rear", "REAR", "800", 800)]
        public void ARackViewIsDrawnWhereTheUserPlacesIt(string type, string view, string depth, double depthMm)
        {
            var doc = TestHost.NewDrawing();
            doc.Editor.Queue(new Point3d(10, 200, 0));
            // The flag is true only for a depth ending in a quote, and TrimEnd strips the quote so
            // only the number is passed.
            New("Rack" + type, 42.0, "R1", 4.4, 48.3, 76.0, (bool?)depth.EndsWith("\""), depth.TrimEnd('"'));

            BlockReference rack = Refs(doc).Single();
            Assert.Equal(new Point3d(10, 200, 0), rack.Position);
            var atts = Atts(rack);
            Assert.Equal("R1", atts["RACKNAME"].TextString);
            Assert.Equal(view, atts["RACKVIEW"].TextString);
            Assert.Equal("42", atts["SIZE"].TextString);
            Assert.Equal(depth, atts["DEPTH"].TextString);
            var entities = TestHost.Definition(rack);
            Assert.Contains(entities.OfType<MText>(), m => m.Contents == view + " VIEW");
            // The definition holds one constant "Units" attribute per unit, 42 in all.
            Assert.Equal(42, entities.OfType<AttributeDefinition>().Count(a => a.Tag == "Units" && a.Constant));
            // The lowest line lies 42 units × 4.4 = 184.8 below the insertion point, so the rack
            // hangs downward from the picked point.
            Assert.Equal(-184.8, entities.OfType<Line>().Min(l => l.StartPoint.Y), 6);

            // Filling the rack finds it by these attributes.
            var found = ixsato.CommonMethods.CommonMethods.FindRacks().Single();
            // FindRacks must report the same view, size, depth and object as the attributes
            // written above, or filling could not locate this rack.
            Assert.Equal((view, 42, depthMm, rack.ObjectId), (found.View, found.Size, found.Depth, found.Obj));
        }

        [Fact]
        public void ARackNameWithUnderscoresKeepsThemInItsNextBlock()
        {
            var doc = TestHost.NewDrawing();
            // Two points are queued, one for each rack drawn below.
            doc.Editor.Queue(Point3d.Origin, new Point3d(100, 0, 0));
            New("RackFront", 10.0, "Main_Room", 4.4, 48.3, 60.0, (bool?)false, "600");
            New("RackFront", 10.0, "Main_Room", 4.4, 48.3, 60.0, (bool?)false, "600");

            // Each rack drawn under one name gets the next numbered block: "Main_Room_1", then
            // "Main_Room_2", with the name's own underscore left as it is.
            Assert.Equal(new[] { "Main_Room_1", "Main_Room_2" }, Refs(doc).Select(r => r.Name));
        }

        [Fact]
        public void FillingARackDrawsTheDeviceAtItsUnitAndGivesItsSymbolTheLocation()
        {
            var doc = TestHost.NewDrawing();
            DrawRackView(doc, "Front", Point3d.Origin);
            DrawRackView(doc, "Side", new Point3d(100, 0, 0));
            DrawSymbol(doc, "DSP1");
            // A block beside the racks whose SIZE is not a number of units does not hide them.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // SIZE "1U" is not a whole number of units, so FindRacks must skip this block
                // without failing.
                TestHost.Insert(tr, doc.Database, "Shelf", new Point3d(300, 0, 0), new Entity[0], ("SIZE", "1U"));
                tr.Commit();
            }

            // As FRack draws a second device, two units above the first, for the views Front and Side, from unit 10.
            var options = new List<string> { "Dante card" };
            // One device per view. The first call draws into the FRONT view with SIDE as its other
            // view, and the second call swaps the two. The 2.0 and 10 place the device at unit 12.
            New("BlockItself", 4.4, 48.3, 30.0, "Acme DSP 400", "DSP1", "10.0.0.5", "50 W", "FRONT", "R1", "", 2.0, 10, "SIDE", "Device", false, options, None);
            New("BlockItself", 4.4, 48.3, 30.0, "Acme DSP 400", "DSP1", "10.0.0.5", "50 W", "SIDE", "R1", "", 2.0, 10, "FRONT", "Device", false, options, None);

            // Devices are told apart from the racks and the symbol by their RACK attribute.
            var devices = Refs(doc).Where(r => Atts(r).ContainsKey("RACK")).ToList();
            Assert.Equal(2, devices.Count);
            // Unit 12 of 42 starts 31 units below the top of the rack.
            AssertAt(-24.15, -136.4, devices[0].Position);
            // The side view rack was drawn at x = 100, so its device lands in that rack's area at
            // x = 60, while the front device is centred: −48.3 / 2 = −24.15.
            AssertAt(60, -136.4, devices[1].Position);
            // In the side view the device outline is the depth, 30, by one unit, 4.4.
            AssertAt(30, 4.4, TestHost.Definition(devices[1]).OfType<Polyline>().Single().GeometricExtents.MaxPoint);
            var front = Atts(devices[0]);
            Assert.Equal(("DSP1", false), (front["SYSNAME"].TextString, front["SYSNAME"].Invisible));
            Assert.Equal(("Acme DSP 400", "10.0.0.5", "50 W", "Dante card"), (front["MODEL"].TextString, front["IP"].TextString, front["POWER"].TextString, front["OPTION 1"].TextString));
            // The location takes the form "rack name, Unit n, view". The device and the symbol
            // with the same SYSNAME both receive it.
            Assert.Equal("R1, Unit 12, FRONT", front["LOCATION"].TextString);
            Assert.Equal("R1, Unit 12, FRONT", Atts(Symbol(doc))["LOCATION"].TextString);
        }

        [Theory]
        [InlineData("REAR", "SIDE", "Term", "TERMNAME", -24.15, "R1, Unit 10, REAR")]
        // Devices mounted from the rear stand at the rear edge of the side view, with no location there.
        [InlineData("SIDE", "REAR", "Patch", "PATCHNAME", 110, "")]
        public void ADeviceInARackTakesItsViewUnitAndType(string view, string otherView, string type, string nameTag, double x, string location)
        {
            var doc = TestHost.NewDrawing();
            // The rear rack is drawn at the origin and the side rack at x = 100, which gives the x
            // values in the data rows.
            DrawRackView(doc, view == "SIDE" ? "Side" : "Rear", view == "SIDE" ? new Point3d(100, 0, 0) : Point3d.Origin);

            // With 0.0 units taken from unit 10, the device sits at (42 − 10 + 1) × 4.4 = 145.2
            // below the rack top, the −145.2 checked below.
            New("BlockItself", 4.4, 48.3, 30.0, "Acme P24", "P1", null, "", view, "R1", "", 0.0, 10, otherView, type, true, None, None);

            BlockReference device = Refs(doc).Single(r => Atts(r).ContainsKey("RACK"));
            AssertAt(x, -145.2, device.Position);
            var atts = Atts(device);
            // Each type stores its name under its own tag: TERMNAME for Term, PATCHNAME for Patch.
            Assert.Equal("P1", atts[nameTag].TextString);
            Assert.Equal(location, atts["LOCATION"].TextString);
            if (type != "Device")
                Assert.Equal(("1", "483", "11.8\""), (atts[type.ToUpper() + "HEIGHT"].TextString, atts[type.ToUpper() + "WIDTH"].TextString, atts[type.ToUpper() + "DEPTH"].TextString));
            // Fill Rack hands a panel the model it read last, another device's: the panel's view is named after it and has none.
            Assert.Equal(("P1_1", ""), (device.Name, atts["MODEL"].TextString));
        }

        [Fact]
        public void ADeviceForARackViewThatIsNotDrawnIsNotDrawn()
        {
            var doc = TestHost.NewDrawing();
            DrawRackView(doc, "Front", Point3d.Origin);

            // Neither REAR nor its other view SIDE exists, since only a Front rack is drawn, so
            // the call must add nothing.
            New("BlockItself", 4.4, 48.3, 30.0, "Acme DSP 400", "DSP1", "", "", "REAR", "R1", "", 0.0, 10, "SIDE", "Device", false, None, None);

            // Only the rack itself remains.
            Assert.Single(Refs(doc));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("R1, Unit 10, FRONT")]
        public void AFreeViewOfADeviceIsPlacedWhereTheUserPicks(string location)
        {
            var doc = TestHost.NewDrawing();
            // The free view asks for a point, so it is queued before either constructor call.
            doc.Editor.Queue(new Point3d(50, 20, 0));
            var hard = new List<string> { "PSU" };
            // The two argument lists differ only in the location string, which is left out
            // entirely for the no-location case.
            if (location == null)
                New("BlockItself2", 48.3, 8.8, 30.0, "Acme DSP 400", "DSP1", "10.0.0.5", "50 W", None, hard);
            else
                New("BlockItself2", 48.3, 8.8, 30.0, "Acme DSP 400", "DSP1", "10.0.0.5", "50 W", location, None, hard);

            BlockReference view = Refs(doc).Single();
            Assert.Equal(new Point3d(50, 20, 0), view.Position);
            // The outline spans the width 48.3 by the height 8.8, which is two units of 4.4.
            AssertAt(48.3, 8.8, TestHost.Definition(view).OfType<Polyline>().Single().GeometricExtents.MaxPoint);
            var atts = Atts(view);
            Assert.Equal(("DSP1", location ?? "", "PSU"), (atts["SYSNAME"].TextString, atts["LOCATION"].TextString, atts["HARD OPTION 1"].TextString));
            // A free view still carries the RACK attribute, so rack code such as MoveAttInBlock
            // treats it as a rack device.
            Assert.True(atts.ContainsKey("RACK"));
        }

        [Fact]
        public void CancellingAFreeViewLeavesTheDrawingAsItWas()
        {
            var doc = TestHost.NewDrawing();
            // A cancelled point prompt must leave no block definition and no reference behind.
            doc.Editor.Queue(PromptStatus.Cancel);
            New("BlockItself2", 48.3, 8.8, 30.0, "Acme DSP 400", "DSP1", "", "", None, None);

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                Assert.False(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead)).Has("AcmeDSP400_1"));
            Assert.Empty(Refs(doc));
        }

        [Fact]
        public void AnAttributeOfARackDeviceMovesWithTheCursor()
        {
            var doc = TestHost.NewDrawing();
            DrawRackView(doc, "Front", Point3d.Origin);
            DrawSymbol(doc, "DSP1");
            New("BlockItself", 4.4, 48.3, 30.0, "Acme DSP 400", "DSP1", "", "", "FRONT", "R1", "", 0.0, 10, "SIDE", "Device", false, None, None);
            // Named needs the RACK marker, so this is the device's SYSNAME and not the symbol's.
            AttributeReference name = Atts(Named(doc, "SYSNAME", "DSP1"))["SYSNAME"];
            AttributeReference symbolName = Atts(Symbol(doc))["SYSNAME"];
            Point3d before = name.AlignmentPoint, symbolBefore = symbolName.AlignmentPoint;

            // Pick the name and drag it 5 to the right; then the symbol's name, which is not in a rack.
            Point3d pick = before + new Vector3d(0, 0.5, 0);
            // The queue is: pick the name, pick where to drag it, pick the symbol's name, then
            // cancel. The 0.5 upward offset puts each pick on the text rather than on its
            // alignment point.
            doc.Editor.Queue(pick, pick + new Vector3d(5, 0, 0), symbolBefore + new Vector3d(0, 0.5, 0), PromptStatus.Cancel);
            new MoveAttInBlock();

            Assert.Equal(before + new Vector3d(5, 0, 0), name.AlignmentPoint);
            // The symbol's name stays put because its reference has no RACK attribute.
            Assert.Equal(symbolBefore, symbolName.AlignmentPoint);
        }

        // A chassis of 8 slots in 3 rows, 40 wide and 30 high, drawn at (200, 100).
        static BlockReference DrawChassis(Document doc, string slotArrangement)
        {
            // The constructor asks for the insertion point, so the point is queued first. With 8
            // slots and 3 rows in a 40 × 30 chassis, a vertical slot is 5 wide and a row is 10
            // high.
            doc.Editor.Queue(new Point3d(200, 100, 0));
            New("BlockItself3", 40.0, 30.0, 10.0, "Acme Frame 3RU", "FR1", "", "100 W", None, None, 8, 3, slotArrangement, "R1, Unit 5, FRONT");
            // The chassis is told apart from other references by its FRAMENAME together with the
            // SLOTS marker.
            return Named(doc, "FRAMENAME", "FR1", "SLOTS");
        }

        [Fact]
        public void AChassisIsDrawnWithItsRowsAndSlots()
        {
            var doc = TestHost.NewDrawing();
            BlockReference chassis = DrawChassis(doc, "V");

            var atts = Atts(chassis);
            Assert.Equal(("8", "3", "V", "FACE", "R1, Unit 5, FRONT"), (atts["SLOTS"].TextString, atts["ROWS"].TextString, atts["SA"].TextString, atts["FRAMEVIEW"].TextString, atts["LOCATION"].TextString));
            var numbers = TestHost.Definition(chassis).OfType<AttributeDefinition>().ToList();
            Assert.Equal(3, numbers.Count(a => a.Tag == "Row"));
            // Slot numbers are repeated for every row: 8 × 3 = 24, plus one number per row.
            Assert.Equal(24, numbers.Count(a => a.Tag == "Slot"));
        }

        [Theory]
        // Vertical slots: a slot is 5 wide and a row 10 high, so the name turns to read along the slot.
        [InlineData("V", 3, 2.0, 210, 110, "FR1, Row 02, Slots 03-04", true)]
        // Horizontal slots: slots count down from the top of each row.
        [InlineData("H", 3, 2.0, 213.333333, 115, "FR1, Row 02, Slots 03-04", false)]
        [InlineData("H", 8, 1.0, 213.333333, 100, "FR1, Row 02, Slot 08", false)]
        public void ACardFillsItsSlotsInTheChassis(string sa, int slot, double slotsTaken, double x, double y, string location, bool turned)
        {
            var doc = TestHost.NewDrawing();
            DrawChassis(doc, sa);
            DrawSymbol(doc, "CARD1");

            // As FFrame fills row 2 from the slot the user picks.
            New("BlockItself4", 30.0, 40.0, 2.0, "Acme Card", "CARD1", "", "5 W", "FACE", "FR1", "", slotsTaken, slot, "SIDE", "Device", false, None, None, 3, 8, sa);

            BlockReference card = Named(doc, "SYSNAME", "CARD1", "FRAME");
            AssertAt(x, y, card.Position);
            var atts = Atts(card);
            Assert.Equal(location, atts["LOCATION"].TextString);
            // Only in vertical slots is the name turned, by π/2.
            Assert.Equal(turned ? Math.PI / 2 : 0, atts["SYSNAME"].Rotation, 6);
            Assert.Equal(location, Atts(Symbol(doc))["LOCATION"].TextString);
        }

        [Fact]
        public void SlotAndRowNumbersAreHiddenAndShownAgain()
        {
            var doc = TestHost.NewDrawing();
            BlockReference chassis = DrawChassis(doc, "H");
            var numbers = TestHost.Definition(chassis).OfType<AttributeDefinition>().Where(a => a.Tag == "Row" || a.Tag == "Slot").ToList();

            // The chassis is queued as the selection HUH_Slots asks for, and each run toggles the
            // number attributes of its definition.
            doc.Editor.Queue(new[] { chassis.ObjectId });
            New("HUH_Slots");
            Assert.All(numbers, n => Assert.True(n.Invisible));

            doc.Editor.Queue(new[] { chassis.ObjectId });
            New("HUH_Slots");
            Assert.All(numbers, n => Assert.False(n.Invisible));

            // Two references of one chassis picked together hide the numbers once.
            ObjectId copy = TestHost.Add(doc, new BlockReference(new Point3d(300, 100, 0), chassis.BlockTableRecord));
            doc.Editor.Queue(new[] { chassis.ObjectId, copy });
            New("HUH_Slots");
            Assert.All(numbers, n => Assert.True(n.Invisible));
        }

        [Fact]
        public void DeviceSizesComeFromTheManufacturersLibrary()
        {
            using (var library = new LibraryFolder())
            {
                // The insert gives one Acme row whose sizes are text, so the query below can
                // concatenate them.
                library.AddDatabase("Acme.xml", LibraryFolder.FullTable,
                    "INSERT INTO Full_Table (Manufacturer, Model, Width, Height, Depth, Power) VALUES ('Acme', 'DSP 400', '483', '44', '300', '50')");
                // The library's check for the file names the folder with a doubled separator.
                File.Copy(Path.Combine(library.Folder, LibraryFolder.Root, "Acme.xml"), Path.Combine(library.Folder, @"C:\Users\Public\\SharedLibrary\Acme.xml"));
                // The query joins width, height and depth with '?', so one returned string holds
                // all three. The model is appended in quotes by each call.
                const string sizes = "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) = 'ACME' AND upper(Model) = ";

                // 483, 44 and 300 come back in the order width, height, depth.
                Assert.Equal("483?44?300", Scheme_Manager.BELDAVIOLight.DrawFreeLight.DatabaseMethods.getInfoSQLite("Acme", sizes + "'DSP 400'"));
                // Callers catch an unknown model, and a manufacturer without a library gives null.
                Assert.ThrowsAny<Exception>(() => Scheme_Manager.BELDAVIOLight.DrawFreeLight.DatabaseMethods.getInfoSQLite("Acme", sizes + "'DSP 999'"));
                Assert.Null(Scheme_Manager.BELDAVIOLight.DrawFreeLight.DatabaseMethods.getInfoSQLite("Other", sizes + "'DSP 400'"));
            }
        }
    }
}
