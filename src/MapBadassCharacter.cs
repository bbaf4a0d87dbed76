/*
 * Spine-animated map character that stays inactive until SetPosition places it, then loops idle
 * animations. FlyToLevel waits one second and plays the hide animation. When that completes, the
 * character flies along a spline to the target level, or away if there is none, and raises
 * OnHidden. On arrival the target shows its stench and the appearance and idle animations play.
 */
using UnityEngine;
using System;
using Spine;

public class MapBadassCharacter : MapCharacter
{
    protected Spine.Unity.SkeletonAnimation skeleton;

    public event Action OnHidden;

    protected LevelSelector targetLevel;

    protected override void Awake()
    {
        base.Awake();
        skeleton=GetComponent<Spine.Unity.SkeletonAnimation>();
    }

    public override void Init(LevelSelector firstLevel)
    {
        base.Init(firstLevel);
        gameObject.SetActive(false);
    }

    public override void SetPosition(LevelSelector curLevel)
    {
        gameObject.SetActive(true);
        base.SetPosition(curLevel);
        skeleton.state.SetAnimation(0, "map_waiting00", false);
        SetWaiting(true);
    }

    

    public override void FlyToLevel(LevelSelector current)
    {
        // targetLevel is set at once, and SetMoving is invoked by name after one second, so
        // OnHidingComplete sees the new target.
        Invoke("SetMoving", 1f);
        targetLevel = current;
    }


    private void OnHidingComplete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "map_hide")
        {
            skeleton.state.Complete -= OnHidingComplete;


            Vector3[] path;
            if (targetLevel != null)
            {
                Vector3 targetPos = new Vector3(targetLevel.transform.position.x, targetLevel.transform.position.y + flyHeight, transform.position.z);

                
                // Start and end points are repeated because LeanTween treats the first and last
                // entries as spline control points; the middle point is halfway in x and 30 to 70
                // percent of flyHeight up.
                path = new Vector3[]
            {
                transform.position,
                transform.position,
                new Vector3(transform.position.x + (targetLevel.transform.position.x - transform.position.x) / 2, transform.position.y+flyHeight * Randomizer.GetRandValue(0.3f, 0.7f),transform.position.z),
                targetPos,
                targetPos,
            };
            }
            else
            {
                float outX=1000f;
                // With no target, the character flies roughly 1000 to 1500 units right and up.
                Vector3 targetPos = new Vector3(transform.position.x+outX + Randomizer.GetRandValue(0, outX/2), transform.position.y+outX + Randomizer.GetRandValue(0, outX/2), transform.position.z);


                path = new Vector3[]
            {
                transform.position,
                transform.position,
                targetPos,
                targetPos,
            };
            }

            LeanTween.moveSpline(gameObject, path, 2.5f).setOnComplete(OnMoveComplete);
            if (OnHidden != null) OnHidden();
        }
    }

    void OnMoveComplete()
    {
        if (targetLevel != null)
        {
            targetLevel.ShowStench();
        }
        skeleton.state.SetAnimation(0, "map_appearance", false);
        SetWaiting(true);
    }
    private void SetMoving()
    {
        // The idle chain is cut before hiding, so waiting completions stop queuing more idles.
        skeleton.state.Complete -= OnWaitingComplete;
        skeleton.state.SetAnimation(0, "map_hide", false);
        skeleton.state.AddAnimation(0, "map_move", true, 0);
        skeleton.state.Complete += OnHidingComplete;
    }
    private void SetWaiting(bool start)
    {
        // The first idle is map_waiting00; later ones add a random index, for example
        // map_waiting02.
        skeleton.state.AddAnimation(0, "map_waiting0" + (start?"0":Randomizer.GetRandValue(0, 4).ToString()), false, 0);
        skeleton.state.Complete += OnWaitingComplete;
    }

    private void OnWaitingComplete(TrackEntry trackEntry)
    {
        
        // Other animations are ignored; each waiting completion unsubscribes before queuing the
        // next idle, which keeps a single handler.
        if (!trackEntry.Animation.Name.Contains("map_waiting"))
        {
            return;
        }
        skeleton.state.Complete -= OnWaitingComplete;
        SetWaiting(false);
    }       

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnHidden = null;
    }
}
