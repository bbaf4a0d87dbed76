using System;

/// <summary>
/// Handle on an open window that follows the window when it is rebuilt (for example for another screen
/// orientation). View is null once the window is destroyed or the handle disposed.
/// </summary>
public class ViewControllerReference<T> : ViewController.IViewReference, IDisposable where T : ViewController
{
    private ViewController view;

    public ViewControllerReference(ViewController view)
    {
        this.view = view;
        if (view != null)
            view.References.Add(this);
    }

    /// <summary>
    /// The current view of the window.
    /// </summary>
    public T View
    {
        get { return view == null ? null : view as T; }
    }

    void ViewController.IViewReference.Retarget(ViewController newView)
    {
        view = newView;
        if (newView != null)
            newView.References.Add(this);
    }

    public void Dispose()
    {
        if (view != null)
            view.References.Remove(this);
        view = null;
    }
}
