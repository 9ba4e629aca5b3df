using System;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// The value an adjust button of the Settings control sent; only the one that was adjusted is
    /// filled.
    /// </summary>
    public class AdjValueEventArgs : EventArgs
    {
        public decimal Temp { get; set; }

        public int Speed { get; set; }

        public int Time { get; set; }
    }
}
