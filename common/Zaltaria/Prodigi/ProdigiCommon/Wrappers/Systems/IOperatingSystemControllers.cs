/*
 * Groups the operating-system controllers; it exposes only the process controller.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

public interface IOperatingSystemControllers
{
    IProcessController ProcessController { get; }
}
