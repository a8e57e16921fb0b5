using System.Windows.Input;
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons;

public sealed class ProdigiButtonViewModel(string text, Func<Task> execute)
{
    public string Text { get; } = text;

    // Each press runs at once, even while an earlier press's task still waits.
    public ICommand Command { get; } = ReactiveCommand.Create(() => { _ = execute(); });
}
