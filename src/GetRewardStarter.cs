/*
 * Carries the settings of a reward window: the bonus type and count, the analytics origin type and
 * item id, and whether closing it also closes its whole chain (true by default). It names the
 * window "GetReward" for both group and name.
 */
using UnityEngine;



public class GetRewardStarter : IWindowStarter
{
    private BonusType						rewardType;
    private int								rewardCount;
    private ResourceAnalytics.ItemType		resourceOriginType;
    private string							resourceItemId				= string.Empty;
	private bool							closeAllChain				= true;

    public GetRewardStarter(BonusType rewardType, int rewardCount, ResourceAnalytics.ItemType resourceOriginType, string resourceItemId, bool closeAllChain = true)
    {
        this.rewardType					= rewardType;
        this.rewardCount				= rewardCount;
        this.resourceOriginType			= resourceOriginType;
        this.resourceItemId				= resourceItemId;
		this.closeAllChain				= closeAllChain;
    }

    public string GetGroup()
    {
        return "GetReward";
    }

    public string GetName()
    {
        return "GetReward";
    }

    /// <summary>
    /// Each field goes onto the view being set up, so the window opened with this starter must be a
    /// GetRewardView; CloseAllChainOnClose is set on the base controller.
    /// </summary>
    public void SetupModels(ViewController viewController)
    {
        (viewController as GetRewardView).rewardType			= rewardType;
        (viewController as GetRewardView).rewardCount			= rewardCount;
        (viewController as GetRewardView).resourceOriginType	= resourceOriginType;
        (viewController as GetRewardView).resourceItemId		= resourceItemId;
		viewController.CloseAllChainOnClose						= closeAllChain;
    }
}
