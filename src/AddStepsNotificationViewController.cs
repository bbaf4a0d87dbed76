/// <summary>
/// "+5 shots" notice of the pre-level extra steps; AdditionalStepsOnStart adds them when it
/// closes. It closes itself after ShowSeconds, or earlier on a tap.
/// </summary>
public class AddStepsNotificationViewController : ViewController
{
    public UILabel message;
    public float ShowSeconds = 1.5f;

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        message.text = BonusHelper.GetLocalizedDescription(BonusType.AdditionalStepsOnStart);
    }

    public override void Show()
    {
        base.Show();
        Invoke("Close", ShowSeconds);
    }

    public void OnClick()
    {
        CancelInvoke("Close");
        Close();
    }
}
