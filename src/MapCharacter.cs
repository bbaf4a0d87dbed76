/*
 * Base for map characters placed flyHeight above a level; Init derives that height from the
 * starting offset, and subclasses override movement and camera hooks.
 */
using UnityEngine;

public class MapCharacter : MonoBehaviourEx
{
    protected float flyHeight;
    protected LevelSelector sourceLevel;

    public virtual void Init(LevelSelector firstLevel)
    {
        flyHeight = transform.position.y - firstLevel.transform.position.y;
        sourceLevel = firstLevel;
    }
    public virtual void SetPosition(LevelSelector curLevel)
    {
        if (curLevel == null) return;
        // Keeps z; a level at y 100 with a flyHeight of 40 puts the character at y 140.
        transform.position = new Vector3(curLevel.transform.position.x, curLevel.transform.position.y + flyHeight, transform.position.z);
        sourceLevel = curLevel;
    }
    public virtual void FlyToLevel(LevelSelector current)
    {
    }
    public virtual void ScrollCameraToSourceLevel()
    {
        ScrollCamera(sourceLevel, true);
    }
    public virtual void ScrollCamera(LevelSelector target, bool immediate)
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Stops any tween still moving this object.
        LeanTween.cancel(gameObject);
    }
}
