using UnityEngine;

/// <summary>
/// A reward lying on the map. It comes out from its source point, stays RemainTimeInSec (or until
/// tapped), then flies to its counter and is given to the player. It sits on the map overlay, so its
/// place in the scene is turned into overlay space every frame.
/// </summary>
public class DropGUIItem : MonoBehaviourEx
{
    public UISprite icon;

    /// <summary>
    /// The count label.
    /// </summary>
    public UILabel information;

    public float appearTime = 0.5f;
    public float flyTime = 0.6f;

    protected DropData data;
    protected Camera sceneCamera;
    protected GameObject followTo;
    protected Vector3 sourcePosition;
    protected bool placed;
    protected bool flying;
    protected bool applied;

    public DropData Data
    {
        get
        {
            return data;
        }
    }

    /// <summary>
    /// Where the drop lies in the scene: around the followed object when relative.
    /// </summary>
    protected Vector3 ScenePosition
    {
        get
        {
            return data.IsRelative && followTo != null ? followTo.transform.position + data.Position : data.Position;
        }
    }

    /// <summary>
    /// The item waits hidden until Show.
    /// </summary>
    public void InitDrop(DropData data, Camera sceneCamera, GameObject followTo, Vector3 sourcePosition)
    {
        this.data = data;
        this.sceneCamera = sceneCamera;
        this.followTo = followTo;
        this.sourcePosition = sourcePosition;
        name = data.Name + "_" + data.Position.ToString();

        if (icon == null)
        {
            icon = GetComponentInChildren<UISprite>() ?? gameObject.AddComponent<UISprite>();
        }
        if (information == null)
        {
            information = GetComponentInChildren<UILabel>();
            if (information == null)
            {
                GameObject label = new GameObject("information");
                label.transform.parent = transform;
                label.transform.localPosition = Vector3.zero;
                label.transform.localScale = Vector3.one;
                information = label.AddComponent<UILabel>();
            }
        }
        icon.spriteName = BonusHelper.GetBonusSprite(data.DropType, BonusHelper.BonusSpriteType.UIList);
        information.text = "x" + data.Count;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        if (placed || flying)
        {
            return;
        }
        gameObject.SetActive(true);
        transform.position = ToOverlay(sourcePosition);
        LeanTween.move(gameObject, ToOverlay(ScenePosition), appearTime).setEase(LeanTweenType.easeOutBack).setOnComplete(OnPlaced);
    }

    void OnPlaced()
    {
        placed = true;
        Invoke("FlyToDestination", DropController.RemainTimeInSec);
    }

    /// <summary>
    /// A tap picks the drop up at once.
    /// </summary>
    public void OnClick()
    {
        FlyToDestination();
    }

    public void FlyToDestination()
    {
        if (flying)
        {
            return;
        }
        flying = true;
        CancelInvoke("FlyToDestination");
        LeanTween.cancel(gameObject);
        gameObject.SetActive(true);

        Transform destination = GetDestination();
        OnFlyStarted();
        if (destination == null)
        {
            OnArrived();
            return;
        }
        LeanTween.move(gameObject, destination.position, flyTime).setEase(LeanTweenType.easeInBack).setOnComplete(OnArrived);
    }

    /// <summary>
    /// Gives the drop to the player; only the first call counts.
    /// </summary>
    public void ApplyDrop()
    {
        if (applied || data == null)
        {
            return;
        }
        applied = true;
        PlayerController.Instance.AddBonus(data.DropType, data.Count);
        ResourceAnalytics.Report(false, data.DropType, data.Count, data.ResourceOrigin, data.ResourceOriginID);
    }

    void OnArrived()
    {
        ApplyDrop();
        OnFlyEnded();
        DropController.Instance.RemoveDrop(this);
    }

    /// <summary>
    /// The overlay object the drop flies to; null gives it where it lies.
    /// </summary>
    protected virtual Transform GetDestination()
    {
        return null;
    }

    protected virtual void OnFlyStarted()
    {
    }

    protected virtual void OnFlyEnded()
    {
    }

    /// <summary>
    /// The map's counters panel, when open.
    /// </summary>
    protected static CountersPanelView Counters
    {
        get
        {
            if (MapController.Instance == null || MapController.Instance.countersPanel == null)
            {
                return null;
            }
            return MapController.Instance.countersPanel.View;
        }
    }

    protected static MapInterfaceView MapInterface
    {
        get
        {
            if (MapController.Instance == null || MapController.Instance.mainInterface == null)
            {
                return null;
            }
            return MapController.Instance.mainInterface.View;
        }
    }

    protected Vector3 ToOverlay(Vector3 scenePosition)
    {
        SceneLayer gui = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.GUI);
        if (sceneCamera == null || gui == null || gui.mainCamera == null)
        {
            return scenePosition;
        }
        return scenePosition.CamToCam_ConvertPosition(sceneCamera, gui.mainCamera);
    }

    void Update()
    {
        // A lying drop keeps to its place in the scene while the map scrolls.
        if (placed && !flying)
        {
            transform.position = ToOverlay(ScenePosition);
        }
    }
}
