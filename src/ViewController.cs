using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every window. WindowsManager creates the view, hands it the starter's models and calls Init;
/// Show plays the show animation and OnShown ends it; Close plays the hide animation and OnHidden
/// ends it, raising OnWindowClosed and destroying the window.
/// Events in order: OnActualSizeInit (once, before the first show), OnWindowWasShown, OnHideWindow,
/// OnWindowClosed, OnWindowDestroyed.
/// </summary>
public class ViewController : MonoBehaviourEx
{
    public enum WindowState
    {
        Created,
        Showing,
        Visible,
        Hiding,
        Closed
    }

    /// <summary>
    /// Handle kept by a window so it can follow the window to its rebuilt view.
    /// </summary>
    public interface IViewReference
    {
        void Retarget(ViewController newView);
    }

    /// <summary>
    /// Copy of a view's event subscribers, so that they survive the view being rebuilt.
    /// </summary>
    public class EventsImage
    {
        protected Action<ViewController> onActualSizeInit;
        protected Action<ViewController> onHideWindow;
        protected Action<ViewController> onWindowClosed;
        protected Action<ViewController> onWindowDestroyed;
        protected Action<ViewController> onWindowWasShown;

        public EventsImage(ViewController src)
        {
        }

        public virtual void TakeImage(ViewController src)
        {
            onActualSizeInit = src.actualSizeInit;
            onHideWindow = src.OnHideWindow;
            onWindowClosed = src.OnWindowClosed;
            onWindowDestroyed = src.OnWindowDestroyed;
            onWindowWasShown = src.OnWindowWasShown;
        }

        public virtual void RestoreImage(ViewController dst)
        {
            dst.actualSizeInit = onActualSizeInit;
            dst.OnHideWindow = onHideWindow;
            dst.OnWindowClosed = onWindowClosed;
            dst.OnWindowDestroyed = onWindowDestroyed;
            dst.OnWindowWasShown = onWindowWasShown;
        }
    }

    /// <summary>
    /// State of a view handed to the view that replaces it (see GetTransientData). The events image,
    /// if any, is taken here and given back to the new view by WindowsManager.
    /// </summary>
    public class ViewTransientData
    {
        protected EventsImage events;

        public ViewTransientData(ViewController src) : this(src, null)
        {
        }

        public ViewTransientData(ViewController src, EventsImage events)
        {
            this.events = events;
            if (events != null)
                events.TakeImage(src);
            TakeImage(src);
        }

        public EventsImage Events
        {
            get { return events; }
        }

        public virtual void TakeImage(ViewController src)
        {
        }

        public virtual void RestoreImage(ViewController dst)
        {
            if (events != null)
                events.RestoreImage(dst);
        }
    }

    /// <summary>
    /// Full-window background widget.
    /// </summary>
    public UIWidget background;

    /// <summary>
    /// Length of the show and hide animations, seconds.
    /// </summary>
    public float ShowTime = 0.3f;

    public bool ProcessBackButton = true;
    public bool DestroyOnLevelEnd = true;
    public bool InputBlockNeeded;
    public bool AnimatedClose = true;
    public bool CloseAllChainOnClose;
    public bool immediateShowing;
    public float HeightMargin;

    [NonSerialized]
    public ViewTransientData transientData;

    /// <summary>
    /// Raised once the window's size is known; a handler added after that runs at once.
    /// </summary>
    public event Action<ViewController> OnActualSizeInit
    {
        add
        {
            actualSizeInit += value;
            if (sizeInited && !destroyed)
                value(this);
        }
        remove { actualSizeInit -= value; }
    }

    public event Action<ViewController> OnHideWindow;
    public event Action<ViewController> OnWindowClosed;
    public event Action<ViewController> OnWindowDestroyed;
    public event Action<ViewController> OnWindowWasShown;

    internal readonly List<IViewReference> References = new List<IViewReference>();
    internal IWindowStarter Starter;
    internal ViewController Parent;
    internal readonly List<ViewController> Children = new List<ViewController>();
    internal string FullTypeName;

    private WindowState state = WindowState.Created;
    private WindowsManager.DeviceScreenOrientation layout;
    private bool sizeInited;
    private Action<ViewController> actualSizeInit;
    private bool destroyed;
    private UIPanel cachedPanel;

    public WindowState State
    {
        get { return state; }
    }

    /// <summary>
    /// Orientation the view was built for.
    /// </summary>
    public WindowsManager.DeviceScreenOrientation Layout
    {
        get { return layout; }
        internal set { layout = value; }
    }

    public UIPanel CachedPanel
    {
        get
        {
            if (cachedPanel == null)
                cachedPanel = GetComponent<UIPanel>() ?? gameObject.AddComponent<UIPanel>();
            return cachedPanel;
        }
    }

    /// <summary>
    /// Drawing depth of the window's panel.
    /// </summary>
    public int Depth
    {
        get { return CachedPanel.depth; }
        set { CachedPanel.depth = value; }
    }

    public virtual void Init()
    {
    }

    /// <summary>
    /// State to hand to a view that replaces this one.
    /// </summary>
    public virtual ViewTransientData GetTransientData()
    {
        return new ViewTransientData(this, new EventsImage(this));
    }

    #region Showing

    public virtual void Show()
    {
        if (state == WindowState.Showing || state == WindowState.Visible || destroyed)
            return;
        gameObject.SetActive(true);
        BeginShow();
        if (immediateShowing)
            OnShown();
        else
            ShowAnimation();
    }

    /// <summary>
    /// Marks the window as being shown (before its show animation).
    /// </summary>
    internal void BeginShow()
    {
        RaiseActualSizeInit();
        state = WindowState.Showing;
        InstancesManager.WindowsManager.OnViewShowing(this);
    }

