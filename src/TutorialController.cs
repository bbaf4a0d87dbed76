using System.Collections.Generic;

/// <summary>
/// Runs the tutorials: the TutorialStageModel nodes of the "Tutorials" settings group. A stage is
/// a step shown on the scene object (TutorialTarget) registered under the stage's name. Its
/// Children follow it, in their order, once it is complete: the current step is the first
/// incomplete stage, in settings order, whose parent stage is complete.
/// </summary>
public static class TutorialController
{
    public static readonly string Group = "Tutorials";

    private static List<TutorialTarget> targets = new List<TutorialTarget>();
    private static Dictionary<TutorialStageModel, ViewController> messageWindows = new Dictionary<TutorialStageModel, ViewController>();

    /// <summary>
    /// The target whose step is running; null between steps.
    /// </summary>
    public static TutorialTarget CurrentTarget { get; set; }

    /// <summary>
    /// Every stage of the group and below it, each before the stages nested in it, in the order of
    /// the settings.
    /// </summary>
    public static List<TutorialStageModel> Tutorials
    {
        get
        {
            List<TutorialStageModel> result = new List<TutorialStageModel>();
            DataNode group = CurrentGameState.Instance == null ? null : CurrentGameState.Instance.GetModel(Group);
            if (group != null)
            {
                AddStages(group, result);
            }
            return result;
        }
    }

    /// <summary>
    /// The stage of that name, or null.
    /// </summary>
    public static TutorialStageModel FindByName(string name)
    {
        return Tutorials.Find(t => t.Name == name);
    }

    /// <summary>
    /// Like FindByName, but a stage missing from the settings comes back complete, so whatever it
    /// guards stays available.
    /// </summary>
    public static TutorialStageModel GetByName(string name)
    {
        return FindByName(name) ?? new TutorialStageModel(name) { Complete = true };
    }

    public static bool IsTutorialActive()
    {
        return Tutorials.Exists(t => !t.Complete);
    }

    public static void AddTarget(TutorialTarget target)
    {
        if (!targets.Contains(target))
        {
            targets.Add(target);
        }
    }

    public static void RemoveTarget(TutorialTarget target)
    {
        targets.Remove(target);
        if (CurrentTarget == target)
        {
            CurrentTarget = null;
        }
    }

    /// <summary>
    /// Launches the current step on its target. Nothing happens while a step runs or when the
    /// step's target is not in the scene.
    /// </summary>
    public static void ExecuteCurrent()
    {
        if (CurrentTarget != null)
        {
            return;
        }
        TutorialStageModel stage = GetCurrentStep();
        TutorialTarget target = stage == null ? null : targets.Find(t => t != null && t.Name == stage.Name);
        if (target != null)
        {
            target.Launch(stage);
        }
    }

    /// <summary>
    /// Completes the stage and ends its step.
    /// </summary>
    public static void MakeComplete(TutorialStageModel stage)
    {
        if (stage == null)
        {
            return;
        }
        stage.Complete = true;
        if (CurrentTarget != null && CurrentTarget.Tutorial == stage)
        {
            CurrentTarget.Active = false;
            CurrentTarget = null;
        }
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public static void MakeUnComplete(TutorialStageModel stage)
    {
        if (stage != null)
        {
            stage.Complete = false;
        }
    }

    /// <summary>
    /// Run on the map: a stage whose following stages are all complete is complete too, so a
    /// branch finished out of order does not come back.
    /// </summary>
    public static void ReInitBranchesComplete()
    {
        bool changed = true;
        while (changed)
        {
            changed = false;
            foreach (TutorialStageModel stage in Tutorials)
            {
                List<TutorialStageModel> children = GetChildren(stage);
                if (!stage.Complete && children.Count != 0 && children.TrueForAll(c => c.Complete))
                {
                    stage.Complete = true;
                    changed = true;
                }
            }
        }
    }

    public static void ShowArrow(UnityEngine.GameObject go, TutorialStageModel stage)
    {
        if (go != null && stage != null && stage.UseArrow)
        {
            TutorialArrow.ShowObject(go, stage.Direction, stage.NonBlockingArrow, stage.ShowMouse, stage.EnableFullMouseProcessing);
        }
    }

    public static void HideArrow(UnityEngine.GameObject go, TutorialStageModel stage)
    {
        if (go != null && stage != null && stage.UseArrow)
        {
            TutorialArrow.HideObject(go);
        }
    }

    /// <summary>
    /// Shows the stage's message (localization key MessageID) in a message box.
    /// </summary>
    public static void ShowMessageWindow(TutorialStageModel stage)
    {
        if (stage == null || !stage.UseMessageWindow || messageWindows.ContainsKey(stage))
        {
            return;
        }
        ViewController window = MessageBox.ShowMessageBox(LocalizationManager.GetLocalizedString(stage.MessageID, true));
        messageWindows[stage] = window;
        window.OnWindowClosed += w => messageWindows.Remove(stage);
    }

    public static void HideMessageWindow(TutorialStageModel stage)
    {
        ViewController window;
        if (stage != null && messageWindows.TryGetValue(stage, out window))
        {
            messageWindows.Remove(stage);
            if (window != null)
            {
                window.Close();
            }
        }
    }

    private static void AddStages(DataNode node, List<TutorialStageModel> stages)
    {
        foreach (DataNode child in node.Nodes.Values)
        {
            if (child is TutorialStageModel)
            {
                stages.Add(child as TutorialStageModel);
            }
            AddStages(child, stages);
        }
    }

    private static List<TutorialStageModel> GetChildren(TutorialStageModel stage)
    {
        List<TutorialStageModel> children = new List<TutorialStageModel>();
        foreach (string path in stage.Children)
        {
            TutorialStageModel child = CurrentGameState.Instance.GetModel(path) as TutorialStageModel;
            if (child != null)
            {
                children.Add(child);
            }
        }
        return children;
    }

    /// <summary>
    /// The first incomplete stage whose parent is complete; null once everything is complete.
    /// </summary>
    private static TutorialStageModel GetCurrentStep()
    {
        List<TutorialStageModel> stages = Tutorials;
        List<TutorialStageModel> followers = new List<TutorialStageModel>();
        stages.ForEach(s => followers.AddRange(GetChildren(s)));
        foreach (TutorialStageModel root in stages.FindAll(s => !followers.Contains(s)))
        {
            TutorialStageModel step = FindIncomplete(root);
            if (step != null)
            {
                return step;
            }
        }
        return null;
    }

    private static TutorialStageModel FindIncomplete(TutorialStageModel stage)
    {
        if (!stage.Complete)
        {
            return stage;
        }
        foreach (TutorialStageModel child in GetChildren(stage))
        {
            TutorialStageModel step = FindIncomplete(child);
            if (step != null)
            {
                return step;
            }
        }
        return null;
    }
}
