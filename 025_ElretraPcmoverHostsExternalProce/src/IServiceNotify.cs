/*
 * Callbacks raised when the engine starts or stops, or the loader is uninstalled.
 */
namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    public interface IServiceNotify
    {
        void OnServiceStarted();
        void OnServiceStopped();
        void OnLoaderUninstalled();
    }
}