    /// <summary>
    /// Marks the window as hidden without destroying it (a window kept for reuse).
    /// </summary>
    internal void EndHide()
    {
        state = WindowState.Closed;
        InstancesManager.WindowsManager.OnViewHidden(this);
    }

    protected virtual void ShowAnimation()
    {
        AnimateAlpha(0f, 1f, OnShown);
    }

    protected virtual void OnShown()
    {
        if (state != WindowState.Showing)
            return;
        state = WindowState.Visible;
        if (OnWindowWasShown != null)
            OnWindowWasShown(this);
    }

    internal void RaiseActualSizeInit()
    {
        if (sizeInited || destroyed)
            return;
        sizeInited = true;
        if (actualSizeInit != null)
            actualSizeInit(this);
    }

    protected virtual void LateUpdate()
    {
        RaiseActualSizeInit();
    }

    #endregion

    #region Closing

    public virtual void Close()
    {
        if (CloseAllChainOnClose)
            CloseAllChain();
        else
            CloseSingle();
    }

    /// <summary>
    /// Closes the whole chain this window belongs to: its first parent and every window opened from
    /// it.
    /// </summary>
    public void CloseAllChain()
    {
        ViewController root = this;
        while (root.Parent != null)
            root = root.Parent;
        var chain = new List<ViewController>();
        CollectChain(root, chain);
        for (int i = chain.Count - 1; i >= 0; i--)
            chain[i].CloseSingle();
    }

    private static void CollectChain(ViewController view, List<ViewController> chain)
    {
        if (view == null)
            return;
        chain.Add(view);
        for (int i = 0; i < view.Children.Count; i++)
            CollectChain(view.Children[i], chain);
    }

    protected virtual void CloseSingle()
    {
        if (state == WindowState.Hiding || state == WindowState.Closed || destroyed)
            return;
        bool wasShown = state != WindowState.Created;
        state = WindowState.Hiding;
        DisableColliders();
        if (OnHideWindow != null)
            OnHideWindow(this);
        if (AnimatedClose && wasShown && !destroyed)
            HideAnimation();
        else
            OnHidden();
    }

    protected virtual void HideAnimation()
    {
        AnimateAlpha(1f, 0f, OnHidden);
    }

    protected virtual void OnHidden()
    {
        if (state == WindowState.Closed || destroyed)
            return;
        state = WindowState.Closed;
        InstancesManager.WindowsManager.OnViewHidden(this);
        if (OnWindowClosed != null)
            OnWindowClosed(this);
        DestroyWindow();
    }

    public void DestroyWindow()
    {
        DestroyWindow(false);
    }

    /// <summary>
    /// Removes the window at once without the hide animation; immediate destroys the object now
    /// rather than at the end of the frame.
    /// </summary>
    public void DestroyWindow(bool immediate)
    {
        if (destroyed)
            return;
        destroyed = true;
        state = WindowState.Closed;
        InstancesManager.WindowsManager.OnViewDestroyed(this);
        if (OnWindowDestroyed != null)
            OnWindowDestroyed(this);
        if (immediate)
            DestroyImmediate(gameObject);
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Removes a view replaced by its rebuilt copy, without raising its events.
    /// </summary>
    internal void Discard()
    {
        destroyed = true;
        state = WindowState.Closed;
        DestroyImmediate(gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (!destroyed)
        {
            destroyed = true;
            state = WindowState.Closed;
            if (InstancesManager.WindowsManager != null)
                InstancesManager.WindowsManager.OnViewDestroyed(this);
            if (OnWindowDestroyed != null)
                OnWindowDestroyed(this);
        }
    }

    #endregion

    #region Input

    /// <summary>
    /// Back button: closes the window.
    /// </summary>
    public virtual void OnBackButton()
    {
        Close();
    }

    /// <summary>
    /// A tap on the background outside the window's content: closes the window.
    /// </summary>
    public virtual void OnBackgroundClick()
    {
        Close();
    }

    /// <summary>
    /// Turns off every collider of the window, so nothing can be pressed while it goes away.
    /// </summary>
    public void DisableColliders()
    {
        foreach (var c in GetComponentsInChildren<Collider>(true))
            c.enabled = false;
        foreach (var c in GetComponentsInChildren<Collider2D>(true))
            c.enabled = false;
    }

    #endregion

    #region Layout and animation helpers

    public void ResetAndUpdateAnchors()
    {
        foreach (var rect in GetComponentsInChildren<UIRect>(true))
            rect.ResetAndUpdateAnchors();
    }

    /// <summary>
    /// Fades the window's panel over ShowTime.
    /// </summary>
    public void AnimateAlpha(float from, float to, Action onComplete)
    {
        UIPanel panel = CachedPanel;
        panel.alpha = from;
        Tween(v => panel.alpha = v, from, to, onComplete);
    }

    /// <summary>
    /// Fades one widget over ShowTime.
    /// </summary>
    public void AnimateAlpha(UIWidget target, float from, float to, Action onComplete)
    {
        target.alpha = from;
        Tween(v => target.alpha = v, from, to, onComplete);
    }

    /// <summary>
    /// Grows the target from half size to its own scale over ShowTime.
    /// </summary>
    public void AnimateScaleShow(GameObject target, Action onComplete)
    {
        Vector3 scale = target.transform.localScale;
        target.transform.localScale = scale * 0.5f;
        LTDescr d = LeanTween.scale(target, scale, ShowTime).setEase(LeanTweenType.easeOutBack);
        if (onComplete != null)
            d.setOnComplete(onComplete);
    }

    private void Tween(Action<float> set, float from, float to, Action onComplete)
    {
        LTDescr d = LeanTween.value(gameObject, set, from, to, ShowTime);
        if (onComplete != null)
            d.setOnComplete(onComplete);
    }

    #endregion
}
