/*
 * Starter for "ShareAchieveWindow" in group "Facebook"; it hands the achievement data to the view,
 * which must be a ShareAchieveView.
 */
using Standard;
using UnityEngine;

public class ShareAchieveStarter : IWindowStarter
{
	AchieveBaseData achieveData;

    public ShareAchieveStarter(AchieveBaseData achieveData)
    {
		this.achieveData = achieveData;
    }

    public string GetGroup()
    {
        return "Facebook";
    }

    public string GetName()
    {
        return "ShareAchieveWindow";
    }

    public void SetupModels(ViewController viewController)
    {
		(viewController as ShareAchieveView).achieveData = achieveData;
    }
}
