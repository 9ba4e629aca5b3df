/*
 * Report model adding type and low-temperature set point text to the base fields.
 */
using System;

namespace WelvaZa.EnviroCom.Reports.ReportsModel
{
    public class CalibrationReportModel : BaseReportModel
    {
        public string Type { get; set; }
        public string LowTemperatureSetPointOne { get; set; }
    }
}
