using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Shortcuts over objects, vectors, collections and widgets used throughout the game.
/// </summary>
public static class Extensions
{
    #region Components of an object

    public static InputSink InputSink(this GameObject go)
    {
        return go.GetComponent<InputSink>();
    }

    public static InputSink AddInputSinkIfNeeded(this GameObject go)
    {
        return go.GetComponent<InputSink>() ?? go.AddComponent<InputSink>();
    }

    public static tk2dBaseSprite Sprite(this GameObject go)
    {
        return go.GetComponent<tk2dBaseSprite>();
    }

    public static tk2dTextMesh Text(this GameObject go)
    {
        return go.GetComponent<tk2dTextMesh>();
    }

    public static UIWidget UIWidget(this GameObject go)
    {
        return go.GetComponent<UIWidget>();
    }

    public static UISprite UISprite(this GameObject go)
    {
        return go.GetComponent<UISprite>();
    }

    public static UILabel UILabel(this GameObject go)
    {
        return go.GetComponent<UILabel>();
    }

    /// <summary>
    /// The panel holding the object (its own or a parent's).
    /// </summary>
    public static UIPanel UIPanel(this GameObject go)
    {
        return InParents<UIPanel>(go);
    }

    /// <summary>
    /// The UI root above the object, or null when it is not UI.
    /// </summary>
    public static UIRoot UIRoot(this GameObject go)
    {
        return InParents<UIRoot>(go);
    }

    /// <summary>
    /// The window the object belongs to.
    /// </summary>
    public static ViewController ViewController(this GameObject go)
    {
        return InParents<ViewController>(go);
    }

    /// <summary>
    /// The scene layer the object is in; the scene's own layer when it is in none.
    /// </summary>
    public static SceneLayer SceneLayer(this GameObject go)
    {
        return InParents<SceneLayer>(go) ?? InstancesManager.SceneLayersManager.SceneLayer;
    }

