using UnityEngine;

/// <summary>
/// The condition part of the unlock window: the achievement that opens the level at once, with the
/// player's progress towards its current star.
/// </summary>
public class UnlockLevelsConditionContent : MonoBehaviourEx
{
    public UISprite icon;
    public UILabel description;
    public UILabel progress;
    public GameObject doneMark;

    /// <summary>
    /// Fills the panel from the blocker's achievement; true when its current star is done.
    /// </summary>
    public bool Init(LevelBlockerModel blocker)
    {
        AchievementsSettingsBaseModel achieve = blocker.AchieveModel;
        AchieveBaseData data = achieve.GetData(true);

        icon.spriteName = achieve.SpriteName;
        description.text = achieve.GetAchieveDescription();
        if (achieve.AchieveStars.Count > 0)
        {
            int star = Mathf.Min(data.Star, achieve.AchieveStars.Count - 1);
            progress.text = Mathf.Min(data.GetValue(), achieve.AchieveStars[star].AchieveValue) + "/" + achieve.AchieveStars[star].AchieveValue;
        }

        bool done = data.IsCurrentStarDone();
        doneMark.SetActive(done);
        return done;
    }

    /// <summary>
    /// Marks the condition as met when the level opens.
    /// </summary>
    public void Unlock()
    {
        doneMark.SetActive(true);
        doneMark.transform.localScale = Vector3.one * 0.5f;
        LeanTween.scale(doneMark, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack);
    }
}
