// Stand-in for the Loom threading helper script: RunAsync runs work on a pool thread,
// QueueOnMainThread hands an action to the main thread, which runs it at the next frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public static class Loom
{
    static readonly List<Action> _queue = new List<Action>();

    public static void RunAsync(Action action)
    {
        Task.Run(() =>
        {
            try { action(); }
            catch (Exception ex) { QueueOnMainThread(() => UnityEngine.Debug.LogException(ex)); }
        });
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (_queue) _queue.Add(action);
    }

    internal static void RunQueued()
    {
        Action[] actions;
        lock (_queue)
        {
            actions = _queue.ToArray();
            _queue.Clear();
        }
        foreach (Action a in actions) a();
    }
}
