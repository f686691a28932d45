//Подключение библиотек
#region
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using Scheme_Manager.CableList;
using Scheme_Manager.EquipmentList;
using Scheme_Manager.Floorplans;
using SpreadsheetLight;
using Point = System.Windows.Point;
#endregion
#pragma warning disable 612, 618
#pragma warning disable 108, 114

namespace Scheme_Manager
{
    /// <summary>
    /// Логика взаимодействия для окна SchemeManager
    /// </summary>
    public partial class SchemeManager : Window
    {
        //Объявление листов с параметрами устройств
        public class GalririoItemCoordinates
        {
            /// <summary>
            /// Plain data holder with no logic of its own. Every property is settable, and the List
            /// properties start as null, so code that builds one must assign each list before
            /// adding to it.
            /// </summary>
            public AvcadItem Item { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public List<string> Filters { get; set; }
            public double BlockWidth { get; set; }
            public double PanelWidth { get; set; }
            public double DistanceBetweenConnectors { get; set; }

            public List<string> ConnectorsIn { get; set; }
            public List<string> ConnectorsOut { get; set; }

            public List<double> ConnectorsInDistances { get; set; }
            public List<double> ConnectorsOutDistances { get; set; }

            public double BlockHeight { get; set; }
        }

        //Объявление фильтров для устройств
        private static bool sysname = false, model = false, power = false, ip = false,
                  location = false, rack = false, racksize = false, rackdepth = false,
                  patch = false, term = false, termdepth = false, paneltype = false,
                  paneldepth = false, panelwidth = false, panelheight = false, termdescr = false, quantity = false;

        // Списки для оборудования
        private static List<EquipmentList.Connector> _connectors = new List<EquipmentList.Connector>();
        /// <summary>
        /// Every field from here down is static, so its value is shared by all SchemeManager
        /// windows in the process and outlives any single window, rather than belonging to one
        /// instance.
        /// </summary>
        private static List<EquipmentList.Option> _hardOptions = new List<EquipmentList.Option>();
        private static List<EquipmentList.Option> _softOptions = new List<EquipmentList.Option>();
        private static List<EquipmentList.EquipmentItems> origin = new List<EquipmentList.EquipmentItems>(); // Оригинальный список всех BLOCK'а
        private static List<EquipmentList.EquipmentItems> source = new List<EquipmentList.EquipmentItems>(); // Список отфильтрованных BLOCK'а
        private static ObservableCollection<EquipmentList.EquipmentItems> sourceCol = new ObservableCollection<EquipmentList.EquipmentItems>(); // Список BLOCK'а или отфильтрованный список для датагрида
        private static string _selectedValue = "";
        private static bool _manuf = false, _typeDevice = false, _locationDevice = false;
        private static string _oldLocation = "", _oldSysname = "", _oldIP = "";
        private static bool _highlightDuplicateRowColor = false;
        private static string _highlightSysname = "";
        private static int counterOfModified = 0, counterOfAppended = 0;
        private static bool inserted = false;
        private static List<string> _listOfSysnamesForOptions = new List<string>();
        private static string _Address_Of_Bases = @"C:\Users\Public\SharedLibrary";

        public class FeatherArrowInfo
        {
            /// <summary>
            /// Plain data holder like the one above. Position and Direction are free strings, and
            /// nothing here checks their values.
            /// </summary>
            public string CableName { get; set; }
            public string Type { get; set; }
            public double StartX { get; set; }
            public double StartY { get; set; }
            public string Position { get; set; }
            public string Direction { get; set; }
            public ConnectorInfo Connector { get; set; }
        }

