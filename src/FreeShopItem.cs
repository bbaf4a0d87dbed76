/*
 * Free-item slot that forwards its click to the BonusShopView given in Init.
 */
using UnityEngine;

public class FreeShopItem : MonoBehaviourEx {	
	private BonusShopView window;	
	public void Init(BonusShopView window)
	{
		this.window = window;
	}
	
	public void OnGetFreeClick()
	{
		window.OnGetFreeClick();
	}
}
