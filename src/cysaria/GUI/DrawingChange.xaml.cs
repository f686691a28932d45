/*
 * A dialog for choosing a picture file and naming the device it shows, with a manufacturer and a
 * model. A tree of the image folder supplies the file, and the manufacturer list comes from file
 * names in the database folder. Choosing a manufacturer loads its models through SoftDatabase.
 * Submit copies the combo box texts and the selected path into fields, which the caller reads
 * through the Return methods once the dialog closes with a true result. In quick form the
 * manufacturer box is disabled and selecting a picture copies its relative path into the model
 * box.
 */
using ixsato.Properties;
using SoftDatabase = Scheme_Manager.SoftDatabase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace cysaria.GUI
{
    /// <summary>
    /// Interaction logic for DrawingChange.xaml
    /// </summary>
    public partial class DrawingChange : Window
    {
        List<string> _models = new List<string>();
        List<string> _manufacturers = new List<string>();
        List<string> _files = new List<string>();

        string _manufacturer;
        string _model;
        string _sysname;
        string _filePath;

        public DrawingChange()
        {
            InitializeComponent();

            // Get list of pictorial files
           _files = GetFilesFromFolder(Settings.Default.PathToImageFolder);

            // Get list of manufacturers
            _manufacturers = GetFilesFromFolder(Settings.Default.PathToDatabaseFolder);

            // Extensions are stripped only for display, so a file "Acme.xml" shows as "Acme";
            // GetModelsFromDatabase appends ".xml" back to the selected name.
            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

            ListDirectory(DevicesTreeView, Settings.Default.PathToImageFolder);

            // The saved quick-form choice is restored here, and CheckFormStatus then applies it
            // and saves it again.
            QuickFormCheckBox.IsChecked = Settings.Default.IsSimple;
            CheckFormStatus();
        }

        public string ReturnFullModel()
        {
            // In quick form the manufacturer box is disabled, so this joins whatever text it still
            // holds with the description, separated by one space.
            return _manufacturer + " " + _model;
        }
        public string ReturnFilePath()
        {
            return _filePath;
        }
        public string ReturnSysname()
        {
            return _sysname;
        }

        /// <summary>
        /// Retrive list of model file names
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private List<string> GetFilesFromFolder(string folder)
        {
            List<string> fileItems = new List<string>();
            // Only the folder's own files are listed, not subfolders, and the list holds bare
            // names rather than full paths.
            string[] filePaths = Directory.GetFiles(folder);
            foreach (string filePath in filePaths)
            {
                if (Path.GetFileName(filePath).StartsWith(".")) continue;
                fileItems.Add(Path.GetFileName(filePath));
            }
            fileItems = fileItems.OrderBy(x => x).ToList();

            return fileItems;
        }

        private void DevicesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = DevicesTreeView.SelectedItem as TreeViewItem;


            string fullPath = GetFullPath(item);

            try
            {
                // If no item is selected, or the item is a folder rather than an image, loading
                // fails. The catch then leaves the preview, _filePath and the model text
                // unchanged.
                PreviewImage.Source = new BitmapImage(new Uri(Settings.Default.PathToImageFolder + @"\" + fullPath));

                _filePath = Settings.Default.PathToImageFolder + @"\" + fullPath;

                // IsChecked is nullable, so an indeterminate state counts as unchecked here.
                if (QuickFormCheckBox.IsChecked == true)
                {
                    ModelCombobox.Text = fullPath;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ListDirectory(TreeView treeView, string path)
        {
            treeView.Items.Clear();
            var rootDirectoryInfo = new DirectoryInfo(path);
            treeView.Items.Add(CreateDirectoryNode(rootDirectoryInfo));
        }

        private static TreeViewItem CreateDirectoryNode(DirectoryInfo directoryInfo)
        {
            // The root node is named after the image folder itself, and GetFullPath leaves that
            // name out of the path it builds.
            var directoryNode = new TreeViewItem { Header = directoryInfo.Name };
            foreach (var directory in directoryInfo.GetDirectories())
                directoryNode.Items.Add(CreateDirectoryNode(directory));

            foreach (var file in directoryInfo.GetFiles())
            {
                if (file.Name.StartsWith(".")) continue;

                // The suffix test is case-sensitive, so a file named "A.JPG" is skipped.
                if(!file.Name.EndsWith("jpg") && !file.Name.EndsWith("jpeg") && !file.Name.EndsWith("png") && !file.Name.EndsWith("bmp") && !file.Name.EndsWith("tiff")) continue;

                directoryNode.Items.Add(new TreeViewItem { Header = file.Name });
            }

            return directoryNode;
        }

        private void ManufacturerCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The model text is cleared before reloading so a model from the previous manufacturer
            // is not kept.
            ModelCombobox.Text = "";
            GetModelsFromDatabase();
            ModelCombobox.ItemsSource = _models;
        }

        private void GetModelsFromDatabase()
        {
            try
            {
                string q = "SELECT Model from Full_Table";
                string conn = @"Data Source = " + Path.Combine(Settings.Default.PathToDatabaseFolder, ManufacturerCombobox.SelectedItem.ToString() + ".xml") + ";Version=3";
                string columnname = "Model";

                _models = SoftDatabase.ReturnList(conn, q, columnname);
            }
            catch (Exception)
            {
                // On any failure, such as no selection, the model list is emptied rather than
                // keeping the previous manufacturer's models.
                _models.Clear();
                ModelCombobox.ItemsSource = _models;
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            _manufacturer = ManufacturerCombobox.Text;
            _model = ModelCombobox.Text;

            TreeViewItem item = DevicesTreeView.SelectedItem as TreeViewItem;

            // If nothing is selected, _filePath keeps the value from the last preview, or null. If
            // a folder is selected, it becomes that folder's path.
            if (item != null)
            {
                string fullPath = GetFullPath(item);

                _filePath = Settings.Default.PathToImageFolder + @"\" + fullPath;
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Retrive the whole path of selected item of Treeview
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public string GetFullPath(TreeViewItem node)
        {
            if (node == null) throw new ArgumentNullException();
            // The loop prefixes each ancestor except the root. For example, selecting "a.png"
            // under "Pumps" under the root gives "Pumps\a.png". Selecting the root itself returns
            // just its own name.
            string buffer = Convert.ToString(node.Header);
            TreeViewItem tempILI = GetParentItem(node);

            while (true)
            {
                if (tempILI == null) break;
                if (GetParentItem(tempILI) != null)
                    buffer = tempILI.Header + @"\" + buffer;
                tempILI = GetParentItem(tempILI);
            }
            return buffer;
        }

        private static TreeViewItem GetParentItem(TreeViewItem item)
        {
            // The parent is found by walking up the visual tree until a TreeViewItem is met, so
            // this works only for items that are already shown on screen.
            DependencyObject dObj = VisualTreeHelper.GetParent(item);
            while (dObj != null)
            {
                if (dObj is TreeViewItem) return (TreeViewItem)dObj;
                dObj = VisualTreeHelper.GetParent(dObj);
            }
            return null;
        }

        private void CheckFormStatus()
        {
            if (QuickFormCheckBox.IsChecked == true)
            {
                ModelLabel.Content = "Description";
                ManufacturerCombobox.IsEnabled = false;

                // Every change is saved to the settings at once, so the next dialog opens in the
                // same form.
                Settings.Default.IsSimple = true;
                Settings.Default.Save();

            }
            else if (QuickFormCheckBox.IsChecked == false)
            {
                ModelLabel.Content = "Model";
                ManufacturerCombobox.IsEnabled = true;

                Settings.Default.IsSimple = false;
                Settings.Default.Save();
            }
        }

        private void QuickFormCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckFormStatus();
        }
    }
}
