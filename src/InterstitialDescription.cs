/*
 * Settings for one interstitial banner: the click target, the day interval between shows, the show
 * limit and the crystal reward on click.
 */
using UnityEngine;


[System.Serializable]
public class InterstitialDescription : WebUIItemDescription
{
	
	public string URL = string.Empty;
	
	public int ShowInterval = 1;
	
	public int MaxShowCount = 3;
	
	public int RewardCount = 0;
}
