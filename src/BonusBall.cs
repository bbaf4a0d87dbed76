/*
 * A ball that carries a bonus instead of matching. It cannot be swapped, shows its bonus sprite,
 * and on any collision runs ExecuteBonus against the hit ball. The immediate flag marks bonuses
 * that fire without a shot. ExecuteBonusImmediate raises the shot event, runs the subclass hook,
 * then destroys the ball or only hides its vision, depending on immediateDestroy.
 */
using UnityEngine;

public class BonusBall : Ball
{
    public BonusType bonusType;

    /// <summary>
    /// Defaults to false, so ExecuteBonusImmediate refuses unless a subclass sets this.
    /// </summary>
    protected bool immediate;
    protected bool stationary = true;
    /// <summary>
    /// When false, an immediate bonus keeps its object but deactivates its vision.
    /// </summary>
    protected bool immediateDestroy = true;
    
    public bool IsImmediate
    {
        get
        {
            return immediate;
        }
    }

    public override bool IsCanBeSwapped
    {
        get { return false; }
    }

    public override void Init()
    {
        base.Init();

        name = "BonusBall";

        InitBonusSprite();

        isBonus = true;
    }

    public virtual void InitBonusSprite()
    {
        SetSprite(BonusHelper.GetBonusSprite(bonusType, BonusHelper.BonusSpriteType.Game));
    }

    public virtual void GetBonus()
    {
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bonus_activate");
    }
    
    public virtual bool ExecuteBonusImmediate()
    {
        // Returns false when not immediate or with no running game; on success it also clears
        // achieveManOfPrinciple.
        if (!immediate || MPGame.inst == null)
        {
            return false;
        }

        RaiseOnShot();

        ExecuteBonusImmediateImpl();

        if (immediateDestroy)
        {
            Destroy();
        }
        else if (Vision != null)
        {
            Vision.gameObject.SetActive(false);
        }

        MPGame.inst.achieveManOfPrinciple = false;

        return true;
    }

    protected virtual void ExecuteBonusImmediateImpl() 
    {
    }

    public virtual void ExecuteBonus(Ball collision) 
    {
    }

    public void LoadBonusToGun()
    {
        // Re-initialised before loading, and only afterwards marked as no longer stationary.
        Init();
        Gun.inst.LoadBall(this);
        stationary = false;
    }

    /// <summary>
    /// Reports the collision as handled after applying the bonus to the ball that was hit.
    /// </summary>
    public override bool CollisionSend(Ball collision)
    {
        ExecuteBonus(collision);
        return true;
    }
}
