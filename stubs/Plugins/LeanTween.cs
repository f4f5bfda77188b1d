// Stand-in for LeanTween: value, move, scale, rotate and alpha tweens stepped at the start of each engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
    easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo,
    easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack,
    easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, once, clamp, pingPong
}

public class LTDescr
{
    public float time, delay, passed;
    public GameObject trans;
    public LeanTweenType tweenType = LeanTweenType.linear, loopType = LeanTweenType.once;
    public int loopCount;
    public bool isPaused;
    internal bool started, reversed;
    internal Action init;
    internal Action<float> apply;
    internal Func<float, float> valueMap;
    AnimationCurve curve;
    Action onComplete;
    Action<float> onUpdate;

    public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType; curve = null; return this; }
    // A custom curve over 0..1 (none: linear).
    public LTDescr setEase(AnimationCurve easeCurve) { tweenType = LeanTweenType.linear; curve = easeCurve; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setLoopPingPong() { loopType = LeanTweenType.pingPong; loopCount = -1; return this; }

    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseInCubic() => setEase(LeanTweenType.easeInCubic);
    public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);
    public LTDescr setEaseInQuart() => setEase(LeanTweenType.easeInQuart);
    public LTDescr setEaseOutQuart() => setEase(LeanTweenType.easeOutQuart);
    public LTDescr setEaseInOutQuart() => setEase(LeanTweenType.easeInOutQuart);
    public LTDescr setEaseInQuint() => setEase(LeanTweenType.easeInQuint);
    public LTDescr setEaseOutQuint() => setEase(LeanTweenType.easeOutQuint);
    public LTDescr setEaseInOutQuint() => setEase(LeanTweenType.easeInOutQuint);
    public LTDescr setEaseInSine() => setEase(LeanTweenType.easeInSine);
    public LTDescr setEaseOutSine() => setEase(LeanTweenType.easeOutSine);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInExpo() => setEase(LeanTweenType.easeInExpo);
    public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);
    public LTDescr setEaseInOutExpo() => setEase(LeanTweenType.easeInOutExpo);
    public LTDescr setEaseInCirc() => setEase(LeanTweenType.easeInCirc);
    public LTDescr setEaseOutCirc() => setEase(LeanTweenType.easeOutCirc);
    public LTDescr setEaseInOutCirc() => setEase(LeanTweenType.easeInOutCirc);
    public LTDescr setEaseInBounce() => setEase(LeanTweenType.easeInBounce);
    public LTDescr setEaseOutBounce() => setEase(LeanTweenType.easeOutBounce);
    public LTDescr setEaseInOutBounce() => setEase(LeanTweenType.easeInOutBounce);
    public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setEaseInOutBack() => setEase(LeanTweenType.easeInOutBack);
    public LTDescr setEaseInElastic() => setEase(LeanTweenType.easeInElastic);
    public LTDescr setEaseOutElastic() => setEase(LeanTweenType.easeOutElastic);
    public LTDescr setEaseInOutElastic() => setEase(LeanTweenType.easeInOutElastic);

    // One frame: returns true when the tween has finished.
    internal bool Step(float dt)
    {
        if (isPaused) return false;
        if (delay > 0f) { delay -= dt; if (delay > 0f) return false; dt = -delay; delay = 0f; }
        if (!started) { started = true; init?.Invoke(); }
        passed += dt;
        float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        float r = reversed ? 1f - ratio : ratio;
        float e = curve != null ? curve.Evaluate(r) : LeanTween.Ease(tweenType, r);
        apply?.Invoke(e);
        onUpdate?.Invoke(valueMap != null ? valueMap(e) : e);
        if (ratio < 1f) return false;
        if (loopType == LeanTweenType.pingPong && loopCount != 0 && time > 0f)
        {
            if (loopCount > 0) loopCount--;
            reversed = !reversed; passed = 0f;
            return false;
        }
        onComplete?.Invoke();
        return true;
    }
}

public class LTSeq
{
    float totalDelay;
    public LTSeq append(LTDescr tween) { tween.delay += totalDelay; totalDelay += tween.time; return this; }
    public LTSeq append(float delay) { totalDelay += delay; return this; }
    // The callback runs when the sequence reaches this point.
    public LTSeq append(Action callback) { LeanTween.delayedCall(totalDelay, callback); return this; }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LeanTween()
    {
        EngineHost.EarlyUpdate += Update;
        EngineHost.Resetting += tweens.Clear;
    }

