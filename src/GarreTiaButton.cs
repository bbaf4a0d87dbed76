/*
 * Button for the GarreTia link. Without a network it shows the no-internet window. If the player
 * already liked the page it opens the configured URL directly; otherwise it opens the GarreTia
 * window. When that window is destroyed, it grants the crystal reward if the player liked the page
 * in the meantime.
 */
using UnityEngine;

public class GarreTiaButton : MonoBehaviourEx {

	public void OnButtonClick()
	{
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (PlayerController.Instance.PlayerInfo.GarreTiaLiked)
			{
				string url = CurrentGameState.Instance.GetModel<GarreTiaSettingsModel>(GarreTiaSettingsModel.Path).URL;
				Application.OpenURL(url);
			}
			else 
			{
				ViewController wnd = InstancesManager.WindowsManager.CreateWindow(new GarreTiaStarter()).View;
				wnd.OnWindowDestroyed += Wnd_OnWindowDestroyed;
				wnd.Show();
			}
		}
		else 
		{
			InstancesManager.WindowsManager.CreateWindow(new NoInternetWindowStarter()).View.Show();
		}
	}

    private void Wnd_OnWindowDestroyed(ViewController wnd)
    { 
		wnd.OnWindowDestroyed -= Wnd_OnWindowDestroyed;
		int reward = CurrentGameState.Instance.GetModel<GarreTiaSettingsModel>(GarreTiaSettingsModel.Path).Reward;
		// The flag is set by the GarreTia window's like button, so closing that window without
		// liking grants nothing.
		if (PlayerController.Instance.PlayerInfo.GarreTiaLiked)
		{
			InstancesManager.WindowsManager.CreateWindow(new GetRewardStarter(BonusType.Crystals, reward, ResourceAnalytics.ItemType.GarreTia,"GarreTia", true)).View.Show();
		}
    }
   
}
