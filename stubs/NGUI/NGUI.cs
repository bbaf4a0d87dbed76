// Stand-in for NGUI (global namespace): widgets, panels, buttons, toggles, inputs, grids, tables and scroll lists that
// hold what the scripts set and read, lay out their children and run their event delegate lists; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A callback that can sit in NGUI's event lists (onClick, onChange).
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public void Execute()
    {
        callback?.Invoke();
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            del?.Execute();
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        Add(list, callback);
    }
}

/// <summary>
/// Text layout settings.
/// </summary>
public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
}

/// <summary>
/// Something with a rectangle: an alpha, and anchors tying its sides to other rectangles.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>
    /// One side's anchor: the side sits at relative (0 = left/bottom, 1 = right/top) of the target's rectangle
    /// plus absolute pixels.
    /// </summary>
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }
    }

    public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public abstract float alpha { get; set; }

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    /// <summary>
    /// Lays the anchored sides out again (and the children's, when asked).
    /// </summary>
    public virtual void Invalidate(bool includeChildren)
    {
        UpdateAnchors();
        if (includeChildren)
        {
            foreach (UIRect rect in GetComponentsInChildren<UIRect>(true))
            {
                if (rect != this)
                {
                    rect.UpdateAnchors();
                }
            }
        }
    }

    public virtual void ParentHasChanged()
    {
        UpdateAnchors();
    }

    public void ResetAndUpdateAnchors()
    {
        UpdateAnchors();
    }

    public void UpdateAnchors()
    {
        if (isAnchored)
        {
            OnAnchor();
        }
    }

    protected abstract void OnAnchor();

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate)
        {
            UpdateAnchors();
        }
    }

    /// <summary>
    /// The corners (bottom-left, top-right) of this rectangle in the local space of 'space'.
    /// </summary>
    internal abstract void GetCorners(Transform space, out Vector3 min, out Vector3 max);

    /// <summary>
    /// Where an anchored side lies in the local space of 'space' (current when the side has no target).
    /// </summary>
    protected static float Side(AnchorPoint anchor, Transform space, bool horizontal, float current)
    {
        if (anchor.target == null)
        {
            return current;
        }
        Vector3 min, max;
        UIRect rect = anchor.target.GetComponent<UIRect>();
        if (rect != null)
        {
            rect.GetCorners(space, out min, out max);
        }
        else
        {
            CornersOf(anchor.target, space, 0f, 0f, 0f, 0f, out min, out max);
        }
        float a = horizontal ? min.x : min.y, z = horizontal ? max.x : max.y;
        return a + (z - a) * anchor.relative + anchor.absolute;
    }

    internal static void CornersOf(Transform owner, Transform space, float x0, float y0, float x1, float y1, out Vector3 min, out Vector3 max)
    {
        min = new Vector3(float.MaxValue, float.MaxValue, 0f);
        max = new Vector3(float.MinValue, float.MinValue, 0f);
        for (int i = 0; i < 4; i++)
        {
            Vector3 p = owner.TransformPoint(new Vector3(i % 2 == 0 ? x0 : x1, i < 2 ? y0 : y1, 0f));
            p = space != null ? space.InverseTransformPoint(p) : p;
            min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), 0f);
            max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), 0f);
        }
    }
}

/// <summary>
/// A drawn rectangle (centre pivot): color and alpha, size, depth.
/// </summary>
public class UIWidget : UIRect
{
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;
    public bool autoResizeBoxCollider;
    [SerializeField]
    private Color mColor = Color.white;
    [SerializeField]
    private int mWidth = 100, mHeight = 100, mDepth;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor = new Color(mColor.r, mColor.g, mColor.b, value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { SetDimensions(value, keepAspectRatio == AspectRatioSource.BasedOnWidth ? Mathf.RoundToInt(value / aspectRatio) : mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetDimensions(keepAspectRatio == AspectRatioSource.BasedOnHeight ? Mathf.RoundToInt(value * aspectRatio) : mWidth, value); }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = w;
        mHeight = h;
        if (keepAspectRatio == AspectRatioSource.Free && h != 0)
        {
            aspectRatio = (float)w / h;
        }
        if (autoResizeBoxCollider)
        {
            ResizeCollider();
        }
    }

    /// <summary>
    /// Fits the object's BoxCollider to the widget.
    /// </summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            box.size = new Vector3(mWidth, mHeight, box.size.z);
        }
    }

    /// <summary>
    /// Rounds the position to whole pixels and the scale to +-1.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
        Vector3 s = transform.localScale;
        transform.localScale = new Vector3(Mathf.Sign(s.x), Mathf.Sign(s.y), 1f);
    }

    internal override void GetCorners(Transform space, out Vector3 min, out Vector3 max)
    {
        CornersOf(transform, space, -mWidth / 2f, -mHeight / 2f, mWidth / 2f, mHeight / 2f, out min, out max);
    }

    protected override void OnAnchor()
    {
        Transform parent = transform.parent;
        Vector3 p = transform.localPosition;
        float l = Side(leftAnchor, parent, true, p.x - mWidth / 2f), r = Side(rightAnchor, parent, true, p.x + mWidth / 2f);
        float b = Side(bottomAnchor, parent, false, p.y - mHeight / 2f), t = Side(topAnchor, parent, false, p.y + mHeight / 2f);
        transform.localPosition = new Vector3((l + r) / 2f, (b + t) / 2f, p.z);
        SetDimensions(Mathf.RoundToInt(r - l), Mathf.RoundToInt(t - b));
    }
}

