/*
 * Runs the current tutorial step once the next level has loaded and its fade is hidden, first
 * reinitialising branch completion if that level is the map. The component removes itself when no
 * tutorial is active.
 */
using UnityEngine;

public class TutorialControllerExecuter : MonoBehaviourEx
{
    protected override void Awake()
    {
        base.Awake();
        // With no tutorials the component stays but subscribes to nothing.
        if (TutorialController.Tutorials.Count == 0) return;
        if (!TutorialController.IsTutorialActive())
            DestroyImmediate(this);
        else
        {
            LevelsManager.OnLevelLoadedAndFadeWasHidden += OnLevelLoadedAndFadeWasHidden;
            LevelsManager.OnLevelEnding += LevelsManager_OnLevelEnding;
        }
    }
    void LevelsManager_OnLevelEnding()
    {
        // If the level ends before the load event fires, both handlers are dropped and no step
        // runs.
        LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
        LevelsManager.OnLevelEnding -= LevelsManager_OnLevelEnding;
    }

    void OnLevelLoadedAndFadeWasHidden()
    {
        LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
        if (InstancesManager.LevelsManager.CurLevel.GetName() == "Map") 
            TutorialController.ReInitBranchesComplete();
        TutorialController.ExecuteCurrent();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
        LevelsManager.OnLevelEnding -= LevelsManager_OnLevelEnding;
    }
}
