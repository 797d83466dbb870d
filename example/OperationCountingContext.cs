// Plays the part of Unity's main-thread SynchronizationContext: it counts the operations that
// async void methods such as TranslationCSVExporter.ExportCsv report, so the caller can wait for their end.
using System.Threading;

/// <summary>
/// Post is left to the base class, which queues continuations to the thread pool; only the
/// operation count is tracked here.
/// </summary>
public sealed class OperationCountingContext : SynchronizationContext
{
    private readonly object gate = new object();
    private int operations;

    public override void OperationStarted()
    {
        lock (gate)
        {
            operations++;
        }
    }

    public override void OperationCompleted()
    {
        lock (gate)
        {
            if (--operations == 0)
            {
                Monitor.PulseAll(gate);
            }
        }
    }

    public void WaitForOperations()
    {
        lock (gate)
        {
            // Returns at once when no operation is running.
            while (operations > 0)
            {
                Monitor.Wait(gate);
            }
        }
    }
}