/// <summary>
/// Draws its widgets; with a clip region (baseClipRegion: centre x, y, size z, w) it shows only that part,
/// scrolled by clipOffset.
/// </summary>
public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public Vector4 baseClipRegion;
    public int depth;
    [SerializeField]
    private float mAlpha = 1f;
    [SerializeField]
    private Vector2 mClipOffset;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp(value, 0f, 1f); }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set
        {
            if (mClipOffset.x != value.x || mClipOffset.y != value.y)
            {
                mClipOffset = value;
                onClipMove?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// The region shown, offset included; without clipping the screen in UI pixels.
    /// </summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (baseClipRegion.z > 0f && baseClipRegion.w > 0f)
            {
                return new Vector4(baseClipRegion.x + mClipOffset.x, baseClipRegion.y + mClipOffset.y, baseClipRegion.z, baseClipRegion.w);
            }
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float adjust = root != null ? root.pixelSizeAdjustment : 1f;
            return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width * adjust, Screen.height * adjust);
        }
    }

    internal override void GetCorners(Transform space, out Vector3 min, out Vector3 max)
    {
        Vector4 r = finalClipRegion;
        CornersOf(transform, space, r.x - r.z / 2f, r.y - r.w / 2f, r.x + r.z / 2f, r.y + r.w / 2f, out min, out max);
    }

    /// <summary>
    /// Anchors move the sides of the clip region (of a clipped panel).
    /// </summary>
    protected override void OnAnchor()
    {
        Vector4 r = baseClipRegion;
        if (r.z <= 0f || r.w <= 0f)
        {
            return;
        }
        float cx = r.x + mClipOffset.x, cy = r.y + mClipOffset.y;
        float l = Side(leftAnchor, transform, true, cx - r.z / 2f), rt = Side(rightAnchor, transform, true, cx + r.z / 2f);
        float b = Side(bottomAnchor, transform, false, cy - r.w / 2f), t = Side(topAnchor, transform, false, cy + r.w / 2f);
        baseClipRegion = new Vector4((l + rt) / 2f - mClipOffset.x, (b + t) / 2f - mClipOffset.y, rt - l, t - b);
    }
}

/// <summary>
/// The UI's root: its manual size is the virtual screen the UI is laid out for.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public int manualWidth = 720;
    public int manualHeight = 1280;

    /// <summary>
    /// The UI height in pixels, fitting the manual size inside the screen.
    /// </summary>
    public int activeHeight
    {
        get
        {
            float aspect = (float)Screen.width / Screen.height;
            return aspect < (float)manualWidth / manualHeight ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
        }
    }

    /// <summary>
    /// UI pixels per screen pixel.
    /// </summary>
    public float pixelSizeAdjustment
    {
        get { return (float)activeHeight / Screen.height; }
    }
}

/// <summary>
/// Sprite picture types share this: the fill amount of filled sprites.
/// </summary>
public abstract class UIBasicSprite : UIWidget
{
    [SerializeField]
    private float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp(value, 0f, 1f); }
    }
}

/// <summary>
/// One sprite of an atlas and its size in pixels.
/// </summary>
[Serializable]
public class UISpriteData
{
    public string name;
    public int width;
    public int height;
}

/// <summary>
/// A set of named sprites.
/// </summary>
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField]
    private UIAtlas mAtlas;
    [SerializeField]
    private string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    /// <summary>
    /// Also takes the sprite's own size when its atlas knows it.
    /// </summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData data = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (data != null && data.width > 0 && data.height > 0)
        {
            SetDimensions(data.width, data.height);
        }
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField]
    private Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }

    /// <summary>
    /// Also takes the texture's size.
    /// </summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mainTexture != null)
        {
            SetDimensions(mainTexture.width, mainTexture.height);
        }
    }
}

