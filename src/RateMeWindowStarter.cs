/*
 * Starter for "RateMeWindow" in group "RateMe"; it hands the view the current player info and the
 * review link from the ads settings.
 */
using Standard;

public class RateMeWindowStarter : IWindowStarter
{
    public RateMeWindowStarter()
    {
    }

    public string GetGroup()
    {
        return "RateMe";
    }

    public string GetName()
    {
        return "RateMeWindow";
    }

    public void SetupModels(ViewController viewController)
    {
        (viewController as RateMeWindowView).playerInfo = PlayerController.Instance.PlayerInfo;
        (viewController as RateMeWindowView).reviewLink = GameController.Instance.AdsSettings.GooglePlayReviewLink;
    }
}
