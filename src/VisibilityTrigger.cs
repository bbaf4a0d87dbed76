using System;
using UnityEngine;

/// <summary>
/// Tells when its object comes onto and goes off the screen of its scene layer's camera.
/// </summary>
public class VisibilityTrigger : MonoBehaviourEx
{
    public event Action<VisibilityTrigger, bool> OnVisible;

    private bool visible;

    void Update()
    {
        Camera cam = SceneLayer != null ? SceneLayer.mainCamera : null;
        if (cam == null)
            return;
        Vector3 p = cam.WorldToScreenPoint(transform.position);
        bool now = p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height;
        if (now == visible)
            return;
        visible = now;
        if (OnVisible != null)
            OnVisible(this, visible);
    }
}
