using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Opens windows from their starters and keeps track of them. A window's prefab is found by the
/// starter's "Group/Name" in Resources/Windows.json (view class and field specs, see PrefabBuilder);
/// "Group/*" gives a group's default. Windows live under one UIRoot kept across scenes.
/// Also follows the screen orientation: when the screen turns, every open window is rebuilt for the
/// new layout, its transient data handed to the new view.
/// </summary>
public class WindowsManager : MonoBehaviour
{
    public enum DeviceScreenOrientation
    {
        Landscape,
        Portrait
    }

    /// <summary>
    /// Raised after the orientation changed and the windows were rebuilt.
    /// </summary>
    public static event Action OnDeviceOrientationChanged;

    /// <summary>
    /// Raised before the windows are rebuilt for the new orientation (given).
    /// </summary>
    public static event Action<DeviceScreenOrientation> OnDeviceOrientationWillBeChanged;

    /// <summary>
    /// Raised for every new window, after its Init.
    /// </summary>
    public event Action<ViewController> OnWindowCreated;

    private readonly List<ViewController> windows = new List<ViewController>();
    private readonly List<ViewController> visibleViews = new List<ViewController>();
    private JObject prefabs;
    private UIRoot uiRoot;
    private DeviceScreenOrientation orientation;
    private bool orientationLocked;
    private int nextDepth = 10;

    /// <summary>
    /// Shown windows, the top-most first.
    /// </summary>
    public List<ViewController> VisibleViews
    {
        get { return visibleViews; }
    }

    public UIRoot UIRoot
    {
        get { return uiRoot; }
    }

    public DeviceScreenOrientation CurrentOrientation
    {
        get { return orientation; }
    }

    void Awake()
    {
        var rootObject = new GameObject("UI Root");
        DontDestroyOnLoad(rootObject);
        uiRoot = rootObject.AddComponent<UIRoot>();
        Camera uiCamera = rootObject.AddComponent<Camera>();
        uiCamera.orthographic = true;
        SceneLayer guiLayer = rootObject.AddComponent<SceneLayer>();
        guiLayer.type = SceneLayer.LayerType.GUI;
        guiLayer.mainCamera = uiCamera;
        guiLayer.UIRoot = uiRoot;
        orientation = ScreenOrientation();
        var list = Resources.Load("Windows") as TextAsset;
        prefabs = list != null ? JObject.Parse(list.text) : new JObject();
    }

    void Update()
    {
        DeviceScreenOrientation current = ScreenOrientation();
        if (current != orientation && !orientationLocked)
            ChangeOrientation(current);
    }

    private static DeviceScreenOrientation ScreenOrientation()
    {
        return Screen.width >= Screen.height ? DeviceScreenOrientation.Landscape : DeviceScreenOrientation.Portrait;
    }

    public void LockOrientation()
    {
        orientationLocked = true;
    }

    public void UnlockOrientation()
    {
        orientationLocked = false;
    }

    /// <summary>
    /// "Group/Name" of the starter's window.
    /// </summary>
    public static string GetFullWindowTypeName(IWindowStarter starter)
    {
        return starter.GetGroup() + "/" + starter.GetName();
    }

    #region Creating

    public ViewControllerReference<ViewController> CreateWindow(IWindowStarter starter)
    {
        return CreateWindow<ViewController>(null, starter, null);
    }

    public ViewControllerReference<ViewController> CreateWindow(IWindowStarter starter, ViewController.ViewTransientData transientData)
    {
        return CreateWindow<ViewController>(null, starter, transientData);
    }

    public ViewControllerReference<ViewController> CreateWindow(ViewController parent, IWindowStarter starter)
    {
        return CreateWindow<ViewController>(parent, starter, null);
    }

    public ViewControllerReference<T> CreateWindow<T>(IWindowStarter starter) where T : ViewController
    {
        return CreateWindow<T>(null, starter, null);
    }

    public ViewControllerReference<T> CreateWindow<T>(IWindowStarter starter, ViewController.ViewTransientData transientData) where T : ViewController
    {
        return CreateWindow<T>(null, starter, transientData);
    }

    public ViewControllerReference<T> CreateWindow<T>(ViewController parent, IWindowStarter starter) where T : ViewController
    {
        return CreateWindow<T>(parent, starter, null);
    }

    /// <summary>
    /// Builds the window's view, hands it the transient data and the starter's models, calls Init
    /// and gives back the events image of the data. The window stays hidden until Show.
    /// </summary>
    public ViewControllerReference<T> CreateWindow<T>(ViewController parent, IWindowStarter starter, ViewController.ViewTransientData transientData) where T : ViewController
    {
        ViewController view = Build(starter);
        if (view == null)
            return new ViewControllerReference<T>(null);
        view.Parent = parent;
        if (parent != null)
            parent.Children.Add(view);
        view.transientData = transientData;
        starter.SetupModels(view);
        view.Init();
        if (transientData != null && transientData.Events != null)
            transientData.Events.RestoreImage(view);
        if (OnWindowCreated != null)
            OnWindowCreated(view);
        return new ViewControllerReference<T>(view);
    }

