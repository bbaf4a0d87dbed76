using System;
using Spine.Unity;

/// <summary>
/// Puts Spine skins on a character, on a SkeletonAnimation or on an NGUI UISpineWidget. Awake
/// sets newYear during the holiday season (20 December to 10 January), before subclasses choose
/// their default skin.
/// </summary>
public class CharacterCustomizator : MonoBehaviourEx
{
    [NonSerialized]
    public bool newYear;

    [NonSerialized]
    public Spine.Skin defaultSkin;

    protected override void Awake()
    {
        base.Awake();
        DateTime now = DateTime.Now;
        newYear = (now.Month == 12 && now.Day >= 20) || (now.Month == 1 && now.Day <= 10);
    }

    public void AddSkin(string skinName)
    {
        SkeletonAnimation skeleton = GetComponent<SkeletonAnimation>();
        if (skeleton != null)
        {
            skeleton.AddSkin(skinName);
            return;
        }
        UISpineWidget widget = GetComponent<UISpineWidget>();
        if (widget != null)
        {
            widget.AddSkin(skinName);
        }
    }
}
