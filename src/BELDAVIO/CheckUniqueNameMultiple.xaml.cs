/*
 * Shows a dialog for a sysname prefix, start number, quantity and location, and accepts the entry
 * only when none of the generated names is already in use. On OK the text boxes are copied into
 * static fields and one name per quantity is built from the prefix plus a running number. When the
 * check flag is set, each name is compared with the SYSNAME attributes of block references in
 * model space of the active drawing. The caller reads the accepted values through the Return
 * methods after the dialog closes with a true result. A helper button proposes the next free
 * number from the drawing's equipment items.
 */
using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System.Windows;
using System.Windows.Input;

namespace BELDAVIO
{
    /// <summary>
    /// Interaction logic for CheckUniqueNameMultiple.xaml
    /// </summary>
    public partial class CheckUniqueNameMultiple : Window
    {
        /// <summary>
        /// These fields are static, so every instance of the dialog shares them and they keep the
        /// values from the last OK click; the Return methods read from here, not from the text
        /// boxes.
        /// </summary>
        private static string _number = "";
        private static string _sysname;
        private static string _quantity;
        private static string _location;
        private static bool _check;

        /// <summary>  
        /// Initializes a new instance of the <see cref="CheckUniqueNameMultiple"/> class.  
        /// </summary>  
        /// <param name="ex_sysname"> Existing sysname from DWG</param>  
        /// <param name="check"> Flag to check duplicated name</param> 
        public CheckUniqueNameMultiple(string ex_sysname, bool check)
        {
            InitializeComponent();
            SysnameTextBox.Text = ex_sysname;
            _check = check;
        }
        /// <summary>  
        /// Initializes a new instance of the <see cref="CheckUniqueNameMultiple"/> class.  
        /// </summary>  
        /// <param name="ex_sysname"> Existing sysname from DWG</param>  
        /// <param name="check"> Flag to check duplicated name</param>
        /// <param name="quantity"> User defined before we state</param>
        public CheckUniqueNameMultiple(string ex_sysname, bool check, string quantity)
        {
            InitializeComponent();
            SysnameTextBox.Text = ex_sysname;
            _check = check;
            _quantity = quantity;
            QuantityTextBox.Text = quantity;
            // The caller fixes the quantity, and the start number is preset to 1 so a batch gets a
            // suffix unless the user changes it.
            QuantityTextBox.IsReadOnly = true;
            NumberTextBox.Text = "1";
        }

        #region Button Click Events
        /// <summary> OK_BTN_Click</summary> 
        private void OK_BTN_Click(object sender, RoutedEventArgs e)
        {
            _sysname = SysnameTextBox.Text;
            _quantity = QuantityTextBox.Text;
            _number = NumberTextBox.Text;
            _location = LocationTextBox.Text;
            System.Collections.Generic.List<string> existingNames = new System.Collections.Generic.List<string>();
            // If the quantity is empty, not a number or too large for an int, Convert throws and
            // the exception is swallowed, so the default of 1 stands and one name is built. A
            // blank start number becomes 1 only when more than one name is needed, so a single
            // item can keep the bare prefix.
            int number = 1;
            try
            {
                number = Convert.ToInt32(_quantity);
                if (number > 1) {
                    if (String.IsNullOrEmpty(_number)) {
                        _number = "1";
                    }
                }
            }
            catch (Exception)
            {
            }

            // Each name is the prefix followed by start plus index in plain decimal: prefix PS,
            // start 5 and quantity 3 give PS5, PS6 and PS7. A quantity of 0 skips the loop, so the
            // dialog closes without checking anything.
            for (int i = 0; i < number; i++)
            {
                string result = "";
                try
                {
                    Int32 tmpNumber = 0;
                    // With an empty start number, or one too large for an int, the suffix stays
                    // empty and the name is the prefix alone.
                    if (!String.IsNullOrEmpty(_number)) {
                        tmpNumber = Convert.ToInt32(_number);
                        result = (tmpNumber + i).ToString();
                    }
                    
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

            // The dialog closes only when no generated name was found in the drawing; otherwise
            // the duplicates are listed once each and the dialog stays open for editing.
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

        public string ReturnLocation()
        {
            return _location;
        }
        public string ReturnQuantity()
        {
            // A blank or single-space quantity is reported as 1 rather than as an empty string.
            if (_quantity == " " || _quantity == "") return "1";
            else return _quantity;
        }
        /// <summary>
        /// Reports true if any block reference directly in model space has an attribute tagged
        /// SYSNAME whose text equals the name. Both comparisons are case-sensitive. Paper space and
        /// blocks nested inside other blocks are not searched.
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
                                // The single & evaluates both comparisons; the scan keeps going
                                // after a hit, so only whether a match exists matters.
                                if (attRef.Tag.Equals("SYSNAME") & attRef.TextString.Equals(sysnameLocal))
                                {
                                    find = true;
                                }
                            }
                        }
                    }
                    // Committing ends the read-only transaction; nothing in the drawing is
                    // changed.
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
            // Space does not raise PreviewTextInput in a WPF text box, so it is stopped here to
            // keep the box digits-only.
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
                    // Keeps the items that start with the prefix, takes the rest of each name,
                    // keeps the parts that parse as an int and takes the largest, or 0 if none do.
                    // Example: prefix PS with items PS3, PS12 and PSA gives 3, 12 and A, a maximum
                    // of 12 and a proposal of 13. An empty prefix matches every item.
                    int max = list.Where(s => s.StartsWith(prefix)).Select(s => s.Substring(prefix.Length, s.Length - prefix.Length)).Where(m => { int i; return int.TryParse(m, out i); }).Select(m => int.Parse(m)).DefaultIfEmpty(0).Max();
                    NumberTextBox.Text = (max + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the drawing is shown in a message box, and the
                // number box is left unchanged.
                MessageBox.Show(ex.Message);

            }
        }
    }
}
