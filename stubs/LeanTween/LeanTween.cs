// Stand-in for LeanTween (global namespace): tweens that move transforms, alphas and values on game time,
// advanced by one hidden LeanTween object's Update on Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easing equations and loop types.
/// </summary>
public enum LeanTweenType
{
    /// <summary>
    /// The enum has fewer ease types than LeanTween's own, so names such as easeInOutCubic or
    /// easeInBounce do not compile against this stub.
    /// </summary>
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInSine, easeOutSine,
    easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInBack, easeOutBack,
    easeOutBounce, easeOutElastic, easeSpring, once, clamp, pingPong
}

/// <summary>
/// A path of cubic Bezier curves, four points each: start, end control, start control, end (LeanTween's order).
/// </summary>
public class LTBezierPath
{
    private readonly Vector3[] pts;

    public LTBezierPath(Vector3[] pts_)
    {
        pts = pts_;
    }

    /// <summary>
    /// The point at ratio (0..1) of the whole path; each curve takes an equal share.
    /// </summary>
    public Vector3 point(float ratio)
    {
        int count = pts.Length / 4;
        if (count == 0)
        {
            return pts.Length > 0 ? pts[0] : Vector3.zero;
        }
        // LeanTween's own bezier path gives each curve a share of the ratio in proportion to its
        // length, which keeps the speed even. Here every curve gets the same share: with two
        // curves, ratio 0.25 is the middle of the first curve, however short that curve is.
        float f = Math.Clamp(ratio, 0f, 1f) * count;
        int k = Math.Min((int)f, count - 1);
        float t = f - k, u = 1f - t;
        return pts[4 * k] * (u * u * u) + pts[4 * k + 2] * (3f * u * u * t) + pts[4 * k + 1] * (3f * u * t * t) + pts[4 * k + 3] * (t * t * t);
    }
}

/// <summary>
/// One tween: what it moves, its timing, loops and callbacks.
/// </summary>
public class LTDescr
{
    internal enum Kind { Move, MoveLocal, MoveX, MoveY, MoveLocalX, MoveLocalY, MoveSpline, MoveBezier, Scale, ScaleX, ScaleY, RotateAroundLocal, Alpha, AlphaSprite, Value, ValueColor, Callback }

    private static int lastId;

    /// <summary>
    /// Seconds of the tween run so far (within the current loop).
    /// </summary>
    public float passed;

    internal GameObject target;
    internal bool hasTarget;
    internal bool removed;
    internal Kind kind;
    internal float time;
    internal Vector3 from, to, axis;
    internal Color fromColor, toColor;
    internal Vector3[] spline;
    internal LTBezierPath bezier;
    internal tk2dBaseSprite sprite;
    internal Action<Color> onUpdateColor;
    private float delay;
    private LeanTweenType ease = LeanTweenType.linear;
    private LeanTweenType loopType = LeanTweenType.once;
    private int loopCount;
    private float direction = 1f;
    private float overshoot = 1f;
    private bool paused, started, fromSet, orient2d, dontDestroyOnClearAll;
    private Quaternion origRotation;
    private Action<float> onUpdate;
    private Action onComplete;
    private Action<object> onCompleteObject;
    private object onCompleteParam;

    internal LTDescr(GameObject target, Kind kind, float time)
    {
        this.target = target;
        hasTarget = !ReferenceEquals(target, null);
        this.kind = kind;
        this.time = time;
        uniqueId = ++lastId;
    }

    /// <summary>
    /// The tween's id (the same as uniqueId), for LeanTween.cancel(gameObject, id).
    /// </summary>
    public int id
    {
        get { return uniqueId; }
    }

    public int uniqueId { get; private set; }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setRepeat(int repeat)
    {
        loopCount = repeat;
        if (loopType == LeanTweenType.once && (repeat > 1 || repeat < 0))
        {
            loopType = LeanTweenType.clamp;
        }
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        loopType = LeanTweenType.pingPong;
        loopCount = loopCount == 0 ? -1 : loopCount;
        return this;
    }

    public LTDescr setLoopClamp()
    {
        loopType = LeanTweenType.clamp;
        loopCount = loopCount == 0 ? -1 : loopCount;
        return this;
    }

    public LTDescr setFrom(Vector3 from)
    {
        this.from = from;
        fromSet = true;
        return this;
    }

    public LTDescr setOvershoot(float overshoot)
    {
        this.overshoot = overshoot;
        return this;
    }

    public LTDescr setOrientToPath2d(bool doesOrient2d)
    {
        orient2d = doesOrient2d;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        onCompleteObject = null;
        return this;
    }

