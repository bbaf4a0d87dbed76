// The map scene's objects as the scene file would hold them: the map's controller, a marker per level of the
// storyline (level 1's with the first tutorial stage), the characters, the clouds, the promo and free-crystals
// buttons and the tutorial's executer.
using Spine.Unity;
using UnityEngine;
using static SceneKit;

/// <summary>
/// Builds the scene "Map".
/// </summary>
public static class MapScene
{
    /// <summary>
    /// Levels go up the map this far apart, level 1 at the bottom.
    /// </summary>
    public const float FirstLevelY = -450f, LevelStep = 150f;

    /// <summary>
    /// The level whose marker holds a treasure chest.
    /// </summary>
    public const int ChestLevel = 5;

    public static void Build()
    {
        SceneLayer scene = Layer("Scene", 0);
        Transform root = scene.transform;

        int count = GameController.Instance.Storyline.Count;
        for (int n = 1; n <= count; n++)
        {
            Level(root, n, (n % 2 == 0 ? 120f : -120f), FirstLevelY + LevelStep * (n - 1));
        }

        var map = Add<MapController>(Obj("MapController", root));
        map.character = Add<MapCharacter>(Obj("MapCharacter", root, -120f, FirstLevelY + 80f));
        map.badass = Add<MapBadassCharacter>(Obj("MapBadassCharacter", root, -120f, FirstLevelY + 80f));
        Add<SkeletonAnimation>(map.badass.gameObject);

        var clouds = Add<MapCloudGenerator>(Obj("MapCloudGenerator", root, 0f, 300f));
        clouds.CloudCount = 3;
        clouds.Area = new Rect(0f, 0f, 720f, 300f);
        clouds.MinSpeed = 20f;
        clouds.MaxSpeed = 40f;
        clouds.CloudSpritesNames.Add("Cloud1");
        clouds.CloudSpritesNames.Add("Cloud2");
        clouds.CloudPrefab = Prefab("Cloud");
        var cloud = Add<MapCloud>(clouds.CloudPrefab);
        cloud.CloudSprite = Add<tk2dSprite>(Obj("CloudSprite", clouds.CloudPrefab.transform));
        Add<ParallaxObject>(cloud.CloudSprite.gameObject);

        Add<GarreTiaButton>(Obj("GarreTiaButton", root, -300f, 560f)).gameObject.AddComponent<BoxCollider>().size = new Vector3(80f, 80f, 1f);
        Add<FreeCrystalsButton>(Obj("FreeCrystalsButton", root, 300f, 560f)).gameObject.AddComponent<BoxCollider>().size = new Vector3(80f, 80f, 1f);
        Add<TutorialControllerExecuter>(Obj("TutorialControllerExecuter", root));
        Wake();
    }

    /// <summary>
    /// A level's marker, named by its number: icon, stars, number, lock, the friend's avatar in its frame, the
    /// villain's stench and the bubbles of bubble levels; a treasure chest on ChestLevel's marker only.
    /// </summary>
    private static void Level(Transform root, int number, float x, float y)
    {
        GameObject go = Obj(number.ToString(), root, x, y);
        Sink(go, 100f, 100f);
        var level = Add<LevelSelector>(go, number == ChestLevel ? null : "{'values':{'chest':null}}");
        if (number == ChestLevel)
        {
            level.chest = Obj("Chest", go.transform, 50f, -40f);
            Add<tk2dSprite>(level.chest);
        }
        level.icon = Add<tk2dSprite>(Obj("Icon", go.transform));
        Add<VisibilityTrigger>(level.icon.gameObject);
        level.avatar = Add<tk2dSprite>(Obj("Avatar", Obj("AvatarFrame", go.transform).transform));
        level.stenchPos = Obj("StenchPos", go.transform, 0f, 60f).transform;
        level.stench = Prefab("Stench" + number);
        level.bubbles = Obj("Bubbles", go.transform);
        Add<SkeletonAnimation>(level.bubbles);
        if (number == 1)
        {
            // A new player's first step: the arrow shows level 1, whose tap ends it.
            Tutorial(go, "Welcome", done => go.GetComponent<InputSink>().OnUp += sender => done());
        }
        var unlock = Add<UnlockAnimation>(go);
        unlock.lockIcon = Obj("Lock", go.transform);
        unlock.lockIcon.SetActive(false);
    }
}
