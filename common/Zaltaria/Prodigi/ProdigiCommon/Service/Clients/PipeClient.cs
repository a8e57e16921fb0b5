using Grpc.Core;
using GrpcDotNetNamedPipes;
using Zaltaria.Prodigi.ProdigiCommon.Constants;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

/// <summary>
/// The channel to the launcher's services on the named pipe.
/// </summary>
public static class PipeClient
{
    public static CallInvoker Channel { get; } = new NamedPipeChannel(".", ProdigiConstants.PIPE_CHANNEL_NAME);
}
