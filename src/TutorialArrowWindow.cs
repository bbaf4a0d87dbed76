using UnityEngine;

/// <summary>
/// Tutorial overlay pointing at one object: the arrow sits beside the target on the side its
/// direction comes from and swings towards it. Unless the arrow is non-blocking the window blocks
/// input to everything else; the mouse hint shows when showMouse is set.
/// </summary>
public class TutorialArrowWindow : ViewController
{
    /// <summary>
    /// The object the arrow points at, as the window keeps it.
    /// </summary>
    public class TargetProxy
    {
        public GameObject gobject;

        public TargetProxy(GameObject gobject)
        {
            this.gobject = gobject;
        }
    }

    public UISprite Arrow;
    public GameObject mouse;

    [System.NonSerialized]
    public TargetProxy ArrowProxy;
    [System.NonSerialized]
    public TutorialArrow.TypeOfDirection direction = TutorialArrow.TypeOfDirection.ToBottom;
    [System.NonSerialized]
    public bool nonBlocking;
    [System.NonSerialized]
    public bool showMouse;
    [System.NonSerialized]
    public bool enableFullMouseProcessing;
    [System.NonSerialized]
    public float tweenTime = 1f;
    [System.NonSerialized]
    public float tweenDistanceInPix = 50f;

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        InputBlockNeeded = !nonBlocking && !enableFullMouseProcessing;
        if (mouse != null)
        {
            mouse.SetActive(showMouse);
        }
    }

    public override void Show()
    {
        base.Show();
        ApplyBlockedPosition();
    }

    /// <summary>
    /// Places the arrow beside the target again (after the target moved) and restarts its swing.
    /// </summary>
    public void ApplyBlockedPosition()
    {
        if (Arrow == null || ArrowProxy == null || ArrowProxy.gobject == null)
        {
            return;
        }
        Vector3 position = ArrowProxy.gobject.transform.position;
        SceneLayer from = ArrowProxy.gobject.SceneLayer();
        SceneLayer to = gameObject.SceneLayer();
        if (from != null && to != null && from != to)
        {
            position = position.CamToCam_ConvertPosition(from.mainCamera, to.mainCamera);
        }
        // The arrow points along the direction, so it starts on the opposite side of the target.
        Vector3 pointing = GetPointing();
        LeanTween.cancel(Arrow.gameObject);
        Arrow.transform.position = position;
        Arrow.transform.localPosition -= pointing * tweenDistanceInPix;
        Arrow.transform.localRotation = Quaternion.FromToRotation(Vector3.down, pointing);
        if (mouse != null)
        {
            mouse.transform.position = position;
        }
        LeanTween.moveLocal(Arrow.gameObject, Arrow.transform.localPosition + pointing * tweenDistanceInPix * 0.5f, tweenTime * 0.5f).setLoopPingPong();
    }

    private Vector3 GetPointing()
    {
        switch (direction)
        {
            case TutorialArrow.TypeOfDirection.ToLeft:
                return Vector3.left;
            case TutorialArrow.TypeOfDirection.ToRight:
                return Vector3.right;
            case TutorialArrow.TypeOfDirection.ToTop:
                return Vector3.up;
            default:
                return Vector3.down;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Arrow != null)
        {
            LeanTween.cancel(Arrow.gameObject);
        }
    }
}
