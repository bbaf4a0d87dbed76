/*
 * A board ball holding a bonus. When it is knocked off, it slides into the gun's shell mount point
 * instead of flying away. Once it arrives, or when the gun is about to fire, it runs the bonus
 * through BonusFactory, closes the score transaction that FlyFromBoard opened, and destroys
 * itself. Its id range starts at SpiderBall.LastId and spans TypesCount ids.
 */
using UnityEngine;

public class BonusContainerBall : BoardActiveBall 
{
    public static int TypesCount = 1;
    public BonusType bonusType;

    public static int StartId { get { return SpiderBall.LastId; }}
    public static int LastId { get { return StartId + TypesCount; }}
    
    public override void Init()
    {
        base.Init();

        name = "BonusContainerBall";
        SetSprite(BonusHelper.GetBonusSprite(bonusType, BonusHelper.BonusSpriteType.Game));

        isBonus = true;
    }

    public override void FlyFromBoardImpl(bool isTarget)
    {
        transform.parent = Gun.inst.shellMountPoint;
        
        LeanTween.moveLocalY(gameObject, 0, 1).setEase(LeanTweenType.easeOutQuad);
        // Different easings on X and Y curve the path; only the X tween's completion triggers
        // placement.
        LeanTween.moveLocalX(gameObject, 0, 1).setEase(LeanTweenType.easeInQuad).setOnComplete(OnPlacedIntoGun);

        Gun.inst.OnPreShoot += OnPreShoot;
    }

    private void OnPreShoot()
    {
        // If the gun fires before the slide ends, the slide is cancelled and the bonus runs at
        // once.
        LeanTween.cancel(gameObject);
        OnPlacedIntoGun();
    }

    private void OnPlacedIntoGun()
    {
        // Unsubscribing first ensures the handler cannot run a second time.
        Gun.inst.OnPreShoot -= OnPreShoot;
        BonusFactory.Inst.Execute(bonusType);

        MPGame.inst.EndScoreTransaction();

        Destroy();
    }
}
