/*
 * Writes a localized preview of needed score and shot count into the label; targets other than
 * LevelScoreTarget leave it unchanged.
 */
using UnityEngine;

public class ScoreTargetPreview : TargetCounter
{
	protected override void InitTargetInfo()
	{
		if(Target is MPGame.LevelScoreTarget)
		{
			CountLabal.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_ScoreTarget_PreviewScoreInfo"), 
			             						Target.NeededCount, (Target as MPGame.LevelScoreTarget).ShotsCount);
		}
	}
}