    // Steps every tween once per engine frame; tweens whose object was destroyed are dropped.
    static void Update()
    {
        foreach (var t in tweens.ToArray())
        {
            bool gone = t.trans == null && !ReferenceEquals(t.trans, null);
            if (gone || t.Step(Time.deltaTime)) tweens.Remove(t);
        }
    }

    static LTDescr Add(GameObject go, float time, Action init, Action<float> apply)
    {
        var d = new LTDescr { trans = go, time = time, init = init, apply = apply };
        tweens.Add(d);
        return d;
    }

    public static LTSeq sequence() => new LTSeq();
    internal static LTDescr delayedCall(float delay, Action callback) => Add(null, 0f, null, null).setDelay(delay).setOnComplete(callback);

    // The value reaches setOnUpdate's callback.
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var d = Add(gameObject, time, null, null);
        d.valueMap = e => from + (to - from) * e;
        return d;
    }
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => Add(gameObject, time, null, e => callOnUpdate(from + (to - from) * e));
    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
        => Add(gameObject, time, null, e => callOnUpdate(from + (to - from) * e));
    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
        => Add(gameObject, time, null, e => callOnUpdate(from + (to - from) * e));

    static LTDescr Tween(GameObject go, float time, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> target)
    {
        Vector3 from = default, to = default;
        return Add(go, time, () => { from = get(); to = target(from); }, e => set(from + (to - from) * e));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    { var t = gameObject.transform; return Tween(gameObject, time, () => t.position, v => t.position = v, f => to); }
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
        => Tween(rectTrans.gameObject, time, () => rectTrans.anchoredPosition3D, v => rectTrans.anchoredPosition3D = v, f => to);
    public static LTDescr moveY(GameObject gameObject, float to, float time)
    { var t = gameObject.transform; return Tween(gameObject, time, () => t.position, v => t.position = v, f => new Vector3(f.x, to, f.z)); }
    public static LTDescr moveY(RectTransform rectTrans, float to, float time)
        => Tween(rectTrans.gameObject, time, () => rectTrans.anchoredPosition3D, v => rectTrans.anchoredPosition3D = v, f => new Vector3(f.x, to, f.z));
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time)
    { var t = gameObject.transform; return Tween(gameObject, time, () => t.localPosition, v => t.localPosition = v, f => new Vector3(f.x, f.y, to)); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    { var t = gameObject.transform; return Tween(gameObject, time, () => t.localScale, v => t.localScale = v, f => to); }
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    { var t = gameObject.transform; return Tween(gameObject, time, () => t.localEulerAngles, v => t.localEulerAngles = v, f => to); }
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = 0f;
        return Add(canvasGroup.gameObject, time, () => from = canvasGroup.alpha, e => { if (canvasGroup != null) canvasGroup.alpha = from + (to - from) * e; });
    }

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(t => t.trans == gameObject);
    public static void pause(GameObject gameObject) { foreach (var t in tweens) if (t.trans == gameObject) t.isPaused = true; }
    public static void resume(GameObject gameObject) { foreach (var t in tweens) if (t.trans == gameObject) t.isPaused = false; }

    // Robert Penner's easing equations on t in [0, 1].
    internal static float Ease(LeanTweenType type, float t)
    {
        const float s = 1.70158f, s2 = s * 1.525f;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < .5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: { var u = t - 1f; return u * u * u + 1f; }
            case LeanTweenType.easeInOutCubic: return t < .5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case LeanTweenType.easeInQuart: return t * t * t * t;
            case LeanTweenType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
            case LeanTweenType.easeInOutQuart: return t < .5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
            case LeanTweenType.easeInOutQuint: return t < .5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo: return t <= 0f ? 0f : t >= 1f ? 1f : t < .5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeInOutCirc: return t < .5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
            case LeanTweenType.easeInBounce: return 1f - Bounce(1f - t);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInOutBounce: return t < .5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
            case LeanTweenType.easeOutBack: { var u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
            case LeanTweenType.easeInOutBack: return t < .5f ? (4f * t * t * ((s2 + 1f) * 2f * t - s2)) / 2f : (Mathf.Pow(2f * t - 2f, 2f) * ((s2 + 1f) * (t * 2f - 2f) + s2) + 2f) / 2f;
            case LeanTweenType.easeInElastic: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
            case LeanTweenType.easeOutElastic: return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - .75f) * (2f * Mathf.PI / 3f)) + 1f;
            case LeanTweenType.easeInOutElastic:
                if (t <= 0f || t >= 1f) return t;
                { const float c = 2f * Mathf.PI / 4.5f; return t < .5f ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * c)) / 2f : Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * c) / 2f + 1f; }
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + .75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + .9375f; }
        t -= 2.625f / d; return n * t * t + .984375f;
    }
}
