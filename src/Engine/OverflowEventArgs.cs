/*
 * Event data for a crossed band edge: which side, the set point, the hysteresis, the current
 * reading and the edge value.
 */
using System;

namespace WelvaZa.EnviroCom.Engine
{
    public class OverflowEventArgs: EventArgs
    {
        public OverflowLevel OverflowType { get; set; }
        public Decimal AdjValue { get; set; }
        public Decimal Hysteresis { get; set; }
        public Decimal Value { get; set; }
        public Decimal OverflowValue { get; set; }
    }
}
