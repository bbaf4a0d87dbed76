/*
 * Fills one marker with a friend count and its reward: the label sprite is green when overpass is
 * true and orange otherwise, both sprites get native pixel size, and the component then disables
 * itself.
 */
using UnityEngine;

public class InvitePointerItem : MonoBehaviourEx
{
    public UIWidget         rootWidget;
    public UILabel          pointerCount;
    public UISprite         pointerSprite;
    public UILabel          rewardCount;
    public UISprite         rewarsSprite;

    public void Init(PlayerSettingsModel.RewardItem pointerInfo, bool overpass)
    {
        pointerCount.text   = string.Empty + pointerInfo.friends;

        pointerSprite.spriteName = "FriendLabel" + (overpass ? "Green" : "Orange");
        pointerSprite.MakePixelPerfect();
        
        rewardCount.text    = "x" + pointerInfo.reward;

        rewarsSprite.spriteName = pointerInfo.rewardSprite;
        rewarsSprite.MakePixelPerfect();

        enabled = false;
    }
}
