/*
 * Shows a dialog for a sysname prefix and start number that builds one or more names with a
 * running suffix of at least two digits. When the check flag is set, the entry is accepted only if
 * none of the names already appears as a SYSNAME attribute in model space of the active drawing.
 * The quantity comes from the caller, not from the form. OK builds and checks the names, and the
 * caller reads the stored values through the Return methods once the dialog closes with a true
 * result. A helper button proposes the next free number from the drawing's equipment items.
 */
using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System.Windows;
using System.Windows.Input;
using Teigha.DatabaseServices;

namespace BELDAVIO
{
    /// <summary>
    /// Interaction logic for RenameSysname.xaml
    /// </summary>
    public partial class RenameSysname : Window
    {
        /// <summary>
        /// Static, so every instance shares these values and they carry over between dialogs; each
        /// constructor resets _check and _quantity.
        /// </summary>
        private static string _sysname ;
        private static string _number ;
        private static string _quantity ;
        private static bool _check;
        
        /// <summary>  
        /// Initializes a new instance of the <see cref="RenameSysname"/> class.  
        /// </summary>  
        /// <param name="ex_sysname"> Existing sysname from DWG</param>  
        /// <param name="check"> Flag to check duplicated name</param> 
        public RenameSysname(string ex_sysname, bool check)
        {
            InitializeComponent();
            SysnameTextBox.Text = ex_sysname;
            _check = check;
            _quantity = "";
        }
        /// <summary>  
        /// Initializes a new instance of the <see cref="RenameSysname"/> class.  
        /// </summary>  
        /// <param name="ex_sysname"> Existing sysname from DWG</param>  
        /// <param name="check"> Flag to check duplicated name</param>
        /// <param name="quantity"> User defined before we state</param>
        public RenameSysname(string ex_sysname, bool check, string quantity)
        {
            InitializeComponent();
            SysnameTextBox.Text = ex_sysname;
            _check = check;
            _quantity = quantity;
            // The quantity is kept only in the field, because OK never reads a quantity from the
            // form.
            NumberTextBox.Text = "1";
        }

        #region Button Click Events
        /// <summary> OK_BTN_Click</summary> 
        private void OK_BTN_Click(object sender, RoutedEventArgs e)
        {
            _sysname = SysnameTextBox.Text;
            _number = NumberTextBox.Text;
            // A blank start number becomes 1, so an empty box still produces the suffix 01.
            if (string.IsNullOrEmpty(_number)) _number = "1";
            System.Collections.Generic.List<string> existingNames = new System.Collections.Generic.List<string>();

            int number = 1;
            try
            {
                // The two-argument constructor leaves the quantity empty, so Convert throws, the
                // default of 1 stands and one name is checked.
                number = Convert.ToInt32(_quantity);
            }
            catch (Exception)
            {
            }

            // Each name is the prefix followed by start plus index, padded to at least two digits:
            // prefix PS, start 7 and quantity 3 give PS07, PS08 and PS09, while start 120 gives
            // PS120. A quantity of 0 checks nothing, and the dialog closes.
            for (int i = 0; i < number; i++)
            {
                string result = "";
                try
                {
                    // If the start number is too large for an int, Convert throws, the suffix
                    // stays empty and the bare prefix is checked.
                    result = (Convert.ToInt32(_number) + i).ToString("D2");
                }
                catch (Exception)
                {

                }
                string sysnameComplete = string.Format("{0}{1}", _sysname, result);

                if (_check) //if user want to write name then we don't check for uniqueness (mostly field devices)
                { 
                    if (CheckIfNameExists(sysnameComplete))
                    {
                        existingNames.Add(sysnameComplete);
                    }
                }
               
            }

            // The dialog closes only if none of the names exists; otherwise the duplicates are
            // listed once each and the dialog stays open for editing.
            if (existingNames.Count == 0)
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                existingNames = existingNames.Distinct().ToList();
                MessageBox.Show(this, string.Format("These sysnames already exist: {0}", string.Join(", ", existingNames)));
            }


        }

        public string ReturnSysname()
        {
            return _sysname;
        }

        public string ReturnNumber()
        {
            return _number;
        }
        public string ReturnQuantity()
        {
            // A blank or single-space quantity is reported as 1.
            if (_quantity == " " || _quantity == "") return "1";
            else return _quantity;
        }
        /// <summary>
        /// Returns true if any block reference directly in model space has an attribute tagged
        /// SYSNAME whose text matches exactly. The match is case-sensitive, and the scan continues
        /// past the first hit.
        /// </summary>
        private bool CheckIfNameExists(string sysnameLocal)
        {
            bool find = false;



            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                #region Loops block reference for Sysname compare to variable 
                Transaction tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId objID in btr)
                    {
                        Entity entity = null;
                        entity = tr.GetObject(objID, OpenMode.ForRead) as Entity;

                        if (entity is BlockReference)
                        {
                            BlockReference blockReference = (BlockReference)tr.GetObject(objID, OpenMode.ForRead);
                            AttributeCollection attCol = blockReference.AttributeCollection;
                            foreach (ObjectId ArId in attCol)
                            {
                                DBObject obj = tr.GetObject(ArId, OpenMode.ForRead);
                                AttributeReference attRef = obj as AttributeReference;
                                if (attRef.Tag.Equals("SYSNAME") & attRef.TextString.Equals(sysnameLocal))
                                {
                                    find = true;
                                }
                            }
                        }
                    }
                    // Commit ends the read-only transaction; the drawing is not modified.
                    tr.Commit();
                }
                #endregion
            }

            return find;


        }


        #endregion

        private void NumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the incoming text is tested, so digits and control
            // characters pass and anything else is rejected.
            if (!Char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void NumberTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space does not reach PreviewTextInput in a WPF text box, so it is stopped here.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void QuantityTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void QuantityTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void GetFirstAvailbaleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                using (doc.LockDocument())
                {
                    var prefix = SysnameTextBox.Text;
                    var list = new Scheme_Manager.SchemeManager().GetEquipmentItems(doc, db);
                    // The parts after the prefix that parse as an int give the highest number in
                    // use, or 0 if none do. Padded names count by value: PS01 and PS02 give 2, so
                    // the box shows 3 and OK then builds PS03.
                    int max = list.Where(s => s.StartsWith(prefix)).Select(s => s.Substring(prefix.Length, s.Length - prefix.Length)).Where(m => { int i; return int.TryParse(m, out i); }).Select(m => int.Parse(m)).DefaultIfEmpty(0).Max();
                    NumberTextBox.Text = (max + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors while reading the drawing are shown in a message box, and the number box
                // is left as it was.
                MessageBox.Show(ex.Message);

            }
        }
    }
}
