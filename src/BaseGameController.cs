using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's controller, made by the game's settings on first use. Keeps the running timers and
/// ticks them every frame (InstancesManager.OnUpdate).
/// </summary>
public class BaseGameController
{
    protected static BaseGameController instance;

    protected List<Timer> timers = new List<Timer>();

    public BaseGameController()
    {
        InstancesManager.OnUpdate += UpdateTimers;
    }

    public static BaseGameController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (InstancesManager.Settings ?? GameEntry.CreateGameSettings()).CreateGameController();
            }
            return instance;
        }
    }

    /// <summary>
    /// The running timer with the name, or null.
    /// </summary>
    public Timer GetTimer(string name)
    {
        return timers.FindLast(delegate (Timer t) { return t.Name == name; });
    }

    public void AddTimer(Timer timer)
    {
        timers.Add(timer);
    }

    public void RemoveTimer(Timer timer)
    {
        timers.Remove(timer);
    }

    /// <summary>
    /// The running timers that are saved.
    /// </summary>
    public List<Timer> GetSavedTimers()
    {
        return timers.FindAll(delegate (Timer t) { return !t.DontSave; });
    }

    protected void UpdateTimers()
    {
        float deltaTime = Time.deltaTime;
        foreach (Timer timer in timers.ToArray())
        {
            timer.Update(deltaTime);
        }
    }
}
