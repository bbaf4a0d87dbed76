/*
 * Shows the player's lives count, life refill timer and crystals count on the map, with optional
 * buttons that open the life purchase window or the bank. CountersPanelStarter carries the two
 * button flags, and its SetupModels copies them into the view, where Init reads them to set the
 * buttons' visibility. Init takes the player model from PlayerController and fills the labels
 * once. It then keeps them current through the player's lives and crystals events and through
 * PlayerController's timer and infinite-lives events, and OnDestroy removes each of those
 * handlers. InitLifeTimer picks which of the two timer labels is visible and which timer events
 * are wired, and runs again when the infinite-lives mode changes.
 */
using System;
using UnityEngine;

public class CountersPanelStarter : IWindowStarter
{
    private readonly bool showAddLifesButton;
    private readonly bool showAddCrystalsButton;

    /// <summary>
    /// The parameterless starter shows both add buttons.
    /// </summary>
    public CountersPanelStarter()
    {
        this.showAddLifesButton = true;
        this.showAddCrystalsButton = true;
    }

    public CountersPanelStarter(bool showAddLifesButton, bool showAddCrystalsButton)
    {
        this.showAddLifesButton = showAddLifesButton;
        this.showAddCrystalsButton = showAddCrystalsButton;
    }

    #region IWindowStarter impl

    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "CountersPanel";
    }

    /// <summary>
    /// Both casts assume the view is a CountersPanelView; for any other view the as-cast gives null
    /// and the field assignment throws a NullReferenceException.
    /// </summary>
    public void SetupModels(ViewController viewController)
    {
        (viewController as CountersPanelView).showAddLifesButton = this.showAddLifesButton;
        (viewController as CountersPanelView).showAddCrystalsButton = this.showAddCrystalsButton;
    }

    #endregion
}

public class CountersPanelView : ViewController
{
    public UILabel LifesCountLabel;
    public UILabel LifeTimerLabel;
    public UILabel CrystalsCount;
    public UILabel InfiniteLivesTimerLabel;

    public GameObject addLifesButton;
    public GameObject addCrystalsButton;

    public UISprite lifeIcon;
    public UISprite crystalIcon;

    private PlayerInfoModel player;
    /// <summary>
    /// Localized text shown in place of the countdown when no life timer is running; it is loaded
    /// in Init.
    /// </summary>
    private string orgTimerStr = string.Empty;

    /// <summary>
    /// Both flags are set by the starter, not the inspector; NonSerialized keeps Unity from storing
    /// them with the prefab, so they are false until SetupModels assigns them.
    /// </summary>
    [NonSerialized]
    public bool showAddLifesButton;
    [NonSerialized]
    public bool showAddCrystalsButton;

    public override void Init()
    {
		base.Init();
		this.ProcessBackButton = false;

		this.addLifesButton.SetActive(showAddLifesButton);
        this.addCrystalsButton.SetActive(showAddCrystalsButton);

        this.player = PlayerController.Instance.PlayerInfo;

        // The labels are filled from current values before any event is attached.
        // UpdateCrystalsCount is called directly rather than OnCrystalsCountUpdate, so the scale
        // pulse does not play on this first fill.
        this.OnLifesCountUpdate();
        this.UpdateCrystalsCount();

        this.player.OnLivesCountChanged += this.OnLifesCountUpdate;
        this.player.OnCrystalsChanged += this.OnCrystalsCountUpdate;
        // orgTimerStr must be loaded before InitLifeTimer, which can call OnLifeTimerFinished
        // straight away and write this text into the label.
        this.orgTimerStr = LocalizationManager.GetLocalizedString("ID_Text_Lives_Full");

        PlayerController.Instance.OnInfiniteLivesModeChanged += this.OnInfiniteLivesModeChanged;
        this.InitLifeTimer();
    }

    /// <summary>
    /// Switches the panel between its two timer modes. In infinite-lives mode only the infinite
    /// timer label is visible and the regular timer's handlers are detached. Otherwise the regular
    /// label is visible and the infinite tick handler is detached. Each branch removes the other
    /// mode's handlers, so a mode switch does not leave the hidden label being updated.
    /// </summary>
    private void InitLifeTimer()
    {
        if (PlayerController.Instance.PlayerInfo.IsInfiniteLives)
        {
            PlayerController.Instance.OnLifeTimerTick -= this.OnLifeTimerTick;
            PlayerController.Instance.OnLifeTimerFinished -= this.OnLifeTimerFinished;
            PlayerController.Instance.OnInfiniteLivesTimerTick += this.OnInfiniteLifeTimerTick;
            this.InfiniteLivesTimerLabel.gameObject.SetActive(true);
            this.LifeTimerLabel.gameObject.SetActive(false);
            // The current remaining time is drawn at once, so the label is not empty until the
            // next tick.
            this.OnInfiniteLifeTimerTick(PlayerController.Instance.GetInfiniteLivesTimer());
        }
        else
        {
            PlayerController.Instance.OnInfiniteLivesTimerTick -= this.OnInfiniteLifeTimerTick;
            this.InfiniteLivesTimerLabel.gameObject.SetActive(false);
            this.LifeTimerLabel.gameObject.SetActive(true);
            // These are subscribed also while no timer exists, so a timer started later (a life
            // spent) is counted down. The -= calls in the infinite branch and in OnDestroy remove
            // them again.
            PlayerController.Instance.OnLifeTimerTick += this.OnLifeTimerTick;
            PlayerController.Instance.OnLifeTimerFinished += this.OnLifeTimerFinished;
            // With no timer returned, the label shows the localized full-lives text; otherwise it
            // shows the timer's current remaining time.
            if (PlayerController.Instance.GetLifeTimer () == null)
            {
                this.OnLifeTimerFinished();
            }
            else
            {
                this.OnLifeTimerTick(PlayerController.Instance.GetLifeTimer());
            }
        }
    }

