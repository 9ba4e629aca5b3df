using System;

namespace WelvaZa.EnviroCom.Reports.ReportsModel
{
    /// <summary>
    /// What every report shows. Values are held as text, as they go into the HTML.
    /// </summary>
    public class BaseReportModel
    {
        public string Date { get; set; }
        public string OperatorName { get; set; }
    }
}
