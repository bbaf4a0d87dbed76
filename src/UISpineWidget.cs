using Spine;
using UnityEngine;

/// <summary>
/// An NGUI widget showing a Spine skeleton: its animation state moves on every frame unless frozen.
/// </summary>
public class UISpineWidget : UIWidget
{
    public string initialSkinName = "default";

    /// <summary>
    /// While true the animation does not move on.
    /// </summary>
    public bool freeze;

    private SkeletonData skeletonData;
    private Skeleton skeleton;
    private AnimationState state;
    private Vector3 scale = Vector3.one;

    public AnimationState AnimationState
    {
        get
        {
            Initialize();
            return state;
        }
    }

    /// <summary>
    /// Scale of the skeleton inside the widget.
    /// </summary>
    public Vector3 Scale
    {
        get { return scale; }
        set { scale = value; }
    }

    private void Initialize()
    {
        if (skeletonData != null)
            return;
        skeletonData = new SkeletonData();
        skeleton = new Skeleton(skeletonData);
        skeleton.SetSkin(initialSkinName);
        state = new AnimationState(new AnimationStateData(skeletonData));
    }

    /// <summary>
    /// Adds the skin's parts to the skeleton's skin.
    /// </summary>
    public void AddSkin(string skinName)
    {
        Initialize();
        if (skeleton.Skin == null)
            skeleton.SetSkin(new Skin("combined"));
        skeleton.Skin.AddSkin(skeletonData.FindSkin(skinName));
        skeleton.SetSlotsToSetupPose();
    }

    /// <summary>
    /// Builds the skeleton again in its setup pose, keeping its skin, and restarts its animations.
    /// </summary>
    public void ReInit()
    {
        Initialize();
        Skin skin = skeleton.Skin;
        skeleton = new Skeleton(skeletonData);
        skeleton.SetSkin(skin);
        state = new AnimationState(new AnimationStateData(skeletonData));
    }

    void Update()
    {
        if (!freeze && state != null)
            state.Update(Time.deltaTime);
    }
}
