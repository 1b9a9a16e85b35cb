namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    /// Exit codes of the engine process; 0 is success.
    /// </summary>
    public enum LoadResult
    {
        Success = 0,
        BadArguments,
        HostCreationFailed,
        Exception,
        BadDefinition,
        DefinitionNotFound,
        LoadException
    }
}
