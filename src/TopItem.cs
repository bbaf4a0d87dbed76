/*
 * One leaderboard row. It shows a friend's name, avatar, position, score and stars, can show an up
 * or down arrow, and loads the avatar asynchronously through the friend's image event.
 */
using System;
using UnityEngine;

public class TopItem : MonoBehaviourEx
{
    [NonSerialized]
    public SocialManager.Friend model;
    public UITexture avatar;
    public UILabel nameText;
    public UILabel position;
    public UILabel playerPosition;
    public UISprite posBack;
    public UISprite playerPosBack;
    public Color playerBackColor;
    public UISprite posUp;
    public UISprite posDown;

    public UILabel score;
    public UISprite back;

    public UISprite[] stars;

    public void Init(SocialManager.Friend friendModel, bool isPlayer, int positionInList, int starsCount, int playerScore)
    {
        model = friendModel;

        // The position is zero-padded to five digits, so position 7 for "Name" gives "00007_Name"
        // and the names sort in position order.
        name = string.Format("{0:D5}_{1}", positionInList, friendModel.Name);

        nameText.text = model.Name;

        // A cached image is used at once; otherwise the row subscribes and asks the friend to load
        // it.
        if (model.Image != null)
        {
            OnAvatarLoaded(model);
        }
        else
        {
            model.OnImageLoaded += OnAvatarLoaded; 
            model.GetImage();
        }

        // The player's row uses its own position badge and background colour.
        if (isPlayer)
        {
            playerPosBack.gameObject.SetActive(true);
            playerPosition.text = positionInList.ToString();
            back.color = playerBackColor;
        }
        else
        {
            posBack.gameObject.SetActive(true);
            position.text = positionInList.ToString();
        }

        score.text = playerScore.ToString();

        // stars must have at least starsCount entries.
        for (int i = 0; i < starsCount; i++)
        {
            stars[i].gameObject.SetActive(true);
        }
    }

    public void SetMove(MovementType move)
    {
        // None activates nothing, and nothing here hides an arrow that is already shown.
        switch (move)
        {
            case MovementType.Down:
                posDown.gameObject.SetActive(true);
                break;
            case MovementType.Up:
                posUp.gameObject.SetActive(true);
                break;
        }
    }

    void OnAvatarLoaded(SocialManager.Friend friend)
    {
        friend.OnImageLoaded -= OnAvatarLoaded;
        // The handler unsubscribes first, and applies the image only if this row still shows the
        // same friend ID.
        if (avatar != null && model != null && model.ID == friend.ID)
        {
            if (friend.Image != null)
            {
                avatar.mainTexture = friend.UseImage(avatar.gameObject);
            }
        }
    }
    public enum MovementType
    {
        None = 0, Up, Down
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes so a later image load does not call back into a destroyed row.
        if (model != null)
        {
            model.OnImageLoaded -= OnAvatarLoaded;
        }
    }
}
