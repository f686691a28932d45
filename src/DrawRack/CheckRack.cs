namespace DrawRack
{
    /// <summary>
    /// The name and view of one rack view found in the drawing (RACKNAME and RACKVIEW).
    /// </summary>
    public class CheckRack
    {
        public string Check_RackName { get; set; }

        public string Check_RackView { get; set; }
    }
}
