/*
 * Lists the block definitions used by model-space inserts in a DWG file, lets the user filter them
 * by name and preview their icon, and returns the chosen name and ObjectId. The constructor reads
 * the file once into a name-to-ObjectId map and a sorted name list. The search box swaps the list
 * box source between that full list and a filtered copy. Each change of selection reads the file
 * again to fetch the block's preview icon. Submitting stores the selection for GetSelectedObject
 * and GetSelectedObjectId and closes the dialog with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace raldadex.GUI
{
    public partial class BlocksPreview : Window
    {
        private ObjectId _selectedObject = new ObjectId();
        private string _selectedObjectString = "";
        private string _filePath = "";
        /// <summary>
        /// Maps each block definition name to the ObjectId of its BlockTableRecord, so the
        /// submitted name can be turned back into an id.
        /// </summary>
        private Dictionary<string, ObjectId> _dict = new Dictionary<string, ObjectId>();
        /// <summary>
        /// The full, sorted list of names; the search handler always filters from this list, never
        /// from the list box's current items.
        /// </summary>
        private List<string> originalSource = new List<string>();
        public BlocksPreview(string filePath)
        {
            InitializeComponent();
            _filePath = filePath;
            Dictionary<string, ObjectId> originalDictionarySource = GetBlockReferences(filePath);
            // Sorting here fixes the display order, and every filtered view keeps that order.
            originalSource = originalDictionarySource.Select(x => x.Key).OrderBy(x => x).ToList();
            BlocksListBox.ItemsSource = originalSource;
            _dict = originalDictionarySource;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing and the dialog stays open.
            if (BlocksListBox.SelectedItem == null)
                return;
            string selectedObject = BlocksListBox.SelectedItem.ToString();
            _selectedObjectString = selectedObject;
            // The list box only ever shows keys of _dict, so this lookup finds the selected name.
            _selectedObject = _dict[selectedObject];
            DialogResult = true;
            Close();
        }

        private Dictionary<string, ObjectId> GetBlockReferences(string filePath)
        {
            Dictionary<string, ObjectId> result = new Dictionary<string, ObjectId>();

            // A side database built without a default drawing or document, so the file is read
            // without opening it in the editor.
            using (Database bdb = new Database(false, true))
            {
                bdb.ReadDwgFile(filePath, FileShare.Read, true, null);

                using (Transaction bta = bdb.TransactionManager.StartTransaction())
                {
                    BlockTable bt = bta.GetObject(bdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrInner = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead) as BlockTableRecord;

                    // Only entities directly in model space are visited; inserts nested inside
                    // other blocks or on layouts are not seen.
                    foreach (ObjectId oid in btrInner)
                    {
                        // The class name check filters block references before any object is
                        // opened.
                        if (oid.ObjectClass.Name == "AcDbBlockReference")
                        {
                            BlockReference blk = bta.GetObject(oid, OpenMode.ForRead) as BlockReference;

                            // This is the definition the insert refers to, so ten inserts of one
                            // block all lead to the same record.
                            ObjectId id = blk.BlockTableRecord;

                            BlockTableRecord btr = (BlockTableRecord)bta.GetObject(id, OpenMode.ForRead);

                            // A repeated name makes Add throw, and the empty catch skips it, so
                            // each block name appears once with the first id found.
                            try
                            {
                                result.Add(btr.Name, btr.ObjectId);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    bta.Commit();
                }
            }

            return result;
        }

        public ObjectId GetSelectedObjectId()
        {
            return _selectedObject;
        }

        public string GetSelectedObject()
        {
            return _selectedObjectString;
        }

        private void BlocksListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any failure in this handler, including a null selection after the search filter
            // replaces the list, is swallowed and the previous preview image stays.
            try
            {
                using (Database bdb = new Database(false, true))
                {
                    // The file is opened again on every selection change, because the database
                    // read in the constructor is disposed.
                    bdb.ReadDwgFile(_filePath, FileShare.Read, true, null);

                    using (Transaction bta = bdb.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = bta.GetObject(bdb.BlockTableId, OpenMode.ForRead) as BlockTable;

                        // The block table is indexed by the name shown in the list, which is the
                        // definition name gathered in GetBlockReferences.
                        var block = bt[BlocksListBox.SelectedItem.ToString()];
                        BlockTableRecord btr = (BlockTableRecord)bta.GetObject(block, OpenMode.ForRead);

                        PreviewImage.Source = ConvertBitmap(btr.PreviewIcon);

                        bta.Commit();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public BitmapImage ConvertBitmap(System.Drawing.Bitmap bitmap)
        {
            // Converts a GDI+ bitmap to a WPF image by encoding it as BMP into memory and decoding
            // it from there.
            MemoryStream memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);

            var blockImage = new BitmapImage();
            blockImage.BeginInit();
            // Save leaves the stream at its end, so it is rewound before the image reads from it.
            memory.Seek(0, SeekOrigin.Begin);
            blockImage.StreamSource = memory;
            blockImage.EndInit();

            return blockImage;
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if(string.IsNullOrEmpty(SearchTextBox.Text))
            {
                    BlocksListBox.ItemsSource = originalSource;
            }
            else
            {
                // Matching ignores case by upper-casing both sides, so typing "door" keeps
                // "DOOR_900"; an empty box restores the full list.
                BlocksListBox.ItemsSource = originalSource.Where(x => x.ToUpper().Contains(SearchTextBox.Text.ToUpper())).ToList();
            }
        }
    }
}
