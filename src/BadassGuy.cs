/*
 * Drives a Spine-animated character: CastSwappingSpell plays "opening", and the first animation
 * event sends the particle ball to shotTarget, calling the stored callback when it arrives. When
 * the opening completes, OnIntroCompleted fires. OnSwap plays a laugh that cannot restart until it
 * completes. Callbacks are cleared after firing and on destroy.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class BadassGuy : MonoBehaviourEx
{
    public event System.Action OnIntroCompleted;
    public ParticleSystem stenchBall;
    public GameObject shotTarget;

    protected SkeletonAnimation skeleton;

    enum LaughAnimationState
    {
        Stop,
        Play
    }

    LaughAnimationState laughAnimationState;
    private System.Action onShooted;

    protected override void Awake()
    {
        base.Awake();
        skeleton = GetComponent<SkeletonAnimation>();
    }


    public void CastSwappingSpell(System.Action OnShooted)
    {
        skeleton.state.SetAnimation(0, "opening", false);
        // OnCastSpell unsubscribes itself, so only the first Spine event launches the ball.
        skeleton.state.Event += OnCastSpell;
        skeleton.state.Complete += OnOpeningComplete;
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "wizard_app");

        onShooted = OnShooted;
    }

    void OnCastSpell(TrackEntry trackEntry, Spine.Event e)
    {
        skeleton.state.Event -= OnCastSpell;
        stenchBall.gameObject.SetActive(true);

        stenchBall.transform.parent = shotTarget.transform;
        // After reparenting, tweening the local position to zero moves the ball onto the target
        // over 0.75 seconds.
        LeanTween.moveLocal(stenchBall.gameObject, Vector3.zero, .75f).setOnComplete(()=> 
        {
            stenchBall.Stop();
            stenchBall.gameObject.AddComponent<ParticlesMonitor>().StartMonitor();
            onShooted?.Invoke();
            onShooted = null;
        });
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "wizard_shot");
    }

    void OnOpeningComplete(TrackEntry trackEntry)
    {
        skeleton.state.Complete -= OnOpeningComplete;
        CompleteIntro();
    }

    public void CompleteIntro()
    {
        OnIntroCompleted?.Invoke();
        // Clearing all subscribers makes the event one-shot, so listeners must subscribe again
        // before another intro.
        OnIntroCompleted = null;
    }

    public void OnSwap()
    {
        // This guard stops repeated swaps from restarting the laugh or stacking Complete handlers.
        if (laughAnimationState == LaughAnimationState.Play)
            return;

        laughAnimationState = LaughAnimationState.Play;
        skeleton.state.SetAnimation(0, "laugh", false);

        skeleton.state.Complete += OnSwapComplete;

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "wizard_app");
    }

    void OnSwapComplete(TrackEntry trackEntry)
    {
        skeleton.state.Complete -= OnSwapComplete;
        laughAnimationState = LaughAnimationState.Stop;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        onShooted = null;
        OnIntroCompleted = null;
    }
}