        //Элементы окна
        #region
        internal SchemeManager SchemeManager_MainWindow;
        /// <summary>
        /// Each control field is created in code by InitializeComponent below, not loaded from
        /// markup, so any of them read before that method runs is still null.
        /// </summary>
        internal TabControl tabControl;
        internal TabItem TI_EL;
        internal ComboBox Type_ComboBox;
        internal ComboBox Manufacturer_ComboBox;
        internal TextBox Location_TextBox;
        internal Button Scan_BTN;
        internal Button ExportEquip_BTN;
        internal Button ExportToCadRevitEquipmentBTN;
        internal CheckBox SumCheckBox;
        internal CheckBox Autofocus_EQ;
        internal TextBlock AllRowsTextBlock;
        internal TextBlock SelectedRowsTextBlock;
        internal TextBlock PowerTextBlock;
        /// <summary>
        /// InitializeComponent wires this grid's editing, row-loading and selection events through
        /// a cast to DataGrid, so those handlers hang on the base DataGrid events.
        /// </summary>
        internal BetterDataGrid.AutoFilterDataGrid Equipment_Datagrid;
        internal Button CL_ScanAgain;
        internal Button RescanLocations_BTN;
        internal Button FindWrong_BTN;
        internal Button FindIncorrectConnectors_BTN;
        internal Button ExportCab_BTN;
        internal Button ImportCab_BTN;
        internal Button CreateTableBTN;
        internal CheckBox Autofocus_CL;
        internal TextBlock AllCablesTextBlock;
        internal TextBlock SelectedCablesTextBlock;
        internal BetterDataGrid.AutoFilterDataGrid CableList_Datagrid;
        internal Button Assign_ScanAgain;
        internal Button AssignmentSelected;
        internal CheckBox Autofocus_A;
        internal DataGrid Assignment_Datagrid;
        internal DataGrid NotesDatagrid;
        internal Button LoadDWGsBTN;
        internal Button SyncCableRoutesBTN;
        internal Button ClearDWGsBTN;
        internal DataGrid CableTracesDataGrid;
        internal Button ExportConduitsBTN;
        internal DataGrid ConduitsDataGrid;
        internal ListBox Frames_ListBox;
        internal ListBox Cards_ListBox;
        internal ScrollViewer Main_ScrollViewer;
        internal Canvas Frame_Canvas;
        internal Button Location_BTN;
        internal Button ExportSymbolsBTN;
        internal DataGrid SymbolDatagrid;
        internal Button ExportExcelBTN;
        internal Button ImportExcelBTN;
        internal Label ProjectAttributesFilePathLabel;
        internal DataGrid ProjectAttributesDataGrid;
        internal Label ManufacturerLabel;
        internal Canvas MainCanvas;
        internal Button SaveParametersBTN;
        internal Button ShowParametersBTN;
        internal DataGrid ParametersDataGrid;
        internal Label ManufacturerLabelParameters;
        internal Canvas MainCanvasParameters;
        internal TextBox BlockWidthTextBox;
        internal TextBox SpaceHeightTextBox;
        internal CheckBox AddFirstLastSpaceCheckBox;
        internal TextBox PatchPanelTextBox;
        internal TextBox TerminationPanelTextBox;
        internal CheckBox UseSelectedProjectAttributes;
        internal TextBlock PathToProjectAttributesTextBlock;
        internal TextBox CableLeftOffsetTextBox;
        internal TextBox CableRightOffsetTextBox;
        internal TextBox FeatherLeftOffsetTextBox;
        internal TextBox FeatherRightTextBox;
        internal Button BlockSettingsDefault;
        internal Button ConnectorSettingsSettingsDefault;
        internal Button VerticalOffsetSettingsDefault;
        internal Button PatchPanelSettingsDefault;
        internal Button TerminationPanelSettingsDefault;
        /// <summary>
        /// This button and CableRightOffsetSettingsDefault are both wired to
        /// LabelsOffsetDefault_Click, so pressing either runs the same handler.
        /// </summary>
        internal Button CableLeftOffsetSettingsDefault;
        internal Button CableRightOffsetSettingsDefault;
        internal Button FeatherLeftOffsetSettingsDefault;
        internal Button FeatherRightOffsetSettingsDefault;
        #endregion

