/*
 * Holds a tutorial stage's settings: arrow and mouse options, message window, completion flag and
 * the names of child stages. Deserialized rebuilds ChildrenModels as one SimpleModelLink per name
 * in Children. InitClone copies those links into the clone, so a stage is normally deserialized
 * before it is cloned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class TutorialStageModel : DataNode
{
    [JsonProperty]
    public bool UseArrow;

    [JsonProperty]
    public bool NonBlockingArrow;

    [JsonProperty]
    public bool ShowMouse;

    [JsonProperty]
    public bool EnableFullMouseProcessing;

    [JsonProperty]
    public TutorialArrow.TypeOfDirection Direction;

    [JsonProperty]
    public bool UseMessageWindow;

    [JsonProperty]
    public string MessageWindow;

    [JsonProperty]
    public string MessageID;

    [JsonProperty]
    public bool Complete;

    [JsonProperty]
    public List<string> Children = new List<string>();

    public List<SimpleModelLink<TutorialStageModel>> ChildrenModels;


    public TutorialStageModel() : base("TutorialStage")
    {
        // Every option starts off, the arrow points to the bottom, and Children is a fresh empty
        // list.
        UseArrow = false;
        NonBlockingArrow = false;
        ShowMouse = false;
        EnableFullMouseProcessing = false;
        Direction = TutorialArrow.TypeOfDirection.ToBottom;
        UseMessageWindow = false;
        MessageWindow = string.Empty;
        MessageID = string.Empty;
        Complete = false;
        Children = new List<string>();
    }

    public TutorialStageModel(string name) : this()
    {
        Name = name;
    }

    /// <summary>
    /// The parameters share the fields' names, so the assignments use this. The UseMessage
    /// parameter fills UseMessageWindow.
    /// </summary>
    public TutorialStageModel(string Name, bool UseArrow, bool NonBlockingArrow, bool ShowMouse, bool EnableFullMouseProcessing, TutorialArrow.TypeOfDirection Direction, bool UseMessage, string MessageWindow, string MessageID, bool Complete, List<string> Children) : this()
    {
        this.Name = Name;
        this.UseArrow = UseArrow;
        this.Direction = Direction;
        UseMessageWindow = UseMessage;
        this.MessageWindow = MessageWindow;
        this.MessageID = MessageID;
        this.Complete = Complete;
        // The caller's list is copied, so later changes to it do not affect the stage. A null
        // Children argument throws here.
        this.Children = new List<string>(Children);
        this.NonBlockingArrow = NonBlockingArrow;
        this.ShowMouse = ShowMouse;
        this.EnableFullMouseProcessing = EnableFullMouseProcessing;
    }

    protected override void InitClone(DataNode clone)
    {
        // ChildrenModels is expected to have been built by Deserialized before this copy.
        base.InitClone(clone);

        (clone as TutorialStageModel).ChildrenModels = ChildrenModels.CloneList();
    }

    public override void Deserialized()
    {
        // A new list on each call keeps repeated deserialization from duplicating the links.
        ChildrenModels = new List<SimpleModelLink<TutorialStageModel>>();

        foreach (string child in Children)
        {
            SimpleModelLink<TutorialStageModel> childModel = new SimpleModelLink<TutorialStageModel>(child);
            ChildrenModels.Add(childModel);
        }

        // The child links are created before base.Deserialized runs.
        base.Deserialized();
    }
}
