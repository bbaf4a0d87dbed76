/*
 * Runs a timed laser aim line. Enable starts a Timer for the player's laser duration, hooks pause,
 * window and level-end events, and turns the line on. Each OnUpdate rebuilds the trace by
 * circle-casting from the gun's shell mount along the gun's up axis, bouncing off colliders tagged
 * "Border". The trace goes into the LineRenderer, with a flash particle at each hit, and the bonus
 * progress fill becomes remaining time over total. The timer pauses for game pause or an open
 * window; when it finishes or the level ends, the handlers are unhooked and the component
 * disabled.
 */
using System;
using System.Collections.Generic;
using LitJson;

using UnityEngine;

/// <summary>
/// Трассировка луча. Этот скрипт предназначен для визуализации выстрела лазером из напарта.
/// </summary>
public class LaserTracer : MonoBehaviourEx
{
    /// <summary>
    /// Caps the trace list, start point included: AddTracePoint recurses only while the count is
    /// below 20 after adding, so at most 20 points or 19 segments.
    /// </summary>
    const int maxTraceCount = 20;

    public static LaserTracer inst;

    public LineRenderer lineRenderer;


    public LayerMask ignoreLayers;

    /// <summary>
    /// The line texture repeats once per 300 units of trace length, e.g. 600 units gives a scale of
    /// 2.
    /// </summary>
    const float cycleLength = 300f;
    /// <summary>
    /// Mathf.Repeat wraps offset times time into [0,1), so the texture scrolls one full tile per
    /// second.
    /// </summary>
    const float offsetSpeed = -1f;

    /// <summary>
    /// 2D points from the shell mount through each hit, cleared and rebuilt on every TraceUpdate.
    /// </summary>
    private List<Vector2> trace = new List<Vector2>();
    /// <summary>
    /// Grown on demand; entry i-1 marks trace point i, and entries past the current trace are
    /// deactivated.
    /// </summary>
    private List<ParticleSystem> flashParticles = new List<ParticleSystem>();
    /// <summary>
    /// Replaced by 24 in Awake; used both as the cast radius and to push hit points off surfaces.
    /// </summary>
    private float radius = 12f;
    /// <summary>
    /// Every line vertex uses this z, taken from this object's position in Awake.
    /// </summary>
    private float zpos = 20f;

    private Timer timer;
    private float currTime;
    private float maxTime;

    public event Action OnEnabled;
    public event Action OnDisabled;

    /// <summary>
    /// Only the first window opened is followed for closing; while any is open, game pause events
    /// are ignored.
    /// </summary>
    private bool isFirstWindowOpen;
    private bool isAnyWindowOpen;

    protected override void Awake()
    {
        base.Awake();
        inst = this;
        // The component starts disabled until Enable, and the progress sprite's visibility follows
        // this flag.
        enabled = false;
        radius = 24f;
        zpos = transform.position.z;

        WindowsManager.OnDeviceOrientationChanged += WindowsManager_OnDeviceOrientationChanged;
    }

    private void WindowsManager_OnDeviceOrientationChanged()
    {
        UpdateLaserStateSprite();
    }

    void UpdateLaserStateSprite()
    {
        BonusExecutor bonusExecutor = MPGame.GameInterface.GetExecutor(BonusType.Laser);
        if (bonusExecutor != null && bonusExecutor.ProgresSprite != null)
        {
            // The sprite is shown only while the laser is enabled; this is re-applied after each
            // orientation change.
            bonusExecutor.ProgresSprite.gameObject.SetActive(enabled);
        }
    }

    public void Enable()
    {
        InitLaserTimer();
        // Read from the same setting the timer was given, so the fill starts at exactly 1.
        maxTime = PlayerController.Instance.PlayerInfo.Settings.LaserDurationTime;
        Gun.inst.OnShellLoaded += Show;
        lineRenderer.enabled = true;
        enabled = true;
        UpdateLaserStateSprite();
        MPGame.GameInterface.GetExecutor(BonusType.Laser).ProgresSprite.fillAmount = 1f;
        if (OnEnabled != null)
        {
            OnEnabled();
        }
    }