        //Построение окна
        #region
        private void InitializeComponent()
        {
            SchemeManager_MainWindow = this;
            SchemeManager_MainWindow.Closing += MainWindow_Closing;

            tabControl = new TabControl();
            Content = tabControl;

            // Оборудование
            Type_ComboBox = new ComboBox();
            Type_ComboBox.SelectionChanged += Type_ComboBox_SelectionChanged;
            Manufacturer_ComboBox = new ComboBox();
            Manufacturer_ComboBox.SelectionChanged += Manufacturer_ComboBox_SelectionChanged;
            Location_TextBox = NewTextBox(Location_TextBox_TextChanged);
            Button clearFiltersEquipment = NewButton(ClearFiltersEQ_Click);
            Scan_BTN = NewButton(Scan_BTN_Click);
            ExportEquip_BTN = NewButton(Export_BTN_Click);
            ExportToCadRevitEquipmentBTN = NewButton(ExportToCadRevitEquipmentBTN_Click);
            SumCheckBox = new CheckBox();
            SumCheckBox.Checked += SumCheckBox_Checked;
            SumCheckBox.Click += SumCheckBox_Click;
            Autofocus_EQ = new CheckBox();
            Autofocus_EQ.Click += Autofocus_EQ_Click;
            AllRowsTextBlock = new TextBlock();
            SelectedRowsTextBlock = new TextBlock();
            PowerTextBlock = new TextBlock();
            Equipment_Datagrid = new BetterDataGrid.AutoFilterDataGrid();
            ((DataGrid)Equipment_Datagrid).BeginningEdit += EquipmentDatagrid_Update;
            ((DataGrid)Equipment_Datagrid).CellEditEnding += EquipmentEdit_End;
            ((DataGrid)Equipment_Datagrid).LoadingRow += Equipment_DataGrid_LoadingRow;
            ((DataGrid)Equipment_Datagrid).SelectionChanged += Equipment_Datagrid_SelectionChanged;
            Equipment_Datagrid.ContextMenu = NewContextMenu(GoTo_Click, RackProperties_Click, ShowModel_Click, DeleteBlock_Click,
                SelectInDrawing_Click, Location_Click, Replace_Device_by_Sysname_Click, HighlightItemsClick, DrawModelClick, EquipmentColorLegend_Click);
            TI_EL = new TabItem();
            TI_EL.Content = NewPage(Equipment_Datagrid, Type_ComboBox, Manufacturer_ComboBox, Location_TextBox, clearFiltersEquipment,
                Scan_BTN, ExportEquip_BTN, ExportToCadRevitEquipmentBTN, SumCheckBox, Autofocus_EQ,
                AllRowsTextBlock, SelectedRowsTextBlock, PowerTextBlock);
            tabControl.Items.Add(TI_EL);

            // Кабели
            CL_ScanAgain = NewButton(CL_ScanAgain_Click);
            RescanLocations_BTN = NewButton(RescanLocations_BTN_Click);
            FindWrong_BTN = NewButton(FindIncorrect_BTN_Click);
            FindIncorrectConnectors_BTN = NewButton(FindIncorrectConnectors_BTN_Click);
            ExportCab_BTN = NewButton(ExportCab_BTN_Click);
            ImportCab_BTN = NewButton(ImportCab_BTN_Click);
            CreateTableBTN = NewButton(CreateTableBTN_Click);
            Autofocus_CL = new CheckBox();
            Button clearFiltersCables = NewButton(ClearFiltersCL_Click);
            AllCablesTextBlock = new TextBlock();
            SelectedCablesTextBlock = new TextBlock();
            CableList_Datagrid = new BetterDataGrid.AutoFilterDataGrid();
            ((UIElement)CableList_Datagrid).MouseLeftButtonUp += CableList_Datagrid_MouseLeftButtonUp;
            ((DataGrid)CableList_Datagrid).SelectionChanged += CableList_Datagrid_SelectionChanged;
            CableList_Datagrid.ContextMenu = NewContextMenu(BeginningOfLine_Click, EndOfLine_Click, RemoveLabel_Click, MarkLabels_Click,
                SetCableRoute_Click, SetCableType_Click, AddCableTypeToDrawing_Click, BoundBox_Click_None, BoundBox_Click_Rectangle,
                BoundBox_Click_Parallelogram, BoundBox_Click_Hexagon, AddDeviceInfoToDrawing_Click, CableColorLegend_Click);
            tabControl.Items.Add(new TabItem
            {
                Content = NewPage(CableList_Datagrid, CL_ScanAgain, RescanLocations_BTN, FindWrong_BTN, FindIncorrectConnectors_BTN,
                    ExportCab_BTN, ImportCab_BTN, CreateTableBTN, Autofocus_CL, clearFiltersCables,
                    AllCablesTextBlock, SelectedCablesTextBlock)
            });

            // Назначения
            Assign_ScanAgain = NewButton(Assign_ScanAgain_Click);
            AssignmentSelected = NewButton(AssignSelected_Click);
            Autofocus_A = new CheckBox();
            Assignment_Datagrid = new DataGrid();
            Assignment_Datagrid.MouseLeftButtonUp += Assignment_Datagrid_MouseLeftButtonUp;
            Assignment_Datagrid.ContextMenu = NewContextMenu(AddTextToDrawing_Click, AddModelTextToDrawing_Click, DeleteAssignment_Click);
            tabControl.Items.Add(new TabItem { Content = NewPage(Assignment_Datagrid, Assign_ScanAgain, AssignmentSelected, Autofocus_A) });

            // Примечания
            NotesDatagrid = new DataGrid();
            NotesDatagrid.CellEditEnding += NotesDatagrid_CellEditEnding;
            NotesDatagrid.SelectionChanged += NotesDatagrid_SelectionChanged;
            NotesDatagrid.ContextMenu = NewContextMenu(AddNoteToDrawing_Click);
            tabControl.Items.Add(new TabItem { Content = NewPage(NotesDatagrid) });

            // Трассы кабелей
            LoadDWGsBTN = NewButton(LoadDWGsBTN_Click);
            SyncCableRoutesBTN = NewButton(SyncDWGsBTN_Click);
            ClearDWGsBTN = NewButton(ClearDWGsBTN_Click);
            CableTracesDataGrid = new DataGrid();
            tabControl.Items.Add(new TabItem { Content = NewPage(CableTracesDataGrid, LoadDWGsBTN, SyncCableRoutesBTN, ClearDWGsBTN) });

            // Кабельные каналы
            ExportConduitsBTN = NewButton(ExportConduitsBTN_Click);
            ConduitsDataGrid = new DataGrid();
            tabControl.Items.Add(new TabItem { Content = NewPage(ConduitsDataGrid, ExportConduitsBTN) });

            // Фреймы и карты
            Frames_ListBox = new ListBox();
            Cards_ListBox = new ListBox();
            Frame_Canvas = new Canvas();
            Main_ScrollViewer = new ScrollViewer();
            Main_ScrollViewer.Content = Frame_Canvas;
            DockPanel framesPanel = new DockPanel();
            DockPanel.SetDock(Frames_ListBox, Dock.Left);
            DockPanel.SetDock(Cards_ListBox, Dock.Left);
            framesPanel.Children.Add(Frames_ListBox);
            framesPanel.Children.Add(Cards_ListBox);
            framesPanel.Children.Add(Main_ScrollViewer);
            Location_BTN = NewButton(Location_BTN_Click);
            tabControl.Items.Add(new TabItem { Content = NewPage(framesPanel, Location_BTN) });

            // Символы
            ExportSymbolsBTN = NewButton(ExportSymbolsBTN_Click);
            SymbolDatagrid = new DataGrid();
            tabControl.Items.Add(new TabItem { Content = NewPage(SymbolDatagrid, ExportSymbolsBTN) });

            // Атрибуты проекта
            ExportExcelBTN = NewButton(ExportExcelBTN_Click);
            ImportExcelBTN = NewButton(ImportExcelBTN_Click);
            ProjectAttributesFilePathLabel = new Label();
            ProjectAttributesDataGrid = new DataGrid();
            ProjectAttributesDataGrid.SelectionChanged += ProjectAttributesDataGrid_SelectionChanged;
            ProjectAttributesDataGrid.ContextMenu = NewContextMenu(DrawProjectAttributeTable_Click);
            tabControl.Items.Add(new TabItem
            {
                Content = NewPage(ProjectAttributesDataGrid, ExportExcelBTN, ImportExcelBTN, ProjectAttributesFilePathLabel)
            });

            // Производитель
            ManufacturerLabel = new Label();
            MainCanvas = new Canvas();
            tabControl.Items.Add(new TabItem { Content = NewPage(MainCanvas, ManufacturerLabel) });

            // Параметры
            SaveParametersBTN = NewButton(SaveParametersBTN_Click);
            ShowParametersBTN = NewButton(ShowParametersBTN_Click);
            ParametersDataGrid = new DataGrid();
            ParametersDataGrid.SelectionChanged += ParametersDataGrid_SelectionChanged;
            ManufacturerLabelParameters = new Label();
            MainCanvasParameters = new Canvas();
            DockPanel parametersPanel = new DockPanel();
            DockPanel.SetDock(ParametersDataGrid, Dock.Left);
            parametersPanel.Children.Add(ParametersDataGrid);
            parametersPanel.Children.Add(MainCanvasParameters);
            tabControl.Items.Add(new TabItem
            {
                Content = NewPage(parametersPanel, SaveParametersBTN, ShowParametersBTN, ManufacturerLabelParameters)
            });

            // Настройки
            BlockWidthTextBox = NewTextBox(BlockWidthTextBox_TextChanged);
            SpaceHeightTextBox = NewTextBox(SpaceHeightTextBox_TextChanged);
            AddFirstLastSpaceCheckBox = new CheckBox();
            AddFirstLastSpaceCheckBox.Click += AddFirstLastSpaceCheckBox_Click;
            PatchPanelTextBox = NewTextBox(PatchPanelTextBox_TextChanged);
            TerminationPanelTextBox = NewTextBox(TerminationPanelTextBox_TextChanged);
            UseSelectedProjectAttributes = new CheckBox();
            UseSelectedProjectAttributes.Click += UseSelectedProjectAttributes_Click;
            Button projectAttributesButton = NewButton(SelectProjectAttributesFile_Click);
            PathToProjectAttributesTextBlock = new TextBlock();
            CableLeftOffsetTextBox = NewTextBox(LeftSideLabelTextBox_TextChanged);
            CableRightOffsetTextBox = NewTextBox(RightSideLabelTextBox_TextChanged);
            FeatherLeftOffsetTextBox = NewTextBox(FeatherLeftOffsetTextBox_TextChanged);
            FeatherRightTextBox = NewTextBox(FeatherRightTextBox_TextChanged);
            BlockSettingsDefault = NewButton(BlockSettingsDefault_Click);
            ConnectorSettingsSettingsDefault = NewButton(ConnectorSettingsSettingsDefault_Click);
            VerticalOffsetSettingsDefault = NewButton(VerticalOffsetSettingsDefault_Click);
            PatchPanelSettingsDefault = NewButton(PatchPanelSettingsDefault_Click);
            TerminationPanelSettingsDefault = NewButton(TerminationPanelSettingsDefault_Click);
            CableLeftOffsetSettingsDefault = NewButton(LabelsOffsetDefault_Click);
            CableRightOffsetSettingsDefault = NewButton(LabelsOffsetDefault_Click);
            FeatherLeftOffsetSettingsDefault = NewButton(FeatherLeftOffsetSettingsDefault_Click);
            FeatherRightOffsetSettingsDefault = NewButton(FeatherRightOffsetSettingsDefault_Click);
            StackPanel settingsPanel = new StackPanel();
            settingsPanel.Children.Add(NewRow(BlockWidthTextBox, BlockSettingsDefault));
            settingsPanel.Children.Add(NewRow(SpaceHeightTextBox, ConnectorSettingsSettingsDefault));
            settingsPanel.Children.Add(NewRow(AddFirstLastSpaceCheckBox, VerticalOffsetSettingsDefault));
            settingsPanel.Children.Add(NewRow(PatchPanelTextBox, PatchPanelSettingsDefault));
            settingsPanel.Children.Add(NewRow(TerminationPanelTextBox, TerminationPanelSettingsDefault));
            settingsPanel.Children.Add(NewRow(UseSelectedProjectAttributes, projectAttributesButton, PathToProjectAttributesTextBlock));
            settingsPanel.Children.Add(NewRow(CableLeftOffsetTextBox, CableLeftOffsetSettingsDefault));
            settingsPanel.Children.Add(NewRow(CableRightOffsetTextBox, CableRightOffsetSettingsDefault));
            settingsPanel.Children.Add(NewRow(FeatherLeftOffsetTextBox, FeatherLeftOffsetSettingsDefault));
            settingsPanel.Children.Add(NewRow(FeatherRightTextBox, FeatherRightOffsetSettingsDefault));
            tabControl.Items.Add(new TabItem { Content = settingsPanel });

            // The grids show the collections of the view models that the constructor sets as
            // their DataContext; a cable row takes the colour named by its CableColor.
            CableList_Datagrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CableListsItems"));
            Assignment_Datagrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Assignments"));
            NotesDatagrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("NotesItems"));
            CableTracesDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CableTraceItems"));
            ConduitsDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CableRouteItems"));
            SymbolDatagrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SmSymbolItems"));
            ProjectAttributesDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ProjectAttributeItems"));
            ParametersDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ParametersItems"));
            Style cableRow = new Style(typeof(DataGridRow));
            cableRow.Setters.Add(new Setter(BackgroundProperty, new Binding("CableColor")));
            CableList_Datagrid.RowStyle = cableRow;
            // The grids hold their view models' items only, with no row for a new item.
            foreach (DataGrid grid in new DataGrid[] { Equipment_Datagrid, CableList_Datagrid, Assignment_Datagrid, NotesDatagrid, CableTracesDataGrid,
                ConduitsDataGrid, SymbolDatagrid, ProjectAttributesDataGrid, ParametersDataGrid })
                grid.CanUserAddRows = false;

