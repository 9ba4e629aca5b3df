using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Reports.ReportsModel;

namespace WelvaZa.EnviroCom.Reports
{
    /// <summary>
    /// Fills a report's HTML template (embedded in the program) with the report model: each
    /// "{Name}" in the template takes the model's property Name. The file is written under
    /// ConfigurationManager.ReportsPath and the HTML is returned for the e-mail.
    /// </summary>
    internal static class ReportBuilder
    {
        public static string BuildCalibrationReport(CalibrationModel calibration)
        {
            CalibrationReportModel model = new CalibrationReportModel()
            {
                Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                OperatorName = calibration.OperatorNameF,
                Type = "temperature " + calibration.TemperatureMode + ", rotation " + calibration.RotationMode,
                LowTemperatureSetPointOne = calibration.Temperature.UserSet_1.ToString("0.0", CultureInfo.InvariantCulture),
            };

            string[] lines = Fill(ReadTemplate(ReportType.Calibration), model);
            if (calibration.Temperature.Mode == TemperatureCalibrationMode.Skip)
            {
                lines.ReplaceWord("temperature " + HtmlHideElementClassNames.Element, "temperature " + HtmlHideElementClassNames.HiddenElement);
            }

            return Write(ReportType.Calibration, lines);
        }

        private static string[] ReadTemplate(ReportType type)
        {
            string name = "WelvaZa.EnviroCom.Reports." + type + "Report.html";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Replace("\r\n", "\n").Split('\n');
            }
        }

        private static string[] Fill(string[] lines, BaseReportModel model)
        {
            foreach (PropertyInfo property in model.GetType().GetProperties())
            {
                lines.ReplaceWord("{" + property.Name + "}", (property.GetValue(model) as string) ?? "");
            }
            return lines;
        }

        private static string Write(ReportType type, string[] lines)
        {
            string html = String.Join(Environment.NewLine, lines);
            string path = Path.Combine(ConfigurationManager.ReportsPath, type + "Report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".html");
            File.WriteAllText(path, html);
            return html;
        }
    }
}
