/*
 * Draws a dotted aiming line from the gun along a path found by circle casts that can bounce off
 * borders, using a fixed pool of 20 dot sprites. TraceUpdate recomputes the path points into the
 * trace array through recursive AddTracePoint calls. While the line is visible, BuildTrace runs on
 * every other InstancesManager.OnUpdate call and lays the pooled dots along that path with a
 * scrolling offset, a scale and a fade. Show and Hide tween alphaCoeff, which BuildTrace
 * multiplies into every dot's alpha. When the laser is enabled, the line is hidden and Show does
 * nothing until the laser is disabled again.
 */
using UnityEngine;


public class AimTracer : MonoBehaviourEx
{
    private const int maxTraceCount = 100;
    private const int dotsCount = 20;

    public GameObject aimDotTemplate;
    public LayerMask ignoreLayers;

    private int traceCount;
    private bool isLaserEnabled;
    private bool isVisible;

    /// <summary>
    /// This is the spacing between dots along the path. It gives maxLength = 20 * 26 = 520 units.
    /// </summary>
    private float dotsDeltaDistance = 26;
    private float dotsSpeed = 40;
    /// <summary>
    /// 24 / 2 is integer division giving 12. Awake overwrites it with Ball.circleRadius.
    /// </summary>
    private float radius = 24 / 2;
    public static AimTracer inst;

    /// <summary>
    /// trace[0] is the gun's mount point and each later entry is a cast contact point. Only the
    /// first traceCount entries are valid.
    /// </summary>
    private Vector2[] trace = new Vector2[maxTraceCount];
    public Ball traceBallTarget;

    /// <summary>
    /// This flag flips on every OnUpdate call, so BuildTrace runs only on alternate calls.
    /// </summary>
    private bool oddFrame;

    private string dotsSpriteName = string.Empty;
    private tk2dBaseSprite[] dotsPool = new tk2dBaseSprite[dotsCount];
    /// <summary>
    /// Hide(true) sets this. Until Show(true) clears it, every non-permanent Show returns early.
    /// </summary>
    private bool permanentHide;

    /// <summary>
    /// Show and Hide tween this multiplier between 0 and 1. It scales every dot's alpha in
    /// BuildTrace.
    /// </summary>
    private float alphaCoeff;

    private bool canBounce = true;

    private float maxLength
    {
        get { return dotsCount * dotsDeltaDistance; }
    }

    public bool CanBounce
    {
        get { return canBounce; }
        set { canBounce = value; }
    }


    protected override void Awake()
    {
        base.Awake();

        inst = this;

        radius = Ball.circleRadius;

        // The template itself becomes pool slot 0. The clones share its parent, so their
        // localPosition values are in the same space.
        dotsPool[0] = aimDotTemplate.Sprite();
        for (int i = 1; i < dotsCount; i++)
        {
            GameObject dotObject = Instantiate(aimDotTemplate);
            dotObject.transform.parent = aimDotTemplate.transform.parent;
            dotsPool[i] = dotObject.Sprite();
        }

        InstancesManager.OnUpdate += OnUpdate;
    }

    void Start()
    {
        // These subscriptions are made in Start and rely on LaserTracer.inst being assigned by
        // then.
        LaserTracer.inst.OnEnabled += OnLaserEnabled;
        LaserTracer.inst.OnDisabled += OnLaserDisabled;
    }

    private void OnLaserEnabled()
    {
        isLaserEnabled = true;
        Hide();
    }

    private void OnLaserDisabled()
    {
        isLaserEnabled = false;
    }

    void OnUpdate()
    {
        if (oddFrame)
        {
            oddFrame = false;
            return;
        }

        if (isVisible)
        {
            BuildTrace();
        }

        oddFrame = true;
    }

    public void TraceUpdate()
    {
        // Starting at 1 keeps trace[0] for the mount point, so AddTracePoint appends from index 1.
        // Clearing the target stops a ball found by an earlier cast from tinting the dots.
        traceCount = 1;
        traceBallTarget = null;

        trace[0] = Gun.inst.shellMountPoint.position;
        AddTracePoint(trace[0], Gun.inst.gunTransform.up);

        // The dot colour can depend on the traceBallTarget found by the cast, so this must run
        // after AddTracePoint.
        UpdateTraceColor();
    }

    private void BuildTrace()
    {
        int currentPointNo = 0;
        int dotsUsed = 0;

        float segmentStartLength = 0;

        // The offset grows by 40 units per second and wraps within [0, 26), so the dots appear to
        // flow. For example, at time 1.0 the result is 40 mod 26 = 14, and the first dot sits 14
        // units from the muzzle.
        float nextDotPointDistance = Mathf.Repeat(Time.time * dotsSpeed, dotsDeltaDistance);
        float dotLength = nextDotPointDistance;

        // dotLength is a dot's distance along the whole path, and segmentStartLength is the path
        // length before the current segment. Their difference is how far the dot lies into this
        // segment.
        while (currentPointNo < traceCount - 1 && dotsUsed < dotsCount)
        {
            Vector2 v1 = trace[currentPointNo];
            Vector2 v2 = trace[currentPointNo + 1];
            Vector2 dotPos = Vector2.MoveTowards(v1, v2, dotLength - segmentStartLength);

            // MoveTowards stops at v2, so reaching v2 means the dot lies beyond this segment. The
            // loop then moves to the next segment without placing a dot. A dot landing exactly on
            // v2 is treated the same way.
            if (dotPos == v2)
            {
                currentPointNo++;
                segmentStartLength += Vector2.Distance(v1, v2);
            }
            else
            {
                tk2dBaseSprite dot = dotsPool[dotsUsed];
                dot.gameObject.SetActive(true);
                dot.transform.localPosition = new Vector3(dotPos.x, dotPos.y, 0);
                // Scale shrinks linearly from 0.7 at the muzzle to 0.35 at maxLength. For example,
                // dotLength 260 gives 0.7 - 0.5 * 0.35 = 0.525.
                dot.scale = Vector3.one * (0.7f - (dotLength / maxLength) * 0.35f);
                // Alpha rises from 0 to 1 over the first 13 units, so the newest dot fades in. For
                // example, dotLength 6.5 gives alpha 0.5.
                float alpha = Mathf.Clamp(((dotLength / dotsDeltaDistance) * 2), 0, 1);

                dot.SetAlpha(alpha * alphaCoeff);

                dotLength += dotsDeltaDistance;
                dotsUsed++;
            }
        }

        // Pool dots left over once the path runs out are deactivated.
        for (int i = dotsUsed; i < dotsCount; i++)
        {
            dotsPool[i].gameObject.SetActive(false);
        }
    }

