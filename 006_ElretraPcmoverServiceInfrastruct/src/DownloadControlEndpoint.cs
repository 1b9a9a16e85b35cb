namespace Elretra.PcmoverService.Infrastructure
{
    using System;

    using Elretra.Download.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The download control endpoint.
    /// </summary>
    public class DownloadControlEndpoint : DownloadEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadControlEndpoint"/> class. Constructor
        /// </summary>
        public DownloadControlEndpoint()
        {
            // The "control" role name must match the name that contract URI parsing expects.
            this.Contract = new ContractInfo(typeof(IDownloadControl), "control");

            // Control calls can run long, so both send and receive wait up to twenty minutes
            // instead of the binding defaults.
            TimeSpan timeout = TimeSpan.FromMinutes(20);

            // Applied to every binding factory so each transport gets the same long timeout.
            foreach (BindingFactory bindingFactory in this.BindingFactories)
            {
                bindingFactory.SendTimeout = timeout;
                bindingFactory.ReceiveTimeout = timeout;
            }
        }

        #endregion
    }
}
