using System;
using UnityEngine;

/// <summary>
/// Named countdown, ticked every frame by the BaseGameController once started. A saved timer (the
/// default) runs on system time, so it goes on while the game is closed and is resumed from its link
/// data; a DontSave timer runs on the engine's game time and is lost with the session.
/// </summary>
public class Timer
{
    /// <summary>
    /// Raised every TickInterval milliseconds (every frame when 0) and once more on finishing.
    /// </summary>
    public Action<Timer> OnTick;

    public Action<Timer> OnTimerFinished;

    protected float remaining;

    protected long endTime;

    protected float sinceTick;

    protected bool started;

    protected bool paused;

    protected bool finished;

    protected TimerLinkData link;

    /// <param name="name">Name the timer is found by.</param>
    /// <param name="duration">Seconds.</param>
    public Timer(string name, float duration)
    {
        Name = name;
        remaining = duration;
    }

    /// <summary>
    /// System time in milliseconds (DateTime ticks / 10000, local time).
    /// </summary>
    public static long CurSystemTime
    {
        get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; }
    }

    public string Name { get; set; }

    /// <summary>
    /// Not saved and run on game time.
    /// </summary>
    public bool DontSave { get; set; }

    /// <summary>
    /// Milliseconds between two OnTick calls; 0 ticks every frame.
    /// </summary>
    public long TickInterval { get; set; }

    public bool IsFinished { get { return finished; } }

    public bool IsPaused { get { return paused; } }

    /// <summary>
    /// Data the timer is saved with (null for a DontSave timer or before Start).
    /// </summary>
    public TimerLinkData LinkData { get { return link; } }

    public float RemainingTimeSec
    {
        get
        {
            if (started && !paused && !finished && !DontSave)
            {
                return Mathf.Max(0f, (endTime - CurSystemTime) / 1000f);
            }
            return remaining;
        }
    }

    /// <summary>
    /// Starts the countdown. Returns the data to link the timer to a node with (null for a DontSave
    /// timer).
    /// </summary>
    public TimerLinkData Start()
    {
        if (!started)
        {
            started = true;
            endTime = CurSystemTime + (long)(remaining * 1000f);
            BaseGameController.Instance.AddTimer(this);
            if (!DontSave && link == null)
            {
                link = new TimerLinkData(this);
            }
        }
        return link;
    }

    /// <summary>
    /// Starts a timer read back from saved link data.
    /// </summary>
    public void Resume(TimerLinkData data, bool pause)
    {
        link = data;
        Start();
        if (pause)
        {
            Pause();
        }
    }

    public void Pause()
    {
        if (started && !paused && !finished)
        {
            remaining = RemainingTimeSec;
            paused = true;
        }
    }

    public void UnPause()
    {
        if (paused)
        {
            paused = false;
            endTime = CurSystemTime + (long)(remaining * 1000f);
        }
    }

    /// <summary>
    /// Ends the timer before time; OnTimerFinished is raised only when callback is true.
    /// </summary>
    public void Stop(bool callback)
    {
        if (finished)
        {
            return;
        }
        remaining = RemainingTimeSec;
        finished = true;
        BaseGameController.Instance.RemoveTimer(this);
        if (callback && OnTimerFinished != null)
        {
            OnTimerFinished(this);
        }
    }

    /// <summary>
    /// Advances the timer; deltaTime is the frame's game time in seconds.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (!started || paused || finished)
        {
            return;
        }
        remaining = DontSave ? Mathf.Max(0f, remaining - deltaTime) : RemainingTimeSec;
        sinceTick += deltaTime * 1000f;
        if (remaining <= 0f)
        {
            finished = true;
            BaseGameController.Instance.RemoveTimer(this);
        }
        if (finished || TickInterval <= 0 || sinceTick >= TickInterval)
        {
            sinceTick = TickInterval > 0 ? sinceTick % TickInterval : 0f;
            if (OnTick != null)
            {
                OnTick(this);
            }
        }
        if (finished && OnTimerFinished != null)
        {
            OnTimerFinished(this);
        }
    }

    public string GetRemainingTimeString()
    {
        return GetRemainingTimeString(RemainingTimeSec >= 3600f, true);
    }

    /// <summary>
    /// Remaining time as "h:mm:ss", "mm:ss" or whole seconds; the largest unit shown holds the rest.
    /// </summary>
    public string GetRemainingTimeString(bool showHours, bool showMinutes)
    {
        int total = Mathf.CeilToInt(RemainingTimeSec);
        if (showHours)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
        }
        if (showMinutes)
        {
            return string.Format("{0:00}:{1:00}", total / 60, total % 60);
        }
        return total.ToString();
    }
}
