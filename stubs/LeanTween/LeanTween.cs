// Replacement for the LeanTween tween library, written from the game's calls: delayed calls,
// value, scale and move tweens with eases, driven each frame of the engine stand-in by a hidden
// object's behaviour, so they follow Time.timeScale.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInCubic, easeOutCirc, easeOutElastic, easeOutQuad, easeOutQuint }

public class LTDescr
{
    public int id;
    internal GameObject target;
    internal float delay, time, passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action begin;
    internal Action<float> apply;
    internal Action onComplete;
    internal bool started;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
}

public static class LeanTween
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    static GameObject s_runner;
    static int s_lastId;

    class Runner : MonoBehaviour
    {
        void Update() => Tick(Time.deltaTime);
    }

    /// <summary>Also run by every other call; a scene reset destroys the runner and so clears
    /// the tweens.</summary>
    public static void init(int maxTweens)
    {
        // The maxTweens argument is ignored here, so this list grows without limit; in LeanTween
        // it sets the maximum number of tweens that can run at once.
        if (s_runner) return;
        s_tweens.Clear();
        s_runner = new GameObject("~LeanTween");
        s_runner.AddComponent<Runner>();
    }

    static LTDescr Add(GameObject target, float time, Action begin, Action<float> apply)
    {
        init(0);
        var tween = new LTDescr { id = ++s_lastId, target = target, time = time, begin = begin, apply = apply };
        s_tweens.Add(tween);
        return tween;
    }

    public static LTDescr delayedCall(float delay, Action callback)
        => Add(null, delay, null, null).setOnComplete(callback);

    public static LTDescr value(GameObject target, Action<float> callback, float from, float to, float time)
        => Add(target, time, null, t => callback(from + (to - from) * t));

    public static LTDescr value(GameObject target, Action<Color> callback, Color from, Color to, float time)
        => Add(target, time, null, t => callback(new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
            from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t)));

    public static LTDescr scale(GameObject target, Vector3 to, float time)
    {
        Vector3 from = Vector3.zero;
        return Add(target, time, () => from = target.transform.localScale, t => target.transform.localScale = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr moveLocal(GameObject target, Vector3 to, float time)
    {
        Vector3 from = Vector3.zero;
        return Add(target, time, () => from = target.transform.localPosition, t => target.transform.localPosition = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr moveX(GameObject target, float to, float time)
    {
        float from = 0;
        return Add(target, time, () => from = target.transform.position.x, t =>
        {
            Vector3 p = target.transform.position;
            p.x = from + (to - from) * t;
            target.transform.position = p;
        });
    }

    public static void cancel(int id) => s_tweens.RemoveAll(t => t.id == id);
    public static void cancel(GameObject target) => s_tweens.RemoveAll(t => t.target == (object)target);
    public static void cancel(GameObject target, int id) => cancel(target, id, false);

    public static void cancel(GameObject target, int id, bool callOnComplete)
    {
        var tween = s_tweens.Find(t => t.id == id && t.target == (object)target);
        if (tween == null) return;
        s_tweens.Remove(tween);
        if (callOnComplete) tween.onComplete?.Invoke();
    }

    static void Tick(float deltaTime)
    {
        foreach (var tween in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(tween)) continue;
            if (!ReferenceEquals(tween.target, null) && !tween.target) { s_tweens.Remove(tween); continue; }
            tween.passed += deltaTime;
            if (tween.passed < tween.delay) continue;
            if (!tween.started) { tween.started = true; tween.begin?.Invoke(); }
            float t = tween.time <= 0 ? 1 : Mathf.Clamp01((tween.passed - tween.delay) / tween.time);
            tween.apply?.Invoke(t >= 1 ? 1 : Ease(tween.ease, t));
            if (t < 1) continue;
            s_tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
            case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeOutQuint: return 1 - (float)Math.Pow(1 - t, 5);
            case LeanTweenType.easeOutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
            default: return t;
        }
    }
}