public class UILabel : UIWidget
{
    [SerializeField]
    private string mText = "";
    [SerializeField]
    private NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;

    public string text
    {
        get { return mText; }
        set { mText = value; }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set { mAlignment = value; }
    }
}

/// <summary>
/// Base of the clickable containers.
/// </summary>
public abstract class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// Tints the object's widget by state.
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    protected State mState = State.Normal;
    private Color? defaultColor;

    public State state
    {
        get { return mState; }
        set { SetState(value, false); }
    }

    public virtual void SetState(State state, bool immediate)
    {
        mState = state;
        UpdateColor(immediate);
    }

    /// <summary>
    /// Gives the widget the color of the current state.
    /// </summary>
    public void UpdateColor(bool instant)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            return;
        }
        if (defaultColor == null)
        {
            defaultColor = widget.color;
        }
        widget.color = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : defaultColor.Value;
    }
}

/// <summary>
/// A button: its sprite and color follow its state; a click runs onClick while it is enabled.
/// </summary>
public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    [SerializeField]
    private string mNormalSprite;
    [SerializeField]
    private bool mEnabled = true;

    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            if (mState == State.Normal)
            {
                SetSprite(value);
            }
        }
    }

    /// <summary>
    /// Follows the object's collider when it has one.
    /// </summary>
    public virtual bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            return enabled && (col != null ? col.enabled : mEnabled);
        }
        set
        {
            mEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = value;
            }
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    public override void SetState(State state, bool immediate)
    {
        base.SetState(state, immediate);
        SetSprite(state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : mNormalSprite);
    }

    private void SetSprite(string name)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(name))
        {
            sprite.spriteName = name;
        }
    }

    protected virtual void OnClick()
    {
        if (current == null && isEnabled)
        {
            current = this;
            EventDelegate.Execute(onClick);
            current = null;
        }
    }
}

/// <summary>
/// A check box: setting a new value runs onChange with UIToggle.current set to it; a click flips it.
/// </summary>
public class UIToggle : UIWidgetContainer
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField]
    private bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value)
            {
                return;
            }
            mIsActive = value;
            UIToggle previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    protected virtual void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}

/// <summary>
/// A text field; value is its text.
/// </summary>
public class UIInput : MonoBehaviour
{
    [SerializeField]
    private string mValue = "";

    public string value
    {
        get { return mValue; }
        set { mValue = value; }
    }
}

/// <summary>
/// Forwards the object's click to a delegate.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    protected virtual void OnClick()
    {
        onClick?.Invoke(gameObject);
    }
}

/// <summary>
/// Runs an event list on the object's click.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    protected virtual void OnClick()
    {
        EventDelegate.Execute(onClick);
    }
}

/// <summary>
/// Places the children on a grid of cells, row by row (or column by column), when Reposition() is called,
/// at Start, and on the next Update after repositionNow is set.
/// </summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical, CellSnap }

    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public Action onReposition;
    private bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    /// <summary>
    /// The children laid out (active ones only when hideInactive), in sorting order.
    /// </summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = NGUITools.Children(transform, hideInactive);
        return sorting == Sorting.None || arrangement == Arrangement.CellSnap ? list : NGUITools.Sort(list, (int)sorting);
    }

    public virtual void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (Transform t in GetChildList())
        {
            Vector3 pos = t.localPosition;
            if (arrangement == Arrangement.CellSnap)
            {
                pos.x = cellWidth > 0f ? Mathf.Round(pos.x / cellWidth) * cellWidth : pos.x;
                pos.y = cellHeight > 0f ? Mathf.Round(pos.y / cellHeight) * cellHeight : pos.y;
            }
            else
            {
                pos = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, pos.z) : new Vector3(cellWidth * y, -cellHeight * x, pos.z);
            }
            t.localPosition = pos;
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        onReposition?.Invoke();
    }

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (mReposition)
        {
            Reposition();
        }
    }
}

/// <summary>
/// Places the children by their widgets' bounds in rows of 'columns' (0: one row), going down or up.
/// </summary>
public class UITable : UIWidgetContainer
{
    public enum Direction { Down, Up }

    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public int columns;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    private bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    public List<Transform> GetChildList()
    {
        List<Transform> list = NGUITools.Children(transform, hideInactive);
        return sorting == Sorting.None ? list : NGUITools.Sort(list, (int)sorting);
    }