            // Captions, in the order in which the controls were made.
            Title = "Scheme Manager";
            string[] tabs = { "Equipment", "Cables", "Assignments", "Notes", "Cable traces", "Conduits", "Frames", "Symbols",
                "Project attributes", "Manufacturer", "Parameters", "Settings" };
            for (int i = 0; i < tabs.Length; i++) ((TabItem)tabControl.Items[i]).Header = tabs[i];
            Captions(Equipment_Datagrid.ContextMenu, "Go to", "Rack properties", "Show/hide model", "Delete from drawing", "Select in drawing",
                "Change location", "Replace device", "Highlight connected devices", "Draw model", "Color legend");
            Captions(CableList_Datagrid.ContextMenu, "Go to start", "Go to end", "Delete from drawing", "Renumber", "Set cable route", "Set cable type",
                "Add cable type to drawing", "Box: none", "Box: rectangle", "Box: parallelogram", "Box: hexagon", "Add device info to drawing", "Color legend");
            Captions(Assignment_Datagrid.ContextMenu, "Add text to drawing", "Add model text to drawing", "Delete assignment");
            Captions(NotesDatagrid.ContextMenu, "Add note to drawing");
            Captions(ProjectAttributesDataGrid.ContextMenu, "Draw table");
            Captions((clearFiltersEquipment, "Clear filters"), (Scan_BTN, "Scan"), (ExportEquip_BTN, "Export"), (ExportToCadRevitEquipmentBTN, "Export coordinates"),
                (SumCheckBox, "Sum of all rows"), (Autofocus_EQ, "Autofocus"), (CL_ScanAgain, "Scan"), (RescanLocations_BTN, "Rescan locations"),
                (FindWrong_BTN, "Find wrong locations"), (FindIncorrectConnectors_BTN, "Find duplicate connectors"), (ExportCab_BTN, "Export"),
                (ImportCab_BTN, "Import cable types"), (CreateTableBTN, "Create table"), (Autofocus_CL, "Autofocus"), (clearFiltersCables, "Clear filters"),
                (Assign_ScanAgain, "Scan"), (AssignmentSelected, "Assign selected"), (Autofocus_A, "Autofocus"), (LoadDWGsBTN, "Load floor plans"),
                (SyncCableRoutesBTN, "Sync"), (ClearDWGsBTN, "Clear floor plans"), (ExportConduitsBTN, "Export conduits"), (Location_BTN, "Chassis / go to"),
                (ExportSymbolsBTN, "Export symbols"), (ExportExcelBTN, "Export to Excel"), (ImportExcelBTN, "Import from Excel"),
                (SaveParametersBTN, "Save parameters"), (ShowParametersBTN, "Edit parameter list"), (AddFirstLastSpaceCheckBox, "Space before first and after last connector"),
                (UseSelectedProjectAttributes, "Use another project's attributes"), (projectAttributesButton, "Select file..."),
                (BlockSettingsDefault, "Block width: default"), (ConnectorSettingsSettingsDefault, "Connector spacing: default"),
                (VerticalOffsetSettingsDefault, "First/last space: default"), (PatchPanelSettingsDefault, "Patch panel width: default"),
                (TerminationPanelSettingsDefault, "Termination panel width: default"), (CableLeftOffsetSettingsDefault, "Cable label left offset: default"),
                (CableRightOffsetSettingsDefault, "Cable label right offset: default"), (FeatherLeftOffsetSettingsDefault, "Feather left offset: default"),
                (FeatherRightOffsetSettingsDefault, "Feather right offset: default"));
        }

