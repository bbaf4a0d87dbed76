/*
 * Advances the Spine skeleton by a random time up to startDelay at start, then disables this
 * component.
 */
using UnityEngine;

public class AnimationDiversity : MonoBehaviour
{
    public Spine.Unity.SkeletonAnimation skeleton;
    public float startDelay = 1f;

	void Start () 
    {
        if(skeleton== null) skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();
        if (skeleton == null) return;
        
        skeleton.Update(Randomizer.GetRandValue(0f, startDelay));
        enabled = false;
	}
}
