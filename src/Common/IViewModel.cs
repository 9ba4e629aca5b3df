/*
 * Declares a view-model contract with settable terminal text, plus enums for calibration stages
 * and point counts for rotation and temperature calibration.
 */
#region

using System;

#endregion

namespace WelvaZa.EnviroCom.Common
{
    public interface IViewModel
    {
        String TerminalData { get; set; }
    }

    public enum CalibrationStages
    {
        None,
        Temperature,
        Rotation,
        Complete,
    }

    public enum RotationCalibrationMode
    {
        /// <summary>
        /// Skip is member 0, so an unset mode defaults to skipping.
        /// </summary>
        Skip,
        OnePoint,
        TwoPoint,
        ThreePoint
    }

    public enum TemperatureCalibrationMode
    {
        Skip,
        OnePoint,
        TwoPoint
    }
}
