/*
 * Builds a hidden copy of the effect prefab as a child, 5 units back on local z, then on Show
 * reparents it to the scene layer, activates it and starts its ParticlesMonitor. Init must run
 * before Show.
 */
using System;
using UnityEngine;

public class IceCrashParticles : MonoBehaviourEx
{
    public ParticleSystem effect;
    [NonSerialized]
    public GameObject effectObject;

    public void Init()
    {
        // Reparenting in Show keeps the world position, so the effect stays where this object was
        // but no longer follows it.
        effectObject = Instantiate(effect.gameObject) as GameObject;
        effectObject.transform.parent = transform;
        effectObject.transform.localPosition = new Vector3(0,0,-5);

        effectObject.SetSceneLayerRecursively();
        effectObject.SetActive(false);
    }

    public void Show()
    {
        effectObject.transform.parent = SceneLayer.transform;
        effectObject.SetActive(true);

        effectObject.GetComponent<ParticlesMonitor>().StartMonitor();
    }
}
