using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the achievements window: icon, description, progress, earned stars and, when the
/// current star is done, the button that claims its crystal reward through the share window.
/// </summary>
public class AchieveItem : MonoBehaviourEx
{
    public UISprite sprite;
    public UILabel description;
    public UILabel valueLabel;
    public List<GameObject> stars = new List<GameObject>();
    public GameObject rewardButton;
    public UILabel rewardLabel;

    /// <summary>
    /// Raised after a reward was claimed (the row changed), and then to refresh the whole list.
    /// </summary>
    public Action onReinit;
    public Action onReinitAll;

    [NonSerialized]
    public bool hasReward;

    protected AchieveBaseData data;

    public AchievementsSettingsBaseModel Model
    {
        get { return data == null ? null : data.Settings; }
    }

    public void Init(AchieveBaseData achieveData)
    {
        data = achieveData;
        Init();
    }

    public void Init()
    {
        if (data == null)
        {
            return;
        }
        List<AchievementsSettingsBaseModel.AchieveStarSettingsItem> starsSettings = Model.AchieveStars;
        sprite.spriteName = Model.SpriteName;
        description.text = Model.GetAchieveDescription();
        valueLabel.gameObject.SetActive(Model.ShowValue);
        valueLabel.text = data.GetValue() + "/" + data.GetSettingsValue();
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].SetActive(i < data.Star);
        }
        hasReward = data.IsCurrentStarDone();
        rewardButton.SetActive(hasReward);
        rewardLabel.text = hasReward ? starsSettings[data.Star].Reward.ToString() : string.Empty;
    }

    public void OnRewardClicked()
    {
        if (!hasReward)
        {
            return;
        }
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "tap");
        ViewController window = InstancesManager.WindowsManager.CreateWindow(new ShareAchieveStarter(data)).View;
        window.OnWindowClosed += OnShareWindowClosed;
        window.Show();
    }

    /// <summary>
    /// Reward gives the star's crystals, DoubleReward twice as many; None leaves the star unclaimed.
    /// </summary>
    private void OnShareWindowClosed(ViewController window)
    {
        window.OnWindowClosed -= OnShareWindowClosed;
        ShareAchieveView.Results result = (window as ShareAchieveView).Result;
        if (result == ShareAchieveView.Results.None || !data.IsCurrentStarDone())
        {
            return;
        }
        int reward = Model.AchieveStars[data.Star].Reward * (result == ShareAchieveView.Results.DoubleReward ? 2 : 1);
        PlayerController.Instance.PlayerInfo.Crystals += reward;
        ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Crystal, reward, ResourceAnalytics.ItemType.Unknown, "Achievement:" + data.Type);
        data.Star++;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
        // The next star may be done already.
        data.TryShowNextAchieve();
        Init();
        if (onReinitAll != null)
        {
            onReinitAll();
        }
        if (onReinit != null)
        {
            onReinit();
        }
    }
}
