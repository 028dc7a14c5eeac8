// Stand-in for the LeanTween tween library: the called tweens, run for real each frame by LeanTween.update.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only some of LeanTween's values, in a different order, so the numbers behind these names differ
/// from the library's.
/// </summary>
public enum LeanTweenType { once, clamp, pingPong, linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeOutBounce, easeOutElastic }

public class LTDescr
{
    internal GameObject go;
    internal float time, passed, wait, dir = 1;
    internal Func<Action<float>> begin; // reads the start value when the delay is over; gives the setter of an eased ratio
    internal Action<float> apply;
    internal Action onComplete;
    internal LeanTweenType ease = LeanTweenType.linear, loopType = LeanTweenType.once;
    internal int loopCount;
    internal bool destroyOnComplete, live = true;
    public int uniqueId { get; internal set; }

    public LTDescr setDelay(float delay) { wait = delay; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setDestroyOnComplete(bool destroy) { destroyOnComplete = destroy; return this; }
    public LTDescr setLoopType(LeanTweenType type) { loopType = type; return this; }
    public LTDescr setLoopCount(int count) { loopCount = count; return this; }
    public LTDescr setLoopPingPong()
    {
        loopType = LeanTweenType.pingPong;
        if (loopCount == 0) loopCount = -1;
        return this;
    }
    public LTDescr setRepeat(int repeat)
    {
        loopCount = repeat;
        if (loopType == LeanTweenType.once && (repeat > 1 || repeat < 0)) loopType = LeanTweenType.clamp;
        return this;
    }

    // One frame: false once the tween is over.
    internal bool Step(float dt)
    {
        if (wait > 0) { wait -= dt; if (wait > 0) return true; dt = -wait; wait = 0; }
        if (apply == null) apply = begin();
        passed = Mathf.Clamp(passed + dt * dir, 0, time);
        bool legDone = dir > 0 ? passed >= time : passed <= 0;
        apply(Ease(ease, time > 0 ? passed / time : 1));
        if (!legDone) return true;
        if (loopType == LeanTweenType.once || loopCount == 1) return false;
        if (loopCount > 1) loopCount--;
        if (loopType == LeanTweenType.pingPong) dir = -dir; else passed = 0;
        return true;
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: t -= 1; return t * t * t + 1;
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 + 4 * (t - 1) * (t - 1) * (t - 1);
            case LeanTweenType.easeOutElastic:
                return t <= 0 || t >= 1 ? t : MathF.Pow(2, -10 * t) * MathF.Sin((t - 0.075f) * 2 * MathF.PI / 0.3f) + 1;
            case LeanTweenType.easeOutBounce:
                const float k = 7.5625f, d = 2.75f;
                if (t < 1 / d) return k * t * t;
                if (t < 2 / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
                if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
                t -= 2.625f / d; return k * t * t + 0.984375f;
            default: return t;
        }
    }
}

public class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;

    static LTDescr Add(GameObject go, float time, Func<Action<float>> begin)
    {
        var d = new LTDescr { go = go, time = time, begin = begin, uniqueId = ++lastId };
        tweens.Add(d);
        return d;
    }

    static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    static Color Lerp(Color a, Color b, float t) => a + (b - a) * t;

    // The colour an alpha or color tween reads and writes: the object's sprite, else its text.
    static Color GetColor(GameObject go)
    {
        var sr = go.GetComponent<SpriteRenderer>();
        if (sr != null) return sr.color;
        var tm = go.GetComponent<TextMesh>();
        return tm != null ? tm.color : Color.white;
    }
    static void SetColor(GameObject go, Color c)
    {
        var sr = go.GetComponent<SpriteRenderer>();
        if (sr != null) { sr.color = c; return; }
        var tm = go.GetComponent<TextMesh>();
        if (tm != null) tm.color = c;
    }

    public static LTDescr alpha(GameObject go, float to, float time) => Add(go, time, () =>
    {
        float from = GetColor(go).a;
        return r => { Color c = GetColor(go); c.a = from + (to - from) * r; SetColor(go, c); };
    });

    public static LTDescr color(GameObject go, Color to, float time) => Add(go, time, () =>
    {
        Color from = GetColor(go);
        return r => SetColor(go, Lerp(from, to, r));
    });

