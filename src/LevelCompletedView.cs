/*
 * Runs the level-complete window, which shows a score count-up, star animations, random rewards, a
 * friends' top list and an optional photo share. Init reads the score, opens a top list, or on
 * tablets when not logged in a fake one that can log in, and builds the reward rows. Show hides
 * unearned stars and shrinks earned ones to zero. Once the window is fully shown, the stars tween
 * in, the score ticks up, achievements are checked and battery resources are acquired. Both exits
 * release those resources. Retry waits for this window's close event before replaying.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelCompletedView : ViewController
{
    public UIWidget                 border;
    public UILabel                  scoreLabel;
    public GameObject               mainCharacterReplicaPoint;

    public GameObject               rewardsRoot;
    public UITable                  rewardsTable;
    public GameObject               rewardItemTemplate;

    public UISprite                 shareButton;

    public List<UISprite>           stars           = new List<UISprite>();
    public List<UISprite>           starShines      = new List<UISprite>();
    public List<ParticleSystem>     starParticlesExplosion = new List<ParticleSystem>();
    
    public UISpineWidget            character;        
          
    [System.NonSerialized]
    public GameLevelModel           Model;

    /// <summary>
    /// score is the target value, scoreShown is what the label currently shows, and scoreStep is
    /// how much each tick adds.
    /// </summary>
    private int                     score;
    private int                     scoreShown;
    private int                     scoreStep = 1;

    /// <summary>
    /// Holds either the real top list or the fake login list; it stays null on level 1.
    /// </summary>
    private ViewControllerReference<ViewController>    topList;

    protected Vector3           borderOriginalPosition;
    /// <summary>
    /// Set once the photo window is open; MakePhoto returns early while it is non-null.
    /// </summary>
    private MakePhotoView       photo;

    public override void Init()
    {
        base.Init();

        scoreLabel.text = "0";
        score = MPGame.inst.score;

        // Level 1 gets no top list at all.
        if (PlayerController.Instance.PlayerInfo.CurrentLevelNumber > 1)
        {
            if (InstancesManager.SocialManager.Logged)
                CreateTopList(false);
            else if (Platformer.IsTablet)
            {
                // When login happens in the fake list, OnLogged replaces it with the real list.
                topList = InstancesManager.WindowsManager.CreateWindow(new FakeTopListStarter(PlayerController.Instance.PlayerInfo.CurrentLevelNumber));
                (topList.View as FakeTopListView).OnLogged += OnLogged;
            }
        }

        // Sharing needs screenshots enabled and also skips level 1.
        if (ScreenshotMaker.IsEnabled && PlayerController.Instance.PlayerInfo.CurrentLevelNumber > 1)
        {
            shareButton.gameObject.SetActive(true);
        }
        else
        {
            shareButton.gameObject.SetActive(false);
        }

        OnActualSizeInit += LevelCompletedView_OnActualSizeInit;

        InitRewards();

        // Captured after InitRewards, so it reflects any shrink done when there are no rewards.
        borderOriginalPosition = border.transform.localPosition;
    }
         
    public override void OnBackButton()
    {
        OnNextButtonPressed();
    }

    private void InitRewards()
    {
        var rewards = PlayerController.Instance.AddLevelRandomRewards(Model, 3);
        
        // With no rewards, the row is hidden and the border shrinks by 100. The margin fraction is
        // computed from the height before the shrink: an 800-high border adds 0.125, then becomes
        // 700.
        if (rewards == null || rewards.Count == 0)
        {
            rewardsRoot.SetActive(false);
            HeightMargin += 100f / border.height;
            border.height -= 100;
        }
        else
        {
            foreach(var reward in rewards)
            {
                var prefab = Instantiate(rewardItemTemplate);
                prefab.transform.Reset(rewardsTable.transform);
                prefab.SetActive(true);

                prefab.GetComponent<RewardItem>().Init(reward.Key, reward.Value);
            }
        }
    }

    public override void OnBackgroundClick()
    {
        OnNextButtonPressed();
    }

    private void OnLogged()
    {
        // After logging in from the fake list, the real list is shown, and once it appears the
        // invite window opens on top of it.
        CreateTopList(true);
        if (topList!= null)
            topList.View.OnWindowWasShown += OnTopListAfterLoginWasShown;
    }

    private void OnTopListAfterLoginWasShown(ViewController obj)
    {
        obj.OnWindowWasShown -= OnTopListAfterLoginWasShown;
        InstancesManager.WindowsManager.CreateWindow(new InviteFriendsStarter()).View.Show();
        MapController.InviteWasShown = true;
    }

    protected void CreateTopList(bool show)
    {
        // bestScore becomes the stored best for the level if one exists; the last argument is
        // true when this run scored lower than that best.
        var bestScore = this.score;
        var levelInfo = PlayerController.Instance.GetLevelInfoRaw();
        if (levelInfo != null)
            bestScore = levelInfo.score;
        
        topList = InstancesManager.WindowsManager.CreateWindow(new TopListStarter(PlayerController.Instance.PlayerInfo.CurrentLevelNumber, true, this.score < bestScore));
        if (show) topList.View.Show();
    }

    private void LevelCompletedView_OnActualSizeInit(ViewController obj)
    {
        // The table is repositioned only once the window has its actual size, after Init has
        // filled it.
        rewardsTable.Reposition();
    }

    public override void Show()
    {
        base.Show();
        OnWindowWasShown += LevelCompletedView_OnWindowWasShown;

        // Earned stars start at scale zero so the shown-handler can grow them. starShines must be
        // at least as long as stars, because both are indexed with the same i.
        for (int i = 0; i < MPGame.inst.starsCount && i < stars.Count; i++)
        {
            stars[i].transform.localScale = Vector3.zero;
            starShines[i].transform.localScale = Vector3.zero;
        }
        // Stars beyond the earned count are hidden for good, together with their shines.
        for (int i = MPGame.inst.starsCount; i < stars.Count; i++)
        {
            stars[i].gameObject.SetActive(false);
            starShines[i].gameObject.SetActive(false);
        }

        // A top list created in Init is shown together with this window.
        if (topList != null)
            topList.View.Show();

        InstancesManager.AudioManager.PlayMusicInterruptive(InstancesManager.AudioManager.GetSound("Sounds", "level_complete"), false);
    }

    void ShowNewAchieves()
    {
        if (MPGame.inst.achiveChampion)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.Champion, (e) => {
                e.TryShowNextAchieve();
            });
        }
        if (MPGame.inst.achievePrecise)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.Precise, (e) => {
                e.TryShowNextAchieve();
            });
        }
        if (MPGame.inst.achieveManOfPrinciple)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.ManOfPrinciple, (e) => {
                e.TryShowNextAchieve();
            });
        }
        // StarCollector is only checked on a three-star finish, while Dexterous, SharpEye and
        // Invicible are checked on every completion.
        if (MPGame.inst.starsCount == 3)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.StarCollector, (e) => {
                e.TryShowNextAchieve();
            });
        }
        AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.Dexterous, (e) => {
            e.TryShowNextAchieve();
        });
        AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.SharpEye, (e) => {
            e.TryShowNextAchieve();
        });
        AchievementsController.Instance.DoForAllAchieves<AchieveBaseData>(AchievementTypes.Invicible, (e) => {
            e.TryShowNextAchieve();
        });

        // The player is saved after all achievement checks have run.
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    private void LevelCompletedView_OnWindowWasShown(ViewController obj)
    {
        OnWindowWasShown -= LevelCompletedView_OnWindowWasShown;

        for(int i = 0; i < MPGame.inst.starsCount && i < stars.Count; i++)
        {
            var star = stars[i];
            // Each star starts at 5.5 times its size and settles to 1 with an elastic ease. The
            // stars are staggered by 0.5 s, so star 2 starts at 1.0 s.
            star.transform.localScale = Vector3.one * 5.5f;
            Tweeners.TweenUIWidgetAlpha(star, 0f, 1f, 0.1f).setDelay(i * 0.5f);
            LeanTween.scale(star.gameObject, Vector3.one, 1.4f).setEase(LeanTweenType.easeOutElastic).setDelay(i * 0.5f).setOvershoot(1.2f);
            var starShine = starShines[i];            
            starShine.alpha = 1f;
            starShine.transform.localScale = Vector3.zero;
            // The shine starts 0.15 s after its star, pulses in and out, and destroys itself when
            // the repeats finish. The particle burst below uses the same delay.
            LeanTween.scale(starShine.gameObject, Vector3.one, 0.7f).setEase(LeanTweenType.easeInOutQuad).setDelay(0.15f + i * 0.5f).setLoopPingPong().setRepeat(2).setOnComplete(()=> { Destroy(starShine.gameObject); });
            LeanTween.rotateAroundLocal(starShine.gameObject, Vector3.forward, -360, 2f).setLoopClamp();
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "star_fill");
            // starParticlesExplosion is indexed like stars, so it needs an entry for each earned
            // star.
            StartCoroutine(ShowStarEffect(starParticlesExplosion[i], 0.15f + i * 0.5f));
        }
        
        // The step aims to finish in about 91 ticks: a score of 4550 gives a step of 50, which
        // takes 91 ticks of about 0.016 s, roughly 1.5 s. Scores under 91 count by 1. Integer
        // division means a score of 100 also counts by 1, taking 100 ticks.
        scoreStep = score >= 91 ? score / 91 : 1;
        ScoreCountTick();

        ShowNewAchieves();

        InstancesManager.BatteryManager.AcquireResources();
	}

    private IEnumerator ShowStarEffect(ParticleSystem effect, float delay)
    {
        yield return new WaitForSeconds(delay);
        effect.Play();
        yield return new WaitForSeconds(5);
        // The particle object is destroyed 5 s after it starts playing.
        Destroy(effect.gameObject);
    }

    private void ScoreCountTick()
    {
        scoreShown += scoreStep;
        // The value is clamped so the last step never overshoots. With a score of 0, the first
        // tick shows 1, is clamped to 0, and no further tick is scheduled.
        if (scoreShown > score)
            scoreShown = score;
        // The next tick is rescheduled only while the shown value is below the score, but the
        // label is updated on every tick, including the last.
        if (scoreShown < score)
            Invoke("ScoreCountTick", 0.016f);
        scoreLabel.text = InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Score", true) + " " + scoreShown;
    }
	
	public void OnRetryButtonPressed()
    {
        // Retrying needs a life. Without one, a buy-life window opens as a child of this one.
        if (PlayerController.Instance.PlayerInfo.LivesCount > 0)
        {
            // The replay runs from the close event, so it starts only after this window has
            // actually closed.
            OnWindowClosed += LevelCompletedView_OnWindowClosed;
            if (topList != null)
                topList.View.Close();
            Close();
        }
        else
        {
            InstancesManager.WindowsManager.CreateWindow(this, new BuyLifeStarter()).View.Show();
        }
    }

    private void LevelCompletedView_OnWindowClosed(ViewController obj)
    {
        OnWindowClosed -= LevelCompletedView_OnWindowClosed;
        InstancesManager.BatteryManager.ReleaseResources();
        MPGame.inst.ReplayLevel();
    }
    
    public void OnNextButtonPressed()
    {        
        InstancesManager.BatteryManager.ReleaseResources();
        GoToMap();
    }

    void GoToMap()
    {
        MPGame.inst.ExitGame();
    }

    public void OnMakePhoto()
    {
        if (ScreenshotMaker.IsEnabled)
        {
            TopListItem friendBehindYou = null;
            if (topList != null && topList.View is TopListView)
            {
                // The friend just below this score, if any, is passed into the screenshot.
                friendBehindYou = (topList.View as TopListView).GetFriendBehindYou(score);
            }
            MPGame.inst.MakeAdditionalInfoScreenshot(friendBehindYou);

            character.AddSkin("camera");
            character.AnimationState.SetAnimation(0, "camera", false);
            character.AnimationState.AddAnimation(0, "completed", true, 0);

            // The delay lets the camera animation play before the photo window opens.
            Invoke("MakePhoto", 1.2f);
        }        
    }

    void MakePhoto()
    {
        // Guards against a second photo window if MakePhoto is invoked again while one is open.
        if (photo != null) return;
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "make_photo");
        photo = InstancesManager.WindowsManager.CreateWindow<MakePhotoView>(new MakePhotoStarter(MPGame.inst.additionalInfoScreenshotMaker)).View;
        photo.OnWindowClosed += Photo_OnWindowClosed;
        photo.Show();
        InstancesManager.UnloadResources();
    }

    private void Photo_OnWindowClosed(ViewController wnd)
    {
        photo.OnWindowClosed -= Photo_OnWindowClosed;
        // Closing the photo credits the current level to every ShareMaker achievement and tries to
        // show the next one.
        AchievementsController.Instance.DoForAllAchieves<AchieveLevelsCounterData>(AchievementTypes.ShareMaker, (e) => {
            e.AddLevel(PlayerController.Instance.PlayerInfo.CurrentLevelNumber).TryShowNextAchieve();
        }); 
    }
}
