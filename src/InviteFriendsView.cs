/*
 * Builds a scrolling, recycled list of friends with checkboxes and invites the checked ones. Init
 * creates only enough row objects to fill the visible area plus one, and the wrap content re-binds
 * them to friends through OnInitializeItem as the list scrolls. The selection lives in
 * friendsToInvite. Each row's OnChecked callback adds or removes one friend, and OnCheckAllClicked
 * replaces or clears the whole set. When the view gets its real size, it turns check-all on,
 * pushes setup to the rows and marks itself initialized.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;

public class InviteFriendsView : FacebookBaseView
{
    [System.NonSerialized]
    public List<SocialManager.Friend> Friends;

    public UIWidget                     friendsListContainer;
    public UIScrollView                 friendsList;
    public UIWrapContent                friendsGrid;
    public GameObject                   itemTemplate;
    public UIToggle                     checkAll;

    [System.NonSerialized]
    public int                          invitedFriendsCount;

    private bool                        initialized;
    private List<SocialManager.Friend>  friendsToInvite = new List<SocialManager.Friend>();
    private bool                        clearInvites    = true;

    public override void Init()
    {
        base.Init();

        // Rows needed to cover the container plus one spare for scrolling: a 500-high container
        // with 120-high items gives ceil(4.17) + 1 = 6 rows. The break below caps this at the
        // number of friends.
        var visibleItemsCount = Mathf.CeilToInt((float)friendsListContainer.height / (float)itemTemplate.UIWidget().height) + 1;
        for (var i = 0; i < visibleItemsCount; i++)
        {
            if (i >= Friends.Count)
                break;
            var friendItemObject = Instantiate(itemTemplate);
            friendItemObject.transform.parent        = friendsGrid.transform;
            friendItemObject.transform.localScale    = Vector3.one;
            friendItemObject.transform.localPosition = Vector3.zero;
            friendItemObject.SetActive(true);
            var item = friendItemObject.GetComponent<FriendItem>();
            item.OnChecked += InviteFriendsView_OnChecked;
        }

        // Real indices run from 0 downward, and row -k shows Friends[k]: ten friends give -9..0.
        // Max keeps the range at least -1..0 even for zero or one friend, and OnInitializeItem
        // ignores indices with no friend.
        friendsGrid.minIndex = -Mathf.Max(1, Friends.Count - 1);
        friendsGrid.maxIndex = 0;

        friendsGrid.onInitializeItem = OnInitializeItem;
        
        OnActualSizeInit += InviteFriendsView_OnActualSizeInit;        
    }

    private void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // Negated because rows are laid out at negative real indices.
        var friendIndex = -realIndex;

        if (friendIndex < 0) return;
        if (friendIndex >= Friends.Count) return;

        var item = go.GetComponent<FriendItem>();
        // Recycled rows get the friend's current selection, so checks survive scrolling out of
        // view and back.
        item.Init(Friends[friendIndex], friendsToInvite.Contains(Friends[friendIndex]));
    }

    private void InviteFriendsView_OnChecked(FriendItem sender, bool isChecked)
    {
        if (isChecked)
        {
            // Guards against adding the same friend twice when a row reports checked again.
            if (!friendsToInvite.Contains(sender.model))
                friendsToInvite.Add(sender.model);
        }
        else
        {
            friendsToInvite.Remove(sender.model);
            // clearInvites is false only while the uncheck forces check-all off, so
            // OnCheckAllClicked running in that moment leaves the other selections alone.
            clearInvites = false;
            checkAll.value = false;
            clearInvites = true;
        }
    }

    private void InviteFriendsView_OnActualSizeInit(ViewController obj)
    {
        // One-shot handler: it unsubscribes itself before doing the setup.
        OnActualSizeInit -= InviteFriendsView_OnActualSizeInit;

        friendsList.ResetPosition();
        checkAll.value = true;
        for (int i = 0; i < friendsGrid.transform.childCount; i++)
            friendsGrid.transform.GetChild(i).GetComponent<FriendItem>().OnViewInitialized();
        // Set last, so the tap sound in OnCheckAllClicked is skipped for the check-all set above.
        initialized = true;        
    }

    public void OnInviteButtonClicked()
    {
        // Inviting needs both a connection and at least one selected friend. The analytics event
        // is recorded on every press either way.
        if (NoInternetWindowStarter.CheckInternet() && friendsToInvite.Count != 0)
        {
            Close();
            // The cast picks the overload that takes a list-of-strings callback.
            PlayerController.Instance.InviteFriends(friendsToInvite, (System.Action<List<string>>)null);
        }
        GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Invite:Window");
    }

    public void OnCheckAllClicked()
    {
        if (initialized)    
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "tap");

        if (!clearInvites) return;
        if (checkAll.value)
            friendsToInvite = new List<SocialManager.Friend>(Friends);
        else
            friendsToInvite.Clear();

        // Only existing rows are updated here; off-screen friends pick up the state from
        // friendsToInvite when OnInitializeItem binds them.
        for (var i = 0; i < friendsGrid.transform.childCount; i++)
            friendsGrid.transform.GetChild(i).GetComponent<FriendItem>().IsChecked = checkAll.value;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Social cleanup is only requested when no map controller exists.
        if (MapController.Instance == null)
            InstancesManager.SocialManager.CleanUpDelayed();
    }
}
