// Stand-in for Windows Forms: a form whose ShowDialog pumps queued work on the calling thread, as Windows Forms' modal loop does; nothing is drawn.
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;

namespace System.Windows.Forms;

public enum DialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

public enum FormWindowState { Normal, Minimized, Maximized }

public enum FormStartPosition { Manual, CenterScreen, WindowsDefaultLocation, WindowsDefaultBounds, CenterParent }

public class Control : IDisposable
{
    public Control() => Controls = new ControlCollection(this);

    public string Text { get; set; } = "";
    public bool IsDisposed { get; private set; }
    public Control? Parent { get; internal set; }
    public ControlCollection Controls { get; }

    internal Form? TopForm => this as Form ?? Parent?.TopForm;

    public void BeginInvoke(Action action)
    {
        // When no shown form is pumping, the action runs on a pool thread in this stub. Windows
        // Forms throws when the control has no window handle.
        if (TopForm?.Post(action) != true) ThreadPool.QueueUserWorkItem(_ => action());
    }

    public virtual void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        foreach (Control child in Controls.ToList()) child.Dispose();
    }

    public sealed class ControlCollection(Control owner) : Collection<Control>
    {
        protected override void InsertItem(int index, Control item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}

public class Form : Control
{
    private readonly object gate = new();
    private BlockingCollection<Action>? queue;
    private Exception? pumpError;

    public bool TopMost { get; set; }
    public FormWindowState WindowState { get; set; }
    public FormStartPosition StartPosition { get; set; }
    public bool ShowInTaskbar { get; set; } = true;
    public System.Drawing.Icon? Icon { get; set; }
    public DialogResult DialogResult { get; set; }

    // True from Close (or Dispose) until the next ShowDialog.
    internal bool IsClosed { get; private set; }

    public event EventHandler? Shown;

    public DialogResult ShowDialog()
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
        var work = new BlockingCollection<Action> { () => OnShown(EventArgs.Empty) };
        lock (gate)
        {
            queue = work;
            IsClosed = false;
        }
        pumpError = null;
        DialogResult = DialogResult.None;
        Pump(work);
        if (pumpError != null) ExceptionDispatchInfo.Throw(pumpError);
        if (DialogResult == DialogResult.None) DialogResult = DialogResult.Cancel;
        return DialogResult;
    }

    public void Close()
    {
        lock (gate)
        {
            IsClosed = true;
            queue?.CompleteAdding();
        }
    }

    protected virtual void OnShown(EventArgs e) => Shown?.Invoke(this, e);

    protected override void Dispose(bool disposing)
    {
        Close();
        base.Dispose(disposing);
    }

    internal bool Post(Action action)
    {
        lock (gate)
        {
            if (queue is not { IsAddingCompleted: false }) return false;
            queue.Add(action);
            return true;
        }
    }

    private void Pump(BlockingCollection<Action> work)
    {
        SynchronizationContext? caller = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new PumpContext(this));
        try
        {
            foreach (Action action in work.GetConsumingEnumerable()) action();
        }
        catch (Exception ex)
        {
            pumpError = ex;
            Close();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(caller);
        }
    }

    // Lets awaits started on the pump thread resume there while the form is shown.
    private sealed class PumpContext(Form form) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => form.BeginInvoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
