using UnityEngine;

/// <summary>
/// One drawing layer of a scene (the scene itself, the GUI, the top-most effects) with the camera
/// that shows it. Objects put into the layer take its transform as parent and its object layer.
/// </summary>
public class SceneLayer : MonoBehaviour
{
    public enum LayerType
    {
        Scene,
        GUI,
        TopMost
    }

    public LayerType type;
    public Camera mainCamera;

    private UIRoot uiRoot;

    /// <summary>
    /// The UI root of the layer: its own, or the windows' root.
    /// </summary>
    public UIRoot UIRoot
    {
        get
        {
            if (uiRoot == null)
                uiRoot = GetComponentInChildren<UIRoot>() ?? InstancesManager.WindowsManager.UIRoot;
            return uiRoot;
        }
        set { uiRoot = value; }
    }

    void Awake()
    {
        if (mainCamera == null)
            mainCamera = GetComponentInChildren<Camera>();
        InstancesManager.SceneLayersManager.Register(this);
    }

    /// <summary>
    /// Puts the object into the layer.
    /// </summary>
    public void AddNewGameObject(GameObject go)
    {
        AddNewGameObject(gameObject, go);
    }

    /// <summary>
    /// Puts the object under parent, in this layer.
    /// </summary>
    public void AddNewGameObject(GameObject parent, GameObject go)
    {
        go.transform.parent = parent.transform;
        LayerHelper.SetLayerRecursive(go, gameObject.layer);
    }
}
