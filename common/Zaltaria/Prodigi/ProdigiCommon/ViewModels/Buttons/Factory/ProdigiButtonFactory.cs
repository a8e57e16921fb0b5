/*
 * Creates each button view model by calling its constructor with the given text and action.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;

public sealed class ProdigiButtonFactory : IProdigiButtonFactory
{
    public ProdigiButtonViewModel Create(string text, Func<Task> execute) => new(text, execute);
}
