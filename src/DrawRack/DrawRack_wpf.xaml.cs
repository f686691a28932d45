/*
 * Runs a WPF palette for the rack tools inside BricsCAD. On opening it makes sure the seven layers
 * the drawing code uses exist, fills the frame row and slot lists, and restores the saved
 * millimetre/inch choice. The front, rear and side buttons read the name, unit quantity and depth
 * boxes and turn the depth into a whole number through mmToInches. When the name check box is on,
 * they ask FindExistedNames whether model space already holds a block with the same RACKNAME and
 * RACKVIEW before building the view. Most other buttons hide the window, construct a tool object
 * and show the window again. Width and unit size sit in static fields shared by every instance of
 * the palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bricscad.EditorInput;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;

using System.Windows;

using ixsato.DrawRack.Drawrack;

using Application = Bricscad.ApplicationServices.Application;

namespace DrawRack
{
    public partial class DrawRack_wpf : Window
    {

        static double UnitSize = 4.4;  // RU размер в cм + 1 мм 
        static double RackWidth;  // 48.3 cm - фронтальная ширина рэка, 2.6 cm глубина профиля
        static string NameOfRack;
        private bool forFindExistedNames;

        // Constructor
        public DrawRack_wpf()
        {
            // List of necessary layers for this program:
            List<string> layers = new List<string>
            {
                "RackBorder",
                "RackUnits",
                "RackName",
                "RackLines",
                "RackProperties",
                "RackDeviceBorder",
                "RackDeviceSysname"
            };

            // If there is no program necessary layer in user Drawing - creating them ------------------------BEGINING
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // With no active drawing the constructor returns before any layer is checked and
            // before InitializeComponent runs.
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Each layer is checked under its own document lock and transaction. The transaction
            // is committed only when a layer was added; otherwise it is disposed without commit,
            // which loses nothing because it only read the layer table.
            for (int x = 0; x < layers.Count(); x++)
            {
                using (doc.LockDocument())
                {
                    using (Transaction Tr = db.TransactionManager.StartTransaction())
                    {
                        LayerTable layerTable = Tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        // The test is by name only, so a layer of that name that already exists is
                        // kept with its current settings.
                        if (layerTable.Has(layers.ElementAt(x)) == false)
                        {
                            // The new record is given only a name, so every other layer property
                            // keeps the record's default.
                            LayerTableRecord layer = new LayerTableRecord();
                            // Assign the layer a name
                            layer.Name = layers.ElementAt(x);
                            // Upgrade the Layer table for write
                            layerTable.UpgradeOpen();
                            // Append the new layer to the Layer table and the transaction
                            ObjectId layerId = layerTable.Add(layer);
                            Tr.AddNewlyCreatedDBObject(layer, true);
                            // Commit and dispose the transaction
                            Tr.Commit();
                        }
                    }
                }
            }
            // If there is no program necessary layer in user Drawing - creating them -----------------------END

            InitializeComponent();
            // The combo boxes must be filled before any frame handler reads CB_Rows or CB_Slots.
            SetFrameRowsSlots();
            
            // The saved setting checks the millimetre button; when it is false the inch button is
            // checked instead, so one of the two is selected at start.
            mm_RBTN.IsChecked = ixsato.Properties.Settings.Default.DepthRack_mm;
            if (!ixsato.Properties.Settings.Default.DepthRack_mm)
            {
                inches_RBTN.IsChecked = true;
            }

        }


        // Buttons on wpf replies on:
        // Front drawing :
        private void Front_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            // The window is hidden while the drawing code runs. Every path that leaves the method
            // after this point calls Show again, including both parse failures.
            Hide();
            // The initial true is overwritten at once. DepthMeasure ends up as the inch button's
            // nullable checked state, which the view classes receive unchanged.
            bool? DepthMeasure = true;
            #region local variables from user inputs = inches_RBTN, RackName_Textbox, Quantity_Textbox, RackDepth_Textbox

            // СИСТЕМА ИЗМЕРЕНИЙ (мм / дюймы), in drawing in Inches or in Millimeters
            DepthMeasure = inches_RBTN.IsChecked;

            // Имя Стойки!!!
            string NameOfRack1 = RackName_Textbox.Text;
            #endregion

            // A missing or non-numeric quantity ends the click quietly: the window comes back and
            // nothing is drawn.
            if (!double.TryParse(Quantity_Textbox.Text, out double Quantity)) { Show(); return; }

            // Глубина стойки (шаг установки держателей крепления
            string RackDepth = RackDepth_Textbox.Text;
            // mmToInches returns the depth in millimetres, multiplying inch input by 25.4, and
            // dividing by ten then rounding gives a whole number. For example 600 becomes 60, and
            // 24 typed in inch mode becomes 609.6, then 60.96, then 61. The raw text in RackDepth
            // is passed on separately, exactly as typed.
            string rd_inch = mmToInches();
            if (!double.TryParse(rd_inch, out double RDValue)) { Show(); return; }
            // Math.Round with no mode rounds halves to even, so a depth of 605 gives 60 while 615
            // gives 62.
            double RDINCHES = Math.Round(RDValue / 10, 0);

            // A full rack uses 48.3 and any other choice 25.4. The value goes into the shared
            // static field before the view is built.
            if (FullRack_Radio.IsChecked.GetValueOrDefault())
            {
                RackWidth = 48.3;
            }
            else
            {
                RackWidth = 25.4;
            }

            // The duplicate check runs only when the name check box is ticked. Otherwise the view
            // is drawn even if a block with the same name and view is already there.
            if (RackName_CheckBox.IsChecked.GetValueOrDefault())
            {
                // FRONT is the view being tested, so RNs1 and RVs1 describe it. The REAR and SIDE
                // results are filled in but not read here.
                FindExistedNames("FRONT", "REAR", "SIDE",
                    // out for function
                    out bool RNs1, out bool RVs1, out bool RNs2, out bool RVs2, out string RNs2_SIZE, out string RNs2_DEPTH,
                    out bool RNs3, out bool RVs3, out string RNs3_SIZE, out string RNs3_DEPTH);

                // Both flags come from the same block reference, because FindExistedNames stops at
                // the first block that carries both this rack name and the FRONT view.
                if (RNs1 && RVs1)
                {
                    MessageBox.Show("Front View of " + NameOfRack1 + " already exists in your drawing. Please, " +
                        "choose another Rack Name or Rack View.", "Attention!");
                }
                else
                {
                    // The object is created only for what its constructor does; the reference is
                    // not used afterwards.
                    RackFront rFront = new RackFront(Quantity, NameOfRack1, UnitSize, RackWidth, RDINCHES, DepthMeasure, RackDepth);
                }
            }
            else
            {
                RackFront rFront = new RackFront(Quantity, NameOfRack1, UnitSize, RackWidth, RDINCHES, DepthMeasure, RackDepth);
            }

            Show();
        }

        // Side drawing:
        private void Side_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Hide();
            bool? DepthMeasure = true;
            #region local variables from user inputs = inches_RBTN, RackName_Textbox, Quantity_Textbox, RackDepth_Textbox

            // СИСТЕМА ИЗМЕРЕНИЙ (мм / дюймы), in drawing in Inches or in Millimeters
            DepthMeasure = inches_RBTN.IsChecked;

            // Имя Стойки!!!
            string NameOfRack1 = RackName_Textbox.Text;

            // Same parsing as the front view: a bad quantity or depth restores the window without
            // drawing.
            if (!double.TryParse(Quantity_Textbox.Text, out double Quantity)) { Show(); return; }

            // Глубина стойки (шаг установки держателей крепления
            string RackDepth = RackDepth_Textbox.Text;
            string rd_inch = mmToInches();
            if (!double.TryParse(rd_inch, out double RDValue)) { Show(); return; }
            double RDINCHES = Math.Round(RDValue / 10, 0);
            #endregion
            
            if (RackName_CheckBox.IsChecked.GetValueOrDefault())
            {
                // SIDE goes first so that RNs1 and RVs1 refer to the side view.
                FindExistedNames("SIDE", "FRONT", "REAR",
                    // out for function
                    out bool RNs1, out bool RVs1, out bool RNs2, out bool RVs2, out string RNs2_SIZE, out string RNs2_DEPTH,
                    out bool RNs3, out bool RVs3, out string RNs3_SIZE, out string RNs3_DEPTH);

                if (RNs1 && RVs1)
                {
                    MessageBox.Show("Side View of " + NameOfRack1 + " already exists in your drawing. Please, " +
                        "choose another Rack Name or Rack View.", "Attention!");
                }
                else
                {
                    // Unlike front and rear, no width is chosen here. RDINCHES is passed in both
                    // the fourth and fifth positions, and RackWidth keeps whatever value an
                    // earlier button set.
                    RackSide RackSideVar1 = new RackSide(Quantity, NameOfRack1, UnitSize, RDINCHES, RDINCHES, DepthMeasure, RackDepth);
                }
            }
            else
            {
                RackSide RackSideVar1 = new RackSide(Quantity, NameOfRack1, UnitSize, RDINCHES, RDINCHES, DepthMeasure, RackDepth);
            }

            Show();
        }

        // Rear Drawing:
        private void Rear_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Hide();
            bool? DepthMeasure = true;
            #region local variables from user inputs = inches_RBTN, RackName_Textbox..

            // СИСТЕМА ИЗМЕРЕНИЙ (мм / дюймы), in drawing in Inches or in Millimeters
            DepthMeasure = inches_RBTN.IsChecked;

            // Имя Стойки!!!
            string NameOfRack1 = RackName_Textbox.Text;

            if (!double.TryParse(Quantity_Textbox.Text, out double Quantity)) { Show(); return; }

            // Глубина стойки (шаг установки держателей крепления
            string RackDepth = RackDepth_Textbox.Text;
            string rd_inch = mmToInches();
            if (!double.TryParse(rd_inch, out double RDValue)) { Show(); return; }
            double RDINCHES = Math.Round(RDValue / 10, 0);

            // Same width rule as the front view.
            if (FullRack_Radio.IsChecked.GetValueOrDefault())
            {
                RackWidth = 48.3;
            }
            else
            {
                RackWidth = 25.4;
            }
            #endregion

            if (RackName_CheckBox.IsChecked.GetValueOrDefault())
            {
                // REAR is tested; FRONT and SIDE fill the second and third outputs, which are not
                // read here.
                FindExistedNames("REAR", "FRONT", "SIDE",
                    // out for function
                    out bool RNs1, out bool RVs1, out bool RNs2, out bool RVs2, out string RNs2_SIZE, out string RNs2_DEPTH,
                    out bool RNs3, out bool RVs3, out string RNs3_SIZE, out string RNs3_DEPTH);

                if (RNs1 && RVs1)
                {
                    MessageBox.Show("Rear View of " + NameOfRack1 + " already exists in your drawing. Please, " +
                        "choose another Rack Name or Rack View.", "Attention!");
                }
                else
                {
                    RackRear Rear = new RackRear(Quantity, NameOfRack1, UnitSize, RackWidth, RDINCHES, DepthMeasure, RackDepth);
                }
            }
            else
            {
                RackRear Rear = new RackRear(Quantity, NameOfRack1, UnitSize, RackWidth, RDINCHES, DepthMeasure, RackDepth);
            }

            Show();
        }

        // CheckBox_rrears RackNameCheckBox 
        private void RackName_CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The depth is returned as text so callers can run it through double.TryParse, which also
        /// makes an empty or unparsable box fail their check. ToString and TryParse both use the
        /// current culture, so the decimal separator round-trips.
        /// </summary>
        private string mmToInches()
        {
            string RDInches = "";

            // In inch mode the typed value is converted by 25.4 and rounded to one decimal; in
            // millimetre mode the text is returned unchanged, so an empty box gives an empty
            // string in either mode.
            if (inches_RBTN.IsChecked.GetValueOrDefault())
            {
                RDInches = double.TryParse(RackDepth_Textbox.Text, out double inches) ? Math.Round(inches * 25.4, 1).ToString() : "";    // if it's real inches
            }
            else
            {
                RDInches = RackDepth_Textbox.Text; // if it's inches in real ty RU for work in Bricscad
            }

            return RDInches;
        }


        // Method Find in drawing existed RackNames and/or RackViews
        public void FindExistedNames(string RackSide1, string RackSide2, string RackSide3,
            // out for function
            out bool RNs1, out bool RVs1, out bool RNs2, out bool RVs2, out string RNs2_SIZE, out string RNs2_DEPTH,
            out bool RNs3, out bool RVs3, out string RNs3_SIZE, out string RNs3_DEPTH)
        {
            // Every out parameter is set first because each must be assigned before the early
            // return on a missing document. The defaults mean not found, with empty size and
            // depth.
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

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // The rack name is read straight from the text box rather than passed in, so all three
            // passes use the name currently typed.
            string RN = RackName_Textbox.Text;

            // One document lock covers all three passes. Each pass walks model space in its own
            // transaction that only reads.
            using (doc.LockDocument())
            {
                using (Transaction trR1 = db.TransactionManager.StartTransaction())
                {
                    BlockTable table = (BlockTable)trR1.GetObject(db.BlockTableId, OpenMode.ForRead);

                    BlockTableRecord record = (BlockTableRecord)(table[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead));

                    // Every model-space entity is opened, but only block references are examined.
                    foreach (ObjectId id in record)
                    {
                        Entity Ent = null;

                        Ent = trR1.GetObject(id, OpenMode.ForRead) as Entity;

                        if (Ent is BlockReference)
                        {
                            bool rackNeeded = false;
                            bool rackViewNeeded = false;

                            BlockReference RefFromSelTr = (BlockReference)trR1.GetObject(id, OpenMode.ForRead);

                            AttributeCollection attCol = RefFromSelTr.AttributeCollection;

                            foreach (ObjectId subID in attCol)
                            {
                                DBObject dbo = trR1.GetObject(subID, OpenMode.ForRead);
                                AttributeReference attRef = dbo as AttributeReference;

                                // A block counts only if it has a RACKNAME attribute equal to the
                                // typed name and a RACKVIEW attribute equal to the requested view.
                                // The comparison is exact and case-sensitive, and the order of the
                                // attributes does not matter.
                                if (attRef.Tag.Equals("RACKNAME") && attRef.TextString.Equals(RN))
                                {
                                    rackNeeded = true;
                                }
                                if (attRef.Tag.Equals("RACKVIEW") && attRef.TextString.Equals(RackSide1))
                                {
                                    rackViewNeeded = true;
                                }
                            }
                            // On a match the loop stops so the pair is kept. Otherwise the flags
                            // take this block's values, so if no block matches they describe the
                            // last block reference seen.
                            if (rackNeeded && rackViewNeeded)
                            {
                                RNs1 = rackNeeded;
                                RVs1 = rackViewNeeded;
                                break;
                            }
                            else
                            {
                                RNs1 = rackNeeded;
                                RVs1 = rackViewNeeded;
                            }
                        }
                    }
                    // Committing ends the read-only transaction without changing the drawing.
                    trR1.Commit();
                }

                // The second pass repeats the search for RackSide2 and also records the matching
                // block's SIZE and DEPTH text. Unlike the first pass, its outputs change only on a
                // match.
                using (Transaction trR2 = db.TransactionManager.StartTransaction())
                {
                    BlockTable table = (BlockTable)trR2.GetObject(db.BlockTableId, OpenMode.ForRead);

                    BlockTableRecord record = (BlockTableRecord)(table[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead));

                    foreach (ObjectId id in record)
                    {
                        Entity Ent = null;

                        Ent = trR2.GetObject(id, OpenMode.ForRead) as Entity;

                        if (Ent is BlockReference)
                        {
                            bool rackNeeded = false;
                            bool rackViewNeeded = false;
                            string rackSize = "";
                            string rackDepth = "";

                            BlockReference RefFromSelTr = (BlockReference)trR2.GetObject(id, OpenMode.ForRead);

                            AttributeCollection attCol = RefFromSelTr.AttributeCollection;

                            foreach (ObjectId subID in attCol)
                            {
                                DBObject dbo = trR2.GetObject(subID, OpenMode.ForRead);
                                AttributeReference attRef = dbo as AttributeReference;

                                if (attRef.Tag.Equals("RACKNAME") && attRef.TextString.Equals(RN))
                                {
                                    rackNeeded = true;
                                }
                                if (attRef.Tag.Equals("RACKVIEW") && attRef.TextString.Equals(RackSide2))
                                {
                                    rackViewNeeded = true;
                                }
                                // SIZE and DEPTH are read from each block examined but copied out
                                // only for the block that matches. They are reset per block, so
                                // values from a block that does not match never reach the caller.
                                if (attRef.Tag.Equals("SIZE"))
                                {
                                    rackSize = attRef.TextString;
                                }
                                if (attRef.Tag.Equals("DEPTH"))
                                {
                                    rackDepth = attRef.TextString;
                                }
                            }
                            if (rackNeeded && rackViewNeeded)
                            {
                                RNs2 = rackNeeded;
                                RVs2 = rackViewNeeded;
                                RNs2_SIZE = rackSize;
                                RNs2_DEPTH = rackDepth;
                                break;
                            }
                        }
                    }
                    trR2.Commit();
                }

                // The third pass is the same search for RackSide3 and fills the RNs3 outputs.
                using (Transaction trR3 = db.TransactionManager.StartTransaction())
                {
                    BlockTable table = (BlockTable)trR3.GetObject(db.BlockTableId, OpenMode.ForRead);

                    BlockTableRecord record = (BlockTableRecord)(table[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead));

                    foreach (ObjectId id in record)
                    {
                        Entity Ent = null;

                        Ent = trR3.GetObject(id, OpenMode.ForRead) as Entity;

                        if (Ent is BlockReference)
                        {
                            bool rackNeeded = false;
                            bool rackViewNeeded = false;
                            string rackSize = "";
                            string rackDepth = "";

                            BlockReference RefFromSelTr = (BlockReference)trR3.GetObject(id, OpenMode.ForRead);

                            AttributeCollection attCol = RefFromSelTr.AttributeCollection;

                            foreach (ObjectId subID in attCol)
                            {
                                DBObject dbo = trR3.GetObject(subID, OpenMode.ForRead);
                                AttributeReference attRef = dbo as AttributeReference;

                                if (attRef.Tag.Equals("RACKNAME") && attRef.TextString.Equals(RN))
                                {
                                    rackNeeded = true;
                                }
                                if (attRef.Tag.Equals("RACKVIEW") && attRef.TextString.Equals(RackSide3))
                                {
                                    rackViewNeeded = true;
                                }
                                if (attRef.Tag.Equals("SIZE"))
                                {
                                    rackSize = attRef.TextString;
                                }
                                if (attRef.Tag.Equals("DEPTH"))
                                {
                                    rackDepth = attRef.TextString;
                                }
                            }
                            if (rackNeeded && rackViewNeeded)
                            {
                                RNs3 = rackNeeded;
                                RVs3 = rackViewNeeded;
                                RNs3_SIZE = rackSize;
                                RNs3_DEPTH = rackDepth;
                                break;
                            }
                        }
                    }
                    trR3.Commit();
                }

            }
        }

        private void FillRack_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null) return; 
            
            Hide();

            // Same hide, construct and show pattern as the view buttons, with no input read from
            // the window.
            FRack fr = new FRack();

            Show();

        }

        // Opens a hyperlink in the default browser:
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // The link's full address is handed to Process.Start. Any exception is turned into
                // a message box, and the event is marked handled either way so it stops routing.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (System.Exception)
            {
                MessageBox.Show("Sorry, " + e.Uri.ToString() + " is not available now :(");
                e.Handled = true;
            }
        }

        private void MoveAtt_BTN_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Hide();

            // Same pattern as FillRack_Click.
            MoveAttInBlock ma = new MoveAttInBlock();

            Show();
        }

        private void DF_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Hide();

            // Constructed with no argument; CDV_Click below builds the same type with a mode
            // string.
            DrawFree dfr = new DrawFree();

            Show();

        }

        private void CDV_Click(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Hide();

            // Same DrawFree type as DF_Click, but constructed with a mode string.
            DrawFree dfr = new DrawFree("ChangeDeviceView");

            Show();

        }

        // Block symbol space in Rack Name textbox:
        private void RackName_Textbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is refused here by key. The rack name box has no text-input filter, so every
            // other typed character is accepted.
            if (e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;
        }

        // Block symbol space in Quantity textbox:
        private void Quantity_Textbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is refused here, and the text-input filter below refuses everything else
            // except digits.
            if (e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;
        }

        // Block symbol space in RackDepth textbox:
        private void RackDepth_Textbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;
        }

        // Block non digits in Quantity RU textbox:
        private void Quantity_Textbox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is tested. Control characters pass and
            // any other non-digit is refused, so a decimal point or minus sign can't be typed.
            if (!Char.IsControl(e.Text, 0) && !Char.IsDigit(e.Text, 0))
                e.Handled = true;
        }

        // Block non digits in Rack Depth textbox:
        private void RackDepth_Textbox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // With the same rule, a typed depth is a whole number of millimetres or inches.
            if (!Char.IsControl(e.Text, 0) && !Char.IsDigit(e.Text, 0))
                e.Handled = true;
        }

        /// <summary>
        /// Stores the unit choice so the next palette starts with it. A null checked state leaves
        /// the stored value as it was, and Save runs on every click.
        /// </summary>
        private void RB_DepthOfRack_Click(object sender, RoutedEventArgs e)
        {
            if (this.mm_RBTN.IsChecked == false)
            {
                ixsato.Properties.Settings.Default.DepthRack_mm = false;
            }
            else
            {
                if (this.mm_RBTN.IsChecked.GetValueOrDefault())
                {
                    ixsato.Properties.Settings.Default.DepthRack_mm = true;
                }
            }

            ixsato.Properties.Settings.Default.Save();
        }

        // Frame add slots click:
        private void BTN_MakeFrame_Click(object sender, RoutedEventArgs e)
        {
            // Checking documents
            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null) return;

            // The combo boxes hold the text of 1 to 8 rows and 1 to 32 slots from
            // SetFrameRowsSlots, starting at 1, and the selected text is converted to an int.
            int slots = Convert.ToInt32(CB_Slots.Text);
            int rows = Convert.ToInt32(CB_Rows.Text);
            string slotsDirection = "";

            // A vertical slot layout is sent as V and any other choice as H.
            if (RB_Slot_VA.IsChecked.GetValueOrDefault())
            {
                slotsDirection = "V";
            }
            else
            {
                slotsDirection = "H";
            }

            // The window is hidden only after every input has been read.
            Hide();


            DrawFrame drFr = new DrawFrame(slots, rows, slotsDirection);

            Show();
        }

        // Frame fill click:
        private void BTN_FillFrame_Click(object sender, RoutedEventArgs e)
        {
            // Checking documents
            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null) return;

            Hide();

            FFrame fillFr = new FFrame();

            // UpdateScreen redraws the drawing view after FFrame's constructor returns and before
            // the window reappears.
            doc.Editor.UpdateScreen();

            Show();

        }

        /// <summary>
        /// Fills both combo boxes with the text of the numbers 1 to 8 for rows and 1 to 32 for
        /// slots, then selects the first entry, 1, in each.
        /// </summary>
        private void SetFrameRowsSlots()
        {
            int rows = 8;
            int slots = 32;
            

            for (int i = 1; i <= rows; i++)
            {
                CB_Rows.Items.Add(i.ToString());
            }

            for (int i = 1; i <= slots; i++)
            {
                CB_Slots.Items.Add(i.ToString());
            }

            CB_Rows.SelectedIndex = 0;
            CB_Slots.SelectedIndex = 0;
        }

        // Frame data hand up from HUH input:
        private void BTN_HUH_Slots_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the drawing buttons, this handler and the two below it do not check for an
            // active document before hiding.
            Hide();

            HUH_Slots hu = new HUH_Slots();

            Show();
        }

        private void BTN_Change_Text_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            TextProperties tp = new TextProperties();

            // The window reappears through ShowDialog rather than Show, so from here it is modal
            // and this handler returns only when it is closed.
            this.ShowDialog();
        }

        private void InsertDeviceBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            ixsato.DrawRack.Drawrack.InsertDevice id = new ixsato.DrawRack.Drawrack.InsertDevice();
            // ShowDialog blocks until the device window closes, so the palette stays hidden for
            // the whole insertion and is shown afterwards.
            id.ShowDialog();

            Show();

        }
    }
}
