namespace ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Classes
{
    /// <summary>
    /// One row of ManufacturerAliases in Parameters.sqlite3: the library's manufacturer name
    /// (Name1), another name for it (Name2), and whether exports use Name2 by default.
    /// </summary>
    public class ManufacturerAlias
    {
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public bool UseAsDefaultExport { get; set; }
    }
}
