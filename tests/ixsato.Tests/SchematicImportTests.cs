using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Bricscad.ApplicationServices;
using BELDAVIO;
using SpreadsheetLight;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using static ixsato.Tests.DrawRackTests;

namespace ixsato.Tests
{
    /// <summary>
    /// The schematic import of the BELDAVIO window's Excel tab (VisioExcelBTN_Click). The handler
    /// is a member of the WPF window, which Mono can't run, so these tests call what it calls in
    /// its order: GetVisioData, then in the first pass the rack views, the chassis and the panels,
    /// then in the second pass the devices and panels in their rack units and chassis slots. The
    /// device symbols (the window's CreateBlock), the cable polylines and labels are the window's
    /// own code and are left out.
    /// </summary>
    public class SchematicImportTests
    {
        /// <summary>
        /// Shared empty list, passed wherever a call takes a list the test has no entries for.
        /// </summary>
        static readonly List<string> None = new List<string>();

        /// <summary>
        /// Builds the named type with these arguments. The drawing classes draw from their
        /// constructors, since the asserts follow the construction with no other call in between.
        /// </summary>
        static void New(string type, params object[] args) => TestHost.New(type, args);

        static List<BlockReference> Refs(Document doc) => TestHost.All<BlockReference>(doc);

        /// <summary>
        /// Maps each attribute tag to its text. A tag repeated in one block would make ToDictionary
        /// throw.
        /// </summary>
        static Dictionary<string, string> Atts(BlockReference br) => TestHost.Atts(br.ObjectId).ToDictionary(a => a.Key, a => a.Value.TextString);

        // The block whose tag has the value; a rack or chassis view carries the RACK or FRAME marker.
        static BlockReference Named(Document doc, string tag, string value, string marker = null) =>
            Refs(doc).Single(r => Atts(r).TryGetValue(tag, out var v) && v == value && (marker == null ? !Atts(r).ContainsKey("RACK") : Atts(r).ContainsKey(marker)));

        // A row of the Scheme Manager's coordinates export; the Counter column is its row number.
        static object[] Row(string type, string sysname, string manufacturer, string model, string description, double x, double y,
            string location = "", string note = "", string connectorsOut = "", string distancesOut = "") =>
            new object[] { type, sysname, manufacturer, model, description, "", x, y, location, 50.0, 8.0, "", "", connectorsOut, distancesOut, 20.0, note };

        static string WriteSheet(string folder, params object[][] rows)
        {
            string file = Path.Combine(folder, "schematic.xlsx");
            using (var sl = new SLDocument())
            {
                sl.AddWorksheet("Coordinates");
                string[] header = { "Type", "Counter", "Sysname", "Manufacturer", "Model", "Description", "Filters", "X", "Y", "Location",
                    "BlockWidth", "PanelWidth", "ConnectorsIns", "DistancesIns", "ConnectorsOuts", "DistancesOuts", "BlockHeight", "Note" };
                for (int c = 0; c < header.Length; c++) sl.SetCellValue(1, c + 1, header[c]);
                for (int r = 0; r < rows.Length; r++)
                {
                    // The Counter column is the 1-based row number padded to five digits. The
                    // fifth row, the switch, gets "00005". The test later uses it as a 0-based
                    // index, so it points at the row right after its own.
                    sl.SetCellValue(r + 2, 2, (r + 1).ToString("D5"));
                    for (int c = 0; c < rows[r].Length; c++)
                        if (rows[r][c] is double d) sl.SetCellValue(r + 2, c < 1 ? c + 1 : c + 2, d);
                        else sl.SetCellValue(r + 2, c < 1 ? c + 1 : c + 2, (string)rows[r][c]);
                }
                // SLDocument starts with a default sheet. The added "Coordinates" sheet is the one
                // the data is written to before saving.
                sl.SaveAs(file);
            }
            return file;
        }

