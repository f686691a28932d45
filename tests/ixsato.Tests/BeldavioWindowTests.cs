using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDAVIO;
using BELDAVIO.BELDAVIO.Excel;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits;
using ixsato.Containers;
using Scheme_Manager.BELDAVIOLight.Additional;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ixsato.Tests
{
    /// <summary>
    /// The drawing and library code that the BELDAVIO window runs: kits, containers and the
    /// devices of other drawings.
    /// </summary>
    public class BeldavioWindowTests
    {
        private const string Row = "INSERT INTO Full_Table VALUES ('Acme', '{0}', 'Acme', '{0}', 'SW', 'VideoD:2_HDMI(In', 'LAN:1_RJ45(Net', '5', 'No', 'Square', 'No', 'No', '', '', '', '')";

        private static ObjectId Place(Document doc, string sysname, string model, Point3d at)
        {
            var dv = new Device
            {
                Manufacturer = "Acme", Model = model, BlockName = "Acme" + model + "_1", Sysname = sysname, INs = "VideoD:1_HDMI(In", OUTs = "No",
                Location = "R1", IP = "10.0.0.1", Power = 5, User = "No", HardOptionsList = new List<string>(), SoftOptionsList = new List<string>()
            };
            doc.Editor.Queue(at);
            new DrawDevice(new List<string>(), dv, "1", checkUnique: false);
            return References(doc).Last();
        }

        private static List<ObjectId> References(Document doc)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                return ((BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead)).Cast<ObjectId>()
                    .Where(id => tr.GetObject(id, OpenMode.ForRead) is BlockReference).ToList();
            }
        }

        private static Dictionary<string, AttributeReference> Attributes(Document doc, ObjectId id)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
                return ((BlockReference)tr.GetObject(id, OpenMode.ForRead)).AttributeCollection.Cast<ObjectId>()
                    .Select(a => (AttributeReference)tr.GetObject(a, OpenMode.ForRead)).ToDictionary(a => a.Tag);
        }

        [Fact]
        public void KitsOfASheetArePlacedFromTheLibrary()
        {
            using (var lib = new LibraryFolder())
            {
                var doc = TestHost.NewDrawing();
                lib.AddDatabase("Acme.xml", LibraryFolder.FullTable, string.Format(Row, "X1"));
                string file = Path.Combine(lib.Folder, "kits.xlsx");
                var sheet = new SpreadsheetLight.SLDocument();
                string[][] rows = { new[] { "Maker", "Model", "Qty" }, new[] { "Studio kit", "", "" }, new[] { "Acme", "X1", "2" }, new[] { "Acme Z9", "", "1" },
                    new[] { "Desk kit", "", "" }, new[] { "Acme", "X1", "1" } };
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < 3; c++)
                        sheet.SetCellValue(r + 1, c + 1, rows[r][c]);
                sheet.SaveAs(file);

                var kits = KitList.Read(file);

                Assert.Equal(new[] { "Studio kit", "Desk kit" }, kits.Keys);
                Assert.Equal(new[] { "Acme X1:2", "Acme Z9:1" }, kits["Studio kit"].Select(i => i.Model + ":" + i.Quantity));

                // Z9 is not in the library and is passed over; X1 is placed twice.
                doc.Editor.Queue(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
                KitList.Place(kits["Studio kit"], false);

                var placed = References(doc);
                Assert.Equal(2, placed.Count);
                Assert.All(placed, id => Assert.Equal("Acme X1", Attributes(doc, id)["MODEL"].TextString));
            }
        }

        [Fact]
        public void AContainerIsDrawnAroundThePickedAreaWithItsProperties()
        {
            var doc = TestHost.NewDrawing();
            ObjectId device = Place(doc, "SW01", "X1", new Point3d(50, 50, 0));
            var container = new GalririoContainer { ApplyTo = { "Devices", "Cables" }, Properties = { { "Room", "101" }, { "Floor", "1" } } };

            doc.Editor.Queue(new Point3d(200, 200, 0), new Point3d(-50, -100, 0));
            ObjectId id = ContainerDrawing.Draw(container);

            Assert.Equal(new[] { id }, GalririoContainers.GetGALRIRIOContainersIds(doc.Database));
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                var read = GalririoContainers.FromBlockReference(br, tr);
                Assert.Equal(new[] { "Devices", "Cables" }, read.ApplyTo);
                Assert.Equal("101", read.Properties["Room"]);
                Assert.Equal("1", read.Properties["Floor"]);
                Assert.Equal(new Point3d(-50, -100, 0), br.GeometricExtents.MinPoint);
                Assert.True(GalririoContainers.IsBlockInside((BlockReference)tr.GetObject(device, OpenMode.ForRead), br));
            }

            // A cancelled corner draws nothing.
            doc.Editor.Queue(new Point3d(0, 0, 0), PromptStatus.Cancel);
            Assert.Equal(ObjectId.Null, ContainerDrawing.Draw(container));
            Assert.Single(GalririoContainers.GetGALRIRIOContainersIds(doc.Database));
        }

        [Fact]
        public void DevicesOfOtherDrawingsAreCheckedAgainstLibraryAndDrawing()
        {
            using (var lib = new LibraryFolder())
            {
                lib.AddDatabase("Acme.xml", LibraryFolder.FullTable, string.Format(Row, "X1"), string.Format(Row, "X2"));
                var source = TestHost.NewDrawing();
                Place(source, "SW01", "X1", new Point3d(0, 0, 0));
                Place(source, "SW02", "X1", new Point3d(100, 0, 0));
                Place(source, "SW03", "Z9", new Point3d(200, 0, 0));
                Place(source, "SW04", "X2", new Point3d(300, 0, 0));
                string path = Path.Combine(lib.Folder, "other.dwg");
                source.Database.SaveAs(path, DwgVersion.Current);

                var doc = TestHost.NewDrawing();
                Place(doc, "SW01", "X1", new Point3d(0, 0, 0));
                Place(doc, "SW02", "X2", new Point3d(100, 0, 0));

                var rows = DrawingDevices.Check(new[] { path }, doc.Database);

                Assert.Equal(new[] { "SW01 Acme X1 OK", "SW02 Acme X1 Different Model", "SW03 Acme Z9 Not In Database", "SW04 Acme X2 " },
                    rows.Select(r => r.Sysname + " " + r.Model + " " + r.State));
                Assert.All(rows, r => Assert.Equal("R1", r.Location));
            }
        }
    }
}
