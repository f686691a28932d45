/*
 * Renames BELDAVIO device blocks in the active BricsCAD drawing one pick at a time: a generated
 * name goes into the SYSNAME or FRAMENAME attribute and a generated address into the IP attribute.
 * The name is prefix + index + suffix, where the index is either a zero-padded number or a letter
 * sequence; the last IP octet is the fourth mask field plus a running offset. RenameBlocks hides
 * the dialog and keeps prompting for blocks, checking each new value against every block reference
 * in model space before writing it, and advancing its counters after each pick that finds both
 * attributes. When a name is written, LOCATION attributes whose leading part equals the old name
 * are rewritten in the same transaction; the second button also carries the change to other blocks
 * with the old name and to cable labels. The input handlers restrict the text boxes and enable the
 * two buttons only while the checked options have their fields filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using static Scheme_Manager.CableList.CableLinesMethods;
using System.Text.RegularExpressions;

namespace BELDAVIO
{
    /// <summary>
    /// Логика взаимодействия для RenameSysnameAndIP_wpf.xaml
    /// </summary>
    public partial class RenameSysnameAndIP_wpf : Window
    {
        /// <summary>
        /// Old SYSNAME or FRAMENAME text of the block last read by RenameBlocks; being static, it
        /// is shared by every instance of the dialog and is overwritten on each pick before the
        /// follow-up updates read it.
        /// </summary>
        private static string ex_sysname;
        /// <summary>
        /// Old IP text of the block last read by RenameBlocks, shared and overwritten the same way
        /// as ex_sysname.
        /// </summary>
        private static string ex_ip;

        /// <summary>
        /// Starts with the uniqueness check on and a step of 1; the buttons' enabled state is then
        /// driven by CheckRenameSysnameAndIP_Buttons as fields change.
        /// </summary>
        public RenameSysnameAndIP_wpf()
        {
            InitializeComponent();


            UniqueSysnameCheckBox.IsChecked = true;
            Iterator.Text = "1";
        }

        /// <summary>
        /// Renames only the picked blocks. The index check here mirrors the one in RenameBlocks, so
        /// an index that neither starts with a letter nor parses as a whole number is reported
        /// while the dialog is still open; RenameBlocks builds its own names on every pick.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            bool findToNext = false;


            string first_letter = "";
            string sysnameLocal = "";


            int current_iterator = 0;


            if (Sysname.IsChecked == true)
            {
                // ToCharArray(0, 1) needs at least one character; CheckRenameSysnameAndIP_Buttons
                // enables the buttons only when the index is non-empty while Sysname is checked.
                string letter = Sysname_Index.Text;
                char[] index_letter = letter.ToCharArray(0, 1);
                char index_letter_char = index_letter[0];

                // Only the first character decides the mode: "b7" counts as letter mode starting
                // at "b", while "07" goes to the numeric branch.
                if (Char.IsLetter(index_letter_char))
                {
                    findToNext = true;

                    if (first_letter != "")
                    {
                        sysnameLocal = Sysname_Prefix.Text + first_letter + Sysname_Suffix.Text;
                    }
                    else
                    {
                        string current_letter = index_letter_char.ToString();
                        first_letter = current_letter;

                        sysnameLocal = Sysname_Prefix.Text + current_letter + Sysname_Suffix.Text;
                    }
                }
                else
                {
                    try
                    {
                        string s2;
                        // The "D" width is the typed length, so leading zeros survive: index "007"
                        // gives "007", and with an offset of 5 gives "012"; text that
                        // Convert.ToInt64 cannot parse, such as "7a", ends in the catch.
                        s2 = (Convert.ToInt64(Sysname_Index.Text) + current_iterator).ToString("D" + Sysname_Index.Text.Length.ToString());
                        sysnameLocal = Sysname_Prefix.Text + s2 + Sysname_Suffix.Text;
                    }
                    catch (Exception ex)
                    {
                        // Returning here leaves the dialog open and nothing in the drawing is
                        // changed.
                        MessageBox.Show("Please, check the Index. It can be only digits or only letters.");
                        return;
                    }
                }
            }

            // false limits the change to the picked blocks and the LOCATION attributes that name
            // them.
            RenameBlocks(false);
        }

        /// <summary>
        /// Same index check as button1_Click, then renames with the follow-up updates to other
        /// blocks and cable labels.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            bool findToNext = false;


            string first_letter = "";
            string sysnameLocal = "";


            int current_iterator = 0;


            if (Sysname.IsChecked == true)
            {
                string letter = Sysname_Index.Text;
                char[] index_letter = letter.ToCharArray(0, 1);
                char index_letter_char = index_letter[0];

                if (Char.IsLetter(index_letter_char))
                {
                    findToNext = true;

                    if (first_letter != "")
                    {
                        sysnameLocal = Sysname_Prefix.Text + first_letter + Sysname_Suffix.Text;
                    }
                    else
                    {
                        string current_letter = index_letter_char.ToString();
                        first_letter = current_letter;

                        sysnameLocal = Sysname_Prefix.Text + current_letter + Sysname_Suffix.Text;
                    }
                }
                else
                {
                    try
                    {
                        string s2;
                        s2 = (Convert.ToInt64(Sysname_Index.Text) + current_iterator).ToString("D" + Sysname_Index.Text.Length.ToString());
                        sysnameLocal = Sysname_Prefix.Text + s2 + Sysname_Suffix.Text;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Please, check the Index. It can be only digits or only letters.");
                        return;
                    }
                }
            }

            RenameBlocks(true);
        }

        /// <summary>
        /// Rewrites LOCATION attributes of model-space block references whose text has the form
        /// "&lt;name&gt;, Row &lt;digits&gt;, &lt;rest&gt;" and whose leading part equals
        /// oldLocation. It works inside the caller's transaction, so these edits commit or roll
        /// back with the rename; RenameBlocks calls it with the block's old name before overwriting
        /// that name.
        /// </summary>
        private void ChangeFrameCardsLocation(Transaction tr, string oldLocation, string newLocation)
        {
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            var db = doc.Database;

            BlockTable blCl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btrCl = tr.GetObject(blCl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

            foreach (ObjectId bt_objectId in btrCl)
            {

                // The test uses the runtime class name, so only objects whose class is exactly
                // AcDbBlockReference are opened; all others are skipped unopened.
                if (bt_objectId.ObjectClass.Name != "AcDbBlockReference")
                {
                    continue;
                }
                // forceOpenOnLockedLayer is true, so blocks on locked layers are included.
                var blRef = tr.GetObject(bt_objectId, OpenMode.ForWrite, false, true) as BlockReference;


                var atts = blRef.AttributeCollection;

                foreach (ObjectId arId in atts)
                {
                    AttributeReference ar = tr.GetObject(arId, OpenMode.ForWrite, false, true) as AttributeReference;

                    if (ar.Tag == "LOCATION")
                    {
                        // An exception while matching leaves this attribute as it was, and the
                        // scan moves on.
                        try
                        {
                            // Group 1 is greedy, so it captures everything before the last ", Row
                            // <digits>, " that still has text after it: "RK01, Row 3, Hall A"
                            // gives "RK01".
                            Regex x = new Regex(@"(.+)(, )(Row )(\d+)(, )(.+)");
                            if (x.Match(ar.TextString).Success)
                            {
                                if (x.Match(ar.TextString).Groups[1].Value == oldLocation)
                                {
                                    // Replace swaps every occurrence of oldLocation in the text,
                                    // not only the leading group: with old "A1" and new "B7", "A1,
                                    // Row 2, A1-B" becomes "B7, Row 2, B7-B".
                                    ar.TextString = ar.TextString.Replace(oldLocation, newLocation);
                                }

                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the pick loop. Each pass builds the next name and IP from the current counters,
        /// asks for one block, writes its attributes in a transaction, then advances the counters.
        /// The loop is left by a cancelled pick, which shows the dialog again, or by a numeric
        /// index that fails to parse. renameOther decides whether the change is also carried to
        /// other blocks and cable labels.
        /// </summary>
        private void RenameBlocks(bool renameOther)
        {
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            var db = doc.Database;
            var ed = doc.Editor;

            // The dialog stays hidden while picking; the cancel path reopens it with ShowDialog.
            Hide();
            // Offset added to the numeric index and to the fourth IP octet; it grows by the step
            // after each pick that finds both attributes.
            int current_iterator = 0;
            int total_iterator = 0;
            // Current letter in letter mode; empty until the first pass copies the index's first
            // character into it.
            string first_letter = "";
            bool findToNext = false;

            // Letter sequence in the order a–z, aa–zz, A–Z, AA–ZZ (26 + 676 + 26 + 676 = 1404
            // entries); letter mode moves one entry per pick, so "z" is followed by "aa", and "Z"
            // by "AA".
            List<string> abcList = new List<string>();
            for (char c = 'a'; c <= 'z'; c++)
                abcList.Add(c.ToString());
            for (char c1 = 'a'; c1 <= 'z'; c1++)
            {
                for (char c2 = 'a'; c2 <= 'z'; c2++)
                {
                    abcList.Add(c1.ToString() + c2.ToString());
                }
            }

            for (char c = 'A'; c <= 'Z'; c++)
                abcList.Add(c.ToString());
            for (char c1 = 'A'; c1 <= 'Z'; c1++)
            {
                for (char c2 = 'A'; c2 <= 'Z'; c2++)
                {
                    abcList.Add(c1.ToString() + c2.ToString());
                }
            }

            // Set when a numeric index fails to parse; the loop then ends and the index message is
            // shown after it.
            bool sysnameIsEmpty = false;

            while (true)
            {
                // Set when the uniqueness check keeps the old value; each one stops the matching
                // follow-up update below.
                bool sysnameNotChanged = false;
                bool ipNotChanged = false;
                string sysnameLocal = "";
                string ipLocal = "";
                // Record whether the picked block has a name attribute and an IP attribute; the
                // counters and follow-up updates need both.
                bool sysnameEx = false;
                bool ipEx = false;

                if (Sysname.IsChecked == true)
                {
                    string letter = Sysname_Index.Text;
                    char[] index_letter = letter.ToCharArray(0, 1);
                    char index_letter_char = index_letter[0];

                    if (Char.IsLetter(index_letter_char))
                    {
                        findToNext = true;

                        // From the second pass on, the name uses the advanced letter rather than
                        // the typed index.
                        if (first_letter != "")
                        {
                            sysnameLocal = Sysname_Prefix.Text + first_letter + Sysname_Suffix.Text;
                        }
                        else
                        {
                            string current_letter = index_letter_char.ToString();
                            first_letter = current_letter;

                            sysnameLocal = Sysname_Prefix.Text + current_letter + Sysname_Suffix.Text;
                        }
                    }
                    else
                    {
                        try
                        {
                            string s2;
                            // Index "07" with step 2 gives "07", "09", "11" on successive picks;
                            // the width never drops below the typed length but can grow past it,
                            // so "99" plus 2 gives "101".
                            s2 = (Convert.ToInt64(Sysname_Index.Text) + current_iterator).ToString("D" + Sysname_Index.Text.Length.ToString());
                            sysnameLocal = Sysname_Prefix.Text + s2 + Sysname_Suffix.Text;
                        }
                        catch (Exception ex)
                        {
                            sysnameIsEmpty = true;
                            break;
                        }
                    }
                }

                if (IP.IsChecked == true)
                {
                    // The fourth octet is the typed value plus the offset: mask 10 with step 1
                    // gives .10, .11, .12 on successive picks; the first three fields are used as
                    // typed.
                    string mask4 = (Convert.ToInt16(IP_Mask4.Text) + current_iterator).ToString();
                    ipLocal = IP_Mask1.Text + "." + IP_Mask2.Text + "." + IP_Mask3.Text + "." + mask4;
                }

                Bricscad.EditorInput.PromptEntityOptions peo = new Bricscad.EditorInput.PromptEntityOptions(
                "Select BELDAVIO block" + "\n"
                );



                peo.SetRejectMessage("You should choose BELDAVIO block");
                // Only block references can be picked; whether it is a BELDAVIO device is decided
                // later by the attribute test after the transaction.
                peo.AddAllowedClass(typeof(BlockReference), true);

                peo.AllowObjectOnLockedLayer = true;

                PromptEntityResult per = ed.GetEntity(peo);
                // Only a cancelled prompt returns here; the dialog is shown modally again and no
                // more blocks are changed.
                if (per.Status == PromptStatus.Cancel)
                {
                    ed.WriteMessage("Operation was cancelled by User");
                    ShowDialog();
                    return;
                }
                BlockReference blRef;



                // The lock and transaction cover every write for this pick.
                // ChangeFrameCardsLocation uses this transaction, while the uniqueness scans lock
                // again and open their own transactions inside it.
                using (doc.LockDocument())
                {
                    using (Teigha.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        // Opened with forceOpenOnLockedLayer, matching AllowObjectOnLockedLayer on
                        // the prompt.
                        blRef = (BlockReference)tr.GetObject(per.ObjectId, OpenMode.ForWrite, false, true);

                        AttributeCollection atts = blRef.AttributeCollection;
                        foreach (ObjectId arId in atts)
                        {
                            AttributeReference ar = (AttributeReference)tr.GetObject(arId, OpenMode.ForWrite, false, true);

                            // SYSNAME and FRAMENAME are handled alike; if a block has several,
                            // ex_sysname keeps the last one read.
                            if (ar.Tag.Equals("SYSNAME") || ar.Tag.Equals("FRAMENAME"))
                            {
                                sysnameEx = true;
                                ex_sysname = ar.TextString;

                                if (Sysname.IsChecked == true)
                                {


                                    // The scan includes the picked block itself, so picking a
                                    // block that already bears sysnameLocal counts as a duplicate.
                                    if (!CheckIfNameExists(sysnameLocal, true))
                                    {
                                        // LOCATION texts are updated first because the call needs
                                        // the old name that ar.TextString still holds.
                                        ChangeFrameCardsLocation(tr, ar.TextString, sysnameLocal);
                                        ar.TextString = sysnameLocal;
                                    }
                                    else
                                    {


                                        // With the uniqueness box cleared, a duplicate name is
                                        // written anyway; IP duplicates below are refused whatever
                                        // that box says.
                                        if (UniqueSysnameCheckBox.IsChecked == false)
                                        {
                                            ChangeFrameCardsLocation(tr, ar.TextString, sysnameLocal);
                                            ar.TextString = sysnameLocal;
                                        }
                                        else
                                        {
                                            MessageBox.Show($"{sysnameLocal} already exists.Sysname will not be changed.", "Information");
                                            sysnameNotChanged = true;
                                        }
                                    }
                                }
                                continue;
                            }
                            if (ar.Tag.Equals("IP"))
                            {
                                ipEx = true;
                                ex_ip = ar.TextString;
                                if (IP.IsChecked == true)
                                {
                                    // IP uniqueness is always checked, using the same scan limited
                                    // to IP attributes.
                                    if (!CheckIfNameExists(ipLocal, false))
                                    {
                                        ar.TextString = ipLocal;
                                    }
                                    else
                                    {
                                        MessageBox.Show($"{ipLocal} already exists. IP will not be changed.", "Information");
                                        ipNotChanged = true;
                                    }
                                }
                                continue;
                            }
                        }
                        // The commit runs even when a value was refused, so whichever of name and
                        // IP passed is kept.
                        tr.Commit();
                    }
                    // Counters advance only when both attributes were found, so a non-device pick
                    // offers the same name and IP next time; a pick whose values were refused as
                    // duplicates still advances them.
                    if (sysnameEx && ipEx)
                    {

                        if (findToNext == true)
                        {
                            // A starting letter outside the list, such as "é", gives IndexOf -1,
                            // so the next letter is "a".
                            int currint = abcList.IndexOf(first_letter);
                            first_letter = abcList.ElementAt(currint + 1);
                        }
                        // The step moves the number and the IP octet in either mode; in letter
                        // mode the name takes the letter instead of the number.
                        current_iterator += Convert.ToInt16(Iterator.Text);

                        total_iterator += Convert.ToInt16(Iterator.Text);
                    }
                    else
                    {
                        // Nothing beyond the attributes already read is changed for this pick, and
                        // the loop asks for the next block.
                        MessageBox.Show("This is not a BELDAVIO device", "Information");
                    }

                    // Linked blocks and labels follow only a pick that read both old values, so a
                    // block without them never reuses an earlier pick's name or IP.
                    if (renameOther && sysnameEx && ipEx)
                    {
                        // An unchecked option counts as unchanged, so only the options in use are
                        // carried over.
                        if (Sysname.IsChecked == false) { sysnameNotChanged = true; }
                        if (IP.IsChecked == false) { ipNotChanged = true; }

                        // Both values changed: other blocks with the old name get the new name and
                        // IP, and cable labels follow the new name.
                        if (!sysnameNotChanged && !ipNotChanged)
                        {
                            ChangeParametresOtherBlocks(ex_sysname, ex_ip, sysnameLocal, ipLocal);
                            ChangeSysnameInCableList(ex_sysname, sysnameLocal);
                        }
                        // The later calls match blocks by the old name. When both values changed,
                        // the first call has already renamed those blocks, so none still carry
                        // ex_sysname. When only the name changed, this call renames them and sets
                        // their IP to the picked block's old IP.
                        if (!sysnameNotChanged)
                        {
                            ChangeParametresOtherBlocks(ex_sysname, ex_ip, sysnameLocal, ex_ip);
                            ChangeSysnameInCableList(ex_sysname, sysnameLocal);
                        }

                        // When only the IP changed, blocks still named ex_sysname, the picked
                        // block included, get ipLocal.
                        if (!ipNotChanged)
                        {
                            ChangeParametresOtherBlocks(ex_sysname, ex_ip, ex_sysname, ipLocal);
                        }
                    }
                }
            }
            if (sysnameIsEmpty == true)
                MessageBox.Show("Please, check the Index. It can be only digits or only letters.");
        }

        /// <summary>
        /// Scans every block reference in model space and returns true if any SYSNAME or FRAMENAME
        /// attribute (sysname true) or IP attribute (sysname false) equals the value exactly, case
        /// included. The scan does not stop at the first hit, and an empty model space gives false.
        /// It locks the document and commits a read-only transaction of its own.
        /// </summary>
        private bool CheckIfNameExists(string sysnameLocal, bool sysname)
        {
            bool exists = false;
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            using (doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId objId in btr)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(objId, OpenMode.ForRead) as Entity;

                        if (entity is BlockReference)
                        {
                            BlockReference bordBlock = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);

                            AttributeCollection attCol = bordBlock.AttributeCollection;
                            foreach (ObjectId attId in attCol)
                            {
                                DBObject obj = tr.GetObject(attId, OpenMode.ForRead);
                                AttributeReference attRef = obj as AttributeReference;
                                if (sysname)
                                {
                                    if ((attRef.Tag.Equals("SYSNAME") || attRef.Tag.Equals("FRAMENAME")) && attRef.TextString.Equals(sysnameLocal))
                                    {
                                        exists = true;
                                    }
                                    continue;
                                }
                                else
                                {
                                    if (attRef.Tag.Equals("IP") && attRef.TextString.Equals(sysnameLocal))
                                    {
                                        exists = true;
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return exists;
        }

        /// <summary>
        /// Finds every model-space block reference with a SYSNAME or FRAMENAME attribute equal to
        /// ex_sysname, sets that attribute to current_sysname and sets the block's IP attribute to
        /// current_ip. It runs in its own locked transaction, after RenameBlocks has committed the
        /// picked block.
        /// </summary>
        private void ChangeParametresOtherBlocks(string ex_sysname, string ex_ip, string current_sysname, string current_ip)
        {
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            var db = doc.Database;
            var ed = doc.Editor;

            using (doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId objId in btr)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(objId, OpenMode.ForRead) as Entity;

                        if (entity is BlockReference)
                        {
                            BlockReference bordBlock = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);

                            AttributeCollection attCol = bordBlock.AttributeCollection;
                            // isSetted is reset for each block, and the IP is replaced only when
                            // the IP attribute comes after a matching name attribute in the
                            // attribute order; a block whose IP attribute precedes its name keeps
                            // its IP.
                            bool isSetted = false;
                            foreach (ObjectId attId in attCol)
                            {
                                // Every attribute of every block reference is opened for write,
                                // locked layers included, even when it ends up unchanged.
                                DBObject obj = tr.GetObject(attId, OpenMode.ForWrite, false, true);
                                AttributeReference attRef = obj as AttributeReference;
                                if ((attRef.Tag.Equals("SYSNAME") || attRef.Tag.Equals("FRAMENAME")) && attRef.TextString.Equals(ex_sysname))
                                {
                                    attRef.TextString = current_sysname;
                                    isSetted = true;
                                    continue;
                                }
                                if (attRef.Tag.Equals("IP") && isSetted)
                                {
                                    attRef.TextString = current_ip;
                                    continue;
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Space is swallowed at key level; letters and digits stay allowed in the index.
        /// </summary>
        private void Sysname_Index_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Space is blocked at key level; the PreviewTextInput handler below filters the other
        /// characters.
        /// </summary>
        private void IP_Mask1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Rejects the input when its first character is neither a control character nor a digit,
        /// so typing puts only digits into the mask and step boxes.
        /// </summary>
        private void IP_Mask1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void IP_Mask2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void IP_Mask2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void IP_Mask3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void IP_Mask3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void IP_Mask4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void IP_Mask4_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void Iterator_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Digits only, so the step cannot be negative; a step of exactly "0" disables the buttons.
        /// </summary>
        private void Iterator_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each TextChanged and Click handler re-runs the same button check.
        /// </summary>
        private void Sysname_Prefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void Sysname_Index_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void IP_Click(object sender, RoutedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void Sysname_Click(object sender, RoutedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        /// <summary>
        /// Enables both buttons together when at least one of Sysname and IP is checked, the step
        /// is non-empty and not exactly "0", and every field of each checked option is filled:
        /// prefix and index for Sysname, all four mask fields for IP. The suffix is never required,
        /// and any other combination disables both buttons.
        /// </summary>
        private void CheckRenameSysnameAndIP_Buttons()
        {
            if (Sysname.IsChecked == true && IP.IsChecked == true && Iterator.Text.Length > 0 && Iterator.Text != "0")
            {


                if (Sysname_Prefix.Text.Length > 0
                    && Sysname_Index.Text.Length > 0
                    && IP_Mask1.Text.Length > 0
                    && IP_Mask2.Text.Length > 0
                    && IP_Mask3.Text.Length > 0
                    && IP_Mask4.Text.Length > 0)
                {
                    button1.IsEnabled = true;
                    button2.IsEnabled = true;
                }
                else
                {
                    button1.IsEnabled = false;
                    button2.IsEnabled = false;
                }
            }
            else if (Sysname.IsChecked == true && IP.IsChecked == false && Iterator.Text.Length > 0 && Iterator.Text != "0")
            {
                if (Sysname_Prefix.Text.Length > 0
                    && Sysname_Index.Text.Length > 0)
                {
                    button1.IsEnabled = true;
                    button2.IsEnabled = true;
                }
                else
                {
                    button1.IsEnabled = false;
                    button2.IsEnabled = false;
                }
            }
            else if (Sysname.IsChecked == false && IP.IsChecked == true && Iterator.Text.Length > 0 && Iterator.Text != "0")
            {
                if (IP_Mask1.Text.Length > 0
                    && IP_Mask2.Text.Length > 0
                    && IP_Mask3.Text.Length > 0
                    && IP_Mask4.Text.Length > 0)
                {
                    button1.IsEnabled = true;
                    button2.IsEnabled = true;
                }
                else
                {
                    button1.IsEnabled = false;
                    button2.IsEnabled = false;
                }
            }
            else
            {
                button1.IsEnabled = false;
                button2.IsEnabled = false;
            }
        }

        private void IP_Mask1_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void IP_Mask2_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void IP_Mask3_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void IP_Mask4_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        private void Iterator_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckRenameSysnameAndIP_Buttons();
        }

        /// <summary>
        /// Fills the index with the next free number from equipment names returned by
        /// SchemeManager.GetEquipmentItems that start with the prefix and end with the suffix.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Teigha.DatabaseServices.Database db = doc.Database;

                using (doc.LockDocument())
                {
                    string prefix = Sysname_Prefix.Text;
                    string suffix = Sysname_Suffix.Text;

                    var sm = new Scheme_Manager.SchemeManager();

                    var entities = sm.GetEquipmentItems(doc, db);
                    // The middle part of each matching name is parsed as an integer: with prefix
                    // "RK", empty suffix and names "RK01", "RK07" and "RKA", the parts "01", "07"
                    // and "A" give a maximum of 7; with no match the maximum is 0.
                    int maxIndex = entities.Where(s => s.StartsWith(prefix) && s.EndsWith(suffix))
                        .Select(s => s.Substring(prefix.Length, s.Length - prefix.Length - suffix.Length)).Where(m => int.TryParse(m, out int n)).Select(m => int.Parse(m)).DefaultIfEmpty(0).Max();

                    // D2 pads to two digits but does not cut, so 7 becomes "08" and 99 becomes
                    // "100".
                    Sysname_Index.Text = (maxIndex + 1).ToString("D2");
                }

            }
            catch (System.Exception ex)
            {
                // Any exception in the lookup is shown as a message box, and the index is left as
                // it was.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Изменяет позицию кабелей в соответствии с изменением обозначения шкафа
        /// </summary>
        /// <param name="oldSysname"></param>
        /// <param name="newSysname"></param>
        private void ChangeSysnameInCableList(string oldSysname, string newSysname)
        {
            // Rewrites cable labels in two groups. MText labels carrying BELDAVIOMarkCablesReport
            // data have the name in both end strings replaced when it equals oldSysname, and their
            // locations refreshed from the equipment list. Labels under BELDAVIOAdvancedCabling
            // have their text replaced.
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            var sm = new Scheme_Manager.SchemeManager();

            // Read once before the transaction and used for every label.
            var eq = sm.GetAllItems(doc, db);

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable blCl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrCl = tr.GetObject(blCl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    // GetAllCableLabels comes in through the static import of CableLinesMethods;
                    // each returned id is opened for write and cast to MText.
                    List<ObjectId> markedCables = GetAllCableLabels("BELDAVIOMarkCablesReport");

                    foreach (ObjectId id in markedCables)
                    {
                        var cableLabel = (MText)tr.GetObject(id, OpenMode.ForWrite);
                        // Labels without extended data for this application are left untouched.
                        ResultBuffer buffer = cableLabel.GetXDataForApplication("BELDAVIOMarkCablesReport");
                        if (buffer != null)
                        {
                            Regex match = new Regex(@"([a-zA-z0-9., -/\\]+)?([|])?");

                            // The extended data is read by position: entries 0 and 1 are written
                            // back unchanged, while 2 and 3 are pipe-separated strings for the
                            // outgoing and incoming ends.
                            var handlebuffer1 = buffer.AsArray()[0];
                            var handlebuffer2 = buffer.AsArray()[1];

                            string curBuffer1 = buffer.AsArray()[2].Value.ToString();
                            MatchCollection curBuffer1Results = match.Matches(curBuffer1);
                            // Fields by '|' position: 0 name, 1 and 2 markings, 4 location, 5
                            // reserve; field 3 is not read and is written back empty.
                            string outSysname = curBuffer1.Split('|').ElementAt(0);
                            string markingleftupper = curBuffer1.Split('|').ElementAt(1);
                            string markingleftdown = curBuffer1.Split('|').ElementAt(2);
                            string locationtLeftTextMark = curBuffer1.Split('|').ElementAt(4);
                            string reserve = curBuffer1.Split('|').ElementAt(5);

                            // The equipment list was read after the blocks were renamed, so the
                            // location is looked up by the new name.
                            if (outSysname == oldSysname) outSysname = newSysname;
                            string outLocation = "";
                            try
                            {
                                // First throws when no item has this name; the catch then leaves
                                // the location empty.
                                outLocation = eq.Where(x => x.Sysname == outSysname).First().Location;
                            }
                            catch (Exception ex)
                            {

                            }

                            // "RK01|A1|B2|x|Hall 1|r" with RK01 renamed to RK05, located in "Hall
                            // 2", becomes "RK05|A1|B2||Hall 2|r"; every label is rebuilt this way,
                            // so its location is refreshed even when its name did not change.
                            curBuffer1 = $"{outSysname}|{markingleftupper}|{markingleftdown}||{outLocation}|{reserve}";

                            // The incoming end is handled exactly like the outgoing one.
                            string curBuffer2 = buffer.AsArray()[3].Value.ToString();
                            MatchCollection curBuffer2Results = match.Matches(curBuffer2);
                            string inSysname = curBuffer2.Split('|').ElementAt(0);
                            string markingrightupper = curBuffer2.Split('|').ElementAt(1);
                            string markingrightdown = curBuffer2.Split('|').ElementAt(2);
                            string locationtRightTextMark = curBuffer2.Split('|').ElementAt(4);
                            string reserve2 = curBuffer2.Split('|').ElementAt(5);

                            if (inSysname == oldSysname) inSysname = newSysname;
                            string inLocation = "";
                            try
                            {
                                inLocation = eq.Where(x => x.Sysname == inSysname).First().Location;
                            }
                            catch (Exception ex)
                            {

                            }

                            curBuffer2 = $"{inSysname}|{markingrightupper}|{markingrightdown}||{inLocation}|{reserve2}";

                            // The label's extended data for this application is replaced by just
                            // these four values.
                            using (ResultBuffer res = new ResultBuffer())
                            {
                                res.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, handlebuffer1.Value.ToString()));
                                res.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, handlebuffer2.Value.ToString()));
                                res.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, curBuffer1));
                                res.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, curBuffer2));
                                cableLabel.XData = res;
                            }
                        }
                    }

                    // This second group is found under BELDAVIOAdvancedCabling, and its extended
                    // data is not read.
                    var advCablingCablesBufferObj = GetAllCableLabels("BELDAVIOAdvancedCabling");

                    foreach (ObjectId id in advCablingCablesBufferObj)
                    {
                        var cableLabel = (MText)tr.GetObject(id, OpenMode.ForWrite);
                        // The label is touched only when its text is exactly the old name.
                        if(cableLabel.Text == oldSysname)
                        {
                            // Contents is set from the plain Text, so the label ends up holding
                            // only newSysname.
                            cableLabel.Contents = cableLabel.Text.Replace(oldSysname, newSysname);
                        }
                    }

                    // One commit covers both groups of labels.
                    tr.Commit();
                }
            }
        }
    }
}
