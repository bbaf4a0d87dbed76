/// <summary>
/// Notice shown as the Carousel booster starts turning the board. It closes itself after
/// ShowSeconds, or earlier on a tap.
/// </summary>
public class CarouselNotificationViewController : ViewController
{
    public UILabel message;
    public float ShowSeconds = 1.5f;

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        message.text = BonusHelper.GetLocalizedDescription(BonusType.Carousel);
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
