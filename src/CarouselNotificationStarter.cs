/// <summary>
/// Opens the notice shown as the Carousel booster starts turning the board,
/// "Game/CarouselNotification".
/// </summary>
public class CarouselNotificationStarter : IWindowStarter
{
    public CarouselNotificationStarter()
    {
    }

    public string GetGroup()
    {
        return "Game";
    }

    public string GetName()
    {
        return "CarouselNotification";
    }

    public void SetupModels(ViewController viewController)
    {
    }
}
