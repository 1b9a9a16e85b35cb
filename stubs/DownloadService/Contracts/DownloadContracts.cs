// Stand-in for the engine's download contracts IDownloadQuery/Monitor/Control: the engine is not
// in the repository, and nothing here calls an operation, so each contract carries one plain
// operation (WCF opens no endpoint for a contract without one).
using System;
using System.ServiceModel;

namespace Elretra.Download.Contracts
{
    public static class DownloadContractConstants
    {
        public const string Namespace = "http://elretra.com/services/downloadcontracts/v2.0016";
    }

    [ServiceContract(Namespace = DownloadContractConstants.Namespace)]
    public interface IDownloadQuery
    {
        /// <summary>The scheme (announcement URI) of the caller that started the engine.</summary>
        [OperationContract]
        string GetInvokerScheme();
    }

    [ServiceContract(Namespace = DownloadContractConstants.Namespace)]
    public interface IDownloadMonitor
    {
        [OperationContract]
        DateTime GetStartTime();
    }

    [ServiceContract(Namespace = DownloadContractConstants.Namespace)]
    public interface IDownloadControl
    {
        /// <summary>Ends the service: the engine process closes its hosts and exits.</summary>
        [OperationContract]
        void Shutdown();
    }
}
