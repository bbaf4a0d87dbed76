/*
 * Lightning-striking ball. When handed a source ball, it hits that ball only if the source reports
 * IsDestroyByDarkSector and lies within 84 units. A hit burns the source away and flashes this
 * ball and its neighbouring DarkSectorBalls. In ExecuteAction, Shock and Lightning show short
 * effects under ShockRoot. BurnBall then fades out and destroys the source, keeping a spark effect
 * under this ball. StartLightningReaction restarts the sprite animations of this ball and its
 * direct neighbours with staggered delays. Between strikes, StartAnimation picks a DarkCloud clip
 * and StartMoving launches four endless tweens that wobble the sprite's scale and position.
 * StartSpriteAnimation keeps the clip paused for a delay, and animLTID tracks that delay so each
 * new call replaces the pending resume.
 */
using UnityEngine;

public class DarkSectorBall : Ball
{
    /// <summary>
    /// Shared by all instances; Init copies whatever it holds at that moment into boardType before
    /// base.Init runs.
    /// </summary>
    public static Board.BoardType darkSectorBallBoardType = Board.BoardType.Top;
    private tk2dSpriteAnimator anim;

    public GameObject ShockRoot;
    public tk2dSprite ShockSprite;
    public tk2dSprite ShockLightning;

    /// <summary>
    /// Id of the pending delayed-resume tween; stays -1 until the first StartSpriteAnimation call.
    /// </summary>
    private int animLTID = -1;

    public override void Init()
    {
    	boardType = darkSectorBallBoardType;
        base.Init();
        name = "DarkSector";
        isAction = true;
        Vision.gameObject.transform.localPosition = Vision.gameObject.transform.localPosition.Z(Randomizer.GetRandValue(-0.5f, 0.5f));
        CircleCollider2D collider = Colliders[0] as CircleCollider2D;
        // Enlarges the first collider by 20%, e.g. a radius of 30 becomes 36.
        collider.radius *= 1.2f;
        StartAnimation();
    }

    public override bool ExecuteAction (Ball source)
    {
        if(!source.IsDestroyByDarkSector())
        {
            return false;
        }
        Vector2 point1 = source.transform.position;
        Vector2 point2 = transform.position;
        // Distance is measured in the XY plane only, since the Vector2 conversions drop z.
        if(Vector2.Distance(point1, point2) > 84f)
        {
            return false;
        }

        Shock(source);
        Lightning(source);
        // BurnBall waits for a 0.25 s fade before calling Destroy, so the source's transform is
        // still usable by the impulse animation below.
        BurnBall(source);
        StartLightningReaction();

        StartImpulseAnimation(source.transform);

        MPGame.inst.NoMatch();

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "thunder_strike");

        AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.Zeus, (e) =>
        {
            e.AddValue(1).TryShowNextAchieve();
        });

        return true;
    }
    	
    private void Shock(Ball ball)
    {
        ShockRoot.SetActive(true);
        ShockSprite.gameObject.transform.position = ball.transform.position;
        ShockSprite.gameObject.SetActive(true);
        ShockSprite.SetAlpha(0);
        // The target alpha is 255 when the alpha reads 0 and 0 otherwise. After two clamped
        // repeats only the sprite is hidden; ShockRoot is switched off by Lightning's completion.
        LeanTween.alphaSprite(ShockSprite, ShockSprite.color.a == 0 ? 255 : 0, 0.15f).setLoopClamp().setEase(LeanTweenType.easeInOutExpo).setRepeat(2).setOnComplete(() =>
        {
            ShockSprite.gameObject.SetActive(false);
        });
    }

    public void Lightning(Ball ball)
    {
        ShockRoot.SetActive(true);
        // The direction from ShockRoot to the ball, flattened to 2D. The rotation turns the
        // sprite's downward axis toward it, and the sprite sits 64 * 0.75 = 48 units out, e.g. a
        // ball straight to the right gives localPosition (48, 0, 0).
        Vector3 offset = (Vector2)ball.transform.position - (Vector2)ShockRoot.transform.position;
        offset.Normalize();
		ShockLightning.transform.rotation = Quaternion.FromToRotation(new Vector3(0, -1), offset);
        ShockLightning.transform.localPosition = offset * 64f * 0.75f;
        ShockLightning.gameObject.SetActive(true);
        ShockLightning.transform.localScale = Vector3.one;
        // Flips scale x between 1 and -1 for three repeats, then hides both the bolt and
        // ShockRoot.
        LeanTween.scaleX(ShockLightning.gameObject, ShockLightning.transform.localScale.x * -1, 0.14f).setLoopClamp().setEase(LeanTweenType.easeInOutExpo).setRepeat(3).setOnComplete(() =>
        {
            ShockLightning.gameObject.SetActive(false);
            ShockRoot.SetActive(false);
        });
    }

    private void BurnBall(Ball ball)
    {
        ball.DestroyPhysics(true);
        ball.blockProcessCollisions = true;
        if(ball is FlowerBall)
        {
            (ball as FlowerBall).DetachTail();
        }
        ball.FadeOut(0.25f).setOnComplete(() => 
        {
            ball.Destroy();
        });
        var shockFx = Instantiate(EffectsContainer.Instance.shockEffect, ball.transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
        // Parenting the effect to the ball and zeroing localPosition puts it at the ball's origin.
        // Reparenting to this ball keeps that world position but lets the effect outlive the
        // burned ball. It is destroyed after 5 s.
        shockFx.transform.parent = ball.transform;
        shockFx.transform.localPosition = Vector3.zero;
        shockFx.transform.parent = transform;
        shockFx.Play();

        Destroy(shockFx.gameObject, 5);
    }

    public void StartLightningReaction()
    {
        // This ball waits 0.05 s, and each other DarkSectorBall in next waits 0.05 s longer than
        // the previous one, e.g. two such neighbours wait 0.10 s and 0.15 s.
        float time = 0.05f;
        StartSpriteAnimation(time);
        for (int i = 0; i < next.Count; i++)
        {
            if (next[i] is DarkSectorBall && next[i] != this)
            {
                time += 0.05f;
                var darkSectorBall = next[i] as DarkSectorBall;
                if (darkSectorBall != null)
                {
                    darkSectorBall.StartSpriteAnimation(time);
                }
            }
        }
    }

    void StartAnimation()
    {
        anim = Vision.SpriteVision.GetComponent<tk2dSpriteAnimator>();
        // Each animation event rewinds and pauses the clip with a fresh random delay, so the
        // sprite plays the clip through once and then idles until its next resume.
        anim.AnimationEventTriggered = (a, b, c) =>
        {
            StartSpriteAnimation();
        };
        anim.Play(anim.GetClipByName("DarkCloud" + Randomizer.GetRandValue(1, 4)));
        StartSpriteAnimation();
        Vision.SpriteVision.transform.localPosition = new Vector2(Randomizer.GetRandValue(-6.6f, 6.6f), Randomizer.GetRandValue(-9.900001f, 9.900001f));
        StartMoving();
        ShockSprite.gameObject.SetActive(false);
        ShockLightning.gameObject.SetActive(false);
        // The shock objects stay hidden until a strike turns them on.
        ShockRoot.SetActive(false);
    }

    private void StartMoving()
    {
        // Starts four ping-pong tweens. Scale stays in 0.9..1.2, with steps of 0.05..0.3 over
        // 0.4..1.2 s. Position stays within ±6.6 on x and ±5.7156 on y of Vision's local position
        // as read now, with larger steps over 1..2.5 s.
        StartTransformAnimation(Vision.SpriteVision.gameObject, LeanTween.scaleX, go => go.transform.localScale.x,
            0.4f, 1.2f, 0.05f, 0.3f, 0.9f, 1.2f);
        StartTransformAnimation(Vision.SpriteVision.gameObject, LeanTween.scaleY, go => go.transform.localScale.y,
            0.4f, 1.2f, 0.05f, 0.3f, 0.9f, 1.2f);
        StartTransformAnimation(Vision.SpriteVision.gameObject, LeanTween.moveLocalX, go => go.transform.localPosition.x,
            1f, 2.5f, 3.3f, 9.900001f, Vision.transform.localPosition.x - 6.6f, Vision.transform.localPosition.x + 6.6f);
        StartTransformAnimation(Vision.SpriteVision.gameObject, LeanTween.moveLocalY, go => go.transform.localPosition.y,
            1f, 2.5f, 2.8578f, 8.5734005f, Vision.transform.localPosition.y - 5.7156f, Vision.transform.localPosition.y + 5.7156f);
    }

    public void StartSpriteAnimation(float pause = 0)
    {
        // Cancelling the previous resume keeps only one pending delay, so an earlier, shorter wait
        // cannot resume the clip early.
        LeanTween.cancel(anim.gameObject, animLTID);
        anim.PlayFromFrame(0);
        anim.Pause();
        // A pause of 0, which is also the default, means a random wait of 1..35 s, so a caller
        // cannot request an immediate resume.
        if(pause == 0)
        {
            pause = Randomizer.GetRandValue(1f, 35f);
        }
        animLTID = LeanTween.delayedCall(anim.gameObject, pause, () => 
        {
            anim.Resume();
        }).id;
    }

    private void StartTransformAnimation(GameObject go, System.Func<GameObject, float, float, LTDescr> leanFunk, System.Func<GameObject, float> getCurrentValueFunc,
        float timeFrom, float timeTo, float deltaFrom, float deltaTo, float minVal, float maxVal, bool up = true)
    {
        // Each leg picks its own duration and step. Going up caps at maxVal and going down floors
        // at minVal, then the completion callback starts the opposite leg. Example: value 1.0, up,
        // step 0.3 gives min(1.3, 1.2) = 1.2; a following down step of 0.1 gives 1.1.
        float time = Randomizer.GetRandValue(timeFrom, timeTo);
        float deltaVal = Randomizer.GetRandValue(deltaFrom, deltaTo);

        float curVal = getCurrentValueFunc(go);
        float newVal;
        if(up)
        {
            newVal = Mathf.Min(curVal + deltaVal, maxVal);
        }
        else
        {
            newVal = Mathf.Max(curVal - deltaVal, minVal);
        }

        leanFunk(go, newVal, time).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
        {
            StartTransformAnimation(go, leanFunk, getCurrentValueFunc, timeFrom, timeTo, deltaFrom, deltaTo, minVal, maxVal, !up);
        });
    }

    /// <summary>
    /// The empty override means the base implementation is not run for this ball.
    /// </summary>
    public override void MakePixelPerfect()
    {
        
    }

    public override LTDescr FadeIn (float time)
    {
        // Always animates from fully transparent, whatever the current alpha is.
        return Vision.AnimateAlpha(0, 1, time);
    }
    	
    public override LTDescr FadeOut (float time)
    {
        return Vision.AnimateAlpha(1, 0, time);
    }

    protected override LTDescr ImpulseMoveAnimation(Vector3 impulse, float time)
    {
        // Stops every tween on Vision, then moves it to the impulse as a local position.
        LeanTween.cancel(Vision.gameObject);
        return LeanTween.moveLocal(Vision.gameObject, impulse, time);
    }

    protected override Vector2 GetImpulseDirection(Transform src, Transform dst)
    {
        // Briefly places src under dst's parent so both local positions share one space.
        // Reparenting keeps world position, so the result is dst's offset from src in that
        // parent's space; src's parent is then restored. The z part is dropped when the value is
        // returned as Vector2.
        var srcParent = src.parent;
        src.parent = dst.parent;
        var vec = dst.localPosition - src.localPosition;
        src.parent = srcParent;
        return vec;
    }
}
