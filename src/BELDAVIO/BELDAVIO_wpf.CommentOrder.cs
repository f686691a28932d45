/*
 * Maps three rows of radio buttons (Sysname, Power, Location or IP) onto four comment text boxes,
 * and stores that order as short codes in the GalririoBlockConfiguration user setting. The
 * move-comments handler reads those codes back later to preset a MoveCommGUI, then fires its
 * button on a BricsCAD selection of block references. For that reason OrderOfComments must have
 * saved an order before the codes can match the user's choice. The add-space and masks handlers
 * hide this window while another tool runs, then show it again; add-space failures are also logged
 * to a file in the temp folder. The two select-all handlers copy a master checkbox onto fourteen
 * type checkboxes and onto every custom layer item in the matching combo box.
 */
using System;
using System.IO;
using System.Windows;
using ixsato.Properties;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using DirectoryInfo = System.IO.DirectoryInfo;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : System.Windows.Window
    {
        /// <summary>
        /// Tests all 24 orders of three different kinds in rows 0 to 2; the kind no row picked
        /// always fills slot 3. Each block is a separate if, not else-if, so every block is tested,
        /// and if more than one matched, the last one's writes would remain. When two rows pick the
        /// same kind, no block matches, and the text boxes and the saved setting keep their earlier
        /// values.
        /// </summary>
        private void OrderOfComments()
        {
            // 010
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                // Text box n shows the field whose code is stored at index n below, so the display
                // and the saved order stay in step. Changing one half of any block needs the same
                // change in the other half.
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _ip;


                // Writing indexes 0 to 3 by position needs GalririoBlockConfiguration to already
                // hold at least four entries. A shorter collection throws here before anything is
                // saved.
                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                // Rows picked sys, pow and loc, so the leftover kind ip goes to slot 3, both here
                // and in TB_COMM3.
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                // Save persists the user settings so BTN_Move_Comments_Click can read the order
                // back. That handler looks up each of the first three codes among "sys", "pow",
                // "loc" and "ip", so any other spelling would make its lookup return -1 and its
                // array indexing throw.
                Settings.Default.Save();
            }

            // 014
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _ip;
                // Rows 0 and 1 match the block above, but row 2 on IP moves location into the
                // leftover slot 3.
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 021
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _pow;
                // Trace for rows sys, loc, pow: TB_COMM0 to TB_COMM3 show _sys, _loc, _pow, _ip,
                // and indexes 0 to 3 store the same four codes.
                TB_COMM3.Text = _ip;


                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                Settings.Default.Save();
            }

            // 023
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _ip;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 031
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _pow;
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 032
            if (RB_Comm0_Sysname.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                TB_COMM0.Text = _sys;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "sys";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 110
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                // With Power in row 0, rows 1 and 2 decide the rest: Sysname then Location leaves
                // IP for slot 3.
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _ip;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                Settings.Default.Save();
            }

            // 112
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _ip;
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 120
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _ip;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                Settings.Default.Save();
            }

            // 124
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _ip;
                // Sysname is the kind no row picked here, so it lands last: TB_COMM3 shows _sys
                // and index 3 stores "sys".
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                Settings.Default.Save();
            }

            // 130
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 134
            if (RB_Comm0_Power.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                TB_COMM0.Text = _pow;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "pow";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                Settings.Default.Save();
            }

            // 210
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _pow;
                // Location first, then Sysname and Power, leaves _ip for the fourth text box.
                TB_COMM3.Text = _ip;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                Settings.Default.Save();
            }

            // 213
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _ip;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 231
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _ip;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "ip";

                Settings.Default.Save();
            }

            // 234
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_IP.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _ip;
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "ip";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                Settings.Default.Save();
            }

            // 240
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 243
            if (RB_Comm0_Location.IsChecked == true && RB_Comm1_IP.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                TB_COMM0.Text = _loc;
                TB_COMM1.Text = _ip;
                TB_COMM2.Text = _pow;
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "loc";
                Settings.Default.GalririoBlockConfiguration[1] = "ip";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                Settings.Default.Save();
            }

            // 310
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                // Rows starting with IP follow the same rule, with the remaining one of sys, pow
                // and loc stored at index 3.
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _pow;
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 312
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Sysname.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _sys;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "sys";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 321
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _loc;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "loc";

                Settings.Default.Save();
            }

            // 314
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Power.IsChecked == true && RB_Comm2_Location.IsChecked == true)
            {
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _pow;
                TB_COMM2.Text = _loc;
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "pow";
                Settings.Default.GalririoBlockConfiguration[2] = "loc";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                Settings.Default.Save();
            }

            // 320
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_Sysname.IsChecked == true)
            {
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _sys;
                TB_COMM3.Text = _pow;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "sys";
                Settings.Default.GalririoBlockConfiguration[3] = "pow";

                Settings.Default.Save();
            }

            // 324
            if (RB_Comm0_IP.IsChecked == true && RB_Comm1_Location.IsChecked == true && RB_Comm2_Power.IsChecked == true)
            {
                TB_COMM0.Text = _ip;
                TB_COMM1.Text = _loc;
                TB_COMM2.Text = _pow;
                // Rows ip, loc, pow leave sys for slot 3.
                TB_COMM3.Text = _sys;


                Settings.Default.GalririoBlockConfiguration[0] = "ip";
                Settings.Default.GalririoBlockConfiguration[1] = "loc";
                Settings.Default.GalririoBlockConfiguration[2] = "pow";
                Settings.Default.GalririoBlockConfiguration[3] = "sys";

                // This is the last of the 24 blocks. Afterwards the method returns with either the
                // last matching order applied and saved, or nothing changed.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Hides this window for the drawing prompt, then asks for a selection limited by DXF group
        /// code 0 to INSERT entities, that is, block references. If the prompt ends with any status
        /// other than OK, such as a cancel, nothing else happens before the window is shown again.
        /// </summary>
        private void BTN_Move_Comments_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // MoveCommGUI realigns the picked devices' comments, given this window's saved order
            // and hidden flags in place of its own choices.
            Bricscad.EditorInput.Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Bricscad.EditorInput.PromptSelectionResult psr = ed.GetSelection(new Bricscad.EditorInput.SelectionFilter(new[] { new Teigha.DatabaseServices.TypedValue(0, "INSERT") }));
            if (psr.Status == Bricscad.EditorInput.PromptStatus.OK)
            {
                // The dialog is built around the picked object ids but is never shown here; its
                // controls are set only as input for the click raised below.
                MoveCommGUI gui = new MoveCommGUI(new Teigha.DatabaseServices.ObjectIdCollection(psr.Value.GetObjectIds()));
                // Each code's position matches the column order inside every rows entry, so
                // IndexOf turns a saved code into the radio button to check. Example: a saved
                // "loc" gives index 2, the Location button of that row.
                string[] codes = { "sys", "pow", "loc", "ip" };
                System.Windows.Controls.RadioButton[][] rows = { new[] { gui.RB_Comm0_Sysname, gui.RB_Comm0_Power, gui.RB_Comm0_Location, gui.RB_Comm0_IP },
                    new[] { gui.RB_Comm1_Sysname, gui.RB_Comm1_Power, gui.RB_Comm1_Location, gui.RB_Comm1_IP },
                    new[] { gui.RB_Comm2_Sysname, gui.RB_Comm2_Power, gui.RB_Comm2_Location, gui.RB_Comm2_IP } };
                System.Windows.Controls.CheckBox[] hidden = { gui.ChB_Comm0_Hidden, gui.ChB_Comm1_Hidden, gui.ChB_Comm2_Hidden, gui.ChB_Comm3_Hidden };
                // Four passes cover the four hidden flags, but only the first three slots have
                // radio rows, since slot 3's kind is whatever rows 0 to 2 leave over.
                // GalririoBlockConfiguration needs at least three entries and GalririoBlockHidden
                // at least four.
                for (int i = 0; i < 4; i++)
                {
                    if (i < 3) rows[i][Array.IndexOf(codes, Settings.Default.GalririoBlockConfiguration[i])].IsChecked = true;
                    // A stored "0" checks the hidden box; any other value leaves it unchecked.
                    hidden[i].IsChecked = Settings.Default.GalririoBlockHidden[i] == "0";
                }
                // RaiseEvent runs the handlers attached to the dialog's button synchronously, as a
                // user click would. So the move finishes before this window is shown again.
                gui.BTN_Move_Comments.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            this.Show();
        }
        /// <summary>
        /// Returns at once when no drawing is active, leaving the window visible. Otherwise it only
        /// constructs AddSpace.AddSpace and keeps no reference to it, so whatever that tool does
        /// happens during construction.
        /// </summary>
        private void AddSpaceBTN_Click(object sender, RoutedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }

            // Hiding before the try pairs with the finally below, so the window comes back whether
            // AddSpace finishes or throws.
            this.Hide();
            try
            {
                AddSpace.AddSpace s = new AddSpace.AddSpace();
            }
            catch (Exception ex)
            {
                // The user sees only the message text; the stack trace goes to the log file only.
                MessageBox.Show(ex.Message);

                #region Logger - Saving Exception
                // The timestamp uses the current culture's default date and time format and
                // prefixes both log lines of this entry.
                String data = DateTime.Now.ToString();
                // Logs go to a GALRIRIO subfolder of the user's temp path. The folder is created
                // on first use.
                string logfolderPath = Path.GetTempPath().ToString() + "GALRIRIO\\";

                // The log file name is fixed, so every failure from this handler adds to the same
                // file.
                string filename = "galririo_logs.txt";

                DirectoryInfo folder_up = new DirectoryInfo(logfolderPath);
                if (!folder_up.Exists)
                {
                    folder_up.Create();
                }

                // This flag becomes StreamWriter's append argument: an existing log is extended,
                // and otherwise a new file is created.
                bool fileexist = false;
                if (System.IO.File.Exists(logfolderPath + filename))
                {
                    fileexist = true;
                }
                // Encoding.Unicode writes UTF-16 little-endian, and later entries appended to the
                // file use the same encoding. If opening or writing throws, that exception leaves
                // the catch block, still passing through the finally.
                StreamWriter log = new StreamWriter(logfolderPath + filename, fileexist, System.Text.Encoding.Unicode);

                // Each failure adds two lines with the same timestamp, first the message and then
                // the stack trace.
                log.WriteLine(data + " Message: " + ex.Message);
                log.WriteLine(data + " Message: " + ex.StackTrace);

                log.Close();

                #endregion
            }
            finally
            {
                this.Show();
            }
        }


        /// <summary>
        /// ShowDialog blocks until the Masks window closes, so this window stays hidden for exactly
        /// that time and reappears afterwards.
        /// </summary>
        private void MasksBTN_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            Masks masks = new Masks();
            masks.ShowDialog();

            this.Show();


        }



        /// <summary>
        /// Copies the master box's state to fourteen Excel-import type boxes and to every
        /// CustomLayer in CustomLayerComboBox1. Only true counts as checked; an indeterminate null
        /// clears everything, just as false does.
        /// </summary>
        private void SelectAllImportExcelCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllImportExcelCheckBox.IsChecked == true)
            {
                // Setting IsChecked in code raises these boxes' Checked and Unchecked events but
                // not Click, so any Click handlers on them do not run.
                VideoDigitalImportExcelCheckBox.IsChecked = true;
                AudioDigitalImportExcelCheckBox.IsChecked = true;
                VideoAnalogImportExcelCheckBox.IsChecked = true;
                AudioAnalogImportExcelCheckBox.IsChecked = true;
                NetworkImportExcelCheckBox.IsChecked = true;
                ControlImportExcelCheckBox.IsChecked = true;
                FibreImportExcelCheckBox.IsChecked = true;
                SyncImportExcelCheckBox.IsChecked = true;
                PowerSupplyImportExcelCheckBox.IsChecked = true;
                DataImportExcelCheckBox.IsChecked = true;
                PoeImportExcelCheckBox.IsChecked = true;
                RfImportExcelCheckBox.IsChecked = true;
                HybridImportExcelCheckBox.IsChecked = true;
                IntercomImportExcelCheckBox.IsChecked = true;

                // The foreach casts each item to CustomLayer, so an item of any other type would
                // throw InvalidCastException.
                foreach (CustomLayer cl in CustomLayerComboBox1.Items)
                {
                    cl.IsSelected = true;
                }
            }
            else
            {
                VideoDigitalImportExcelCheckBox.IsChecked = false;
                AudioDigitalImportExcelCheckBox.IsChecked = false;
                VideoAnalogImportExcelCheckBox.IsChecked = false;
                AudioAnalogImportExcelCheckBox.IsChecked = false;
                NetworkImportExcelCheckBox.IsChecked = false;
                ControlImportExcelCheckBox.IsChecked = false;
                FibreImportExcelCheckBox.IsChecked = false;
                SyncImportExcelCheckBox.IsChecked = false;
                PowerSupplyImportExcelCheckBox.IsChecked = false;
                DataImportExcelCheckBox.IsChecked = false;
                PoeImportExcelCheckBox.IsChecked = false;
                RfImportExcelCheckBox.IsChecked = false;
                HybridImportExcelCheckBox.IsChecked = false;
                IntercomImportExcelCheckBox.IsChecked = false;

                foreach (CustomLayer cl in CustomLayerComboBox1.Items)
                {
                    cl.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Follows the Excel handler above, but for the fourteen DWG-import boxes and the items of
        /// CustomLayerComboBox2; neither select-all touches the other's boxes.
        /// </summary>
        private void SelectAllImportDWGsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllImportDWGsCheckBox.IsChecked == true)
            {
                VideoDigitalImportDWGsCheckBox.IsChecked = true;
                AudioDigitalImportDWGsCheckBox.IsChecked = true;
                VideoAnalogImportDWGsCheckBox.IsChecked = true;
                AudioAnalogImportDWGsCheckBox.IsChecked = true;
                NetworkImportDWGsCheckBox.IsChecked = true;
                ControlImportDWGsCheckBox.IsChecked = true;
                FibreImportDWGsCheckBox.IsChecked = true;
                SyncImportDWGsCheckBox.IsChecked = true;
                PowerSupplyImportDWGsCheckBox.IsChecked = true;
                DataImportDWGsCheckBox.IsChecked = true;
                PoeImportDWGsCheckBox.IsChecked = true;
                RfImportDWGsCheckBox.IsChecked = true;
                HybridImportDWGsCheckBox.IsChecked = true;
                IntercomImportDWGsCheckBox.IsChecked = true;

                // Every item in the second combo box gets the master state, just as the first
                // combo box's items do in the Excel handler.
                foreach (CustomLayer cl in CustomLayerComboBox2.Items)
                {
                    cl.IsSelected = true;
                }
            }
            else
            {
                VideoDigitalImportDWGsCheckBox.IsChecked = false;
                AudioDigitalImportDWGsCheckBox.IsChecked = false;
                VideoAnalogImportDWGsCheckBox.IsChecked = false;
                AudioAnalogImportDWGsCheckBox.IsChecked = false;
                NetworkImportDWGsCheckBox.IsChecked = false;
                ControlImportDWGsCheckBox.IsChecked = false;
                FibreImportDWGsCheckBox.IsChecked = false;
                SyncImportDWGsCheckBox.IsChecked = false;
                PowerSupplyImportDWGsCheckBox.IsChecked = false;
                DataImportDWGsCheckBox.IsChecked = false;
                PoeImportDWGsCheckBox.IsChecked = false;
                RfImportDWGsCheckBox.IsChecked = false;
                HybridImportDWGsCheckBox.IsChecked = false;
                IntercomImportDWGsCheckBox.IsChecked = false;

                foreach (CustomLayer cl in CustomLayerComboBox2.Items)
                {
                    cl.IsSelected = false;
                }
            }
        }
    }
}