        // Width, height and depth from the library, as the handler asks for them.
        static double[] Sizes(string manufacturer, string model) =>
            BELDAVIO.Additional.SQLite.GetInfoSQLite(manufacturer, "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) = '"
                + manufacturer.ToUpper() + "' AND upper(Model) = '" + model.ToUpper() + "'").Split('?').Select(XmlConvert.ToDouble).ToArray();

        [Fact]
        public void ASchematicSheetIsDrawnWithItsRackChassisPanelAndDevicesInPlace()
        {
            using (var lib = new LibraryFolder())
            {
                lib.AddDatabase("Acme.xml", LibraryFolder.FullTable,
                    "INSERT INTO Full_Table (Manufacturer, Model, Width, Height, Depth, Power) VALUES ('Acme', 'Switch', '483', '44', '300', '40'), ('Acme', 'Frame', '483', '88', '300', '100'), ('Acme', 'Card', '30', '40', '100', '5')");
                lib.AddDatabase("Parameters.sqlite3", "CREATE TABLE Parameters (id INT, parameter TEXT); CREATE TABLE Devices (manufacturer TEXT, model TEXT, parameter INT, value TEXT)",
                    "INSERT INTO Parameters VALUES (1, 'Slot'); INSERT INTO Devices VALUES ('Acme', 'Card', 1, '2')");
                string file = WriteSheet(lib.Folder,
                    Row("Rack", "R1", "", "Front", "Rack, width 483, 42 units, depth 800", 0, 0),
                    Row("Rack", "R1", "", "Side", "Rack, width 483, 42 units, depth 800", 100, 0),
                    Row("Device", "CH1", "Acme", "Frame", "", 200, 0, "R1, Unit 1, Front"),
                    Row("Chassis", "CH1", "Acme", "Frame", "2x8|H", 300, 0),
                    Row("Device", "SW1", "Acme", "Switch", "", 200, -50, "R1, Unit 10, Front", "", "LAN:1_RJ45(Uplink\\", "12"),
                    Row("Hard Option", "", "Acme", "PSU2", "", 0, 0),
                    Row("Device", "CARD1", "Acme", "Card", "", 200, -100, "CH1, Row 1, Slot 2"),
                    Row("Patch Panel", "PP1|||1|||RJ45", "", "Width 483, Depth 100, Height 44", "Size is 24, connectors type RJ45", 311, -52, "R1, Unit 20, Front"),
                    Row("Cable", "001", "", "", "00", 260, -62),
                    Row("Cable", "001", "", "", "01", 300, -52),
                    Row("Cable Label", "C1", "", "PP1|1|A|x|R1|Patch", "SW1|LAN 1|Uplink|x|R1|Acme Switch", 270, -60),
                    Row("FeatherArrowInfo", "C1", "", "OUT", "Right", 260, -62, "", "PP1 A"),
                    Row("FeatherArrowInfo", "C1", "", "IN", "Left", 300, -52, "", "SW1 Uplink"),
                    Row("Rack", "R1", "", "Rear", "Rack, width 483, 42 units, depth 800", 0, 300));
                var doc = TestHost.NewDrawing();

                List<GalririoItemCoordinates> b = BELDAVIO.Visio.Visio.GetVisioData(file);

                // Fourteen data rows, and the header is not counted.
                Assert.Equal(14, b.Count);
                GalririoItemCoordinates sw = b[4];
                Assert.Equal(("SW1", "00005", "Acme", -50.0, "R1, Unit 10, Front", 50.0, 20.0), (sw.Sysname, sw.Counter, sw.Manufacturer, sw.Y, sw.Location, sw.BlockWidth, sw.BlockHeight));
                Assert.Equal(new[] { "LAN:1_RJ45(Uplink\\" }, sw.ConnectorsOut);
                Assert.Equal(new[] { 12.0 }, sw.ConnectorsOutDistances);
                Assert.Empty(sw.ConnectorsIn);
                // The handler's neighbours: a device's options follow it, a label's two cable ends follow it.
                Assert.Equal("PSU2", b.ElementAt(Convert.ToInt32(sw.Counter)).Model);
                // The label is row 11, so its Counter "00011" indexes b[11] and b[12]: the two
                // FeatherArrowInfo rows after it.
                GalririoItemCoordinates firstEnd = b.ElementAt(Convert.ToInt32(b[10].Counter)), secondEnd = b.ElementAt(Convert.ToInt32(b[10].Counter) + 1);
                Assert.Equal(("OUT", "Right", "PP1 A", "IN", "SW1 Uplink"), (firstEnd.Model, firstEnd.Description, firstEnd.FeatherNote, secondEnd.Model, secondEnd.FeatherNote));

                GalririoItemCoordinates patch = b[7];
                // Pass 1: racks, the chassis (DrawFrame draws it with BlockItself3 from the library's sizes) and the panel row.
                BELDAVIO.AutoCADLayers.AddLayers();
                using (doc.LockDocument())
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    foreach (var item in b.Where(x => x.Type == "Rack"))
                    {
                        // Groups 4, 6 and 10 are width, units and depth. "Rack, width 483, 42
                        // units, depth 800" gives 483, 42 and 800.
                        Match m = new Regex("(.+)(, )(width )(\\d+)(, )(\\d+)( units)(, )(depth )(\\d+)").Match(item.Description);
                        double width = Convert.ToDouble(m.Groups[4].Value), units = Convert.ToDouble(m.Groups[6].Value), depth = Convert.ToDouble(m.Groups[10].Value);
                        New("BELDAVIO.Rack" + item.Model, trans, units, item.Sysname, 4.4, item.Model == "Side" ? depth / 10 : width / 10, depth, (bool?)false, depth.ToString(), item.X, item.Y);
                    }
                    double[] frame = Sizes("Acme", "Frame");
                    // Library sizes are in millimetres and the drawing uses tenths: 483, 88, 300
                    // become 48.3, 8.8, 30. The chassis row's "2x8|H" is passed as 8, 2 and "H".
                    New("DrawRack.BlockItself3", frame[0] / 10, frame[1] / 10, frame[2] / 10, "Acme Frame", "CH1", "", "100 W", None, None, 8, 2, "H", "", b[3].X, b[3].Y);
                    patch.X = patch.X - 8 + (patch.PanelWidth - 14) / 2;
                    // -52 + 2 = -50, the asserted Y.
                    patch.Y = patch.Y + 2;
                    // The sysname "PP1|||1|||RJ45" carries the name, the row number and the
                    // connector type.
                    BELDAVIO.Visio.Visio.CreatePatch(trans, patch, "A", "B");
                    trans.Commit();
                }

                BlockReference front = Named(doc, "RACKVIEW", "FRONT"), side = Named(doc, "RACKVIEW", "SIDE"), rear = Named(doc, "RACKVIEW", "REAR");
                Assert.Equal((new Point3d(0, 0, 0), "R1", "42", "800"), (front.Position, Atts(front)["RACKNAME"], Atts(front)["SIZE"], Atts(front)["DEPTH"]));
                Assert.Contains(TestHost.Definition(front).OfType<MText>(), t => t.Contents == "FRONT VIEW");
                Assert.Equal((new Point3d(100, 0, 0), new Point3d(0, 300, 0)), (side.Position, rear.Position));
                Assert.Contains(TestHost.Definition(rear).OfType<MText>(), t => t.Contents == "REAR VIEW");
                Assert.Equal(80, TestHost.Definition(side).OfType<Line>().Where(l => l.StartPoint.Y == l.EndPoint.Y).Max(l => l.Length), 6);
                BlockReference panelRow = Named(doc, "PATCHNAME", "PP1");
                Assert.Equal(new Point3d(300, -50, 0), panelRow.Position);
                // A panel height of 44 becomes one rack unit, shown as PATCHHEIGHT "1".
                Assert.Equal(("RJ45", "24", "1", "483", "100"), (Atts(panelRow)["TYPE"], Atts(panelRow)["QUANTITY"], Atts(panelRow)["PATCHHEIGHT"], Atts(panelRow)["PATCHWIDTH"], Atts(panelRow)["PATCHDEPTH"]));

                // Pass 2: the switch and the panel stand in their rack units, the card in its chassis slot.
                using (doc.LockDocument())
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    double[] s = Sizes("Acme", "Switch");
                    sw.Power = "40 W";
                    // This call takes height first: 44, 483, 300 become 4.4, 48.3, 30.
                    // BlockItself3 took width first.
                    New("BELDAVIO.BlockItself", s[1] / 10, s[0] / 10, s[2] / 10, sw, "R1", 10.0, "Front", "Device", None, new List<string> { "PSU2" });
                    // The bare name, without the row and type fields the sheet's sysname carries.
                    patch.Sysname = "PP1";
                    // The panel model "Width 483, Depth 100, Height 44" in tenths, height first.
                    New("BELDAVIO.BlockItself", 4.4, 48.3, 10.0, patch, "R1", 20.0, "Front", "Patch Panel", None, None);
                    double[] frame = Sizes("Acme", "Frame");
                    // The card's Slot value, '2', from the Devices and Parameters tables.
                    double slotsTaken = Convert.ToDouble(raldadex.SQLite.SQLiteMethods.ReturnValue(@"Data Source=C:\Users\Public\SharedLibrary\Parameters.sqlite3;Version=3",
                        "SELECT D.value FROM Devices as D,Parameters as P where upper(manufacturer) = 'ACME' AND upper(model) = 'CARD' and D.parameter=P.id and P.parameter = 'Slot'"));
                    // Taking two slots from slot 2 yields "Slots 02-03". Row 1 is padded to "Row
                    // 01".
                    New("DrawRack.BlockItself4", frame[1] / 10, frame[0] / 10, 1.0, "Acme Card", "CARD1", "", "5 W", "FACE", "CH1", "", slotsTaken, 2, "SIDE", "Device", false, None, None, 2, 8, "H");
                    trans.Commit();
                }

