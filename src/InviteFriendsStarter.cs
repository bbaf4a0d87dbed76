/*
 * Chooses the full or simple invite window by whether the social manager can invite, and fills the
 * full view with invitable friends and the current friend count.
 */
using UnityEngine;

public class InviteFriendsStarter : IWindowStarter
{
	public string GetGroup()
	{
		return "Facebook";
	}
	
	public string GetName()
	{
	    return  InstancesManager.SocialManager.CanInvite? "InviteFriends":"InviteFriendsSimple";
	}
	
	public void SetupModels(ViewController viewController)
	{
		var vc = viewController as InviteFriendsView;
		// Controllers that aren't an InviteFriendsView get no setup.
		if (vc == null) return;
		vc.Friends = InstancesManager.SocialManager.InvitableFriends;
		vc.invitedFriendsCount = InstancesManager.SocialManager.Friends.Count;
	}
}
