/*
 * A BricsCAD dialog that collects a rack's name, unit count, depth, width and unit system, and
 * draws a front, rear or side view by constructing RackFront, RackRear or RackSide with those
 * values. The constructor first makes sure seven named layers exist in the active drawing, then
 * builds the controls. Every text or width-radio change re-runs the three SetButton methods, so
 * the draw buttons are enabled only once the inputs are filled in. A click hides the form,
 * converts the depth to millimetres, and picks a width. If name checking is on, it asks
 * FindExistedNames whether a block with the same RACKNAME and RACKVIEW attributes already exists,
 * and refuses to draw a duplicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Application = Bricscad.ApplicationServices.Application;

namespace DrawRack

{
    public partial class DrawRack : Form
    {

        // Ініціалізація форми
        public DrawRack()
        {

            // Layer names that the drawing code needs; any that are missing from the drawing are
            // created below.
            var platformIOlsTypes = new List<string> { "RackBorder", "RackUnits", "RackName", "RackLines", "RackProperties", "RackDeviceBorder", "RackDeviceSysname" };
            var doc = Application.DocumentManager.MdiActiveDocument;
            // When no drawing is active, the constructor returns at once, before
            // InitializeComponent, so the form's controls are not created.
            if (doc == null)
                return;

            var db = doc.Database;
            var editor = doc.Editor;
            // Each layer name gets its own document lock and transaction, so a commit for one
            // layer does not depend on the others.
            for (int i = 0; i < platformIOlsTypes.Count(); i++)
            {


                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {

                        LayerTable acLyrTbl;
                        acLyrTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                        // Only missing layers are added. When the layer already exists, the
                        // transaction is disposed without a commit, which is harmless because
                        // nothing was changed.
                        if (acLyrTbl.Has(platformIOlsTypes.ElementAt(i)) == false)
                        {

                            // New LayerTableRecord (LTR) Object  
                            LayerTableRecord acLyrTblRecWH = new LayerTableRecord();

                            // Assign the new Layer the name variable  
                            acLyrTblRecWH.Name = platformIOlsTypes.ElementAt(i);

                            // Upgrade the Layer table for write  
                            acLyrTbl.UpgradeOpen();

                            // Add the new Layer to Layer table and the transaction  
                            ObjectId acObjId;
                            // The record must be added to the table and also registered with the
                            // transaction, or it would not be saved when the transaction commits.
                            acObjId = acLyrTbl.Add(acLyrTblRecWH);
                            tr.AddNewlyCreatedDBObject(acLyrTblRecWH, true);

                            // Commit the changes and dispose of the transaction  
                            tr.Commit();
                        }
                    }
                }
            }
            // Controls are built only after the layers are ready. The draw buttons start disabled
            // until SetButton* finds all inputs filled.
            InitializeComponent();
            Front.Enabled = false;
            Side.Enabled = false;
            Rear.Enabled = false;
            // Checking the 19-inch radio here fires FullRack_Radio_CheckedChanged, but the text
            // boxes are still empty, so the buttons stay disabled.
            FullRack_Radio.Checked = true;
            mm_RBTN.Checked = true;
            
            
        }

        /// <summary>
        /// Despite its name, this returns the depth in millimetres as text. Inch input is
        /// multiplied by 25.4 and rounded to one decimal (24 becomes 609.6); millimetre input is
        /// returned unchanged.
        /// </summary>
        private string mmToInches() //Метод конвертування дюймів у мм
        {
            string inchesStr = "";
            if (inches_RBTN.Checked)
            {
                inchesStr = Math.Round(Convert.ToDouble(RackDepth_Textbox.Text) * 25.4, 1).ToString();
            }
            else
            {
                inchesStr = RackDepth_Textbox.Text;
            }

            
            return inchesStr;
        }
        /// <summary>
        /// Scans model-space block references three times, once per view string, for a block whose
        /// RACKNAME attribute equals the textbox name and whose RACKVIEW attribute equals that
        /// view. The second and third passes also return that block's SIZE and DEPTH texts. The
        /// click handlers here read only RNs1 and RVs1.
        /// </summary>
        public void FindExistedNames(string RackSide1, string RackSide2, string RackSide3, out bool RNs1, out bool RVs1, out bool RNs2, out bool RVs2, out string RNs2_SIZE, out string RNs2_DEPTH, out bool RNs3, out bool RVs3, out string RNs3_SIZE, out string RNs3_DEPTH)
        {
            // Every out parameter is set before the early return, as C# requires, so a missing
            // document yields all false and empty values.
            RNs1 = false;
            RVs1 = false;
            RNs2 = false;
            RVs2 = false;
            RNs3 = false;
            RVs3 = false;
            RNs2_SIZE = "";
            RNs3_SIZE = "";
            RNs2_DEPTH = "";
            RNs3_DEPTH = "";
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            var db = doc.Database;
            var editor = doc.Editor;
            
            // The name is read once and compared with Equals, so the match is case-sensitive and
            // exact.
            string Name = RackName_Textbox.Text;
            // The document is locked around all three read transactions so the database can be
            // read from the dialog.
            using (doc.LockDocument())
            {
                //-----------------------------
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {

                    BlockTable bt1 = (BlockTable)tr.GetObject(db.BlockTableId,
                                             OpenMode.ForRead);
                    BlockTableRecord btr1 =
                            tr.GetObject(bt1[BlockTableRecord.ModelSpace],
                                             OpenMode.ForRead) as BlockTableRecord;


                    // Every model-space object is opened. Only block references are examined,
                    // because only they carry attribute references.
                    foreach (ObjectId id in btr1)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity is BlockReference)
                        {

                            bool RackNameExists = false;
                            bool RackViewExists = false;
                            BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                            AttributeCollection attCol = br.AttributeCollection;
                            foreach (ObjectId singleAttID in attCol)
                            {
                                DBObject headerObj = tr.GetObject(singleAttID, OpenMode.ForRead);
                                AttributeReference attrf = headerObj as AttributeReference;
                                // Tag and value must both match on the same attribute. A block
                                // with RACKNAME "R1" and RACKVIEW "FRONT" sets both flags when the
                                // name is R1 and RackSide1 is FRONT.
                                if (attrf.Tag.Equals("RACKNAME") & attrf.TextString.Equals(Name))
                                {
                                    RackNameExists = true;

                                }
                                if (attrf.Tag.Equals("RACKVIEW") & attrf.TextString.Equals(RackSide1))
                                {
                                    RackViewExists = true;
                                }

                            }
                            // A block matching both name and view stops the scan with both flags
                            // true.
                            if (RackNameExists & RackViewExists)
                            {
                                RNs1 = RackNameExists;
                                RVs1 = RackViewExists;


                                break;
                            }
                            // Without a match, the flags are overwritten for every block examined,
                            // so after a full scan they hold the last block's results. They cannot
                            // both be true unless that block matched.
                            RNs1 = RackNameExists;
                            RVs1 = RackViewExists;
                        }

                    }
                    // Committing a transaction that only read objects changes nothing; it just
                    // ends the transaction.
                    tr.Commit();
                }
                //---------------------------
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {

                    BlockTable bt2 = (BlockTable)tr.GetObject(db.BlockTableId,
                                             OpenMode.ForRead);
                    BlockTableRecord btr2 =
                            tr.GetObject(bt2[BlockTableRecord.ModelSpace],
                                             OpenMode.ForRead) as BlockTableRecord;


                    foreach (ObjectId id in btr2)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity is BlockReference)
                        {

                            bool RackNameExists = false;
                            bool RackViewExists = false;
                            string RackSize = "";
                            string RackDepth = "";
                            BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                            AttributeCollection attCol = br.AttributeCollection;
                            
                            foreach (ObjectId singleAttID in attCol)
                            {
                                DBObject headerObj = tr.GetObject(singleAttID, OpenMode.ForRead);
                                AttributeReference attrf = headerObj as AttributeReference;
                                if (attrf.Tag.Equals("RACKNAME") & attrf.TextString.Equals(Name))
                                {
                                    RackNameExists = true;

                                }
                                if (attrf.Tag.Equals("RACKVIEW") & attrf.TextString.Equals(RackSide2))
                                {
                                    RackViewExists = true;
                                }
                                // SIZE and DEPTH are captured from every block examined, but they
                                // are copied out only when this block matched both name and view.
                                if (attrf.Tag.Equals("SIZE"))
                                {
                                    RackSize = attrf.TextString;
                                }
                                if (attrf.Tag.Equals("DEPTH"))
                                {
                                    RackDepth = attrf.TextString;
                                }
                            }
                            // Unlike the first pass, the outputs are set only on a full match, so
                            // they stay false and empty when nothing matches.
                            if (RackNameExists & RackViewExists)
                            {
                                RNs2 = RackNameExists;
                                RVs2 = RackViewExists;
                                RNs2_SIZE = RackSize;
                                RNs2_DEPTH = RackDepth;
                                break;
                            }
                        }

                    }
                    tr.Commit();
                }
                //-----------------------------
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {

                    BlockTable bt3 = (BlockTable)tr.GetObject(db.BlockTableId,
                                             OpenMode.ForRead);
                    BlockTableRecord btr3 =
                            tr.GetObject(bt3[BlockTableRecord.ModelSpace],
                                             OpenMode.ForRead) as BlockTableRecord;


                    foreach (ObjectId id in btr3)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity is BlockReference)
                        {

                            bool RackNameExists = false;
                            bool RackViewExists = false;
                            string RackSize = "";
                            string RackDepth = "";
                            BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                            AttributeCollection attCol = br.AttributeCollection;

                            foreach (ObjectId singleAttID in attCol)
                            {
                                DBObject headerObj = tr.GetObject(singleAttID, OpenMode.ForRead);
                                AttributeReference attrf = headerObj as AttributeReference;
                                if (attrf.Tag.Equals("RACKNAME") & attrf.TextString.Equals(Name))
                                {
                                    RackNameExists = true;

                                }
                                if (attrf.Tag.Equals("RACKVIEW") & attrf.TextString.Equals(RackSide3))
                                {
                                    RackViewExists = true;
                                }
                                if (attrf.Tag.Equals("SIZE"))
                                {
                                    RackSize = attrf.TextString;
                                }
                                if (attrf.Tag.Equals("DEPTH"))
                                {
                                    RackDepth = attrf.TextString;
                                }

                            }
                            if (RackNameExists & RackViewExists)
                            {
                                RNs3 = RackNameExists;
                                RVs3 = RackViewExists;
                                RNs3_SIZE = RackSize;
                                RNs3_DEPTH = RackDepth;
                                break;
                            }
                        }

                    }
                    tr.Commit();
                }
            }
        }
        

        /// <summary>
        /// Left empty; the click handlers read RackName_CheckBox.Checked directly each time.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void Front_Click(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            double checkedDepth;
            // A depth that is not a number, such as "1.2.3", makes the click do nothing, with no
            // message shown.
            if (!double.TryParse(RackDepth_Textbox.Text, out checkedDepth))
                return;
            // The form is hidden while the view is drawn and shown again at the end of the method.
            Hide();
            bool isInches = inches_RBTN.Checked;
            // This local NameOfRack hides the static field of the same name, which is left
            // unchanged.
            string NameOfRack = RackName_Textbox.Text;
            // Quantity is not empty here, because the button is enabled only when it is filled,
            // and its KeyPress handler admits only digits.
            double Quantity = Convert.ToDouble(Quantity_Textbox.Text);
            string RackDepthStr = RackDepth_Textbox.Text;
            string inchesStr = mmToInches();
            // The millimetre depth is divided by 10 and rounded to a whole number: 609.6 becomes
            // 60.96 and then 61. Math.Round rounds halves to even, so 605 becomes 60.5 and then
            // 60.
            double RackDepth = Math.Round(Convert.ToDouble(inchesStr) / 10);
            
            // The 19-inch radio gives a width of 48.3 and the 10-inch radio gives 25.4. The value
            // is kept in the static RackWidth field, shared by every instance of the form.
            if (FullRack_Radio.Checked == true)
            {
                RackWidth = 48.3;
            } else
            {
                RackWidth = 25.4;
            }
            if (RackName_CheckBox.Checked == true)
            {
                bool RNs1 = false; bool RVs1 = false;
                bool RNs2 = false; bool RVs2 = false; string RNs2_SIZE = ""; string RNs2_DEPTH = "";
                bool RNs3 = false; bool RVs3 = false; string RNs3_SIZE = ""; string RNs3_DEPTH = "";

                // The view being drawn is passed first, so RNs1 and RVs1 describe this view. The
                // other two views' results are not used.
                FindExistedNames("FRONT", "REAR", "SIDE", out RNs1, out RVs1, out RNs2, out RVs2, out RNs2_SIZE, out RNs2_DEPTH, out RNs3, out RVs3, out RNs3_SIZE, out RNs3_DEPTH);
                // == binds tighter than &, so this reads as RNs1 & (RVs1 == true), which is true
                // only when both flags are true.
                if (RNs1 & RVs1 == true)
                {
                    System.Windows.Forms.MessageBox.Show("Front View of " + NameOfRack + " " + "already exists in your drawing. Please, choose another Rack Name or Rack View.", "Attention!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else 
               {
                    // Receives the rounded depth, the raw depth text and the inches flag, plus the
                    // shared UnitSize of 4.4 and the width chosen above.
                    RackFront Rack = new RackFront(Quantity, NameOfRack, UnitSize, RackWidth, RackDepth, isInches, RackDepthStr);

                }
             } else
            {
                RackFront Rack = new RackFront(Quantity, NameOfRack, UnitSize, RackWidth, RackDepth, isInches, RackDepthStr);
            }
            Show();
        }

        /// <summary>
        /// Same flow as Front_Click, but REAR is the view checked for duplicates and RackRear draws
        /// it.
        /// </summary>
        private void Rear_Click(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            double checkedDepth;
            if (!double.TryParse(RackDepth_Textbox.Text, out checkedDepth))
                return;
            Hide();
            bool isInches = inches_RBTN.Checked;
            string NameOfRack = RackName_Textbox.Text;
            double Quantity = Convert.ToDouble(Quantity_Textbox.Text);
            string RackDepthStr = RackDepth_Textbox.Text;

            string inchesStr = mmToInches();
            double RackDepth = Math.Round(Convert.ToDouble(inchesStr) / 10);

            if (FullRack_Radio.Checked == true)
            {
                RackWidth = 48.3;
            }
            else
            {
                RackWidth = 25.4;
            }
            if (RackName_CheckBox.Checked == true)
            {
                bool RNs1 = false; bool RVs1 = false;
                bool RNs2 = false; bool RVs2 = false; string RNs2_SIZE = ""; string RNs2_DEPTH = "";
                bool RNs3 = false; bool RVs3 = false; string RNs3_SIZE = ""; string RNs3_DEPTH = "";

                FindExistedNames("REAR", "FRONT", "SIDE", out RNs1, out RVs1, out RNs2, out RVs2, out RNs2_SIZE, out RNs2_DEPTH, out RNs3, out RVs3, out RNs3_SIZE, out RNs3_DEPTH);
                if (RNs1 & RVs1 == true)
                {
                    System.Windows.Forms.MessageBox.Show("Rear View of " + NameOfRack + " " + "already exists in your drawing. Please, choose another Rack Name or Rack View.", "Attention!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else
                {
                    RackRear Rack = new RackRear(Quantity, NameOfRack, UnitSize, RackWidth, RackDepth, isInches, RackDepthStr);
                }
            }
            else 
            {
                RackRear Rack = new RackRear(Quantity, NameOfRack, UnitSize, RackWidth, RackDepth, isInches, RackDepthStr);
            }
             Show();
        }

        /// <summary>
        /// Same flow as Front_Click, but RackWidth is neither set nor passed. SIDE is checked for
        /// duplicates.
        /// </summary>
        private void Side_Click(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            double checkedDepth;
            if (!double.TryParse(RackDepth_Textbox.Text, out checkedDepth))
                return;
            Hide();
            bool isInches = inches_RBTN.Checked;
            string NameOfRack = RackName_Textbox.Text;
            double Quantity = Convert.ToDouble(Quantity_Textbox.Text);
            string RackDepthStr = RackDepth_Textbox.Text;

            string inchesStr = mmToInches();
            double RackDepth = Math.Round(Convert.ToDouble(inchesStr) / 10);

            if (RackName_CheckBox.Checked == true)
            {
                bool RNs1 = false; bool RVs1 = false;
                bool RNs2 = false; bool RVs2 = false; string RNs2_SIZE = ""; string RNs2_DEPTH = "";
                bool RNs3 = false; bool RVs3 = false; string RNs3_SIZE = ""; string RNs3_DEPTH = "";

                FindExistedNames("SIDE", "FRONT", "REAR", out RNs1, out RVs1, out RNs2, out RVs2, out RNs2_SIZE, out RNs2_DEPTH, out RNs3, out RVs3, out RNs3_SIZE, out RNs3_DEPTH);
                if (RNs1 & RVs1 == true)
                {
                    System.Windows.Forms.MessageBox.Show("Side View of " + NameOfRack + " " + "already exists in your drawing. Please, choose another Rack Name or Rack View.", "Attention!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else
                {
                    // The rounded depth fills both the fourth and the fifth constructor arguments.
                    RackSide Rack = new RackSide(Quantity, NameOfRack, UnitSize, RackDepth, RackDepth, isInches, RackDepthStr);
                }
            } else
            {
                RackSide Rack = new RackSide(Quantity, NameOfRack, UnitSize, RackDepth, RackDepth, isInches, RackDepthStr);
            }
            Show();
        }

        /// <summary>
        /// All four input events call the three SetButton methods, so the buttons always reflect
        /// the current state of the fields.
        /// </summary>
        private void RackDepth_Textbox_TextChanged(object sender, EventArgs e)
        {
            SetButtonFront();
            SetButtonSide();
            SetButtonRear();
        }

        /// <summary>
        /// Only digits and control keys such as Backspace reach the box, which together with
        /// MaxLength 3 limits typed quantities to 999.
        /// </summary>
        private void Quantity_Textbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Digits, control keys and dots are allowed. Several dots can be typed, and such text then
        /// fails the TryParse in the click handlers.
        /// </summary>
        private void RackDepth_Textbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar)
                && !char.IsDigit(e.KeyChar)
                && e.KeyChar != '.')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The three SetButton methods test the same condition: name, quantity and depth are
        /// non-empty, and one of the width radios is checked.
        /// </summary>
        private void SetButtonFront()
        {
            if (RackName_Textbox.Text != "" && Quantity_Textbox.Text != "" && RackDepth_Textbox.Text != "" && (FullRack_Radio.Checked == true || HalfRack_Radio.Checked == true))
            {
                Front.Enabled = true;
            }
            else
            {
                Front.Enabled = false;
            }
        }
        private void SetButtonSide()
        {
            if (RackName_Textbox.Text != "" && Quantity_Textbox.Text != "" && RackDepth_Textbox.Text != "" && (FullRack_Radio.Checked == true || HalfRack_Radio.Checked == true))
            {
                Side.Enabled = true;
            }
            else
            {
                Side.Enabled = false;
            }
        }
        private void SetButtonRear()
        {
            if (RackName_Textbox.Text != "" && Quantity_Textbox.Text != "" && RackDepth_Textbox.Text != "" && (FullRack_Radio.Checked == true || HalfRack_Radio.Checked == true))
            {
                Rear.Enabled = true;
            }
            else
            {
                Rear.Enabled = false;
            }
        }

        private void RackName_Textbox_TextChanged(object sender, EventArgs e)
        {
            SetButtonFront();
            SetButtonSide();
            SetButtonRear();
        }

        private void Quantity_Textbox_TextChanged(object sender, EventArgs e)
        {
            SetButtonFront();
            SetButtonSide();
            SetButtonRear();
        }

        private void FullRack_Radio_CheckedChanged(object sender, EventArgs e)
        {
            SetButtonFront();
            SetButtonSide();
            SetButtonRear();
        }

        private void HalfRack_Radio_CheckedChanged(object sender, EventArgs e)
        {
            SetButtonFront();
            SetButtonSide();
            SetButtonRear();
        }

        /// <summary>
        /// Rack names may contain letters, digits and dots only. Spaces and other symbols are
        /// blocked as they are typed.
        /// </summary>
        private void RackName_Textbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsControl(e.KeyChar) || e.KeyChar == '.' || char.IsLetter(e.KeyChar) || char.IsDigit(e.KeyChar)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Left empty; all setup happens in the constructor.
        /// </summary>
        private void DrawRack_Load(object sender, EventArgs e)
        {

        }
    }
}
