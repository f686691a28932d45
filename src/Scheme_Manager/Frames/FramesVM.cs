/*
 * Declares a view model with only an empty constructor.
 */
namespace Scheme_Manager.Frames
{
    class FramesVM
    {
        public FramesVM()
        {
        }
    }
}
