/*
 * Contract for starting the RPC services and leaving the RPC event bus.
 */
namespace Zaltaria.Prodigi.Launcher.Service.Interfaces;

public interface IGrpcStarterService
{
    void Start();

    void UnsubscribeToRPCEventBus();
}
