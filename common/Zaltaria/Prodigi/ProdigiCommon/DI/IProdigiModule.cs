namespace Zaltaria.Prodigi.ProdigiCommon.DI;

/// <summary>
/// A module of the application: its static RegisterEssentialTypes registers what the application
/// needs at start, and RegisterTypes the registrations that may be made again.
/// </summary>
public interface IProdigiModule
{
}
