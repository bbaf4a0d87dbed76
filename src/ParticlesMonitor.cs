using UnityEngine;

/// <summary>
/// Destroys its object once all the object's particle systems have stopped playing.
/// </summary>
public class ParticlesMonitor : MonoBehaviourEx
{
    private bool monitoring;

    public void StartMonitor()
    {
        monitoring = true;
    }

    void LateUpdate()
    {
        if (!monitoring)
            return;
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            if (ps.isPlaying)
                return;
        monitoring = false;
        Destroy(gameObject);
    }
}
