using System;
using BELTANIA.DataErrorInfoTools.BELTANIA.DataErrorInfoTools;
using BELTANIA.GtsData;
using Xunit;

public class DataGtsTests
{
    static DataGts Sample(string version)
    {
        var gts = new DataGts(7, "plan", version);
        gts.DataPlanProv.EffDt = new DateTime(2020, 1, 1);
        gts.DataPlanProv.NRAge = 65;
        gts.DataEEColl.Add(new DataEE { EEId = "E1", LastName = "Doe", ExclEEFromGateway = true });
        return gts;
    }

    [Fact]
    public void SavedDataSetLoadsBackWithItsValues()
    {
        string xml = DataGts.SerializeToXML(Sample(DataGts.ExpectedGtsDatafileVersion));
        DataGts back = null;
        DataErrorInfo info = DataGts.DeSerializeFromXML(xml, ref back);
        Assert.Equal(DataErrorInfo.SUCCESS, info.ErrCode);
        Assert.Equal(7, back.BELTANIA_SystemId);
        Assert.Equal(65, back.DataPlanProv.NRAge);
        Assert.Equal("Doe", back.DataEEColl[0].LastName);
    }

    [Fact]
    public void OlderFileRunsTheVersionUpgrade()
    {
        DataGts back = null;
        DataErrorInfo info = DataGts.DeSerializeFromXML(DataGts.SerializeToXML(Sample("90150101")), ref back);
        Assert.Equal(DataErrorInfo.SUCCESS, info.ErrCode);
        Assert.Equal(DataGts.ExpectedGtsDatafileVersion, back.Gts_DataFileVersion);
        Assert.Equal("Non 401(K) DC plan", back.DataPlanProv.DC_PlanType);
        Assert.Equal(new DateTime(2020, 1, 1), back.DataPlanProv.DC_EffDt);
        Assert.Equal(65, back.DataPlanProv.DC_NRAge);
        Assert.Equal(1, back.DataEEColl[0].ExclEEFromGatewayOpt);
    }

    [Fact]
    public void FileBeforeTheLastStepConvertsTheGatewayExclusion()
    {
        DataGts back = null;
        DataGts.DeSerializeFromXML(DataGts.SerializeToXML(Sample("90220607")), ref back);
        Assert.Equal(1, back.DataEEColl[0].ExclEEFromGatewayOpt);
        Assert.Null(back.DataPlanProv.DC_PlanType);
    }

    [Theory]
    [InlineData("<BLAZESSI_GTS />", "no longer supported")]
    [InlineData("<Other />", "not recognized")]
    public void ForeignRootIsAnsweredWithItsMessage(string xml, string message)
    {
        DataGts untouched = null;
        DataErrorInfo info = DataGts.DeSerializeFromXML(xml, ref untouched);
        Assert.Null(untouched);
        Assert.Contains(message, info.ErrMsg);
    }

    [Fact]
    public void MalformedXmlFails()
    {
        DataGts untouched = null;
        Assert.Equal(DataErrorInfo.FAILURE, DataGts.DeSerializeFromXML("<DataGts", ref untouched).ErrCode);
    }
}
