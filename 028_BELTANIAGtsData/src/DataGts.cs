using System.Linq;
using System.Collections.ObjectModel;
using BELTANIA.XMLTools;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System;
using BELTANIA.DataErrorInfoTools.BELTANIA.DataErrorInfoTools;

namespace BELTANIA.GtsData
{
    /// <summary>
    /// Main wrapper class for the GTS data set
    /// </summary>
    public class DataGts : INotifyPropertyChanged
    {
        /// <summary>
        /// Required public initializer
        /// </summary>
        public DataGts()
        {
        }

        /// <summary>
        /// Primary initializer
        /// </summary>
        /// <param name="__BELTANIA_SystemId"></param>
        /// <param name="__BELTANIA_SystemDesc"></param>
        /// <param name="__Gts_DataFileVersion"></param>
        public DataGts(int __BELTANIA_SystemId, string __BELTANIA_SystemDesc, string __Gts_DataFileVersion)
        {
            // This constructor creates empty sub-objects and collections. The parameterless
            // constructor leaves them null and exists for XML serialization.
            BELTANIA_SystemId = __BELTANIA_SystemId;
            BELTANIA_SystemDesc = __BELTANIA_SystemDesc;
            Gts_DataFileVersion = __Gts_DataFileVersion;
            DataAssumptions = new DataAssumptions();
            DataPlanCalcs = new DataPlanCalcs();
            DataPlanProv = new DataPlanProv();
            DataEEColl = new Collection<DataEE>();
            DataCensusSGColl = new Collection<DataCensusSG>();
        }

        /// <summary>
        /// BELTANIA system id
        /// </summary>
        [XmlAttribute("BELTANIA_SystemId")]
        public int BELTANIA_SystemId { get; set; }

        /// <summary>
        /// BELTANIA system description
        /// </summary>
        [XmlAttribute("BELTANIA_SystemDesc")]
        public string BELTANIA_SystemDesc { get; set; }

        /// <summary>
        /// GTS data file version
        /// </summary>
        [XmlAttribute("Gts_DataFileVersion")]
        public string Gts_DataFileVersion { get; set; }

        /// <summary>
        /// Plan data wrapper
        /// </summary>
        public DataPlanProv DataPlanProv { get; set; }

        /// <summary>
        /// Assumptions data
        /// </summary>
        public DataAssumptions DataAssumptions { get; set; }

        /// <summary>
        /// Calculation data
        /// </summary>
        public DataPlanCalcs DataPlanCalcs { get; set; }

        /// <summary>
        /// Collection of census data elements
        /// </summary>
        public Collection<DataEE> DataEEColl { get; set; }

        /// <summary>
        /// Collection of census SG data elements
        /// Used to calc the breakeven size
        /// </summary>
        public Collection<DataCensusSG> DataCensusSGColl { get; set; }


        /// <summary>
        /// Implementation of INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Implementation of INotifyPropertyChanged interface
        /// </summary>
        /// <param name="name">Name of class property</param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Expected version of data file - modified as new data accumulates
        public static string ExpectedGtsDatafileVersion = "90230701";

        public enum TestResult
        {
            PASS,
            FAIL,
            NA
        }   // End - enum TestResult

        public enum TestResultGateway
        {
            PASS,
            FAIL,
            NA,
            PASS_PRIMARILY_DB_IN_NATURE
        }   // End - enum TestResultGateway

        //
        // Static methods
        //

        #region SerializeToXML()
        /// <summary>
        /// Provide basic XML serialization of DataGts class
        /// </summary>
        /// <param name="dataGts">DataGts instance</param>
        /// <returns>String wrapped XML</returns>
        public static string SerializeToXML(DataGts dataGts)
        {
            // Only DataGts is serialized here. The data file version is written as whatever the
            // instance currently holds.
            return Tools.SerializeToXML(dataGts);
        }
        #endregion