                BlockReference switchView = Named(doc, "SYSNAME", "SW1", "RACK");
                // The device is centred on the rack view's origin: half of 48.3 to the left.
                Assert.Equal(-48.3 / 2, switchView.Position.X, 6);
                // Units count up from the bottom of a 42-unit rack whose top is at 0. Unit 10
                // gives -(42 - 10 + 1) * 4.4 = -145.2.
                Assert.Equal(-(42 - 10 + 1) * 4.4, switchView.Position.Y, 6);
                // The face is written upper-case in LOCATION.
                Assert.Equal(("R1, Unit 10, FRONT", "Acme Switch", "40 W", "PSU2"), (Atts(switchView)["LOCATION"], Atts(switchView)["MODEL"], Atts(switchView)["POWER"], Atts(switchView)["HARD OPTION 1"]));
                BlockReference panelView = Named(doc, "PATCHNAME", "PP1", "RACK");
                // Unit 20 gives -23 * 4.4 = -101.2.
                Assert.Equal(-(42 - 20 + 1) * 4.4, panelView.Position.Y, 6);
                Assert.Equal("1", Atts(panelView)["PATCHHEIGHT"]);
                // The panel's row in the schematic takes its place in the rack.
                Assert.Equal("R1, Unit 20, FRONT", Atts(panelRow)["LOCATION"]);
                Assert.Equal("CH1, Row 01, Slots 02-03", Atts(Named(doc, "SYSNAME", "CARD1", "FRAME"))["LOCATION"]);
            }
        }
        /// <summary>
        /// Side views are 80 wide (depth 800 / 10), the other faces 48.3.
        /// </summary>
        static void DrawRack(Transaction trans, string face, double x) =>
            New("BELDAVIO.Rack" + face, trans, 42.0, "R1", 4.4, face == "Side" ? 80.0 : 48.3, 800.0, (bool?)false, "800", x, 0.0);

        [Theory]
        [InlineData("Patch Panel", "Rear", "PATCHNAME", "R1, Unit 5, REAR")]
        [InlineData("Termination Panel", "Side", "TERMNAME", "")]
        public void AnItemStandsInTheRackViewOfItsFaceUnderTheTagOfItsType(string type, string face, string tag, string location)
        {
            var doc = TestHost.NewDrawing();
            using (doc.LockDocument())
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                DrawRack(trans, face, 0);
                // A second view of the same rack R1, so the item has to choose the view of its own
                // face.
                DrawRack(trans, "Front", 100);
                trans.Commit();
            }
            var item = new GalririoItemCoordinates { Type = type, Sysname = "X1", Manufacturer = "Acme", Model = "Box" };

            New("BELDAVIO.BlockItself", 4.4, 48.3, 30.0, item, "R1", 5.0, face, type, None, None);

            BlockReference view = Named(doc, tag, "X1", "RACK");
            // Unit 5 gives -38 * 4.4 = -167.2.
            Assert.Equal(-(42 - 5 + 1) * 4.4, view.Position.Y, 6);
            // A termination panel in the side view gets an empty LOCATION, a patch panel in the
            // rear view a filled one.
            Assert.Equal(location, Atts(view)["LOCATION"]);
        }

        [Theory]
        // A panel's third row; its first row is already drawn, so the row gets the next block name.
        [InlineData("Patch Panel", "QUANTITY", "Size is 24, connectors type LC", "24")]
        [InlineData("Termination Panel", "FULL DESCRIPTION", "Connectors: RJ45, LC", "RJ45,LC,")]
        public void APanelRowIsDrawnAtItsPointWithItsNumber(string type, string sizeTag, string description, string size)
        {
            var doc = TestHost.NewDrawing();
            string prefix = type == "Patch Panel" ? "PATCH" : "TERM";
            var row = new GalririoItemCoordinates { Type = type, Sysname = "P1|||1|||LC", Model = "Width 483, Depth 100, Height 88", Description = description, Location = "", X = 5, Y = 5 };
            using (doc.LockDocument())
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                Action<GalririoItemCoordinates> draw = type == "Patch Panel"
                    ? (Action<GalririoItemCoordinates>)(r => BELDAVIO.Visio.Visio.CreatePatch(trans, r, "A", "B"))
                    : r => BELDAVIO.Visio.Visio.CreateTerm(trans, r, "A", "B");
                draw(row);
                // The middle field of the sysname is the row number, now 3.
                row.Sysname = "P1|||3|||LC";
                row.Y = -3;
                draw(row);
                trans.Commit();
            }

            // Both rows share the name attribute, so the second is found by its point.
            BlockReference third = Refs(doc).Single(r => r.Position == new Point3d(5, -3, 0));
            // The second block drawn for P1 gets the suffix _2, whatever the row number.
            Assert.Equal("P1_2", third.Name);
            var atts = Atts(third);
            // TYPE comes from the sysname's last field, "LC", not from the description. A height
            // of 88 gives two units. A termination panel's connectors "RJ45, LC" are stored
            // without spaces and with a trailing comma.
            Assert.Equal(("P1", "LC", size, "2", "483", "100"), (atts[prefix + "NAME"], atts["TYPE"], atts[sizeTag], atts[prefix + "HEIGHT"], atts[prefix + "WIDTH"], atts[prefix + "DEPTH"]));
            // The row number twice, then the two end labels passed to the call.
            Assert.Equal(new[] { "3", "3", "A", "B" }, TestHost.Definition(third).OfType<MText>().Select(t => t.Contents));
        }
    }
}
