/// <summary>
/// Booster that takes one layer of ice (or the dandelion) off every locked ball.
/// </summary>
public class UnfreezeBig : BonusBall
{
    public override void GetBonus()
    {
        base.GetBonus();
        immediate = true;
    }

    protected override void ExecuteBonusImmediateImpl()
    {
        UnfreezeSmall.UnlockNearest(int.MaxValue);
    }
}
