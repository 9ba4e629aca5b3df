using System;

namespace WelvaZa.EnviroCom.Common {
    /// <summary>
    /// What the calibration asks of the device: a frame to write with CalWR (CalibrationData), or,
    /// without data, the temperature or speed to drive the device to (ValueSet).
    /// </summary>
    public class CalibrationEngineRequest : EventArgs {
        public CalibrationStages Stage { get; set; }

        /// <summary>
        /// The 17-part calibration frame to write, or null.
        /// </summary>
        public string CalibrationData { get; set; }

        public float ValueSet { get; set; }
    }
}
