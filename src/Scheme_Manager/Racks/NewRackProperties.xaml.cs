/*
 * Dialog that rewrites every drawn view of one named rack with a new name, unit count, depth and
 * width. The constructor finds the existing views through FindRackVersions and fills the fields
 * from the first one found. The change button finds the same views again, erases their block
 * references, and redraws each one as a RackFront, RackRear or BELDAVIO.RackSide block at a
 * position worked out from the old one. The preview-input handlers and the quantity text handler
 * control what can be typed and whether the change button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using s = System.Windows;
using b = Bricscad.ApplicationServices;
using t = Teigha.DatabaseServices;
using e = Bricscad.EditorInput;
using br = Bricscad.ApplicationServices;
using RegularExpression = System.Text.RegularExpressions;

namespace Scheme_Manager.Racks
{
    /// <summary>
    /// Interaction logic for NewRackProperties.xaml
    /// </summary>
    public partial class NewRackProperties : Window
    {
        private double _depth = 0;
        private string _rackName = "";
        /// <summary>
        /// Finds the first signed decimal number in a text, so a stored depth such as 24.5" yields
        /// 24.5 in Groups[0].
        /// </summary>
        RegularExpression.Regex inchesOrMM = new RegularExpression.Regex(@"-?\d+(?:\.\d+)?");
        /// <summary>
        /// Filter for typed depth characters: a digit or a dot. The match is unanchored, so any
        /// input text that holds one such character passes.
        /// </summary>
        RegularExpression.Regex canBeEntered = new RegularExpression.Regex(@"([0-9.])");
        /// <summary>
        /// Check for the whole depth entry, anchored at both ends: digits, then optionally one
        /// character and more digits. So "600" and "24.5" pass and empty text fails.
        /// </summary>
        RegularExpression.Regex checkEntered = new RegularExpression.Regex(@"^(\d+)(.){0,1}(\d+){0,1}$");
        /// <summary>
        /// Precondition: at least one model-space block reference must carry a RACKNAME equal to
        /// rackName and a DEPTH attribute read after it, or ElementAt(0) throws. Only the first
        /// view found fills the form.
        /// </summary>
        public NewRackProperties(string rackName)
        {
            InitializeComponent();
            _rackName = rackName;
            List<Rack> racks = FindRackVersions(_rackName);
            RackName_TextBox.Text = _rackName;
            // Only the numeric part of the stored depth goes into the text box, so a stored 24"
            // shows as 24.
            RegularExpression.Match match = inchesOrMM.Match(racks.ElementAt(0).Depth);
            string capturedInt = match.Groups[1].Value;
            string afterDot = match.Groups[2].Value;
            string decimals = match.Groups[3].Value;
            string inOrMm = match.Groups[4].Value;
            Depth_TextBox.Text = match.Groups[0].Value;
            Quantity_TextBox.Text = racks.ElementAt(0).Size;
            // The trailing double quote on the stored depth is the only unit marker; any other
            // depth selects millimetres.
            if (racks.ElementAt(0).Depth.EndsWith("\""))
                inches_RBTN.IsChecked = true;
            else
                MM_RBTN.IsChecked = true;
        }
        /// <summary>
        /// The order of steps matters: validate, parse the quantity, collect the views under the
        /// old name, erase them, and only then take the new name and draw the replacements. The
        /// lookup finds the blocks by their current RACKNAME, so it must run before the name
        /// changes.
        /// </summary>
        private void ChangeRack_BTN_Click(object sender, RoutedEventArgs e)
        {
            bool inch = (bool)inches_RBTN.IsChecked;
            string oldRackName = _rackName;
            RegularExpression.Match match = checkEntered.Match(Depth_TextBox.Text);
            if (!match.Success)
            {
                MessageBox.Show("You entered invalid Depth.", "Information",
                    MessageBoxButton.OK);
                return;
            }
            // Read before the views are erased, so a quantity that does not parse (pasted text
            // skips the input filter) throws while the racks still stand.
            double quant = Convert.ToDouble(Quantity_TextBox.Text);
            // The lookup uses the old name. Each Rack keeps its view's old insert point, size and
            // depth after the block is erased, and the redraw below needs those values.
            List<Rack> racks = FindRackVersions(_rackName);
            RemoveExistingRacks(racks);
            _rackName = RackName_TextBox.Text;
            match = inchesOrMM.Match(Depth_TextBox.Text);
            string tempInches = match.Groups[0].Value;
            // tempInches keeps the number as typed and is written to the new blocks' DEPTH
            // attribute. The converted value is used only for geometry.
            string inches = mmToInches(match.Groups[0].Value);
            // Depth becomes millimetres divided by ten, the same scale as the 4.4 unit height and
            // the widths below. Example: 24 with inches checked gives 609.6, then 60.96; 600 in
            // millimetres gives 60.
            double depth = Convert.ToDouble(inches, CultureInfo.InvariantCulture) / 10;
            double unit = 4.4;
            double width;
            // An unset checked state counts as unchecked, which selects the 25.4 width.
            if (_19I_RBTN.IsChecked.GetValueOrDefault())
                width = 48.3;
            else
                width = 25.4;
            foreach (Rack rack in racks)
            {
                double insPointY;
                // Blocks hang downward from their insert point, so shifting Y by the change in
                // units times 4.4 keeps the bottom edge fixed. Example: Y 100, old size 10, new 12
                // gives 108.8; the bottom stays at 56 both times (100 - 44 and 108.8 - 52.8).
                insPointY = insPointY = ((rack.InsertPoint.Y) + ((quant - Convert.ToDouble(rack.Size)) * unit));
                Teigha.Geometry.Point3d insertPoint = new Teigha.Geometry.Point3d(rack.InsertPoint.X, insPointY, rack.InsertPoint.Z);
                // View strings are compared exactly, so a view with any other RACKVIEW value is
                // erased above but not redrawn.
                if (rack.View == "FRONT")
                {
                    RackFront f = new RackFront(
                    quant,
                    _rackName,
                    unit,
                    width,
                    depth,
                    inch,
                    tempInches,
                    insertPoint);
                    // The screen is refreshed and regenerated after each new block so the drawing
                    // shows it.
                    Bricscad.ApplicationServices.Application.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                }
                if (rack.View == "REAR")
                {
                    RackRear f = new RackRear(
                    quant,
                    _rackName,
                    unit,
                    width,
                    depth,
                    inch,
                    tempInches,
                    insertPoint);
                    Bricscad.ApplicationServices.Application.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                }
                if (rack.View == "SIDE")
                {
                    // The old side-view depth is converted to millimetres first: an inch value
                    // loses its quote and is multiplied by 25.4.
                    string depthOfRack = rack.Depth;
                    if (rack.Depth.EndsWith("\""))
                    {
                        depthOfRack = rack.Depth.Remove(rack.Depth.Length - 1);
                        depthOfRack = (Convert.ToDouble(depthOfRack, CultureInfo.InvariantCulture) * 25.4).ToString(CultureInfo.InvariantCulture);
                    }
                    // Moves the side view along X by half the change in depth, rounded to one
                    // decimal. Example: an old 600 mm depth is 60 units; a new depth of 80 moves X
                    // by (80 - 60) / 2 = 10.
                    double elementValue = Math.Round(rack.InsertPoint.X + ((depth - Convert.ToDouble(depthOfRack, CultureInfo.InvariantCulture) / 10) / 2), 1);
                    insertPoint = new Teigha.Geometry.Point3d(elementValue, insertPoint.Y, insertPoint.Z);
                    // The side view takes the depth for both of its size arguments and takes X and
                    // Y separately rather than as a point.
                    global::BELDAVIO.RackSide r = new global::BELDAVIO.RackSide(
                    quant,
                    _rackName,
                    unit,
                    depth,
                    depth,
                    inch,
                    tempInches,
                    insertPoint.X, insertPoint.Y);
                    Bricscad.ApplicationServices.Application.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                }
            }
            MessageBox.Show("Properties changed");
        }
        /// <summary>
        /// Returns the depth in millimetres. With the inch button checked the number is multiplied
        /// by 25.4 (24 becomes 609.6); otherwise the text is returned unchanged. The result uses
        /// the invariant culture, matching the parse in the caller.
        /// </summary>
        private string mmToInches(string depth)
        {
            string d = "";
            if (inches_RBTN.IsChecked.GetValueOrDefault())
            {
                d = (Convert.ToDouble(depth, CultureInfo.InvariantCulture) * 25.4).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                d = depth;
            }
            return d;
        }
        /// <summary>
        /// Erases each listed block reference in one transaction. The ids come from
        /// FindRackVersions, which lists only block references, so the cast holds. Nothing is
        /// erased unless Commit is reached.
        /// </summary>
        private void RemoveExistingRacks(List<Rack> listOfRacks)
        {
            List<t.ObjectId> listOfIDs = listOfRacks.Select(x => x.ObjId).ToList();
            b.Document doc = b.Application.DocumentManager.MdiActiveDocument;
            t.Database db = doc.Database;
            // The using with no braces covers the next using statement, so the document stays
            // locked for the whole transaction.
            using (doc.LockDocument())


            using (t.Transaction tr = db.TransactionManager.StartTransaction())
            {
                t.BlockTable bt = tr.GetObject(db.BlockTableId, t.OpenMode.ForRead) as t.BlockTable;
                t.BlockTableRecord btr = tr.GetObject(bt[t.BlockTableRecord.ModelSpace],
                                             t.OpenMode.ForRead) as t.BlockTableRecord;

                foreach (t.ObjectId obj in listOfIDs)
                {
                    t.BlockReference br = (t.BlockReference)tr.GetObject(obj, t.OpenMode.ForRead);
                    br.UpgradeOpen();
                    br.Erase(true);
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Scans model space for block references whose RACKNAME attribute exactly equals RackName
        /// (ordinal, case-sensitive) and returns one Rack per match. An empty list means nothing
        /// matched.
        /// </summary>
        private List<Rack> FindRackVersions(string RackName)
        {
            List<Rack> ListOfRacks = new List<Rack>();
            b.Document doc = b.Application.DocumentManager.MdiActiveDocument;
            t.Database db = doc.Database;
            using (doc.LockDocument())


            using (t.Transaction tr = db.TransactionManager.StartTransaction())
            {
                t.BlockTable bt = tr.GetObject(db.BlockTableId, t.OpenMode.ForRead) as t.BlockTable;
                t.BlockTableRecord btr = tr.GetObject(bt[t.BlockTableRecord.ModelSpace],
                                             t.OpenMode.ForRead) as t.BlockTableRecord;

                foreach (t.ObjectId objId in btr)
                {
                    // The class-name filter skips every entity that is not a block reference
                    // before the cast below.
                    if (objId.ObjectClass.Name != "AcDbBlockReference")
                        continue;
                    t.BlockReference block = (t.BlockReference)tr.GetObject(objId, t.OpenMode.ForRead);
                    t.AttributeCollection attCol = block.AttributeCollection;
                    Rack rack = new Rack();
                    // flag marks the current block as a match. It is reset for each block, so
                    // attributes of other racks are ignored.
                    bool flag = false;
                    foreach (t.ObjectId attId in attCol)
                    {
                        t.AttributeReference attRef =
                        (t.AttributeReference)tr.GetObject(attId, t.OpenMode.ForWrite);
                        switch (attRef.Tag)
                        {
                            case "RACKNAME":
                                if (attRef.TextString.Equals(RackName))
                                {
                                    rack.Name = RackName;
                                    rack.ObjId = block.ObjectId;
                                    rack.InsertPoint = block.Position;
                                    flag = true;
                                }
                                break;
                            // A Rack is added to the list once its DEPTH is read, and it is the
                            // same object, so a RACKVIEW or SIZE read later still lands on it.
                            case "RACKVIEW":
                                if (flag)
                                    rack.View = attRef.TextString;
                                break;
                            case "SIZE":
                                if (flag)
                                    rack.Size = attRef.TextString;
                                break;
                            // A block whose DEPTH comes before a matching RACKNAME, or that has no
                            // DEPTH, is never listed; a block with two DEPTH tags would be listed
                            // twice.
                            case "DEPTH":
                                if (flag)
                                {
                                    rack.Depth = attRef.TextString;
                                    ListOfRacks.Add(rack);
                                }
                                break;
                        }
                    }
                }
                tr.Commit();
            }
            return ListOfRacks;
        }

        /// <summary>
        /// Blocks typed text that holds no digit or dot. Pasted text does not pass through this
        /// handler, which is why the click handler checks again with checkEntered.
        /// </summary>
        private void Depth_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            RegularExpression.Match match = canBeEntered.Match(e.Text);
            if (!match.Success)
                e.Handled = true;
        }

        /// <summary>
        /// Keeps the change button disabled while the quantity box is empty, so the click handler
        /// never parses empty quantity text.
        /// </summary>
        private void Quantity_TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Quantity_TextBox.Text.Length == 0)
                ChangeRack_BTN.IsEnabled = false;
            else
                ChangeRack_BTN.IsEnabled = true;
        }

        /// <summary>
        /// Admits typed text only if it holds a digit. The regex is unanchored and is rebuilt on
        /// every keystroke.
        /// </summary>
        private void Quantity_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            RegularExpression.Regex onlyIntegers = new RegularExpression.Regex(@"([0-9])");
            RegularExpression.Match match = onlyIntegers.Match(e.Text);
            if (!match.Success)
                e.Handled = true;
        }
    }
}
