// What the scene builders share: a scene's objects are made asleep, linked, then woken together as a loaded
// scene's are; prefabs wait under an inactive root, as assets the engine would hold outside the scene.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Makes a scene's objects: Obj makes an object (asleep at the root, or under a parent), Add puts a component on
/// it, Prefab makes a template outside the scene; Wake fills every component's linked fields still empty with
/// blank placeholders (PrefabBuilder) and wakes the scene's root objects in the order they were made.
/// </summary>
public static class SceneKit
{
    public const int Phys1 = 8, GroundBouncer = 9, EditorCellLayer = 10, Grass = 11;

    private static readonly List<GameObject> roots = new List<GameObject>();
    private static readonly List<KeyValuePair<Component, JObject>> toFill = new List<KeyValuePair<Component, JObject>>();
    private static GameObject prefabs;

    /// <summary>
    /// A new object at the local point; at the root it stays asleep until Wake.
    /// </summary>
    public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, int layer = 0, string tag = null)
    {
        var go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            roots.Add(go);
        }
        else
        {
            go.transform.parent = parent;
        }
        go.layer = layer;
        if (tag != null)
        {
            go.tag = tag;
        }
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    /// <summary>
    /// A template under the inactive prefabs root: Instantiate gives live copies, the template itself never wakes.
    /// </summary>
    public static GameObject Prefab(string name, int layer = 0, string tag = null)
    {
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
        }
        return Obj(name, prefabs.transform, 0f, 0f, layer, tag);
    }

    public static T Add<T>(GameObject go, string spec = null) where T : Component
    {
        return (T)Add(go, typeof(T), spec);
    }

    /// <summary>
    /// Adds the component; its empty linked fields are filled at Wake from the PrefabBuilder spec (JSON), if any.
    /// </summary>
    public static Component Add(GameObject go, Type type, string spec = null)
    {
        Component c = go.GetComponent(type) ?? go.AddComponent(type);
        toFill.Add(new KeyValuePair<Component, JObject>(c, spec != null ? JObject.Parse(spec) : null));
        return c;
    }

    public static BoxCollider2D Box(GameObject go, float w, float h)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        return box;
    }

    /// <summary>
    /// A collider InputManager finds for the object's InputSink.
    /// </summary>
    public static InputSink Sink(GameObject go, float w, float h)
    {
        go.AddComponent<BoxCollider>().size = new Vector3(w, h, 1f);
        return go.GetComponent<InputSink>() ?? go.AddComponent<InputSink>();
    }

    /// <summary>
    /// The target of a tutorial stage on the object, which its arrow points at; the stage ends when the player does
    /// what the arrow shows (the caller passes that event's subscription).
    /// </summary>
    public static TutorialTarget Tutorial(GameObject go, string stage, Action<Action> onDone)
    {
        var target = go.AddComponent<TutorialTarget>();
        target.Name = stage;
        target.ArrowAttentedObject = go;
        onDone(() =>
        {
            if (target.Active)
            {
                target.Finish();
            }
        });
        return target;
    }

    /// <summary>
    /// The scene's own layer with its camera (world units are the reference screen's pixels).
    /// </summary>
    public static SceneLayer Layer(string name, int layer)
    {
        GameObject cameraObject = Obj("Main Camera", null, 0f, 0f, layer, "MainCamera");
        cameraObject.transform.position = new Vector3(0f, 0f, -100f);
        var camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = EngineHost.ScreenHeight / 2f;
        SceneLayer scene = Add<SceneLayer>(Obj(name, null, 0f, 0f, layer));
        scene.type = SceneLayer.LayerType.Scene;
        scene.mainCamera = camera;
        return scene;
    }

    /// <summary>
    /// Fills the linked fields left empty and wakes the scene (Awake and OnEnable now, Start in the next frame).
    /// </summary>
    public static void Wake()
    {
        foreach (KeyValuePair<Component, JObject> pair in toFill)
        {
            PrefabBuilder.Fill(pair.Key, pair.Value, 1);
        }
        toFill.Clear();
        GameObject[] list = roots.ToArray();
        roots.Clear();
        prefabs = null;
        foreach (GameObject go in list)
        {
            if (go != null)
            {
                go.SetActive(true);
            }
        }
    }
}
