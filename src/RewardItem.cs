/*
 * Shows one bonus icon with a count. The icon is set to the bonus sprite at native size. If that
 * overflows the original slot, it is shrunk along whichever side overflows more, keeping its
 * aspect ratio.
 */
using UnityEngine;

public class RewardItem : MonoBehaviourEx
{
    public UISprite Icon;
    public UILabel CountLabel;

    public void Init(BonusType bonus, int count)
    {
        int width = Icon.width;
        int height = Icon.height;

        Icon.spriteName = BonusHelper.GetBonusSprite(bonus, BonusHelper.BonusSpriteType.UIList);
            Icon.MakePixelPerfect();
        if (Icon.width > width || Icon.height > height)
        {
            // Example: a 100x100 slot with a 200x100 sprite gives a ratio of 2, which is above 1.
            // The width is set to 100 and the height follows at 50.
            if ((float)Icon.width / (float)Icon.height > (float)width / (float)height)
            {
                Icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                Icon.width = width;
            }
            else
            {
                Icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                Icon.height = height;
            }
        }

        CountLabel.text = "x" + count;
    }
}