    public virtual void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        int cols = columns > 0 ? columns : Math.Max(1, list.Count);
        int rows = (list.Count + cols - 1) / cols;
        Bounds[] bounds = new Bounds[list.Count];
        float[] colWidth = new float[cols], rowHeight = new float[rows];
        for (int i = 0; i < list.Count; i++)
        {
            Transform t = list[i];
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t, !hideInactive);
            Vector3 s = t.localScale;
            b = new Bounds(Vector3.Scale(b.center, s), Vector3.Scale(b.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            bounds[i] = b;
            colWidth[i % cols] = Math.Max(colWidth[i % cols], b.size.x);
            rowHeight[i / cols] = Math.Max(rowHeight[i / cols], b.size.y);
        }
        float xOffset = 0f, yOffset = 0f;
        for (int i = 0; i < list.Count; i++)
        {
            Bounds b = bounds[i];
            Vector3 pos = list[i].localPosition;
            pos.x = xOffset - b.min.x + padding.x;
            pos.y = direction == Direction.Down ? -yOffset - b.max.y - padding.y : yOffset - b.min.y + padding.y;
            list[i].localPosition = pos;
            xOffset += colWidth[i % cols] + padding.x * 2f;
            if ((i + 1) % cols == 0)
            {
                xOffset = 0f;
                yOffset += rowHeight[i / cols] + padding.y * 2f;
            }
        }
    }

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (mReposition)
        {
            Reposition();
        }
    }
}

/// <summary>
/// A scrolled list: moving it shifts the object one way and its panel's clip offset the other.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    /// <summary>
    /// Vertical here (NGUI's default is Horizontal): the game's lists scroll vertically.
    /// </summary>
    public Movement movement = Movement.Vertical;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null)
        {
            p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
        }
    }

    /// <summary>
    /// Scrolls back to the start (no clip offset).
    /// </summary>
    public void ResetPosition()
    {
        UIPanel p = panel;
        if (p != null)
        {
            MoveRelative(new Vector3(p.clipOffset.x, p.clipOffset.y, 0f));
        }
    }
}

/// <summary>
/// A long list shown with a few items: items that leave the panel's view are moved to the other end and bound
/// to their new index through onInitializeItem. Vertical items sit at y = -index * itemSize (index 0, -1, ...).
/// </summary>
public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public int itemSize = 100;
    public int minIndex;
    public int maxIndex;
    public bool hideInactive;
    public OnInitializeItem onInitializeItem;
    private List<Transform> mChildren;
    private UIScrollView mScroll;
    private bool mFirstTime = true;

    private bool Horizontal
    {
        get { return mScroll != null && mScroll.movement == UIScrollView.Movement.Horizontal; }
    }

    private void CacheScrollView()
    {
        mScroll = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel != null)
        {
            panel.onClipMove = p => WrapContent();
        }
    }

    protected virtual void Start()
    {
        SortBasedOnScrollMovement();
        WrapContent();
        mFirstTime = false;
    }

    /// <summary>
    /// Orders the items by their place along the scroll direction and lines them up from index 0.
    /// </summary>
    public void SortBasedOnScrollMovement()
    {
        CacheScrollView();
        List<Transform> list = NGUITools.Children(transform, hideInactive);
        mChildren = Horizontal ? list.OrderBy(t => t.localPosition.x).ToList() : list.OrderByDescending(t => t.localPosition.y).ToList();
        for (int i = 0; i < mChildren.Count; i++)
        {
            Transform t = mChildren[i];
            t.localPosition = Horizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
            UpdateItem(t, i);
        }
    }

    /// <summary>
    /// Moves the items beyond half the items' span from the view's centre to the other end, within
    /// minIndex..maxIndex (no limit when they are equal).
    /// </summary>
    public virtual void WrapContent()
    {
        if (mScroll == null)
        {
            CacheScrollView();
        }
        if (mChildren == null)
        {
            mChildren = NGUITools.Children(transform, hideInactive);
        }
        mChildren.RemoveAll(t => t == null);
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3 center = Vector3.zero;
        if (panel != null)
        {
            Vector4 r = panel.finalClipRegion;
            center = transform.InverseTransformPoint(panel.transform.TransformPoint(new Vector3(r.x, r.y, 0f)));
        }
        bool horizontal = Horizontal;
        float extents = itemSize * mChildren.Count * 0.5f, span = extents * 2f;
        for (int i = 0; i < mChildren.Count; i++)
        {
            Transform t = mChildren[i];
            Vector3 pos = t.localPosition;
            float distance = horizontal ? pos.x - center.x : pos.y - center.y;
            float shift = distance < -extents ? span : distance > extents ? -span : 0f;
            if (shift != 0f)
            {
                if (horizontal)
                {
                    pos.x += shift;
                }
                else
                {
                    pos.y += shift;
                }
                int realIndex = Mathf.RoundToInt((horizontal ? pos.x : pos.y) / itemSize);
                if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
                {
                    t.localPosition = pos;
                    UpdateItem(t, i);
                }
            }
            else if (mFirstTime)
            {
                UpdateItem(t, i);
            }
        }
    }

    private void UpdateItem(Transform item, int index)
    {
        if (onInitializeItem != null)
        {
            int realIndex = Mathf.RoundToInt((Horizontal ? item.localPosition.x : item.localPosition.y) / itemSize);
            onInitializeItem(item.gameObject, index, realIndex);
        }
    }
}

