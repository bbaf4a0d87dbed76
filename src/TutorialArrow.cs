/*
 * Keeps at most one tutorial arrow window per target GameObject in a static dictionary. ShowObject
 * creates the window or reuses the stored one and shows it, and HideObject closes it. The window's
 * hide event removes its entry, so the next ShowObject for that object creates a new window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TutorialArrow
{
	private static Dictionary<GameObject, ViewController> windows = new Dictionary<GameObject, ViewController>();

	public static void ShowObject(GameObject go, TypeOfDirection direction, bool nonBlocking = false, bool showMouse = false, bool enableFullMouseProcessing = false, float tweenTime = 1f, float tweenDistanceInPix = 50f)
	{
		if (!windows.ContainsKey(go))
		{
			var newWindow = InstancesManager.WindowsManager.CreateWindow(new TutorialArrowStarter(go, direction, nonBlocking, showMouse, enableFullMouseProcessing, tweenTime, tweenDistanceInPix)).View;
			windows.Add(go, newWindow);
			newWindow.OnWindowWasShown += ArrowWindow_OnWindowWasShown;
			newWindow.OnHideWindow += ArrowWindow_OnHideWindow;
		}
		else
		{
			// The handlers unsubscribe themselves after firing, so a reused window needs them
			// attached again; removing them first keeps each one attached only once.
			windows[go].OnWindowWasShown -= ArrowWindow_OnWindowWasShown;
			windows[go].OnHideWindow -= ArrowWindow_OnHideWindow;
			windows[go].OnWindowWasShown += ArrowWindow_OnWindowWasShown;
			windows[go].OnHideWindow += ArrowWindow_OnHideWindow;
		}
		TutorialArrowWindow arrowWindow = windows[go] as TutorialArrowWindow;
		arrowWindow.Show();
    }
	
	public static void ShowObject(GameObject go)
    {
		ShowObject(go, TypeOfDirection.ToBottom);
		if (windows.ContainsKey(go) && windows[go] != null)
		{
			// Shows the window with the bottom direction, then destroys the arrow object, leaving
			// the window without its arrow.
			UnityEngine.Object.Destroy((windows[go] as TutorialArrowWindow).Arrow.gameObject);
		}
    }

	public static void UpdateObject(GameObject go)
    {
		if (go != null && windows.ContainsKey(go) && windows[go] != null)
        {
			(windows[go] as TutorialArrowWindow).ApplyBlockedPosition();
        }
    }

	public static void HideObject(GameObject go)
    {
		if (windows.ContainsKey(go))
		{
            ViewController arrowWindow = windows[go];
            if(arrowWindow != null)
            {
			    // Only closes the window; the dictionary entry goes away when the hide event
			    // fires.
			    arrowWindow.Close();
            }
        }
    }
    
    static void ArrowWindow_OnWindowWasShown(ViewController w)
    {
        w.OnWindowWasShown -= ArrowWindow_OnWindowWasShown;
    }

    static void ArrowWindow_OnHideWindow(ViewController w)
    {
        w.OnHideWindow -= ArrowWindow_OnHideWindow;
        // The key is found by a linear scan over the entries, since the dictionary is keyed by
        // target object.
        if(windows.ContainsValue(w))
        {
            GameObject key = null;
            foreach(KeyValuePair<GameObject, ViewController> kv in windows)
            {
                if(kv.Value == w)
                {
                    key = kv.Key;
                    break;
                }
            }
            if(key != null)
            {
                windows.Remove(key);
            }
        }
    }
	
	public enum TypeOfDirection
	{
		ToLeft,
		ToRight,
		ToBottom,
		ToTop
	}

	public static TypeOfDirection Next(this TypeOfDirection type)
	{
		// Cycles ToLeft, ToRight, ToBottom, ToTop and back again: ToTop is 3, and 3 + 1 = 4 is
		// above 3, so it wraps to ToLeft.
		int id = (int)type + 1;
		if (id > 3)
		{
			id = 0;
		}
		return (TypeOfDirection)id;
	}
}
