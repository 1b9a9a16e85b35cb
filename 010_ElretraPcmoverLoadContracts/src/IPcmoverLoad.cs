/*
 * Declares a WCF service contract whose operations report the start time and load state, start
 * loading or unloading, and return machine details chosen by flag bits.
 */
using System;
using System.Collections;

using System.ServiceModel;

namespace Elretra.Pcmover.LoadContracts
{
    public enum LoadState
    {
        Unloading,
        Unloaded,
        Loading,
        Loaded
    }

    public enum LoadResult
    {
        Success,
        BadState,
        LaunchError,
        InvalidUri,
        UnexpectedError
    }

    /// <summary>
    /// The values combine bitwise, and All is the OR of the four single bits: 0x1 | 0x2 | 0x4 | 0x8
    /// = 0xf.
    /// </summary>
    [Flags]
    public enum LoaderMachineInfoFlags
    {
        WindowsVersion = 0x0001,
        Age = 0x0002,
        RebootPending = 0x0004,
        EnvironmentVariables = 0x0008,
        All = 0x000f
    }

    /// <summary>
    /// The contract's XML namespace comes from ContractConstants, so client and service must be
    /// built against the same constant to match.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoad
    {
        [OperationContract()]
        DateTime GetStartTime();

        [OperationContract()]
        LoadState GetState();

        [OperationContract()]
        LoadResult Load(IDictionary environment);

        [OperationContract()]
        LoadResult LoadFrom(string path, IDictionary environment);

        [OperationContract()]
        LoadResult Unload();

        [OperationContract()]
        LoaderMachineInfo GetMachineInfo(LoaderMachineInfoFlags flags);

        [OperationContract()]
        bool UninstallLoader();

        [OperationContract()]
        void SetAnnouncementUri(string announcementUriString);
    }
}
