/*
 * Marks an object as the target of a named tutorial stage. On Awake it registers with
 * TutorialController only if the stage exists and is not complete; otherwise the component
 * destroys itself. Launch shows the stage's message window and arrow and makes this the current
 * target, while Finish hides them and marks the stage complete. Subclasses hook in through Init
 * and OnShowTutorialWindow.
 */
using UnityEngine;

public class TutorialTarget : MonoBehaviourEx
{
    public string Name = string.Empty;
    public GameObject ArrowAttentedObject;
    TutorialStageModel tutorial;
    public TutorialStageModel Tutorial
    {
        get
        {
            // The lookup is cached after it first succeeds; a missing name is logged and looked up
            // again on each access.
            if (tutorial == null)
            {
                tutorial = TutorialController.FindByName(Name);
                if (tutorial == null)
                    Debug.Log(string.Format("Tutorial system does't have |{0}| tutorial", Name));
            }
            return tutorial;
        }
    }
    [System.NonSerialized]
    public bool Active;

    protected override void Awake()
    {
        base.Awake();
        var tut = Tutorial;
        if (tut != null && !tut.Complete)
        {
            TutorialController.AddTarget(this);
            Init();
        }
        else
            Destroy(this);
    }
    protected virtual void Init()
    {
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        TutorialController.RemoveTarget(this);
    }

    public virtual void Launch()
    {
        if (Tutorial != null)
            Launch(Tutorial);
    }
    public virtual void Launch(TutorialStageModel stage)
    {
        Active = true;
        TutorialController.ShowMessageWindow(stage);
        TutorialController.ShowArrow(ArrowAttentedObject, stage);
        TutorialController.CurrentTarget = this;
    }
    void OnWindowWasShown(ViewController wnd)
    {
        wnd.OnWindowWasShown -= OnWindowWasShown;
        OnShowTutorialWindow();
    }

    protected virtual void OnShowTutorialWindow()
    {
    }
    public virtual void Finish()
    {
        if (Tutorial != null)
            Finish(Tutorial);
    }

    public virtual void Finish(TutorialStageModel stage)
    {
        TutorialController.HideArrow(ArrowAttentedObject, stage);
        // Completion is recorded between hiding the arrow and hiding the message window.
        MakeComplete(stage);
        TutorialController.HideMessageWindow(stage);
    }

    public virtual void MakeComplete()
    {
        MakeComplete(Tutorial);
    }
    public virtual void MakeComplete(TutorialStageModel stage)
    {
        TutorialController.MakeComplete(stage);
    }
    public virtual void MakeUnComplete()
    {
        MakeUnComplete(Tutorial);
    }
    public virtual void MakeUnComplete(TutorialStageModel stage)
    {
        TutorialController.MakeUnComplete(stage);
    }

    public virtual void LaunchNext()
    {
        // Advances by asking the controller to run its current stage rather than this target's own
        // stage.
        TutorialController.ExecuteCurrent();
    }
}
