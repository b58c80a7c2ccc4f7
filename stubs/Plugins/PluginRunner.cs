// Stand-in helper (no third-party original): the hidden object, kept across scenes, on whose
// player loop the plugin stand-ins answer on a later frame and advance their tweens.
using System;
using System.Collections;
using UnityEngine;

internal sealed class PluginRunner : MonoBehaviour
{
    static PluginRunner runner;

    internal static event Action Tick;

    internal static PluginRunner Ensure()
    {
        if (runner == null)
        {
            GameObject go = new GameObject("PluginRunner");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<PluginRunner>();
        }
        return runner;
    }

    internal static void Later(Action action)
    {
        Ensure().StartCoroutine(NextFrame(action));
    }

    internal static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }

    void Update()
    {
        Tick?.Invoke();
    }
}
