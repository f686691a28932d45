namespace Scheme_Manager.Interfaces
{
    /// <summary>
    /// A grid row whose columns can be read by their property names.
    /// </summary>
    public interface IDatagridItem
    {
        object this[string propertyName] { get; }
    }
}
