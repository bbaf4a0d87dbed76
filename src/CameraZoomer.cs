using UnityEngine;

/// <summary>
/// Zooms its camera so that the orientation's content area (in game units) fits the screen.
/// </summary>
public class CameraZoomer : MonoBehaviourEx
{
    /// <summary>
    /// What the camera shows in one orientation.
    /// </summary>
    [System.Serializable]
    public class OrientationSettings
    {
        /// <summary>
        /// Width and height of the area that must be seen.
        /// </summary>
        public Vector2 ContentArea;
    }

    public static CameraZoomer Instance;

    public OrientationSettings landscape = new OrientationSettings();
    public OrientationSettings portrait = new OrientationSettings();

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        var reference = InstancesManager.Settings.gameReferenceResolution;
        if (landscape.ContentArea == Vector2.zero)
            landscape.ContentArea = new Vector2(reference.width, reference.height);
        if (portrait.ContentArea == Vector2.zero)
            portrait.ContentArea = new Vector2(reference.height, reference.width);
        WindowsManager.OnDeviceOrientationChanged += Zoom;
    }

    void Start()
    {
        Zoom();
    }

    public OrientationSettings GetOrientation(WindowsManager.DeviceScreenOrientation orientation)
    {
        return orientation == WindowsManager.DeviceScreenOrientation.Portrait ? portrait : landscape;
    }

    private void Zoom()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null)
            return;
        Vector2 area = GetOrientation(InstancesManager.WindowsManager.CurrentOrientation).ContentArea;
        float screenAspect = (float)Screen.width / Screen.height;
        cam.orthographicSize = Mathf.Max(area.y, area.x / screenAspect) / 2f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        WindowsManager.OnDeviceOrientationChanged -= Zoom;
        if (Instance == this)
            Instance = null;
    }
}