        /// <summary>
        /// Labels a menu made by NewContextMenu: header i goes to item i, so captions must be
        /// listed in the same order as the click handlers were. If there are fewer headers than
        /// items, the extra items keep no caption. If there are more, indexing past the last item
        /// throws.
        /// </summary>
        private static void Captions(ContextMenu menu, params string[] headers)
        {
            // Example: the notes menu has one item (AddNoteToDrawing_Click), so the single header
            // "Add note to drawing" becomes the Header of Items[0].
            for (int i = 0; i < headers.Length; i++) ((MenuItem)menu.Items[i]).Header = headers[i];
        }

        /// <summary>
        /// Button and CheckBox both derive from ContentControl, so one tuple list can caption both
        /// kinds by setting their Content.
        /// </summary>
        private static void Captions(params (ContentControl control, string caption)[] captions)
        {
            foreach (var (control, caption) in captions) control.Content = caption;
        }

        /// <summary>
        /// The button is returned with no caption. Its text comes later, from the tuple overload of
        /// Captions at the end of InitializeComponent.
        /// </summary>
        private static Button NewButton(RoutedEventHandler click)
        {
            Button button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Attaches the handler at creation, so it also fires for any Text set later from code, not
        /// only for typing.
        /// </summary>
        private static TextBox NewTextBox(TextChangedEventHandler textChanged)
        {
            TextBox textBox = new TextBox();
            textBox.TextChanged += textChanged;
            return textBox;
        }

        /// <summary>
        /// Builds one MenuItem per handler, in argument order. That order is the index the
        /// ContextMenu overload of Captions relies on, so reordering the handlers without
        /// reordering the captions attaches the wrong labels.
        /// </summary>
        private static ContextMenu NewContextMenu(params RoutedEventHandler[] clicks)
        {
            ContextMenu menu = new ContextMenu();
            foreach (RoutedEventHandler click in clicks)
            {
                MenuItem item = new MenuItem();
                item.Click += click;
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// WPF allows an element only one visual parent, so each element passed in must not already
        /// sit in another panel, or Children.Add throws.
        /// </summary>
        private static StackPanel NewRow(params UIElement[] elements)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement element in elements)
                row.Children.Add(element);
            return row;
        }

        /// <summary>
        /// Builds a tab page: a toolbar row docked at the top and the main content below it.
        /// </summary>
        private static DockPanel NewPage(UIElement content, params UIElement[] toolbar)
        {
            // With no toolbar elements, as for the notes page, the row is still added but stays
            // empty.
            StackPanel bar = NewRow(toolbar);
            DockPanel.SetDock(bar, Dock.Top);
            DockPanel page = new DockPanel();
            page.Children.Add(bar);
            // The content is added last because a DockPanel by default stretches its last child
            // over the space that remains. Adding it before the bar would let the bar take the
            // fill instead.
            page.Children.Add(content);
            return page;
        }
        #endregion
    }