    public static LTDescr value(GameObject go, Action<float> onUpdate, float from, float to, float time) =>
        Add(go, time, () => r => onUpdate(from + (to - from) * r));
    public static LTDescr value(GameObject go, Action<Vector3> onUpdate, Vector3 from, Vector3 to, float time) =>
        Add(go, time, () => r => onUpdate(Lerp(from, to, r)));
    public static LTDescr value(GameObject go, Action<Color> onUpdate, Color from, Color to, float time) =>
        Add(go, time, () => r => onUpdate(Lerp(from, to, r)));

    public static LTDescr move(GameObject go, Vector3 to, float time) => Add(go, time, () =>
    {
        Transform t = go.transform; Vector3 from = t.position;
        return r => t.position = Lerp(from, to, r);
    });

    // One component (i: 0 x, 1 y) of a transform's vector, from its value when the tween starts to `to`.
    static LTDescr Axis(GameObject go, Func<Transform, Vector3> get, Action<Transform, Vector3> set, int i, float to, float time) => Add(go, time, () =>
    {
        Transform t = go.transform; float from = get(t)[i];
        return r => { Vector3 v = get(t); v[i] = from + (to - from) * r; set(t, v); };
    });

    public static LTDescr moveY(GameObject go, float to, float time) => Axis(go, t => t.position, (t, v) => t.position = v, 1, to, time);

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time) => Add(go, time, () =>
    {
        Transform t = go.transform; Vector3 from = t.localPosition;
        return r => t.localPosition = Lerp(from, to, r);
    });

    public static LTDescr moveLocalX(GameObject go, float to, float time) => Axis(go, t => t.localPosition, (t, v) => t.localPosition = v, 0, to, time);
    public static LTDescr moveLocalY(GameObject go, float to, float time) => Axis(go, t => t.localPosition, (t, v) => t.localPosition = v, 1, to, time);

    public static LTDescr scale(GameObject go, Vector3 to, float time) => Add(go, time, () =>
    {
        Transform t = go.transform; Vector3 from = t.localScale;
        return r => t.localScale = Lerp(from, to, r);
    });

    public static LTDescr scaleX(GameObject go, float to, float time) => Axis(go, t => t.localScale, (t, v) => t.localScale = v, 0, to, time);
    public static LTDescr scaleY(GameObject go, float to, float time) => Axis(go, t => t.localScale, (t, v) => t.localScale = v, 1, to, time);

    // Turns the world x angle the short way round, keeping y and z.
    public static LTDescr rotateX(GameObject go, float to, float time) => Add(go, time, () =>
    {
        Transform t = go.transform; float from = t.rotation.eulerAngles.x;
        float minus = to - 360, plus = to + 360;
        if (Math.Abs(to - from) >= Math.Abs(minus - from) || Math.Abs(to - from) >= Math.Abs(plus - from))
            to = Math.Abs(minus - from) < Math.Abs(plus - from) ? minus : plus;
        return r => { Vector3 e = t.rotation.eulerAngles; e.x = from + (to - from) * r; t.rotation = Quaternion.Euler(e); };
    });

    // Plays the clip once the tween's delay is over.
    public static LTDescr delayedSound(AudioClip clip, Vector3 pos, float volume) =>
        Add(null, 0, () => r => AudioSource.PlayClipAtPoint(clip, pos, volume));

    public static bool isTweening(int uniqueId) => tweens.Exists(d => d.uniqueId == uniqueId);
    public static bool isTweening(GameObject go) => tweens.Exists(d => (object)d.go == go);

    public static void cancel(GameObject go) => Drop(d => (object)d.go == go);
    public static void cancel(GameObject go, int uniqueId) => Drop(d => (object)d.go == go && d.uniqueId == uniqueId);
    public static void cancelAll(bool callComplete = false)
    {
        var all = tweens.ToArray();
        Drop(d => true);
        if (callComplete) foreach (LTDescr d in all) d.onComplete?.Invoke();
    }

    static void Drop(Predicate<LTDescr> which)
    {
        foreach (LTDescr d in tweens) if (which(d)) d.live = false;
        tweens.RemoveAll(which);
    }

    // Once a frame (the player calls it after Update): advance, apply, complete; tweens of destroyed objects go.
    internal static void update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (!d.live) continue;
            if ((object)d.go != null && d.go == null) { Drop(x => x == d); continue; }
            try
            {
                if (d.Step(Time.deltaTime)) continue;
                Drop(x => x == d);
                d.onComplete?.Invoke();
                if (d.destroyOnComplete) UnityEngine.Object.Destroy(d.go);
            }
            catch (Exception e) { Drop(x => x == d); Player.Write("exception: " + e); }
        }
    }
}
