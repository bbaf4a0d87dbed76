/*
 * Holds the show history for each banner, stored under DataTypeName as JSON: how often each banner
 * was shown, when it was last shown and whether it was clicked.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;


[JsonObject]
public class InterstitialData
{
	
	public static readonly string DataTypeName = "InterstitialData";
	
	public List<Banner> ShownBanners = new List<Banner>();
	
	/// <summary>
	/// Linear search that returns the first banner with the given ID, or null.
	/// </summary>
	public Banner GetBanner(string id)
	{
		for (int i = 0; i < ShownBanners.Count; i++)
		{
			if (ShownBanners[i].ID == id)
			{
				return ShownBanners[i];
			}
		}
		return null;
	}
	
	[JsonObject]
	public class Banner
	{
		
		public string ID = string.Empty;
		
		public int ShowCount;
		
		public long PreviousShowTime;
		
		public bool Clicked;
	}
}