    private ViewController Build(IWindowStarter starter)
    {
        string fullName = GetFullWindowTypeName(starter);
        JObject spec = (prefabs[fullName] ?? prefabs[starter.GetGroup() + "/*"]) as JObject;
        Type viewType = spec != null ? PrefabBuilder.FindType((string)spec["view"]) : null;
        if (viewType == null)
        {
            Debug.LogError("WindowsManager: no window " + fullName);
            return null;
        }
        var go = new GameObject(fullName);
        go.SetActive(false);
        go.transform.parent = uiRoot.transform;
        go.AddComponent<UIPanel>().depth = nextDepth;
        nextDepth += 10;
        var view = (ViewController)PrefabBuilder.AddComponent(go, viewType, spec, 0);
        var children = spec["children"] as JArray;
        if (children != null)
            foreach (JObject child in children)
                PrefabBuilder.BuildNode(child, "child", go.transform);
        view.Starter = starter;
        view.FullTypeName = fullName;
        view.Layout = orientation;
        // The loading view belongs to the scene change, not to the open windows that the game closes.
        if (!(view is LoadingViewController))
            windows.Add(view);
        go.SetActive(true);
        return view;
    }

    #endregion

    #region Tracking

    public List<ViewController> GetAllWindows()
    {
        return new List<ViewController>(windows);
    }

    public List<ViewController> GetAllWindows(string fullWindowTypeName)
    {
        return windows.FindAll(w => w.FullTypeName == fullWindowTypeName);
    }

    public ViewController GetWindow(string fullWindowTypeName, int index)
    {
        List<ViewController> list = GetAllWindows(fullWindowTypeName);
        return index < list.Count ? list[index] : null;
    }

    public bool HaveWindows(string fullWindowTypeName)
    {
        return windows.Exists(w => w.FullTypeName == fullWindowTypeName);
    }

    internal void OnViewShowing(ViewController view)
    {
        visibleViews.Remove(view);
        visibleViews.Insert(0, view);
        UpdateInputBlock();
    }

    internal void OnViewHidden(ViewController view)
    {
        visibleViews.Remove(view);
        UpdateInputBlock();
    }

    internal void OnViewDestroyed(ViewController view)
    {
        windows.Remove(view);
        visibleViews.Remove(view);
        if (view.Parent != null)
            view.Parent.Children.Remove(view);
        UpdateInputBlock();
    }

    /// <summary>
    /// Input to the scene is blocked while a shown window asks for it.
    /// </summary>
    private void UpdateInputBlock()
    {
        if (InstancesManager.InputManager != null)
            InstancesManager.InputManager.BlockInputManager = visibleViews.Exists(v => v.InputBlockNeeded);
    }

    /// <summary>
    /// Destroys the windows that do not outlive the level (called by LevelsManager).
    /// </summary>
    internal void DestroyLevelWindows()
    {
        foreach (ViewController view in GetAllWindows())
            if (view.DestroyOnLevelEnd && !(view is LoadingViewController))
                view.DestroyWindow(true);
    }

    #endregion

    #region Back button and orientation

    /// <summary>
    /// The device's back button: the top-most shown window that takes it gets OnBackButton.
    /// </summary>
    public void BackButton()
    {
        foreach (ViewController view in visibleViews.ToArray())
            if (view.ProcessBackButton && view.State == ViewController.WindowState.Visible)
            {
                view.OnBackButton();
                return;
            }
    }

    private void ChangeOrientation(DeviceScreenOrientation next)
    {
        if (OnDeviceOrientationWillBeChanged != null)
            OnDeviceOrientationWillBeChanged(next);
        orientation = next;
        foreach (ViewController old in GetAllWindows())
        {
            if (old == null || old is LoadingViewController)
                continue;
            ViewController.ViewTransientData data = old.GetTransientData();
            bool shown = visibleViews.Contains(old);
            ViewController view = Build(old.Starter);
            if (view == null)
                continue;
            view.Parent = old.Parent;
            if (old.Parent != null)
                old.Parent.Children.Add(view);
            foreach (ViewController child in old.Children)
                child.Parent = view;
            view.Children.AddRange(old.Children);
            old.Children.Clear();
            view.DestroyOnLevelEnd = old.DestroyOnLevelEnd;
            view.transientData = data;
            old.Starter.SetupModels(view);
            view.Init();
            if (data.Events != null)
                data.Events.RestoreImage(view);
            foreach (ViewController.IViewReference r in old.References.ToArray())
                r.Retarget(view);
            old.References.Clear();
            windows.Remove(old);
            visibleViews.Remove(old);
            old.Discard();
            if (shown)
            {
                view.immediateShowing = true;
                view.Show();
            }
        }
        if (OnDeviceOrientationChanged != null)
            OnDeviceOrientationChanged();
    }

    #endregion
}
