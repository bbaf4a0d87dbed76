/*
 * Treasure chest reward window for a level. TreasureChestStarter hands over the level info, level
 * number and player model. Init then looks the level info up again by number, rolls a crystal
 * reward within the player's configured range and hides the reward UI until a chest is opened.
 * Once the window is shown, the closed chests bob in a staggered loop. Clicking one fades out the
 * others, flies it to the open-chest spot, cross-fades it to the open sprite and reveals the
 * reward, marking the level's chest cleared, adding a crystals drop and saving the player. The Get
 * button raises OnChestWasCleared, closes the window and then shows the drop.
 */
using System;
using UnityEngine;

public class TreasureChestStarter : IWindowStarter
{
    protected LevelInfo model;
    protected int levelNumber;

    public TreasureChestStarter(LevelInfo info, int levNumber)
    {
        this.model = info;
        this.levelNumber = levNumber;
    }

    #region IWindowStarter impl

    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "TreasureChestWindow";
    }

    public void SetupModels(ViewController viewController)
    {
        (viewController as TreasureChestView).model = this.model;
        (viewController as TreasureChestView).levelNumber = this.levelNumber;
        (viewController as TreasureChestView).playerInfo = PlayerController.Instance.PlayerInfo;
    }

    #endregion
}

public class TreasureChestView : ViewController
{
    public UILabel message;
    public UILabel rewardMessage;
    public event Action OnChestWasCleared;

    public UISprite[] closedChests;
    public UISprite openChest;
    public UISprite radiance;
    public UISprite rewardIcon;
    public UISprite getButton;

    [NonSerialized]
    public int levelNumber;
    [NonSerialized]
    public LevelInfo model;
    [NonSerialized]
    public PlayerInfoModel playerInfo;

    protected int reward;
    UISprite curChest;
    DropGUIItem drop;

    public override void Init()
    {
        base.Init();
        this.ProcessBackButton = false;

        // This replaces the LevelInfo set by the starter with a fresh lookup by levelNumber, so
        // levelNumber must be set before Init runs.
        this.model = PlayerController.Instance.GetLevelInfo(this.levelNumber);

        // The reward is drawn from the player settings' TreasureChestRandomRewardFrom to
        // TreasureChestRandomRewardTo range and formatted into the reward message at once.
        this.reward = Randomizer.GetRandValue(this.playerInfo.Settings.TreasureChestRandomRewardFrom, this.playerInfo.Settings.TreasureChestRandomRewardTo);

        this.rewardMessage.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Treasure_Reward"), this.reward);

        this.rewardMessage.gameObject.SetActive(false);
        this.getButton.gameObject.SetActive(false);
        this.rewardIcon.alpha = 0f;
        this.openChest.alpha = 0f;

        // The chest animation waits until the window has finished showing.
        this.OnWindowWasShown += TreasureChestView_OnWindowWasShown;
    }

    private void TreasureChestView_OnWindowWasShown(ViewController obj)
    {
        this.StartChestAnimation();
    }

    /// <summary>
    /// Each chest bobs up 25 units and scales to 1.15 in ping-pong, with chest i delayed by 0.5 × i
    /// seconds; three chests start at 0, 0.5 and 1 s. The last chest's scale tween restarts the
    /// whole cycle on completion, so the bobbing loops until its tweens are cancelled.
    /// </summary>
    void StartChestAnimation()
    {
        for(int i = 0; i < this.closedChests.Length; i++)
        {
            LeanTween.moveLocalY(this.closedChests[i].gameObject, this.closedChests[i].transform.localPosition.y + 25f, 0.25f).setLoopPingPong().setRepeat(2).setEase(LeanTweenType.easeOutSine).setDelay(0.5f * i);

            LTDescr desc = LeanTween.scale(this.closedChests[i].gameObject, Vector3.one * 1.15f, 0.25f).setLoopPingPong().setRepeat(2).setEase(LeanTweenType.easeOutSine).setDelay(0.5f * i);
            if(i == (this.closedChests.Length - 1))
            {
                desc.setOnComplete(this.StartChestAnimation);
            }
        }
    }

