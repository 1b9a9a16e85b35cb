using DataNetBase.Sensors;
using Xunit;

// The module keeps its settings and Wi-Fi server in statics: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MicroLabAPI.Tests
{
    /// <summary>
    /// What the host does before the module runs: the base library's sensor catalogue is built
    /// (the DataNet module does it at start).
    /// </summary>
    public class ModuleFixture
    {
        public ModuleFixture()
        {
            if (SensorInformation.SystemSensorInfoList == null)
                SensorInformation.InitSystemSensorInfoList();
        }
    }
}
