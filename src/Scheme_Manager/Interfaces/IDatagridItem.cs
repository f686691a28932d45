namespace Scheme_Manager.Interfaces
{
    /// <summary>
    /// A data grid row whose columns can be read by property name.
    /// </summary>
    public interface IDatagridItem
    {
        object this[string propertyName] { get; }
    }
}