    public void InitLaserTimer()
    {
        float time = PlayerController.Instance.PlayerInfo.Settings.LaserDurationTime;
        timer = new Timer("LaserTimer", time);
        timer.TickInterval = 1000;
        timer.OnTimerFinished += OnTimerFinished;
        timer.OnTick += OnTimerTick;
        timer.DontSave = true;
        timer.Start();
        // A fresh timer starts with no window tracked, so the next window created pauses it.
        isAnyWindowOpen = isFirstWindowOpen = false;
        InstancesManager.OnPause += OnPauseByGamePause;

        InstancesManager.WindowsManager.OnWindowCreated += OnWindowCreated;

        // When the level ends, DeInitLaserTimer only unhooks and disables; the line is not hidden
        // and OnDisabled is not raised.
        LevelsManager.OnLevelEnding += DeInitLaserTimer;
    }

    public void Disable()
    {
        DeInitLaserTimer();
        // Enable adds this handler anew each time.
        Gun.inst.OnShellLoaded -= Show;
        Hide();
        UpdateLaserStateSprite();

        if (OnDisabled != null)
        {
            OnDisabled();
        }
    }

    private void DeInitLaserTimer()
    {
        InstancesManager.OnPause -= OnPauseByGamePause;
        InstancesManager.WindowsManager.OnWindowCreated -= OnWindowCreated;
        LevelsManager.OnLevelEnding -= DeInitLaserTimer;

        enabled = false;

        if (timer != null)
        {
            // A timer that reports finished is not stopped again; either way the reference is
            // dropped, which OnUnpauseByWindowClose checks for.
            if (!timer.IsFinished)
            {
                timer.Stop(false);
            }

            timer = null;
        }
    }

    public void Show()
    {
        // Show is hooked to OnShellLoaded, so the line comes back with each new shell, but stays
        // off during flower rain or once disabled.
        if (MPGame.inst.isFlowerRain)
        {
            return;
        }

        if (enabled)
        {
            lineRenderer.enabled = true;
        }
    }

    public void Hide()
    {
        // Hiding touches only visuals; the timer keeps running.
        lineRenderer.enabled = false;

        for (int i = 0; i < flashParticles.Count; i++)
        {
            flashParticles[i].gameObject.SetActive(false);
        }
    }

    public void OnUpdate()
    {
        if (MPGame.inst == null)
        {
            return;
        }

        if (MPGame.GameInterface == null)
        {
            return;
        }

        TraceUpdate();

        // Fill is remaining over total, e.g. 7.5 s left of 15 s gives 0.5.
        currTime = timer.RemainingTimeSec;

        BonusExecutor bonusExecutor = MPGame.GameInterface.GetExecutor(BonusType.Laser);
        if (bonusExecutor != null && bonusExecutor.ProgresSprite != null)
        {
            bonusExecutor.ProgresSprite.fillAmount = currTime / maxTime;
        }
        
        lineRenderer.material.mainTextureOffset = new Vector2(Mathf.Repeat(offsetSpeed * Time.time, 1f), 1f);
    }

    private void OnTimerTick(Timer obj)
    {
        BonusExecutor bonusExecutor = MPGame.GameInterface.GetExecutor(BonusType.Laser);
        if (bonusExecutor != null && bonusExecutor.ProgresSprite != null)
        {
            // Each timer tick rewrites the bonus's remaining-time text.
            bonusExecutor.UpdateTimer(timer.GetRemainingTimeString(false, false));
        }
    }

    private void OnTimerFinished(Timer timer)
    {
        Disable();
    }

    void OnPauseByGamePause(bool pause)
    {
        // A window already holds the timer paused, so a game unpause must not resume it
        // underneath.
        if (isAnyWindowOpen)
        {
            return;
        }

        if (pause)
        {
            timer.Pause();
        }
        else
        {
            timer.UnPause();
        }
    }

    void OnUnpauseByWindowClose(ViewController window)
    {
        window.OnWindowClosed -= OnUnpauseByWindowClose;
        // A window that outlives the timer (one left open when the level ended) has nothing
        // to unpause, and no later window is followed.
        if (timer == null)
        {
            return;
        }
        // Subscribing again lets the next window created pause the timer once more.
        InstancesManager.WindowsManager.OnWindowCreated += OnWindowCreated;
        isAnyWindowOpen = false;
        isFirstWindowOpen = false;
        timer.UnPause();
    }

    public void OnWindowCreated(ViewController window)
    {
        // Unsubscribing here means later windows are ignored until the followed one closes.
        InstancesManager.WindowsManager.OnWindowCreated -= OnWindowCreated;
        isAnyWindowOpen = true;

        if (!isFirstWindowOpen)
        {
            isFirstWindowOpen = true;
            window.OnWindowClosed += OnUnpauseByWindowClose;
        }

        timer.Pause();
    }

