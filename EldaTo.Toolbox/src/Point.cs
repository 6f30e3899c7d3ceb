namespace EldaTo.Toolbox
{
    /// <summary>
    /// A cell of the login pattern matrix.
    /// </summary>
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
