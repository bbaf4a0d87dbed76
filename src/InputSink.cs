using System;
using UnityEngine;

/// <summary>
/// Receives the touches InputManager finds on this object's collider and passes them on as events;
/// each event gets this object.
/// </summary>
public class InputSink : MonoBehaviour
{
    /// <summary>A finger went down on the object.</summary>
    public event Action<GameObject> OnDown;
    /// <summary>The right mouse button went down on the object.</summary>
    public event Action<GameObject> OnRDown;
    /// <summary>A finger that went down on the object was lifted over it.</summary>
    public event Action<GameObject> OnUp;
    /// <summary>A finger that went down on the object was lifted elsewhere.</summary>
    public event Action<GameObject> OnUpOutside;
    /// <summary>A finger is over the object (every move).</summary>
    public event Action<GameObject> OnOver;
    /// <summary>A finger came onto the object.</summary>
    public event Action<GameObject> OnEnter;
    /// <summary>A finger left the object.</summary>
    public event Action<GameObject> OnExit;

    internal void Raise(InputManager.SinkEvent e)
    {
        Action<GameObject> handler = null;
        switch (e)
        {
            case InputManager.SinkEvent.Down: handler = OnDown; break;
            case InputManager.SinkEvent.RDown: handler = OnRDown; break;
            case InputManager.SinkEvent.Up: handler = OnUp; break;
            case InputManager.SinkEvent.UpOutside: handler = OnUpOutside; break;
            case InputManager.SinkEvent.Over: handler = OnOver; break;
            case InputManager.SinkEvent.Enter: handler = OnEnter; break;
            case InputManager.SinkEvent.Exit: handler = OnExit; break;
        }
        if (handler != null && enabled)
            handler(gameObject);
    }
}
