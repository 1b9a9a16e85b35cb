namespace Elretra.PcmoverService.Infrastructure
{
    using Elretra.Pcmover.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The pcmover monitor endpoint.
    /// </summary>
    public class PcmoverMonitorEndpoint : PcmoverEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PcmoverMonitorEndpoint"/> class. Constructor
        /// </summary>
        public PcmoverMonitorEndpoint()
        {
            // The "monitor" role must match the case in CreateEndpoint or that factory cannot
            // produce this endpoint.
            this.Contract = new ContractInfo(typeof(IPcmoverMonitor), "monitor");
        }

        #endregion
    }
}
