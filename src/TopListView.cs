/*
 * Shows a level's friends leaderboard in a scrolling grid, inside a window that slides in from off
 * screen. Init reads the level's full top list, and FillList turns it into TopItem rows plus a
 * trailing invite row. The actual-size event then fixes the off-screen position, aligns the grid
 * and scrolls so the player's row is near the start. The static CurrentPositionInLeaderboard
 * carries the player's index from one window to the next, so a window opened with
 * ShowPositionMovement can mark the player and the neighbour passed as moved up or down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

public class TopListView : FacebookBaseView
{
    /// <summary>
    /// Shared by all instances and kept across windows; -1 means no position has been stored yet.
    /// </summary>
    protected static int CurrentPositionInLeaderboard = -1;
    public UIScrollView friendsList;
    public UIGrid friendsGrid;
    public GameObject itemTemplate;
    public GameObject inviteItemTemplate;

    public UIWidget window;

    [NonSerialized]
    public bool ShowPositionMovement;
    [NonSerialized]
    public SocialManager.Friend Player;
    [NonSerialized]
    public bool ForceShareDisabling;
    [NonSerialized]
    public SocialManager.Friend DefeatedFriend;
    [NonSerialized]
    public int LevelID = 1;

    protected List<TopListItem> topList = new List<TopListItem>();
    /// <summary>
    /// The number of rows shown before the list is cut down to just the player's row.
    /// </summary>
    protected int maxItems = 20;

    protected Vector3 orgPos = Vector3.zero;
    protected Vector3 targetPos = Vector3.zero;

    #region ViewController implementation

    public override void Init()
    {
        base.Init();
        LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(LevelID);
        if (levelInfo != null)
        {
            topList = levelInfo.GetFullTopList();
        }
        // In movement mode an already stored position is kept so FillList can compare it with the
        // new one; otherwise it is refreshed from the current list.
        if (!ShowPositionMovement
            || CurrentPositionInLeaderboard == -1)
        {
            CurrentPositionInLeaderboard = GetCurrentPlayerPosition();
        }
        if (ShowPositionMovement)
        {
            // Defaults to the player, and is replaced in FillList when the player passes someone.
            DefeatedFriend = Player;
        }
        FillList();

        OnActualSizeInit += TopListView_OnActualSizeInit;
    }

    void TopListView_OnActualSizeInit (ViewController obj)
    {
        OnActualSizeInit -= TopListView_OnActualSizeInit;
        orgPos = window.transform.localPosition;

        window.leftAnchor = new UIRect.AnchorPoint();
        window.rightAnchor = new UIRect.AnchorPoint();
        window.topAnchor = new UIRect.AnchorPoint();
        window.bottomAnchor = new UIRect.AnchorPoint();

        if(Layout != WindowsManager.DeviceScreenOrientation.Portrait)
        {
            targetPos = new Vector3(Mathf.RoundToInt(Screen.width * InstancesManager.WindowsManager.UIRoot.pixelSizeAdjustment / 2.0f + window.width / 2.0f), window.transform.localPosition.y, window.transform.localPosition.z);
        } 
        else
        {
            targetPos = new Vector3(window.transform.localPosition.x, -Mathf.RoundToInt(Screen.height / 2.0f + window.height / 2.0f), window.transform.localPosition.z);
        }

        if(!immediateShowing)
        {
            window.transform.localPosition = targetPos;
        }

        bool isLandscape = Layout != WindowsManager.DeviceScreenOrientation.Portrait;
        // Landscape scrolls vertically and uses the clip height; portrait scrolls horizontally and
        // uses the clip width.
        float panelClipedSize = isLandscape ? friendsList.panel.finalClipRegion.w : friendsList.panel.finalClipRegion.z;

        // Moves the grid to the start edge of the clip: the top edge in landscape, the left edge
        // in portrait.
        friendsGrid.transform.localPosition = new Vector3(isLandscape ? friendsGrid.transform.localPosition.x : -panelClipedSize / 2.0f,
                                                      isLandscape ? panelClipedSize / 2.0f : friendsGrid.transform.localPosition.y, friendsGrid.transform.localPosition.z);

        // visibleRows is how many rows fit; for example a clip of 400 with 80-unit cells gives 5.
        int visibleRows = Mathf.RoundToInt(panelClipedSize / (isLandscape ? friendsGrid.cellHeight : friendsGrid.cellWidth));
        // The player's index minus one, clamped so the scroll never goes past the last full page.
        // With the player at index 10, 30 rows and 5 visible, offset is 9 and the player sits in
        // the second visible slot; a missing player (-1) gives 0.
        float offset = Mathf.Clamp(GetCurrentPlayerPosition() - 1, 0, Mathf.Max(0, topList.Count - visibleRows));

        friendsList.ResetPosition();
        // Scrolls by offset cells: down by the cell height in landscape, left by the cell width in
        // portrait.
        friendsList.MoveRelative(new Vector2(-offset * (isLandscape ? 0 : friendsGrid.cellWidth), offset * (isLandscape ? friendsGrid.cellHeight : 0)));
    }

    #endregion

    #region List control

    void UpdateLists()
    {
        // The grid is repositioned before the scroll view resets, so the reset sees the new row
        // layout.
        friendsGrid.Reposition();
        friendsList.ResetPosition();
    }

    int GetCurrentPlayerPosition()
    {
        // Returns the zero-based index of the first entry with the player's ID, or -1; Player must
        // be set.
        for (int i = 0; i < topList.Count; i++)
        {
            if (topList[i].Friend.ID == Player.ID)
            {
                return i;
            }
        }
        return -1;
    }

    public TopListItem GetFriendBehindYou(int yourScore)
    {
        for (int i = 0; i < topList.Count; i++)
        {
            // Returns the first other entry, in list order, with a score below yourScore, or null.
            if (topList[i].Friend.ID != Player.ID && topList[i].Score.score < yourScore)
            {
                return topList[i];
            }
        }
        return null;
    }

    GameObject InstanceListItem(GameObject template)
    {
        GameObject go = GameObject.Instantiate(template);
        go.transform.parent = friendsGrid.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        go.SetActive(true);

        return go;
    }

    void FillList()
    {
        int playerPosition = GetCurrentPlayerPosition();
        bool playerReached = false;

        // Shows the first maxItems entries; past that, only the player's entry is added, and the
        // loop stops once it has been reached. With maxItems 20 and the player at index 34, rows 0
        // to 19 appear, followed by the player's row labelled 35.
        for (int i = 0; i < topList.Count; i++)
        {
            bool isPlayer = topList[i].Friend.ID == Player.ID;
            if (i >= maxItems)
            {
                if (playerReached)
                {
                    break;
                }
                if (!isPlayer)
                {
                    continue;
                }
            }

            if (isPlayer && !playerReached)
            {
                playerReached = true;
                // A player entry with a zero score gets no row.
                if (topList[i].Score.score == 0)
                {
                    continue;
                }
            }

            GameObject go = InstanceListItem(itemTemplate);
            // Labels are one-based; the player's row uses the player's first index.
            go.GetComponent<TopItem>().Init(topList[i].Friend, isPlayer, (isPlayer ? playerPosition : i) + 1, topList[i].Score.starsCount, topList[i].Score.score);
        }

        // The invite row is always added last.
        InstanceListItem(inviteItemTemplate);

        if (ShowPositionMovement)
        {
            List<Transform> list = friendsGrid.GetChildList();

            for (int i = 0; i < list.Count; i++)
            {
                TopItem item = list[i].GetComponent<TopItem>();
                if (item.model.ID == Player.ID)
                {
                    // Compares the stored index with the new one. A smaller stored index means the
                    // player moved down, and the row above gets an up arrow. A larger one means
                    // the player moved up, the row below gets a down arrow, and its friend becomes
                    // DefeatedFriend.
                    if (CurrentPositionInLeaderboard == playerPosition)
                    {
                        item.SetMove(TopItem.MovementType.None);
                    }
                    else if (CurrentPositionInLeaderboard < playerPosition)
                    {
                        item.SetMove(TopItem.MovementType.Down);
                        if (i > 0 && list.Count > 1 && playerPosition < list.Count)
                        {
                            list[i - 1].GetComponent<TopItem>().SetMove(TopItem.MovementType.Up);
                        }
                    }
                    else
                    {
                        item.SetMove(TopItem.MovementType.Up);
                        if (i < list.Count - 1 && playerPosition < list.Count)
                        {
                            list[i + 1].GetComponent<TopItem>().SetMove(TopItem.MovementType.Down);
                            DefeatedFriend = list[i + 1].GetComponent<TopItem>().model;
                        }
                    }

                    // Stored as the list position it is compared with next time.
                    CurrentPositionInLeaderboard = playerPosition;
                    break;
                }
            }
        }

        UpdateLists();
    }

    #endregion

    #region Animations implementaion

    protected override void ShowAnimation()
    {
        LeanTween.moveLocal(window.gameObject, orgPos, ShowTime).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
                              {
            window.MakePixelPerfect();
            OnShown();
        }
        );
    }

    protected override void HideAnimation()
    {
        LeanTween.moveLocal(window.gameObject, targetPos, ShowTime).setEase(LeanTweenType.easeInExpo).setOnComplete(OnHidden);
    }

    #endregion

    #region EventHandlers

    public void OnInviteClicked()
    {
        if (NoInternetWindowStarter.CheckInternet())
        {
            // Opens the invite window when the social manager can invite, otherwise lets
            // PlayerController handle it. The analytics event is sent in both cases, but only when
            // the internet check passes.
            if (InstancesManager.SocialManager.CanInvite)
            {
                InstancesManager.WindowsManager.CreateWindow(new InviteFriendsStarter()).View.Show();
            }
            else
            {
                PlayerController.Instance.InviteFriends();
            }
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Invite:TopList");
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Social manager cleanup is skipped in the editor.
        if (!Application.isEditor)
        {
            InstancesManager.SocialManager.CleanUpDelayed();
        }
    }

    #endregion EventHandlers
}
