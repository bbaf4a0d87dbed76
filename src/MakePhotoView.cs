/*
 * Shows a taken photo with a flash effect and shares it through the Android share sheet. The
 * window refuses to close until OnTweenComplete runs. That method shares once and then allows
 * closing, and the share button can share again. The share title is formatted with the current
 * game score, and each share records an analytics event.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class MakePhotoView : ViewController
{
    public UITexture                photo;
    public UIWidget                 flash;

    [System.NonSerialized]
    public string                   imagePath = string.Empty;
    
    private bool                    canClose;

	public override void Init ()
	{
        base.Init();
        // The flash is sized at twice the screen in each dimension.
        flash.SetDimensions(Screen.width * 2, Screen.height * 2);
	}
    
    public void OnTweenComplete()
    {
        OnShareButtonClicked();
        canClose = true;
    }

    protected override void CloseSingle()
    {
        // Close requests are ignored until the tween has finished and the photo has been shared.
        if (!canClose) return;
        base.CloseSingle();
    }

    public void OnShareButtonClicked()
    {
        SendPhoto();
    }

    private void SendPhoto()
    {
        var title = string.Format(LocalizationManager.GetLocalizedString("ID_Text_ShareImage_Title"), MPGame.inst.score);
        var message = LocalizationManager.GetLocalizedString("ID_Text_ShareImage_Message");
        AndroidNativeAPI.shareImage(imagePath, title, message);
        GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Share:Photo");
    }
}
