// Stand-in for the LeanTween plug-in, written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () => from = go.transform.position, v => go.transform.position = from + (to - from) * v);
    }

    public static LTDescr moveY(GameObject go, float to, float time)
    {
        float from = 0;
        Transform t = go.transform;
        return Add(go, time, () => from = t.position.y, v => t.position = new Vector3(t.position.x, from + (to - from) * v, t.position.z));
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        float from = 0;
        Transform t = go.transform;
        return Add(go, time, () => from = t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, from + (to - from) * v, t.localPosition.z));
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () => from = go.transform.localScale, v => go.transform.localScale = from + (to - from) * v);
    }

    // About an axis in world space.
    public static LTDescr rotateAround(GameObject go, Vector3 axis, float angle, float time)
    {
        Quaternion from = default;
        return Add(go, time, () => from = go.transform.rotation, v => go.transform.rotation = new Quaternion(Quaternion.AngleAxis(angle * v, axis).N * from.N));
    }

    // About an axis in the object's own space.
    public static LTDescr rotateAroundLocal(GameObject go, Vector3 axis, float angle, float time)
    {
        Quaternion from = default;
        return Add(go, time, () => from = go.transform.rotation, v => go.transform.rotation = new Quaternion(from.N * Quaternion.AngleAxis(angle * v, axis).N));
    }

    static LTDescr Add(GameObject go, float time, Action begin, Action<float> apply)
    {
        LTDescr d = new LTDescr { target = go, time = time, begin = begin, apply = apply };
        tweens.Add(d);
        return d;
    }

    // Once a frame, in creation order; a tween on a destroyed object is dropped.
    internal static void Update()
    {
        // Tweens move only when this Update is called; real LeanTween advances them by itself each
        // frame from a hidden object it creates.
        foreach (LTDescr t in tweens.ToArray())
        {
            if (t.target == null || !t.Step(Time.deltaTime)) tweens.Remove(t);
        }
    }
}

public static class LeanTweenExtensions
{
    public static LTDescr LeanMove(this Transform transform, Vector3 to, float time) => LeanTween.move(transform.gameObject, to, time);
    public static LTDescr LeanMoveY(this Transform transform, float to, float time) => LeanTween.moveY(transform.gameObject, to, time);
}

public class LTDescr
{
    internal GameObject target;
    internal float time;
    internal Action begin;
    internal Action<float> apply;
    Func<float, float> ease = p => p;
    float elapsed;
    int loops;
    bool pingPong, started, back;
    Action onComplete;

    public LTDescr setEaseInQuint() => Ease(p => p * p * p * p * p);
    public LTDescr setEaseOutQuint() => Ease(p => 1 - MathF.Pow(1 - p, 5));
    public LTDescr setEaseInOutCubic() => Ease(p => p < 0.5f ? 4 * p * p * p : 1 - MathF.Pow(2 - 2 * p, 3) / 2);
    public LTDescr setEaseInQuad() => Ease(p => p * p);
    public LTDescr setEaseOutBounce() => Ease(Bounce);

    // loops round trips there and back; -1 for ever.
    public LTDescr setLoopPingPong(int loops = -1)
    {
        pingPong = true;
        this.loops = loops;
        return this;
    }

    // Restarts from the start for ever.
    public LTDescr setLoopClamp()
    {
        loops = -1;
        return this;
    }

    public LTDescr setOnComplete(Action action)
    {
        onComplete = action;
        return this;
    }

    LTDescr Ease(Func<float, float> f)
    {
        ease = f;
        return this;
    }

    static float Bounce(float p)
    {
        const float n = 7.5625f, d = 2.75f;
        if (p < 1 / d) return n * p * p;
        if (p < 2 / d) return n * (p -= 1.5f / d) * p + 0.75f;
        if (p < 2.5f / d) return n * (p -= 2.25f / d) * p + 0.9375f;
        return n * (p -= 2.625f / d) * p + 0.984375f;
    }

    // Advances one frame; false once the tween has ended.
    internal bool Step(float dt)
    {
        if (!started) begin();
        started = true;
        elapsed += dt;
        float p = time <= 0 ? 1 : Math.Min(elapsed / time, 1);
        apply(ease(back ? 1 - p : p));
        if (p < 1) return true;
        elapsed = 0;
        if (pingPong)
        {
            back = !back;
            if (back || loops < 0 || --loops > 0) return true;
        }
        else if (loops < 0)
        {
            return true;
        }
        onComplete?.Invoke();
        return false;
    }
}
