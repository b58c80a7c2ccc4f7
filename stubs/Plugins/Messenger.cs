// Stand-in for the Messenger event-broadcast helper (Messenger, Messenger<T>, Messenger<T, U> and
// their Callback delegates): listeners per event name, one table per type-argument list.
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);

public static class Messenger
{
    /// <summary>
    /// Each Messenger class keeps its own table, so one event name can hold listeners of different
    /// signatures; the library shares one table and throws when a listener's signature does not
    /// match.
    /// </summary>
    static readonly Dictionary<string, Callback> listeners = new Dictionary<string, Callback>();

    public static void AddListener(string eventType, Callback handler)
    {
        listeners.TryGetValue(eventType, out Callback d);
        listeners[eventType] = d + handler;
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        if (listeners.TryGetValue(eventType, out Callback d))
            listeners[eventType] = d - handler;
    }

    // A delegate's invocation list never changes, so listeners added or removed meanwhile wait
    // for the next broadcast.
    public static void Broadcast(string eventType)
    {
        // An event with no listeners is skipped quietly here, where the library's default mode
        // throws a BroadcastException.
        if (listeners.TryGetValue(eventType, out Callback d))
            d?.Invoke();
    }
}

public static class Messenger<T>
{
    static readonly Dictionary<string, Callback<T>> listeners = new Dictionary<string, Callback<T>>();

    public static void AddListener(string eventType, Callback<T> handler)
    {
        listeners.TryGetValue(eventType, out Callback<T> d);
        listeners[eventType] = d + handler;
    }

    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        if (listeners.TryGetValue(eventType, out Callback<T> d))
            listeners[eventType] = d - handler;
    }

    public static void Broadcast(string eventType, T arg1)
    {
        if (listeners.TryGetValue(eventType, out Callback<T> d))
            d?.Invoke(arg1);
    }
}

public static class Messenger<T, U>
{
    static readonly Dictionary<string, Callback<T, U>> listeners = new Dictionary<string, Callback<T, U>>();

    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        listeners.TryGetValue(eventType, out Callback<T, U> d);
        listeners[eventType] = d + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        if (listeners.TryGetValue(eventType, out Callback<T, U> d))
            listeners[eventType] = d - handler;
    }

    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        if (listeners.TryGetValue(eventType, out Callback<T, U> d))
            d?.Invoke(arg1, arg2);
    }
}
