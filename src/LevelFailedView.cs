/*
 * Shows the level failed window. Init updates the Invicible and IronNerves achievements and may
 * create a top list window; Show fills the title, plays the losing music and shows that top list
 * alongside. The character and target counters are set up when the window gets its size and start
 * animating once it is shown. Replay reopens the level entry window after this one closes if the
 * player has lives, and otherwise offers to buy one; every close path exits the game.
 */
using UnityEngine;
using Spine;

public class LevelFailedView : ViewController {
    public UILabel title;
    public UISpineWidget character;
    public TargetsListController targetCounters;
    public UITable targetsTable;
    private ViewControllerReference<ViewController> topList;

    public override void Init() {
        base.Init();

        AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(AchievementTypes.Invicible, e => e.InitValue());

        AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.IronNerves,
                                                                            e => e.AddValue(1).TryShowNextAchieve());

        MPGame.inst.achieveIronNerves = true;

        if (InstancesManager.SocialManager.Logged) {
            // A logged-in social user gets the real top list; otherwise only tablets get a
            // placeholder list, and on other devices topList stays null.
            topList = InstancesManager.WindowsManager.CreateWindow(new TopListStarter(PlayerController.Instance.PlayerInfo.CurrentLevelNumber, false, false), null);
        } else if (Platformer.IsTablet) {
            topList = InstancesManager.WindowsManager.CreateWindow(new FakeTopListStarter(PlayerController.Instance.PlayerInfo.CurrentLevelNumber), null);
        }
    }

    public override void OnBackgroundClick() {
        OnCloseButtonsPressed();
    }

    public override void OnBackButton() {
        OnCloseButtonsPressed();
    }

    void OnBackButton(GameObject obj) {
        OnCloseButtonsPressed();
    }

    public override void Show() {
        base.Show();

        // The localized caption is a format string that is filled with the current level number.
        title.text = string.Format(InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Window_Caption_Level", true), PlayerController.Instance.PlayerInfo.CurrentLevelNumber);

        InstancesManager.AudioManager.PlayMusicInterruptive(InstancesManager.AudioManager.GetSound("Sounds", "level_lose"), false, 0f, 0.5f, true);

        // Handlers are removed before they are added, so showing the window again calls them once.
        this.OnWindowWasShown -= LevelFailedView_OnWindowWasShown;
        this.OnWindowWasShown += LevelFailedView_OnWindowWasShown;
        this.OnActualSizeInit -= LevelFailedView_OnActualSizeInit;
        this.OnActualSizeInit += LevelFailedView_OnActualSizeInit;

        if (topList != null) {
            topList.View.Show();
        }
    }

    protected override void CloseSingle() {
        base.CloseSingle();
        // The top list closes together with this window.
        if (topList != null) {
            topList.View.Close();
        }
    }

    void LevelFailedView_OnActualSizeInit(ViewController obj) {
        // The character stays frozen while the layout is built and is unfrozen in
        // LevelFailedView_OnWindowWasShown.
        character.freeze = true;
        this.InitTargetCounters();
        this.ResetAndUpdateAnchors();
    }

    void InitTargetCounters() {
        targetCounters.Init(MPGame.inst.targets);
    }

    void LevelFailedView_OnWindowWasShown(ViewController obj) {
        character.freeze = false;
        targetCounters.MakePixelPerfect();
        // Queues the looping cycle animation on track 0 after whatever is already playing.
        character.AnimationState.AddAnimation(0, "level_failed_cycle", true, 0);
    }

    public void OnReplayButtonPressed() {
        if (PlayerController.Instance.PlayerInfo.LivesCount > 0) {
            // The level entry window opens only after this window has finished closing.
            OnWindowClosed += LevelFailedView_OnWindowClosed;
            Close();
        } else {
            InstancesManager.WindowsManager.CreateWindow(this, new BuyLifeStarter()).View.Show();
        }
    }

    void LevelFailedView_OnWindowClosed(ViewController obj) {
        // Removes itself first so that a later close of this window does not open another entry
        // window.
        OnWindowClosed -= LevelFailedView_OnWindowClosed;
        InstancesManager.WindowsManager.CreateWindow<LevelEntryView>((new LevelEntryStarter(PlayerController.Instance.PlayerInfo.CurrentLevelNumber, true))).View.Show();
    }

    /// <summary>
    /// The back button, a background click and the close button all end here.
    /// </summary>
    public void OnCloseButtonsPressed() {
        MPGame.inst.ExitGame();
    }
}
