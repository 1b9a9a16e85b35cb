/*
 * Holds plan provisions. Most settings have a DC_-prefixed twin, so the DB and DC plans can be
 * described side by side. Top-heavy options and header text for illustrations follow.
 * XmlSerializer attributes control the XML form, but this class has no SerializeToXML wrapper of
 * its own.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using BELTANIA.XMLTools;

namespace BELTANIA.GtsData
{
    public class DataPlanProv
    {
        /// <summary>
        /// The members have no explicit values, so PROPOSAL is 0 and is what a new instance gets.
        /// </summary>
        public enum IllusTypes { PROPOSAL, VALUATION, PLANREDESIGN };
        public DataPlanProv()
        {
        }
        /// <summary>
        /// Defaults to false when the element is missing from the XML.
        /// </summary>
        public bool IncDCSpecs { get; set; }

        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime EffDt { get; set; }
        
        /// <summary>
        /// If it is never set, it keeps DateTime.MinValue and is written as that date.
        /// </summary>
        [XmlElement(DataType = "date")]//to serialize DateTime as date and not incl times
        public System.DateTime DC_EffDt { get; set; }
        public string DC_PlanType { get; set; }
        /// <summary>
        /// Typed as double, so fractional ages and service periods are accepted.
        /// </summary>
        public double PlanPartEligMinAge { get; set; }
        public double DC_PlanPartEligMinAge { get; set; }
        public double PlanPartEligMinMosSvc { get; set; }
        public double DC_PlanPartEligMinMosSvc { get; set; }
        /// <summary>
        /// Stored as free text and not parsed or checked here.
        /// </summary>
        public string PlanPartEligEntryDate { get; set; }
        public string DC_PlanPartEligEntryDate { get; set; }
        public string DC_ERAllocMethod { get; set; }
        public double NRAge { get; set; }
        public double DC_NRAge { get; set; }
        public double NRMinYrsSvc { get; set; }
        public double DC_NRMinYrsSvc { get; set; }
        public double NRMinYrsPart { get; set; }
        public double DC_NRMinYrsPart { get; set; }
        public string NRDateTiming { get; set; }
        public string DC_NRDateTiming { get; set; }
        /// <summary>
        /// Stored as text. No schedule structure is imposed by this class.
        /// </summary>
        public string VestingSched { get; set; }
        public string DC_VestingSched { get; set; }
        public bool PreRetDeathBen { get; set; }
        public bool AccdBen { get; set; }
        public bool PreExistingPlan { get; set; }
        public bool PreExistingPlanTopheavy { get; set; }
        public bool IRC416THBenSatByAnotherPlan { get; set; }
        public bool IRC416PerformCalc { get; set; }
        /// <summary>
        /// A percentage of pay stored as a plain double. The scale it uses, fraction or whole
        /// percent, is not set here.
        /// </summary>
        public double IRC416DCMinAcctAddnPctPay { get; set; }
        public double IRC416DBMinRetBenPctPay { get; set; }
        public double IRC416TotalAmtDC { get; set; }
        public bool IRC416UseMatching401mSatTopHeavy { get; set; }
        public double IRC416TotalAmtKey { get; set; }
        public double NonElectCont { get; set; }
        /// <summary>
        /// XML holds the member name, and an unknown name makes deserialization fail.
        /// </summary>
        public IllusTypes IllusType { get; set; }

        #region Illustration text fields
        /// <summary>
        /// Text fields like this are reference types. When one is null, XmlSerializer leaves its
        /// element out rather than writing an empty one.
        /// </summary>
        public string PrepForPlanName { get; set; }

        /// <summary>
        /// The sponsor name is split across four separate lines, and any of them may be left empty.
        /// </summary>
        public string PrepForSponsorNameLine1 { get; set; }
        public string PrepForSponsorNameLine2 { get; set; }
        public string PrepForSponsorNameLine3 { get; set; }
        public string PrepForSponsorNameLine4 { get; set; }

        public string PrepForDCPlanName { get; set; }

        public string PrepByName { get; set; }
        public string PrepByStreet { get; set; }
        public string PrepByCityStateZip { get; set; }
        public string PrepByTelNo { get; set; }
        public string PrepByEmail { get; set; }

        /// <summary>
        /// These display flags default to false, so each item stays hidden unless it is switched
        /// on.
        /// </summary>
        public bool DisplayDOV { get; set; }
        public bool DisplayEffDt { get; set; }
        public bool DisplayPrepDt { get; set; }
        #endregion
 
    }
}
