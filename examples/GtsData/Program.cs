// Example of the GTS data library: loads a data-set file, prints what it read and the error
// info, and saves it again (to the file given second, else back to the same file).
using System;
using System.IO;
using BELTANIA.DataErrorInfoTools.BELTANIA.DataErrorInfoTools;
using BELTANIA.GtsData;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: GtsDataExample <data-set.xml> [saved.xml]");
            return 2;
        }
        DataGts gts = null;
        DataErrorInfo info = DataGts.DeSerializeFromXML(File.ReadAllText(args[0]), ref gts);
        Console.WriteLine("error info: " + info.ErrCode + " '" + info.ErrMsg + "'");
        if (gts == null || info.ErrCode == DataErrorInfo.FAILURE)
            return 1;
        Console.WriteLine("system " + gts.BELTANIA_SystemId + " " + gts.BELTANIA_SystemDesc + ", version " + gts.Gts_DataFileVersion);
        Console.WriteLine("plan effective " + gts.DataPlanProv.EffDt.ToShortDateString() + ", DC plan type '" + gts.DataPlanProv.DC_PlanType + "'");
        foreach (DataEE ee in gts.DataEEColl)
            Console.WriteLine("employee " + ee.EEId + " " + ee.FirstName + " " + ee.LastName);
        string target = args.Length > 1 ? args[1] : args[0];
        File.WriteAllText(target, DataGts.SerializeToXML(gts));
        Console.WriteLine("saved " + target);
        return info.ErrCode;
    }
}
