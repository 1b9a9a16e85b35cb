// Stand-in for the engine's service contracts IPcmoverQuery/Monitor/Control: the engine is not in
// the repository, and nothing here calls an operation, so each contract carries one plain
// operation (WCF opens no endpoint for a contract without one).
using System;
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
    public static class PcmoverContractConstants
    {
        public const string Namespace = "http://elretra.com/services/pcmovercontracts/v2.0016";
    }

    [ServiceContract(Namespace = PcmoverContractConstants.Namespace)]
    public interface IPcmoverQuery
    {
        /// <summary>The scheme (announcement URI) of the caller that started the engine.</summary>
        [OperationContract]
        string GetInvokerScheme();
    }

    [ServiceContract(Namespace = PcmoverContractConstants.Namespace)]
    public interface IPcmoverMonitor
    {
        [OperationContract]
        DateTime GetStartTime();
    }

    [ServiceContract(Namespace = PcmoverContractConstants.Namespace)]
    public interface IPcmoverControl
    {
        /// <summary>Ends the service: the engine process closes its hosts and exits.</summary>
        [OperationContract]
        void Shutdown();
    }
}
