/*
 * Sends a friend invite request and closes the window when its callback runs; the analytics event
 * is logged right away rather than after the callback.
 */
using UnityEngine;
using GameAnalyticsSDK;


public class InviteFriendsSimpleView : FacebookBaseView
{
	public void OnInviteButtonClicked()
	{
        PlayerController.Instance.InviteFriends(null, (list) =>
        {
            Close();
        });
	    GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Invite:Window");
	}
}
