/*
 * Lets the player choose friends to ask for a bonus item. InitPage fills the grid by reusing
 * existing children, creating new ones or destroying surplus ones so the grid matches the list.
 * In-game friends come first, and on the All tab invitable friends follow. Only friends that
 * GiftsRequestsHistory reports as requestable may stay checked. The inited flag becomes true only
 * after the size-init handler runs, so toggle callbacks raised during setup neither rebuild the
 * page nor re-check items. OnAskButtonClicked sends the checked, active friends to
 * PlayerController.AskForGift, and on success opens a confirmation that closes the whole window
 * chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AskFriendsView : FacebookBaseView {

	public UIScrollView friendsList;
	public UIGrid friendsGrid;
	public GameObject itemTemplate;
	public UIToggle checkAll;
	public UILabel title;
	public GameObject tabs;

	[System.NonSerialized]
	public BonusShopModel.Item RequestedItem;
	[System.NonSerialized]
	public List<SocialManager.Friend> InvitableFriends;
	[System.NonSerialized]
	public List<SocialManager.Friend> Friends;
	/// <summary>
	/// Starts as All, the enum's first member, unless the social manager cannot invite.
	/// </summary>
	protected PageType curTab;
	
	/// <summary>
	/// Gates OnCheckAllClicked and the tab handlers until the view has its real size.
	/// </summary>
	private bool inited = false;

	public enum PageType
	{
		All,
		OnlyInGame
	}

	public override void Init()
	{
		base.Init();
		
		title.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Window_Caption_Ask", true), LocalizationManager.GetLocalizedString("ID_Text_Bonus_" + RequestedItem.Name, true));
		// Without invite support the tabs are hidden and only in-game friends are listed.
		if (!InstancesManager.SocialManager.CanInvite)
		{
			tabs.SetActive(false);
			curTab = PageType.OnlyInGame;
		}

		// Immediate: repositioning waits for the size-init handler.
		InitPage(curTab, true, true);
		OnActualSizeInit += AskFriendsView_OnActualSizeInit;
	}

	protected void InitPage(PageType page, bool immediate, bool allIsChecked)
	{
		curTab = page;

		// A copy, so AddRange never changes the Friends list itself.
		List<SocialManager.Friend> friends = new List<SocialManager.Friend>(Friends);
		if (page == PageType.All)
		{
			friends.AddRange(InvitableFriends);
		}

		List<Transform> childs = friendsGrid.GetChildList();
		for (int i = 0; i < friends.Count; i++)
		{
			GameObject newItem = null;
			if (i < childs.Count)
			{
				newItem = childs[i].gameObject;
			}
			else
			{
				newItem = (GameObject)Instantiate(itemTemplate);
				newItem.transform.parent = friendsGrid.transform;
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;
				childs.Add(newItem.transform);
			}
			newItem.SetActive(true);
			// An item starts checked only when check-all is on and that friend is requestable.
			newItem.GetComponent<FriendItem>().Init(friends[i], allIsChecked && PlayerController.Instance.GiftsRequestsHistory.IsUserRequestable(friends[i].ID));
			// Removed before being added so a reused child never holds the handler twice.
			newItem.GetComponent<FriendItem>().OnChecked -= AskFriendsView_OnChecked;
			newItem.GetComponent<FriendItem>().OnChecked += AskFriendsView_OnChecked;
		}
		
		// Surplus children are dropped: 10 children with 4 in-game friends destroys 6.
		for (int i = friends.Count; i < childs.Count; i++)
		{
			DestroyImmediate(childs[i].gameObject);
		}

		if (!immediate)
		{
			friendsGrid.Reposition();
			friendsList.ResetPosition();
		}
	}

	private IEnumerator UpdateScroll()
	{
		yield return new WaitForEndOfFrame();
		friendsGrid.Reposition();
		friendsList.ResetPosition();	
	}

	private void AskFriendsView_OnChecked(FriendItem sender, bool isChecked)
	{
		// Unchecking any friend clears check-all. Checking a friend who is not requestable undoes
		// the check and shows the can't-ask message.
		if (!isChecked)
		{
			checkAll.value = false;
		}
		else if (!PlayerController.Instance.GiftsRequestsHistory.IsUserRequestable(sender.model.ID))
		{
			sender.IsChecked = false;
			InstancesManager.WindowsManager.CreateWindow(new CantAskStarter()).View.Show();
		}
	}

	private void AskFriendsView_OnActualSizeInit(ViewController obj)
	{
		OnActualSizeInit -= AskFriendsView_OnActualSizeInit;
		friendsGrid.Reposition();
		friendsList.ResetPosition();


		// Runs before inited is set, so OnCheckAllClicked ignores this change, and items keep the
		// state InitPage gave them.
		checkAll.value = true;
		for (int i = 0; i < friendsGrid.transform.childCount; i++)
		{
			friendsGrid.transform.GetChild(i).GetComponent<FriendItem>().OnViewInitialized();
		}
		inited = true;
	}

	public void OnAskButtonClicked()
	{
		if(!NoInternetWindowStarter.CheckInternet())
			return;

		List<SocialManager.Friend> recipients = new List<SocialManager.Friend>();
		List<Transform> childs = friendsGrid.GetChildList();
		for (int i = 0; i < childs.Count; i++)
		{
			FriendItem item = childs[i].GetComponent<FriendItem>();
			// Only active, checked rows become recipients.
			if (item.gameObject.activeInHierarchy && item.IsChecked)
				recipients.Add(item.model);
		}

		// No request is made when nobody is checked.
		if (recipients.Count != 0)
			PlayerController.Instance.AskForGift(recipients, RequestedItem.type, OnAsked);
	}

	private void OnAsked(List<SocialManager.Friend> recipients, bool success) 
	{
		if(success)
			InstancesManager.WindowsManager.CreateWindow(this, new RequestWasSentStarter()).View.Show();
	}

	public void OnCheckAllClicked()
	{
		if (!inited)
			return;
		
		List<Transform> childs = friendsGrid.GetChildList();
		for (int i = 0; i < childs.Count; i++)
		{
			FriendItem item = childs[i].GetComponent<FriendItem>();
			item.IsChecked = checkAll.value && PlayerController.Instance.GiftsRequestsHistory.IsUserRequestable(item.model.ID);
		}
	}

	public void OnAllTabChecked(UIToggle toggle)
	{
		// Toggle groups fire for both the tab turning off and the one turning on; only the tab
		// becoming on rebuilds the page, keeping the current check-all state.
		if (toggle.value && inited)
		{
			InitPage(PageType.All, false, checkAll.value);
		}
	}

	public void OnOnlyInGameTabChecked(UIToggle toggle)
	{
		if (toggle.value && inited)
		{
			InitPage(PageType.OnlyInGame, false, checkAll.value);
		}
	}


	private class CantAskStarter : IWindowStarter
	{
		public string GetGroup()
		{
			return "Facebook";
		}
		
		public string GetName()
		{
			return "CantAskMessage";
		}
		
		public void SetupModels(ViewController viewController)
		{
		}
	}

	private class RequestWasSentStarter : IWindowStarter
	{
		public string GetGroup()
		{
			return "Facebook";
		}

		public string GetName()
		{
			return "RequestWasSentMessage";
		}

		public void SetupModels(ViewController viewController)
		{
			// Closing this confirmation also closes the windows it was opened from.
			viewController.CloseAllChainOnClose = true;
		}
	}
}
