// Stand-in for the host's Teigha.GraphicsInterface and Teigha.GraphicsSystem namespaces: what a jig's WorldDraw uses; drawing shows nothing.
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.GraphicsInterface
{
    // The host's base of everything that draws itself; DBObject derives from it.
    public abstract class Drawable { }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        readonly Stack<Matrix3d> transforms = new Stack<Matrix3d>();

        public Matrix3d ModelTransform => transforms.Count == 0 ? Matrix3d.Identity : transforms.Peek();

        public bool PushModelTransform(Matrix3d matrix)
        {
            transforms.Push(ModelTransform * matrix);
            return true;
        }

        public bool PopModelTransform()
        {
            transforms.Pop();
            return true;
        }

        // Nothing is shown: the stand-in has no screen.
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