    /// <summary>
    /// The callback gets onCompleteParam (kept from setOnCompleteParam when none is given here). The optional
    /// parameter makes setOnComplete(delegate { ... }) pick the Action overload.
    /// </summary>
    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam = null)
    {
        onCompleteObject = onComplete;
        this.onComplete = null;
        if (onCompleteParam != null)
        {
            this.onCompleteParam = onCompleteParam;
        }
        return this;
    }

    public LTDescr setOnCompleteParam(object onCompleteParam)
    {
        this.onCompleteParam = onCompleteParam;
        return this;
    }

    public void setDontDestroyOnClearAll(bool dontDestroy)
    {
        dontDestroyOnClearAll = dontDestroy;
    }

    public LTDescr pause()
    {
        paused = true;
        return this;
    }

    public LTDescr resume()
    {
        paused = false;
        return this;
    }

    internal void CallOnComplete()
    {
        if (onComplete != null)
        {
            onComplete();
        }
        else if (onCompleteObject != null)
        {
            onCompleteObject(onCompleteParam);
        }
    }

    /// <summary>
    /// Advances the tween by dt; true when it has ended (its completion is then the caller's to call).
    /// </summary>
    internal bool Tick(float dt)
    {
        if (paused)
        {
            return false;
        }
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f)
            {
                return false;
            }
            dt = -delay;
            delay = 0f;
        }
        if (!started)
        {
            started = true;
            Init();
        }
        passed += dt * direction;
        bool finished = time <= 0f || (direction > 0f ? passed >= time : passed <= 0f);
        float ratio = time <= 0f ? (direction > 0f ? 1f : 0f) : Math.Clamp(passed / time, 0f, 1f);
        Apply(Ease(ease, ratio, overshoot));
        if (!finished)
        {
            return false;
        }
        if (loopType == LeanTweenType.once || loopCount == 1)
        {
            return true;
        }
        if (loopCount > 1)
        {
            loopCount--;
        }
        if (loopType == LeanTweenType.pingPong)
        {
            direction = -direction;
        }
        else
        {
            passed = 0f;
        }
        return false;
    }

    private void Init()
    {
        Transform t = hasTarget ? target.transform : null;
        Vector3 v = from;
        switch (kind)
        {
            case Kind.Move: v = t.position; break;
            case Kind.MoveLocal: v = t.localPosition; break;
            case Kind.MoveX: v.x = t.position.x; break;
            case Kind.MoveY: v.x = t.position.y; break;
            case Kind.MoveLocalX: v.x = t.localPosition.x; break;
            case Kind.MoveLocalY: v.x = t.localPosition.y; break;
            case Kind.Scale: v = t.localScale; break;
            case Kind.ScaleX: v.x = t.localScale.x; break;
            case Kind.ScaleY: v.x = t.localScale.y; break;
            case Kind.RotateAroundLocal: origRotation = t.localRotation; break;
            case Kind.AlphaSprite: v.x = sprite.color.a; break;
            case Kind.Alpha: v.x = LeanTween.GetAlpha(target); break;
        }
        if (!fromSet)
        {
            from = v;
        }
    }

    private void Apply(float e)
    {
        Transform t = hasTarget ? target.transform : null;
        Vector3 v = from + (to - from) * e;
        switch (kind)
        {
            case Kind.Move: t.position = v; break;
            case Kind.MoveLocal: t.localPosition = v; break;
            case Kind.MoveX: t.position = new Vector3(v.x, t.position.y, t.position.z); break;
            case Kind.MoveY: t.position = new Vector3(t.position.x, v.x, t.position.z); break;
            case Kind.MoveLocalX: t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z); break;
            case Kind.MoveLocalY: t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z); break;
            case Kind.Scale: t.localScale = v; break;
            case Kind.ScaleX: t.localScale = new Vector3(v.x, t.localScale.y, t.localScale.z); break;
            case Kind.ScaleY: t.localScale = new Vector3(t.localScale.x, v.x, t.localScale.z); break;
            case Kind.RotateAroundLocal: t.localRotation = origRotation * Quaternion.AngleAxis(v.x, axis); break;
            case Kind.Alpha: LeanTween.SetAlpha(target, v.x); break;
            case Kind.AlphaSprite:
                Color c = sprite.color;
                sprite.color = new Color(c.r, c.g, c.b, v.x);
                break;
            case Kind.MoveSpline:
            case Kind.MoveBezier:
                t.position = PathPoint(e);
                if (orient2d && e + 0.001f <= 1f)
                {
                    Vector3 d = PathPoint(e + 0.001f) - t.position;
                    t.eulerAngles = new Vector3(0f, 0f, MathF.Atan2(d.y, d.x) * 180f / MathF.PI);
                }
                break;
            case Kind.ValueColor:
                Color a = fromColor, b = toColor;
                onUpdateColor?.Invoke(new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e));
                break;
        }
        if (onUpdate != null && kind != Kind.ValueColor && kind != Kind.Callback)
        {
            onUpdate(v.x);
        }
    }

    /// <summary>
    /// A point on the Bezier path, or on the Catmull-Rom spline through points 1..n-2 (0 and n-1 only steer).
    /// </summary>
    private Vector3 PathPoint(float ratio)
    {
        if (bezier != null)
        {
            return bezier.point(ratio);
        }
        Vector3[] p = spline;
        int sections = p.Length - 3;
        if (sections < 1)
        {
            return p[Math.Min(1, p.Length - 1)];
        }
        // LeanTween's own spline spreads the ratio by distance, so speed along it is even. Here
        // each section between two points gets an equal share of the ratio, so a long section is
        // crossed faster than a short one.
        float f = Math.Clamp(ratio, 0f, 1f) * sections;
        int k = Math.Min((int)f, sections - 1);
        float u = f - k;
        Vector3 a = p[k], b = p[k + 1], c = p[k + 2], d = p[k + 3];
        return (b * 2f + (c - a) * u + (a * 2f - b * 5f + c * 4f - d) * (u * u) + (b * 3f - a - c * 3f + d) * (u * u * u)) * 0.5f;
    }

    /// <summary>
    /// The eased progress (0 at the start, 1 at the end) for a linear progress t.
    /// </summary>
    internal static float Ease(LeanTweenType type, float t, float overshoot)
    {
        const float HalfPi = MathF.PI / 2f;
        float s = 1.70158f * overshoot, u = t - 1f;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return -t * (t - 2f);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return u * u * u + 1f;
            case LeanTweenType.easeInSine: return 1f - MathF.Cos(t * HalfPi);
            case LeanTweenType.easeOutSine: return MathF.Sin(t * HalfPi);
            case LeanTweenType.easeInOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * u);
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - MathF.Sqrt(MathF.Max(0f, 1f - t * t));
            case LeanTweenType.easeOutCirc: return MathF.Sqrt(MathF.Max(0f, 1f - u * u));
            case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
            case LeanTweenType.easeOutBack: return u * u * ((s + 1f) * u + s) + 1f;
            case LeanTweenType.easeOutBounce:
                if (t < 1f / 2.75f)
                {
                    return 7.5625f * t * t;
                }
                if (t < 2f / 2.75f)
                {
                    t -= 1.5f / 2.75f;
                    return 7.5625f * t * t + 0.75f;
                }
                if (t < 2.5f / 2.75f)
                {
                    t -= 2.25f / 2.75f;
                    return 7.5625f * t * t + 0.9375f;
                }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            case LeanTweenType.easeOutElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                const float Period = 0.3f;
                return overshoot * MathF.Pow(2f, -10f * t) * MathF.Sin((t - Period / 4f) * 2f * MathF.PI / Period) + 1f;
            case LeanTweenType.easeSpring:
                return (MathF.Sin(t * MathF.PI * (0.2f + 2.5f * t * t * t)) * MathF.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            default: return t;
        }
    }
}

