// The game scene's objects as the scene file would hold them: the game, the gun, the boards, the factory with a
// template for every ball kind, effects, tracers, characters, monitors, the bot, the camera and the walls.
using System;
using Spine.Unity;
using UnityEngine;
using static SceneKit;

/// <summary>
/// Builds the scene "Game" (and, for the level editor, the same play field).
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Where the gun stands and where the boards turn, in world units (the reference screen's pixels, origin at
    /// its centre).
    /// </summary>
    public static readonly Vector2 GunPosition = new Vector2(0f, -470f), BoardCentre = new Vector2(0f, 200f);

    private const int IgnoredByTracers = (1 << GroundBouncer) | (1 << EditorCellLayer) | (1 << Grass);

    /// <summary>
    /// Wake runs between building and AddSpellEvent, so the spell event is added only once the
    /// woken scene is live. EditorScene.Build keeps the same order.
    /// </summary>
    public static void Build()
    {
        BuildField();
        Wake();
        AddSpellEvent();
    }

    /// <summary>
    /// Makes the play field asleep (the caller wakes it).
    /// </summary>
    public static MPGame BuildField()
    {
        SceneLayer scene = Layer("Scene", Phys1);
        Camera camera = scene.mainCamera;
        Transform root = scene.transform;

        // Walls are 40 units thick around the field. Top and Ground sit at y ±660, and the sides
        // at x ±380, so their inner faces are at ±640 and ±360. Only the top wall's collider is
        // kept, for MPGame.topBorder. The ground is tagged "KillZone" rather than "Border".
        BoxCollider2D top = Wall("Top", root, 0f, 660f, 800f, 40f, "Border");
        Wall("Left", root, -380f, 0f, 40f, 1400f, "Border");
        Wall("Right", root, 380f, 0f, 40f, 1400f, "Border");
        Wall("Ground", root, 0f, -660f, 800f, 40f, "KillZone");

        // Both boards share BoardCentre. The top board sits one unit lower on z (-1 against 0), so
        // the two overlap in x and y and differ only in depth.
        NewBoard("MainBoard", root, Board.BoardType.Main, 0f);
        NewBoard("TopBoard", root, Board.BoardType.Top, -1f);
        Add<BoardsController>(Obj("BoardsController", root));
        BuildFactory(root);
        BuildEffects(root);

        // The villain is built before the gun because BuildGun takes it. The StenchTarget works
        // out to (0 - 90, -470 - 40) = (-90, -510). That is the gun's own (-90, -40) offset, where
        // the next shell, SwapBalls, Stench and StenchShowing sit.
        BadassGuy badass = Add<BadassGuy>(Obj("BadassGuy", root, 200f, -330f, Phys1));
        Add<SkeletonAnimation>(badass.gameObject);
        badass.stenchBall = Add<ParticleSystem>(Obj("StenchBall", badass.transform));
        badass.shotTarget = Obj("StenchTarget", root, GunPosition.x - 90f, GunPosition.y - 40f);

        Gun gun = BuildGun(root, badass);
        MainCharacter character = Add<MainCharacter>(Obj("MainCharacter", root, 170f, -500f, Phys1));
        Add<SkeletonAnimation>(character.gameObject);

        // The tracers receive the IgnoredByTracers layer mask as their ignoreLayers. Only the aim
        // tracer gets a dot template, an AimDot child with a sprite.
        var tracer = Add<AimTracer>(Obj("AimTracer", root));
        tracer.aimDotTemplate = Obj("AimDot", tracer.transform);
        Add<tk2dSprite>(tracer.aimDotTemplate);
        tracer.ignoreLayers = IgnoredByTracers;
        var laser = Add<LaserTracer>(Obj("LaserTracer", root));
        laser.ignoreLayers = IgnoredByTracers;

        GameObject gameObject = Obj("Game", root);
        // MPGame and AchieveQuickShooterTimerController share the one "Game" object. MPGame is
        // given the camera, gun, character, villain, top wall and screenshot makers built above.
        var game = Add<MPGame>(gameObject);
        Add<AchieveQuickShooterTimerController>(gameObject);
        game.mCamera = camera;
        game.gun = gun;
        game.mainCharacter = character;
        game.badass = badass;
        game.topBorder = top;
        game.backgrounds = Obj("Backgrounds", root);
        // The cast is sound because Screenshots creates its component from the type passed in,
        // here ScreenShotMainMaker.
        game.screenshotMaker = Screenshots(root, "ScreenshotMaker", typeof(ScreenShotMainMaker), "screenshot");
        ((ScreenShotMainMaker)game.screenshotMaker).mainCharacter = character.gameObject;
        var photo = (ScreenShotAdditionalInfo)Screenshots(root, "AdditionalInfoScreenshotMaker", typeof(ScreenShotAdditionalInfo), "photo");
        // Three screenshot makers result. The main one writes "screenshot". The additional-info
        // one writes "photo" and holds the alpha maker, which writes "photo-alpha".
        photo.alphaScreen = Screenshots(root, "AlphaScreenshotMaker", typeof(ScreenshotMaker), "photo-alpha");
        game.additionalInfoScreenshotMaker = photo;
        game.flowersColors = ScriptableObject.CreateInstance<FlowersColorsTable>();
        // The table holds five flower colours, index 0 being magenta (1, 0, 1), plus green for the
        // special flower.
        game.flowersColors.colors = new[] { new Color(1f, 0f, 1f), Color.yellow, Color.blue, Color.red, Color.white };
        game.flowersColors.specialFlower = Color.green;

        GameObject track = Obj("TrackController", root);
        Add<TrackController>(track);
        Add<TutorialControllerExecuter>(track);
        // The stages after the welcome: a shot ends the aiming one, a swap the swapping one.
        Tutorial(gun.gameObject, "Aim", done => gun.OnShoot += ball => done());
        Tutorial(gun.swapBallsInputSink.gameObject, "Swap", done => gun.OnSwap += () => done());
        // The monitor object is named after its type, "CarouselMonitor", and its button child
        // becomes "BonusCarousel".
        Monitor<CarouselMonitor>(root, BonusType.Carousel);
        Add<Bot>(Obj("Bot", root));
        // The game's parent is the scene layer's transform, which EditorScene.Build reads back as
        // the root for its own objects.
        return game;
    }

    /// <summary>
    /// The villain's "opening" raises its spell event halfway (the animation data the artists would key).
    /// </summary>
    public static void AddSpellEvent()
    {
        // Every villain in the scene gets the change. Each gets one "cast" event at 1.25 s of a
        // 2.5 s "opening", which is halfway; events already on the animation stay.
        foreach (BadassGuy badass in UnityEngine.Object.FindObjectsOfType<BadassGuy>())
        {
            Spine.Animation opening = badass.GetComponent<SkeletonAnimation>().Skeleton.Data.FindAnimation("opening");
            opening.Duration = 2.5f;
            opening.Events.Add(new Spine.Event(1.25f, new Spine.EventData("cast")));
        }
    }

    private static BoxCollider2D Wall(string name, Transform root, float x, float y, float w, float h, string tag)
    {
        return Box(Obj(name, root, x, y, Phys1, tag), w, h);
    }

    private static void NewBoard(string name, Transform root, Board.BoardType type, float z)
    {
        // Obj places the board at BoardCentre. The local position is then set again to add the
        // board's z while keeping x and y.
        GameObject go = Obj(name, root, BoardCentre.x, BoardCentre.y, Phys1);
        go.transform.localPosition = new Vector3(BoardCentre.x, BoardCentre.y, z);
        // A kinematic body follows script-driven moves and is not pushed by collisions. The
        // colliders of its child objects join this body.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        // Only the top board fades in, and its Order of 1 applies to that effect.
        if (type == Board.BoardType.Top)
        {
            // The top board (dark sectors, no anchor) fades in after the main board has grown.
            Add<BoardAlphaAppearEffect>(go).Order = 1;
        }
        Add<Board>(go).type = type;
    }

    private static Gun BuildGun(Transform root, BadassGuy badass)
    {
        GameObject go = Obj("Gun", root, GunPosition.x, GunPosition.y, Phys1);
        var gun = Add<Gun>(go);
        gun.badass = badass;
        gun.gunTransform = Obj("GunTransform", go.transform).transform;
        gun.shellMountPoint = Obj("ShellMountPoint", gun.gunTransform).transform;
        gun.nextShellMountPoint = Obj("NextShellMountPoint", go.transform, -90f, -40f).transform;
        // The 80 x 80 SwapBalls sink lies exactly over the next-shell mount, so a touch on the
        // waiting ball reaches the swap handler.
        gun.swapBallsInputSink = Sink(Obj("SwapBalls", go.transform, -90f, -40f), 80f, 80f);
        gun.rabbit = Add<SkeletonAnimation>(Obj("Rabbit", go.transform, -90f, -60f));
        Add<RabbitCustomizator>(gun.rabbit.gameObject);
        gun.stench = Add<ParticleSystem>(Obj("Stench", go.transform, -90f, -40f));
        gun.stenchShowing = Add<ParticleSystem>(Obj("StenchShowing", go.transform, -90f, -40f));
        Add<ParticlesMonitor>(gun.stenchShowing.gameObject);
        gun.ammoCounter = Add<tk2dTextMesh>(Obj("AmmoCounter", go.transform, 0f, -70f));
        return gun;
    }

    #region Ball templates

    private static void BuildFactory(Transform root)
    {
        var factory = Add<BallsFactory>(Obj("BallsFactory", root));
        factory.ballTemplate = Ball("Ball", null);
        factory.fixedBallTemplate = Ball("FixedBall", typeof(FixedBall));
        // The colliders argument is a count of identical circles stacked at the ball's centre:
        // four for TargetBall3 and seven for TargetBall7. Each gets a spec naming its bubble cell.
        factory.targetBall3Template = Ball("TargetBall3", typeof(TargetBall), 4, Hostages("BubbleCell3"));
        factory.targetBall7Template = Ball("TargetBall7", typeof(TargetBall), 7, Hostages("BubbleCell7"));
        factory.mushroomBallTemplate = Ball("MushroomBall", typeof(MushroomBall));
        factory.spiderBallTemplate = Ball("SpiderBall", typeof(SpiderBall));
        // The spider's Vision child gets a SkeletonAnimation as well as the sprite and animator
        // Ball gives every vision.
        Add<SkeletonAnimation>(factory.spiderBallTemplate.transform.Find("Vision").gameObject);
        factory.bubbleBallTemplate = Ball("BubbleBall", typeof(BubbleBall), 1,
            "{'fields':{'boomAnimation':{'name':'Boom','active':false,'components':['tk2dSprite','tk2dSpriteAnimator']}}}");
        factory.magicBallTemplate = Ball("MagicBall", typeof(MagicBall));
        // The magic ball's ParticleSystem sits on the ball object itself, not on its vision child.
        Add<ParticleSystem>(factory.magicBallTemplate);
        factory.darkSectorBallTemplate = Ball("DarkSectorBall", typeof(DarkSectorBall));
        factory.fieldOfForceTemplate = Ball("FieldOfForceBall", typeof(FieldOfForceBall));
        factory.bonusContainerTemplate = Ball("BonusContainerBall", typeof(BonusContainerBall));
        // Overlays come in three forms: Ice and IceDouble get IceCrashParticles with an effect
        // spec, Oduvan gets only an animator, and FieldOfForceAnimation, given null, keeps just
        // its sprite.
        factory.iceTemplate = Overlay("Ice", typeof(IceCrashParticles));
        factory.iceDoubleTemplate = Overlay("IceDouble", typeof(IceCrashParticles));
        factory.oduvanTemplate = Overlay("Oduvan", typeof(tk2dSpriteAnimator));
        factory.fieldOfForceAnimationTemplate = Overlay("FieldOfForceAnimation", null);
    }

    private static string Hostages(string ballType)
    {
        // The spec sets ballType to the text given and lists three hostages: Bee, Sheep and
        // Parrot. The ball type is spliced in as it stands, so it must contain no single quote.
        return "{'values':{'ballType':'" + ballType + "'},'fields':{'hostages':{'items':[{'values':{'type':'Bee'}},"
            + "{'values':{'type':'Sheep'}},{'values':{'type':'Parrot'}}]}}}";
    }

    /// <summary>
    /// A ball template: tagged "Ball", circle colliders of the ball's radius, a vision child (sprite, animator,
    /// shadow) and the ball's component (none for the plain ball that flowers and boosters are added to).
    /// </summary>
    private static GameObject Ball(string name, Type ballType, int colliders = 1, string spec = null)
    {
        GameObject go = Prefab(name, Phys1, "Ball");
        for (int i = 0; i < colliders; i++)
        {
            // With radius 24, one ball spans 48 world units, or reference pixels.
            go.AddComponent<CircleCollider2D>().radius = 24f;
        }
        GameObject vision = Obj("Vision", go.transform);
        var link = Add<BallVisionLink>(vision);
        link.sprite = Add<tk2dSprite>(vision);
        Animator(vision);
        GameObject shadow = Obj("Shadow", vision.transform);
        Add<tk2dSprite>(shadow);
        link.shadow = Add<Shadow>(shadow);
        // A null type leaves the plain "Ball" template without a ball component; only FixedBall
        // and the others get one, with the spec.
        if (ballType != null)
        {
            Add(go, ballType, spec);
        }
        return go;
    }

    private static GameObject Overlay(string name, Type type)
    {
        GameObject go = Prefab(name);
        Add<tk2dSprite>(go);
        // tk2dSpriteAnimator is a marker here and not a component added through Add. It gets the
        // eight-frame default clip. Any other non-null type is added with the ParticleSystem
        // effect spec.
        if (type == typeof(tk2dSpriteAnimator))
        {
            Animator(go);
        }
        else if (type != null)
        {
            Add(go, type, "{'fields':{'effect':{'components':['ParticleSystem','ParticlesMonitor']}}}");
        }
        return go;
    }

    /// <summary>
    /// A sprite animator whose default clip has the frames the game picks random start frames from.
    /// </summary>
    private static void Animator(GameObject go)
    {
        // The clip has eight frames with sprite ids 0 to 7, one per frame.
        var clip = new tk2dSpriteAnimationClip { name = "default", frames = new tk2dSpriteAnimationFrame[8] };
        for (int i = 0; i < clip.frames.Length; i++)
        {
            clip.frames[i] = new tk2dSpriteAnimationFrame { spriteId = i };
        }
        go.AddComponent<tk2dSpriteAnimator>().Library.clips.Add(clip);
    }

    #endregion

    private static void BuildEffects(Transform root)
    {
        var effects = Add<EffectsContainer>(Obj("EffectsContainer", root));
        effects.poolManager = Add<PoolManagerEx>(Obj("Pool", effects.transform));
        // There are five match effect prefabs, named MatchEffect1 to MatchEffect5 from index i +
        // 1.
        effects.matchEffect = new MatchEffect[5];
        for (int i = 0; i < effects.matchEffect.Length; i++)
        {
            effects.matchEffect[i] = Add<MatchEffect>(Prefab("MatchEffect" + (i + 1)));
        }
        effects.petalPrefab = Add<Petal>(Prefab("Petal"));
        effects.scoreLabelPrefab = Add<ScoreLabel>(Text(Prefab("ScoreLabel")));
        effects.bounceScorePrefab = Add<BounceScore>(Text(Prefab("BounceScore")));
        // Each of the four pools starts with two instances: match effects, petals, score labels
        // and bounce scores.
        effects.matchEffectInitialPoolCount = effects.petalInitialPoolCount = 2;
        effects.scoreInitialPoolCount = effects.bounceScoreInitialPoolCount = 2;
        effects.shockEffect = Prefab("ShockEffect");
        Add<ParticleSystem>(effects.shockEffect);
        effects.matchHameleonEffect = Prefab("MatchHameleonEffect");
        effects.rocketFireFX = Prefab("RocketFireFX");
        effects.rocketDestroyFX = Prefab("RocketDestroyFX");
        effects.flowerTail = Add<ParticleSystem>(Prefab("FlowerTail"));
        effects.flowerTailRain = Add<ParticleSystem>(Prefab("FlowerTailRain"));
        effects.flowerRainExplosion = Add<ParticleSystem>(Prefab("FlowerRainExplosion"));
        effects.hameleonTail = Add<ParticleSystem>(Prefab("HameleonTail"));
        effects.bubbleTail = Add<ParticleSystem>(Prefab("BubbleTail"));
        effects.bubbleTailRain = Add<ParticleSystem>(Prefab("BubbleTailRain"));
        effects.laserFlash = Add<ParticleSystem>(Prefab("LaserFlash"));
    }

    private static GameObject Text(GameObject go)
    {
        Add<tk2dTextMesh>(go);
        return go;
    }

    /// <summary>
    /// A screenshot maker asleep until a shot is asked for, rendering through the camera on its own object into a
    /// new image saved as persistentDataPath/FILE.png.
    /// </summary>
    private static ScreenshotMaker Screenshots(Transform root, string name, Type type, string file)
    {
        GameObject go = Obj(name, root);
        // The object is deactivated before any component goes on, so the maker and its camera stay
        // idle until something activates it.
        go.SetActive(false);
        var maker = (ScreenshotMaker)Add(go, type);
        maker.screenshotCamera = go.AddComponent<Camera>();
        // The render target is 512 x 512 with a 24-bit depth buffer, and textureSize repeats the
        // same size in floats.
        maker.screenshotCamera.targetTexture = new RenderTexture(512, 512, 24);
        maker.textureSize = new Vector2(512f, 512f);
        maker.clearOldImage = true;
        maker.fileName = file;
        return maker;
    }

    /// <summary>
    /// A booster monitor with the button of its booster.
    /// </summary>
    private static T Monitor<T>(Transform root, BonusType bonus) where T : MonoBehaviour
    {
        GameObject go = Obj(typeof(T).Name, root);
        // Both the monitor and its button get a 3D BoxCollider of default size, unlike the 2D
        // colliders of the play field.
        go.AddComponent<BoxCollider>();
        GameObject button = Obj("Bonus" + bonus, go.transform);
        button.AddComponent<BoxCollider>();
        Add<UISprite>(button);
        Add<BonusExecutor>(button).bonusType = bonus;
        UIButton uiButton = Add<UIButton>(button);
        // Reflection fills T's public "bonusButton" field with the new UIButton, so T must declare
        // it. The return reads back that same component.
        typeof(T).GetField("bonusButton").SetValue(Add<T>(go), uiButton);
        return go.GetComponent<T>();
    }
}
