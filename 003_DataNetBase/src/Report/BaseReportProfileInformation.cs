/*
 * Holds the settings for one report profile: who generated it, the email flags, the temperature
 * scale, display options, a manual date range, and the units and contacts the report covers. The
 * constructor seeds the unit list with the given device.
 */
using System;
using System.Collections.Generic;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Units;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;

namespace DataNetBase.Report
{
    public class BaseReportProfileInformation
    {
        public String GeneratedBy;
        public String Comment;
        public Boolean Celsius = true;
        public Boolean EmailGenerated = true;
        public Boolean EmailReviewed = false;
        public Boolean EmailApproved = false;
        public Boolean DisplayAlarmLevelsOnReport = false;
        public Boolean DisplayMKT = false;

        protected ReportTypeEnum ReportType = ReportTypeEnum.Manual;

        public DateTime ManualFromDateTime = DateTime.MinValue;
        public DateTime ManualToDateTime = DateTime.MaxValue;

        public Boolean AllLoggers = true;
        public Boolean ManualOrder = false;
        public List<ReportUnitStruct> AllUnitsList = new List<ReportUnitStruct>();
        public List<BaseContactInformation> ContactList = new List<BaseContactInformation>();

        /// <summary>
        /// DeviceInfo must not be null. Field initializers run before this body, so the first unit
        /// is created while Celsius is still true.
        /// </summary>
        public BaseReportProfileInformation(GenericDevice DeviceInfo)
        {
            AllUnitsList.Add(new ReportUnitStruct(DeviceInfo.SerialNumber, Celsius));
        }
    }
}
