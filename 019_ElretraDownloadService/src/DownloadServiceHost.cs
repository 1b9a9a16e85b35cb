/*
 * Hosts one service object on the LlServiceHostWithDiscovery base, setting its contract namespace
 * and adding query, monitor and control endpoints during construction.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Download.Service
{
    public class DownloadServiceHost : LlServiceHostWithDiscovery
    {
        #region constructors and destructors

        public DownloadServiceHost(object singletonInstance, LlTraceSource ts) : base(singletonInstance, ts)
        {
            // The namespace is assigned before any endpoint is added to Endpoints.
            ContractNamespace = "http://elretra.com/services/downloadcontracts/v2.0016";

            Endpoints.Add(new DownloadQueryEndpoint());
            Endpoints.Add(new DownloadMonitorEndpoint());
            Endpoints.Add(new DownloadControlEndpoint());
        }

        #endregion
    }
}
