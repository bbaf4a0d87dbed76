/*
 * Carries a tutorial arrow's settings from the constructor to its window: the window manager finds
 * the view by GetGroup and GetName, then SetupModels copies every stored value onto it. The copy
 * has to come before the view's Init, because Init reads nonBlocking and enableFullMouseProcessing
 * to decide the input block, and showMouse to show the mouse hint.
 */
using UnityEngine;

/// <summary>
/// Opens the tutorial arrow over a target object, "Tutorial/TutorialArrow".
/// </summary>
public class TutorialArrowStarter : IWindowStarter
{
    private GameObject target;
    private TutorialArrow.TypeOfDirection direction;
    private bool nonBlocking;
    private bool showMouse;
    private bool enableFullMouseProcessing;
    private float tweenTime;
    private float tweenDistanceInPix;

    public TutorialArrowStarter(GameObject target, TutorialArrow.TypeOfDirection direction, bool nonBlocking, bool showMouse, bool enableFullMouseProcessing, float tweenTime, float tweenDistanceInPix)
    {
        this.target = target;
        this.direction = direction;
        this.nonBlocking = nonBlocking;
        this.showMouse = showMouse;
        this.enableFullMouseProcessing = enableFullMouseProcessing;
        this.tweenTime = tweenTime;
        this.tweenDistanceInPix = tweenDistanceInPix;
    }

    public string GetGroup()
    {
        return "Tutorial";
    }

    public string GetName()
    {
        return "TutorialArrow";
    }

    public void SetupModels(ViewController viewController)
    {
        // The view must be a TutorialArrowWindow; with any other type the cast gives null and the
        // assignments below fail.
        TutorialArrowWindow window = viewController as TutorialArrowWindow;
        // The window skips placing the arrow when this proxy holds no object.
        window.ArrowProxy = new TutorialArrowWindow.TargetProxy(target);
        window.direction = direction;
        window.nonBlocking = nonBlocking;
        window.showMouse = showMouse;
        window.enableFullMouseProcessing = enableFullMouseProcessing;
        window.tweenTime = tweenTime;
        window.tweenDistanceInPix = tweenDistanceInPix;
    }
}
