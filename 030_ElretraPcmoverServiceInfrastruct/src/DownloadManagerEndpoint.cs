/*
 * Configures a net.tcp endpoint for the download manager contract on port 29723, then raises the
 * send and receive timeouts to twenty minutes on each binding factory.
 */
using System;
using Elretra.Download.Contracts;
using Elretra.Tools.Helpers.Wcf;
namespace Elretra.PcmoverService.Infrastructure
{
    public class DownloadManagerEndpoint: StandardBindingsEndpoint
    {
        public DownloadManagerEndpoint()
        {
            BaseName = "LlDownload";
            Contract = new ContractInfo(typeof(IDownloadManager), "manager");
            SetPort(Uri.UriSchemeNetTcp, 29723);
            // One shared span keeps the send and receive limits equal on every factory in
            // BindingFactories.
            var longSpan = TimeSpan.FromMinutes(20);
            foreach (var factory in BindingFactories)
            {
                factory.SendTimeout = longSpan;
                factory.ReceiveTimeout = longSpan;
            }
        }
    }
}
