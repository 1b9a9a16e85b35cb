namespace Elretra.PcmoverService.Infrastructure
{
    using Elretra.Pcmover.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The pcmover control endpoint.
    /// </summary>
    public class PcmoverControlEndpoint : PcmoverEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PcmoverControlEndpoint"/> class. Constructor
        /// </summary>
        public PcmoverControlEndpoint()
        {
            // The "control" role must match the case in CreateEndpoint or that factory cannot
            // produce this endpoint.
            this.Contract = new ContractInfo(typeof(IPcmoverControl), "control");
        }

        #endregion
    }
}