        #region DeSerializeFromXML()
        /// <summary>
        /// Provide basic XML deserialization of DataGts class
        /// </summary>
        /// <param name="xml">XML containing serialized form of GTS data</param>
        /// <param name="dataGts">Receives the GTS data set</param>
        /// <returns>Contains info about success or failure of the deserialization</returns>
        public static DataErrorInfo DeSerializeFromXML(string xml, ref DataGts dataGts)
        {
            // The result starts as SUCCESS and is replaced by the upgrade result, or has a message
            // appended for refused formats.
            DataErrorInfo deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");

            // 'Safe' check on XML version for the GTS Data Set
            try
            {
                XDocument xDoc = XDocument.Parse(xml);
                // The document is parsed once first so the root element name can pick the path.
                // Full deserialization and version upgrade run only for a DataGts root.
                if (xDoc.Elements("DataGts").Any())
                {
                    // Deserialize from XML to object model ...
                    dataGts = Tools.DeSerializeFromXML<DataGts>(xml);

                    // Check data file version and update if needed
                    deInfo = DatafileVersionUpdate(ref dataGts);
                }
                // Unacceptable older XmLNode
                else if (xDoc.Elements("BLAZESSI_GTS").Any())
                {
                    // Only a message is added here. dataGts is left as the caller passed it.
                    deInfo.SuffixErrMsg("DeSerializeFromXML: GTS datafiles prior to version #90130910 are no longer supported.");
                }
                // Not recognized
                else
                {
                    // A root that is neither DataGts nor BLAZESSI_GTS is refused. dataGts is left
                    // unchanged.
                    deInfo.SuffixErrMsg("DeSerializeFromXML: Source data is not recognized as a Contoso GTS format data set.");
                }
            }
            catch (Exception xmlEx)
            {
                // This catches malformed or null XML from XDocument.Parse and exceptions from
                // deserialization. It replaces the earlier result with FAILURE.
                deInfo = new DataErrorInfo(DataErrorInfo.FAILURE, "DeSerializeFromXML failed:\n" + "Could not obtain GTS data set from XML information" + "\n" + xmlEx.Message);
            }
            return deInfo;
        }
        #endregion