/// <summary>
/// NGUI's helper functions used by the scripts.
/// </summary>
public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// A new child object of the parent, at its origin, on its layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    /// <summary>
    /// The depth above every widget under the object.
    /// </summary>
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
        {
            depth = Math.Max(depth, w.depth);
        }
        return depth + 1;
    }

    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        return AddSprite(go, atlas, spriteName, CalculateNextDepth(go));
    }

    /// <summary>
    /// A new child object named "Sprite" with a UISprite of that atlas, sprite and depth.
    /// </summary>
    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName, int depth)
    {
        GameObject child = AddChild(go);
        child.name = "Sprite";
        UISprite sprite = child.AddComponent<UISprite>();
        sprite.depth = depth;
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }

    /// <summary>
    /// Destroys the object; a game object leaves its parent at once.
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj is GameObject go && go != null)
        {
            go.transform.parent = null;
        }
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    /// <summary>
    /// Puts the object's widgets below all others, then renumbers all widget depths from 0.
    /// </summary>
    public static void PushBack(GameObject go)
    {
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
        {
            w.depth -= 1000;
        }
        int i = 0;
        foreach (UIWidget w in UnityEngine.Object.FindObjectsOfType<UIWidget>().OrderBy(w => w.depth).ToList())
        {
            w.depth = i++;
        }
    }

    internal static List<Transform> Children(Transform parent, bool activeOnly)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform t = parent.GetChild(i);
            if (t != null && (!activeOnly || t.gameObject.activeSelf))
            {
                list.Add(t);
            }
        }
        return list;
    }

    /// <summary>
    /// Sorting 1: by name; 2: left to right; 3: top to bottom (UIGrid/UITable numbering).
    /// </summary>
    internal static List<Transform> Sort(List<Transform> list, int sorting)
    {
        switch (sorting)
        {
            case 1: return list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
            case 2: return list.OrderBy(t => t.localPosition.x).ToList();
            case 3: return list.OrderByDescending(t => t.localPosition.y).ToList();
            default: return list;
        }
    }
}

/// <summary>
/// NGUI's geometry helpers used by the scripts.
/// </summary>
public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans, false);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false);
    }

    /// <summary>
    /// The box around all widgets under content (enabled ones unless considerInactive), in relativeTo's space.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        if (relativeTo != null && content != null)
        {
            foreach (UIWidget w in content.gameObject.GetComponentsInChildren<UIWidget>(considerInactive))
            {
                if (!considerInactive && !w.enabled)
                {
                    continue;
                }
                w.GetCorners(relativeTo, out Vector3 a, out Vector3 b);
                min = any ? Vector3.Min(min, a) : a;
                max = any ? Vector3.Max(max, b) : b;
                any = true;
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    /// <summary>
    /// The offset that moves the rectangle (minRect..maxRect) inside the area (minArea..maxArea).
    /// </summary>
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        Vector2 offset = Vector2.zero;
        float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
        float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
        if (contentX > areaX)
        {
            minArea.x -= contentX - areaX;
            maxArea.x += contentX - areaX;
        }
        if (contentY > areaY)
        {
            minArea.y -= contentY - areaY;
            maxArea.y += contentY - areaY;
        }
        if (minRect.x < minArea.x)
        {
            offset.x += minArea.x - minRect.x;
        }
        if (maxRect.x > maxArea.x)
        {
            offset.x -= maxRect.x - maxArea.x;
        }
        if (minRect.y < minArea.y)
        {
            offset.y += minArea.y - minRect.y;
        }
        if (maxRect.y > maxArea.y)
        {
            offset.y -= maxRect.y - maxArea.y;
        }
        return offset;
    }
}
