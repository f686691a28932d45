/*
 * Lets the user pick a root image folder, browse its images in a depth-limited tree, preview one,
 * set a width and height, manufacturer and model, then pass them to InsertImage.AttachRasterImage.
 * The chosen folder, size text and quick-form flag persist in Settings.Default, and the
 * path-building code reads the folder from there. The constructor runs GetInitialForTreeView,
 * which fills the tree through ListDirectory and CreateDirectoryNode. A tree selection goes
 * through GetFullPath to load the preview, and the submit button rebuilds the same path. Choosing
 * a manufacturer loads that database file's models through SoftDatabase into the model box.
 */
using ixsato.Properties;
using SoftDatabase = Scheme_Manager.SoftDatabase;
using DocumentFormat.OpenXml.Bibliography;
using SpreadsheetLight;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace cysaria.GUI
{
    /// <summary>
    /// Interaction logic for MainForm.xaml
    /// </summary>
    public partial class MainForm : Window
    {
        /// <summary>
        /// Replaced, not refilled, by each GetModelsFromDatabase call, so the model box must be
        /// rebound after every load.
        /// </summary>
        private List<string> _models = new List<string>();
        /// <summary>
        /// Bare file names from the database folder, sorted; the manufacturer box shows them
        /// without extensions.
        /// </summary>
        private List<string> _manufacturers = new List<string>();
        private List<string> _files = new List<string>();
        /// <summary>
        /// Shared by all windows and keyed by extension only, so the first file seen with an
        /// extension decides the icon for every later file with that extension.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Bitmap> IconCache = new ConcurrentDictionary<string, Bitmap>();
        ObservableCollection<string> _treeViewSource = new ObservableCollection<string>();
        /// <summary>
        /// Assigned only when a saved folder is reused at startup; paths are otherwise built from
        /// Settings.Default.PathToImageFolder.
        /// </summary>
        private string RootPath = string.Empty;
        public MainForm()
        {
            InitializeComponent();

            // Runs before the saved sizes are read, so the tree and manufacturer list are filled
            // first.
            GetInitialForTreeView(true);

            WidthTextBox.Text = Settings.Default.ImageWidth;
            HeightTextBox.Text = Settings.Default.ImageHeight;
            QuickFormCheckBox.IsChecked = Settings.Default.IsSimple;

            // Called after the checkbox takes its saved value so the labels and enabled boxes
            // match the saved mode.
            CheckFormStatus();
        }

        void SetInitialData()
        {
            // The align checkboxes divide by the preview's width or height, so they are enabled
            // only while a preview is loaded.
            if (PreviewImage.Source != null)
            {
                AlignWidthCheckBox.IsEnabled = true;
                AlignHeightCheckBox.IsEnabled = true;
            }
            else
            {
                AlignWidthCheckBox.IsEnabled = false;
                AlignHeightCheckBox.IsEnabled = false;
            }
        }

        public static Bitmap GetIcon(string file)
        {
            var extension = System.IO.Path.GetExtension(file);

            // A hit returns at once: after "a.pdf" is cached, "b.pdf" gets the same bitmap without
            // touching the file.
            if (IconCache.TryGetValue(extension, out var icon))
                return icon;

            // The null-conditional stores null when no icon is found, and later lookups for that
            // extension return the cached null.
            icon = System.Drawing.Icon.ExtractAssociatedIcon(file)?.ToBitmap();

            // TryAdd keeps whichever bitmap another thread stored first, while this call still
            // returns its own.
            IconCache.TryAdd(extension, icon);

            return icon;
        }

        private static IEnumerable<string> GetExtensionsFromFilter(string filter)
        {
            if (filter == null)
                return null;

            // Takes the last pair of brackets: "Images (*.png; *.jpg)" gives "*.png; *.jpg", then
            // the split and trim give "*.png" and "*.jpg".
            var openB = filter.LastIndexOf('(');

            // No '(' or a '(' as the last character means there is no pattern list, and the caller
            // then lists every file.
            if (openB == -1 || openB == filter.Length - 1)
                return null;

            var closeB = filter.LastIndexOf(')');

            if (closeB == -1)
                return null;
            
            var filterExt = filter.Substring(openB + 1, closeB - openB - 1);
            var ext = filterExt.Split(';').Select(e => e.Trim());

            return ext;
        }

        private static IEnumerable<string> EnumerateFiles(string path, string filter)
        {
            var ext = GetExtensionsFromFilter(filter);

            if (ext == null || !ext.Any())
                return Directory.EnumerateFiles(path);

            // Each pattern is enumerated separately, so Distinct removes a file that matches more
            // than one, as with "*.jp*;*.jpg".
            return ext.SelectMany(e => Directory.EnumerateFiles(path, e)).Distinct();
        }

        /// <summary>
        /// With initial true, a saved folder that still exists is used without asking. Otherwise
        /// the folder dialog opens; cancelling returns before Show, and Change folder shows it again.
        /// </summary>
        private void GetInitialForTreeView(bool initial)
        {
            // The window is hidden while the folder dialog is open; cancelling returns without
            // showing it again.
            this.Hide();
            if(!String.IsNullOrEmpty(Settings.Default.PathToImageFolder) &&
                Directory.Exists(Settings.Default.PathToImageFolder) && initial == true)
            {
                RootPath = Settings.Default.PathToImageFolder;
            }
            else
            {
                var fileDialog = new WinForms.FolderBrowserDialog();
                fileDialog.Description = "Select folder...";

                // A folder named GALRIRIO under the roaming application data folder is created if
                // missing and used as the dialog's start folder when no saved folder exists.
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string folderPath = Path.Combine(appDataPath, "GALRIRIO");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                if (!String.IsNullOrEmpty(Settings.Default.PathToImageFolder) &&
                Directory.Exists(Settings.Default.PathToImageFolder))
                {
                    fileDialog.SelectedPath = Settings.Default.PathToImageFolder;
                }
                else
                {
                    fileDialog.SelectedPath = folderPath;
                }

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Get full path of selected folder
                    string fullPathToFolder = fileDialog.SelectedPath;
                    // Only an OK result changes and saves the stored folder; the later steps read
                    // the folder back from Settings.
                    Settings.Default.PathToImageFolder = fullPathToFolder;
                    Settings.Default.Save();
                }
                else
                {
                    return;
                } 
            }
            this.Show();
            _files = GetFilesFromFolder(Settings.Default.PathToImageFolder);
            // Manufacturers come from the stored database folder, whose names
            // GetModelsFromDatabase later joins with ".xml".
            _manufacturers = GetFilesFromFolder(Settings.Default.PathToDatabaseFolder);

            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x => System.IO.Path.GetFileNameWithoutExtension(x)).ToList();
            ListDirectory(DevicesTreeView, Settings.Default.PathToImageFolder);
            
            SetInitialData();
        }

        void ListDirectory(TreeView treeView, string path)
        {
            treeView.Items.Clear();
            bool localUri = Uri.IsWellFormedUriString(path, UriKind.Absolute);
            var rootDirectoryInfo = new DirectoryInfo(path);
            // Depth 5 lets the root and three levels of subfolders list their contents; folders
            // four levels down appear as nodes with no children.
            treeView.Items.Add(CreateDirectoryNode(rootDirectoryInfo, 5));
        }

        static TreeViewItem CreateDirectoryNode(DirectoryInfo directoryInfo, int depth)
        {
            // Decrementing first means a call with depth 1 returns just the header node.
            depth--;

            // An exception from reading a folder returns null, and the parent skips null nodes, so
            // such a subfolder is left out of the tree.
            try
            {
                var directoryNode = new TreeViewItem { Header = directoryInfo.Name };
                if (depth > 0)
                {
                    // Subfolders are added before files, so folders come first under each node.
                    foreach (var directory in directoryInfo.GetDirectories())
                    {
                        var subDirectoryNode = CreateDirectoryNode(directory, depth);
                        if (subDirectoryNode != null)
                        {
                            directoryNode.Items.Add(subDirectoryNode);
                        }
                    }

                    foreach (var file in directoryInfo.GetFiles())
                    {
                        if (file.Name.StartsWith("."))
                            continue;

                        // EndsWith is case-sensitive and does not check for a dot, so "PHOTO.JPG"
                        // is skipped while "xpng" is listed.
                        if (!file.Name.EndsWith("jpg") && !file.Name.EndsWith("jpeg") && !file.Name.EndsWith("png")
                            && !file.Name.EndsWith("bmp") && !file.Name.EndsWith("tiff") && !file.Name.EndsWith("tif"))
                            continue;

                        directoryNode.Items.Add(new TreeViewItem { Header = file.Name });
                    }
                }
                return directoryNode;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private List<string> GetFilesFromFolder(string folder)
        {
            List<string> files = new List<string>();

            // Returns names without their folder, skipping names that start with a dot, sorted
            // with the default string order.
            string[] allFiles = Directory.GetFiles(folder);

            foreach (var item in allFiles)
            {
                string file = Path.GetFileName(item);

                if (file.StartsWith("."))
                    continue;

                files.Add(file);
            }

            files = files.OrderBy(x => x).ToList();
            return files;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            WidthTextBox.Text = WidthTextBox.Text.Replace(',', '.');
            HeightTextBox.Text = HeightTextBox.Text.Replace(',', '.');

            // The window stays hidden while the image is attached and is shown again on both
            // success and failure.
            Hide();
            try
            {
                
                Settings.Default.ImageWidth = WidthTextBox.Text;
                Settings.Default.ImageHeight = HeightTextBox.Text;
                Settings.Default.Save();

                TreeViewItem treeItem = DevicesTreeView.SelectedItem as TreeViewItem;

                string path = GetFullPath(treeItem);

                // The relative tree path is joined to the stored folder; with nothing selected
                // GetFullPath returns "" and the name ends in a backslash.
                string fileName = Settings.Default.PathToImageFolder + "\\" + path;

                string model;
                string manufactorer = ManufacturerCombobox.Text;
                string mainModel = ModelCombobox.Text;

                // Manufacturer "ABC" and model "100" give "ABC 100".
                model = manufactorer + " " + mainModel;

                InsertImage.AttachRasterImage(fileName, model, SysnameCombobox.Text, QuantityTextBox.Text,
                QuantityCheckBox.IsChecked.Value, Convert.ToDouble(WidthTextBox.Text, CultureInfo.InvariantCulture), Convert.ToDouble(HeightTextBox.Text, CultureInfo.InvariantCulture), QuickFormCheckBox.IsChecked.Value);

                Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Show();
            }
        }

        private void DevicesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Uses the selected item's string form as the path; any failure is swallowed and
                // leaves the preview and size label unchanged.
                PreviewImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Settings.Default.PathToImageFolder + "\\" + DevicesTreeView.SelectedItem.ToString()));
                // ImageSource sizes are in device-independent units and rounded to whole numbers
                // here, so a 720-pixel-wide image at 72 DPI reads as 960.
                SizeLabel.Content = Math.Round(PreviewImage.Source.Width).ToString() + "x" + Math.Round(PreviewImage.Source.Height).ToString();
            }
            catch (Exception ex)
            {

            }
        }

        private void ManufacturerCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the typed model first, and ItemsSource is set after the load because the load
            // replaces the list.
            ModelCombobox.Text = "";
            GetModelsFromDatabase();
            ModelCombobox.ItemsSource = _models;
        }

        private void GetModelsFromDatabase()
        {
            try
            {
                string sqlQuery = "SELECT Model from Full_Table";
                // Builds the connection string from the database folder and the selected
                // manufacturer name plus ".xml"; with no selection ToString throws and the catch
                // empties the list.
                string connectionString = "Data Source = " + Path.Combine(Settings.Default.PathToDatabaseFolder, ManufacturerCombobox.SelectedItem.ToString() + ".xml") + ";Version=3";
                string targetColumn = "Model";

                _models = SoftDatabase.ReturnList(connectionString, sqlQuery, targetColumn);

            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // Clears the list still bound to the model box and rebinds it, so a failed load
                // shows no models.
                _models.Clear();
                ModelCombobox.ItemsSource = _models;
            }

        }

        private void AlignWidthCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                WidthTextBox.Text = WidthTextBox.Text.Replace(',', '.');
                HeightTextBox.Text = HeightTextBox.Text.Replace(',', '.');

                string tmp = WidthTextBox.Text.Replace(',', '.');
                double.TryParse(tmp, NumberStyles.Any, CultureInfo.InvariantCulture, out double width);
                // Keeps the preview's aspect ratio: an 800x600 image with width 40 gives height
                // 600*40/800 = 30. Unparsable width gives 0 from TryParse, and no preview throws
                // and changes nothing.
                HeightTextBox.Text = (Math.Round(PreviewImage.Source.Height * width / PreviewImage.Source.Width, 1)).ToString(CultureInfo.InvariantCulture);

                HeightTextBox.Text = HeightTextBox.Text.Replace(',', '.');
            }
            catch (Exception ex)
            {

            }
        }

        private void AlignHeightCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                WidthTextBox.Text = WidthTextBox.Text.Replace(',', '.');
                HeightTextBox.Text = HeightTextBox.Text.Replace(',', '.');

                string tmp = HeightTextBox.Text.Replace(',', '.');
                double.TryParse(tmp, NumberStyles.Any, CultureInfo.InvariantCulture, out double height);
                // Mirror of the width case: an 800x600 image with height 30 gives width 800*30/600
                // = 40.
                WidthTextBox.Text = (Math.Round(PreviewImage.Source.Width * height / PreviewImage.Source.Height, 1)).ToString(CultureInfo.InvariantCulture);

                WidthTextBox.Text = WidthTextBox.Text.Replace(',', '.');
            }
            catch (Exception ex)
            {

            }
        }

        private void WidthTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed chunk with a character other than digits, dot or comma; the check
            // is per character, so "1..2" can still be typed and then fails when submitted.
            Regex regex = new Regex("[^0-9.,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void HeightTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void QuantityTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digits only, so the quantity text box accepts no sign or separator.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void DevicesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem treeItem = DevicesTreeView.SelectedItem as TreeViewItem;

            // A relative path without the root folder name, e.g. root "Images", folder "Cams",
            // file "a.png" gives "Cams\a.png".
            string path = GetFullPath(treeItem);

            try
            {
                // Any failure to load the image, such as a folder being selected, is swallowed and
                // leaves the previous preview.
                PreviewImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Settings.Default.PathToImageFolder + "\\" + path));
                SizeLabel.Content = Math.Round( PreviewImage.Source.Width, 1).ToString() + "x" + Math.Round(PreviewImage.Source.Height, 1).ToString();

                SetInitialData();

                // In quick mode the model box is labelled Description and gets the selected
                // relative path.
                if (QuickFormCheckBox.IsChecked == true)
                {
                    ModelCombobox.Text = path;
                }
            }
            catch (Exception ex)
            {

            }
        }

        public string GetFullPath(TreeViewItem node)
        {
            try
            {
                if (node is null) throw new ArgumentNullException();
                string path = Convert.ToString(node.Header);
                // Walks up through parent tree items, adding each header except the topmost one,
                // because the stored folder already is the root.
                for (var i = GetParentItem(node); i != null; i = GetParentItem(i))
                {
                    if (GetParentItem(i) != null)
                        path = i.Header + "\\" + path;
                }
                return path;
            }
            catch (Exception)
            {
                // A null node throws inside the try and also ends here, so callers always get a
                // string.
                return "";
            }
        }

        static TreeViewItem GetParentItem(TreeViewItem item)
        {
            // Starts from the item's visual parent and climbs until a TreeViewItem is found; the
            // root item returns null.
            for (var viParent = VisualTreeHelper.GetParent(item); viParent != null; viParent = VisualTreeHelper.GetParent(viParent))
                if (viParent is TreeViewItem) return (TreeViewItem)viParent;
            return null;
        }

        private void DevicesSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void WidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void HeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void ChangeFolderBTN_Click(object sender, RoutedEventArgs e)
        {
            // With false the folder dialog always opens; this Show brings the window back after a
            // cancel, when GetInitialForTreeView returns with it hidden.
            GetInitialForTreeView(false);
            Show();
        }

        public bool IsImageNotNull()
        {
            // True once a preview image has been loaded.
            if (PreviewImage.Source == null)
                return false;
            return true;
        }

        private void QuickFormCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void CheckFormStatus()
        {
            // A null IsChecked matches neither branch and leaves the form and settings as they
            // are.
            if (QuickFormCheckBox.IsChecked == true)
            {
                // Quick mode relabels the model box and disables manufacturer and sysname, and the
                // mode is saved at once.
                ModelLabel.Content = "Description";
                ManufacturerCombobox.IsEnabled = false;
                SysnameCombobox.IsEnabled = false;

                Settings.Default.IsSimple = true;
                Settings.Default.Save();
            }
            else if (QuickFormCheckBox.IsChecked == false)
            {
                ModelLabel.Content = "Model";
                ManufacturerCombobox.IsEnabled = true;
                SysnameCombobox.IsEnabled = true;

                Settings.Default.IsSimple = false;
                Settings.Default.Save();
            }
        }

        private void QuickFormCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Handled on Click so both checking and unchecking reapply the form state;
                // exceptions such as a failed settings save are swallowed.
                CheckFormStatus();
            }
            catch (Exception w)
            {

            }
        }
    }

    public static class StringExtension
    {
        public static double DoubleParseAdvanced(this string strToParse, char decimalSymbol = ',')
        {
            // Takes the first numeric run, allowing a sign, a space group and either '.' or
            // decimalSymbol as the decimal mark, e.g. "Width 12,5" matches "12,5".
            string matched = Regex.Match(strToParse, @"([-]?[0-9]+)([\s])?([0-9]+)?[." + decimalSymbol + @"]?([0-9 ]+)?([0-9]+)?").Value;
            if (matched.Length > 0 && strToParse.Contains(matched))
            {
                // Culture separator can be comma or period, independing from the decimalSymbol parameter
                string cultureSeparator = System.Windows.Forms.Application.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                // Both '.' and decimalSymbol become the current culture's separator before
                // double.Parse, so "12,5" gives 12.5 in any culture; with no match the result is
                // 0.
                matched = matched.Replace(@".", cultureSeparator).Replace(decimalSymbol.ToString(), cultureSeparator);
                return double.Parse(matched);
            }
            return 0;
        }
    }
}
