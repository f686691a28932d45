/*
 * Shows a dialog that accepts a single sysname only if no block reference in model space of the
 * active drawing already has a SYSNAME attribute with that exact text. A duplicate is reported and
 * the dialog stays open. Otherwise the dialog closes with a true result, and the name is stored
 * for ReturnSysname.
 */
using System.Windows;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace BELDAVIO
{
    /// <summary>
    /// Логика взаимодействия для CheckUniqueName_wpf.xaml
    /// </summary>
    public partial class CheckUniqueName_wpf : Window
    {
        /// <summary>
        /// Static, so every instance shares it; it holds the last name accepted by OK and is null
        /// until a name has been accepted.
        /// </summary>
        private static string sysname;
        public CheckUniqueName_wpf(string ex_sysname)
        {
            InitializeComponent();
            this.Sysname_TextBox.Text = ex_sysname;

        }

        #region Button Click Events
        /// <summary> OK_BTN_Click</summary> 
        private void OK_BTN_Click(object sender, RoutedEventArgs e)
        {
            if (CheckIfNameExists(Sysname_TextBox.Text))
            {
                MessageBox.Show(string.Format("{0} already exists", Sysname_TextBox.Text),"Information");
            }
            else
            {
                this.DialogResult = true;
                this.Close();
                // The name is stored only on the accepted path, so a rejected entry does not
                // replace the previously accepted value.
                sysname = Sysname_TextBox.Text;
            }
        }
        
        public string ReturnSysname()
        {
            return sysname;   
        }

        /// <summary>
        /// Compares the tag and the text case-sensitively. The scan continues past the first hit
        /// and covers only entities directly in model space, not paper space or nested blocks.
        /// </summary>
        private bool CheckIfNameExists(string sysnameLocal) {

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

                        if (entity is Teigha.DatabaseServices.BlockReference)
                        {
                            Teigha.DatabaseServices.BlockReference blockReference = (Teigha.DatabaseServices.BlockReference)tr.GetObject(objID, OpenMode.ForRead);
                            AttributeCollection attCol = blockReference.AttributeCollection;
                            foreach (ObjectId ArId in attCol)
                            {
                                DBObject obj = tr.GetObject(ArId, OpenMode.ForRead);
                                Teigha.DatabaseServices.AttributeReference attRef = obj as Teigha.DatabaseServices.AttributeReference;
                                if (attRef.Tag.Equals("SYSNAME") & attRef.TextString.Equals(sysnameLocal))
                                {
                                    find = true;
                                }
                            }
                        }
                    }
                    // Commit ends the read-only transaction without changing the drawing.
                    tr.Commit();
                }
                #endregion
            }
            return find;

        }


        #endregion
    }
}
