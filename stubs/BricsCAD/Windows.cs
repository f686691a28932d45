// Stand-in for Bricscad.Windows (the host's windows): the drawing window of a Document.
namespace Bricscad.Windows
{
    // Not named Window: src uses Bricscad.Windows beside System.Windows.
    public class DocumentWindow
    {
        internal DocumentWindow() { }

        // There is no screen: nothing to focus.
        public void Focus() { }
    }
}
