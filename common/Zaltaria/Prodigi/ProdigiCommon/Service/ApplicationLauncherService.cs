/*
 * Implements the application launcher interface, with no members of its own.
 */
using Zaltaria.Prodigi.ProdigiCommon.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.Service;

public sealed class ApplicationLauncherService : IApplicationLauncherService
{
}
