/// <summary>
/// Tutorial target of the first booster purchase. While it is the current target the purchase is
/// free (PlayerController.BuyBonus); the first bonus the player gets then finishes the step.
/// </summary>
public class FirstBonusBuyTarget : TutorialTarget
{
    public override void Launch(TutorialStageModel stage)
    {
        base.Launch(stage);
        PlayerController.Instance.PlayerInfo.OnBonusesChanged -= OnBonusesChanged;
        PlayerController.Instance.PlayerInfo.OnBonusesChanged += OnBonusesChanged;
    }

    private void OnBonusesChanged()
    {
        PlayerController.Instance.PlayerInfo.OnBonusesChanged -= OnBonusesChanged;
        if (TutorialController.CurrentTarget == this)
        {
            Finish();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        PlayerController.Instance.PlayerInfo.OnBonusesChanged -= OnBonusesChanged;
    }
}
