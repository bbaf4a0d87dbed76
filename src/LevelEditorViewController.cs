/*
 * Editor panel that binds a level's settings to UI controls. OnLevelLoad copies a LevelModel into
 * the target inputs, probability inputs, predefined order, shell count, star coefficients and
 * toggles, then subscribes to board changes so the counters follow the board. OnLevelSave writes
 * the same controls back into the model. Load, Save and Play delegate to LevelEditor.inst. A level
 * started by Clean has no file yet, so Play saves it through SaveAs first and plays only if saving
 * succeeds. Init logs each shot count and their average from earlier auto-play runs.
 */
using LitJson;
using System;
using UnityEngine;

public class LevelEditorViewController : ViewController
{
    public TargetInput[]            targets;
    public ProbabilityInput[]       probInputs;
    public PrefindedOrderContainer  prefindedOrderContainer;
    public UIInput                  ShellsCountInput;

    public UILabel                  totalCountLabel;
    public UIToggle                 activeTogle;
    public UILabel                  levelNameLabel;
    public StarsInput star1Setting;
    public StarsInput star2Setting;
    public StarsInput star3Setting;

    public UIToggle                 useBubbleShots;
    public UIToggle                 swapDisabled;
    public UIToggle                 CollisionRotatedMainBoard;

    public UIToggle                 topBoardVisible;
    public UIToggle                 symmetryMode;

    public UIInput					numPlayInput;

    private PlayerInfoModel         player;

    private bool                    newLevelCreated;

    public override void Init()
    {
        base.Init();
        player = PlayerController.Instance.PlayerInfo;
		if (LevelEditor.trys != null) 
		{
			for(int i = 0; i < LevelEditor.trys.Count; ++i)
			{
                Debug.Log(string.Format("<color=red>{0} try: {1} shoots</color>", i + 1, LevelEditor.trys[i]));
			}
			float avg = 0;
			for(int i = 0; i < LevelEditor.trys.Count; ++i)
			{
				avg += LevelEditor.trys[i];
			}
			avg /= LevelEditor.trys.Count;
            Debug.Log(string.Format("<color=red>Average shoots: {0}</color>", avg));
		}
    }

    public void Load()
    {
        LevelEditor.inst.Load();
    }

    public void Save()
    {
        LevelEditor.inst.Save();
    }
    
    public void LoadAs()
    {
        LevelEditor.inst.LoadAs();
    }

    public void SaveAs()
    {
        LevelEditor.inst.SaveAs((res)=> {
            if (res) newLevelCreated = false;
        });
    }

    public void Play(bool autoPlay = false)
    {
        // Set before playing, so the run knows whether it is automatic. AutoPlay passes true and
        // the default is false.
        LevelEditor.IsAutoPlayMode = autoPlay;
        if (newLevelCreated)
        {
            LevelEditor.inst.SaveAs((res) => 
            {
                if (res)
                {
                    newLevelCreated = false;
                    LevelEditor.inst.Play();
                }
            });
        }
        else
            LevelEditor.inst.Play();
    }

	public void AutoPlay()
	{
		Bot.shotsFired = 0;
        // Parse throws if the field is not an integer, which happens before trys is cleared or
        // play starts.
        LevelEditor.NumAutoPlay = Int32.Parse(numPlayInput.value);
		LevelEditor.trys.Clear();
		Play(true);
	}

    public void Clean()
    {
        // A level number of -1 with an empty file name makes UpdateLevelName show "New level". The
        // fresh model starts with one fixed ball.
        player.CurrentLevelNumber = -1;
        player.LevelFileName = string.Empty;
        LevelModel model = new LevelModel();
        model.balls.Add(new LevelModel.FixedBallModel());
        MPGame.inst.LoadLevel(null, model);
        newLevelCreated = true;
    }

