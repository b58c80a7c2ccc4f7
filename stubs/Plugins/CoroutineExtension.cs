// Stand-in for the CoroutineExtension helper: coroutines run side by side in named groups, and a
// group is busy while any of its coroutines still runs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CoroutineExtension
{
    static readonly Dictionary<string, int> running = new Dictionary<string, int>();

    public static void ParallelCoroutinesGroup(this IEnumerator coroutine, MonoBehaviour runner, string group)
    {
        running.TryGetValue(group, out int count);
        running[group] = count + 1;
        runner.StartCoroutine(Counted(coroutine, group));
    }

    public static bool GroupProcessing(string group)
    {
        return running.TryGetValue(group, out int count) && count > 0;
    }

    // Steps the coroutine itself so that one that throws still leaves its group.
    static IEnumerator Counted(IEnumerator coroutine, string group)
    {
        while (true)
        {
            bool more;
            try
            {
                more = coroutine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
                break;
            yield return coroutine.Current;
        }
        running[group]--;
    }
}
