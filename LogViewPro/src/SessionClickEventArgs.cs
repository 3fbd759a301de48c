namespace LogViewPro
{
    /// <summary>
    /// Read-only data for a click on a session item. It does not derive from EventArgs.
    /// </summary>
    public class SessionClickEventArgs
    {
        /// <summary>
        /// Item that is clicked.
        /// </summary>
        private SessionViewItem item;
        /// <summary>
        /// X coordinate in client coords, where click originated.
        /// </summary>
        private int x;
        /// <summary>
        /// Y coordinate in client coords, where click originated.
        /// </summary>
        private int y;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">item that was clicked.</param>
        /// <param name="x">X coordinate in client coords, where click originated.</param>
        /// <param name="y">Y coordinate in client coords, where click originated.</param>
        public SessionClickEventArgs(SessionViewItem item, int x, int y)
        {
            // These values are set only here, so an instance never changes after construction.
            this.item = item;
            // X and Y are relative to the client area, not the screen. Convert them before using
            // them as screen positions.
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Item that is clicked.
        /// </summary>
        public SessionViewItem Item { get { return item; } }
        /// <summary>
        /// X coordinate in client coords, where click originated.
        /// </summary>
        public int X { get { return x; } }
        /// <summary>
        /// Y coordinate in client coords, where click originated.
        /// </summary>
        public int Y { get { return y; } }
    }
}
