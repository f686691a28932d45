/*
 * The constructor opens the NewRackProperties dialog for the named rack as a modal window.
 */
namespace Scheme_Manager.Racks
{
    internal class ChangeRackProperties
    {
        public ChangeRackProperties(string rackName)
        {
            NewRackProperties NewRackProperties = new NewRackProperties(rackName);
            NewRackProperties.ShowDialog();
        }
    }
}
