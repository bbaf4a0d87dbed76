// Stand-in for 2D Toolkit (tk2d, global namespace): sprites that hold their sprite id/name, color and scale, text
// meshes, sprites made from textures, and a sprite animator that plays clips by name on game time; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One sprite of a collection: its name and its box (centre and size in world units) when known.
/// </summary>
public class tk2dSpriteDefinition
{
    public string name;
    public Vector3 center;
    public Vector3 size;
}

/// <summary>
/// A set of sprites numbered in order; a name not yet known is added on first use.
/// </summary>
public class tk2dSpriteCollectionData
{
    /// <summary>
    /// The collection sprites use until they are given another.
    /// </summary>
    public static readonly tk2dSpriteCollectionData Default = new tk2dSpriteCollectionData();

    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

    public int GetSpriteIdByName(string name)
    {
        int id = spriteDefinitions.FindIndex(d => d.name == name);
        if (id < 0)
        {
            spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
            id = spriteDefinitions.Count - 1;
        }
        return id;
    }

    /// <summary>
    /// The definition of that id (ids beyond the known ones get unnamed definitions).
    /// </summary>
    public tk2dSpriteDefinition GetDefinition(int id)
    {
        while (spriteDefinitions.Count <= id)
        {
            spriteDefinitions.Add(new tk2dSpriteDefinition());
        }
        return id >= 0 ? spriteDefinitions[id] : null;
    }
}

/// <summary>
/// A sprite: which sprite of its collection it shows, tinted by color and scaled by scale.
/// </summary>
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    private tk2dSpriteCollectionData collection;
    [SerializeField]
    private int mSpriteId;
    [SerializeField]
    private Color mColor = Color.white;
    [SerializeField]
    private Vector3 mScale = Vector3.one;

    public tk2dSpriteCollectionData Collection
    {
        get { return collection ?? tk2dSpriteCollectionData.Default; }
    }

    public int spriteId
    {
        get { return mSpriteId; }
        set { SetSprite(value); }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get { return Collection.GetDefinition(mSpriteId); }
    }

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public Vector3 scale
    {
        get { return mScale; }
        set { mScale = value; }
    }

    public Camera viewCamera { get; set; }

    public void SetSprite(int newSpriteId)
    {
        mSpriteId = Math.Max(0, newSpriteId);
    }

    /// <summary>
    /// Shows the sprite of that name; false for no name.
    /// </summary>
    public bool SetSprite(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return false;
        }
        SetSprite(Collection.GetSpriteIdByName(spriteName));
        return true;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        SetSprite(newSpriteId);
    }

    /// <summary>
    /// The sprite's box in local space, scaled.
    /// </summary>
    public Bounds GetBounds()
    {
        tk2dSpriteDefinition def = CurrentSprite;
        return new Bounds(Vector3.Scale(def.center, mScale), Vector3.Scale(def.size, new Vector3(Math.Abs(mScale.x), Math.Abs(mScale.y), Math.Abs(mScale.z))));
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>
/// A text mesh: text, color and scale; Commit() (or the end of the frame) builds the text shown.
/// </summary>
public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField]
    private string mText = "";
    [SerializeField]
    private string mFormattedText = "";
    [SerializeField]
    private Color mColor = Color.white;
    [SerializeField]
    private Vector3 mScale = Vector3.one;
    private bool dirty;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public Vector3 scale
    {
        get { return mScale; }
        set { mScale = value; }
    }

    public string text
    {
        get { return mText; }
        set
        {
            mText = value;
            dirty = true;
        }
    }

    /// <summary>
    /// The text as last built.
    /// </summary>
    public string FormattedText
    {
        get { return mFormattedText; }
    }

    public void Commit()
    {
        mFormattedText = mText ?? "";
        dirty = false;
    }

    protected virtual void LateUpdate()
    {
        if (dirty)
        {
            Commit();
        }
    }
}

/// <summary>
/// The screen size sprites made from textures are measured for: targetHeight pixels span 2 * orthoSize units.
/// </summary>
[Serializable]
public class tk2dSpriteCollectionSize
{
    public float orthoSize = 10f;
    public float height = 640f;

    public static tk2dSpriteCollectionSize Explicit(float orthographicSize, float targetHeight)
    {
        return new tk2dSpriteCollectionSize { orthoSize = orthographicSize, height = targetHeight };
    }
}

