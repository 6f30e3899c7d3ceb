namespace EldaTo.Toolbox
{
    /// <summary>
    /// Side of the lane or of the vehicle a device or measure belongs to.
    /// </summary>
    public enum Side { None, Left, Right, Center, Bike, Both }
}
