/*
 * Holds three float calibration coefficients and exposes them as decimals through Am, Bm and Cm.
 * Two instances are equal only when A, B and C all match exactly.
 */
using System;
using System.Windows.Forms;
namespace DataNetBase.Sensors
{
    [Serializable]
    public class CalibrationCoefficient
    {
        public float A;
        public float B;
        public float C;

        public decimal Am { get { return Convert.ToDecimal(A); } }
        public decimal Bm { get { return Convert.ToDecimal(B); } }
        public decimal Cm { get { return Convert.ToDecimal(C); } }

        public override bool Equals(object obj)
        {
            CalibrationCoefficient cc = obj as CalibrationCoefficient;
            if (cc == null)
                return false;
            return A == cc.A && B == cc.B && C == cc.C;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
