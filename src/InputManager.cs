using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Touch input. The host (standing for the device) calls TouchDown / TouchMove / TouchUp with a
/// finger id and a screen point; each touch is hit-tested against the 2D colliders
/// (Physics2D.OverlapPoint) and the box colliders of InputSinks, seen through the scene layers'
/// cameras. The object under the finger gets its InputSink events; OnTouchStarted is raised for
/// every touch while no window holds the input, OnTouchEnded for every touch.
/// </summary>
public class InputManager : MonoBehaviour
{
    internal enum SinkEvent
    {
        Down,
        RDown,
        Up,
        UpOutside,
        Over,
        Enter,
        Exit
    }

    private class Finger
    {
        public Vector2 position;
        public GameObject pressed;
        public GameObject over;
    }

    /// <summary>
    /// Finger id, screen point, object under the finger (or null).
    /// </summary>
    public static Action<int, Vector2, GameObject> OnTouchStarted;

    /// <summary>
    /// Finger id, lifted outside the screen, screen point, object under the finger (or null).
    /// </summary>
    public static Action<int, bool, Vector2, GameObject> OnTouchEnded;

    /// <summary>
    /// While true the objects' InputSinks get no events (a window holds the input).
    /// </summary>
    public bool BlockInputManager;

    private readonly Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();

    /// <summary>
    /// True when the last touched point is over a window.
    /// </summary>
    public bool IsOverUI { get; private set; }

    public int GetTouchCount()
    {
        return fingers.Count;
    }

    /// <summary>
    /// Screen point of the finger; the last touched point when the finger is up.
    /// </summary>
    public Vector2 GetFingerPosition(int fingerID)
    {
        Finger f;
        return fingers.TryGetValue(fingerID, out f) ? f.position : lastPosition;
    }

    /// <summary>
    /// The finger pressing or over the object, or -1.
    /// </summary>
    public int GetObjectFingerID(GameObject go)
    {
        foreach (var pair in fingers)
            if (pair.Value.pressed == go || pair.Value.over == go)
                return pair.Key;
        return -1;
    }

    private Vector2 lastPosition;

    #region Touches (called by the host)

    public void TouchDown(int fingerID, Vector2 screenPosition)
    {
        if (fingers.ContainsKey(fingerID))
            TouchUp(fingerID, screenPosition);
        var f = new Finger { position = screenPosition };
        fingers[fingerID] = f;
        GameObject hit = HitTest(screenPosition);
        f.pressed = hit;
        f.over = hit;
        if (OnTouchStarted != null && !BlockInputManager)
            OnTouchStarted(fingerID, screenPosition, hit);
        Send(hit, SinkEvent.Enter);
        Send(hit, SinkEvent.Down);
        Send(hit, SinkEvent.Over);
    }

    public void TouchMove(int fingerID, Vector2 screenPosition)
    {
        Finger f;
        if (!fingers.TryGetValue(fingerID, out f))
            return;
        f.position = screenPosition;
        GameObject hit = HitTest(screenPosition);
        if (hit != f.over)
        {
            Send(f.over, SinkEvent.Exit);
            f.over = hit;
            Send(hit, SinkEvent.Enter);
        }
        Send(hit, SinkEvent.Over);
    }

    public void TouchUp(int fingerID, Vector2 screenPosition)
    {
        Finger f;
        if (!fingers.TryGetValue(fingerID, out f))
            return;
        f.position = screenPosition;
        GameObject hit = HitTest(screenPosition);
        fingers.Remove(fingerID);
        if (f.pressed != null)
            Send(f.pressed, f.pressed == hit ? SinkEvent.Up : SinkEvent.UpOutside);
        Send(f.over, SinkEvent.Exit);
        bool outOfScreen = screenPosition.x < 0 || screenPosition.y < 0 || screenPosition.x > Screen.width || screenPosition.y > Screen.height;
        if (OnTouchEnded != null)
            OnTouchEnded(fingerID, outOfScreen, screenPosition, hit);
    }

    #endregion

    private void Send(GameObject go, SinkEvent e)
    {
        if (go == null || (BlockInputManager && !IsArrowTarget(go)))
            return;
        InputSink sink = go.GetComponent<InputSink>();
        if (sink != null)
            sink.Raise(e);
    }

    /// <summary>
    /// A blocking tutorial arrow blocks everything but the object it points at (unless another
    /// window blocks too).
    /// </summary>
    private static bool IsArrowTarget(GameObject go)
    {
        List<ViewController> views = InstancesManager.WindowsManager.VisibleViews;
        return views.Exists(v => v is TutorialArrowWindow && ((TutorialArrowWindow)v).ArrowProxy != null && ((TutorialArrowWindow)v).ArrowProxy.gobject == go)
            && !views.Exists(v => v.InputBlockNeeded && !(v is TutorialArrowWindow));
    }

    /// <summary>
    /// Only what takes input is touched: an InputSink, the grass, a window (not the board's balls).
    /// </summary>
    private static bool TakesInput(GameObject go)
    {
        return go.GetComponent<InputSink>() != null || go.layer == LayerMask.NameToLayer("Grass") || go.ViewController() != null;
    }

    /// <summary>
    /// The object under the screen point: a 2D collider that takes input, else an InputSink's box collider, seen by
    /// the camera of the scene layer the object is in (top-most layer first); sets IsOverUI when it
    /// belongs to a window.
    /// </summary>
    private GameObject HitTest(Vector2 screenPosition)
    {
        lastPosition = screenPosition;
        GameObject hit = null;
        SceneLayersManager layers = InstancesManager.SceneLayersManager;
        foreach (SceneLayer layer in new[] { layers.FindLayer(SceneLayer.LayerType.TopMost), layers.FindLayer(SceneLayer.LayerType.GUI), layers.SceneLayer })
        {
            if (layer == null || layer.mainCamera == null)
                continue;
            Vector3 world = layer.mainCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
            Collider2D c2 = Physics2D.OverlapPoint(world, ~0);
            if (c2 != null && c2.gameObject.SceneLayer() == layer && TakesInput(c2.gameObject))
                hit = c2.gameObject;
            foreach (InputSink sink in FindObjectsOfType<InputSink>())
            {
                if (hit != null)
                    break;
                BoxCollider box = sink.GetComponent<BoxCollider>();
                if (box == null || !box.enabled || sink.gameObject.SceneLayer() != layer)
                    continue;
                Vector3 half = Vector3.Scale(box.size, sink.transform.lossyScale) * 0.5f;
                Vector3 d = world - sink.transform.position;
                if (Mathf.Abs(d.x) <= Mathf.Abs(half.x) && Mathf.Abs(d.y) <= Mathf.Abs(half.y))
                    hit = sink.gameObject;
            }
            if (hit != null)
                break;
        }
        IsOverUI = hit != null && hit.ViewController() != null;
        return hit;
    }
}
