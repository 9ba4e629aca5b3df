using System;
using System.Globalization;

namespace WelvaZa.EnviroCom.Common {
    /// <summary>
    /// The device's calibration coefficients: CalRD's answer and CalWR's data, 17 space-separated
    /// parts "At Bt Als Bls Ahs Bhs Speed" followed by ten more device values. The parts are kept
    /// as text, so what is not changed is written back exactly as it was read.
    /// </summary>
    public class CalibrationFrame {
        private readonly string[] _parts;

        public CalibrationFrame(string frame) {
            _parts = frame.Split(' ');
        }

        /// <summary>
        /// Temperature gain.
        /// </summary>
        public float At {
            get { return float.Parse(_parts[0], CultureInfo.InvariantCulture); }
            set { _parts[0] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Temperature offset.
        /// </summary>
        public float Bt {
            get { return float.Parse(_parts[1], CultureInfo.InvariantCulture); }
            set { _parts[1] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Low-range rotation gain, in thousandths.
        /// </summary>
        public UInt16 Als {
            get { return UInt16.Parse(_parts[2], CultureInfo.InvariantCulture); }
            set { _parts[2] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Low-range rotation offset.
        /// </summary>
        public Int16 Bls {
            get { return Int16.Parse(_parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture); }
            set { _parts[3] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// High-range rotation gain, in thousandths.
        /// </summary>
        public UInt16 Ahs {
            get { return UInt16.Parse(_parts[4], CultureInfo.InvariantCulture); }
            set { _parts[4] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// High-range rotation offset.
        /// </summary>
        public Int16 Bhs {
            get { return Int16.Parse(_parts[5], NumberStyles.Integer, CultureInfo.InvariantCulture); }
            set { _parts[5] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public int Speed {
            get { return int.Parse(_parts[6], NumberStyles.Integer, CultureInfo.InvariantCulture); }
            set { _parts[6] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// A separate copy, so that changing it leaves this frame as it is.
        /// </summary>
        public CalibrationFrame Clone() {
            return new CalibrationFrame(ToString());
        }

        public override string ToString() {
            return String.Join(" ", _parts);
        }
    }
}
