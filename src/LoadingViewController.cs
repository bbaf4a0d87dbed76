using System;
using UnityEngine;

/// <summary>
/// The view covering the screen while LevelsManager changes scenes. StartLoading shows it (StartShow,
/// then OnShown when covered); HideLoading uncovers it and OnHidden raises OnLoadingWasHidden. The
/// view is kept for the next load.
/// </summary>
public class LoadingViewController : ViewController
{
    public Component progressBar;

    /// <summary>
    /// Description of the level being loaded.
    /// </summary>
    [NonSerialized]
    public LevelDescription CurDescription;

    public event Action OnLoadingWasShown;
    public event Action OnLoadingWasHidden;

    protected UIPanel cachedPanel
    {
        get { return CachedPanel; }
    }

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        DestroyOnLevelEnd = false;
        InputBlockNeeded = true;
        WindowsManager.OnDeviceOrientationChanged += WindowsManager_OnDeviceOrientationChanged;
    }

    /// <summary>
    /// Covers the screen for the level described.
    /// </summary>
    public void StartLoading(LevelDescription description)
    {
        CurDescription = description;
        StartShow();
    }

    protected virtual void StartShow()
    {
        gameObject.SetActive(true);
        BeginShow();
    }

    protected override void OnShown()
    {
        base.OnShown();
        if (OnLoadingWasShown != null)
            OnLoadingWasShown();
    }

    /// <summary>
    /// Uncovers the screen.
    /// </summary>
    public virtual void HideLoading()
    {
        AnimateAlpha(1f, 0f, OnHidden);
    }

    protected override void OnHidden()
    {
        EndHide();
        if (OnLoadingWasHidden != null)
            OnLoadingWasHidden();
    }

    protected virtual void WindowsManager_OnDeviceOrientationChanged()
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        WindowsManager.OnDeviceOrientationChanged -= WindowsManager_OnDeviceOrientationChanged;
    }
}
