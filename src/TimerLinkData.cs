using Newtonsoft.Json;

/// <summary>
/// What a saved timer is stored as: in the node it is linked to, or in the game state for a timer
/// linked to no node. Holds the running timer while the game runs.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class TimerLinkData
{
    [JsonProperty]
    public string Name;

    /// <summary>
    /// System time (ms) at which the running timer ends.
    /// </summary>
    [JsonProperty]
    public long EndTime;

    [JsonProperty]
    public bool Paused;

    /// <summary>
    /// Seconds left when the timer was paused.
    /// </summary>
    [JsonProperty]
    public float PausedRemaining;

    [JsonProperty]
    public long TickInterval;

    /// <summary>
    /// The running timer (none before the data is resumed).
    /// </summary>
    public Timer Timer;

    /// <summary>
    /// Linked to a node.
    /// </summary>
    public bool Linked;

    public TimerLinkData() { }

    public TimerLinkData(Timer timer)
    {
        Timer = timer;
        Name = timer.Name;
    }

    /// <summary>
    /// Takes the running timer's state.
    /// </summary>
    public void Store()
    {
        if (Timer == null)
        {
            return;
        }
        Name = Timer.Name;
        TickInterval = Timer.TickInterval;
        Paused = Timer.IsPaused;
        PausedRemaining = Timer.RemainingTimeSec;
        EndTime = Timer.CurSystemTime + (long)(PausedRemaining * 1000f);
    }

    /// <summary>
    /// Starts the timer again for the time it still has by the system clock; null when it has run
    /// out meanwhile.
    /// </summary>
    public Timer Resume()
    {
        float left = Paused ? PausedRemaining : (EndTime - Timer.CurSystemTime) / 1000f;
        if (left <= 0f)
        {
            return null;
        }
        Timer = new Timer(Name, left) { TickInterval = TickInterval };
        Timer.Resume(this, Paused);
        return Timer;
    }
}
