using FeatureLockServiceProto;

namespace Prodigi.Grpc.Service.Services;

/// <summary>
/// Bound on the pipe for the suite's applications; it has no call yet.
/// </summary>
public sealed class FeatureLockService : GrpcFeatureLockService.GrpcFeatureLockServiceBase;