    void InitTarget(LevelModel.TargetModel model)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            // Flower targets match an input by flowerID, and a score target matches the first
            // score-type input. The first input that matches ends the search.
            if ((model.TargetType == LevelModel.TargetModelType.Flowers && model.TargetID == targets[i].flowerID)
                ||(model.TargetType == LevelModel.TargetModelType.Score && model.TargetType == targets[i].targetType))
            {
                targets[i].Needed = model.NeededCount;
                break;
            }
            else if (model.TargetType == LevelModel.TargetModelType.ClearBoard && targets[i] is ClearBoardTargetInput)
            {
                (targets[i] as ClearBoardTargetInput).Needed = -1;
                break;
            }
        }
    }

    void SaveTarget(LevelModel level, TargetInput input)
    {
        bool hasFound = false;
        for (int i = 0; i < level.targets.Count; i++)
        {
            // Existing targets are matched by TargetID alone. A match takes the input's count, or
            // is removed from the level when that count is 0.
            if (level.targets[i].TargetID == input.flowerID)
            {
                level.targets[i].NeededCount = input.Needed;

                if (input.Needed == 0)
                    level.targets.RemoveAt(i);

                hasFound = true;

                break;
            }
        }

        if (!hasFound)
        {
            // An input with a count of 0 and no existing target adds nothing. A checked
            // clear-board input reads -1, so it is added.
            if (input.Needed == 0) return;

            LevelModel.TargetModel model = null;
            switch (input.targetType)
            {
                case LevelModel.TargetModelType.Flowers:
                    model = new LevelModel.FlowerTargetModel();
                    break;
                case LevelModel.TargetModelType.Score:
                    model = new LevelModel.ScoreTargetModel();
                    break;
                case LevelModel.TargetModelType.ClearBoard:
                    model = new LevelModel.ClearBoardTargetModel();
                    break;
            }
            model.TargetID = input.flowerID;
            model.NeededCount = input.Needed;
            level.targets.Add(model);
        }
    }

    public void OnLevelLoad(LevelModel level)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            // Every input is re-initialised before the level's targets are applied.
            targets[i].Init();
        }

        foreach (var item in level.targets)
        {
            InitTarget(item);
        }

        prefindedOrderContainer.InitPredefinedOrder(level.predefinedFlowersOrder);

        // Probability entry i goes to the input whose ID is i. Inputs with no matching entry keep
        // their previous value.
        for (int i = 0; i < level.flowersShotProbability.Count; i++)
        {
            for (int j = 0; j < probInputs.Length; j++)
            {
                if (probInputs[j].ID == i)
                {
                    probInputs[j].Prob = level.flowersShotProbability[i];
                    break;
                }
            }
        }
        ShellsCountInput.value = level.shellsCount.ToString();

        star1Setting.Prob = level.star1Coefficient;
        star1Setting.DefaultValue = GameController.Instance.ScoresSettings.StarLevel1;

        star2Setting.Prob = level.star2Coefficient;
        star2Setting.DefaultValue = GameController.Instance.ScoresSettings.StarLevel2;

        star3Setting.Prob = level.star3Coefficient;
        star3Setting.DefaultValue = GameController.Instance.ScoresSettings.StarLevel3;

        useBubbleShots.value = level.useBubbleShots;
        swapDisabled.value = level.swapDisabled;
        CollisionRotatedMainBoard.value = level.CollisionRotatedMainBoard;
        UpdateLevelName();

        // Removing first keeps repeated loads from subscribing UpdateCounters more than once.
        Board.Main.OnBoardChanged -= UpdateCounters;
        Board.Main.OnBoardChanged += UpdateCounters;

        UpdateCounters();
    }

    public void OnLevelSave(LevelModel level)
    {
        int shellSellsCount = 0;

        for (int i = 0; i < targets.Length; i++)
        {
            SaveTarget(level, targets[i]);
        }

        // A level with a score target keeps only score targets. A clear-board target likewise
        // drops all others.
        if (level.HasScoreTarget)
        {
            level.targets.RemoveAll(t => t.TargetType != LevelModel.TargetModelType.Score);
        }

        if (level.HasClearBoardTarget)
        {
            level.targets.RemoveAll(t => t.TargetType != LevelModel.TargetModelType.ClearBoard);
        }

        prefindedOrderContainer.SavePredefinedOrder(level);

        // The list is padded with 1s up to the number of inputs: 3 entries and 5 inputs add two
        // 1s, so indexing by input ID below stays within range when IDs are below the input count.
        for (int i = level.flowersShotProbability.Count; i < probInputs.Length; i++)
        {
            level.flowersShotProbability.Add(1);
        }

        for (int i = 0; i < probInputs.Length; i++)
        {
            level.flowersShotProbability[probInputs[i].ID] = probInputs[i].Prob;
        }

        // The shell count is left unchanged if the field is not an integer.
        if (int.TryParse(ShellsCountInput.value, out shellSellsCount))
            level.shellsCount = shellSellsCount;

        level.star1Coefficient = star1Setting.Prob;
        level.star2Coefficient = star2Setting.Prob;
        level.star3Coefficient = star3Setting.Prob;

        level.useBubbleShots = useBubbleShots.value;
        level.swapDisabled = swapDisabled.value;
        level.CollisionRotatedMainBoard = CollisionRotatedMainBoard.value;
        UpdateLevelName();
    }

    void UpdateLevelName()
    {
        // Priority: the level number if positive, then the file name, then "New level".
        if (player.CurrentLevelNumber > 0)
            levelNameLabel.text = "Level " + player.CurrentLevelNumber;
        else if (player.LevelFileName != string.Empty)
            levelNameLabel.text = player.LevelFileName;
        else
            levelNameLabel.text = "New level";
    }

    public void UpdateCounters()
    {
        int total = 0;
        for (int i = 0; i < targets.Length; i++)
        {
            // Input i reads entry i + 1, so entry 0 is skipped. Six entries cover flower inputs 0
            // to 4. Only flower counts add to the total.
            if (i < Board.Main.ballsTypeCount.Count - 1 && targets[i].targetType == LevelModel.TargetModelType.Flowers)
            {
                int existingCount = Board.Main.ballsTypeCount[i + 1].Count;
                targets[i].Existing = existingCount;
                total += existingCount;
            }
            else if(targets[i].targetType == LevelModel.TargetModelType.Score)
            {
                // The Existing value of a score target is the score computed from the current
                // board.
                targets[i].Existing = MPGame.CalcScoreTarget(Board.Main);
            }
        }

        totalCountLabel.text = total.ToString();
    }

    public void OnResetClicked()
    {
        MessageBox.ShowMessageBox("Reset All?", ResetSave, "OK");
    }

    public void ResetSave(MessageBoxViewController view)
    {
        view.Close();
        // Wipes all saved prefs and quits. ShouldSave is cleared first so the quit doesn't write
        // data back.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        InstancesManager.ShouldSave = false;
        InstancesManager.Quit();
    }
    
    public void OnTopBoardVisibleChange()
    {
        BoardsController.GetBoard(Board.BoardType.Top).gameObject.SetActive(topBoardVisible.value);
    }

    public void OnSymmetryModeChange()
    {
        LevelEditor.inst.symmetryMode = symmetryMode.value;
    }

    public void OnBubbleModeChanged(UIToggle src)
    {
        // Bubble shots and swap-disabled are mutually exclusive: turning one on turns the other
        // off.
        if (src.value)
            swapDisabled.value = false;
    }
    
    public void OnSwapModeChanged(UIToggle src)
    {
        if (src.value)
            useBubbleShots.value = false;
    }
}
