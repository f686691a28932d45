// Stand-in for the host's Teigha.GraphicsInterface and Teigha.GraphicsSystem namespaces: what a jig's WorldDraw uses; it draws nothing.
using Teigha.Geometry;

namespace Teigha.GraphicsInterface
{
    // The host's base of everything that draws itself; DBObject derives from it.
    public abstract class Drawable { }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    // The stand-in has no screen: drawing calls succeed and show nothing.
    public class WorldGeometry
    {
        public bool PushModelTransform(Matrix3d matrix) => true;
        public bool PopModelTransform() => true;
        public bool Draw(Drawable value) => true;
    }

    // Named by a using alias in src/cysaria/GUI/MainManager.xaml.cs; nothing of it is used.
    public class Font { }
}

namespace Teigha.GraphicsSystem
{
    // Named by usings in src; nothing of it is used.
    class _Placeholder { }
}
