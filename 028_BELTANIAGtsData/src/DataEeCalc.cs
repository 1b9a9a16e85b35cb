/*
 * Holds the per-employee results of the contribution, 401(a)(4) rate and ratio tests. It is
 * carried in DataEE.EECalcs and can also be turned into XML and back on its own through Tools.
 */
using System.Xml.Serialization;
using BELTANIA.XMLTools;

namespace BELTANIA.GtsData
{
    public  class DataEeCalc
    {
        public DataEeCalc() { }
        /// <summary>
        /// This is a separate value from DataEE.HCStatus. Nothing in either class keeps the two in
        /// sync.
        /// </summary>
        public bool HCStatus { get; set; }
        public double DBTheoCont { get; set; }
        public double DCPSCont { get; set; }
        public double TotalContwDef { get; set; }
        public double A4NormAggAccRate { get; set; }
        public double A4MVAggAccRate { get; set; }
        public bool A4RateGr2Test { get; set; }
        public DataGts.TestResult A4RatioTest { get; set; }
        public double A4RatioPct { get; set; }
        public DataGts.TestResult A4AvgBenTest { get; set; }
        public double NonElectCont { get; set; }
        public double DBBenAccrual { get; set; }


        /// <summary>
        /// A static wrapper that fixes the generic type, so callers do not have to name it.
        /// </summary>
        public static string SerializeToXML(DataEeCalc dee)
        {
            return Tools.SerializeToXML<DataEeCalc>(dee);

        }
        public static DataEeCalc DeSerializeFromXML(string s)
        {
            return Tools.DeSerializeFromXML<DataEeCalc>(s);
        }
    }

}
