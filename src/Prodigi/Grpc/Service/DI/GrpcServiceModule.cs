/*
 * Registers the gRPC services in the Prism container; the essential registration adds the event
 * bus before the rest.
 */
using Prism.Ioc;
using Prodigi.Grpc.Service.Services;

namespace Prodigi.Grpc.Service.DI;

/// <summary>
/// The services that the launcher serves on the named pipe.
/// </summary>
public static class GrpcServiceModule
{
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry)
    {
        // The bus is a singleton, so every Publish and Subscribe call works on the same subscriber
        // list; the others are transient.
        containerRegistry.RegisterSingleton<EventBusService>();
        RegisterTypes(containerRegistry);
    }

    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<SettingService>();
        containerRegistry.Register<TtsService>();
        containerRegistry.Register<LicenseAuthService>();
        containerRegistry.Register<FeatureLockService>();
        containerRegistry.Register<ProviderTokenService>();
    }
}
