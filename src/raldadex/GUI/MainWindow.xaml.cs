/*
 * Backs the main window of a BricsCAD plug-in that manages cable routes, cable traces and block
 * symbols in the active drawing. The constructor binds the data grids to their view models and
 * captures the active document, database and editor. It then loads the tray-model XML into a tree,
 * lists DWG block files from a stored folder and fills the manufacturer list from a shared folder.
 * Grid selection handlers select the matching entities in the drawing and zoom to their combined
 * extents. Editing handlers open a dialog, then change entities, block attributes or extended data
 * inside a locked document and one transaction, and finally refresh the view models and the
 * screen.
 */
using ixsato.Properties;
using raldadex.CAD;
using raldadex.Classes;
using raldadex.Excel;
using raldadex.SQLite;
using raldadex.XML;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using static raldadex.Classes.CableRoute;
using static raldadex.Classes.SymbolsMethods;
using static raldadex.XData.CableRoutes;
using static raldadex.XML.XML;
using ixsato.CommonMethods;
using TextBox = System.Windows.Controls.TextBox;
using Properties = ixsato.Properties;

namespace raldadex.GUI
{
    public partial class MainWindow
    {
        #region Variables
        /// <summary>
        /// File names without folder, taken from the DWG block folder each time that folder is
        /// (re)loaded.
        /// </summary>
        List<string> _files = new List<string>();
        /// <summary>
        /// Model names of the selected manufacturer; this list is handed to ModelCombobox as its
        /// ItemsSource.
        /// </summary>
        List<string> _models = new List<string>();  
        /// <summary>
        /// File names (with extension) of the .xml files found in the shared library folder; the
        /// combobox shows them without extension.
        /// </summary>
        List<string> _manufacturers = new List<string>(); 
        /// <summary>
        /// View model behind the cable-route grid; handlers call CableRouteUpdate on it after
        /// changing routes so the grid reflects the drawing.
        /// </summary>
        CableRouteViewModel crvm;
        /// <summary>
        /// View model behind the cable-trace grid; its CableTraceItems are also used to check for
        /// duplicate trace titles.
        /// </summary>
        CableTraceViewModel ctvm;
        /// <summary>
        /// View model behind the symbols grid; it is created only when a drawing was open at
        /// construction, and SymbolUpdate re-reads the symbols.
        /// </summary>
        SymbolViewModel svm;
        /// <summary>
        /// Document, database and editor captured once in the constructor, so every handler that
        /// uses these fields works on the drawing that was active when the window was built; the
        /// IsDisposed checks stop them once that drawing is closed.
        /// </summary>
        Document doc;
        Database db;
        Editor ed;
        /// <summary>
        /// Values of the edited symbol taken when a cell edit begins, so CellEditEnding can skip
        /// the attribute write when the text did not change.
        /// </summary>
        private string _sysname = "";
        private string _note = "";
        private string _location = "";
        /// <summary>
        /// Receives the stored DWG folder only when that folder is reused at start-up.
        /// </summary>
        private string RootPath = string.Empty;
        /// <summary>
        /// Matches any character that is not a digit or a dot; a match means the typed text is
        /// rejected, so "1.5" passes while "a" or "-" is blocked.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.]+");
        /// <summary>
        /// Shared by all instances and keyed by file extension, so the first file seen with an
        /// extension decides the icon returned for every later file with that extension.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Bitmap> IconCache =
                                new ConcurrentDictionary<string, Bitmap>();
        #endregion

        //Конструктор, загружает базу лотков, библиотеку блоков и список производителей
        public MainWindow()
        {
            // The grids must exist before their DataContext is set, so InitializeComponent comes
            // first.
            InitializeComponent();
            crvm = new CableRouteViewModel();
            CableRoutesDataGrid.DataContext = crvm;

            ctvm = new CableTraceViewModel();
            CableTracesDataGrid.DataContext = ctvm;

            // Without an open drawing the constructor stops here: the two route grids are already
            // bound, but the tray tree, block folder, symbol grid and manufacturer list stay
            // unset.
            doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            db = doc.Database;
            ed = doc.Editor;

            // The tray XML is loaded only when a path is stored and the file still exists;
            // otherwise the tree stays empty until a base is created or selected.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.PathToXMLRoutes) && File.Exists(Properties.Settings.Default.PathToXMLRoutes))
            {
                XML.XML.LoadXML(ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
            }
            
            // Passing true lets a valid stored DWG folder be reused without showing the folder
            // dialog.
            GetInitialForTreeView(true);

            svm = new SymbolViewModel();
            SymbolsDataGrid.DataContext = svm;

            // Each .xml file in this shared folder counts as one manufacturer. GetModelsFromDatabase
            // later rebuilds the path as this folder plus the name plus ".xml", so these files are
            // expected to carry that extension.
            _manufacturers = GetFilesFromFolder(@"C:\Users\Public\SharedLibrary").Where(x => x.EndsWith(".xml")).ToList();
            // The combobox shows "Name" for a file "Name.xml"; GetModelsFromDatabase adds the
            // extension back when it opens the file.
            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x=>Path.GetFileNameWithoutExtension(x)).ToList();

            // Lets the tray tree keep its sort order live as its items change.
            ModelsTreeView.Items.IsLiveSorting = true;
        }

        #region Лоток 
        private void SelectedCableRoutesLength()
        {
            IList items = CableRoutesDataGrid.SelectedItems;
            double sum = 0;
            foreach(raldadex.Classes.CableRoute item in items)
            {
                sum += Convert.ToDouble(item.Length);
            }
            SelectedLengthTextBlock.Text = sum.ToString();
        }

        /// <summary>
        /// Mirrors the grid selection into the drawing: finds each route's polyline by its handle,
        /// rebuilds the component panel, selects those polylines and zooms to their combined
        /// extents.
        /// </summary>
        private void CableRoutesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handlers use the document captured at start-up, so they stop once that drawing has
            // been closed.
            if (doc.IsDisposed) return;
            try
            {
                // The selected items are copied into a typed list before the transaction starts.
                var selectedItems = CableRoutesDataGrid.SelectedItems;
                var crs = new List<raldadex.Classes.CableRoute>();
                foreach (raldadex.Classes.CableRoute item in selectedItems)
                {
                    crs.Add(item);
                }
                var objectIds = new List<ObjectId>();
                var extents = new List<Extents3d>();
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    foreach (raldadex.Classes.CableRoute cr in crs)
                    {
                        // The route's UniqueId is a hexadecimal handle; the polyline it points to
                        // is the one that is zoomed to, selected, and read for additional
                        // components.
                        ObjectId id = GetObjectIdFromHandle(cr.UniqueId);
                        var polyline = (Polyline)transaction.GetObject(id, OpenMode.ForRead);
                        // Called once per selected route and each call clears the panel first, so
                        // after a multi-selection the panel shows the components of the last route
                        // only.
                        GetAllComponents(id, transaction);
                        extents.Add(polyline.GeometricExtents);
                        objectIds.Add(id);
                    }
                    // Objects were only read, so committing here changes nothing in the drawing.
                    transaction.Commit();
                }

                // Builds one box around all extents from the smallest minimum X and Y and the
                // largest maximum X and Y, flattened to Z 0; for example (0,0)-(10,5) and
                // (4,-2)-(8,12) give (0,-2)-(10,12). With nothing selected, First throws and the
                // empty catch leaves the view as it was.
                Point3d minPointScr = new Point3d(extents.OrderBy(x => x.MinPoint.X).First().MinPoint.X, extents.OrderBy(x => x.MinPoint.Y).First().MinPoint.Y, 0);
                Point3d maxPointScr = new Point3d(extents.OrderByDescending(x => x.MaxPoint.X).First().MaxPoint.X, extents.OrderByDescending(x => x.MaxPoint.Y).First().MaxPoint.Y, 0);

