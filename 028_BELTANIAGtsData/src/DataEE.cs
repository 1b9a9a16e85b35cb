/*
 * Holds one employee's census data and keeps that employee's calculated results in the nested
 * EECalcs object. The whole record, including EECalcs, can be turned into XML and back through the
 * static Tools wrappers. DOP401a4 is the only optional date, and it is left out of the XML when it
 * has no value.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using BELTANIA.XMLTools;

namespace BELTANIA.GtsData
{
    public class DataEE
    {
        /// <summary>
        /// This constructor leaves EECalcs null. Code that builds an employee this way must create
        /// EECalcs before writing results to it.
        /// </summary>
        public DataEE()
        {
        }

        /// <summary>
        /// Only this constructor creates an empty DataEeCalc, so results can be stored right after
        /// construction.
        /// </summary>
        public DataEE(string __EEId)
        {
            EEId = __EEId;
            EECalcs = new DataEeCalc();
        }


        public string EEId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime DOB { get; set; }

        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime DOH { get; set; }
        public double PlanComp { get; set; }
        public bool HCStatus { get; set; }
        public bool KeyStatus { get; set; }
        public double EEDefNoCU { get; set; }
        public double ERM { get; set; }
        public int CensusSubgroup { get; set; }
        public bool ExclEEFrom415 { get; set; }
        public double High3YrAvgComp { get; set; }
        public double DBAcctBalDOV { get; set; }
        public int DB415PriorPartYrs { get; set; }
        public bool ExclEEFrom416 { get; set; }
        public bool ExclEEFrom401a26 { get; set; }
        public bool ExclEEFrom410b { get; set; }
        public bool ExclEEFrom401a4 { get; set; }
        public bool ExclEEFrom410bNARMVAR { get; set; }
        public bool ExclEEFromGateway { get; set; }
        public int ExclEEFromGatewayOpt { get; set; }
        public double DC401a4AcctBal { get; set; }
        /// <summary>
        /// Nullable, unlike DOB and DOH, so a missing participation date is stored as null rather
        /// than as DateTime.MinValue.
        /// </summary>
        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.Nullable<System.DateTime> DOP401a4 { get; set; }
        /// <summary>
        /// XmlSerializer calls this method by naming convention. When it returns false, the
        /// DOP401a4 element is omitted, and on reading, a missing element leaves the property null.
        /// </summary>
        public bool ShouldSerializeDOP401a4()
        {
            return DOP401a4.HasValue;
        }
        public double DBCurrAccdBen401a4 { get; set; }
        public double DBProjRetBen401a4 { get; set; }
        public int TestingAge { get; set; }
        public double TestingComp { get; set; }
        public double CatchUp { get; set; }
        public bool PrefStatus { get; set; }
        public double DBCashBalAcctBal { get; set; }
        /// <summary>
        /// Written as a nested element inside the employee XML. When that element is absent, the
        /// property stays null after deserialization.
        /// </summary>
        public DataEeCalc EECalcs { get; set; }

        public static string SerializeToXML(DataEE dee)
        {
            return Tools.SerializeToXML<DataEE>(dee);

        }
        public static DataEE DeSerializeFromXML(string s)
        {
            return Tools.DeSerializeFromXML<DataEE>(s);
        }

    }
}
