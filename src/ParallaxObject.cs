using UnityEngine;

/// <summary>
/// Gives its object a depth effect: the nearer the object's parent is to the top of the map, the
/// smaller and farther back the object is drawn.
/// </summary>
public class ParallaxObject : MonoBehaviourEx
{
    /// <summary>
    /// Scale at the reference height's top (1 at the bottom).
    /// </summary>
    public float farScale = 0.7f;

    public void SetParallax()
    {
        float height = InstancesManager.Settings.gameReferenceResolution.height;
        float t = Mathf.Clamp(transform.parent != null ? transform.parent.localPosition.y / height : 0f, 0f, 1f);
        float s = 1f + (farScale - 1f) * t;
        transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * s, s, 1f);
    }
}