    /// <summary>
    /// Класс для конвертации размера шрифта (1:1 в 80%)
    /// </summary>
    public class PercentConverter : IValueConverter
    {
        #region
        /// <summary>
        /// Конвертирует внутреннее значение в подготовленное для отображения
        /// </summary>
        /// <param name="value">Конвертируемое значение</param>
        /// <param name="targetType">Целевой тип конвертации</param>
        /// <param name="parameter">Параметр конвертации</param>
        /// <param name="culture">Данные по региональным настройкам (язык, часовой пояс и т.д.)</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null binding value is shown as 0. The result is always an int, never a double.
            if (value == null)
                return 0;
            // Parsing is first tried with the current culture. On failure, dots become commas and
            // the parse is retried. A second failure throws out of the converter, and both the
            // empty string and non-numeric text end there.
            string strNumber = value.ToString();
            double number;
            int numberT = 0;
            try
            {
                number = System.Convert.ToDouble(strNumber);
                // Convert.ToInt32 rounds to the nearest integer, sending halves to the even
                // neighbour, so 13.5 becomes 14 before scaling.
                numberT = System.Convert.ToInt32(number);
            }
            catch
            {
                strNumber = strNumber.Replace(".", ",");
                number = System.Convert.ToDouble(strNumber);
                numberT = System.Convert.ToInt32(number);
            }
            // The cast truncates the scaled value. Example: 14 becomes 14 * 0.8 = 11.2, which
            // gives 11.
            return (int)(numberT * 0.8);
        }
        /// <summary>
        /// Конвертирует подготовленное пользователем значение обратно в норму программы
        /// </summary>
        /// <param name="value">Конвертируемое значение</param>
        /// <param name="targetType">Целевой тип конвертации</param>
        /// <param name="parameter">Параметр конвертации</param>
        /// <param name="culture">Данные по региональным настройкам (язык, часовой пояс и т.д.)</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an integer string is accepted, parsed with the invariant culture, so text such
            // as "11.5" throws FormatException. The division result is truncated: 11 / 0.8 = 13.75
            // gives 13. So 14 shown as 11 comes back as 13, not 14.
            return (int)(int.Parse(value.ToString(),
            System.Globalization.CultureInfo.InvariantCulture
            ) / 0.8);
        }
        #endregion
    }
    /// <summary>
    /// Класс для инвертации результатов
    /// </summary>
    public class BoolInverter : IValueConverter
    {
        #region
        /// <summary>
        /// Конвертирует внутреннее значение в подготовленное для отображения
        /// </summary>
        /// <param name="value">Конвертируемое значение</param>
        /// <param name="targetType">Целевой тип конвертации</param>
        /// <param name="parameter">Параметр конвертации</param>
        /// <param name="culture">Данные по региональным настройкам (язык, часовой пояс и т.д.)</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a real bool. A null value throws NullReferenceException, and any
            // other type throws InvalidCastException.
            return !(bool)value;
        }
        /// <summary>
        /// Конвертирует подготовленное пользователем значение обратно в норму программы
        /// </summary>
        /// <param name="value">Конвертируемое значение</param>
        /// <param name="targetType">Целевой тип конвертации</param>
        /// <param name="parameter">Параметр конвертации</param>
        /// <param name="culture">Данные по региональным настройкам (язык, часовой пояс и т.д.)</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so a two-way binding through this converter returns
            // exactly the value it started from.
            return !(bool)value;
        }
        #endregion
    }
}
