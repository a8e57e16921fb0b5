/*
 * Makes a button view model from its text and the async action it runs.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;

public interface IProdigiButtonFactory
{
    ProdigiButtonViewModel Create(string text, Func<Task> execute);
}
