/*
 * Drives the cabling commands against TestHost's drawing. Each test builds device blocks and
 * polylines, then queues the editor's answers (points, prompt statuses, object ids, strings) in
 * the order the command asks for them. It then runs the command and checks the entities left
 * behind. ARR and FEATH are reached through reflection: Bare makes an instance without its
 * constructor, and Call and Field reach its non-public methods and lists. Geometry and XData are
 * compared as text through Points and XData, so any change in vertex order or rounding shows as a
 * string mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ixsato.Tests
{
    public class AdvancedCablingTests
    {
        // A device block at the origin: a vertical body line at x = bodyX and 6-unit connector stubs
        // from it (to the left when dx < 0), each with a connector-name attribute definition.
        static ObjectId Device(Document doc, string name, string sysname, double bodyX, double dx, params double[] ys)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The block is inserted at the origin, so stub ends sit at bodyX + dx in world
                // coordinates; with bodyX 0 and dx -6 that is x = -6, where the tests' frames and
                // guides start.
                var parts = new List<Entity> { new Line(new Point3d(bodyX, 0, 0), new Point3d(bodyX, 20, 0)) };
                foreach (double y in ys)
                {
                    parts.Add(new Line(new Point3d(bodyX, y, 0), new Point3d(bodyX + dx, y, 0)));
                    // Tag and text carry the stub's y (C10 and Port10 for y 10). The text sits 2
                    // units on the far side of the body from the stub, and Port10 later comes back
                    // as the connector name in the cable reports.
                    parts.Add(new AttributeDefinition { Tag = "C" + y, TextString = "Port" + y, Position = new Point3d(bodyX - Math.Sign(dx) * 2, y, 0), Height = 1 });
                }
                // The SYSNAME pair comes back in the reports as the device name, such as DEV1.
                BlockReference br = TestHost.Insert(tr, doc.Database, name, Point3d.Origin, parts.ToArray(), ("SYSNAME", sysname));
                tr.Commit();
                return br.ObjectId;
            }
        }

        /// <summary>
        /// Gives each vertex as x,y with at most two decimals, for example 129.4,10.4; whole
        /// polylines are compared as these strings.
        /// </summary>
        static string Points(Polyline p) => string.Join(" ", Enumerable.Range(0, p.NumberOfVertices).Select(i => $"{p.GetPoint2dAt(i).X:0.##},{p.GetPoint2dAt(i).Y:0.##}"));

        /// <summary>
        /// Joins the XData values of the given application with slashes, for example Square/1.
        /// </summary>
        static string XData(Entity e, string app) => string.Join("/", TestHost.XData(e, app));

        /// <summary>
        /// Looks a type up by its full name in the assembly that holds ZenraRia.Hops; an unknown
        /// name gives null.
        /// </summary>
        static Type Class(string name) => typeof(ZenraRia.Hops).Assembly.GetType(name);

        // ARR and FEATH open their WPF dialog first: their drawing methods are called on an instance
        // that has its lists but has not run the constructor.
        static object Bare(string type)
        {
            object o = FormatterServices.GetUninitializedObject(Class(type));
            // Only fields of generic types get a new instance from their parameterless
            // constructor. Every other field keeps its default (null, zero or false).
            foreach (FieldInfo f in Class(type).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType.IsGenericType))
                f.SetValue(o, Activator.CreateInstance(f.FieldType));
            return o;
        }

        /// <summary>
        /// Finds only non-public instance methods by name. Invoke returns the result boxed, so
        /// callers cast it, for example to bool for Main.
        /// </summary>
        static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        [Fact]
        public void BunchDrawsOneCablePerConnectorPairAlongTheDrawnGuide()
        {
            Document doc = TestHost.NewDrawing();
            // A's stubs end at -6,10 and -6,5; B's end at 94,12 and 94,4.
            Device(doc, "A", "DEV1", 0, -6, 10, 5);
            Device(doc, "B", "DEV2", 100, -6, 12, 4);
            // The first side is framed three times: the second frame unmarks both connectors.
            doc.Editor.Queue(new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), PromptStatus.None,
                new Point3d(90, 0, 0), new Point3d(97, 20, 0), PromptStatus.None,
                new Point3d(-6, 10, 0), new Point3d(50, 10, 0), new Point3d(50, 8, 0), new Point3d(94, 8, 0), PromptStatus.None);
            TestHost.New("MarkCables.ab", "Draw");
            // Connectors pair from the top: 10 with 12, and 5 with 4. Each cable keeps its own y
            // up to the guide's bend at x = 50, takes its partner's y there and ends at x = 94.
            // The guide's own y values (10 and 8) set nothing but where the bend is.
            Assert.Equal(new[] { "-6,10 50,10 50,12 94,12", "-6,5 50,5 50,4 94,4" }, TestHost.All<Polyline>(doc).Select(Points));
        }

        [Fact]
        public void BunchWithNoConnectorsOnTheFirstSideDrawsNoCable()
        {
            Document doc = TestHost.NewDrawing();
            Device(doc, "B", "DEV2", 100, -6, 12, 4);
            // Only the second side has a device; the first side's prompt gets Enter at once.
            doc.Editor.Queue(PromptStatus.None, new Point3d(90, 0, 0), new Point3d(97, 20, 0), PromptStatus.None,
                new Point3d(-6, 10, 0), new Point3d(94, 8, 0), PromptStatus.None);
            TestHost.New("MarkCables.ab", "Draw");
            Assert.Empty(TestHost.All<Polyline>(doc));
        }

        [Fact]
        public void BunchReversesASelectedGuideThatStartsAtTheSecondSide()
        {
            Document doc = TestHost.NewDrawing();
            Device(doc, "A", "DEV1", 0, -6, 10, 5);
            Device(doc, "B", "DEV2", 100, -6, 12, 4);
            // The guide is drawn from the second side (94,8) back to the first (-6,10).
            ObjectId guide = TestHost.Pline(doc, 94, 8, 70, 8, 30, 10, -6, 10);
            doc.Editor.Queue(new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), PromptStatus.None,
                new Point3d(90, 0, 0), new Point3d(97, 20, 0), PromptStatus.None, guide);
            TestHost.New("MarkCables.ab", "Select");
            // Its inner vertices come out reversed, x = 30 before x = 70, and each cable changes y
            // between them.
            Assert.Equal(new[] { "-6,10 30,10 70,12 94,12", "-6,5 30,5 70,4 94,4" }, TestHost.All<Polyline>(doc).Select(Points));
        }

        [Fact]
        public void BreakLinePairGetsOneNumberAndBunchLeadsEveryCableToItsMarker()
        {
            Document doc = TestHost.NewDrawing();
            doc.Editor.Queue(new Point3d(300, 8, 0), new Point3d(320, 8, 0));
            // Each run takes the two queued points.
            TestHost.New("ZenraRia.BL");
            Device(doc, "A", "DEV1", 0, -6, 10, 5);
            doc.Editor.Queue(new Point3d(80, 8, 0), new Point3d(200, 8, 0));
            TestHost.New("ZenraRia.BL");
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var tags = TestHost.All<BlockReference>(doc).Where(b => b.Name.StartsWith("BreakLine_"))
                    .Select(b => b.Name + ":" + string.Join(",", b.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Select(a => a.Tag + "=" + a.TextString)));
                // Each pair of blocks shares one BL_UNIQUE_ID, numbered in the order placed (01,
                // then 02). SIDE is IN on the first block and OUT on the second, and CABLES starts
                // empty.
                Assert.Equal(new[] { "BreakLine_02:BL_UNIQUE_ID=01,CABLES=,SIDE=IN", "BreakLine_03:BL_UNIQUE_ID=01,CABLES=,SIDE=OUT",
                    "BreakLine_04:BL_UNIQUE_ID=02,CABLES=,SIDE=IN", "BreakLine_05:BL_UNIQUE_ID=02,CABLES=,SIDE=OUT" }, tags);
            }
            doc.Editor.Queue(new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), PromptStatus.None,
                new Point3d(65, 5, 0), new Point3d(75, 10, 0), PromptStatus.None, new Point3d(-6, 10, 0), new Point3d(30, 10, 0), new Point3d(30, 8, 0), new Point3d(70, 8, 0), PromptStatus.None);
            TestHost.New("MarkCables.ab", "Draw");
            // Both cables end at the same point, 70,8, inside the second frame, instead of at
            // separate connectors.
            Assert.Equal(new[] { "-6,10 30,10 30,8 70,8", "-6,5 30,5 30,8 70,8" }, TestHost.All<Polyline>(doc).Select(Points));
        }

        [Theory]
        [InlineData("Square", 4, "8,5 8,7 12,7 12,5")]
        [InlineData("Triangle", 3, "8,5 10,7 12,5")]
        [InlineData("Circle", 182, "8,5 8,5.03")]
        public void HopsGoInWhereTheLinesCrossAndRemoveHopsTakesThemOut(string shape, int added, string first)
        {
            Document doc = TestHost.NewDrawing();
            // The vertical line crosses the cable at 10,5.
            ObjectId over = TestHost.Pline(doc, 10, 0, 10, 20), cable = TestHost.Pline(doc, 0, 5, 20, 5);
            doc.Editor.Queue(over, new[] { cable });
            new ZenraRia.Hops(shape, 2);
            var line = TestHost.All<Polyline>(doc)[1];
            // The count is the cable's two ends plus the hop's points: 4 for Square, 3 for
            // Triangle and 182 for Circle.
            Assert.Equal(2 + added, line.NumberOfVertices);
            // With size 2 the hop spans x = 8 to 12 around the crossing at x = 10 and rises to y =
            // 7; the triangle's peak is 10,7.
            Assert.StartsWith("0,5 " + first, Points(line));
            // The cable is the second polyline made, so it is index 1; its XData names the shape
            // followed by 1.
            Assert.Equal(shape + "/1", XData(line, "GALRIRIOHops"));

            doc.Editor.Queue(new[] { cable });
            new ixsato.Advanced_Cabling.RemoveHops();
            // RemoveHops, given only the cable, restores its two original vertices.
            Assert.Equal("0,5 20,5", Points(TestHost.All<Polyline>(doc)[1]));
        }

        [Theory]
        [InlineData("ZenraRia.FAS", false, "_.CHAMFER D 5 5 P")]
        [InlineData("ZenraRia.FAS", true, "_.CHAMFER D 0 0 P")]
        [InlineData("ZenraRia.ROU", false, "_.FILLET R 5 P")]
        [InlineData("ZenraRia.ROU", true, "_.FILLET R 0 P")]
        public void CornersAreQueuedPerPolylineAndClearingUsesZero(string type, bool clear, string command)
        {
            // Settings.Save() under Mono writes below XDG_DATA_HOME (else $HOME/.local/share).
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Settings go to a temporary folder. The finally block puts the old value back, even
            // when it was unset.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ixsato-settings"));
            try
            {
                Document doc = TestHost.NewDrawing();
                ObjectId a = TestHost.Pline(doc, 0, 0, 10, 0, 10, 10), b = TestHost.Pline(doc, 20, 0, 30, 0, 30, 10);
                // Two polylines are selected, and "5" answers the distance prompt.
                doc.Editor.Queue(new[] { a, b }, "5");
                TestHost.New(type, clear);
                // One command line is sent per polyline, in selection order, each naming its
                // polyline by handle.
                Assert.Equal(new[] { a, b }.Select(id => $"{command} (handent \"{id.Handle}\")\n"), doc.SentStrings);
                // With clear, the "5" stays unread: clearing asks for no distance and sends 0.
                Assert.Equal(clear ? 1 : 0, doc.Editor.Answers.Count);
            }
            finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", data); }
        }

        [Theory]
        [InlineData(new object[] { "None" }, "None")]
        [InlineData(new object[] { "Cancel" }, "Cancel")]
        [InlineData(new object[] { "1,2", "Cancel" }, "Cancel")]
        [InlineData(new object[] { "1,2", "Rotation", "5,7" }, "")]
        public void RectangleFrameEndsOnEnterAndStopsOnACancelledCorner(object[] answers, string result)
        {
            Document doc = TestHost.NewDrawing();
            // Answers that parse as a PromptStatus are queued as that status; the rest are queued
            // as the strings given.
            object[] queued = answers.Select(a => Enum.TryParse((string)a, out PromptStatus s) ? (object)s : a).ToArray();
            doc.Editor.Queue(queued);
            var frame = new RectangleJig.RectangleDraw();
            // SelectRectangle gives the name of the status that stopped it, or an empty string
            // once both corners are in. The "Rotation" answer between the corners does not end it.
            Assert.Equal(result, frame.SelectRectangle("\nFrame"));
            if (result == "") Assert.Equal(new Point3d(5, 7, 0), frame.GetSecondPoint());
            // ARR and FEATH frame with ZenraRia's copy of the class.
            doc.Editor.Queue(queued);
            // The answers are queued again because the first frame used them up.
            Assert.Equal(result, new ZenraRia.RectangleJig.RectangleDraw().SelectRectangle("\nFrame"));
        }

        [Fact]
        public void ArrowNumberingMarksConnectorsAndKeepsBlocksInStepWhenOneIsFramedAgain()
        {
            Document doc = TestHost.NewDrawing();
            ObjectId a = Device(doc, "A", "DEV1", 0, -6, 10, 5);
            // B's single stub points right (dx 6) and ends at 106,12.
            ObjectId b = Device(doc, "B", "DEV2", 100, 6, 12);
            object arr = Bare("ZenraRia.ARR");
            // The first frame takes B's stub end and the second takes both of A's.
            doc.Editor.Queue(new Point3d(95, 0, 0), new Point3d(110, 20, 0), PromptStatus.None, new Point3d(-10, 0, 0), new Point3d(-3, 20, 0), PromptStatus.None);
            // Main runs once per side, with that side's marker list and block list.
            foreach (string side in new[] { "_firstSide", "_secondSide" })
                Assert.True((bool)Call(arr, "Main", doc, doc.Database, doc.Editor, Matrix3d.Identity, (byte)0, (byte)255, Field<List<ObjectId>>(arr, side), Field<List<ObjectId>>(arr, side + "BR"), "\nFrame"));
            // Each stub end gets one circle. The centres are sorted ordinally so that drawing
            // order does not matter.
            Assert.Equal(new[] { "-6,10", "-6,5", "106,12" }, TestHost.All<Circle>(doc).Select(c => $"{c.Center.X},{c.Center.Y}").OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(new[] { b }, Field<List<ObjectId>>(arr, "_firstSideBR"));
            // The block lists run parallel to the marker lists, one entry per marked connector, so
            // A appears twice.
            Assert.Equal(new[] { a, a }, Field<List<ObjectId>>(arr, "_secondSideBR"));

            // Framing a marked connector again takes its marker out of both parallel lists.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var marker = TestHost.All<Circle>(doc).Single(c => c.Center.Y == 5).ObjectId;
                // The selection holds the marker at y 5, with a line along its stub. Main returns
                // false, and the marker's entries leave _secondSide and _secondSideBR together.
                Assert.False((bool)Call(arr, "CheckExistedCircles", SelectionSet.FromObjectIds(new[] { marker }), tr, new Line(new Point3d(0, 5, 0), new Point3d(-6, 5, 0)), Matrix3d.Identity, Field<List<ObjectId>>(arr, "_secondSide")));
                tr.Commit();
            }
            Assert.Single(Field<List<ObjectId>>(arr, "_secondSide"));
            Assert.Equal(new[] { a }, Field<List<ObjectId>>(arr, "_secondSideBR"));

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Call(arr, "CreateArrow", new Point3d(106, 12, 0), tr, doc.Database, "OUT", false, "W05");
                tr.Commit();
            }
            Polyline arrow = TestHost.All<Polyline>(doc).Single();
            // The OUT arrow runs 25 units right from 106,12 to 131,12. It then traces the head out
            // through 129.4,10.4 to the tip at 132.5,12, and back through 129.4,13.6 to 131,12.
            Assert.Equal("106,12 131,12 129.4,10.4 130.9,10.4 132.5,12 130.9,13.6 129.4,13.6 131,12", Points(arrow));
            Assert.Equal("W05", XData(arrow, "BELDAVIOAdvancedCabling"));
        }

        [Theory]
        [InlineData("ZenraRia.ARR")]
        [InlineData("ZenraRia.FEATH")]
        public void FramingAMarkedPanelConnectorAgainTakesItsMarkerOutOfBothLists(string type)
        {
            Document doc = TestHost.NewDrawing();
            ObjectId panel = Device(doc, "P", "PP1", 0, -6, 15, 5);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var br = (BlockReference)tr.GetObject(panel, OpenMode.ForRead);
                ((AttributeReference)tr.GetObject(br.AttributeCollection[0], OpenMode.ForWrite)).Tag = "PATCHNAME";
                tr.Commit();
            }
            object arr = Bare(type);
            List<ObjectId> list = Field<List<ObjectId>>(arr, "_firstSide"), blocks = Field<List<ObjectId>>(arr, "_firstSideBR");
            doc.Editor.Queue(new Point3d(-1, 0, 0), new Point3d(1, 20, 0), PromptStatus.None);
            Assert.True((bool)Call(arr, "Main", doc, doc.Database, doc.Editor, Matrix3d.Identity, (byte)0, (byte)255, list, blocks, "\nFrame"));
            // The frame from x -1 to 1 misses the stub ends at -6 and catches only the body line.
            // The one marker sits at 0,10, halfway up that line's 0 to 20 length.
            Assert.Equal(new Point3d(0, 10, 0), TestHost.All<Circle>(doc).Single().Center);
            // The same frame again unmarks the connector; the erased marker in it is passed over.
            doc.Editor.Queue(new Point3d(-1, 0, 0), new Point3d(1, 20, 0), PromptStatus.None);
            Assert.True((bool)Call(arr, "Main", doc, doc.Database, doc.Editor, Matrix3d.Identity, (byte)0, (byte)255, list, blocks, "\nFrame"));
            Assert.Empty(TestHost.All<Circle>(doc));
            Assert.Empty(list);
            // After the second frame, markers, marker entries and block entries are all gone.
            Assert.Empty(blocks);
        }

        [Fact]
        public void LabelsAlreadyInTheDrawingAreFoundOverTheWholeRange()
        {
            Document doc = TestHost.NewDrawing();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                ZenraRia.StaticGeometry.AddMText(Point3d.Origin, "W05A", tr, ms);
                ZenraRia.StaticGeometry.AddMText(Point3d.Origin, "W12A", tr, ms);
                tr.Commit();
            }
            // Both W05A and W12A are reported for 4 with 9, as a list after a leading space.
            // Neither is reported for 6 with 6, which gives an empty string.
            Assert.Equal(" W05A,W12A", ZenraRia.StaticGeometry.GetDuplicates("W", 4, "A", 9));
            Assert.Equal("", ZenraRia.StaticGeometry.GetDuplicates("W", 6, "A", 6));
        }

        [Fact]
        public void FeatherTagCarriesTheFarEndAndTheCableNumber()
        {
            Document doc = TestHost.NewDrawing();
            object feath = Bare("ZenraRia.FEATH");
            var far = new ZenraRia.ConnectorInfo { Sysname = "DEV2", Description = "Port12" };
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // far is passed as both ConnectorInfo arguments; the tag's MText shows its sysname
                // and description.
                Call(feath, "CreateArrow", new Point3d(106, 12, 0), tr, doc.Database, "OUT", false, "W05", far, far);
                tr.Commit();
            }
            MText text = TestHost.All<MText>(doc).Single();
            Assert.Contains("DEV2", text.Contents);
            Assert.Contains("Port12", text.Contents);
            // The tag text and the arrow polyline both carry the cable number W05 in XData.
            Assert.Equal("W05", XData(text, "BELDAVIOAdvancedCabling"));
            Assert.Equal("W05", XData(TestHost.All<Polyline>(doc).Single(), "BELDAVIOAdvancedCabling"));
        }

        [Fact]
        public void MarkCablesLabelsBothEndsAndTheCableListReadsTheLabels()
        {
            Document doc = TestHost.NewDrawing();
            Device(doc, "A", "DEV1", 0, -6, 10, 5);
            Device(doc, "B", "DEV2", 100, -6, 12, 4);
            // from starts at A's stub end, -6,10, and to ends at B's stub end, 94,12.
            ObjectId from = TestHost.Pline(doc, -6, 10, 30, 10), to = TestHost.Pline(doc, 60, 12, 94, 12);
            doc.Editor.Queue(from, to);
            ZenraRia.Additional.MarkLines.MarkCables("W7", "");
            var labels = TestHost.All<MText>(doc);
            Assert.Equal(new[] { "W7@-19,12", "W7@81,14" }, labels.Select(t => $"{t.Contents}@{t.Location.X},{t.Location.Y}"));
            // The report holds the number, then for each end the SYSNAME and the connector text
            // twice, split by |, followed by empty fields.
            Assert.Equal("W7/DEV1|Port10|Port10|||/DEV2|Port12|Port12|||", XData(labels[0], "BELDAVIOMarkCablesReport"));

            var cable = new Scheme_Manager.CableList.CableListViewModel().CableListsItems.Single();
            // The cable list rebuilds the cable from the labels: out end DEV1 Port10, in end DEV2
            // Port12.
            Assert.Equal(new[] { "W7", "DEV1", "Port10", "DEV2", "Port12" }, new[] { cable.CableNumber, cable.SysnameOut, cable.ConnectorOut, cable.SysnameIn, cable.ConnectorIn });

            // An end at no device block: a message, and no label.
            ObjectId loose = TestHost.Pline(doc, 200, 50, 230, 50);
            doc.Editor.Queue(from, loose);
            Assert.Contains("No device block found at a cable end.", TestHost.Output(() => ZenraRia.Additional.MarkLines.MarkCables("W8", "")));
            // The count stays at W7's two labels, so W8 added none.
            Assert.Equal(2, TestHost.All<MText>(doc).Count);
        }
    }
}
