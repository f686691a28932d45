using Teigha.DatabaseServices;

namespace DrawRack
{
    /// <summary>
    /// One chassis (frame) block in the drawing: its FRAMENAME, FRAMEVIEW and block reference.
    /// </summary>
    public class Frame
    {
        public string FrameName { get; set; }

        public string View { get; set; }

        public ObjectId Obj { get; set; }
    }
}
