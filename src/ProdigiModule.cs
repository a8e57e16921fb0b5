using Zaltaria.Prodigi.ProdigiCommon.DI;
using Prism.Ioc;

/// <summary>
/// Holds no state; the constructor takes no arguments and does nothing.
/// </summary>
public sealed class ProdigiModule : IProdigiModule
{
    public ProdigiModule()
    {
    }
}
