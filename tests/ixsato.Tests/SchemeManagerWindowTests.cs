using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Scheme_Manager;
using Scheme_Manager.CableList;
using Scheme_Manager.EquipmentList;
using Scheme_Manager.Excel;
using Scheme_Manager.Notes;
using Scheme_Manager.Parameters.VM;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ixsato.Tests
{
    /// <summary>The classes behind the Scheme Manager window (the window itself is WPF).</summary>
    public class SchemeManagerWindowTests
    {
        // A block reference of a w x h rectangle at the point, with attributes and XData.
        static ObjectId Block(Document doc, string name, Point3d at, double w, double h, (string Tag, string Text)[] attributes, params string[] xdata)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Only the two horizontal edges are drawn. They alone give the block its w x h
                // extent.
                BlockReference br = TestHost.Insert(tr, doc.Database, name, at,
                    new Entity[] { new Line(Point3d.Origin, new Point3d(w, 0, 0)), new Line(new Point3d(0, h, 0), new Point3d(w, h, 0)) }, attributes);
                if (xdata.Length > 0)
                    br.XData = new ResultBuffer(xdata.Select((v, i) => new TypedValue(i == 0 ? 1001 : 1000, v)).ToArray());
                tr.Commit();
                return br.ObjectId;
            }
        }

        static ObjectId Label(Document doc, string text, Point3d at, params string[] xdata) =>
            TestHost.Add(doc, new MText { Contents = text, Location = at, TextHeight = 1.5 }, xdata);

        static (string, string)[] Sys(string name) => new[] { ("SYSNAME", name), ("MODEL", "Acme X1") };

        // --- Equipment export: manufacturer aliases --------------------------------------------

        [Fact]
        public void TheExportWritesTheDefaultAliasOfAManufacturer()
        {
            using (var library = new LibraryFolder())
            {
                library.AddDatabase("Parameters.sqlite3");
                // Before the ManufacturerAliases table exists, loading returns an empty set rather
                // than failing.
                Assert.Empty(WorkWithExcel.LoadManufacturerAliases());

                // Adding the database again gives one that holds the table. Only 'Acme' is flagged
                // as the default for export.
                library.AddDatabase("Parameters.sqlite3", "CREATE TABLE ManufacturerAliases (Name1 TEXT, Name2 TEXT, UseAsDefaultExport INTEGER)",
                    "INSERT INTO ManufacturerAliases VALUES ('Acme', 'ACME Corp', 1), ('Blip', 'Blip Inc', 0)");
                var aliases = WorkWithExcel.LoadManufacturerAliases();
                // The lookup ignores case, so "acme" matches 'Acme'. A name with an unflagged
                // alias or no alias passes through unchanged.
                Assert.Equal("ACME Corp", WorkWithExcel.ReplaceManufacturer("acme", aliases));
                Assert.Equal("Blip", WorkWithExcel.ReplaceManufacturer("Blip", aliases));
                Assert.Equal("Other", WorkWithExcel.ReplaceManufacturer("Other", aliases));
            }
        }

        // --- Notes ---------------------------------------------------------------------------

        [Fact]
        public void NotesListEachSysnameOnceWithTheTextStoredOnItsBlock()
        {
            var doc = TestHost.NewDrawing();
            // Only Dev1 carries a note in its XData. Dev2 is found by its RACKNAME, so R1 gets an
            // empty text.
            Block(doc, "Dev1", Point3d.Origin, 20, 10, Sys("SW01"), "BELDAVIONote", "check power");
            Block(doc, "Dev2", new Point3d(50, 0, 0), 20, 10, new[] { ("RACKNAME", "R1") });
            var equipment = new List<EquipmentItems>
            {
                new EquipmentItems { Sysname = "SW01" }, new EquipmentItems { Sysname = "SW01" },
                new EquipmentItems { Sysname = "R1" }, new EquipmentItems { Sysname = "" },
            };

            // A repeated sysname keeps its first position and appears once, and the empty sysname
            // yields no note.
            var notes = new NotesViewModel(equipment).NotesItems;

            Assert.Equal(new[] { "SW01:check power", "R1:" }, notes.Select(n => n.Sysname + ":" + n.Text));
        }

        // --- Parameters tab ------------------------------------------------------------------

        [Fact]
        public void TheParametersTabListsEachModelOnce()
        {
            var vm = new ParametersVM(new List<EquipmentItems>
            {
                new EquipmentItems { Manufacturer = "Acme", Model = "X1" }, new EquipmentItems { Manufacturer = "Acme", Model = "X1" },
                new EquipmentItems { Manufacturer = "Acme", Model = "X2" }, new EquipmentItems { Manufacturer = "", Model = "" },
            });
            // A repeated manufacturer and model appear once, and the blank pair is dropped.
            Assert.Equal(new[] { "Acme X1", "Acme X2" }, vm.ParametersItems.Select(p => p.Manufacturer + " " + p.Model));
        }

        // --- Cables: device info at the right end, renumbering -------------------------------

        static Document TwoDevicesAndACable(out ObjectId nearA, out ObjectId nearB)
        {
            var doc = TestHost.NewDrawing();
            // DevA spans x 0..20 and DevB spans x 100..120. The C1 labels sit just outside each
            // device, at x 22 and x 95.
            Block(doc, "DevA", Point3d.Origin, 20, 10, Sys("A"));
            Block(doc, "DevB", new Point3d(100, 0, 0), 20, 10, Sys("B"));
            string outEnd = "A|HDMI|1||Rack 1|Acme X1", inEnd = "B|HDMI|2||Rack 2|Acme X1";
            nearA = Label(doc, "C1", new Point3d(22, 5, 0), "BELDAVIOMarkCablesReport", "C1", outEnd, inEnd);
            nearB = Label(doc, "C1", new Point3d(95, 5, 0), "BELDAVIOMarkCablesReport", "C1", outEnd, inEnd);
            // C10 begins with "C1", so a match must take the whole cable number.
            Label(doc, "C10", new Point3d(22, 20, 0), "BELDAVIOMarkCablesReport", "C10", outEnd, inEnd);
            return doc;
        }

        [Fact]
        public void DeviceInfoGoesBesideTheLabelAtTheOtherDevicesEnd()
        {
            var doc = TwoDevicesAndACable(out ObjectId nearA, out ObjectId nearB);
            Assert.Equal(nearA, CableLinesMethods.FindLabel("C1", "A"));
            Assert.Equal(nearB, CableLinesMethods.FindLabel("C1", "B"));
            // No device Z exists, so no label is found.
            Assert.True(CableLinesMethods.FindLabel("C1", "Z").IsNull);

            // As AddDeviceInfoToDrawing: the label at the in end (B) names the out device (A) on its
            // left, the label at the out end names the in device on its right.
            CableLinesMethods.AddDeviceInfo("C1", CableLinesMethods.FindLabel("C1", "B"), "A", "IN");
            CableLinesMethods.AddDeviceInfo("C1", CableLinesMethods.FindLabel("C1", "A"), "B", "OUT");

            var info = TestHost.All<MText>(doc).Where(m => m.Layer == "GALRIRIODeviceInfo").ToList();
            // The info sits 13 units left of the in-end label (95 - 13 = 82) and 6 units right of
            // the out-end label (22 + 6 = 28), at the label's y.
            Assert.Equal(new[] { ("A", new Point3d(82, 5, 0)), ("B", new Point3d(28, 5, 0)) }, info.Select(m => (m.Contents, m.Location)));
            Assert.All(info, m => Assert.Equal(new[] { "C1" }, TestHost.XData(m, "BELDAVIOAdvancedCabling")));
        }

        [Fact]
        public void RenumberingACableRenamesItsLabelsAndLinkedDataOnly()
        {
            var doc = TwoDevicesAndACable(out _, out _);
            // This text is tied to C1 only by its XData, so renaming must rewrite that link too.
            Label(doc, "A", new Point3d(30, 5, 0), "BELDAVIOAdvancedCabling", "C1");

            CableLinesMethods.RenameCable("C1", "W5");

            var texts = TestHost.All<MText>(doc);
            Assert.Equal(new[] { "C10", "W5", "W5" }, texts.Where(t => TestHost.XData(t, "BELDAVIOMarkCablesReport") != null).Select(t => t.Contents).OrderBy(s => s));
            Assert.Equal("W5", TestHost.XData(texts.Single(t => t.Contents == "A"), "BELDAVIOAdvancedCabling")[0]);
            // Both C1 labels give one cable entry, and C10 is left alone.
            Assert.Equal(new[] { "C10", "W5" }, CableListModel.SetSourceToCableList().Select(c => c.CableNumber).OrderBy(s => s));
        }

        // --- Project attributes: import from a spreadsheet -----------------------------------

        [Fact]
        public void ImportedProjectAttributesReplaceTheStoredValues()
        {
            string folder = TestHost.TempFolder();
            string xlsx = Path.Combine(folder, "attributes.xlsx");
            void Sheet(string height) =>
                TestHost.Sheet(xlsx, "Project Attributes", new[] { "Sysname", "Manufacturer", "Model", "Height", "Color" }, new[] { "SW01", "Acme", "X1", height, "" });
            // The parameters database is written inside the import folder.
            string cs = "Data Source=" + folder + "\\GalririoParameters.sqlite3";
            try
            {
                Sheet("2U");
                Scheme_Manager.Attributes.Excel.ProjectAttributesExcel.ImportFromExcelProjectAttributes(xlsx, folder);
                // The second import, with 3U, must overwrite the stored value rather than add a
                // row.
                Sheet("3U");
                Scheme_Manager.Attributes.Excel.ProjectAttributesExcel.ImportFromExcelProjectAttributes(xlsx, folder);

                Assert.Equal(new[] { "Height", "Color" }, SoftDatabase.ReturnList(cs, "SELECT * FROM Parameters", "parameter"));
                var values = SoftDatabase.ReturnProjectAttributes(cs, "SELECT * FROM Devices");
                // The blank Color cell stores no value, so only the Height row remains.
                Assert.Equal("SW01 Acme X1 Height 3U", string.Join("|", values.Select(v => $"{v.Sysname} {v.Manufacturer} {v.Model} {v.ParameterForeign} {v.Value}")));
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(folder + "\\GalririoParameters.sqlite3");
            }
        }
    }
}