    private void AddTracePoint(Vector2 startPoint, Vector2 direct)
    {
        // Inverting the mask makes the cast hit every layer except the ignored ones.
        int layerMask = ~ignoreLayers.value;
        RaycastHit2D hit = Physics2D.CircleCast(startPoint, radius, direct, Mathf.Infinity, layerMask);

        if (hit.collider != null)
        {
            // This point is the contact point pushed out along the normal by 1.1 radii. The next
            // cast starts from here, a little clear of the surface that was hit.
            Vector2 pointOfCollisionBorder = hit.point + hit.normal * radius * 1.1f;
            trace[traceCount++] = pointOfCollisionBorder;

            // Only colliders tagged Border continue the path. Checking traceCount against 100
            // before recursing keeps the next write inside the array.
            if (hit.collider.tag == "Border" && canBounce && traceCount < maxTraceCount)
            {
                AddTracePoint(pointOfCollisionBorder, Reflect(direct, hit.normal));
            }

            // A hit tagged Ball is recorded as the target that GetDotsSpriteName may use for the
            // dot colour.
            if (hit.collider.tag == "Ball")
            {
                traceBallTarget = hit.collider.GetComponent<Ball>();
            }
        }
    }

    private Vector2 Reflect(Vector2 v, Vector2 n)
    {
        // This is mirror reflection, v - 2(n·v)n, which expects n to be a unit normal. For
        // example, v (1,-1) with n (0,1) becomes (1,1).
        return v - 2 * Vector2.Dot(n, v) * n;
    }

    public void Hide(bool permanent = false)
    {
        // The permanent flag is set even when the line is already hidden, because the early return
        // happens only inside Hide(float).
        Hide(0.25f);

        if (permanent)
        {
            permanentHide = true;
        }
    }

    public void Hide(float time)
    {
        if (!isVisible)
        {
            return;
        }

        // Cancelling first stops a running Show tween from fighting this one over alphaCoeff.
        LeanTween.cancel(gameObject);

        // Each tween step rebuilds the dots, because OnUpdate stops calling BuildTrace once
        // isVisible is false. The last step, at 0, leaves the dots fully transparent.
        LeanTween.value(gameObject, (val) =>
        {
            alphaCoeff = val;
            BuildTrace();
        }
        , alphaCoeff, 0f, time);

        // isVisible turns false at once while the fade keeps running, so a Show during the fade
        // starts a new tween from the current alphaCoeff.
        isVisible = false;
    }

    public void Show(bool permanent = false)
    {
        // Show(true) clears the permanent hide and continues. A plain Show is refused while the
        // permanent hide is set.
        if (permanent)
        {
            permanentHide = false;
        }
        else
        {
            if (permanentHide)
            {
                return;
            }
        }

        if (isVisible)
        {
            return;
        }

        // When Gun.inst is null, these two gun checks let the call through.
        if (Gun.inst != null && !Gun.inst.IsEnabled)
        {
            return;
        }

        if (Gun.inst != null && Gun.inst.shell == null)
        {
            return;
        }

        if (isLaserEnabled)
        {
            return;
        }

        if (MPGame.inst.isFlowerRain)
        {
            return;
        }

        // This tween only changes alphaCoeff. The dots follow because OnUpdate builds the trace
        // while isVisible is true.
        isVisible = true;
        UpdateTraceColor();

        LeanTween.cancel(gameObject);

        LeanTween.value(gameObject, (val) =>
        {
            alphaCoeff = val;
        }
        , alphaCoeff, 1f, 0.15f);

    }

    public void UpdateTraceColor()
    {
        // Sprites are reassigned only when the chosen name differs from the current one, so a
        // repeated call with the same result costs nothing.
        string nextSpriteName = GetDotsSpriteName();
        if (dotsSpriteName != nextSpriteName)
        {
            dotsSpriteName = nextSpriteName;
            for (int i = 0; i < dotsCount; i++)
            {
                dotsPool[i].SetSprite(nextSpriteName);
            }
        }
    }

    private string GetDotsSpriteName()
    {
        // A Hameleon shell aimed at a FlowerBall that is not under a field of force takes that
        // ball's flower id for its dot colour.
        if ((Gun.inst.shell is Hameleon) && traceBallTarget != null && traceBallTarget is FlowerBall && !traceBallTarget.IsUnderFieldOfForce)
        {
            return "AimDot" + ((FlowerBall)traceBallTarget).flowerId;
        }

        if (Gun.inst.shell != null && Gun.inst.shell.isFlower)
        {
            // A shell flagged isFlower is cast to FlowerBall to read its flower id.
            return "AimDot" + ((FlowerBall)Gun.inst.shell).flowerId;
        }

        return "AimDotNeutral";
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        inst = null;

        // Unsubscribing stops the manager from calling OnUpdate on the destroyed object.
        InstancesManager.OnUpdate -= OnUpdate;
    }
}
