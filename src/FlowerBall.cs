/*
 * Flower ball that matches with mounted, unlocked, unprotected flowers of the same flowerId. On
 * landing, CollisionSend gathers the group through React and notifies the group's neighbours. A
 * group of three or more matches with staggered delays and the board is rechecked; a smaller group
 * plays a mismatch impulse. MatchImpl shrinks and fades the ball, spawns petals and shows its
 * score, sending the petals toward a target counter when that counter accepts them. In flower-rain
 * mode, Shoot starts a coroutine that explodes the ball once it rises past a random height, and a
 * wall hit explodes it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class FlowerBall : BoardActiveBall
{
    public const int TypesCount = 5;

    /// <summary>
    /// Indexed by flowerId - 1, so flower 1 maps to FloristMagenta and flower 5 to FloristWhite.
    /// </summary>
    protected static readonly List<AchievementTypes> achievementTypesFlorists = new List<AchievementTypes>()
    {
        AchievementTypes.FloristMagenta,
        AchievementTypes.FloristYellow,
        AchievementTypes.FloristBlue,
        AchievementTypes.FloristRed,
        AchievementTypes.FloristWhite
    };

    [NonSerialized]
    public int flowerId;

    [NonSerialized]
    public ParticleSystem tail;

    [NonSerialized]
    public ParticleSystem explosion;

    /// <summary>
    /// Set on a wall bounce; when a bounced shot later matches, the BounceFairy counter is
    /// advanced.
    /// </summary>
    protected bool achieveBounceFairy = false;

    /// <summary>
    /// World y at which a flower-rain shot explodes, chosen in 100..300 at Shoot.
    /// </summary>
    private float explDistance;
    private Coroutine monitoring;

    public static string GetSpriteName(int bid, bool defaultSprite = false)
    {
        // E.g. bid 3 gives "flower_3", or "flower_3/0" when defaultSprite is true.
        return "flower_" + bid + (defaultSprite ? "/0" : string.Empty);
    }

    public override void Init()
    {
        base.Init();
        name = "FlowerBall_" + flowerId;
        isFlower = true;
        id = flowerId;
    }

    public override void InitVision()
    {
        base.InitVision();
        if(MPGame.inst.isFlowerRain && Vision.VisionShadow != null)
        {
            Vision.VisionShadow.IsEnabled = false;
        }
        // The int overload of Random.Range excludes its maximum, so the variant suffix is "/0" or
        // "/1".
        SetSprite(GetSpriteName(flowerId) + "/" + UnityEngine.Random.Range(0, 2));
    }

    public override bool CollisionSend(Ball collision)
    {
        bool playMismatchAnim = true;
        List<Ball> reactList = React();
        ReactNeighbours(reactList);
        // Matched balls start 0.05 s apart, e.g. a group of three starts at 0, 0.05 and 0.1 s. A
        // match returns false, so no mismatch animation plays.
        if (reactList.Count >= 3)
        {
            float delay = 0;
            for (int i = 0; i < reactList.Count; i++)
            {
                Ball ball = reactList[i];
                if (ball != null)
                {
                    ball.Match(delay);
                    delay += 0.05f;
                }
            }

            if(achieveBounceFairy)
            {
                AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.BounceFairy, (e) =>
                {
                    e.AddValue(1).TryShowNextAchieve();
                });

            }

            MPGame.inst.Match();
            board.CheckObjectsMount();
            board.CheckFieldOfForce();
            playMismatchAnim = false;

            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_expl_" + Randomizer.GetRandValue(1, 3));
        }
        else
        {
            StartImpulseAnimation(cachedTransform);
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "add_flower");
            NoMatch();
            MPGame.inst.NoMatch();
        }
        // Locked neighbours are unlocked whether or not a match happened.
        for (int i = 0; i < next.Count; i++)
        {
            if (next[i].IsLocked)
            {
                next[i].Unlock();
            }
        }

        DetachTail();

        return playMismatchAnim;
    }

    public void ReactNeighbours(List<Ball> reactList)
    {
        OnNeighbourWasReacted();
        // Tracks neighbours already notified so a ball shared by several group members gets one
        // call from this loop.
        List<Ball> processedNeighbours = new List<Ball>();
        for (int i = 0; i < reactList.Count; i++)
        {
            for (int j = 0; j < reactList[i].next.Count; j++)
            {
                bool processNeighbour = !processedNeighbours.Contains(reactList[i].next[j]);
                if (processNeighbour)
                {
                    reactList[i].next[j].OnNeighbourWasReacted();
                    processedNeighbours.Add(reactList[i].next[j]);
                }
            }
        }
    }

    public override List<Ball> React()
    {
        return ReactBase(ReactFilter);
    }

    bool ReactFilter(Ball ball)
    {
        // Joins the group only when it is a flower with the same flowerId, is mounted, and is
        // neither locked nor protected.
        return ball.isFlower && (((FlowerBall)ball).flowerId == flowerId) && ball.isMounted && !ball.IsLockedOrProtected;
    }

    public override void Shoot(Vector2 direct, float speed = 1, bool isFlowerRain = false)
    {
        base.Shoot(direct, speed, isFlowerRain);
        if(MPGame.inst.isFlowerRain)
        {
            gameObject.layer = LayerMask.NameToLayer("Phys1");
            // Draws the explosion height, then polls it every frame until Explode runs.
            explDistance = Randomizer.GetRandValue(100f, 300f);
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "firework_0" + Randomizer.GetRandValue(1, 4));
            monitoring = StartCoroutine(MonitorExplosionArea());
        }
    }

    protected override GameObject GetTail(bool isFlowerRain)
    {
        return Instantiate(isFlowerRain ? EffectsContainer.Instance.flowerTailRain.gameObject : EffectsContainer.Instance.flowerTail.gameObject, cachedTransform.position, Quaternion.identity);
    }

    protected override GameObject GetExplosion()
    {
        return Instantiate(EffectsContainer.Instance.flowerRainExplosion.gameObject, cachedTransform.position, Quaternion.identity);
    }

    protected override void InitTail(bool isFlowerRain)
    {
        GameObject goTail = GetTail(isFlowerRain);
        if (goTail != null)
        {
            goTail.transform.parent = cachedTransform;
            // The tail sits 15 units behind the ball on z and uses the ball's layer, which the
            // flower-rain Shoot may already have changed to Phys1.
            goTail.transform.localPosition = new Vector3(0, 0, 15);
            LayerHelper.SetLayerRecursive(goTail.gameObject, gameObject.layer);

            TailMaterial mat = goTail.GetComponent<TailMaterial>();
            if (mat != null)
            {
                mat.Init(id);
            }

            ParticleSystem ps = goTail.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
                tail = ps;
            }
        }

        // The explosion exists only in flower rain; it stays attached and unplayed until Explode.
        if (isFlowerRain)
        {
            GameObject goExplosion = GetExplosion();
            if (goExplosion != null)
            {
                goExplosion.transform.parent = cachedTransform;
                goExplosion.transform.localPosition = new Vector3(0, 0, -50);
                LayerHelper.SetLayerRecursive(goExplosion.gameObject, gameObject.layer);
                explosion = goExplosion.GetComponent<ParticleSystem>();
            }
        }
    }

    protected override void OnWallsCollision()
    {
        base.OnWallsCollision();
        achieveBounceFairy = true;
        if (MPGame.inst.isFlowerRain)
        {
            // In flower rain a wall hit ends the shot at once, before the height check fires.
            Explode();
        }
    }

    private IEnumerator MonitorExplosionArea()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            if (MPGame.inst.isFlowerRain)
            {
                if (cachedTransform.position.y >= explDistance)
                {
                    // Clearing monitoring first makes Explode skip StopCoroutine; the coroutine
                    // then ends through yield break.
                    monitoring = null;
                    Explode();
                    yield break;
                }
            }
        }
    }

    protected void Explode()
    {
        // Does nothing while a level is loading, so the ball stays as it is.
        if (LevelsManager.isLevelLoading)
        {
            return;
        }
        MPGame.inst.StartScoreTransaction();
        MPGame.inst.EndScoreTransaction();
        // The ball is moved under the board before physics is removed and MatchImpl runs.
        Board.Main.SceneLayer.AddNewGameObject(gameObject);
        cachedTransform.parent = Board.Main.transform;
        DestroyPhysics(true);
        DetachTail();
        MatchImpl();
        // When Platformer.IsOptimizationNeeded is true the explosion is not played; the reference
        // is cleared either way.
        if (!Platformer.IsOptimizationNeeded())
        {
            DetachParticleSystemAndPlay(explosion);
        }
        if (monitoring != null)
        {
            StopCoroutine(monitoring);
        }
        monitoring = null;
        explosion = null;
    }

    protected override void MatchImpl()
    {
        FadeOut(0.5f);
        if (!Platformer.IsOptimizationNeeded())
        {
            // The match effect is placed 15 units in front of the ball and then reparented to the
            // ball's parent. Because it keeps its world position, it is not scaled to zero and
            // destroyed with the ball.
            LeanTween.scale(gameObject, new Vector3(0, 0, 0), 0.5f).setOnComplete(new Action(Destroy));
            MatchEffect matchEffect = EffectsContainer.Instance.CreateMatchEffect(flowerId - 1, transform.position);
            matchEffect.transform.parent = cachedTransform;
            matchEffect.transform.localPosition = new Vector3(0, 0, -15);
            matchEffect.transform.parent = cachedTransform.parent;
            matchEffect.Execute();
        }
        else
        {
            LeanTween.scale(gameObject, new Vector3(0, 0, 0), 0.25f).setOnComplete(new Action(Destroy));
        }

        int petalsCount = Petal.PetalsCounter.PetalsCount;
        SceneLayer topLayer = InstancesManager.SceneLayersManager.GetLayer(global::SceneLayer.LayerType.TopMost);
        SceneLayer guiLayer = InstancesManager.SceneLayersManager.GetLayer(global::SceneLayer.LayerType.GUI);
        TargetCounter counter = MPGame.GameInterface.GetCounter(flowerId);
        // All petals of this match share one PetalsCounter built from the current PetalsCount and
        // model.
        Petal.PetalsCounter petalsCounter = new Petal.PetalsCounter(petalsCount, model);
        for (int i = 0; i < petalsCount; i++)
        {
            Vector3 position = cachedTransform.position;
            position.z = topLayer.transform.position.z + 10;
            // Positions are converted from this layer's camera to the top layer's camera, 10 units
            // in front of the top layer.
            position = Extensions.CamToCam_ConvertPosition(position, this.SceneLayer.mainCamera, topLayer.mainCamera);
            Petal petal = EffectsContainer.Instance.CreatePetal(position);
            petal.flowerId = flowerId;
            petal.counter = petalsCounter;
            if (counter != null && counter.IsFlyTarget)
            {
                petal.hasTarget = true;
                petal.targetPosition = Extensions.CamToCam_ConvertPosition(counter.Icon.transform.position, guiLayer.mainCamera, topLayer.mainCamera, topLayer.transform.position.z + 10);
            }
            petal.Execute();
        }

        // With a fly-target counter the score is only previewed through GetFutureScore; otherwise
        // AddFlower is called here.
        if (counter != null && counter.IsFlyTarget)
        {
            ShowScoreLabel(MPGame.inst.GetFutureScore(model, MPGame.MatchType.Match), gameObject, model.GetFlowerColor());
        }
        else
        {
            ShowScoreLabel(MPGame.inst.AddFlower(model, MPGame.MatchType.Match), gameObject, model.GetFlowerColor());
        }
        AchievementFlorist();
    }

    public override void FlyFromBoardImpl(bool isTarget)
    {
        if (isTarget)
        {
            MoveToTopLayer();
            // Outward direction from the board centre, e.g. a ball 100 units right of centre moves
            // 200 units further right before flying to its target.
            Vector3 direction = new Vector3(cachedTransform.position.x - Board.Main.transform.position.x, cachedTransform.position.y - Board.Main.transform.position.y, 0).normalized;
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.5f);
            LeanTween.scale(gameObject, Vector3.one, 0.5f).setDelay(0.5f);
            TargetCounter counter = MPGame.GameInterface.GetCounter(flowerId);
            if (counter != null && counter.IsFlyTarget)
            {
                // With a fly-target counter the ball pauses at the outward point and then goes on
                // through FlyToTarget; otherwise it drifts 500 units while fading and finishes
                // through OnFlightCompleted.
                LeanTween.move(gameObject, cachedTransform.position + direction * 200, 0.8f).setEase(LeanTweenType.easeOutQuad).setOnComplete(FlyToTarget);
            }
            else
            {
                LeanTween.move(gameObject, cachedTransform.position + direction * 500, 1f).setEase(LeanTweenType.easeOutQuad);
                FadeOut(1f).setOnComplete(OnFlightCompleted);
            }
            if (isFirstTarget)
            {
                InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_separate");
                isFirstTarget = false;
            }
        }
        else
        {
            base.FlyFromBoardImpl(isTarget);
            // Balls that are not targets fall through the base flight and count as a Drop.
            MPGame.inst.AddFlower(model, MPGame.MatchType.Drop);
            if (isFirstFly)
            {
                InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_separate");
                isFirstFly = false;
            }
        }
        AchievementFlorist();
    }

    private void FlyToTarget()
    {
        StopRotation();
        // The counter is looked up again because 0.8 s have passed since the flight started.
        TargetCounter counter = MPGame.GameInterface.GetCounter(flowerId);
        if (counter != null && counter.IsFlyTarget)
        {
            Vector3 targetPosition = GetTargetCounterPosition(counter);
            LeanTween.move(gameObject, targetPosition, 1f).setEase(LeanTweenType.easeOutExpo).setOnComplete(OnFlightCompleted);
            FadeOut(1f);
        }
    }

    private void AchievementFlorist()
    {
        if (MPGame.inst.isFlowerRain)
        {
            return;
        }
        // Only ids 1..5 have a Florist achievement; for other ids nothing happens.
        if (flowerId <= achievementTypesFlorists.Count && flowerId > 0)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(achievementTypesFlorists[flowerId - 1], (e) =>
            {
                e.AddValue(1).TryShowNextAchieve();
            });
        }
    }

    protected override void OnKillZone()
    {
        base.OnKillZone();
        DetachTail();
    }

    public override void Destroy()
    {
        // Several paths call DetachTail, and it clears tail each time, so later calls pass null.
        DetachTail();
        base.Destroy();
    }

    public void DetachTail()
    {
        DetachParticleSystemAndStop(tail);
        tail = null;
    }

    public static bool IsFlowerBall(int id)
    {
        // Inclusive range, so ids 1 to 5 are flowers.
        return id >= 1 && id <= TypesCount;
    }

    protected override bool IsMakeBounceScore
    {
        get
        {
            return true;
        }
    }
}
