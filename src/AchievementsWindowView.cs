/*
 * Shows the achievements list in a recycling wrap-content grid, so only a small pool of row
 * objects exists however many achievements there are. RefreshAll rebuilds activeItems from the
 * controller's settings and sizes the pool to the visible rows plus two. As the grid scrolls,
 * OnInitializeItem binds each pooled row to the data at its index. The filter listener is attached
 * only after the real size is known, and the list is then scrolled to the first achievement whose
 * current star is done. The star-complete subscription made in Init is removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AchievementsWindowView : ViewController {
	public UIScrollView achievesList;
	public UIWidget achievesListContainer;
	public UIWrapContent achievesGrid;
	public GameObject itemTemplate;
	public UIToggle filter;

	/// <summary>
	/// Counters panel opened as a child of this window in Init, and shown and closed alongside it.
	/// </summary>
	protected ViewControllerReference<CountersPanelView> resourcesView;

	protected List<AchieveItem> items = new List<AchieveItem>();
	protected List<AchieveBaseData> activeItems = new List<AchieveBaseData>();
	/// <summary>
	/// -1 means not yet chosen; RefreshAll sets it once, clamps it to a valid scroll start, and the
	/// size-init handler scrolls to it.
	/// </summary>
	protected int firstIndex = -1;

	public override void Init()
	{
		base.Init();

		// No filter listener while the window is being built; it is added in the size-init
		// handler, so the toggle cannot trigger ApplyFilter before layout.
		filter.onChange.Clear();
		achievesGrid.onInitializeItem = OnInitializeItem;
		RefreshAll();

		resourcesView = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter());

		OnActualSizeInit += AchievementsWindowView_OnActualSizeInit;

		AchievementsController.Instance.onAchievementStarComplete += new System.Action<AchievementTypes, int>(OnAchievementStarComplete);
	}

	private void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		// With maxIndex 0 and a negative minIndex, realIndex runs 0, -1, -2…, so negating it gives
		// the list position (realIndex -3 shows activeItems[3]). minIndex is at least -1 even for
		// a one-item list, so this guard skips rows past the end.
		if (-realIndex >= activeItems.Count)
			return;
        AchieveItem item = go.GetComponent<AchieveItem>();
		item.Init(activeItems[-realIndex]);
		go.name = activeItems[-realIndex].Type.ToString();
	}
    private void OnAchievementStarComplete(AchievementTypes type, int star)
    {
        // Only pooled rows currently showing the changed achievement are re-initialised; other
        // rows are refreshed when the grid rebinds them.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].Model.Type == type)
                items[i].Init();
        }
    }
   
    private void AchievementsWindowView_OnActualSizeInit(ViewController obj)
	{
		OnActualSizeInit -= AchievementsWindowView_OnActualSizeInit;
		
		filter.onChange.Add( new EventDelegate( OnHasRewardFilterClicked ));
		
		achievesList.ResetPosition();
		// Scrolls down by whole rows: firstIndex 4 with itemSize 100 moves the view 400 units.
		achievesList.MoveRelative(new Vector3(0, firstIndex * achievesGrid.itemSize));
		achievesGrid.WrapContent();
		achievesGrid.WrapContent();
	}

	public void OnHasRewardFilterClicked()
	{
		InstancesManager.AudioManager.PlaySoundInGroup( "Sounds", "tap" );
		ApplyFilter();
	}

	private void ApplyFilter()
	{
		// Rebuilds the data with the new filter value, then re-sorts the pool and resets the
		// scroll and clipping to the top.
		RefreshAll();
		achievesGrid.SortBasedOnScrollMovement();
		achievesGrid.WrapContent();
		achievesList.transform.localPosition = Vector3.zero;
		Extensions.UIPanel(achievesList.gameObject).clipOffset = Vector2.zero;
		Extensions.UIPanel(achievesList.gameObject).Invalidate(true);
		achievesList.ResetPosition();
	}

	public void RefreshAll() 
	{
		// Rows that fit in the container, rounded up: height 550 and itemSize 100 give 6, so the
		// pool holds 8.
		int itemsOnScreen = Mathf.CeilToInt((float)achievesListContainer.height / (float)achievesGrid.itemSize);
		int maxItems = itemsOnScreen + 2;
		activeItems.Clear();

		List<AchievementsSettingsBaseModel> settings = AchievementsController.Instance.GetAllSettings();
		for (int i = 0; i < settings.Count; i++)
		{
			AchieveBaseData achieveData = settings[i].GetData(true);
			if (filter.value)
			{
				if (achieveData.IsCurrentStarDone())
					activeItems.Add(achieveData);
			}
			else
			{
				activeItems.Add(achieveData);
				// Set only in unfiltered mode, where i indexes both settings and activeItems.
				// Because it is set only while still -1, it keeps the first value found across
				// later refreshes.
				if (firstIndex == -1 && achieveData.IsCurrentStarDone())
					firstIndex = i;
			}
		}

		// Clamps so the scroll cannot pass the end: with 20 items and 6 on screen the limit is 15.
		// The Max then turns -1 (no star done) or a short list into 0.
		firstIndex = Mathf.Min(firstIndex, activeItems.Count - itemsOnScreen + 1);
		firstIndex = Mathf.Max(0, firstIndex);
		
		// Pool reconciliation: rows past the data count are destroyed and nulled (removed at the
		// end), and missing rows are created from the template.
		for (int i = 0; i < maxItems; i++)
		{
			if (i >= activeItems.Count)
			{
				if (i < items.Count)
				{
					DestroyImmediate(items[i].gameObject);
					items[i] = null;
				}
			}
			else if (i >= items.Count)
			{
				GameObject newItem = (GameObject)Instantiate(itemTemplate);
				newItem.transform.parent = achievesGrid.transform;
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;
				newItem.name = settings[i].Name;
				newItem.SetActive(true);
				AchieveItem newItemModel = newItem.GetComponent<AchieveItem>();
				newItemModel.onReinit += OnItemReinit;
				// A row can ask for the whole list to be rebuilt.
				newItemModel.onReinitAll += RefreshAll;
				
				items.Add(newItemModel);
			}
		}

		items.RemoveAll(i => i == null);

		// Negative index range matching OnInitializeItem's negation: 10 items give -9..0.
		achievesGrid.minIndex = -Mathf.Max(1, activeItems.Count - 1);
		achievesGrid.maxIndex = 0;
	}

	public void OnItemReinit()
	{
		if (filter.value)
		{
			// When the reward filter is on and no pooled row still has a reward, the filter is
			// switched off before the list is rebuilt.
			if (!items.Any(i => i.hasReward))
			{
				filter.value = false;
			}
			ApplyFilter();
		}
	}

	public override void Show()
	{
		base.Show();

		if (resourcesView != null)
			resourcesView.View.Show();
	}
	
	protected override void CloseSingle()
	{
		base.CloseSingle();
		
		if (resourcesView != null)
		{
			resourcesView.View.AnimatedClose = true;
			resourcesView.View.Close();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		activeItems.Clear(); activeItems = null;
		items.Clear(); items = null;

		AchievementsController.Instance.onAchievementStarComplete -= new System.Action<AchievementTypes, int>(OnAchievementStarComplete);
	}
}
