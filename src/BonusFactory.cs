/// <summary>
/// Runs a bonus by its type: makes the bonus ball through BallsFactory, lets it take effect
/// (GetBonus loads a thrown bonus into the gun) and runs it at once when it is an immediate one.
/// </summary>
public class BonusFactory
{
    protected static BonusFactory inst;

    public static BonusFactory Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new BonusFactory();
            }
            return inst;
        }
    }

    /// <summary>
    /// Returns the bonus ball, or null for a type that has no ball (Crystals, Life, UnlockKey...).
    /// </summary>
    public BonusBall Execute(BonusType type)
    {
        BonusBall ball = BallsFactory.Instance.InstantiateBonusBall(type);
        if (ball == null)
        {
            return null;
        }
        ball.GetBonus();
        if (ball.IsImmediate)
        {
            ball.ExecuteBonusImmediate();
        }
        return ball;
    }
}
