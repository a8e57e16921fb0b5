/*
 * Windows grouping of the operating-system controllers, holding the process controller passed to
 * the constructor.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;

public sealed class WindowsOperatingSystemControllers(IProcessController processController) : IOperatingSystemControllers
{
    public IProcessController ProcessController { get; } = processController;
}
