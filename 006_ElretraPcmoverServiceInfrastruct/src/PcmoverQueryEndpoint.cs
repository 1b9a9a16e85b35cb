namespace Elretra.PcmoverService.Infrastructure
{
    using Elretra.Pcmover.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The pcmover query endpoint.
    /// </summary>
    public class PcmoverQueryEndpoint : PcmoverEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PcmoverQueryEndpoint"/> class. Constructor
        /// </summary>
        public PcmoverQueryEndpoint()
        {
            // The "query" role must match the case in CreateEndpoint or that factory cannot
            // produce this endpoint.
            this.Contract = new ContractInfo(typeof(IPcmoverQuery), "query");
        }

        #endregion
    }
}
