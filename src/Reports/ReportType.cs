/*
 * Enumerates report kinds; calibration is the only one.
 */
#region using directives


#endregion

namespace WelvaZa.EnviroCom.Reports
{
    public enum ReportType
    {
        Calibration,
    }
}
