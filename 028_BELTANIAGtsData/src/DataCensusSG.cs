/*
 * Holds one census subgroup row with its DB benefit, DC contribution and totals. It can be built
 * all at once through the full constructor, or left empty and filled by the serializer. The static
 * pair turns it into XML and back through the generic Tools helpers.
 */
using System.Xml.Serialization;
using BELTANIA.XMLTools;

namespace BELTANIA.GtsData
{
    public class DataCensusSG
    {
        /// <summary>
        /// Neither member has an explicit value, so CB is 0 and DB is 1. CB is also the default for
        /// a new instance.
        /// </summary>
        public enum DBRetBenFormTypes { CB, DB }; 
        public DataCensusSG()
        {
        }

	/// <summary>
	/// Each argument is copied to the property of the same name with no checks. GreaterDBDC and
	/// Total are stored as passed in, not computed from DBRetBen and DCERC.
	/// </summary>
	public DataCensusSG(int __SubGrpNo, double __DBRetBen,
		double __DCERC, DBRetBenFormTypes __DBRetBenType, string __SubGrpDesc, double __GreaterDBDC,          
		string __DBRetBenFormDesc, double __Total
		)
		{
		SubGrpNo = __SubGrpNo;
		DBRetBen = __DBRetBen;
		DCERC = __DCERC;
		DBRetBenType = __DBRetBenType;
		SubGrpDesc = __SubGrpDesc;
		GreaterDBDC = __GreaterDBDC;
		DBRetBenFormDesc = __DBRetBenFormDesc;
		Total = __Total;
		}

	public int SubGrpNo { get; set; }
	public double DBRetBen { get; set; }
	public double DCERC { get; set; }
	public DBRetBenFormTypes DBRetBenType { get; set; }
	public string SubGrpDesc { get; set; }
	public double GreaterDBDC { get; set; }
	public string DBRetBenFormDesc { get; set; }
    public double Total { get; set; }
    /// <summary>
    /// Delegates to Tools.SerializeToXML with the type fixed to DataCensusSG.
    /// </summary>
    public static string SerializeToXML(DataCensusSG dee)
        {
            return Tools.SerializeToXML<DataCensusSG>(dee);
        }

        public static DataCensusSG DeSerializeFromXML(string s)
        {
            return Tools.DeSerializeFromXML<DataCensusSG>(s);
        }
    }
}
