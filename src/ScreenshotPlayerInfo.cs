/*
 * Fills a screenshot's player panel with the friend's avatar and name, or a localized default name
 * when no friend is given, and sets the score.
 */
using UnityEngine;
using UnityExtensions;

public class ScreenshotPlayerInfo : MonoBehaviourEx
{
	public tk2dSpriteFromTexture avatar;
	public TextMeshExt nameMesh;
	public TextMeshExt scoreMesh;

	public void Init(SocialManager.Friend friend, int score)
	{
        if (friend != null)
        {
            var staticAvatar = avatar.GetComponent<tk2dBaseSprite>();
            // The avatar's size is taken before the sprite is recreated, so the new image is
            // stretched to the same bounds.
            var size = (Vector2)staticAvatar.GetBounds().size;
            avatar.Create(tk2dSpriteCollectionSize.Explicit(384, 768), friend.UseImage(avatar.gameObject), tk2dBaseSprite.Anchor.MiddleCenter);
            avatar.GetComponent<tk2dBaseSprite>().MakeFullScreen(size);
            nameMesh.text = friend.Name;
        }
        else
        {
            nameMesh.text = LocalizationManager.GetLocalizedString("ID_Text_DefaultPhotoPlayerName");
        }
        scoreMesh.text = score.ToString();
	}
}