/// <summary>
/// Starts and cancels tweens. One instance lives on a hidden object (made on first use, again after it is
/// destroyed) and advances every tween in its Update; a tween whose object was destroyed is dropped.
/// </summary>
public class LeanTween : MonoBehaviour
{
    private static LeanTween instance;
    private readonly List<LTDescr> tweens = new List<LTDescr>();

    private static LeanTween Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("~LeanTween");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<LeanTween>();
            }
            return instance;
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (tween.removed)
            {
                continue;
            }
            if ((tween.hasTarget && tween.target == null) || (tween.kind == LTDescr.Kind.AlphaSprite && tween.sprite == null))
            {
                tween.removed = true;
                continue;
            }
            if (tween.Tick(dt))
            {
                tween.removed = true;
                tween.CallOnComplete();
            }
        }
        tweens.RemoveAll(t => t.removed);
    }

    private static LTDescr Push(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
    {
        LTDescr tween = new LTDescr(gameObject, kind, time) { to = to };
        Instance.tweens.Add(tween);
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Push(gameObject, LTDescr.Kind.Move, to, time);
    }

    public static LTDescr move(GameObject gameObject, LTBezierPath to, float time)
    {
        LTDescr tween = Push(gameObject, LTDescr.Kind.MoveBezier, Vector3.zero, time);
        tween.bezier = to;
        return tween;
    }

    public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
    {
        LTDescr tween = Push(gameObject, LTDescr.Kind.MoveSpline, Vector3.zero, time);
        tween.spline = to;
        return tween;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Push(gameObject, LTDescr.Kind.MoveLocal, to, time);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.MoveY, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Push(gameObject, LTDescr.Kind.Scale, to, time);
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.ScaleX, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.ScaleY, new Vector3(to, 0f, 0f), time);
    }

    /// <summary>
    /// Turns the object by add degrees about its local axis over time.
    /// </summary>
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr tween = Push(gameObject, LTDescr.Kind.RotateAroundLocal, new Vector3(add, 0f, 0f), time).setFrom(Vector3.zero);
        tween.axis = axis;
        return tween;
    }

    /// <summary>
    /// Fades the alpha of the object's NGUI widgets/panels and tk2d sprites and text meshes.
    /// </summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        // LeanTween's own alpha fades the colour alpha of the object's renderer materials. This
        // stub writes only to the UIRect, tk2dBaseSprite and tk2dTextMesh components on the object
        // itself. When the object has none of these, GetAlpha starts the fade from 1.
        return Push(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time);
    }

    /// <summary>
    /// Fades a tk2d sprite's color alpha to 'to' on a 0..255 scale.
    /// </summary>
    public static LTDescr alphaSprite(tk2dBaseSprite sprite, int to, float time)
    {
        LTDescr tween = Push(sprite.gameObject, LTDescr.Kind.AlphaSprite, new Vector3(to / 255f, 0f, 0f), time);
        tween.sprite = sprite;
        return tween;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Push(gameObject, LTDescr.Kind.Value, new Vector3(to, 0f, 0f), time).setFrom(new Vector3(from, 0f, 0f));
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
    {
        LTDescr tween = Push(gameObject, LTDescr.Kind.ValueColor, Vector3.zero, time);
        tween.fromColor = from;
        tween.toColor = to;
        tween.onUpdateColor = callOnUpdate;
        return tween;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Push(null, LTDescr.Kind.Callback, Vector3.zero, delayTime).setOnComplete(callback);
    }

    /// <summary>
    /// The same with the callback first, as some scripts call it.
    /// </summary>
    public static LTDescr delayedCall(Action callback, float delayTime)
    {
        return delayedCall(delayTime, callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Push(gameObject, LTDescr.Kind.Callback, Vector3.zero, delayTime).setOnComplete(callback);
    }

    /// <summary>
    /// The same with the callback before the delay, as some scripts call it.
    /// </summary>
    public static LTDescr delayedCall(GameObject gameObject, Action callback, float delayTime)
    {
        return delayedCall(gameObject, delayTime, callback);
    }

    /// <summary>
    /// Stops every tween of the object without calling their completions.
    /// </summary>
    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    /// <summary>
    /// Stops every tween of the object; with callOnComplete their completions are called.
    /// </summary>
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (instance == null)
        {
            return;
        }
        foreach (LTDescr tween in instance.tweens.ToArray())
        {
            if (!tween.removed && tween.hasTarget && ReferenceEquals(tween.target, gameObject))
            {
                tween.removed = true;
                if (callOnComplete)
                {
                    tween.CallOnComplete();
                }
            }
        }
    }

    public static void cancel(GameObject gameObject, int uniqueId)
    {
        cancel(gameObject, uniqueId, false);
    }

    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete)
    {
        if (instance == null)
        {
            return;
        }
        LTDescr tween = instance.tweens.Find(t => !t.removed && t.uniqueId == uniqueId && ReferenceEquals(t.target, gameObject));
        if (tween != null)
        {
            tween.removed = true;
            if (callOnComplete)
            {
                tween.CallOnComplete();
            }
        }
    }

    internal static float GetAlpha(GameObject go)
    {
        UIRect rect = go.GetComponent<UIRect>();
        if (rect != null)
        {
            return rect.alpha;
        }
        tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
        if (sprite != null)
        {
            return sprite.color.a;
        }
        tk2dTextMesh text = go.GetComponent<tk2dTextMesh>();
        return text != null ? text.color.a : 1f;
    }

    internal static void SetAlpha(GameObject go, float a)
    {
        foreach (UIRect rect in go.GetComponents<UIRect>())
        {
            rect.alpha = a;
        }
        foreach (tk2dBaseSprite sprite in go.GetComponents<tk2dBaseSprite>())
        {
            Color c = sprite.color;
            sprite.color = new Color(c.r, c.g, c.b, a);
        }
        foreach (tk2dTextMesh text in go.GetComponents<tk2dTextMesh>())
        {
            Color c = text.color;
            text.color = new Color(c.r, c.g, c.b, a);
        }
    }
}
