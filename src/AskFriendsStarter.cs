/*
 * Opens the "AskFriends" window in the "Facebook" group and, in SetupModels, hands the view the
 * social manager's two friend lists and the bonus item being requested, before the view's Init
 * reads them.
 */
using UnityEngine;

public class AskFriendsStarter : IWindowStarter {
	
	private BonusShopModel.Item requestType;
	
	public AskFriendsStarter(BonusShopModel.Item reqType)
	{
		requestType = reqType;
	}
	
	public string GetGroup()
	{
		return "Facebook";
	}
	
	public string GetName()
	{
		return "AskFriends";
	}
	
	/// <summary>
	/// The view created for this name is expected to be an AskFriendsView.
	/// </summary>
	public void SetupModels(ViewController viewController)
	{
		(viewController as AskFriendsView).InvitableFriends = InstancesManager.SocialManager.InvitableFriends;
		(viewController as AskFriendsView).Friends = InstancesManager.SocialManager.Friends;
		(viewController as AskFriendsView).RequestedItem = requestType;
	}
}
