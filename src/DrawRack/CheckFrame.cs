namespace DrawRack
{
    /// <summary>
    /// The attributes of one chassis (frame) found in the drawing, as their text.
    /// </summary>
    public class CheckFrame
    {
        public string Check_FrameName { get; set; }

        public string Check_FrameView { get; set; }

        public string Check_FrameSlots { get; set; }

        public string Check_FrameRows { get; set; }

        public string Check_FrameSA { get; set; }

        public string Check_FrameModel { get; set; }
    }
}
