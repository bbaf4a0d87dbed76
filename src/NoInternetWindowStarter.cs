/*
 * Opens "NoInternetWindow" in the "Common" group, and provides a static check that shows it when
 * the network is unreachable.
 */
using UnityEngine;

public class NoInternetWindowStarter : IWindowStarter {
	public NoInternetWindowStarter()
	{
	}
	
	public string GetGroup()
	{
		return "Common";
	}
	
	public string GetName()
	{
		return "NoInternetWindow";
	}
	
	public void SetupModels(ViewController viewController)
	{
	}

	/// <summary>
	/// Returns true when some network is reachable; otherwise it opens the no-internet window and
	/// returns false, so callers can simply return.
	/// </summary>
	public static bool CheckInternet()
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			InstancesManager.WindowsManager.CreateWindow(new NoInternetWindowStarter()).View.Show(); 
			return false;
		}
		return true;
	}
}
