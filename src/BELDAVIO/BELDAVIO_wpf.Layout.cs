/*
 * Builds the window's whole interface in code. InitializeComponent creates each control, stores it
 * in the matching internal field and hooks its events to handler methods in the other parts of
 * this partial class. It then arranges the controls into six tabs and assigns the TabControl as
 * the window content. The small factory helpers give checkboxes, radio buttons and buttons the
 * same two-unit margin. CustomLayer is the row type behind the layer pickers, whose item templates
 * bind a checkbox to its IsSelected and Layer properties.
 */
using System.Windows.Controls;
using System.Windows;
using ixsato.SHARED;
using System.ComponentModel;
using DotNetKit.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : Window
    {
        /// <summary>
        /// Read once, when the class is first initialized; being a double, it keeps that value even
        /// if SharedData.Length changes later, unless this field is reassigned.
        /// </summary>
        private static double length = ixsato.SHARED.SharedData.Length;
        /// <summary>
        /// Static, so its value is shared by every instance of the window; it starts at zero.
        /// </summary>
        private static double full_power=0d;

        /// <summary>
        /// The file path repeats the folder of _layersFolderPath as its own literal, so changing
        /// one field does not update the other.
        /// </summary>
        public static string _layersPath = "C:\\Users\\Public\\SharedLibrary\\Settings\\Layers.txt";
        public static string _layersFolderPath = @"C:\Users\Public\SharedLibrary\Settings\";

        /// <summary>
        /// These control fields are filled only by InitializeComponent; reading any of them before
        /// it runs gives null.
        /// </summary>
        internal TabItem BeldaVioTabItem;
        internal StackPanel BELDAVIOGrid;
        internal AutoCompleteComboBox ManufacturerComboBox;
        internal ComboBox TablesComboBox;
        internal CheckBox SearchEverywhereCheckBox;
        internal TextBox SearchDeviceTextBox;
        internal ListBox DevicesListBox;
        internal Button SubmitBTN;
        internal Button SubmitKit;
        internal CheckBox Unique_Checkbox;
        internal CheckBox SelectAllCheckBox;
        internal CheckBox VideoDigitalCheckBox;
        internal CheckBox VideoAnalogCheckBox;
        internal CheckBox AudioDigitalCheckBox;
        internal CheckBox AudioAnalogCheckBox;
        internal CheckBox NetworkCheckBox;
        internal CheckBox ControlCheckBox;
        internal CheckBox SyncCheckBox;
        internal CheckBox FibreCheckBox;
        internal CheckBox DataCheckBox;
        internal CheckBox PowerSupplyCheckBox;
        internal CheckBox PoeCheckBox;
        internal CheckBox RfCheckBox;
        internal CheckBox HybridCheckBox;
        internal CheckBox IntercomCheckBox;
        /// <summary>
        /// Items render as checkboxes bound to CustomLayer, and ticking or clearing one also runs
        /// CheckBox_Checked or CheckBox_Unchecked.
        /// </summary>
        internal ComboBox CustomLayerComboBox;
        internal TextBox DescriptionTextBox;
        internal Canvas BlockCanvas;
        internal TextBox BlockWidthTextBox;
        internal TextBox SpaceHeightTextBox;
        internal CheckBox AddFirstLastSpaceCheckBox;
        internal StackPanel ST_Main;
        internal StackPanel Main_Canvas;
        internal TextBlock TB_COMM0;
        internal TextBlock TB_COMM1;
        internal TextBlock TB_COMM2;
        internal TextBlock TB_COMM3;
        /// <summary>
        /// GB0 to GB2 each hold Sysname, Power, Location and IP choices plus a Hidden box; GB3
        /// holds only its Hidden box.
        /// </summary>
        internal GroupBox GB0;
        internal RadioButton RB_Comm0_Sysname;
        internal RadioButton RB_Comm0_Power;
        internal RadioButton RB_Comm0_Location;
        internal RadioButton RB_Comm0_IP;
        internal CheckBox ChB_Comm0_Hidden;
        internal GroupBox GB1;
        internal RadioButton RB_Comm1_Sysname;
        internal RadioButton RB_Comm1_Power;
        internal RadioButton RB_Comm1_Location;
        internal RadioButton RB_Comm1_IP;
        internal CheckBox ChB_Comm1_Hidden;
        internal GroupBox GB2;
        internal RadioButton RB_Comm2_Sysname;
        internal RadioButton RB_Comm2_Power;
        internal RadioButton RB_Comm2_Location;
        internal RadioButton RB_Comm2_IP;
        internal CheckBox ChB_Comm2_Hidden;
        internal GroupBox GB3;
        internal CheckBox ChB_Comm3_Hidden;
        internal Button BTN_Move_Comments;
        internal Button Rename_BTN;
        internal Button Move;
        internal Button MoveSysnameBtn;
        internal Button MasksBTN;
        internal Button ChangeFiltersBTN;
        internal Button ChangeConnectorsBTN;
        internal Button AddSpaceBTN;
        internal Button FreeOnlyConnectorsBTN;
        internal Button ChangeAllSysnamesBTN;
        internal Button GalririoContainersBTN;
        internal Button GalririoBmBTN;
        internal Button UpdateBTN;
        internal Button ExternalSourcesExcelBTN;
        internal Button ExternalSourcesCheckExcelBTN;
        /// <summary>
        /// Columns bind by property name (Model, Quantity, State), so row objects must expose those
        /// names; a mismatch leaves the cells empty rather than throwing.
        /// </summary>
        internal DataGrid ImportExcelDevicesDataGrid;
        internal DataGridTextColumn ImportExcelModelColumn;
        internal DataGridTextColumn ImportExcelQuantityColumn;
        internal DataGridTextColumn ImportExcelStateColumn;
        internal Button SubmitImportExcelBTN;
        internal CheckBox UniqueImportExcel_Checkbox;
        internal CheckBox SelectAllImportExcelCheckBox;
        /// <summary>
        /// Unlike the main-tab filters, these import filter boxes, like the matching DWG and Excel
        /// SM ones, get no Checked or Unchecked handlers, so ticking one runs no code by itself.
        /// </summary>
        internal CheckBox VideoDigitalImportExcelCheckBox;
        internal CheckBox VideoAnalogImportExcelCheckBox;
        internal CheckBox AudioDigitalImportExcelCheckBox;
        internal CheckBox AudioAnalogImportExcelCheckBox;
        internal CheckBox NetworkImportExcelCheckBox;
        internal CheckBox ControlImportExcelCheckBox;
        internal CheckBox SyncImportExcelCheckBox;
        internal CheckBox FibreImportExcelCheckBox;
        internal CheckBox DataImportExcelCheckBox;
        internal CheckBox PowerSupplyImportExcelCheckBox;
        internal CheckBox PoeImportExcelCheckBox;
        internal CheckBox RfImportExcelCheckBox;
        internal CheckBox HybridImportExcelCheckBox;
        internal CheckBox IntercomImportExcelCheckBox;
        /// <summary>
        /// Shares one item template with CustomLayerComboBox2 and CustomLayerComboBox3: its
        /// checkbox binds IsSelected and Layer but has no Checked or Unchecked handlers.
        /// </summary>
        internal ComboBox CustomLayerComboBox1;
        internal Button VisioExcelBTN;
        internal Button ExternalSourcesDWGBTN;
        internal Button ExternalSourcesCheckDWGsBTN;
        internal DataGrid ImportDWGsDevicesDataGrid;
        internal DataGridTextColumn ImportDWGsSysnameColumn;
        internal DataGridTextColumn ImportDWGsModelColumn;
        internal DataGridTextColumn ImportDWGsStateColumn;
        internal Button SubmitImportDWGsBTN;
        internal CheckBox UniqueImportDWGs_Checkbox;
        internal CheckBox SelectAllImportDWGsCheckBox;
        internal CheckBox VideoDigitalImportDWGsCheckBox;
        internal CheckBox VideoAnalogImportDWGsCheckBox;
        internal CheckBox AudioDigitalImportDWGsCheckBox;
        internal CheckBox AudioAnalogImportDWGsCheckBox;
        internal CheckBox NetworkImportDWGsCheckBox;
        internal CheckBox ControlImportDWGsCheckBox;
        internal CheckBox SyncImportDWGsCheckBox;
        internal CheckBox FibreImportDWGsCheckBox;
        internal CheckBox DataImportDWGsCheckBox;
        internal CheckBox PowerSupplyImportDWGsCheckBox;
        internal CheckBox PoeImportDWGsCheckBox;
        internal CheckBox RfImportDWGsCheckBox;
        internal CheckBox HybridImportDWGsCheckBox;
        internal CheckBox IntercomImportDWGsCheckBox;
        internal ComboBox CustomLayerComboBox2;
        internal Button ExternalSourcesExcelSMBTN;
        internal DataGrid ImportExcelSMDevicesDataGrid;
        internal DataGridTextColumn ImportExcelSMSysnameColumn;
        internal DataGridTextColumn ImportExcelSMModelColumn;
        internal DataGridTextColumn ImportExcelSMStateColumn;
        internal Button SubmitImportExcelSMBTN;
        internal CheckBox UniqueImportExcelSM_Checkbox;
        internal CheckBox SelectAllImportExcelSMCheckBox;
        internal CheckBox VideoDigitalImportExcelSMCheckBox;
        internal CheckBox VideoAnalogImportExcelSMCheckBox;
        internal CheckBox AudioDigitalImportExcelSMCheckBox;
        internal CheckBox AudioAnalogImportExcelSMCheckBox;
        internal CheckBox NetworkImportExcelSMCheckBox;
        internal CheckBox ControlImportExcelSMCheckBox;
        internal CheckBox SyncImportExcelSMCheckBox;
        internal CheckBox FibreImportExcelSMCheckBox;
        internal CheckBox DataImportExcelSMCheckBox;
        internal CheckBox PowerSupplyImportExcelSMCheckBox;
        internal CheckBox PoeImportExcelSMCheckBox;
        internal CheckBox RfImportExcelSMCheckBox;
        internal CheckBox HybridImportExcelSMCheckBox;
        internal CheckBox IntercomImportExcelSMCheckBox;
        internal ComboBox CustomLayerComboBox3;
        internal Label VersionLabel;

        /// <summary>
        /// Row type for the layer combo boxes; a ToggleButton's IsChecked binds two-way by default,
        /// so ticking the checkbox writes back into IsSelected.
        /// </summary>
        public class CustomLayer : INotifyPropertyChanged
        {
            private bool isSelected;
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    // Raising only on a real change means assigning the same value fires nothing,
                    // which keeps a bound checkbox from echoing its own update.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                    }
                }
            }

            /// <summary>
            /// Has no change notification, so renaming a layer after it is bound does not refresh
            /// the checkbox text.
            /// </summary>
            public string Layer { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                // With no subscribers PropertyChanged is null and the call is skipped.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Creates every control and the BELDAVIO, Edit, Excel, DWG, Excel SM and About tabs in one
        /// pass, then sets the TabControl as the window content. Handlers are attached right after
        /// each control is created, so any later code that sets IsChecked on a main filter box also
        /// runs its Checked or Unchecked handler.
        /// </summary>
        private void InitializeComponent()
        {
            var tabs = new TabControl();

            // Основная вкладка: выбор и размещение устройств
            BeldaVioTabItem = new TabItem { Header = "BELDAVIO" };
            BELDAVIOGrid = new StackPanel();

            ManufacturerComboBox = new AutoCompleteComboBox { Margin = new Thickness(2) };
            ManufacturerComboBox.SelectionChanged += ManufacturerComboBox_SelectionChanged;

            TablesComboBox = new ComboBox { Margin = new Thickness(2) };
            TablesComboBox.SelectionChanged += TablesComboBox_SelectionChanged;

            SearchEverywhereCheckBox = NewCheckBox("Search everywhere");

            SearchDeviceTextBox = new TextBox { Margin = new Thickness(2) };
            SearchDeviceTextBox.TextChanged += SearchDeviceTextBox_TextChanged;

            DevicesListBox = new ListBox { Margin = new Thickness(2), Height = 200 };
            DevicesListBox.SelectionChanged += DevicesListBox_SelectionChanged;

            SubmitBTN = NewButton("Submit");
            SubmitBTN.Click += SubmitBTN_Click;

            SubmitKit = NewButton("Submit kit");
            SubmitKit.Click += SubmitKitBtn_Click;

            Unique_Checkbox = NewCheckBox("Unique");

            SelectAllCheckBox = NewCheckBox("Select all");
            SelectAllCheckBox.Click += SelectAllCheckBox_Click;

            VideoDigitalCheckBox = NewCheckBox("Video digital");
            VideoDigitalCheckBox.Checked += VideoDigitalCheckBox_Checked;
            VideoDigitalCheckBox.Unchecked += VideoDigitalCheckBox_Unchecked;

            VideoAnalogCheckBox = NewCheckBox("Video analog");
            VideoAnalogCheckBox.Checked += VideoAnalogCheckBox_Checked;
            VideoAnalogCheckBox.Unchecked += VideoAnalogCheckBox_Unchecked;

            AudioDigitalCheckBox = NewCheckBox("Audio digital");
            AudioDigitalCheckBox.Checked += AudioDigitalCheckBox_Checked;
            AudioDigitalCheckBox.Unchecked += AudioDigitalCheckBox_Unchecked;

            AudioAnalogCheckBox = NewCheckBox("Audio analog");
            AudioAnalogCheckBox.Checked += AudioAnalogCheckBox_Checked;
            AudioAnalogCheckBox.Unchecked += AudioAnalogCheckBox_Unchecked;

            NetworkCheckBox = NewCheckBox("Network");
            NetworkCheckBox.Checked += NetworkCheckBox_Checked;
            NetworkCheckBox.Unchecked += NetworkCheckBox_Unchecked;

            ControlCheckBox = NewCheckBox("Control");
            ControlCheckBox.Checked += ControlCheckBox_Checked;
            ControlCheckBox.Unchecked += ControlCheckBox_Unchecked;

            SyncCheckBox = NewCheckBox("Sync");
            SyncCheckBox.Checked += SyncCheckBox_Checked;
            SyncCheckBox.Unchecked += SyncCheckBox_Unchecked;

            FibreCheckBox = NewCheckBox("Fibre");
            FibreCheckBox.Checked += FibreCheckBox_Checked;
            FibreCheckBox.Unchecked += FibreCheckBox_Unchecked;

            DataCheckBox = NewCheckBox("Data");
            DataCheckBox.Checked += DataCheckBox_Checked;
            DataCheckBox.Unchecked += DataCheckBox_Unchecked;

            PowerSupplyCheckBox = NewCheckBox("Power supply");
            PowerSupplyCheckBox.Checked += PowerSupplyCheckBox_Checked;
            PowerSupplyCheckBox.Unchecked += PowerSupplyCheckBox_Unchecked;

            PoeCheckBox = NewCheckBox("PoE");
            PoeCheckBox.Checked += PoeCheckBox_Checked;
            PoeCheckBox.Unchecked += PoeCheckBox_Unchecked;

            RfCheckBox = NewCheckBox("RF");
            RfCheckBox.Checked += RfCheckBox_Checked;
            RfCheckBox.Unchecked += RfCheckBox_Unchecked;

            HybridCheckBox = NewCheckBox("Hybrid");
            HybridCheckBox.Checked += HybridCheckBox_Checked;
            HybridCheckBox.Unchecked += HybridCheckBox_Unchecked;

            IntercomCheckBox = NewCheckBox("Intercom");
            IntercomCheckBox.Checked += IntercomCheckBox_Checked;
            IntercomCheckBox.Unchecked += IntercomCheckBox_Unchecked;

            // Список слоёв с флажками выбора
            CustomLayerComboBox = new ComboBox { Margin = new Thickness(2) };
            var layerCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            layerCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(CustomLayer.IsSelected)));
            layerCheckBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(CustomLayer.Layer)));
            layerCheckBox.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(CheckBox_Checked));
            layerCheckBox.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(CheckBox_Unchecked));
            CustomLayerComboBox.ItemTemplate = new DataTemplate { VisualTree = layerCheckBox };
            // The import tabs tick their layers the same way, with no preview to redraw.
            var importLayerCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            importLayerCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(CustomLayer.IsSelected)));
            importLayerCheckBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(CustomLayer.Layer)));
            var importLayerTemplate = new DataTemplate { VisualTree = importLayerCheckBox };

            DescriptionTextBox = new TextBox { Margin = new Thickness(2), TextWrapping = TextWrapping.Wrap };

            BlockCanvas = new Canvas { Margin = new Thickness(2), Height = 200 };

            BlockWidthTextBox = new TextBox { Margin = new Thickness(2) };
            BlockWidthTextBox.TextChanged += BlockWidthTextBox_TextChanged;

            SpaceHeightTextBox = new TextBox { Margin = new Thickness(2) };
            SpaceHeightTextBox.TextChanged += SpaceHeightTextBox_TextChanged;

            AddFirstLastSpaceCheckBox = NewCheckBox("Add first/last space");
            AddFirstLastSpaceCheckBox.Click += AddFirstLastSpaceCheckBox_Click;

            var filtersPanel = new WrapPanel();
            AddAll(filtersPanel,
                VideoDigitalCheckBox, VideoAnalogCheckBox, AudioDigitalCheckBox, AudioAnalogCheckBox,
                NetworkCheckBox, ControlCheckBox, SyncCheckBox, FibreCheckBox, DataCheckBox,
                PowerSupplyCheckBox, PoeCheckBox, RfCheckBox, HybridCheckBox, IntercomCheckBox);

            AddAll(BELDAVIOGrid,
                ManufacturerComboBox, TablesComboBox, SearchEverywhereCheckBox, SearchDeviceTextBox,
                DevicesListBox, SubmitBTN, SubmitKit, Unique_Checkbox, SelectAllCheckBox, filtersPanel,
                CustomLayerComboBox, DescriptionTextBox, BlockCanvas, BlockWidthTextBox, SpaceHeightTextBox,
                AddFirstLastSpaceCheckBox);
            BeldaVioTabItem.Content = new ScrollViewer { Content = BELDAVIOGrid };
            tabs.Items.Add(BeldaVioTabItem);

            // Вкладка редактирования подписей и блоков
            ST_Main = new StackPanel();
            Main_Canvas = new StackPanel();
            TB_COMM0 = new TextBlock { Margin = new Thickness(2) };
            TB_COMM1 = new TextBlock { Margin = new Thickness(2) };
            TB_COMM2 = new TextBlock { Margin = new Thickness(2) };
            TB_COMM3 = new TextBlock { Margin = new Thickness(2) };
            AddAll(Main_Canvas, TB_COMM0, TB_COMM1, TB_COMM2, TB_COMM3);

            RB_Comm0_Sysname = NewRadioButton("Sysname");
            RB_Comm0_Sysname.Click += RB_Comm0_Sysname_click;
            RB_Comm0_Power = NewRadioButton("Power");
            RB_Comm0_Power.Click += RB_Comm0_Power_click;
            RB_Comm0_Location = NewRadioButton("Location");
            RB_Comm0_Location.Click += RB_Comm0_Location_click;
            RB_Comm0_IP = NewRadioButton("IP");
            RB_Comm0_IP.Click += RB_Comm0_IP_click;
            ChB_Comm0_Hidden = NewCheckBox("Hidden");
            ChB_Comm0_Hidden.Click += ChB_Comm0_Hidden_click;
            GB0 = NewGroupBox("Comment 0", RB_Comm0_Sysname, RB_Comm0_Power, RB_Comm0_Location, RB_Comm0_IP, ChB_Comm0_Hidden);

            RB_Comm1_Sysname = NewRadioButton("Sysname");
            RB_Comm1_Sysname.Click += RB_Comm1_Sysname_click;
            RB_Comm1_Power = NewRadioButton("Power");
            RB_Comm1_Power.Click += RB_Comm1_Power_click;
            RB_Comm1_Location = NewRadioButton("Location");
            RB_Comm1_Location.Click += RB_Comm1_Location_click;
            RB_Comm1_IP = NewRadioButton("IP");
            RB_Comm1_IP.Click += RB_Comm1_IP_click;
            ChB_Comm1_Hidden = NewCheckBox("Hidden");
            ChB_Comm1_Hidden.Click += ChB_Comm1_Hidden_click;
            GB1 = NewGroupBox("Comment 1", RB_Comm1_Sysname, RB_Comm1_Power, RB_Comm1_Location, RB_Comm1_IP, ChB_Comm1_Hidden);

            RB_Comm2_Sysname = NewRadioButton("Sysname");
            RB_Comm2_Sysname.Click += RB_Comm2_Sysname_click;
            RB_Comm2_Power = NewRadioButton("Power");
            RB_Comm2_Power.Click += RB_Comm2_Power_click;
            RB_Comm2_Location = NewRadioButton("Location");
            RB_Comm2_Location.Click += RB_Comm2_Location_click;
            RB_Comm2_IP = NewRadioButton("IP");
            RB_Comm2_IP.Click += RB_Comm2_IP_click;
            ChB_Comm2_Hidden = NewCheckBox("Hidden");
            ChB_Comm2_Hidden.Click += ChB_Comm2_Hidden_click;
            GB2 = NewGroupBox("Comment 2", RB_Comm2_Sysname, RB_Comm2_Power, RB_Comm2_Location, RB_Comm2_IP, ChB_Comm2_Hidden);

            ChB_Comm3_Hidden = NewCheckBox("Hidden");
            ChB_Comm3_Hidden.Click += ChB_Comm3_Hidden_click;
            GB3 = NewGroupBox("Comment 3", ChB_Comm3_Hidden);

            BTN_Move_Comments = NewButton("Move comments");
            BTN_Move_Comments.Click += BTN_Move_Comments_Click;
            Rename_BTN = NewButton("Rename");
            Rename_BTN.Click += Rename_BTN_Click;
            Move = NewButton("Move");
            Move.Click += Move_Click;
            MoveSysnameBtn = NewButton("Move sysname");
            MoveSysnameBtn.Click += MoveSysnameBtn_Click;
            MasksBTN = NewButton("Masks");
            MasksBTN.Click += MasksBTN_Click;
            ChangeFiltersBTN = NewButton("Change filters");
            ChangeFiltersBTN.Click += ChangeFiltersBTN_Click;
            ChangeConnectorsBTN = NewButton("Change connectors");
            ChangeConnectorsBTN.Click += ChangeConnectorsBTN_Click;
            AddSpaceBTN = NewButton("Add space");
            AddSpaceBTN.Click += AddSpaceBTN_Click;
            FreeOnlyConnectorsBTN = NewButton("Free connectors only");
            FreeOnlyConnectorsBTN.Click += FreeOnlyConnectorsBTN_Click;
            ChangeAllSysnamesBTN = NewButton("Change all sysnames");
            ChangeAllSysnamesBTN.Click += ChangeAllSysnamesBTN_Click;
            GalririoContainersBTN = NewButton("Containers");
            GalririoContainersBTN.Click += GalririoContainersBTN_Click;
            GalririoBmBTN = NewButton("BM");
            GalririoBmBTN.Click += GalririoBmBTN_Click;
            UpdateBTN = NewButton("Update");
            UpdateBTN.Click += UpdateBTN_Click;

            AddAll(ST_Main,
                Main_Canvas, GB0, GB1, GB2, GB3,
                BTN_Move_Comments, Rename_BTN, Move, MoveSysnameBtn, MasksBTN, ChangeFiltersBTN,
                ChangeConnectorsBTN, AddSpaceBTN, FreeOnlyConnectorsBTN, ChangeAllSysnamesBTN,
                GalririoContainersBTN, GalririoBmBTN, UpdateBTN);
            tabs.Items.Add(new TabItem { Header = "Edit", Content = new ScrollViewer { Content = ST_Main } });

            // Импорт из Excel
            ExternalSourcesExcelBTN = NewButton("Open Excel");
            ExternalSourcesExcelBTN.Click += ExternalSourcesExcelTN_Click;
            ExternalSourcesCheckExcelBTN = NewButton("Check");
            ExternalSourcesCheckExcelBTN.Click += ExternalSourcesCheckExcelBTN_Click;

            ImportExcelDevicesDataGrid = new DataGrid { Margin = new Thickness(2), Height = 200 };
            ImportExcelModelColumn = new DataGridTextColumn { Header = "Model", Binding = new Binding("Model") };
            ImportExcelQuantityColumn = new DataGridTextColumn { Header = "Quantity", Binding = new Binding("Quantity") };
            ImportExcelStateColumn = new DataGridTextColumn { Header = "State", Binding = new Binding("State") };
            ImportExcelDevicesDataGrid.Columns.Add(ImportExcelModelColumn);
            ImportExcelDevicesDataGrid.Columns.Add(ImportExcelQuantityColumn);
            ImportExcelDevicesDataGrid.Columns.Add(ImportExcelStateColumn);

            SubmitImportExcelBTN = NewButton("Submit");
            SubmitImportExcelBTN.Click += SubmitImportExcelBTN_Click;
            UniqueImportExcel_Checkbox = NewCheckBox("Unique");
            SelectAllImportExcelCheckBox = NewCheckBox("Select all");
            SelectAllImportExcelCheckBox.Click += SelectAllImportExcelCheckBox_Click;

            VideoDigitalImportExcelCheckBox = NewCheckBox("Video digital");
            VideoAnalogImportExcelCheckBox = NewCheckBox("Video analog");
            AudioDigitalImportExcelCheckBox = NewCheckBox("Audio digital");
            AudioAnalogImportExcelCheckBox = NewCheckBox("Audio analog");
            NetworkImportExcelCheckBox = NewCheckBox("Network");
            ControlImportExcelCheckBox = NewCheckBox("Control");
            SyncImportExcelCheckBox = NewCheckBox("Sync");
            FibreImportExcelCheckBox = NewCheckBox("Fibre");
            DataImportExcelCheckBox = NewCheckBox("Data");
            PowerSupplyImportExcelCheckBox = NewCheckBox("Power supply");
            PoeImportExcelCheckBox = NewCheckBox("PoE");
            RfImportExcelCheckBox = NewCheckBox("RF");
            HybridImportExcelCheckBox = NewCheckBox("Hybrid");
            IntercomImportExcelCheckBox = NewCheckBox("Intercom");
            var excelFiltersPanel = new WrapPanel();
            AddAll(excelFiltersPanel,
                VideoDigitalImportExcelCheckBox, VideoAnalogImportExcelCheckBox, AudioDigitalImportExcelCheckBox,
                AudioAnalogImportExcelCheckBox, NetworkImportExcelCheckBox, ControlImportExcelCheckBox,
                SyncImportExcelCheckBox, FibreImportExcelCheckBox, DataImportExcelCheckBox,
                PowerSupplyImportExcelCheckBox, PoeImportExcelCheckBox, RfImportExcelCheckBox,
                HybridImportExcelCheckBox, IntercomImportExcelCheckBox);

            CustomLayerComboBox1 = new ComboBox { Margin = new Thickness(2), ItemTemplate = importLayerTemplate };

            VisioExcelBTN = NewButton("Visio Excel");
            VisioExcelBTN.Click += VisioExcelBTN_Click;

            var excelPanel = new StackPanel();
            AddAll(excelPanel,
                ExternalSourcesExcelBTN, ExternalSourcesCheckExcelBTN, ImportExcelDevicesDataGrid,
                SubmitImportExcelBTN, UniqueImportExcel_Checkbox, SelectAllImportExcelCheckBox,
                excelFiltersPanel, CustomLayerComboBox1, VisioExcelBTN);
            tabs.Items.Add(new TabItem { Header = "Excel", Content = new ScrollViewer { Content = excelPanel } });

            // Импорт из DWG
            ExternalSourcesDWGBTN = NewButton("Open DWG");
            ExternalSourcesDWGBTN.Click += ExternalSourcesDWGBTN_Click;
            ExternalSourcesCheckDWGsBTN = NewButton("Check");
            ExternalSourcesCheckDWGsBTN.Click += ExternalSourcesCheckDWGsBTN_Click;

            ImportDWGsDevicesDataGrid = new DataGrid { Margin = new Thickness(2), Height = 200 };
            ImportDWGsSysnameColumn = new DataGridTextColumn { Header = "Sysname", Binding = new Binding("Sysname") };
            ImportDWGsModelColumn = new DataGridTextColumn { Header = "Model", Binding = new Binding("Model") };
            ImportDWGsStateColumn = new DataGridTextColumn { Header = "State", Binding = new Binding("State") };
            ImportDWGsDevicesDataGrid.Columns.Add(ImportDWGsSysnameColumn);
            ImportDWGsDevicesDataGrid.Columns.Add(ImportDWGsModelColumn);
            ImportDWGsDevicesDataGrid.Columns.Add(ImportDWGsStateColumn);

            SubmitImportDWGsBTN = NewButton("Submit");
            SubmitImportDWGsBTN.Click += SubmitImportDWGsBTN_Click;
            UniqueImportDWGs_Checkbox = NewCheckBox("Unique");
            SelectAllImportDWGsCheckBox = NewCheckBox("Select all");
            SelectAllImportDWGsCheckBox.Click += SelectAllImportDWGsCheckBox_Click;

            VideoDigitalImportDWGsCheckBox = NewCheckBox("Video digital");
            VideoAnalogImportDWGsCheckBox = NewCheckBox("Video analog");
            AudioDigitalImportDWGsCheckBox = NewCheckBox("Audio digital");
            AudioAnalogImportDWGsCheckBox = NewCheckBox("Audio analog");
            NetworkImportDWGsCheckBox = NewCheckBox("Network");
            ControlImportDWGsCheckBox = NewCheckBox("Control");
            SyncImportDWGsCheckBox = NewCheckBox("Sync");
            FibreImportDWGsCheckBox = NewCheckBox("Fibre");
            DataImportDWGsCheckBox = NewCheckBox("Data");
            PowerSupplyImportDWGsCheckBox = NewCheckBox("Power supply");
            PoeImportDWGsCheckBox = NewCheckBox("PoE");
            RfImportDWGsCheckBox = NewCheckBox("RF");
            HybridImportDWGsCheckBox = NewCheckBox("Hybrid");
            IntercomImportDWGsCheckBox = NewCheckBox("Intercom");
            var dwgFiltersPanel = new WrapPanel();
            AddAll(dwgFiltersPanel,
                VideoDigitalImportDWGsCheckBox, VideoAnalogImportDWGsCheckBox, AudioDigitalImportDWGsCheckBox,
                AudioAnalogImportDWGsCheckBox, NetworkImportDWGsCheckBox, ControlImportDWGsCheckBox,
                SyncImportDWGsCheckBox, FibreImportDWGsCheckBox, DataImportDWGsCheckBox,
                PowerSupplyImportDWGsCheckBox, PoeImportDWGsCheckBox, RfImportDWGsCheckBox,
                HybridImportDWGsCheckBox, IntercomImportDWGsCheckBox);

            CustomLayerComboBox2 = new ComboBox { Margin = new Thickness(2), ItemTemplate = importLayerTemplate };

            var dwgPanel = new StackPanel();
            AddAll(dwgPanel,
                ExternalSourcesDWGBTN, ExternalSourcesCheckDWGsBTN, ImportDWGsDevicesDataGrid,
                SubmitImportDWGsBTN, UniqueImportDWGs_Checkbox, SelectAllImportDWGsCheckBox,
                dwgFiltersPanel, CustomLayerComboBox2);
            tabs.Items.Add(new TabItem { Header = "DWG", Content = new ScrollViewer { Content = dwgPanel } });

            // Импорт из Excel (SM)
            ExternalSourcesExcelSMBTN = NewButton("Open Excel");
            ExternalSourcesExcelSMBTN.Click += ExternalSourcesExcelSMTN_Click;

            ImportExcelSMDevicesDataGrid = new DataGrid { Margin = new Thickness(2), Height = 200 };
            ImportExcelSMSysnameColumn = new DataGridTextColumn { Header = "Sysname", Binding = new Binding("Sysname") };
            ImportExcelSMModelColumn = new DataGridTextColumn { Header = "Model", Binding = new Binding("Model") };
            ImportExcelSMStateColumn = new DataGridTextColumn { Header = "State", Binding = new Binding("State") };
            ImportExcelSMDevicesDataGrid.Columns.Add(ImportExcelSMSysnameColumn);
            ImportExcelSMDevicesDataGrid.Columns.Add(ImportExcelSMModelColumn);
            ImportExcelSMDevicesDataGrid.Columns.Add(ImportExcelSMStateColumn);

            SubmitImportExcelSMBTN = NewButton("Submit");
            SubmitImportExcelSMBTN.Click += SubmitImportExcelSMBTN_Click;
            UniqueImportExcelSM_Checkbox = NewCheckBox("Unique");
            SelectAllImportExcelSMCheckBox = NewCheckBox("Select all");
            SelectAllImportExcelSMCheckBox.Click += SelectAllImportExcelSMCheckBox_Click;

            VideoDigitalImportExcelSMCheckBox = NewCheckBox("Video digital");
            VideoAnalogImportExcelSMCheckBox = NewCheckBox("Video analog");
            AudioDigitalImportExcelSMCheckBox = NewCheckBox("Audio digital");
            AudioAnalogImportExcelSMCheckBox = NewCheckBox("Audio analog");
            NetworkImportExcelSMCheckBox = NewCheckBox("Network");
            ControlImportExcelSMCheckBox = NewCheckBox("Control");
            SyncImportExcelSMCheckBox = NewCheckBox("Sync");
            FibreImportExcelSMCheckBox = NewCheckBox("Fibre");
            DataImportExcelSMCheckBox = NewCheckBox("Data");
            PowerSupplyImportExcelSMCheckBox = NewCheckBox("Power supply");
            PoeImportExcelSMCheckBox = NewCheckBox("PoE");
            RfImportExcelSMCheckBox = NewCheckBox("RF");
            HybridImportExcelSMCheckBox = NewCheckBox("Hybrid");
            IntercomImportExcelSMCheckBox = NewCheckBox("Intercom");
            var excelSMFiltersPanel = new WrapPanel();
            AddAll(excelSMFiltersPanel,
                VideoDigitalImportExcelSMCheckBox, VideoAnalogImportExcelSMCheckBox, AudioDigitalImportExcelSMCheckBox,
                AudioAnalogImportExcelSMCheckBox, NetworkImportExcelSMCheckBox, ControlImportExcelSMCheckBox,
                SyncImportExcelSMCheckBox, FibreImportExcelSMCheckBox, DataImportExcelSMCheckBox,
                PowerSupplyImportExcelSMCheckBox, PoeImportExcelSMCheckBox, RfImportExcelSMCheckBox,
                HybridImportExcelSMCheckBox, IntercomImportExcelSMCheckBox);

            CustomLayerComboBox3 = new ComboBox { Margin = new Thickness(2), ItemTemplate = importLayerTemplate };

            var excelSMPanel = new StackPanel();
            AddAll(excelSMPanel,
                ExternalSourcesExcelSMBTN, ImportExcelSMDevicesDataGrid, SubmitImportExcelSMBTN,
                UniqueImportExcelSM_Checkbox, SelectAllImportExcelSMCheckBox, excelSMFiltersPanel,
                CustomLayerComboBox3);
            tabs.Items.Add(new TabItem { Header = "Excel SM", Content = new ScrollViewer { Content = excelSMPanel } });

            // О программе
            var aboutPanel = new StackPanel();
            aboutPanel.Children.Add(NewLinkBlock("Documentation"));
            aboutPanel.Children.Add(NewLinkBlock("Support"));
            aboutPanel.Children.Add(NewLinkBlock("Updates"));
            VersionLabel = new Label { Margin = new Thickness(2) };
            aboutPanel.Children.Add(VersionLabel);
            tabs.Items.Add(new TabItem { Header = "About", Content = aboutPanel });

            Content = tabs;
        }

        private static CheckBox NewCheckBox(string content)
        {
            return new CheckBox { Content = content, Margin = new Thickness(2) };
        }

        /// <summary>
        /// No GroupName is set, so WPF groups radio buttons by parent panel: the four in each
        /// GroupBox's StackPanel exclude one another but not those in another group.
        /// </summary>
        private static RadioButton NewRadioButton(string content)
        {
            return new RadioButton { Content = content, Margin = new Thickness(2) };
        }

        private static Button NewButton(string content)
        {
            return new Button { Content = content, Margin = new Thickness(2) };
        }

        /// <summary>
        /// A GroupBox holds a single content element, so the children go into a StackPanel that
        /// becomes its content.
        /// </summary>
        private static GroupBox NewGroupBox(string header, params UIElement[] children)
        {
            var panel = new StackPanel();
            AddAll(panel, children);
            return new GroupBox { Header = header, Margin = new Thickness(2), Content = panel };
        }

        /// <summary>
        /// WPF raises RequestNavigate only for a link with a NavigateUri; the site's address is
        /// the one the update check uses.
        /// </summary>
        private TextBlock NewLinkBlock(string text)
        {
            // Every link gets the same NavigateUri whatever its text, so all three open the same
            // address.
            var link = new Hyperlink(new Run(text)) { NavigateUri = new System.Uri("https://support.example/") };
            link.RequestNavigate += Hyperlink_RequestNavigate;
            // A Hyperlink is an inline element, so it is wrapped in a TextBlock before it can be
            // placed in a panel.
            var block = new TextBlock { Margin = new Thickness(2) };
            block.Inlines.Add(link);
            return block;
        }

        /// <summary>
        /// A UIElement can have only one parent; adding a child that already sits in another panel
        /// throws InvalidOperationException, so each control must be passed to only one panel.
        /// </summary>
        private static void AddAll(Panel panel, params UIElement[] children)
        {
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
        }
    }
}
