/*
 * Plays the character's Spine animations for shots, matches, failures, target completion, bonus
 * activation and sleep, and builds a flower from petal skins as the match series grows. When the
 * series reaches maxSeriesCount, or a Hameleon is bought through the shop opened by the buy
 * button, it blocks shooting, opens a score transaction and waits for the current animation to
 * complete. It then flies a Hameleon bonus ball from the appear effect to the gun; on arrival it
 * executes the bonus, re-enables shooting and closes the transaction. waitingForAnimate makes the
 * other handlers return during this sequence, and a pre-shoot event or an imminent orientation
 * change jumps straight to completion.
 */
using UnityEngine;

public class MainCharacter : MonoBehaviourEx
{
    public GameObject replicaBubblePosition;
    public ParticleSystem appearEffect;
    public ParticleSystem moveEffect;
    public ParticleSystem loadEffect;
    public InputSink buyHameleonButton;

    protected Spine.Unity.SkeletonAnimation skeleton;

    /// <summary>
    /// Fixed once in Awake; without it a match plays a win animation instead of adding a petal.
    /// </summary>
    private bool isHameleonAvalible;
    /// <summary>
    /// True while petal skins are shown; it selects the "_with_flower" animations and Petals_death
    /// on failure.
    /// </summary>
    private bool petalsDeath;
    /// <summary>
    /// Set for the whole Hameleon sequence; every animation handler returns early while it holds.
    /// </summary>
    private bool waitingForAnimate;
    protected BonusBall animBall;
    /// <summary>
    /// Local counter driving the buy path's chain of "_clear" animations.
    /// </summary>
    private int seriesCount;
    public event System.Action onCompleteAnimateHameleon;


    // Use this for initialization
    protected override void Awake()
	{
        base.Awake();

        skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();
        Gun.inst.OnShoot += inst_OnShoot;
        isHameleonAvalible = GameController.Instance.BonusesDatabase.GetBonusByType(BonusType.Hameleon).availableFromLevel <= PlayerController.Instance.PlayerInfo.CurrentLevelNumber 
                                || PlayerController.Instance.PlayerInfo.CurrentLevelNumber < 0; // Заюзано для тестов правил экспонентной игры
        // The button stays hidden until a match below the series maximum.
        buyHameleonButton.gameObject.SetActive(false);
        buyHameleonButton.OnUp += OnBuyHameleonButtonClick;
	}

    public void Init()
    {
        // Restores the flower after a reload: a seriesCount of 2 with a max of 4 gives 3, so
        // petals 1 to 3 are added. A seriesCount equal to the max gives max+1 and nothing is
        // restored.
        var number = Mathf.Clamp(MPGame.inst.seriesCount + 1, 0, MPGame.inst.maxSeriesCount + 1);
        if (number > 0 && number <= MPGame.inst.maxSeriesCount)
        {
            SetPetalSkin(number, true);
            AddWaitingAnimation();
            // Advancing the state by 100 seconds at once lets the petal animation count as played
            // through instead of replaying visibly.
            skeleton.AnimationState.Update(100);
        }
    }

    public void StartFlowerRain()
    {
        // From here on shots no longer trigger animations; the skin resets, "rain" plays once,
        // then "completed" loops.
        Gun.inst.OnShoot -= inst_OnShoot;
        skeleton.Skeleton.SetSkin(skeleton.initialSkinName);
        skeleton.Skeleton.SetToSetupPose();
        skeleton.timeScale = 1f;
        skeleton.AnimationState.SetAnimation(0, "rain", false);
        skeleton.AnimationState.AddAnimation(0, "completed", true, 0);
    }

    public void Sleep()
    {
        if (waitingForAnimate)
        {
            return;
        }
        skeleton.AnimationState.SetAnimation(0, "zzz", true);
    }

    public void ResetSleep()
    {
        if (waitingForAnimate)
        {
            return;
        }
        AddWaitingAnimation();
    }

    private void inst_OnShoot(Ball shell)
    {
        if (waitingForAnimate)
        {
            return;
        }

        var animationName = "shoot" + (petalsDeath ? "_with_flower" : string.Empty);
        skeleton.AnimationState.SetAnimation(0, animationName, false);
        AddWaitingAnimation();
    }

    public void OnTargetComplete()
    {
        if (waitingForAnimate || MPGame.inst.IsLevelCompleted)
        {
            return;
        }

        skeleton.AnimationState.SetAnimation(0, "win0" + Randomizer.GetRandValue(1, 4), false);
        AddWaitingAnimation();
    }

