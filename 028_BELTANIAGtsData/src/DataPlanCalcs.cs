/*
 * Holds plan-level test results. Counts of employees are ints, ratios and percentages are doubles,
 * and pass flags are bools. Whole-test outcomes use the DataGts result types. Like the
 * per-employee classes, it is turned into XML and back through the Tools wrappers.
 */
using System.Xml.Serialization;
using BELTANIA.XMLTools;

namespace BELTANIA.GtsData
{
    public  class DataPlanCalcs
    {
        public DataPlanCalcs() { }

        /// <summary>
        /// A count of employees, so it is kept as an int.
        /// </summary>
        public int A26NoEEsinTest { get; set; }
        public int A26NoEEsBenDB { get; set; }
        public DataGts.TestResult FourTenB { get; set; }
        /// <summary>
        /// The eligible and participating counts are kept separately for each group, so ratios can
        /// be formed from them.
        /// </summary>
        public int NoEligHCE { get; set; }
        public int NoPartHCE { get; set; }
        public int NoEligNHCE { get; set; }
        public int NoPartNHCE { get; set; }
        public bool Ratio70Pct { get; set; }
        public double AvgBenRatioHCE { get; set; }
        public double AvgBenRatioNHCE { get; set; }
        public double AvgBenRatio { get; set; }
        public bool AVGBenRatio70Pct { get; set; }
        public double SHPct { get; set; }
        public double USHPct { get; set; }
        public bool THMin { get; set; }
        public double BenKey { get; set; }
        public double BenAll { get; set; }
        public bool THMinP { get; set; }
        /// <summary>
        /// Has the same result type as CombGateWay. The two are filled independently.
        /// </summary>
        public DataGts.TestResultGateway GateWay { get; set; }
        public bool PrimeDB { get; set; }
        public double MinGateWayReq { get; set; }
        public double DCGateWay { get; set; }
        public DataGts.TestResultGateway CombGateWay { get; set; }

        /// <summary>
        /// A static wrapper that fixes the generic type for Tools.SerializeToXML.
        /// </summary>
        public static string SerializeToXML(DataPlanCalcs dee)
        {
            return Tools.SerializeToXML<DataPlanCalcs>(dee);

        }
        public static DataPlanCalcs DeSerializeFromXML(string s)
        {
            return Tools.DeSerializeFromXML<DataPlanCalcs>(s);
        }
    }

}
