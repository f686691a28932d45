// Stand-in for Bricscad.Internal (host utilities: Utils.EntLast), and Bricscad.Runtime and Bricscad.PlottingServices
// (which src names in usings only).
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace Bricscad.Internal
{
    public static class Utils
    {
        // The last entity of the active drawing's current space; ObjectId.Null when there is none.
        public static ObjectId EntLast() => Application.DocumentManager.MdiActiveDocument.Editor.LastEntity();
    }
}

// Namespaces that src names in a using and from which it uses nothing.
namespace Bricscad.Runtime { class _Placeholder { } }
namespace Bricscad.PlottingServices { class _Placeholder { } }
