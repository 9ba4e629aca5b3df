/*
 * Holds one calibration record: a factory flag, the operator's name, and the temperature and
 * rotation point readings, which ToString writes out as JSON. The [JsonIgnore] properties turn the
 * record into display text without adding fields to that JSON. A blank operator shows as "N/A",
 * and a missing section or a mode outside the listed cases shows as "Skipped". The constructor
 * creates both sections, so a new record reads "Two point" for temperature and "Three point" for
 * rotation until it is changed.
 */
using Newtonsoft.Json;
using System;

namespace WelvaZa.EnviroCom.Common {
    [Serializable]
    public class CalibrationModel {
        public bool IsFactory { get; set; }
        public string OperatorName { get; set; }
        public TemperatureCalibrationModel Temperature { get; set; }
        public RotationCalibrationModel Rotation { get; set; }

        /// <summary>
        /// Recomputed from OperatorName on every read rather than stored, so whitespace-only names
        /// also show "N/A".
        /// </summary>
        [JsonIgnore]
        public string OperatorNameF { get { return !string.IsNullOrWhiteSpace(OperatorName) ? OperatorName : "N/A"; } }
        /// <summary>
        /// A null Temperature (for example, read from JSON holding null) and any enum value other
        /// than the two handled ones both fall through to "Skipped".
        /// </summary>
        [JsonIgnore]
        public string TemperatureMode {
            get {
                if (Temperature != null) {
                    switch (Temperature.Mode) {
                        case TemperatureCalibrationMode.OnePoint:
                            return "One point";
                        case TemperatureCalibrationMode.TwoPoint:
                            return "Two point";
                    }
                }
                return "Skipped";
            }
        }
        /// <summary>
        /// Handles three named rotation modes; a null Rotation or any other mode value gives
        /// "Skipped".
        /// </summary>
        [JsonIgnore]
        public string RotationMode {
            get {
                if (Rotation != null) {
                    switch (Rotation.Mode) {
                        case RotationCalibrationMode.OnePoint:
                            return "One point";
                        case RotationCalibrationMode.TwoPoint:
                            return "Two point";
                        case RotationCalibrationMode.ThreePoint:
                            return "Three point";
                    }
                }
                return "Skipped";
            }
        }

        /// <summary>
        /// Both sections start non-null so callers can set readings directly; a JSON null for
        /// either key still replaces them with null.
        /// </summary>
        public CalibrationModel() {
            Temperature = new TemperatureCalibrationModel();
            Rotation = new RotationCalibrationModel();
        }

        /// <summary>
        /// The output holds the stored properties, including both sections and their modes, but
        /// none of the display strings.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Each numbered point keeps the set value, the device's reading and the reference reading
    /// together.
    /// </summary>
    public class TemperatureCalibrationModel {

        public TemperatureCalibrationMode Mode { get; set; }

        public float UserSet_1 { get; set; }

        public float DeviceMeasurement_1 { get; set; }

        public float ReferenceMeasurement_1 { get; set; }

        public float UserSet_2 { get; set; }

        public float DeviceMeasurement_2 { get; set; }

        public float ReferenceMeasurement_2 { get; set; }

        /// <summary>
        /// The default mode makes a fresh section report "Two point".
        /// </summary>
        public TemperatureCalibrationModel() {
            Mode = TemperatureCalibrationMode.TwoPoint;
        }
    }

    /// <summary>
    /// Four numbered set/reference pairs, with no device-reading fields, unlike the temperature
    /// section.
    /// </summary>
    public class RotationCalibrationModel {

        public RotationCalibrationMode Mode { get; set; }

        public float UserSet_1 { get; set; }

        public float ReferenceMeasurement_1 { get; set; }

        public float UserSet_2 { get; set; }

        public float ReferenceMeasurement_2 { get; set; }

        public float UserSet_3 { get; set; }

        public float ReferenceMeasurement_3 { get; set; }

        public float UserSet_4 { get; set; }

        public float ReferenceMeasurement_4 { get; set; }

        /// <summary>
        /// The default mode makes a fresh section report "Three point".
        /// </summary>
        public RotationCalibrationModel() {
            Mode = RotationCalibrationMode.ThreePoint;
        }
    }
}