    public void OnShotFailed()
    {
        buyHameleonButton.gameObject.SetActive(false);
        if (waitingForAnimate)
        {
            return;
        }

        if (petalsDeath)
        {
            // When Petals_death completes, MainCharacter_Complete restores the initial skin;
            // clearing petalsDeath makes the queued waiting animation the plain one.
            var animationName = "Petals_death";
            skeleton.AnimationState.SetAnimation(0, animationName, false).Complete += MainCharacter_Complete;
            skeleton.AddSkin("Petals_death");
            petalsDeath = false;
        }
        else
        {
            skeleton.AnimationState.SetAnimation(0, "fail0" + Randomizer.GetRandValue(1, 3), false);
        }

        AddWaitingAnimation();

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "girl_disapp_" + Randomizer.GetRandValue(1, 4));
    }

    void MainCharacter_Complete(Spine.TrackEntry trackEntry)
    {
        skeleton.Skeleton.SetSkin(skeleton.initialSkinName);
        skeleton.Skeleton.SetSlotsToSetupPose();
    }

    public void OnShotMatched()
    {
        OnShotMatched(false);
    }

    private void OnShotMatched(bool wasBought)
    {
        if (waitingForAnimate)
        {
            return;
        }

        if (isHameleonAvalible)
        {
            if (!wasBought)
            {
                // The petal for this match, e.g. seriesCount 2 gives Petal3, clamped to 1..5.
                var petalNumber = Mathf.Clamp(MPGame.inst.seriesCount + 1, 1, 5);
                SetPetalSkin(petalNumber);
                appearEffect.Play();
                LeanTween.delayedCall(0.8f, () => InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_" + petalNumber));
            }

            // At the maximum no waiting animation is queued; AnimateHameleon fires on the next
            // animation completion, normally the petal that was just set.
            if (MPGame.inst.seriesCount == MPGame.inst.maxSeriesCount)
            {
                buyHameleonButton.gameObject.SetActive(false);
                MPGame.inst.StartScoreTransaction();
                waitingForAnimate = true;
                Gun.inst.DisableShoot();
                // These skip hooks are removed again in OnAnimateHameleonComplete or in
                // AnimateHameleon's level-completed branch.
                Gun.inst.OnPreShoot += OnCompleteLoadProcessImmediately;
                skeleton.AnimationState.Complete += AnimateHameleon;
                WindowsManager.OnDeviceOrientationWillBeChanged += OnDeviceOrientationWillBeChanged;
            }
            else
            {
                buyHameleonButton.gameObject.SetActive(true);
                AddWaitingAnimation();
            }
        }
        else
        {
            skeleton.AnimationState.SetAnimation(0, "win0" + Randomizer.GetRandValue(1, 4), false);
            AddWaitingAnimation();
        }

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "girl_fun_" + Randomizer.GetRandValue(1, 4));
    }

    void SetPetalSkin(int petalNumber, bool fromTheFirstPetal = false)
    {
        // Marks the character as carrying a flower before adding the skins.
        petalsDeath = true;
        var petalString = "Petal" + petalNumber;
        skeleton.AddSkin("Ball1");
        skeleton.AddSkin("Ball2");
        skeleton.AddSkin("Petal_center");

        if (fromTheFirstPetal)
        {
            // When restoring, every earlier petal is added as well, so the flower is complete up
            // to petalNumber.
            for (int i = 1; i < petalNumber; i++)
            {
                skeleton.AddSkin("Petal" + i);
            }
        }

        skeleton.AddSkin(petalString);

        skeleton.AnimationState.SetAnimation(0, petalString, false);
    }

    void OnDeviceOrientationWillBeChanged(WindowsManager.DeviceScreenOrientation current)
    {
        OnCompleteLoadProcessImmediately();
    }

    void OnCompleteLoadProcessImmediately()
    {
        // Removing AnimateHameleon first means no flight starts later; completion runs directly,
        // and any ball already in flight is cancelled and destroyed there.
        skeleton.AnimationState.Complete -= AnimateHameleon;
        skeleton.Skeleton.SetSkin(skeleton.initialSkinName);
        skeleton.Skeleton.SetToSetupPose();
        waitingForAnimate = false;
        OnAnimateHameleonComplete();
    }

    void AnimateHameleon(Spine.TrackEntry trackEntry)
    {
        skeleton.AnimationState.Complete -= AnimateHameleon;
        // Undoes the double speed set by the buy path.
        skeleton.timeScale = 1f;
        waitingForAnimate = false;
        
        // If the level ended while waiting, only the skip handlers are removed and the score
        // transaction is closed; no ball is granted.
        if (MPGame.inst.IsLevelCompleted)
        {
            Gun.inst.OnPreShoot -= OnCompleteLoadProcessImmediately;
            WindowsManager.OnDeviceOrientationWillBeChanged -= OnDeviceOrientationWillBeChanged;
            MPGame.inst.EndScoreTransaction();
            return;
        }

        skeleton.Skeleton.SetSkin(skeleton.initialSkinName);
        skeleton.Skeleton.SetToSetupPose();
        AddWaitingAnimation();

        var gameLayer = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.Scene);
        var topLayer = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.TopMost);
        // Both positions are converted into the top layer camera's space so the ball, drawn on the
        // top layer, starts at the effect and lands on the gun.
        var position = appearEffect.transform.position.CamToCam_ConvertPosition(gameLayer.mainCamera, topLayer.mainCamera, appearEffect.transform.position.z);
        var endPos = Gun.inst.shellMountPoint.position.CamToCam_ConvertPosition(Gun.inst.SceneLayer.mainCamera, topLayer.mainCamera, Gun.inst.shellMountPoint.position.z);
 
        animBall = BallsFactory.Instance.InstantiateBonusBall(BonusType.Hameleon);
        topLayer.AddNewGameObject(animBall.gameObject);
        animBall.transform.position = position;
        animBall.gameObject.transform.localPosition = animBall.gameObject.transform.localPosition.Z(5f);
        animBall.Init();

        // The ball spins once every 0.15 s until destroyed, moves linearly in x and with cubic
        // ease-in in y over 0.5 s; the y tween's completion finishes the sequence.
        LeanTween.rotateAroundLocal(animBall.gameObject, Vector3.forward, -360f, 0.15f).setLoopClamp();
        LeanTween.moveX(animBall.gameObject, endPos.x, 0.5f);
        LeanTween.moveY(animBall.gameObject, endPos.y, 0.5f).
            setEase(LeanTweenType.easeInCubic).
            setOnComplete(OnAnimateHameleonComplete);
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_complete");
        InstantiateParticleSystem(moveEffect.gameObject, animBall.transform.position + new Vector3(20f, 0, 1f), animBall);

        // If the loaded shell is already a Hameleon, the balls are swapped before the bonus runs
        // on arrival.
        if (Gun.inst.shell is Hameleon)
        {
            Gun.inst.ForceSwapBalls();
        }
    }

    private void OnAnimateHameleonComplete()
    {
        // Removing before adding leaves exactly one subscription, since the buy path removed it.
        buyHameleonButton.OnUp -= OnBuyHameleonButtonClick;
        buyHameleonButton.OnUp += OnBuyHameleonButtonClick;
        // Dropping the skip hooks stops a later pre-shoot or orientation event from running
        // completion twice.
        Gun.inst.OnPreShoot -= OnCompleteLoadProcessImmediately;
        WindowsManager.OnDeviceOrientationWillBeChanged -= OnDeviceOrientationWillBeChanged;

        InstantiateParticleSystem(loadEffect.gameObject, Gun.inst.shellMountPoint.position, Gun.inst);
        if (animBall != null)
        {
            LeanTween.cancel(animBall.gameObject);
            animBall.Destroy();
            animBall = null;
        }

        BonusFactory.Inst.Execute(BonusType.Hameleon);

        Gun.inst.EnableShoot();
        MPGame.inst.EndScoreTransaction();

        if (onCompleteAnimateHameleon != null)
        {
            onCompleteAnimateHameleon();
        }
    }

    #region helpers

    private GameObject InstantiateParticleSystem(GameObject prototype, Vector3 position, MonoBehaviourEx parent)
    {
        // The clone joins the parent's scene layer and gets a ParticlesMonitor if the prototype
        // lacks one, then monitoring starts.
        var newGO = Instantiate(prototype.gameObject);
        newGO.transform.position = position;
        parent.SceneLayer.AddNewGameObject(parent.gameObject, newGO);


        newGO.GetComponent<ParticleSystem>().Play();
        var particleAutodestroy = newGO.GetComponent<ParticlesMonitor>();
        if (particleAutodestroy == null) {
            particleAutodestroy = newGO.AddComponent<ParticlesMonitor>();
        }

        particleAutodestroy.StartMonitor();

        return newGO;
    }

    private void AddWaitingAnimation()
    {
        var animationName = "waiting" + (petalsDeath ? "_with_flower" : string.Empty);
        // Queued with zero delay after whatever is playing on track 0, and loops.
        skeleton.AnimationState.AddAnimation(0, animationName, true, 0);
    }

    #endregion

    #region hameleon buy

    public void OnBuyHameleonButtonClick(GameObject sender)
    {
        // The shop opens only while MPGame.inst.shotsCount is nonzero.
        if (MPGame.inst.shotsCount != 0)
        {
            ViewController shopWindow = InstancesManager.WindowsManager.CreateWindow(new BonusShopStarter(BonusType.Hameleon, false),null).View;
            shopWindow.OnWindowClosed += shopWindow_OnWindowClosed;
            shopWindow.Show();
        }
    }

    void shopWindow_OnWindowClosed(ViewController wnd)
    {
        // Proceeds only when a Hameleon was actually consumed on close; the button handler is
        // removed until OnAnimateHameleonComplete adds it back.
        if (PlayerController.Instance.PlayerInfo.UseBonus(BonusType.Hameleon))
        {
            buyHameleonButton.OnUp -= OnBuyHameleonButtonClick;

            MPGame.inst.ResetSleep();
            MPGame.inst.StartSleepTimer();

            MPGame.inst.StartScoreTransaction();
            skeleton.AddSkin("Ball1");
            skeleton.AddSkin("Ball2");
            skeleton.AddSkin("Petal_center");

            // Adds the petals still missing, e.g. seriesCount 2 with a max of 4 adds Petal4 and
            // Petal5.
            for (int i = MPGame.inst.seriesCount + 1; i <= MPGame.inst.maxSeriesCount; i++)
            {
                skeleton.AddSkin("Petal" + (i + 1));
            }

            seriesCount = MPGame.inst.seriesCount;
            waitingForAnimate = true;

            if (seriesCount < MPGame.inst.maxSeriesCount)
            {
                // Two increments: from 2 this plays "Petal4_clear" and leaves 4; the next
                // completion plays "Petal5_clear", which ends the chain.
                seriesCount++;
                skeleton.AnimationState.SetAnimation(0, "Petal" + (seriesCount++ + 1) + "_clear", false);
                // Double speed until AnimateHameleon resets it.
                skeleton.timeScale = 2f;
                skeleton.AnimationState.Complete += OnBuyAnimationComplete;
            }
            else
            {
                // Already at the maximum, so no clear animations are needed.
                AnimateHameleon(null);
            }
        }
    }

    void OnBuyAnimationComplete(Spine.TrackEntry trackEntry)
    {
        // If the level ended meanwhile, the chain stops and the score transaction closes without
        // granting the ball.
        if (MPGame.inst.IsLevelCompleted)
        {
            waitingForAnimate = false;
            skeleton.AnimationState.Complete -= OnBuyAnimationComplete;
            MPGame.inst.EndScoreTransaction();
            return;
        }

        // seriesCount is kept within 0..5 before the next animation name is built.
        if (seriesCount < 0)
        {
            seriesCount = 0;
        }

        // The last clear animation sets the game's series to its maximum and starts the ball
        // flight.
        if (trackEntry.Animation.Name == "Petal5_clear")
        {
            skeleton.AnimationState.Complete -= OnBuyAnimationComplete;
            MPGame.inst.seriesCount = MPGame.inst.maxSeriesCount;
            seriesCount = MPGame.inst.seriesCount;
            AnimateHameleon(null);
            return;
        }

        if (seriesCount > 5)
        {
            seriesCount = 5;
        }

        skeleton.AnimationState.SetAnimation(0, "Petal" + (seriesCount++ + 1) + "_clear", false);
    }
    #endregion

    public void OnBonusActivated(BonusType bonus)
    {
        if (waitingForAnimate)
        {
            return;
        }
        skeleton.AnimationState.SetAnimation(0, "win0" + Randomizer.GetRandValue(1, 4), false);
        AddWaitingAnimation();
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        onCompleteAnimateHameleon = null;
        // The gun may already be gone during teardown, hence the null check before unsubscribing.
        WindowsManager.OnDeviceOrientationWillBeChanged -= OnDeviceOrientationWillBeChanged;

        if (Gun.inst != null)
        {
            Gun.inst.OnShoot -= inst_OnShoot;
        }
    }
}
