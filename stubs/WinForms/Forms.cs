// Stand-in for Windows Forms: a form whose ShowDialog pumps queued work on a thread of its own; nothing is drawn.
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

    public string Text { get; set; } = string.Empty;
    public bool IsDisposed { get; private set; }
    public Control? Parent { get; internal set; }
    public ControlCollection Controls { get; }

    /// <summary>The form this control sits on (itself for a form), or null.</summary>
    internal Form? TopForm
    {
        get
        {
            Control? c = this;
            while (c != null && c is not Form) c = c.Parent;
            return c as Form;
        }
    }

    /// <summary>Runs the action on the form's pump thread, or on the thread pool when no pump runs.</summary>
    public void BeginInvoke(Action action)
    {
        if (TopForm?.Post(action) != true) ThreadPool.QueueUserWorkItem(_ => action());
    }

    /// <summary>Runs the action on the form's pump thread and waits for it (inline when no pump runs).</summary>
    public void Invoke(Action action)
    {
        Form? form = TopForm;
        if (form == null || form.OnPumpThread)
        {
            action();
            return;
        }
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        if (!form.Post(() => { try { action(); } catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); } finally { done.Set(); } }))
        {
            action();
            return;
        }
        done.Wait();
        error?.Throw();
    }

    public virtual void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;
        foreach (Control child in Controls.ToList()) child.Dispose();
    }

    public sealed class ControlCollection : Collection<Control>
    {
        private readonly Control owner;
        internal ControlCollection(Control owner) => this.owner = owner;

        protected override void InsertItem(int index, Control item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}

public class Form : Control
{
    private readonly object gate = new();
    private BlockingCollection<Action>? queue;
    private Thread? pumpThread;
    private ExceptionDispatchInfo? pumpError;

    public bool TopMost { get; set; }
    public FormWindowState WindowState { get; set; }
    public FormStartPosition StartPosition { get; set; }
    public bool ShowInTaskbar { get; set; } = true;
    public System.Drawing.Icon? Icon { get; set; }
    public DialogResult DialogResult { get; set; }

    /// <summary>True from Close (or Dispose) until the next ShowDialog.</summary>
    internal bool IsClosed { get; private set; }
    internal bool OnPumpThread => Thread.CurrentThread == pumpThread;

    public event EventHandler? Shown;

    /// <summary>Pumps the form's work on a new thread until Close or Dispose; returns DialogResult (Cancel when none was set).</summary>
    public DialogResult ShowDialog()
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
        BlockingCollection<Action> work;
        lock (gate)
        {
            work = queue = new BlockingCollection<Action>();
            IsClosed = false;
            pumpError = null;
            DialogResult = DialogResult.None;
            pumpThread = new Thread(() => Pump(work)) { IsBackground = true, Name = "Form pump: " + Text };
        }
        work.Add(() => OnShown(EventArgs.Empty));
        pumpThread.Start();
        pumpThread.Join();
        lock (gate) pumpThread = null;
        pumpError?.Throw();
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

    /// <summary>Queues work for the pump; false when no pump is running.</summary>
    internal bool Post(Action action)
    {
        lock (gate)
        {
            if (queue == null || queue.IsAddingCompleted || pumpThread == null) return false;
            queue.Add(action);
            return true;
        }
    }

    private void Pump(BlockingCollection<Action> work)
    {
        SynchronizationContext.SetSynchronizationContext(new PumpContext(this));
        try
        {
            foreach (Action action in work.GetConsumingEnumerable()) action();
        }
        catch (Exception ex)
        {
            pumpError = ExceptionDispatchInfo.Capture(ex);
            Close();
        }
    }

    /// <summary>Lets awaits started on the pump thread resume there while the form is shown.</summary>
    private sealed class PumpContext(Form form) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state)
        {
            if (!form.Post(() => d(state))) ThreadPool.QueueUserWorkItem(_ => d(state));
        }

        public override void Send(SendOrPostCallback d, object? state) => form.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
