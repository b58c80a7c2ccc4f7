// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType): tweens of local
// position, local scale and colour values, advanced every frame on the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInOutQuad, easeInOutQuart }

public class LTDescr
{
    public int id;
    public float passed;

    internal GameObject target;
    internal float time;
    internal Func<LTDescr, Action<float>> begin;
    internal Action<Vector3> onUpdateVector;
    internal Action<Color, object> onUpdateColor;
    internal object onUpdateParam;

    Action<float> apply;
    Action onComplete;
    LeanTweenType ease;
    float delay;
    bool paused;
    bool useEstimatedTime;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setEaseInOutQuart() { return setEase(LeanTweenType.easeInOutQuart); }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { onUpdateVector = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color, object> onUpdate) { onUpdateColor = onUpdate; return this; }
    public LTDescr setOnUpdateParam(object param) { onUpdateParam = param; return this; }
    public LTDescr setOnComplete(Action complete) { onComplete = complete; return this; }
    public LTDescr setUseEstimatedTime(bool useEstimated) { useEstimatedTime = useEstimated; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr pause() { paused = true; return this; }
    public LTDescr resume() { paused = false; return this; }

    // Applies the eased share of `passed`; the start value is read the first time.
    public LTDescr updateNow()
    {
        apply ??= begin(this);
        apply(Ease(ease, time > 0f ? Mathf.Clamp01(passed / time) : 1f));
        return this;
    }

    /// <summary>
    /// Only these two eased curves are shaped here, and anything else runs linear; the real library
    /// has many more ease types.
    /// </summary>
    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(2f - 2f * t, 2f) / 2f;
            case LeanTweenType.easeInOutQuart:
                return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 4f) / 2f;
            default:
                return t;
        }
    }

    // One frame; true when the tween is over (finished, or its object destroyed).
    internal bool Advance()
    {
        if (target == null)
            return true;
        if (paused)
            return false;
        float dt = useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f)
                return false;
            dt = -delay;
            delay = 0f;
        }
        passed += dt;
        updateNow();
        if (passed < time)
            return false;
        onComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;

    static LeanTween()
    {
        PluginRunner.Tick += Update;
    }

    // Tweens are not pooled here, so the capacity only starts the runner.
    public static void init()
    {
        PluginRunner.Ensure();
    }

    public static void init(int maxSimultaneousTweens)
    {
        PluginRunner.Ensure();
    }

    /// <summary>
    /// Tweens localPosition here, whereas LeanTween's move tweens world position and keeps
    /// moveLocal for local space, so a parented object ends somewhere else than it would with the
    /// library.
    /// </summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return add(gameObject, time, d =>
        {
            Transform t = gameObject.transform;
            Vector3 from = t.localPosition;
            return r =>
            {
                t.localPosition = Vector3.Lerp(from, to, r);
                d.onUpdateVector?.Invoke(t.localPosition);
            };
        });
    }

    /// <summary>
    /// Sets the local x here; the library's moveX moves world x, and moveLocalX is its local form.
    /// </summary>
    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return add(gameObject, time, d =>
        {
            Transform t = gameObject.transform;
            float from = t.localPosition.x;
            return r =>
            {
                Vector3 p = t.localPosition;
                p.x = Mathf.Lerp(from, to, r);
                t.localPosition = p;
            };
        });
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time) { return scale(gameObject, 0, to, time); }
    public static LTDescr scaleY(GameObject gameObject, float to, float time) { return scale(gameObject, 1, to, time); }
    public static LTDescr scaleZ(GameObject gameObject, float to, float time) { return scale(gameObject, 2, to, time); }

    static LTDescr scale(GameObject gameObject, int axis, float to, float time)
    {
        return add(gameObject, time, d =>
        {
            Transform t = gameObject.transform;
            Vector3 s0 = t.localScale;
            float from = axis == 0 ? s0.x : axis == 1 ? s0.y : s0.z;
            return r =>
            {
                Vector3 s = t.localScale;
                float v = Mathf.Lerp(from, to, r);
                if (axis == 0) s.x = v;
                else if (axis == 1) s.y = v;
                else s.z = v;
                t.localScale = s;
            };
        });
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        return add(gameObject, time, d => r => d.onUpdateColor?.Invoke(Color.Lerp(from, to, r), d.onUpdateParam));
    }

    public static void pause(int id)
    {
        tweens.Find(d => d.id == id)?.pause();
    }

    public static void resume(int id)
    {
        tweens.Find(d => d.id == id)?.resume();
    }

    static LTDescr add(GameObject gameObject, float time, Func<LTDescr, Action<float>> begin)
    {
        PluginRunner.Ensure();
        var d = new LTDescr { id = ++lastId, target = gameObject, time = time, begin = begin };
        tweens.Add(d);
        return d;
    }

    // Tweens added by a callback during this frame start on the next one.
    static void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
            if (d.Advance())
                tweens.Remove(d);
    }
}