                Extents3d blockExtents = new Extents3d(minPointScr, maxPointScr);
                // Makes the same objects the editor's pick-first selection, so they stay selected
                // in the drawing.
                ed.SetImpliedSelection(objectIds.ToArray());
                SetViewToBlock(blockExtents, ed);
            }
            catch (System.Exception ex)
            { }
            // Outside the try, so the selected length is refreshed even when zooming fails or
            // nothing is selected.
            SelectedCableRoutesLength();
        }

        /// <summary>
        /// Reads the additional-component list stored under "AVCADAdditionalComponents" on the
        /// given entity, using the caller's transaction, and rebuilds dynamicStackPanel with one
        /// vertical row per item. Each row holds a Label with the model at child index 0 and a
        /// TextBox with the quantity at index 1; EditAdditionalItemsBTN_Click reads the rows back
        /// by these positions, so the order must stay as it is.
        /// </summary>
        private void GetAllComponents(ObjectId objectId, Transaction tr)
        {
            List<AdditionalItem> additionalItems = new List<AdditionalItem>();
            var currentEnt = (Entity)tr.GetObject(objectId, OpenMode.ForRead);
            // Entities without data for this application produce an empty list, which still clears
            // the panel below.
            if (currentEnt.GetXDataForApplication("AVCADAdditionalComponents") != null)
            {
                var list = raldadex.XData.CableRoutes.GetXDataList("AVCADAdditionalComponents", currentEnt);
                additionalItems.AddRange(list);
            }
            dynamicStackPanel.Children.Clear();

            for (int i = 0; i < additionalItems.Count; i++)
            {
                StackPanel stackPanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    Margin = new System.Windows.Thickness(5)
                };

                // Создаем Label
                System.Windows.Controls.Label label = new System.Windows.Controls.Label
                {
                    Content = $"{additionalItems[i].Model}" ?? "",
                    Width = 200
                };

                // Создаем TextBox
                System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox
                {
                    Width = 200,
                    Text = $"{additionalItems[i].Quantity}"
                };

                // Добавляем элементы в StackPanel
                stackPanel.Children.Add(label);
                // The TextBox must stay the second child; the save handler casts Children[1] to
                // TextBox.
                stackPanel.Children.Add(textBox);

                // Добавляем StackPanel в основной DynamicStackPanel
                dynamicStackPanel.Children.Add(stackPanel);
            }
        }

        /// <summary>
        /// Turns a hexadecimal handle string into an ObjectId of the captured database; for example
        /// "1A3" gives the handle 419. A string that is not hexadecimal makes Convert.ToInt64
        /// throw.
        /// </summary>
        private ObjectId GetObjectIdFromHandle(string uniqueId)
        {
            long handleOfExistingEntity = Convert.ToInt64(uniqueId, 16);
            Handle handleOfEntity = new Handle(handleOfExistingEntity);
            // The false argument asks only for an existing object; no new id is created for an
            // unknown handle.
            ObjectId objectIdOfEntity = db.GetObjectId(false, handleOfEntity, 0);
            return objectIdOfEntity;
        }

        /// <summary>
        /// Zooms the current view so the given world-coordinate extents fill two thirds of it,
        /// centred on their middle.
        /// </summary>
        private void SetViewToBlock(Extents3d ext, Editor ed)
        {
            if (doc.IsDisposed) return;
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                // This product maps view-plane coordinates to world coordinates, taking the view's
                // direction, target and twist into account; its inverse below moves the extents
                // into the view's own plane.
                Matrix3d matWCS2DCS = Matrix3d.Rotation
                (-view.ViewTwist, view.ViewDirection, view.Target) *
                Matrix3d.Displacement(view.Target - Point3d.Origin) *
                Matrix3d.PlaneToWorld(view.ViewDirection);
                ext.TransformBy(matWCS2DCS.Inverse());

                // A factor of 1.5 leaves a margin around the objects; extents 40 wide and 20 high
                // give a view 60 by 30 centred on their midpoint.
                view.Width = 1.5 * (ext.MaxPoint.X - ext.MinPoint.X);
                view.Height = 1.5 * (ext.MaxPoint.Y - ext.MinPoint.Y);

                view.CenterPoint = new Point2d((ext.MaxPoint.X + ext.MinPoint.X) / 2.0, (ext.MaxPoint.Y + ext.MinPoint.Y) / 2.0);
                ed.SetCurrentView(view);
            }
        }

        //назначение конструктива лоткам
        private void AssignModelBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // The window is hidden while the user works in the drawing and shown again after the
            // try, so it reappears even when an error is swallowed.
            this.Hide();
            try
            {
                // Takes the tray model selected in ModelsTreeView; the components dialog is opened
                // for that model from the stored tray XML.
                var xMLItem = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                var additionalItemsList = new List<AdditionalItem>();
                var cl = new AdditionalComponentsSelection(Properties.Settings.Default.PathToXMLRoutes, xMLItem.Model);
                cl.ShowDialog();
                additionalItemsList = cl.ReturnList();
                var w = new CT(xMLItem, additionalItemsList);
            }
            catch (Exception)
            { }
            // The route grid and screen are refreshed even when the assignment failed.
            crvm.CableRouteUpdate();
            ed.UpdateScreen();
            this.Show();
        }
         
        //Возвращает иконку файла по его расширению, используя кэш
        public static Bitmap GetIcon(string file)
        {
            // The cache is keyed by extension only, so "a.dwg" and "b.dwg" share one entry.
            var extension = Path.GetExtension(file);

            if (IconCache.TryGetValue(extension, out var bmp))
            {
                return bmp;
            }

            // When no icon can be extracted, the null result is cached and returned for later
            // files with this extension too.
            bmp = System.Drawing.Icon.ExtractAssociatedIcon(file)?.ToBitmap();

            IconCache.TryAdd(extension, bmp);

            return bmp;
        }

        //Получает из фильтра расширение / тип
        private static IEnumerable<string> GetExtensionsFromFilter(string filter)
        {
            // Returns the patterns between the last "(" and the last ")" of a filter label, split
            // on ";" and trimmed; "Images (*.png;*.jpg)" gives "*.png" and "*.jpg". A null filter,
            // a missing "(" or ")", or a "(" at the very end gives null.
            if (filter == null) return null;
            var trimPosition = filter.LastIndexOf('(');
            if (trimPosition == -1 || trimPosition == filter.Length - 1) return null;
            var trimEndPosition = filter.LastIndexOf(')');
            if (trimEndPosition == -1) return null;

            var extensionsString = filter.Substring(trimPosition + 1, trimEndPosition - trimPosition - 1);

            return extensionsString.Split(';').Select(e => e.Trim());
        }

        private static IEnumerable<string> EnumerateFiles(string path, string filter)
        {
            var extensions = GetExtensionsFromFilter(filter);
            // Without usable patterns every file in the folder is returned.
            if (extensions == null || !extensions.Any()) return Directory.EnumerateFiles(path);

            // Each pattern is searched separately, so Distinct removes files that match more than
            // one pattern.
            return extensions.SelectMany(e => Directory.EnumerateFiles(path, e)).Distinct();
        }

        /// <summary>
        /// Вывод списка файлов/папок в TreeView
        /// </summary>
        private void GetInitialForTreeView(bool initial)
        {
            // Создаем диалоговое окно выбора папки
            if (!(!string.IsNullOrEmpty(Properties.Settings.Default.PathToDWGFolder) && Directory.Exists(Properties.Settings.Default.PathToDWGFolder)
                && initial))
            {
                var browserDialog = new System.Windows.Forms.FolderBrowserDialog();
                browserDialog.Description = "Select folder...";
                // The fallback start folder is an "AVCAD" folder under the user's application-data
                // folder, created here when missing.
                var commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string avcadFolder = Path.Combine(commonAppDataFolder, "AVCAD");

                if (!Directory.Exists(avcadFolder))
                {
                    Directory.CreateDirectory(avcadFolder);
                }

                // The dialog opens at the stored folder when it is still valid, otherwise at the
                // fallback folder.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.PathToDWGFolder) && Directory.Exists(Properties.Settings.Default.PathToDWGFolder))
                {
                    browserDialog.SelectedPath = Properties.Settings.Default.PathToDWGFolder;
                }
                else
                {
                    browserDialog.SelectedPath = avcadFolder;
                }

                // Only a confirmed choice is stored in the settings; cancelling returns and leaves
                // the tree and file list as they were.
                if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string RootPath = browserDialog.SelectedPath;
                    Properties.Settings.Default.PathToDWGFolder = RootPath;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    return;
                }
            }
            else
            {
                RootPath = Properties.Settings.Default.PathToDWGFolder;
            }
            // Both the file list and the tree are read from the settings value, which by now holds
            // either the reused or the newly chosen folder.
            _files = GetFilesFromFolder(Properties.Settings.Default.PathToDWGFolder);

            ListDirectory(DWGTreeView, Properties.Settings.Default.PathToDWGFolder);
        }

        /// <summary>
        /// Получение папок из пути
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="path"></param>
        private void ListDirectory(System.Windows.Controls.TreeView treeView, string path)
        {
            // The tree is rebuilt from scratch with a single root node for the folder.
            treeView.Items.Clear();
            var rootDirectoryInfo = new DirectoryInfo(path);
            // A depth of 5 lists the contents of the root and three nested folder levels; folders
            // on the fifth level appear as nodes without children.
            treeView.Items.Add(CreateDirectoryNode(rootDirectoryInfo, 5));
        }

        /// <summary>
        /// Метод, который создает структуру папок для treeview
        /// </summary>
        /// <param name="directoryInfo"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        static TreeViewItem CreateDirectoryNode(DirectoryInfo directoryInfo, int depth)
        {
            // The depth is lowered before the check, so a call with 1 yields a bare node. Any
            // error, such as a folder that cannot be read, returns null and the parent leaves that
            // folder out.
            depth--;
            try
            {
                var directoryNode = new TreeViewItem { Header = directoryInfo.Name };

                if (depth > 0)
                {
                    directoryNode.IsExpanded = true;
                    foreach (var directory in directoryInfo.GetDirectories())
                    {
                        var node = CreateDirectoryNode(directory, depth);
                        if (node != null)
                        {
                            directoryNode.Items.Add(node);
                        }
                    }

                    foreach (var file in directoryInfo.GetFiles())
                    {

                        // Names starting with a dot are skipped, and only names ending in "dwg"
                        // (case-sensitive) are shown.
                        if (file.Name.StartsWith("."))
                            continue;
                        if (!file.Name.EndsWith("dwg")) continue;
                        directoryNode.Items.Add(new TreeViewItem { Header = file.Name });
                    }
                }

                return directoryNode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Получаем список файлов из папки
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private List<string> GetFilesFromFolder(string folder)
        {
            // Returns file names only, not full paths, leaving out names that start with a dot and
            // sorting the rest with the default string comparer. A missing folder makes
            // Directory.GetFiles throw.
            var list = new List<string>();

            string[] filePaths = Directory.GetFiles(folder);

            foreach (string path in filePaths)
            {
                if (Path.GetFileName(path).StartsWith("."))
                    continue;
                list.Add(Path.GetFileName(path));
            }
            list = list.OrderBy(x => x).ToList();
            return list;
        }

        /// <summary>
        /// Преобразуем пытчатую струтуру папок в понятную для системы
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private string GetNormalPath(string input)
        {
            // Backslashes become colons so drive and folders can be split on one separator;
            // "C\Folder\file.dwg" becomes "C:Folder:file.dwg", splits into C, Folder and file.dwg,
            // and is rebuilt as "C:\Folder\file.dwg".
            input = input.Replace("\\", ":");

            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input string cannot be null or empty", "input");


            // RemoveEmptyEntries drops the empty piece between "::" that an input such as
            // "C:\Folder" produces, so it still yields C and Folder.
            string[] parts = input.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 1)
                throw new ArgumentException("Invalid path format. Must contain at least one ':'", "input");

            // The first part is taken as the drive and gets ":\" appended, so an input without a
            // drive is read as starting with one.
            string driveLetter = parts[0].Trim();
            if (!driveLetter.EndsWith("\\"))
                driveLetter += ":\\";

            string path = Path.Combine(driveLetter, Path.Combine(parts.Skip(1).ToArray()));

            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Методы, сменяющий папку
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeFolderBTN_Click(object sender, MouseButtonEventArgs e)
        {
            GetInitialForTreeView(false);
        }
        #endregion

        #region Библиотека блоков

        /// <summary>
        /// метод, получающий полный путь из дерева папок
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string GetFullPath(TreeViewItem node)
        {
            // Builds the selected node's path by walking up the visual tree and prefixing each
            // ancestor header with a backslash, but not the topmost node, so the result is
            // relative to the DWG folder. For example root "Blocks", folder "Cameras" and file
            // "cam.dwg" give "Cameras\cam.dwg". A null node returns "".
            try
            {
                if (node == null)
                    throw new ArgumentNullException();

                string path = Convert.ToString(node.Header);

                // The inner check leaves out the ancestor that has no parent of its own, which is
                // the root folder node.
                for (TreeViewItem P = GetParentItem(node); P != null; P = GetParentItem(P))
                    if (GetParentItem(P) != null)
                        path = P.Header + "\\" + path;

                return path;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// метод, получающий родительский элемент дерева папок
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static TreeViewItem GetParentItem(TreeViewItem item)
        {
            // Walks the visual tree upward and returns the first TreeViewItem ancestor, or null at
            // the top; the item must already be part of a rendered tree.
            for (DependencyObject parent = VisualTreeHelper.GetParent(item); parent != null; parent = VisualTreeHelper.GetParent(parent))
                if (parent is TreeViewItem)
                    return (TreeViewItem)parent;

            return null;
        }

        /// <summary>
        /// метод вставки блока со стороны библиотеки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InsertBlock_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string path = GetFullPath((TreeViewItem)DWGTreeView.SelectedItem);
                // An empty path means nothing was selected in the block tree.
                if (path == "")
                {
                    System.Windows.MessageBox.Show("Select the block first");
                    return;
                }

                // The relative tree path is joined to the stored DWG folder to get the block file.
                string filePath = Path.Combine(Properties.Settings.Default.PathToDWGFolder, path);
                
                this.Hide();
                var blocksPreview = new BlocksPreview(filePath);
                blocksPreview.ShowDialog();
                if (blocksPreview.DialogResult == true)
                {
                    // Placement repeats so several copies can be inserted in a row; the loop ends
                    // only when SetBlock reports Cancel.
                    while (true)
                    { var scale = $"{FirstScaleTextBox.Text}:{SecondScaleTextBox.Text}";
                        var regex = new Regex("(.+)(:)(.+)");
                        if (!regex.IsMatch(scale))
                        {
                            scale = "1:1";
                        }
                        string manModel = "";
                        try
                        {
                            // If either combobox has no selection the exception is swallowed and
                            // the model text stays empty.
                            manModel = ManufacturerCombobox.SelectedItem.ToString() + " " + ModelCombobox.SelectedItem.ToString();
                        }
                        catch (Exception) { }
                        PromptStatus ps = ImportBlocks.SetBlock(doc, db, ed, filePath, Path.GetFileNameWithoutExtension(path),
                                                    scale, manModel, "", blocksPreview.GetSelectedObject(), "", "");
                        if (ps == PromptStatus.Cancel)
                        {
                            break;
                        }
                    }
                }
                svm.SymbolUpdate();
                ed.UpdateScreen();
                ed.Regen();
                this.Show();
            }
            catch (System.Exception ex)
            {
                // A sharing violation on the DWG file gets its own message; any other error shows
                // its raw text. The window is shown again in both cases.
                if (ex.Message == "eFileSharingViolation") System.Windows.MessageBox.Show("It seems that this file is opened somewhere.");
                    else System.Windows.MessageBox.Show(ex.Message);
                this.Show();
            }
        }
        #endregion

        #region Обозначения
        //Действия для выбора блоков в DataGrid
        private void SymbolsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same selection-and-zoom logic as the route grid, but each symbol's ObjectId is used
            // directly instead of a handle.
            if (doc.IsDisposed) return;
            try
            {
                var selectedItems = SymbolsDataGrid.SelectedItems;
                var symbols = new List<Symbol>();
                foreach (Symbol item in selectedItems)
                {
                    symbols.Add(item);
                }
                var objectIds = new List<ObjectId>();
                var extents = new List<Extents3d>();
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    foreach (Symbol symbol in symbols)
                    {
                        ObjectId id = symbol.ObjectId;
                        var entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);

                        extents.Add(entity.GeometricExtents);
                        objectIds.Add(id);
                    }
                    transaction.Commit();
                }

                // The combined box is built as in the route grid; an empty selection throws on
                // First and the catch leaves the view unchanged.
                Point3d minPointScr = new Point3d(extents.OrderBy(x => x.MinPoint.X).First().MinPoint.X, extents.OrderBy(x => x.MinPoint.Y).First().MinPoint.Y, 0);
                Point3d maxPointScr = new Point3d(extents.OrderByDescending(x => x.MaxPoint.X).First().MaxPoint.X, extents.OrderByDescending(x => x.MaxPoint.Y).First().MaxPoint.Y, 0);

                Extents3d blockExtents = new Extents3d(minPointScr, maxPointScr);
                ed.SetImpliedSelection(objectIds.ToArray());
                SetViewToBlock(blockExtents, ed);
            }
            catch (System.Exception ex)
            { }
        }

        //Удаление трассы
        private void DeleteRoute_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the drawing unchanged.
            MessageBoxResult ms = System.Windows.MessageBox.Show("Do you really want to delete the route(s)?", "Information", MessageBoxButton.YesNo);
            if (ms == MessageBoxResult.No)
            {
                return;
            }
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // Selected items are copied first because erasing and refreshing can change the
                // grid's selection.
                var selectedItems = CableRoutesDataGrid.SelectedItems;
                var crs = new List<raldadex.Classes.CableRoute>();
                foreach (raldadex.Classes.CableRoute item in selectedItems)
                {
                    crs.Add(item);
                }
                // The window is modeless, so the document is locked before objects are opened for
                // write.
                using (doc.LockDocument())
                {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    foreach (raldadex.Classes.CableRoute cr in crs)
                    {
                        // Each route owns two polylines, the one found by its handle and the one
                        // with its ObjectId, and both are erased; an error before Commit discards
                        // the erasures of all routes in this call.
                        ObjectId additionalId = GetObjectIdFromHandle(cr.UniqueId);
                        var additionalPolyline = (Polyline)transaction.GetObject(additionalId, OpenMode.ForWrite);
                        additionalPolyline.Erase(true);
                        var polyline = (Polyline)transaction.GetObject(cr.ObjectId, OpenMode.ForWrite);
                        polyline.Erase(true);
                    }
                    transaction.Commit();
                }
                }
            }
            catch (System.Exception ex)
            { }
            // The grid and screen are refreshed even when the deletion failed.
            crvm.CableRouteUpdate();
            ed.UpdateScreen();
        }

        //Удаление обозначения
        private void DeleteSymbol_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // All selected symbols are erased in one transaction, so a failure on any one of
                // them leaves every symbol in place.
                var selectedItems = SymbolsDataGrid.SelectedItems;
                var symbols = new List<Symbol>();
                foreach (Symbol item in selectedItems)
                {
                    symbols.Add(item);
                }

                var objectIds = new List<ObjectId>();

                using (doc.LockDocument())
                {
                    using (var transaction = db.TransactionManager.StartTransaction())
                    {
                        foreach (Symbol symbol in symbols)
                        {
                            ObjectId id = symbol.ObjectId;
                            var entity = (Entity)transaction.GetObject(id, OpenMode.ForWrite);
                            entity.Erase(true);
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            { }
            ed.UpdateScreen();
            svm.SymbolUpdate();
        }

        //Заменяет обозначение
        private void ReplaceSymbol_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // The dialog opens in the stored DWG folder.
                var dlg = new OpenFileDialog()
                {
                    Filter = "DWG files (*.dwg)|*.dwg",
                    InitialDirectory = Properties.Settings.Default.PathToDWGFolder
                };
                if (dlg.ShowDialog() == true)
                {
                    var path = dlg.FileName;
                    // The dialog returns an absolute path, and Path.Combine returns its second
                    // argument unchanged when that argument is rooted, so fullPath equals the
                    // chosen file.
                    string fullPath = Path.Combine(Properties.Settings.Default.PathToDWGFolder, path);
                    var blocksPreview = new BlocksPreview(fullPath);
                    blocksPreview.ShowDialog();
                    // Nothing is replaced unless a block was picked in the preview.
                    if (blocksPreview.DialogResult == true)
                    {
                        var selectedItems = SymbolsDataGrid.SelectedItems;
                        var symbols = new List<Symbol>();
                        foreach (Symbol item in selectedItems)
                        {
                            symbols.Add(item);
                        }
                        using (doc.LockDocument())
                        {
                            using (var transaction = db.TransactionManager.StartTransaction())
                            {
                                foreach (Symbol symbol in symbols)
                                {
                                    ObjectId id = symbol.ObjectId;
                                    // Each selected symbol must be a block reference or the cast
                                    // throws and the whole transaction is discarded.
                                    var entity = (BlockReference)transaction.GetObject(id, OpenMode.ForWrite);
                                    // The old insertion point is kept so the new block goes in the
                                    // same place after the old one is erased.
                                    var point = entity.Position;
                                    entity.Erase(true);
                                    // Scale comes from the text boxes without the "a:b" check used
                                    // on insertion.
                                    string scale = $"{FirstScaleTextBox.Text}:{SecondScaleTextBox.Text}";
                                    string manModel = "";
                                    try
                                    {
                                        manModel = ManufacturerCombobox.SelectedItem.ToString() + " " + ModelCombobox.SelectedItem.ToString();
                                    }
                                    catch (Exception) { }
                                    // The model, sysname, note and location of the old symbol are
                                    // passed on, so the replacement keeps the symbol's data.
                                    var ps = ImportBlocks.SetBlock(doc, db, ed, fullPath, Path.GetFileNameWithoutExtension(path),
                                                                point, scale, symbol.Model, symbol.Sysname, blocksPreview.GetSelectedObject(), 
                                                                symbol.Note, symbol.Location);
                                }
                                transaction.Commit();
                            }
                        }
                    }
                    ed.UpdateScreen();
                    svm.SymbolUpdate();
                }
            }
            catch (System.Exception ex)
            { }
        }
        #endregion

        #region Combobox symbols model

        /// <summary>
        /// A new manufacturer clears the typed model and reloads the model list before it is bound.
        /// </summary>
        private void ManufacturerCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ModelCombobox.Text = "";
            GetModelsFromDatabase();
            ModelCombobox.ItemsSource = _models;
        }

        //заполнение comboBox моделями из базы производителя
        private void GetModelsFromDatabase()
        {
            try
            {
                // The manufacturer's .xml file is opened as a SQLite database, and every value in
                // the Model column of Full_Table is returned.
                string squery = "SELECT Model from Full_Table";
                // The manufacturer name from the combobox is joined to the shared folder and
                // ".xml" is added back, matching how the names were shown.
                string connectionString = @"Data Source = C:\Users\Public\SharedLibrary\" + ManufacturerCombobox.SelectedItem.ToString() + ".xml;Version=3";
                string columnName = "Model";
                _models = SQLiteMethods.ReturnList(connectionString, squery, columnName);
            }
            catch (Exception ex)
            {
                var m = ex.Message;
                // On any failure the model list is emptied.
                _models.Clear();
                ModelCombobox.ItemsSource = _models;
            }
        }
        #endregion

        #region Таблица обозначений

        // должен вызываться в начале редактирования ячейки
        private void SymbolsDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Records the symbol's current values before the edit starts; CellEditEnding compares
            // against them.
            Symbol symbol = SymbolsDataGrid.SelectedItem as Symbol;
            _sysname = symbol.Sysname;
            _note = symbol.Note;
            _location = symbol.Location;
        }

        // Редактирование таблицы и внесение изменений в атрибуты блоков
        private void SymbolsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            // A cancelled edit writes nothing.
            if (e.EditAction == DataGridEditAction.Cancel) return;
            Symbol symbol = (Symbol)SymbolsDataGrid.SelectedItem;
            TextBox textBox = e.EditingElement as TextBox;
            var column = e.Column;
            // The column header text decides which block attribute is written: "Sysname" goes to
            // SYSNAME, "Note" to NOTE, "Location" to LOCATION. Renaming a header in the XAML
            // breaks this mapping.
            if (column.Header.ToString().Equals("Sysname"))
            {
                // An unchanged value is not written back.
                if (textBox.Text != _sysname)
                {
                    raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "SYSNAME", textBox.Text);
                }
            }
            if (column.Header.ToString().Equals("Note"))
            {
                if (textBox.Text != _note)
                {
                    raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "NOTE", textBox.Text);
                }
            }
            if (column.Header.ToString().Equals("Location"))
            {
                if (textBox.Text != _location)
                {
                    raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "LOCATION", textBox.Text);
                }
            }
            // The symbol list is not reloaded here; the grid already shows the edited text.
            ed.UpdateScreen();
        }

        //Меняет полную модель на выбранных обозначениях только
        private void ReplaceModel_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // Writes the full model returned by the dialog into the FULL MODEL attribute of
                // each selected symbol.
                var changeModel = new ChangeModel();
                changeModel.ShowDialog();
                if (changeModel.DialogResult == true)
                {
                    var selectedItems = SymbolsDataGrid.SelectedItems;
                    foreach (Symbol symbol in selectedItems)
                    {
                        // The dialog value is read again for each symbol, so all selected symbols
                        // get the same text.
                        string result = changeModel.GetFullModel();
                        raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "FULL MODEL", result);
                    }
                }
                // The symbols grid and screen are refreshed even when the dialog was cancelled.
                svm.SymbolUpdate();
                ed.UpdateScreen();
            }
            catch (System.Exception)
            { }
        }

        //Меняет масштаб на выбранных обозначениях
        private void ChangeScale_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // The dialog starts at 1 and 1.
                var changeScale = new ChangeScale("1", "1");
                changeScale.ShowDialog();
                if (changeScale.DialogResult == true)
                {
                    string res = changeScale.GetScale();
                    var regex = new Regex("(.+)(:)(.+)");
                    // A result not of the form "a:b" falls back to "1:1".
                    if (!regex.IsMatch(res))
                    {
                        res = "1:1";
                    }
                    var selectedItems = SymbolsDataGrid.SelectedItems;
                    var symbols = new List<Symbol>();
                    foreach (Symbol item in selectedItems)
                    {
                        symbols.Add(item);
                    }
                    using (doc.LockDocument())
                    {
                        using (var transaction = db.TransactionManager.StartTransaction())
                        {
                            foreach (Symbol symbol in symbols)
                            {
                                // Each symbol is opened as a block reference; its position is
                                // passed to SetBlock with the new scale and the symbol, and the
                                // SCALE attribute is set to the same text.
                                var id = symbol.ObjectId;
                                var entity = (BlockReference)transaction.GetObject(id, OpenMode.ForWrite);
                                var pt = entity.Position;
                                var ps = ImportBlocks.SetBlock(doc, db, ed, pt, res, symbol);
                                raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "SCALE", res);
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            { }
            // Refreshed after the try, so this also runs when the dialog is cancelled or an error
            // is swallowed.
            ed.UpdateScreen();
            svm.SymbolUpdate();
        }

        //Создает таблицу в файле DWG
        private void CreateTableBTN_Click(object sender, MouseButtonEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            // The window stays hidden while the table dialog is open; errors are shown and the
            // window is shown again afterwards.
            this.Hide();
            try
            {
                var table = new Table();
                table.ShowDialog();
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            this.Show();
            ed.UpdateScreen();
            svm.SymbolUpdate();
        }
        #endregion

        #region XML

        // добавление нового формата лотка в базу
        private void AddModelBTN_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A confirmed dialog appends the new tray model to the XML base and reloads the
                // tree from the stored path.
                var xmlItemDialog = new XMLItem();
                xmlItemDialog.ShowDialog();

                if (xmlItemDialog.DialogResult == true)
                {
                    var item = xmlItemDialog.GetXMLItem();
                    raldadex.XML.XML.AddNodeToXML(item);
                    raldadex.XML.XML.LoadXML(this.ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
                }
            }
            catch (System.Exception)
            { }
        }

        //редактирует запись в базе лотков
        private void EditModelBTN_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The selected tray item is read twice: the first copy fills the dialog, the
                // second is kept so the old node can be removed.
                var file = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                var file2 = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                var xMLItem = new XMLItem(file);
                xMLItem.ShowDialog();
                if (xMLItem.DialogResult == true)
                {
                    var item = xMLItem.GetXMLItem();
                    // The old node is removed before the edited one is added, so an edit that
                    // keeps the same model does not leave two entries.
                    raldadex.XML.XML.RemoveNode(file2);
                    raldadex.XML.XML.AddNodeToXML(item);
                    raldadex.XML.XML.LoadXML(this.ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
                }
            }
            catch (System.Exception)
            { }
        }

        //удаляет запись в базе лотков
        private void RemoveModelBTN_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                // The tree is reloaded whether or not the deletion was confirmed.
                MessageBoxResult result = System.Windows.MessageBox.Show("Delete item?", "Information", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    raldadex.XML.XML.RemoveNode(item);
                }
                raldadex.XML.XML.LoadXML(this.ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
            }
            catch (System.Exception)
            { }
        }

        //Создает базу
        private void CreateXMLBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Creates a new XML base, stores its path in the settings and shows it in the tree, so
            // later tray edits go to this file.
            var dlg = new SaveFileDialog()
            {
                Filter = "XML file (*.xml)|*.xml",
                InitialDirectory = @"C:\"
            };
            if (dlg.ShowDialog() == true)
            {
                raldadex.XML.XML.CreateXMLFile(dlg.FileName);
                Properties.Settings.Default.PathToXMLRoutes = dlg.FileName;
                Properties.Settings.Default.Save();
                raldadex.XML.XML.LoadXML(this.ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
            }
        }

        //Выбирает базу лотков
        private void SelectXMLBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Switches the stored tray base to the chosen file; cancelling keeps the current one.
            var dlg = new OpenFileDialog()
            {
                Filter = "XML files (*.xml)|*.xml",
                InitialDirectory = @"C:\"
            };
            if (dlg.ShowDialog() == true)
            {
                Properties.Settings.Default.PathToXMLRoutes = dlg.FileName;
                Properties.Settings.Default.Save();
                raldadex.XML.XML.LoadXML(this.ModelsTreeView, Properties.Settings.Default.PathToXMLRoutes);
            }
            else
            {
                return;
            }
        }
        #endregion

        /// <summary>
        /// Методы обработки TextBox масштаба
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            // True when the text has no character other than a digit or a dot.
            return !_regex.IsMatch(text);
        }

        private void FirstScaleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops the rejected characters from reaching the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void SecondScaleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Выгружает обозначения в excel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcelTableBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Exports every row of the symbols grid, not just the selected ones.
            if (doc.IsDisposed) { return; }
            var items = SymbolsDataGrid.Items;
            var table = new List<Symbol>();
            foreach (Symbol item in items)
            {
                table.Add(item);
            }
            Excel.Excel.SaveExcel(table);
        }

        /// <summary>
        /// Выгружает трасы в excel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcelRoutesBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Collects the additional components of every model-space entity that carries
            // "AVCADAdditionalComponents" data into one list; the same model can appear several
            // times, once per entity.
            var items = CableRoutesDataGrid.Items;
            var routes = new List<raldadex.Classes.CableRoute>();
            var attributes = new List<AdditionalItem>();
            // Uses the active document at click time, not the one captured in the constructor.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in btr)
                {
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (ent.GetXDataForApplication("AVCADAdditionalComponents") != null)
                    {
                        var list = raldadex.XData.CableRoutes.GetXDataList("AVCADAdditionalComponents", ent);
                        attributes.AddRange(list);
                    }
                }
                tr.Commit();
            }
            // The user picks one or more conduit XML files; cancelling ends the export without
            // writing anything.
            var dlg = new OpenFileDialog();
            dlg.Title = "Select all xml files of conduits";
            dlg.DefaultExt = ".xml";
            dlg.Filter = "XML documents (.xml)|*.xml";
            dlg.Multiselect = true;
            bool? result = dlg.ShowDialog();
            List<string> files = new List<string>();
            if (result == true)
            {
                var paths = dlg.FileNames.ToList();
                foreach (raldadex.Classes.CableRoute item in items)
                {
                    routes.Add(item);
                }
                // All routes in the grid, the chosen file paths and the collected components are
                // passed to the export together.
                Excel.Excel.SaveExcel(routes, paths, attributes); ;
            }
        }

        /// <summary>
        /// Переносит атрибуты блоков в текущий формат
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveAttributesBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // The window is hidden during the attribute move; any error is shown and the window
            // comes back.
            this.Hide();
            try
            {
                raldadex.Classes.MoveAttributes.MoveAttribute();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            this.Show();
        }

        // Метод обновляет DataGrid обозначений
        private void ScanAgainBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Re-reads the symbols from the drawing into the grid.
            svm.SymbolUpdate();
        }

        // Меняет высоту, угол и сжатие атрибутов выбранных обозначений
        private void AttributeHeight_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                var symbolAttributes = new SymbolAttributes();
                symbolAttributes.ShowDialog();
                if (symbolAttributes.DialogResult == true)
                {
                    // Values from the dialog are converted with the current culture; text that
                    // cannot be converted throws, nothing is changed and the refresh below is
                    // skipped.
                    double height = Convert.ToDouble(symbolAttributes.GetHeight());
                    double angle = Convert.ToDouble(symbolAttributes.GetAngle());
                    double narrowness = Convert.ToDouble(symbolAttributes.GetNarrowness());
                    var selectedItems = SymbolsDataGrid.SelectedItems;
                    foreach (Symbol symbol in selectedItems)
                    {
                        // The same height, angle and narrowness are applied to every selected
                        // symbol.
                        raldadex.Classes.SymbolsMethods.ChangeAttributeHeight(symbol.ObjectId, height, angle, narrowness);
                    }
                }
                svm.SymbolUpdate();
                ed.UpdateScreen();
            }
            catch (System.Exception) { }
        }

        private void PeriodicComponents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The periodic-components window is opened for the selected tray model in the
                // stored XML base; any error is shown as a message.
                var item = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                string xmlPath = Properties.Settings.Default.PathToXMLRoutes;
                var periodicComponentsWindow = new PeriodicComponents(xmlPath, item.Model);
                periodicComponentsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Вычерчивает трассу коробов или тросов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateCableRouteBTN_Click(object sender, RoutedEventArgs e)
        {
            var cabR = new CableRoute();
            cabR.ShowDialog();
            if (cabR.DialogResult == true)
            {
                // Titles are compared exactly with the Model of each existing trace, so a name
                // that differs only in case counts as new.
                var traceTitles = ctvm.CableTraceItems.Select(x => x.Model).ToList();
                if (traceTitles.Contains(cabR.GetTitle()))
                {
                    System.Windows.MessageBox.Show($"{cabR.GetTitle()} already presents");
                }
                else
                {
                    // The window is hidden while AddCableRoute runs, and the trace grid and screen
                    // are refreshed afterwards even if it failed.
                    this.Hide();
                    try
                    {
                        var addCableRoute = new AddCableRoute(cabR.GetTitle());
                    }
                    catch (System.Exception ex)
                    { }
                    ctvm.CableTraceUpdate();
                    ed.UpdateScreen();
                    this.Show();
                }

            }
        }

        //Действия для выбора блоков в DataGrid
        private void CableTracesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same selection-and-zoom logic as the symbols grid, applied to the traces' ObjectIds.
            if (doc.IsDisposed) return;
            try
            {
                var selectedItems = CableTracesDataGrid.SelectedItems;
                var routes = new List<CableTrace>();
                foreach (CableTrace item in selectedItems)
                {
                    routes.Add(item);
                }
                var objectIds = new List<ObjectId>();
                var extents = new List<Extents3d>();
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    foreach (CableTrace cr in routes)
                    {
                        ObjectId id = cr.ObjectId;
                        var entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);

                        extents.Add(entity.GeometricExtents);
                        objectIds.Add(id);
                    }
                    transaction.Commit();
                }

                // The combined box is built from the extreme corners; an empty selection throws
                // here and the catch leaves the view as it was.
                Point3d minPointScr = new Point3d(extents.OrderBy(x => x.MinPoint.X).First().MinPoint.X, extents.OrderBy(x => x.MinPoint.Y).First().MinPoint.Y, 0);
                Point3d maxPointScr = new Point3d(extents.OrderByDescending(x => x.MaxPoint.X).First().MaxPoint.X, extents.OrderByDescending(x => x.MaxPoint.Y).First().MaxPoint.Y, 0);

                Extents3d blockExtents = new Extents3d(minPointScr, maxPointScr);
                ed.SetImpliedSelection(objectIds.ToArray());
                SetViewToBlock(blockExtents, ed);
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Метод перевыбирает трассу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReassignRoute_Click(object sender, RoutedEventArgs e)
        {
            // Works on a single trace; with nothing selected it returns before hiding the window.
            var trace = CableTracesDataGrid.SelectedItem as CableTrace;
            if (trace == null) return;
            this.Hide();
            try
            {
                var addCableRoute = new AddCableRoute(trace.Model);
            }
            catch (System.Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }
            // The reload is needed before counting, so the count sees any polyline that has just
            // been given this title.
            ctvm.CableTraceUpdate();
            // The old polyline's trace data is removed only once the pick has put the title on
            // another polyline, so a cancelled or failed pick keeps it.
            if (ctvm.CableTraceItems.Count(x => x.Model == trace.Model) > 1)
            {
                using (doc.LockDocument())
                {
                    using (var transaction = db.TransactionManager.StartTransaction())
                    {
                        // The old trace polyline is opened for write because ClearXData assigns
                        // its XData.
                        var polyline = (Polyline)transaction.GetObject(trace.ObjectId, OpenMode.ForWrite);
                        ClearXData(polyline);
                        transaction.Commit();
                    }
                }
                // A second reload removes the old polyline from the grid once its data is cleared.
                ctvm.CableTraceUpdate();
            }
            ed.UpdateScreen();
            this.Show();
        }

        /// <summary>
        /// Walks the entity's extended data and, for each value with type code 1001, assigns a
        /// buffer holding only that value, so the values stored after it are not written back. The
        /// entity must be open for write.
        /// </summary>
        private void ClearXData(Entity ent)
        {
            ResultBuffer rb = ent.XData;
            if (rb != null)
            {
                ResultBufferEnumerator reb = rb.GetEnumerator();
                while (reb.MoveNext())
                {
                    TypedValue value = reb.Current;
                    if (value.TypeCode == 1001)
                        ent.XData = new ResultBuffer(value);
                }
            }
        }

        /// <summary>
        /// Удаляет маршрут
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteTrace_Click(object sender, RoutedEventArgs e)
        {
            // Removes a trace without confirmation by clearing its polyline's extended data; the
            // polyline itself stays in the drawing.
            var trace = CableTracesDataGrid.SelectedItem as CableTrace;
            if (trace == null) return;
            using (doc.LockDocument())
            {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    var polyline = (Polyline)transaction.GetObject(trace.ObjectId, OpenMode.ForWrite);
                    ClearXData(polyline);
                    transaction.Commit();
                }
            }
            // An empty array clears the pick-first selection so the cleared polyline is no longer
            // selected.
            ed.SetImpliedSelection(new List<ObjectId>().ToArray());
            ctvm.CableTraceUpdate();
            ed.UpdateScreen();
        }

        /// <summary>
        /// Метод добавляет примечания в чертеж. Примечания для выбранного.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNoteToDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (doc == null) return;
            // The note of the selected symbol is placed in the drawing while the window is hidden.
            var table = (Symbol)SymbolsDataGrid.SelectedItem;
            if (table == null) return;
            this.Hide();
            raldadex.Classes.SymbolsMethods.AddNoteToDrawing(table.Note);
            this.Show();
        }

        private void AddComponentPartsRoutes_Click(object sender, RoutedEventArgs e)
        {
        }

        //Добавить доп. элементы трассам
        private void AdditionalComponent_Click(object sender, RoutedEventArgs e)
        {
            // Opens the component list editor for the tray model selected in the tree; any error
            // is shown as a message.
            this.Hide();
            try
            {
                var file = raldadex.XML.XML.GetXMLItem(ModelsTreeView);
                string xmlPath = Properties.Settings.Default.PathToXMLRoutes;
                var acs = new AdditionalComponentsList(xmlPath, file.Model);
                acs.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            this.Show();
        }

        /// <summary>
        /// Меняет локализацию только у обозначений
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // Writes one location to the LOCATION attribute of every selected symbol.
                var clf = new ChangeLocationForm("Enter location", "Enter a new location for the selected items.");
                if (clf.ShowDialog() == true)
                {
                    string value = clf.ReturnValue();
                    // An empty entry returns without changing any symbol.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    var selectedItems = SymbolsDataGrid.SelectedItems;
                    foreach (Symbol symbol in selectedItems)
                    {
                        raldadex.Classes.SymbolsMethods.SetAttributeFromBlock(doc, db, symbol.ObjectId, "LOCATION", value);
                    }
                    svm.SymbolUpdate();
                    ed.UpdateScreen();
                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// Находит только атрибуты и меняет расположение и поворот
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeTextProperties_Click(object sender, RoutedEventArgs e)
        {
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                // Sends the text properties from the dialog to every selected symbol, then
                // refreshes the grid and screen.
                var changeTextPropertiesWpf = new TextPropertiesWPF(true, true);
                if (changeTextPropertiesWpf.ShowDialog() == true)
                {
                    var avcadTextProperty = changeTextPropertiesWpf.GetTextProperties();
                    var selectedItems = SymbolsDataGrid.SelectedItems;
                    var objectIds = new List<ObjectId>();
                    foreach (Symbol symbol in selectedItems)
                    {
                        objectIds.Add(symbol.ObjectId);
                    }
                    ChangeTextProperties(objectIds, avcadTextProperty);
                }
                svm.SymbolUpdate();
                ed.UpdateScreen();
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// Этот метод меняет характеристики текста
        /// </summary>
        /// <param name="objectIds"></param>
        /// <param name="avcadTextProperty"></param>
        private void ChangeTextProperties(List<ObjectId> objectIds, AvcadTextProperty avcadTextProperty)
        {
            // Uses the active document at call time and returns quietly when none is open.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in objectIds)
                    {
                        // Objects that are not block references are skipped before opening, so the
                        // cast below only sees block references.
                        if (objId.ObjectClass.Name != "AcDbBlockReference")
                        {
                            continue;
                        }

                        BlockReference objBlkRef = tr.GetObject(objId, OpenMode.ForWrite) as BlockReference;

                        AttributeCollection attCol = objBlkRef.AttributeCollection;

                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef = tr.GetObject(attId, OpenMode.ForWrite) as AttributeReference;

                            // With the Sysname option set, attributes tagged TERMNAME, PATCHNAME
                            // or SYSNAME get the new size, width factor and rotation; tags are
                            // compared case-sensitively.
                            if (avcadTextProperty.Sysname)
                            {
                                if (attRef.Tag.Equals("TERMNAME") || attRef.Tag.Equals("PATCHNAME") || attRef.Tag.Equals("SYSNAME"))
                                {
                                    if (avcadTextProperty.Sysname)
                                    {
                                        attRef.Height = avcadTextProperty.TextSize;
                                        attRef.WidthFactor = avcadTextProperty.WidthFactor;
                                        // The rotation is entered in degrees and stored in
                                        // radians; 90 becomes about 1.5708.
                                        attRef.Rotation = avcadTextProperty.Rotation * Math.PI / 180;
                                    }
                                }
                            }

                            // With the Connector option set, only the FULL MODEL attribute is
                            // changed; every other tag stays as it was.
                            if (avcadTextProperty.Connector)
                            {
                                if (attRef.Tag.Equals("FULL MODEL"))
                                {
                                    if (avcadTextProperty.Connector)
                                    {
                                        attRef.Height = avcadTextProperty.TextSize;
                                        attRef.WidthFactor = avcadTextProperty.WidthFactor;
                                        attRef.Rotation = avcadTextProperty.Rotation * Math.PI / 180;
                                    }
                                }
                            }

                        }
                    }

                    // All selected blocks change in one transaction, so an error discards every
                    // change.
                    tr.Commit();
                }
                ed.UpdateScreen();
            }
        }

        #region Additional Components

        /// <summary>
        /// Метод заменяет выбранный файл и записывает дополнительные компоненты
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditAdditionalItemsBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string applicationName = "AVCADAdditionalComponents";
                // Works on the last item in the selection; with nothing selected the index is -1,
                // the access throws and the catch ends the handler with nothing changed.
                var currentCableRoute = CableRoutesDataGrid.SelectedItems[CableRoutesDataGrid.SelectedItems.Count - 1] as raldadex.Classes.CableRoute;
                // The handle leads to the polyline that carries the component list, the same one
                // GetAllComponents read when the panel was built.
                ObjectId additionalId = GetObjectIdFromHandle(currentCableRoute.UniqueId);
                using (doc.LockDocument())
                {
                    using (Transaction transaction = doc.TransactionManager.StartTransaction())
                    {
                        var additionalPolyline = (Polyline)transaction.GetObject(additionalId, OpenMode.ForWrite);
                        List<AdditionalItem> additionalItems = new List<AdditionalItem>();
                        // Проходим по всем дочерним элементам DynamicStackPanel
                        foreach (StackPanel stackPanel in dynamicStackPanel.Children)
                        {
                            // Предполагаем, что Label и TextBox находятся в StackPanel
                            // Ищем Label и TextBox внутри StackPanel
                            string model = ((System.Windows.Controls.Label)stackPanel.Children[0]).Content.ToString();
                            // Only whole-number quantities are kept; a row with "2.5", "x" or an
                            // empty box is dropped from the saved list.
                            if (int.TryParse(((System.Windows.Controls.TextBox)stackPanel.Children[1]).Text, out int value))
                            {
                                additionalItems.Add(new AdditionalItem
                                {
                                    Model = model,
                                    Quantity = value
                                });
                            }

                        }
                        // When no row has a valid quantity nothing is written and the stored list
                        // stays as it was.
                        if (additionalItems.Count != 0)
                        {
                            if (additionalPolyline != null)
                            {

                                ResultBuffer xdata = additionalPolyline.GetXDataForApplication(applicationName);
                                // An existing entry for this application is reset with an empty
                                // buffer before the new list is written.
                                if (xdata != null)
                                {
                                    additionalPolyline.XData = new ResultBuffer();
                                }
                            }
                            // CheckRegApp runs before SetXDataList, in the same transaction.
                            CheckRegApp(applicationName, transaction, db);
                            SetXDataList(applicationName, additionalItems, additionalPolyline);
                            // The panel is rebuilt from what was just written, so rows dropped for
                            // invalid quantities disappear from it.
                            GetAllComponents(additionalId, transaction);
                        }

                        transaction.Commit();
                    }
                }
            }
            catch
            {}
        }
        #endregion

        /// <summary>
        /// Метод обновляет конструкцию и параметры трассы, которая была выбрана
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateRoute_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds each selected route from the model stored on its route polyline together
            // with the component list on its handle polyline.
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                var selectedItems = CableRoutesDataGrid.SelectedItems;
                string applicationName = "AVCADAdditionalComponents";

                string appName1 = "AVCADCableRoutes";
                using (doc.LockDocument())
                {
                    using (Transaction transaction = doc.TransactionManager.StartTransaction())
                    {
                        foreach (raldadex.Classes.CableRoute item in selectedItems)
                        {
                            var additionalItems = new List<AdditionalItem>();
                            ObjectId additionalId = GetObjectIdFromHandle(item.UniqueId);
                            var additionalPolyline = (Polyline)transaction.GetObject(additionalId, OpenMode.ForWrite);
                            var routePolyline = (Polyline)transaction.GetObject(item.ObjectId, OpenMode.ForWrite);
                            var cableRoute = raldadex.XData.CableRoutes.GetXData(appName1, routePolyline);
                            // Splits the model into type, width and height, with Latin x, X or
                            // Cyrillic х as separator; "Tray 100x50" gives type "Tray", width 100
                            // and height 50. Models that do not match are skipped.
                            string pattern = @"^(?<type>.+?)\s+(?<width>\d+)[хxX](?<height>\d+)";
                            Match match = Regex.Match(cableRoute.Model, pattern);

                            if (match.Success)
                            {
                                string width = match.Groups["width"].Value;
                                string height = match.Groups["height"].Value;
                                string type = match.Groups["type"].Value;

                                var xMLItem = new raldadex.XML.XMLItem
                                {
                                    Model = cableRoute.Model,
                                    Width = Convert.ToDouble(width),
                                    Height = Convert.ToDouble(height),
                                    Type = type,
                                };

                                // Routes without stored components are passed an empty list.
                                if (additionalPolyline.GetXDataForApplication(applicationName) != null)
                                {
                                    var list = raldadex.XData.CableRoutes.GetXDataList(applicationName, additionalPolyline);
                                    additionalItems.AddRange(list);
                                }
                                var nu = new CT(xMLItem, additionalItems, routePolyline, transaction);
                            }
                        }
                        // All selected routes are handled in one transaction, so an error on any
                        // route discards the changes to all of them.
                        transaction.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            { }
            // Refreshed after the try, so the grid is reloaded even after a failure.
            crvm.CableRouteUpdate();
            ed.UpdateScreen();
        }

        private void UpdateCableRoute_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UpdatedCableRoutesBTN_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the trace grid from the drawing.
            ctvm.CableTraceUpdate();
        }

        //Обновляет конструкцию и параметры всех трасс, найденных в чертеже
        private void UpdateAllConduitsBTN_Click(object sender, MouseButtonEventArgs e)
        {
            // Like UpdateRoute_Click, but for every route in the grid and with a looser model
            // pattern.
            if (doc.IsDisposed)
            {
                return;
            }
            try
            {
                var items = CableRoutesDataGrid.Items;
                string applicationName = "AVCADAdditionalComponents";

                string appName1 = "AVCADCableRoutes";
                using (doc.LockDocument())
                {
                    using (Transaction transaction = doc.TransactionManager.StartTransaction())
                    {
                        foreach (raldadex.Classes.CableRoute item in items)
                        {
                            var additionalItems = new List<AdditionalItem>();
                            ObjectId additionalId = GetObjectIdFromHandle(item.UniqueId);
                            var additionalPolyline = (Polyline)transaction.GetObject(additionalId, OpenMode.ForWrite);
                            var routePolyline = (Polyline)transaction.GetObject(item.ObjectId, OpenMode.ForWrite);
                            var cableRoute = raldadex.XData.CableRoutes.GetXData(appName1, routePolyline);
                            // Looks for the first "width x height" pair anywhere in the model and
                            // reads no type; "Tray 200X60 steel" gives width 200 and height 60
                            // while Type is left unset.
                            string pattern = @"(?<width>\d+)[хxX](?<height>\d+)";
                            Match match = Regex.Match(cableRoute.Model, pattern);

                            if (match.Success)
                            {
                                string width = match.Groups["width"].Value;
                                string height = match.Groups["height"].Value;

                                var xMLItem = new raldadex.XML.XMLItem
                                {
                                    Model = cableRoute.Model,
                                    Width = Convert.ToDouble(width),
                                    Height = Convert.ToDouble(height)
                                };
                                if (additionalPolyline.GetXDataForApplication(applicationName) != null)
                                {
                                    var list = raldadex.XData.CableRoutes.GetXDataList(applicationName, additionalPolyline);
                                    additionalItems.AddRange(list);
                                }
                                var nu = new CT(xMLItem, additionalItems, routePolyline, transaction);
                            }
                        }
                        // One transaction covers every route in the grid, so a single failure
                        // discards the whole update.
                        transaction.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            { }
            // The grid and screen are refreshed whether or not the update succeeded.
            crvm.CableRouteUpdate();
            ed.UpdateScreen();
        }
    }
}