    /// <summary>
    /// The lives label is refreshed on every mode event, but the timer labels and subscriptions are
    /// rebuilt only when the passed flag is true.
    /// </summary>
    private void OnInfiniteLivesModeChanged(bool changed)
    {
        OnLifesCountUpdate();
        if (changed)
        {
            this.InitLifeTimer();
        }
    }

    void OnLifeTimerTick(Timer timer)
    {
        // The regular and infinite tick handlers differ only in the first flag passed to
        // GetRemainingTimeString.
        this.LifeTimerLabel.text = timer.GetRemainingTimeString(false, true);
    }

    void OnInfiniteLifeTimerTick(Timer timer)
    {
        this.InfiniteLivesTimerLabel.text = timer.GetRemainingTimeString(true, true);
    }

    void OnLifeTimerFinished()
    {
        this.LifeTimerLabel.text = this.orgTimerStr;
    }

    void OnLifesCountUpdate()
    {
        if (PlayerController.Instance.PlayerInfo.IsInfiniteLives)
        {
            // In infinite-lives mode the count is replaced by a fixed glyph, and the add button is
            // hidden whatever showAddLifesButton holds.
            this.LifesCountLabel.text = "Ҋ";
            this.addLifesButton.gameObject.SetActive(false);
        }
        else
        {
            this.LifesCountLabel.text = this.player.LivesCount.ToString();
            // At the lives cap the add button is hidden and the timer text is centered. Below the
            // cap the button is shown again when the starter asked for it.
            if(this.player.LivesCount >= this.player.Settings.MaxLivesCount)
            {
                this.addLifesButton.gameObject.SetActive(false);
                this.LifeTimerLabel.alignment = NGUIText.Alignment.Center;
            }
            else
            {
                this.addLifesButton.gameObject.SetActive(this.showAddLifesButton);
                this.LifeTimerLabel.alignment = NGUIText.Alignment.Right;
            }


        }
    }

    void UpdateCrystalsCount()
    {
        this.CrystalsCount.text = this.player.Crystals.ToString();
    }

    /// <summary>
    /// This runs only from the crystals event, so the pulse plays on later changes but not on the
    /// first fill in Init.
    /// </summary>
    void OnCrystalsCountUpdate()
    {
        this.UpdateCrystalsCount();
        this.CrystalsCountUpdateAnimateUp();
    }

    void CrystalsCountUpdateAnimateUp()
    {
        // Any running pulse is cancelled and the scale reset first; otherwise a change arriving
        // mid-pulse would start the new tween from an already enlarged label.
        LeanTween.cancel(this.CrystalsCount.gameObject);

        this.CrystalsCount.transform.localScale = UnityEngine.Vector3.one;
        // The label scales out to 1.3 and back in 0.25 s legs, ping-ponged with a repeat count of
        // 2.
        LeanTween.scale(this.CrystalsCount.gameObject, UnityEngine.Vector3.one * 1.3f, 0.25f).setLoopPingPong().setRepeat(2);
    }

    public void OnAddLifes()
    {
        // Nothing happens while a window of the buy-life type is already open, so repeated taps do
        // not stack purchase windows.
        if(InstancesManager.WindowsManager.HaveWindows(WindowsManager.GetFullWindowTypeName(new BuyLifeStarter())))
        {
            return;
        }

        ViewController buyLifeView = InstancesManager.WindowsManager.CreateWindow(this, new BuyLifeStarter()).View;
        buyLifeView.Show();
    }

    public void OnAddCrystals()
    {
        GameController.ShowBank(null);
    }

    public void OnPauseClicked()
    {
        ViewController mapOptionsView = InstancesManager.WindowsManager.CreateWindow(new MapOptionsWindowStarter()).View;
		mapOptionsView.Show();
    }

	protected override void HideAnimation ()
	{
		// Hiding fades the panel alpha from 1 to 0 and calls OnHidden when the fade ends.
		this.AnimateAlpha (1, 0, OnHidden);
	}

    public void OnMapCheatsClicked()
    {
    }

    /// <summary>
    /// Every handler added in Init and InitLifeTimer is detached here; otherwise the player model
    /// and PlayerController would keep references to this destroyed view and keep calling into it.
    /// Removing a handler that is not attached has no effect.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        this.player.OnLivesCountChanged -= this.OnLifesCountUpdate;
        this.player.OnCrystalsChanged -= this.OnCrystalsCountUpdate;

        PlayerController.Instance.OnLifeTimerTick -= this.OnLifeTimerTick;
        PlayerController.Instance.OnLifeTimerFinished -= this.OnLifeTimerFinished;
        PlayerController.Instance.OnInfiniteLivesModeChanged -= this.OnInfiniteLivesModeChanged;
        PlayerController.Instance.OnInfiniteLivesTimerTick -= this.OnInfiniteLifeTimerTick;
    }
}