/// <summary>
/// Makes the object's sprite show a texture, sized by the collection size and placed by the anchor.
/// </summary>
public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
    public Material material;

    public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        this.spriteCollectionSize = spriteCollectionSize;
        this.texture = texture;
        this.anchor = anchor;
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite == null)
        {
            sprite = gameObject.AddComponent<tk2dSprite>();
        }
        float unitsPerPixel = 2f * spriteCollectionSize.orthoSize / spriteCollectionSize.height;
        Vector3 size = texture != null ? new Vector3(texture.width * unitsPerPixel, texture.height * unitsPerPixel, 0f) : Vector3.zero;
        int column = (int)anchor % 3, row = (int)anchor / 3;
        tk2dSpriteCollectionData data = new tk2dSpriteCollectionData();
        data.spriteDefinitions.Add(new tk2dSpriteDefinition
        {
            name = texture != null ? texture.name : "",
            size = size,
            center = new Vector3((1 - column) * size.x / 2f, (1 - row) * size.y / 2f, 0f)
        });
        sprite.SetSprite(data, 0);
    }

    /// <summary>
    /// The same with the material to draw with.
    /// </summary>
    public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, Material material, tk2dBaseSprite.Anchor anchor)
    {
        this.material = material;
        Create(spriteCollectionSize, texture, anchor);
    }
}

/// <summary>
/// One frame of a clip: the sprite shown (of the animated sprite's collection), and an event raised on reaching it.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationFrame
{
    public int spriteId;
    public bool triggerEvent;
    public string eventInfo = "";
    public int eventInt;
    public float eventFloat;
}

/// <summary>
/// A named sequence of frames played at fps, once or looping.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }

    public string name;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Once;
}

/// <summary>
/// The clips an animator can play; a clip asked for by a name not yet known is added (no frames, played once).
/// </summary>
[Serializable]
public class tk2dSpriteAnimation
{
    public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        tk2dSpriteAnimationClip clip = clips.Find(c => c.name == name);
        if (clip == null)
        {
            clip = new tk2dSpriteAnimationClip { name = name };
            clips.Add(clip);
        }
        return clip;
    }
}

/// <summary>
/// Plays clips on game time, setting the object's sprite per frame, raising AnimationEventTriggered on event
/// frames and AnimationCompleted when a clip played once ends. Plays its default clip at Start when
/// playAutomatically (on by default here: the prefabs' animators start by themselves).
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library = new tk2dSpriteAnimation();
    public int DefaultClipId;
    public bool playAutomatically = true;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;
    private tk2dSpriteAnimationClip currentClip;
    private float clipTime;
    private int lastFrame = -1, plays;
    private bool playing, paused;

    /// <summary>
    /// The library's clip at DefaultClipId (a clip "default" when the library is empty).
    /// </summary>
    public tk2dSpriteAnimationClip DefaultClip
    {
        get
        {
            List<tk2dSpriteAnimationClip> clips = Library.clips;
            return DefaultClipId >= 0 && DefaultClipId < clips.Count ? clips[DefaultClipId] : Library.GetClipByName("default");
        }
    }

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return currentClip; }
    }

    public bool Playing
    {
        get { return playing; }
    }

    public bool Paused
    {
        get { return paused; }
    }

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        return Library.GetClipByName(name);
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        PlayFrom(clip, 0);
    }

    /// <summary>
    /// Plays the current clip (the default one if none) from that frame.
    /// </summary>
    public void PlayFromFrame(int frame)
    {
        PlayFrom(currentClip ?? DefaultClip, frame);
    }

    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    public void Stop()
    {
        playing = false;
    }

    private void PlayFrom(tk2dSpriteAnimationClip clip, int frame)
    {
        currentClip = clip;
        plays++;
        playing = clip != null;
        paused = false;
        frame = clip == null ? 0 : Math.Max(0, Math.Min(frame, clip.frames.Length - 1));
        clipTime = frame;
        lastFrame = frame - 1;
        Advance(0f);
    }

    protected virtual void Start()
    {
        if (playAutomatically && currentClip == null)
        {
            Play(DefaultClip);
        }
    }

    protected virtual void Update()
    {
        if (playing && !paused)
        {
            Advance(Time.deltaTime);
        }
    }

    /// <summary>
    /// Moves the clip on by dt, entering every frame passed; a clip played once ends after its last frame.
    /// </summary>
    private void Advance(float dt)
    {
        tk2dSpriteAnimationClip clip = currentClip;
        int count = clip.frames.Length, play = plays;
        clipTime += dt * clip.fps;
        bool once = clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once;
        int frame = (int)clipTime;
        if (once && frame >= count)
        {
            frame = count - 1;
        }
        for (int f = lastFrame + 1; f <= frame && count > 0 && play == plays && playing && !paused; f++)
        {
            lastFrame = f;
            EnterFrame(clip, f % count);
        }
        if (once && clipTime >= count && dt > 0f && play == plays && playing)
        {
            playing = false;
            AnimationCompleted?.Invoke(this, clip);
        }
    }

    private void EnterFrame(tk2dSpriteAnimationClip clip, int index)
    {
        tk2dSpriteAnimationFrame frame = clip.frames[index];
        if (frame == null)
        {
            return;
        }
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null)
        {
            sprite.SetSprite(frame.spriteId);
        }
        if (frame.triggerEvent)
        {
            AnimationEventTriggered?.Invoke(this, clip, index);
        }
    }
}
