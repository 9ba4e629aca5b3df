using System;

namespace WelvaZa.EnviroCom
{
    /// <summary>
    /// One analytics sample: when it was measured, the minutes since the analytics start, and the
    /// temperature in °C.
    /// </summary>
    public class AnalyticsDataItem
    {
        public DateTime MeasureTime { get; set; }

        public float Time { get; set; }

        public decimal Value { get; set; }
    }
}