    private void TraceUpdate()
    {
        // TraceUpdate does nothing while the line is hidden, so hiding also stops the casts.
        if (!lineRenderer.enabled)
        {
            return;
        }

        // Before each interior bounce point an extra vertex is placed 4 units back along the
        // incoming segment.
        float end_cap_length = 4;
        float traceLength = 0f;
        var startPoint = Gun.inst.shellMountPoint;
        trace.Clear();
        trace.Add(startPoint.position);

        AddTracePoint(startPoint.position, Gun.inst.gunTransform.up);

        // With no first hit the trace holds only the start point, and the previous frame's
        // positions and particles are left as they were.
        if (trace.Count >= 2)
        {
            // The first and last points appear once and each interior point twice; 4 points give 6
            // vertices: start, cap, bounce, cap, bounce, end.
            lineRenderer.positionCount = (trace.Count - 2) * 2 + 2;

            for (var i = 0; i < trace.Count; i++)
            {
                var currentVect = new Vector3(trace[i].x, trace[i].y, zpos);
                if (i == 0)
                {
                    lineRenderer.SetPosition(0, currentVect);
                }
                else
                {
                    var lastVect = new Vector3(trace[i - 1].x, trace[i - 1].y, zpos);
                    if (i < trace.Count - 1)
                    {
                        var endPoint = currentVect + (lastVect - currentVect).normalized * end_cap_length;
                        lineRenderer.SetPosition(i * 2 - 1, endPoint);
                        lineRenderer.SetPosition(i * 2, currentVect);
                    }
                    else
                    {
                        lineRenderer.SetPosition(i * 2 - 1, currentVect);
                    }

                    // The summed segment lengths set the texture scale below.
                    traceLength += Vector3.Distance(currentVect, lastVect);

                    // i grows by one per step, so at most one particle is added here to cover
                    // index i-1.
                    if (flashParticles.Count < i)
                    {
                        var particle = (Instantiate(EffectsContainer.Instance.laserFlash.gameObject) as GameObject).GetComponent<ParticleSystem>();
                        particle.transform.parent = transform;
                        flashParticles.Add(particle);
                    }

                    if (!flashParticles[i - 1].gameObject.activeSelf)
                    {
                        flashParticles[i - 1].gameObject.SetActive(true);
                    }
                    // Placed at the hit point, one unit lower on z than the line.
                    flashParticles[i - 1].transform.position = currentVect + Vector3.back;
                }
            }

            lineRenderer.material.mainTextureScale = new Vector2(traceLength / cycleLength, 1f);

            // With 3 trace points, particles 0 and 1 are in use, so deactivation starts at index
            // 2.
            for (int i = trace.Count - 1; i < flashParticles.Count; i++)
			{
			    flashParticles[i].gameObject.SetActive(false);
			}
        }
    }

    void AddTracePoint(Vector2 startPoint, Vector2 direct)
    {
        // Inverting the ignore mask makes the cast hit every other layer.
        var mask = ~ignoreLayers.value;
        var hit = Physics2D.CircleCast(startPoint, radius, direct, Mathf.Infinity, mask);

        if (hit.collider != null)
        {
            var normal = hit.normal;
            // The circle centre at contact is the hit point plus normal times radius; 1.1 adds a
            // margin so the next cast starts clear of that surface.
            var point = hit.point + normal * radius * 1.1f;
            trace.Add(point);

            // Only "Border" colliders bounce the beam; any other hit ends the trace.
            if (hit.collider.tag == "Border" && trace.Count < maxTraceCount)
            {
                AddTracePoint(point, Reflect(direct, hit.normal));
            }
        }
    }

    Vector2 Reflect(Vector2 v, Vector2 n)
    {
        // Mirror reflection about the unit normal, e.g. v=(1,-1), n=(0,1): the dot is -1, giving
        // (1,1).
        return v - (2f * Vector2.Dot(n, v)) * n;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        inst = null;
        // Clears the static instance and level-end hook, and stops any running timer so it cannot
        // call back into a destroyed object.
        LevelsManager.OnLevelEnding -= DeInitLaserTimer;
        OnDisabled = null;

        if (timer != null)
        {
            timer.Stop(false);
        }

        WindowsManager.OnDeviceOrientationChanged -= WindowsManager_OnDeviceOrientationChanged;
    }
}
