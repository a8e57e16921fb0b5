using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Common.Windows;

/// <summary>
/// Logs the exceptions that reactive commands and bindings do not handle, instead of ending the
/// application.
/// </summary>
public sealed class WindowsExceptionHandler : IObserver<Exception>
{
    public void OnNext(Exception value) => NLogger.Error("Unhandled reactive exception", value, source: nameof(WindowsExceptionHandler));

    public void OnError(Exception error) => OnNext(error);

    public void OnCompleted()
    {
    }
}
