/*
 * Shows a speech bubble at the main character with a localized message; the starter copies the
 * message ID and a manual-control flag into the view. The popup starts hidden, grows the bubble
 * from the reference bubble's size to its own, then fades the text in; hiding reverses this. Its
 * position follows the character's bubble anchor and is refreshed on orientation changes. Unless
 * manual control is set, input is blocked and a touch ending on screen while the popup is visible
 * closes it.
 */
using Standard;
using UnityEngine;
using UnityEngine.Events;

public class MainCharacterReplicaPopupStarter : IWindowStarter
{
    protected bool manualControl;
    protected string messageID = string.Empty;

    public MainCharacterReplicaPopupStarter(string id, bool manual)
    {
        messageID = id;
        manualControl = manual;
    }

    public string GetGroup()
    {
        return "NewElementsPopups";
    }

    public string GetName()
    {
        return "MainCharacterReplicaPopup";
    }

    public void SetupModels(ViewController viewController)
    {
        (viewController as MainCharacterReplicaPopupView).messageID = messageID;
        (viewController as MainCharacterReplicaPopupView).manualControl = manualControl;
    }
}

public class MainCharacterReplicaPopupView : ViewController
{
    [System.NonSerialized]
    public bool manualControl;
    [System.NonSerialized]
    public string messageID = string.Empty;

    public static bool IsActive = false;

    public GameObject messageRoot;
    public UISprite bubble;
    public UISprite refBubble;
    public GUILocalization message;

    private Vector2 bubbleSize = Vector2.one;

    public override void Init()
    {
        // Only auto-closing popups block input; the value is set before base.Init() runs.
        InputBlockNeeded = !manualControl;

        base.Init();
        ProcessBackButton = false;

        message.ID = messageID;
        // The text and both bubbles start transparent; ShowAnimation fades them in.
        message.UILabel.alpha = 0;
        bubble.alpha = 0;
        refBubble.alpha = 0;

        WindowsManager.OnDeviceOrientationChanged += UpdatePosition;

        UpdatePosition();

        if (manualControl == false)
        {
            InputManager.OnTouchEnded += OnTouchEnded;
        }
    }

    public override void Show()
    {
        base.Show();
        // One layer above the game interface so the bubble draws over it.
        Depth = MPGame.GameInterface.Depth + 1;
        MPGame.inst.ResetSleep();
    }

    protected override void ShowAnimation()
    {
        IsActive = true;

        // Remember the bubble's laid-out size as the tween target, e.g. 300x120, then start it at
        // refBubble's size, say 40x40, and grow it back.
        bubbleSize = new Vector2(bubble.width, bubble.height);

        bubble.transform.parent = message.transform.parent;
        bubble.ParentHasChanged();

        bubble.SetDimensions(refBubble.width, refBubble.height);

        Tweeners.TweenUIWidgetAlpha(bubble, 1f, 0.25f);
        Tweeners.TweenUISpriteSize(bubble, bubbleSize, 0.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(OnBubbleShown);
    }

    private void OnBubbleShown()
    {
        Tweeners.TweenUIWidgetAlpha(message.UILabel, 1f, 0.5f).setOnComplete(OnShown);
    }

    protected override void HideAnimation()
    {
        // Running show tweens are cancelled first so they don't overwrite the hide values.
        LeanTween.cancel(message.gameObject);
        LeanTween.cancel(bubble.gameObject);

        Tweeners.TweenUIWidgetAlpha(message.UILabel, 0f, 0.25f);

        Tweeners.TweenUIWidgetAlpha(bubble, 0f, 0.5f);
        Tweeners.TweenUISpriteSize(bubble, new Vector2(refBubble.width, refBubble.height), 0.5f).setEase(LeanTweenType.easeInBack).setOnComplete(OnHidden);
    }

    private void OnTouchEnded(int fingerID, bool outOfScreen, Vector2 position, GameObject lastObject)
    {
        // Touches ending off-screen, or while the popup is not fully Visible, are ignored.
        if (outOfScreen || State != WindowState.Visible)
        {
            return;
        }

        InputManager.OnTouchEnded -= OnTouchEnded;

        Close();
    }

    protected void UpdatePosition()
    {
        // Converts the anchor's world position from the character's scene camera to this window's
        // camera, keeping messageRoot's own z.
        var pos = MPGame.inst.mainCharacter.replicaBubblePosition.transform.position.CamToCam_ConvertPosition(MPGame.inst.mainCharacter.SceneLayer.mainCamera, SceneLayer.mainCamera);
        messageRoot.transform.position = pos.Z(messageRoot.transform.position.z);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        IsActive = false;

        WindowsManager.OnDeviceOrientationChanged -= UpdatePosition;
        InputManager.OnTouchEnded -= OnTouchEnded;
    }
}