    void HideChests(UISprite except)
    {
        for(int i = 0; i < this.closedChests.Length; i++)
        {
			// The colliders of all chests, the chosen one included, are disabled, so no second
			// chest can be clicked.
			this.closedChests[i].GetComponent<Collider> ().enabled = false;

            if(this.closedChests[i] != except)
            {
                LeanTween.cancel(this.closedChests[i].gameObject);
                Tweeners.TweenUIWidgetAlpha(this.closedChests[i], 0f, 0.25f);
            }
        }
    }

    void OpenChest(UISprite chest)
    {
        this.curChest = chest;

        LeanTween.cancel(this.curChest.gameObject);
        // The move targets the world position of openChest while the size tween morphs the sprite
        // to openChest's width and height. Both last 0.5 s, and the size tween's completion starts
        // the next step.
        LeanTween.move(this.curChest.gameObject, this.openChest.transform.position, 0.5f).setEase(LeanTweenType.easeInOutSine);
        Tweeners.TweenUISpriteSize(this.curChest, new Vector2(this.openChest.width, this.openChest.height), 0.5f).setOnComplete(this.OnChestArrived);
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "chest");
    }

    void OnChestArrived()
    {
        // After a 0.5 s pause, openChest fades in while the moved chest fades out over the same
        // 0.5 s, a cross-fade whose end triggers OnChestOpened.
        Tweeners.TweenUIWidgetAlpha(this.openChest, 1f, 0.5f).setDelay(0.5f);
        Tweeners.TweenUIWidgetAlpha(this.curChest, 0f, 0.5f).setDelay(0.5f).setOnComplete(this.OnChestOpened);
    }

    void OnChestOpened()
    {
        Tweeners.TweenUIWidgetAlpha(this.radiance, 1f, 0.5f);
        // The radiance first fades to full in 0.5 s, then pulses between full and 0.8.
        Tweeners.TweenUIWidgetAlpha(this.radiance, 0.8f, 0.25f).setDelay(0.5f).setLoopPingPong().setRepeat(4);

        Tweeners.TweenUIWidgetAlpha(this.rewardIcon, 1f, 0.1f);
        LeanTween.moveLocalY(this.rewardIcon.gameObject, this.rewardIcon.transform.localPosition.y + 100f, 1f).setEase(LeanTweenType.easeOutElastic).setOvershoot(4f);

        this.getButton.gameObject.SetActive(true);
        Tweeners.TweenUIWidgetAlpha(this.getButton, 0f, 1f, 0.5f);

        this.rewardMessage.gameObject.SetActive(true);
        Tweeners.TweenUIWidgetAlpha(this.rewardMessage, 0f, 1f, 0.5f);

        // The cleared state, the drop and the save happen here rather than on Get, so the reward
        // is recorded even if the window is closed some other way.
        this.model.curChestState = LevelInfo.ChestState.Cleared;
        this.drop = DropController.Instance.AddAndShowDrop(BonusType.Crystals, this.reward, true, ResourceAnalytics.ItemType.TreasureChest, "Level" + this.levelNumber.ToString());

        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void OnChestClicked(UISprite sender)
    {
        HideChests(sender);

        for(int i = 0; i < this.closedChests.Length; i++)
        {
            // The loop checks that sender is one of closedChests before opening it; HideChests has
            // already run in either case.
            if(this.closedChests[i] == sender)
            {
                OpenChest(sender);
                CancelInvoke("StartChestAnimation");

                break;
            }
        }
    }

    public void OnGetClicked()
    {
        if(this.OnChestWasCleared != null)
        {
            this.OnChestWasCleared();
        }

        // The drop is shown only after the window has closed, through the OnWindowClosed handler.
        this.OnWindowClosed += this.TreasureChestView_OnWindowClosed;
        Close();
    }

    void TreasureChestView_OnWindowClosed(ViewController obj)
    {
        // drop stays null if no chest was opened, and then nothing is shown.
        if(drop != null)
            drop.Show();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing the event drops every outside subscriber, so this destroyed view keeps no
        // references to them.
        this.OnChestWasCleared = null;
    }
}
