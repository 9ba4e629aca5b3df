using System;
using System.IO;
using WelvaZa.EnviroCom.Reports;

namespace WelvaZa.EnviroCom.Common {
    /// <summary>
    /// Runs a calibration: keeps the record being made and the device's coefficients, moves through
    /// the stages, and asks the device (through OnCalibrationEngineRequest, which ViewModel acts on)
    /// to be driven to a set point or to take new coefficients.
    /// </summary>
    public class CalibrationManager {
        private static readonly CalibrationManager _instance = new CalibrationManager();

        public static CalibrationManager Instance {
            get { return _instance; }
        }

        public event EventHandler OnBeginCalibration;
        public event EventHandler OnEndCalibration;
        public event EventHandler OnCalibrationStage;
        public event EventHandler<CalibrationEngineRequest> OnCalibrationEngineRequest;

        public CalibrationStages Stage { get; private set; }

        /// <summary>
        /// The record being made; null until the first calibration begins.
        /// </summary>
        public CalibrationModel CalibrationModel { get; private set; }

        /// <summary>
        /// The coefficients as the device sent them; null until CalRD is answered.
        /// </summary>
        public CalibrationFrame InitialCalibrationData { get; private set; }

        /// <summary>
        /// The working copy of InitialCalibrationData that the calibration pages change.
        /// </summary>
        public CalibrationFrame CalibrationData { get; private set; }

        private CalibrationManager() {
        }

        /// <summary>
        /// Starts a new record with no coefficients; ViewModel then starts the engine and asks for
        /// them with CalRD.
        /// </summary>
        public void BeginCalibration() {
            CalibrationModel = new CalibrationModel();
            InitialCalibrationData = null;
            CalibrationData = null;
            Stage = CalibrationStages.None;
            Raise(OnBeginCalibration);
            Raise(OnCalibrationStage);
        }

        /// <summary>
        /// Takes the device's 17-part answer to CalRD. The first frame ever read is kept as the
        /// factory calibration.
        /// </summary>
        public void SetCalibration(string frame) {
            InitialCalibrationData = new CalibrationFrame(frame);
            CalibrationData = InitialCalibrationData.Clone();
            if (!File.Exists(ConfigurationManager.CalibrationFilePath)) {
                File.WriteAllText(ConfigurationManager.CalibrationFilePath, InitialCalibrationData.ToString());
            }
        }

        /// <summary>
        /// Asks for CalibrationData to be written to the device.
        /// </summary>
        public void SetCalibration() {
            Request(Stage, CalibrationData, 0);
        }

        public void SetDeviceTemperature(float temperature) {
            Request(CalibrationStages.Temperature, null, temperature);
        }

        public void SetDeviceRotationSpeed(float speed) {
            Request(CalibrationStages.Rotation, null, speed);
        }

        /// <summary>
        /// Fits the device readings (taken with At 1 and Bt 0) to the reference readings and writes
        /// At and Bt: one point only shifts, two points give the line through both points.
        /// </summary>
        public void SaveTemperatureCalibration() {
            TemperatureCalibrationModel t = CalibrationModel.Temperature;
            float at = 1.0f;
            float bt = t.ReferenceMeasurement_1 - t.DeviceMeasurement_1;
            if (t.Mode == TemperatureCalibrationMode.TwoPoint) {
                at = (t.ReferenceMeasurement_2 - t.ReferenceMeasurement_1) / (t.DeviceMeasurement_2 - t.DeviceMeasurement_1);
                bt = t.ReferenceMeasurement_1 - at * t.DeviceMeasurement_1;
            }
            CalibrationData.At = at;
            CalibrationData.Bt = bt;
            SetCalibration();
        }

        /// <summary>
        /// New rotation gain (in thousandths): b1 and b2 are the offsets that made the speed right at
        /// the set speeds s1 and s2, so the offset needed grows by (b2 - b1) / (s2 - s1) per unit of
        /// speed.
        /// </summary>
        public UInt16 CalcAhs(UInt16 gain, Int16 offset, float s1, float s2, float b1, float b2) {
            double k = (b2 - b1) / (s2 - s1);
            return Convert.ToUInt16(gain + 1000 * k);
        }

        /// <summary>
        /// New rotation offset that goes with CalcAhs' gain.
        /// </summary>
        public Int16 CalcBhs(UInt16 gain, Int16 offset, float s1, float s2, float b1, float b2) {
            double k = (b2 - b1) / (s2 - s1);
            return Convert.ToInt16(offset + b1 - k * s1);
        }

        /// <summary>
        /// Moves None to Temperature to Rotation to Complete, passing over the stages whose mode is
        /// Skip. At Complete the coefficients are written, the record is added to the history and
        /// the report is e-mailed, and the calibration ends.
        /// </summary>
        public void NextStage() {
            if (Stage == CalibrationStages.None && CalibrationModel.Temperature.Mode != TemperatureCalibrationMode.Skip) {
                Stage = CalibrationStages.Temperature;
            } else if (Stage != CalibrationStages.Rotation && CalibrationModel.Rotation.Mode != RotationCalibrationMode.Skip) {
                Stage = CalibrationStages.Rotation;
            } else {
                Stage = CalibrationStages.Complete;
            }
            Raise(OnCalibrationStage);
            if (Stage != CalibrationStages.Complete) {
                return;
            }

            Request(CalibrationStages.Complete, CalibrationData, 0);
            AppendHistory(CalibrationModel);
            try {
                EmailManager.SendCalibrationEmail(ReportBuilder.BuildCalibrationReport(CalibrationModel));
            } catch (Exception ex) {
                Logger.Log(Logger.LogLevel.Error, "Calibration report error, " + ex.Message, ex);
            }
            Stage = CalibrationStages.None;
            Raise(OnEndCalibration);
        }

        /// <summary>
        /// Writes the coefficients read at the start back to the device; no history line.
        /// </summary>
        public void CancelCalibration() {
            Request(CalibrationStages.Complete, InitialCalibrationData, 0);
            Stage = CalibrationStages.None;
            Raise(OnCalibrationStage);
            Raise(OnEndCalibration);
        }

        /// <summary>
        /// Writes the factory frame kept in CalibrationFilePath and adds a factory line to the
        /// history. Nothing is done while no frame has ever been read.
        /// </summary>
        public void RestoreFactoryCalibration() {
            if (!File.Exists(ConfigurationManager.CalibrationFilePath)) {
                return;
            }
            Request(CalibrationStages.Complete, new CalibrationFrame(File.ReadAllText(ConfigurationManager.CalibrationFilePath)), 0);
            AppendHistory(new CalibrationModel() { IsFactory = true, Temperature = null, Rotation = null });
        }

        private void AppendHistory(CalibrationModel model) {
            File.AppendAllText(ConfigurationManager.CalibrationHistoryFilePath, model.ToString() + Environment.NewLine);
        }

        private void Request(CalibrationStages stage, CalibrationFrame frame, float valueSet) {
            EventHandler<CalibrationEngineRequest> handler = OnCalibrationEngineRequest;
            if (handler != null) {
                handler(this, new CalibrationEngineRequest() { Stage = stage, CalibrationData = frame != null ? frame.ToString() : null, ValueSet = valueSet });
            }
        }

        private void Raise(EventHandler handler) {
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