        #region DataFileVersionUpdate()
        /// <summary>
        /// Performs updates to the GTS data object obtained from an older data set.
        /// </summary>
        /// <param name="myDataGts">Object wrapping an older GTS data set after deserializing XML</param>
        /// <returns>Contains info about success or failure of an attempt to update the GTS data set</returns>
        private static DataErrorInfo DatafileVersionUpdate(ref DataGts myDataGts)
        {
            DataErrorInfo deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
            string curUpdateDesc = string.Empty;
            // The source version is captured before any step rewrites Gts_DataFileVersion, so
            // every step description reports the version the file came with.
            string currVersion = myDataGts.Gts_DataFileVersion;

            try
            {
                // Update to version 90161221
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90161221"))
                {
                    // The step description is set before the step's work, so a failure message
                    // names the step that was running.
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90161221";
                    // EFFDT, PlanName
                    // Default values used for 401(K) contributions and plan description
                    myDataGts.DataPlanProv.DC_EffDt = myDataGts.DataPlanProv.EffDt;
                    // These are fixed default texts for data sets that predate the DC plan fields.
                    // The age and service values are copied from the existing plan provisions.
                    myDataGts.DataPlanProv.DC_PlanType = "Non 401(K) DC plan";
                    myDataGts.DataPlanProv.DC_PlanPartEligMinAge = myDataGts.DataPlanProv.PlanPartEligMinAge;
                    myDataGts.DataPlanProv.DC_PlanPartEligMinMosSvc = myDataGts.DataPlanProv.PlanPartEligMinMosSvc;
                    myDataGts.DataPlanProv.DC_PlanPartEligEntryDate = "1st Day of Plan Year Nearest";
                    myDataGts.DataPlanProv.DC_ERAllocMethod = "Rate Group allocation";
                    myDataGts.DataPlanProv.DC_NRAge = myDataGts.DataPlanProv.NRAge;
                    myDataGts.DataPlanProv.DC_NRMinYrsSvc = myDataGts.DataPlanProv.NRMinYrsSvc;
                    myDataGts.DataPlanProv.DC_NRMinYrsPart = myDataGts.DataPlanProv.NRMinYrsPart;
                    // Changed from null... Saving as null leaves instance values in place - may be misleading.
                    myDataGts.DataPlanProv.PrepForDCPlanName = "SAMPLE 401K PLAN";

                    // Each step stamps the version it upgrades to, so every later check still runs.
                    myDataGts.Gts_DataFileVersion = "90161221";
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90161221 version update

                // Update to version 90200928
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90200928"))
                {
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90200928";

                    myDataGts.Gts_DataFileVersion = "90200928";
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90200928 version update

                // Update to version 90201217
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90201217"))
                {
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90201217";

                    myDataGts.DataAssumptions.IRC401a26Exempt = myDataGts.DataAssumptions.IRC401a26Exempt;
                    myDataGts.Gts_DataFileVersion = "90201217";
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90201217 version update

                // Various Assumptions options related to EIA screening and 401(a)4) relative value testing excluding transferred to gateway 
                // testing
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90210112"))
                {
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90210112";

                    myDataGts.DataAssumptions.IRC401aGatewayExempt = myDataGts.DataAssumptions.IRC401aGatewayExempt;
                    myDataGts.Gts_DataFileVersion = "90210112";
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90210112 version update

                // Update to version 90220606
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90220606"))
                {
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90220606";

                    myDataGts.DataPlanProv.IRC416PerformCalc = myDataGts.DataPlanProv.IRC416PerformCalc;
                    myDataGts.DataPlanProv.IRC416TotalAmtDC = myDataGts.DataPlanProv.IRC416TotalAmtDC;
                    myDataGts.DataPlanProv.IRC416TotalAmtKey = myDataGts.DataPlanProv.IRC416TotalAmtKey;
                    myDataGts.Gts_DataFileVersion = "90220606";
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90220606 version update

                // Update to version 90230701
                if (Convert.ToInt32(myDataGts.Gts_DataFileVersion) < Convert.ToInt32("90230701"))
                {
                    curUpdateDesc = "Updating GTS data set from source version " + currVersion + " to version 90230701";

                    // Updates ExclEEFromGatewayOpt
                    for (int idxEE = 0; idxEE < myDataGts.DataEEColl.Count; idxEE++)
                    {
                        // This copies each employee's older ExclEEFromGateway value into the
                        // integer ExclEEFromGatewayOpt field. An empty employee collection leaves
                        // nothing to convert.
                        myDataGts.DataEEColl[idxEE].ExclEEFromGatewayOpt = Convert.ToInt32(myDataGts.DataEEColl[idxEE].ExclEEFromGateway);
                    }
                    myDataGts.Gts_DataFileVersion = ExpectedGtsDatafileVersion;
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }   // End - 90230701 version update
                else
                {
                    // Any version at or above 90230701 is stamped with ExpectedGtsDatafileVersion,
                    // and SUCCESS is reported.
                    myDataGts.Gts_DataFileVersion = ExpectedGtsDatafileVersion;
                    deInfo = new DataErrorInfo(DataErrorInfo.SUCCESS, "");
                }
            }   // End - try block
            catch (Exception ex)
            {
                // Any exception inside a step ends all remaining steps. The object keeps whatever
                // changes were already made, and the result carries FAILURE with the step
                // description and the exception message.
                deInfo = new DataErrorInfo(DataErrorInfo.FAILURE, "DatafileVersionUpdate failed\n" + curUpdateDesc + "\n" + ex.Message);
            }
            return deInfo;
        }   // End - private function DatafileVersionUpdate
        #endregion
    }
}
