using System.Windows.Input;
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons;

public sealed class ProdigiButtonViewModel(string text, Func<Task> execute)
{
    public string Text { get; } = text;

    public ICommand Command { get; } = ReactiveCommand.CreateFromTask(execute);
}
