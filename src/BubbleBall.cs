/*
 * A shot ball with its own model that does not count as a flower and skips vision setup. Unless
 * flower rain is on, shooting it blocks the gun from loading the next ball, and Destroy lifts that
 * block. On hitting a free flower, the bubble attaches and eases onto it. OnAttachCompleted then
 * takes the flower off the board and slides it into the gun. OnPlacedIntoGun, or OnPreShoot if the
 * gun fires first, loads the flower and pops the bubble. Hitting any other ball pops it in place;
 * the kill zone counts as no match. The carried flower is always found as the bubble's parent.
 */
using UnityEngine;

public class BubbleBall : FlowerBall 
{
    public tk2dSprite background;
    public tk2dSpriteAnimator boomAnimation;

    public override void Init()
    {
        // Set before base.Init so they are in place when it runs.
        flowerId = 5;
        model = new LevelModel.BubbleBallModel();

        base.Init();

        name = "BubbleBall";
        
        isFlower = false;
    }

    public override void InitVision()
    {
        //empty to not init vision.
    }

    public override void Shoot(Vector2 direct, float speed = 1, bool isFlowerRain = false)
    {
        base.Shoot(direct, speed, isFlowerRain);

        if (!MPGame.inst.isFlowerRain)
        {
            MPGame.Gun.BlockNextBallLoad = true;
        }
    }

    protected override GameObject GetTail(bool isFlowerRain)
    {
        GameObject res = isFlowerRain ? EffectsContainer.Instance.bubbleTailRain.gameObject : EffectsContainer.Instance.bubbleTail.gameObject;
        return Instantiate(res, cachedTransform.position, Quaternion.identity) as GameObject;
    }

    public override bool CollisionSend(Ball collision)
    {
        return true;
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        // Set on the first ball contact, so later contacts are ignored even if that contact exits
        // early.
        if (blockProcessCollisions)
        {
            return;
        }

        if (collision.collider.tag == "Ball")
        {
            blockProcessCollisions = true;

            // The collider's position is resolved to a ball by BoardsController; when none is
            // found, processing stops with collisions still blocked.
            Ball collisionBall = BoardsController.GetTheMostPriorityBallByPos(collision.collider.transform.position);
            if (collisionBall == null)
            {
                return;
            }
            
            DarkSectorBall darkSector = collisionBall as DarkSectorBall;

            // A dark sector reacts to the hit, but processing still continues below.
            if (darkSector != null)
            {
                darkSector.Lightning(this);
                darkSector.StartImpulseAnimation(transform);
                darkSector.StartLightningReaction();
            }

            DestroyPhysics(false);
            DetachTail();

            if (collisionBall.isFlower && !collisionBall.IsLockedOrProtected)
            {
                // Parented at z -1, then eased to the flower's centre in 0.2 s before
                // OnAttachCompleted runs.
                RotateBoard(collisionBall);

                transform.parent = collisionBall.transform;
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1);

                LeanTween.moveLocal(gameObject, new Vector3(0, 0, -1), 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(OnAttachCompleted);
            }
            else
            {
                if (collisionBall.IsLocked)
                {
                    collisionBall.Unlock();
                }

                MPGame.inst.EndScoreTransaction();

                // A spider ball handles the bubble itself, so neither the board rotation nor the
                // pop happens here.
                if (collisionBall is SpiderBall)
                {
                    collisionBall.ExecuteAction(this);

                    return;
                }
                
                RotateBoard(collisionBall);
                BlowUp();
            }
        }
        else if (collision.collider.tag == "KillZone")
        {
            // Counted as no match, and the open score transaction is closed.
            OnKillZone();
            MPGame.inst.NoMatch();
            MPGame.inst.EndScoreTransaction();

            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bubble_pop");
        }
        else
        {
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_rico");

            OnWallsCollision();
        }
    }

    private void RotateBoard(Ball ball)
    {
        ball.board.RotateByImpulse(transform.position, velocity.normalized);
    }

    private void OnAttachCompleted()
    {
        // The parent is the flower the bubble attached to. It leaves the board, the board
        // re-checks mounts and force field, and the flower moves to the gun's persistent mount at
        // z -6, curving to its origin over 1 s.
        Ball collisionBall = transform.parent.gameObject.GetComponent<Ball>();
        collisionBall.DismountFromBoard(true, false);

        board.CheckObjectsMount();
        board.CheckFieldOfForce();

        collisionBall.transform.parent = MPGame.Gun.shellMountPointPersistent.transform;

        collisionBall.transform.localPosition = new Vector3(collisionBall.transform.localPosition.x, collisionBall.transform.localPosition.y, -6);

        LeanTween.moveLocalY(collisionBall.gameObject, 0, 1).setEase(LeanTweenType.easeOutQuad);
        LeanTween.moveLocalX(collisionBall.gameObject, 0, 1).setEase(LeanTweenType.easeInQuad).setOnComplete(OnPlacedIntoGun);

        MPGame.Gun.OnPreShoot += OnPreShoot;

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bubble_return");
    }

    private void OnPreShoot()
    {
        // The gun fired first, so the flower's slide is cut short and placement finishes now.
        Ball collisionBall = transform.parent.gameObject.GetComponent<Ball>();
        LeanTween.cancel(collisionBall.gameObject);
        OnPlacedIntoGun();
    }

    private void OnPlacedIntoGun()
    {
        MPGame.Gun.OnPreShoot -= OnPreShoot;

        Ball collisionBall = transform.parent.gameObject.GetComponent<Ball>();

        if (collisionBall.IsLocked)
        {
            collisionBall.Unlock();
        }

        MPGame.Gun.LoadBall(collisionBall, true);

        // With no shell reported, the gun drops and OnDrop checks for level completion; otherwise
        // tracers are shown for the loaded flower.
        if (MPGame.Gun.CheckForShellNonExistance())
        {
            MPGame.Gun.OnDrop += OnDrop;
            MPGame.Gun.Drop();
        }
        else 
        {
            MPGame.Gun.ShowTracers();
        }
        
        MPGame.inst.EndScoreTransaction();

        BlowUp();
    }

    private void OnDrop()
    {
        MPGame.Gun.OnDrop -= OnDrop;
        MPGame.inst.CheckLevelCompleted();
    }


    protected override void MatchImpl()
    {
        BlowUp();
        // The score shown is whatever AddFlower returns for a match.
        ShowScoreLabel(MPGame.inst.AddFlower(model, MPGame.MatchType.Match), gameObject, ((LevelModel.FlowerBallModel)model).GetFlowerColor());
    }

    public override void FlyFromBoard()
    {
        //No highlight for this type of flower
    }

    private void BlowUp()
    {
        Vision.Alpha = 0;
        Tweeners.TweenSpriteAlpha(background, 0, .25f);
        LeanTween.scale(background.gameObject, new Vector3(1.15f, 1.15f, 1.15f), .25f).setEase(LeanTweenType.easeOutBack);

        boomAnimation.gameObject.SetActive(true);
        // The ball is destroyed only when the boom animation completes.
        boomAnimation.AnimationCompleted += (a, c) => { Destroy(); };

        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bubble_pop");
    }

    protected override bool IsMakeBounceScore
    {
        get
        {
            return false;
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        // Clears the gun block set in Shoot and refreshes the shell.
        MPGame.Gun.BlockNextBallLoad = false;
        MPGame.Gun.UpdateShell();
    }
}
