/*
 * Holds the valuation assumptions for a test run as a flat set of public properties that
 * XmlSerializer reads and writes. Both date properties are written as date-only values, so the
 * time of day is dropped. The two nested enums fix the allowed values for the 401(a)(4) test basis
 * and service definition.
 */
using System.Xml.Serialization;

namespace BELTANIA.GtsData
{
    public class DataAssumptions
    {
        /// <summary>
        /// The numbers are set explicitly, but XmlSerializer writes the member names. Renaming a
        /// member therefore changes the XML, while renumbering does not.
        /// </summary>
        public enum IRC401a4TestBases	{
										Benefits = 0
										, Contributions = 1
										, ContributionAltMethod = 2
										}
		public enum IRC401a4TestSvcDefns{
										  Participation=0 
									    , Employment = 1
									    }
         /// <summary>
         /// XmlSerializer needs a public parameterless constructor to rebuild the object, so this
         /// constructor must stay.
         /// </summary>
         public DataAssumptions()
        {
        }

        /// <summary>
        /// Any time of day set on DOV is lost after a round trip through XML.
        /// </summary>
        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime DOV { get; set; }
        public double IRC415DBIntPctForLS { get; set; }
        public bool IRC415DBApplyMortPre62 { get; set; }
        public bool IRC415DBApplyMortPost65 { get; set; }
        public int TestAge { get; set; }
        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime EarliestRetDt { get; set; }
        public string ImputedDisparity { get; set; }
        public bool DBPBGCReqApply { get; set; }
        public string DCMortTab { get; set; }
        public double DCRetIntPct { get; set; }
        public double DCPreRetIntPct { get; set; }
        public string DBMortTab { get; set; }
        public double DBRetIntPct { get; set; }
        public double DBPreRetIntPct { get; set; }
        public string IRC401a4PlansToTest { get; set; }
        /// <summary>
        /// The XML value must match one of the IRC401a4TestBases member names exactly, or
        /// deserialization fails.
        /// </summary>
        public IRC401a4TestBases IRC401a4TestBasis { get; set; }
        public string IRC401a4TestPeriod { get; set; }
        public IRC401a4TestSvcDefns IRC401a4TestSvcDefn { get; set; }
        public int IRC401a4MaxPastSvcDOV { get; set; }
        public double IRC401A26MaxComp { get; set; }
        public double IRC415DBMaxBenAmt { get; set; }
        public double IRC415DCMaxAnnAcctAddn { get; set; }
        public double IRC402gMaxCalYrERV { get; set; }
        public double IRC401a26Exempt { get; set; }
        public double IRC401aGatewayExempt { get; set; }

    }
}
