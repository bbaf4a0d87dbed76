/// <summary>
/// Base of the social windows (friends ranking, invites, asking friends, sharing); they slide in and
/// out through their own ShowAnimation and HideAnimation.
/// </summary>
public class FacebookBaseView : ViewController
{
}
