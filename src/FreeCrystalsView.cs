/*
 * Builds the free crystals window by cloning the row template once for each enabled item, up to
 * maxItems, under the grid. The border is sized to fit the rows. Item clicks go to an ads provider
 * that the window owns and disposes of on destroy.
 */
using UnityEngine;

public class FreeCrystalsView : ViewController
{
	public UIWidget border;

	public int padY;

	public UIGrid grid;

	public GameObject itemTemplate;

	public int maxItems;

	private FreeCrystalsAdsProvider freeCrystalsAdsProvider;

	public override void Init()
	{
		base.Init();
		freeCrystalsAdsProvider = new FreeCrystalsAdsProvider(this);
		var enabledItems = freeCrystalsAdsProvider.Model.GetEnabledItems();
		// The border is sized from the rows shown, so with 5 enabled and maxItems 3 it holds three
		// cells.
		border.height = Mathf.Min(enabledItems.Count, maxItems) * (int)grid.cellHeight + padY;
		for (int i = 0; i < enabledItems.Count && i < maxItems; i++)
		{
			GameObject itemObject = Object.Instantiate(itemTemplate);
			itemObject.transform.Reset(grid.transform);
			itemObject.SetActive(true);
			FreeCrystalsItem component = itemObject.GetComponent<FreeCrystalsItem>();
			component.Init(this, enabledItems[i]);
		}
		// Repositioned once, after all rows exist.
		grid.Reposition();
	}

	public void UseItem(FreeCrystalsModel.ItemModel item)
	{
		freeCrystalsAdsProvider.UseItem(item);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (freeCrystalsAdsProvider != null)
		{
			freeCrystalsAdsProvider.Dispose();
		}
	}
}