    private static T InParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null)
                return c;
        }
        return null;
    }

    /// <summary>
    /// Puts the object and its children into its scene layer's object layer.
    /// </summary>
    public static void SetSceneLayerRecursively(this GameObject go)
    {
        LayerHelper.SetLayerRecursive(go, go.SceneLayer().gameObject.layer);
    }

    #endregion

    #region Vectors and transforms

    public static Vector2 ToVector2(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static Vector3 ToVector3(this Vector2 v)
    {
        return new Vector3(v.x, v.y, 0f);
    }

    public static Vector3 Z(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 Round(this Vector3 v)
    {
        return Round(v, true);
    }

    /// <summary>
    /// Rounds x and y to whole units, and z too when asked.
    /// </summary>
    public static Vector3 Round(this Vector3 v, bool includeZ)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), includeZ ? Mathf.Round(v.z) : v.z);
    }

    /// <summary>
    /// The point seen by camera from at the same place of the screen through camera to.
    /// </summary>
    public static Vector3 CamToCam_ConvertPosition(this Vector3 position, Camera from, Camera to)
    {
        return CamToCam_ConvertPosition(position, from, to, position.z);
    }

    public static Vector3 CamToCam_ConvertPosition(this Vector3 position, Camera from, Camera to, float z)
    {
        Vector3 world = to.ScreenToWorldPoint(from.WorldToScreenPoint(position));
        return new Vector3(world.x, world.y, z);
    }

    /// <summary>
    /// Puts the transform under parent at the parent's origin, unrotated and unscaled.
    /// </summary>
    public static void Reset(this Transform t, Transform parent)
    {
        t.parent = parent;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    /// <summary>
    /// Bounds of the widgets under the transform, in its space.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(this Transform t)
    {
        return NGUIMath.CalculateRelativeWidgetBounds(t);
    }

    #endregion

    #region Collections

    public static List<T> CloneList<T>(this List<T> list)
    {
        return new List<T>(list);
    }

    public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dict)
    {
        return new Dictionary<TKey, TValue>(dict);
    }

    public static List<TValue> DictionaryValueToList<TKey, TValue>(this Dictionary<TKey, TValue> dict)
    {
        return new List<TValue>(dict.Values);
    }

    /// <summary>
    /// The first pair, or the default pair when there is none.
    /// </summary>
    public static KeyValuePair<TKey, TValue> _First<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
    {
        return source.FirstOrDefault();
    }

    #endregion

    #region Sprites, texts and widgets

    public static void SetAlpha(this tk2dBaseSprite sprite, float alpha)
    {
        Color c = sprite.color;
        c.a = alpha;
        sprite.color = c;
    }

    public static void SetAlpha(this tk2dTextMesh text, float alpha)
    {
        Color c = text.color;
        c.a = alpha;
        text.color = c;
    }

    public static void ZeroAlpha(this tk2dTextMesh text)
    {
        text.SetAlpha(0f);
    }

    /// <summary>
    /// Makes every sprite, text and widget of the object and its children transparent.
    /// </summary>
    public static void ZeroAlpha(this GameObject go)
    {
        foreach (tk2dBaseSprite s in go.GetComponentsInChildren<tk2dBaseSprite>(true))
            s.SetAlpha(0f);
        foreach (tk2dTextMesh t in go.GetComponentsInChildren<tk2dTextMesh>(true))
            t.SetAlpha(0f);
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
            w.alpha = 0f;
    }

    /// <summary>
    /// One sprite pixel to one screen pixel: the sprite's scale back to one (keeping its mirroring
    /// when asked).
    /// </summary>
    public static void MakePixelPerfect(this tk2dBaseSprite sprite, bool keepSign)
    {
        Vector3 s = sprite.scale;
        sprite.scale = keepSign ? new Vector3(Mathf.Sign(s.x), Mathf.Sign(s.y), 1f) : Vector3.one;
    }

    /// <summary>
    /// Scales the sprite to cover the whole screen of its camera.
    /// </summary>
    public static void MakeFullScreen(this tk2dBaseSprite sprite)
    {
        MakeFullScreen(sprite, new Vector2(Screen.width, Screen.height));
    }

    /// <summary>
    /// Scales the sprite to cover an area of the given screen pixels, keeping its proportions.
    /// </summary>
    public static void MakeFullScreen(this tk2dBaseSprite sprite, Vector2 screenArea)
    {
        Camera cam = sprite.viewCamera ?? sprite.gameObject.SceneLayer().mainCamera;
        Vector3 size = sprite.CurrentSprite.size;
        if (cam == null || size.x == 0f || size.y == 0f)
            return;
        Vector3 a = cam.ScreenToWorldPoint(Vector3.zero);
        Vector3 b = cam.ScreenToWorldPoint(new Vector3(screenArea.x, screenArea.y, 0f));
        float k = Mathf.Max(Mathf.Abs(b.x - a.x) / size.x, Mathf.Abs(b.y - a.y) / size.y);
        sprite.scale = new Vector3(k, k, 1f);
    }

    /// <summary>
    /// Adds a darker copy of the sprite under it, shifted by offset.
    /// </summary>
    public static void CreateShadow(this UISprite sprite, Vector3 offset)
    {
        var go = new GameObject(sprite.name + " shadow");
        go.transform.parent = sprite.transform.parent;
        go.transform.localPosition = sprite.transform.localPosition + offset;
        go.transform.localScale = sprite.transform.localScale;
        UISprite shadow = go.AddComponent<UISprite>();
        shadow.atlas = sprite.atlas;
        shadow.spriteName = sprite.spriteName;
        shadow.SetDimensions(sprite.width, sprite.height);
        shadow.depth = sprite.depth - 1;
        shadow.color = new Color(0f, 0f, 0f, 0.5f * sprite.alpha);
    }

    /// <summary>
    /// Adds the skin's parts to the skeleton's current skin.
    /// </summary>
    public static void AddSkin(this SkeletonAnimation skeleton, string skinName)
    {
        Skeleton s = skeleton.Skeleton;
        if (s.Skin == null)
            s.SetSkin(new Skin("combined"));
        s.Skin.AddSkin(s.Data.FindSkin(skinName));
        s.SetSlotsToSetupPose();
    }

    #endregion
}
