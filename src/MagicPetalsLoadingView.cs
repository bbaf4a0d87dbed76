/*
 * Loading screen with two show and hide paths, chosen by the loading type of the current level
 * description. For the main splash it turns on a dedicated camera and fades the panel in. On hide
 * it fades the splash sprite out. For other loads it waits two seconds, plays the cover's Spine
 * "appear" animation and then fades the progress bar in; on hide it plays "hide" and waits one
 * second. Both hide paths end in RaiseOnLoadingWasHidden, which releases the battery resources
 * acquired in StartShow, deactivates the screen, destroys any splash sprite and passes on to the
 * base OnHidden.
 */
using UnityEngine;

public class MagicPetalsLoadingView : LoadingViewController
{
    public UISpineWidget coverAnimation;
    public Camera mainSplashCamera;

    protected tk2dBaseSprite splashSprite;

    protected override void WindowsManager_OnDeviceOrientationChanged()
    {
        bool isPortrait = InstancesManager.WindowsManager.CurrentOrientation == WindowsManager.DeviceScreenOrientation.Portrait;
        // Portrait turns the cover 90 degrees about z; landscape resets it to 0.
        this.coverAnimation.transform.localEulerAngles = new Vector3(0f, 0f, isPortrait ? 90f : 0f);
    }

    protected void ScaleCover()
    {
        bool isPortrait = InstancesManager.WindowsManager.CurrentOrientation == WindowsManager.DeviceScreenOrientation.Portrait;
        float w = this.coverAnimation.gameObject.UIWidget().width;
        float h = this.coverAnimation.gameObject.UIWidget().height;

        // The scale is one side of the cover widget divided by the reference width. Portrait uses
        // the height, matching the 90-degree turn. For example, a width of 1920 against a
        // reference width of 1280 in landscape gives a scale of 1.5.
        float s = (isPortrait ? h : w) / InstancesManager.Settings.gameReferenceResolution.width;

        this.coverAnimation.Scale = Vector3.one * s;
    }

    protected override void StartShow()
    {
        this.gameObject.SetActive(true);

        // This is paired with ReleaseResources in RaiseOnLoadingWasHidden.
        InstancesManager.BatteryManager.AcquireResources();

        base.StartShow();

        if (this.CurDescription != null && CurDescription.loadingType == LevelDescription.LoadingType.MainSplash)
        {
            mainSplashCamera.gameObject.SetActive(true);
            Tweeners.TweenUIPanelAlpha(cachedPanel, 0f, 1f, ShowTime).setOnComplete(this.OnShown);
        }
        else
        {
            this.cachedPanel.alpha = 1f;
            // The progress bar starts invisible; OnShownAnimation fades it in after the cover has
            // appeared.
            this.progressBar.gameObject.UISprite().alpha = 0f;

            LeanTween.delayedCall(this.gameObject, this.StartShowCover, 2);
        }
    }

    void StartShowCover()
    {
        ScaleCover();

        this.coverAnimation.AnimationState.SetAnimation(0, "appear", false);
        // OnShownAnimation detaches itself on its first call, so the later "hide" completion does
        // not run it again.
        this.coverAnimation.AnimationState.Complete += this.OnShownAnimation;
    }

    public override void HideLoading()
    {
        if (this.progressBar != null)
        {
            UIWidget w = this.progressBar.gameObject.UIWidget();

            Tweeners.TweenUIWidgetAlpha(w, 0f, 0.25f).setOnComplete(this.OnHidden);
        }
        else
        {
            Tweeners.TweenUIPanelAlpha(this.cachedPanel, 1f, 0.01f, ShowTime).setOnComplete(this.OnHidden);
        }
    }

    protected void OnShownAnimation(Spine.TrackEntry trackEntry)
    {
        this.coverAnimation.AnimationState.Complete -= this.OnShownAnimation;

        // OnShown is reported only after the progress bar has faded in, not when the cover
        // animation ends.
        Tweeners.TweenUIWidgetAlpha(this.progressBar.gameObject.UISprite(), 0f, 1f, 0.25f).setOnComplete(this.OnShown);
    }

    public void SetMainSplash(tk2dBaseSprite splash)
    {
        this.splashSprite = splash;
        this.splashSprite.transform.parent = this.mainSplashCamera.transform;
        this.splashSprite.transform.localPosition = this.splashSprite.transform.localPosition.Z(this.splashSprite.transform.localScale.z);
        this.splashSprite.viewCamera = this.mainSplashCamera;
    }

    protected override void OnHidden()
    {
        if (this.CurDescription != null && this.CurDescription.loadingType == LevelDescription.LoadingType.MainSplash)
        {
            Tweeners.TweenSpriteAlpha(this.splashSprite, 0f, ShowTime).setOnComplete(delegate
            {
                mainSplashCamera.gameObject.SetActive(false);

                RaiseOnLoadingWasHidden();
            });
        }
        else
        {
            this.coverAnimation.AnimationState.SetAnimation(0, "hide", false);
            // OnHiddenAnimation detaches itself on completion, so this handler runs once for each
            // hide.
            this.coverAnimation.AnimationState.Complete += this.OnHiddenAnimation;
        }
    }

    protected void OnHiddenAnimation(Spine.TrackEntry trackEntry)
    {
        this.coverAnimation.AnimationState.Complete -= this.OnHiddenAnimation;

        LeanTween.delayedCall(this.gameObject, RaiseOnLoadingWasHidden, 1);
    }

    void RaiseOnLoadingWasHidden()
    {
		// Battery Manager: Release ressources on Play
		InstancesManager.BatteryManager.ReleaseResources();
        this.gameObject.SetActive(false);

        if (this.splashSprite != null)
            GameObject.Destroy(this.splashSprite.gameObject);

        base.OnHidden();
    }
}
