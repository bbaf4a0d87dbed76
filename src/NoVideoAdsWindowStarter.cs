/*
 * Opens the "NoAdsAvailableMessage" window in the "Common" group and offers a static Show
 * shortcut.
 */
using UnityEngine;

public class NoVideoAdsWindowStarter : IWindowStarter {
	public NoVideoAdsWindowStarter()
	{
	}
	
	public string GetGroup()
	{
		return "Common";
	}
	
	public string GetName()
	{
		return "NoAdsAvailableMessage";
	}
	
	public void SetupModels(ViewController viewController)
	{
	}

	/// <summary>
	/// The parent is optional; when omitted, null is passed to CreateWindow as the parent.
	/// </summary>
	public static void Show(ViewController parent = null)
	{
		InstancesManager.WindowsManager.CreateWindow(parent, new NoVideoAdsWindowStarter()).View.Show(); 
	}
}
