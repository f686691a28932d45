using System.IO;
using System.Linq;
using BELDAVIO;
using BELDAVIO.BELDAVIO.Excel;
using Bricscad.EditorInput;
using ixsato.Containers;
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
        /// <summary>
        /// {0} is the model and fills both model columns. The maker is Acme.
        /// </summary>
        private const string Row = "INSERT INTO Full_Table VALUES ('Acme', '{0}', 'Acme', '{0}', 'SW', 'VideoD:2_HDMI(In', 'LAN:1_RJ45(Net', '5', 'No', 'Square', 'No', 'No', NULL, '', '', '')"; // its Comment NULL

        [Fact]
        public void KitsOfASheetArePlacedFromTheLibrary()
        {
            using (var lib = new LibraryFolder())
            {
                var doc = TestHost.NewDrawing();
                lib.AddDatabase("Acme.xml", LibraryFolder.FullTable, string.Format(Row, "X1"));
                string file = Path.Combine(lib.Folder, "kits.xlsx");
                // A row with only its first cell filled starts a kit, and the rows after it are
                // that kit's items until the next such row.
                TestHost.Sheet(file, null, new[] { "Maker", "Model", "Qty" }, new[] { "Studio kit", "", "" }, new[] { "Acme", "X1", "2" }, new[] { "Acme Z9", "", "1" },
                    new[] { "Desk kit", "", "" }, new[] { "Acme", "X1", "1" });

                var kits = KitList.Read(file);

                Assert.Equal(new[] { "Studio kit", "Desk kit" }, kits.Keys);
                // Item names join Maker and Model. A Maker cell with an empty Model, such as "Acme
                // Z9", stands as is.
                Assert.Equal(new[] { "Acme X1:2", "Acme Z9:1" }, kits["Studio kit"].Select(i => i.Model + ":" + i.Quantity));

                // Z9 is not in the library and is passed over; X1 is placed twice.
                doc.Editor.Queue(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
                KitList.Place(kits["Studio kit"], false);

                var placed = TestHost.All<BlockReference>(doc);
                Assert.Equal(2, placed.Count);
                Assert.All(placed, br => Assert.Equal("Acme X1", TestHost.Atts(br.ObjectId)["MODEL"].TextString));
            }
        }

        [Fact]
        public void AContainerIsDrawnAroundThePickedAreaWithItsProperties()
        {
            var doc = TestHost.NewDrawing();
            ObjectId device = TestHost.PlaceDevice(doc, "SW01", new Point3d(50, 50, 0));
            var container = new GalririoContainer { ApplyTo = { "Devices", "Cables" }, Properties = { { "Room", "101" }, { "Floor", "1" } } };

            // The corners are given top-right first. The container's extents still start at the
            // lower corner (-50,-100).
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
                // A block that is not a container gives null.
                Assert.Null(GalririoContainers.FromBlockReference((BlockReference)tr.GetObject(device, OpenMode.ForRead), tr));
            }

            // A cancelled corner draws nothing.
            doc.Editor.Queue(new Point3d(0, 0, 0), PromptStatus.Cancel);
            Assert.Equal(ObjectId.Null, ContainerDrawing.Draw(container));
            Assert.Single(GalririoContainers.GetGALRIRIOContainersIds(doc.Database));
        }
    }
}
