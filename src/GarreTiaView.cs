/*
 * Shows a bubble with the configured reward. The like button closes the window, opens the settings
 * URL and sets the liked flag, which the opening button checks when this window is destroyed in
 * order to grant the reward.
 */
using UnityEngine;

public class GarreTiaView : ViewController {
	public UILabel bubbleText;

	private GarreTiaSettingsModel settings;
	
	public override void Init()
	{
		base.Init();
		settings = CurrentGameState.Instance.GetModel<GarreTiaSettingsModel>(GarreTiaSettingsModel.Path);
		bubbleText.text = string.Format(InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_GarreTia_Bubble", true), settings.Reward);
	}

	public void OnLikeButtonClick()
	{
		Close();
		Application.OpenURL(settings.URL);
		PlayerController.Instance.PlayerInfo.GarreTiaLiked = true;
	}

}
