// The plug-in's user settings (designer style), with the defaults that the code implies.

namespace ixsato.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the one instance so that reads and writes from different threads are
        /// serialized. The static field is set once, when the type is first used, and is never
        /// replaced.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller gets this same object, so a value set through Default is seen at once by
        /// all readers. It outlives the process only after Save is called on this object.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User-scoped, so each user keeps a separate value, and the default below applies until
        /// that user has a saved one. The indexer key must match the property name exactly, because
        /// it is the name the value is stored and looked up under. Renaming the property without
        /// renaming the key, or the reverse, makes the lookup throw.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public double BlockWidth {
            get {
                // The cast unboxes, so the stored object must be exactly a double. The declared
                // property type makes the settings system convert the default text "16" to one.
                return ((double)(this["BlockWidth"]));
            }
            set {
                this["BlockWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double SpaceHeight {
            get {
                return ((double)(this["SpaceHeight"]));
            }
            set {
                this["SpaceHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AddFirstLastSpace {
            get {
                return ((bool)(this["AddFirstLastSpace"]));
            }
            set {
                this["AddFirstLastSpace"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double LeftSideLabel {
            get {
                return ((double)(this["LeftSideLabel"]));
            }
            set {
                this["LeftSideLabel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double RightSideLabel {
            get {
                return ((double)(this["RightSideLabel"]));
            }
            set {
                this["RightSideLabel"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 14, the same as TerminationPanelWidth. The two are separate settings, and
        /// changing one leaves the other as it is.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14")]
        public double PatchPanelWidth {
            get {
                return ((double)(this["PatchPanelWidth"]));
            }
            set {
                this["PatchPanelWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14")]
        public double TerminationPanelWidth {
            get {
                return ((double)(this["TerminationPanelWidth"]));
            }
            set {
                this["TerminationPanelWidth"] = value;
            }
        }
        
        /// <summary>
        /// Held as free text, so any string is accepted and stored. Readers comparing it against
        /// "Show" see only that exact spelling and case.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Show")]
        public string BlockPreview {
            get {
                return ((string)(this["BlockPreview"]));
            }
            set {
                this["BlockPreview"] = value;
            }
        }
        
        /// <summary>
        /// The default is an XML-serialized string list with four entries. A saved user value
        /// replaces the whole list, not single entries.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>sys</string>\r\n  <string>pow</string>\r\n  <string>loc</string>\r\n  <string>ip</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection GalririoBlockConfiguration {
            get {
                // Callers get a StringCollection, not an array. A user value that fails to
                // deserialize from the stored XML surfaces here on read, not on Save.
                return ((global::System.Collections.Specialized.StringCollection)(this["GalririoBlockConfiguration"]));
            }
            set {
                this["GalririoBlockConfiguration"] = value;
            }
        }
        
        /// <summary>
        /// The default has four entries, the same count as the GalririoBlockConfiguration default.
        /// These are independent settings, and nothing in this class keeps their lengths equal when
        /// either one is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>1</string>\r\n  <string>1</string>\r\n  <string>1</string>\r\n  <string>1</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection GalririoBlockHidden {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["GalririoBlockHidden"]));
            }
            set {
                this["GalririoBlockHidden"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double GalririoAlignDistance {
            get {
                return ((double)(this["GalririoAlignDistance"]));
            }
            set {
                this["GalririoAlignDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GalririoAlignUnitsInches {
            get {
                return ((bool)(this["GalririoAlignUnitsInches"]));
            }
            set {
                this["GalririoAlignUnitsInches"] = value;
            }
        }
        
        /// <summary>
        /// The default lists six connector names, in this order. Edits made per user replace the
        /// list as a whole, so a user's saved list never picks up later changes to this default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>XLR-3</string>\r\n  <string>RJ45</string>\r\n  <string>HDMI</string>\r\n  <string>BNC</string>\r\n  <string>LC</string>\r\n  <string>SC</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection Connectors_collection {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Connectors_collection"]));
            }
            set {
                this["Connectors_collection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DepthRack_mm {
            get {
                return ((bool)(this["DepthRack_mm"]));
            }
            set {
                this["DepthRack_mm"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double TextSize {
            get {
                return ((double)(this["TextSize"]));
            }
            set {
                this["TextSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double WidthFactor {
            get {
                return ((double)(this["WidthFactor"]));
            }
            set {
                this["WidthFactor"] = value;
            }
        }
        
        /// <summary>
        /// An int setting, unboxed as int. A value typed in with a fractional part cannot be stored
        /// here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int KeepDefaultHop {
            get {
                // The cast must match the declared int type. Unboxing a stored double as int would
                // throw rather than round.
                return ((int)(this["KeepDefaultHop"]));
            }
            set {
                this["KeepDefaultHop"] = value;
            }
        }
        
        /// <summary>
        /// Also an int, defaulting to 2, one less than the KeepDefaultHop default of 3. The two are
        /// not tied together in this class.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int hopSize {
            get {
                return ((int)(this["hopSize"]));
            }
            set {
                this["hopSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double rou {
            get {
                return ((double)(this["rou"]));
            }
            set {
                this["rou"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double fas {
            get {
                return ((double)(this["fas"]));
            }
            set {
                this["fas"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PathToImageFolder {
            get {
                return ((string)(this["PathToImageFolder"]));
            }
            set {
                this["PathToImageFolder"] = value;
            }
        }
        
        /// <summary>
        /// The default is the same folder as the AssignmentFolder default. They are stored
        /// separately, so pointing one elsewhere does not move the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Users\\Public\\SharedLibrary")]
        public string PathToDatabaseFolder {
            get {
                return ((string)(this["PathToDatabaseFolder"]));
            }
            set {
                this["PathToDatabaseFolder"] = value;
            }
        }
        
        /// <summary>
        /// Stored as text even though the default is a number, so readers have to parse it and
        /// handle text that is not a number. The defaults give 50 wide by 25 high.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public string ImageWidth {
            get {
                return ((string)(this["ImageWidth"]));
            }
            set {
                this["ImageWidth"] = value;
            }
        }
        
        /// <summary>
        /// Text like ImageWidth, default "25". The setter accepts any string, so it never rejects a
        /// non-numeric value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public string ImageHeight {
            get {
                return ((string)(this["ImageHeight"]));
            }
            set {
                this["ImageHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSimple {
            get {
                return ((bool)(this["IsSimple"]));
            }
            set {
                this["IsSimple"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PathToDWGFolder {
            get {
                return ((string)(this["PathToDWGFolder"]));
            }
            set {
                this["PathToDWGFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PathToXMLRoutes {
            get {
                return ((string)(this["PathToXMLRoutes"]));
            }
            set {
                this["PathToXMLRoutes"] = value;
            }
        }
        
        /// <summary>
        /// The default is an empty serialized list, so a fresh user gets a collection with zero
        /// entries.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection floor_plans {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["floor_plans"]));
            }
            set {
                this["floor_plans"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjectAttributesPath {
            get {
                return ((string)(this["ProjectAttributesPath"]));
            }
            set {
                this["ProjectAttributesPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAnotherProjectAttribute {
            get {
                return ((bool)(this["UseAnotherProjectAttribute"]));
            }
            set {
                this["UseAnotherProjectAttribute"] = value;
            }
        }
        
        /// <summary>
        /// This is the first of eight on/off flags, _type through _quantity. Each one has a
        /// matching *Position setting further down.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _type {
            get {
                return ((bool)(this["_type"]));
            }
            set {
                this["_type"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _sysname {
            get {
                return ((bool)(this["_sysname"]));
            }
            set {
                this["_sysname"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _model {
            get {
                return ((bool)(this["_model"]));
            }
            set {
                this["_model"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _location {
            get {
                return ((bool)(this["_location"]));
            }
            set {
                this["_location"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _ip {
            get {
                return ((bool)(this["_ip"]));
            }
            set {
                this["_ip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _description {
            get {
                return ((bool)(this["_description"]));
            }
            set {
                this["_description"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _power {
            get {
                return ((bool)(this["_power"]));
            }
            set {
                this["_power"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _quantity {
            get {
                return ((bool)(this["_quantity"]));
            }
            set {
                this["_quantity"] = value;
            }
        }
        
        /// <summary>
        /// The defaults 0 through 7 across the eight *Position settings give each field its own
        /// slot: _type 0, _sysname 1, … , _quantity 7. The setters take any int, so keeping the
        /// values distinct and in range is left to the code that writes them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int _typePosition {
            get {
                return ((int)(this["_typePosition"]));
            }
            set {
                this["_typePosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int _sysnamePosition {
            get {
                return ((int)(this["_sysnamePosition"]));
            }
            set {
                this["_sysnamePosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int _modelPosition {
            get {
                return ((int)(this["_modelPosition"]));
            }
            set {
                this["_modelPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int _locationPosition {
            get {
                return ((int)(this["_locationPosition"]));
            }
            set {
                this["_locationPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int _ipPosition {
            get {
                return ((int)(this["_ipPosition"]));
            }
            set {
                this["_ipPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int _descriptionPosition {
            get {
                return ((int)(this["_descriptionPosition"]));
            }
            set {
                this["_descriptionPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public int _powerPosition {
            get {
                return ((int)(this["_powerPosition"]));
            }
            set {
                this["_powerPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public int _quantityPosition {
            get {
                return ((int)(this["_quantityPosition"]));
            }
            set {
                this["_quantityPosition"] = value;
            }
        }
        
        /// <summary>
        /// This is the first of six export flags, _rackExport through _softExport. All default to
        /// false, so nothing is selected until a user turns a flag on and the settings are saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _rackExport {
            get {
                return ((bool)(this["_rackExport"]));
            }
            set {
                this["_rackExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _deviceExport {
            get {
                return ((bool)(this["_deviceExport"]));
            }
            set {
                this["_deviceExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _patchExport {
            get {
                return ((bool)(this["_patchExport"]));
            }
            set {
                this["_patchExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _termExport {
            get {
                return ((bool)(this["_termExport"]));
            }
            set {
                this["_termExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _hardExport {
            get {
                return ((bool)(this["_hardExport"]));
            }
            set {
                this["_hardExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _softExport {
            get {
                return ((bool)(this["_softExport"]));
            }
            set {
                this["_softExport"] = value;
            }
        }
        
        /// <summary>
        /// This flag is separate from the six export-kind flags and also defaults to false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool _exportColumnHeaders {
            get {
                return ((bool)(this["_exportColumnHeaders"]));
            }
            set {
                this["_exportColumnHeaders"] = value;
            }
        }
        
        /// <summary>
        /// The AssignmentFile default is this folder's default with Assignments.xml appended.
        /// Changing this folder does not change AssignmentFile, which holds its own full path.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Users\\Public\\SharedLibrary")]
        public string AssignmentFolder {
            get {
                return ((string)(this["AssignmentFolder"]));
            }
            set {
                this["AssignmentFolder"] = value;
            }
        }
        
        /// <summary>
        /// This holds a full file path, not a name relative to AssignmentFolder. Its default is the
        /// same text as the xmlLocation default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Users\\Public\\SharedLibrary\\Assignments.xml")]
        public string AssignmentFile {
            get {
                return ((string)(this["AssignmentFile"]));
            }
            set {
                this["AssignmentFile"] = value;
            }
        }
        
        /// <summary>
        /// It shares its default path with AssignmentFile but is stored under its own key. After
        /// either one is changed and saved, the two can differ.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Users\\Public\\SharedLibrary\\Assignments.xml")]
        public string xmlLocation {
            get {
                return ((string)(this["xmlLocation"]));
            }
            set {
                this["xmlLocation"] = value;
            }
        }
    }
}
