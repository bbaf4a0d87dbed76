/*
 * Holds the level's effect prefabs and hands out pooled instances of them through a static
 * Instance set in Awake. Start places one copy of most effect prefabs under this transform, adding
 * bonus effects only when the player's level has unlocked that bonus. It then builds pools: petals
 * in a PoolManagerEx added to the top-most scene layer, and score labels, match effects and bounce
 * scores in poolManager. When the level's fade is hidden the copies are deactivated, and when the
 * level ends the petal pool and its manager are removed.
 */
using UnityEngine;

public class EffectsContainer: MonoBehaviourEx
{
    /// <summary>
    /// Set in Awake and reset to null in OnDestroy, so Instance is null before Awake runs and after
    /// this object is destroyed.
    /// </summary>
    protected static EffectsContainer instance = null;
    public static EffectsContainer Instance
    {
        get { 
            return instance; 
        }
    }

    public 	PoolManagerEx       poolManager;
    /// <summary>
    /// Created in Start and destroyed in OnLevelEnding, so petals can be pooled only between those
    /// two calls.
    /// </summary>
    private PoolManagerEx       poolManagerTopLayer;

    public MatchEffect[]        matchEffect;
    /// <summary>
    /// Applied to each element of matchEffect separately: each prefab gets its own pool of this
    /// size.
    /// </summary>
    public int 		            matchEffectInitialPoolCount;

    public GameObject 			shockEffect;
    public GameObject 	        matchHameleonEffect;

    public Petal                petalPrefab;
    public int                  petalInitialPoolCount;

    public ScoreLabel           scoreLabelPrefab;
    public int                  scoreInitialPoolCount;

    public ParticleSystem       flowerTail;
    public ParticleSystem       flowerTailRain;
    public ParticleSystem       flowerRainExplosion;
    public ParticleSystem       hameleonTail;
    public ParticleSystem       bubbleTail;
    public ParticleSystem       bubbleTailRain;

    public GameObject           rocketFireFX;
    public GameObject           rocketDestroyFX;

    public ParticleSystem       laserFlash;

    public BounceScore          bounceScorePrefab;
    public int                  bounceScoreInitialPoolCount;

    protected override void Awake()
    {
        base.Awake ();
        instance = this;
    }
    void Start()
    {
        for(int i=0; i<matchEffect.Length; i++)
        {
            // With worldPositionStays false, each copy keeps its local position relative to this
            // transform.
            Instantiate (matchEffect[i].gameObject, transform, false);
        }
        Instantiate (petalPrefab.gameObject, transform, false);
        Instantiate (flowerTail.gameObject, transform, false);
        Instantiate (flowerTailRain.gameObject, transform, false);
        Instantiate (flowerRainExplosion.gameObject, transform, false);
        Instantiate (bubbleTail.gameObject, transform, false);
        Instantiate (bubbleTailRain.gameObject, transform, false);
        Instantiate (bounceScorePrefab.gameObject, transform, false);

        // A bonus's effect is added once the current level reaches availableFromLevel: with
        // availableFromLevel 5, level 5 adds it and level 4 does not.
        if (GameController.Instance.BonusesDatabase.GetBonusByType (BonusType.Hameleon).availableFromLevel <= 
            PlayerController.Instance.PlayerInfo.CurrentLevelNumber) 
        {
            Instantiate(hameleonTail.gameObject, transform, false);
        }

        if (GameController.Instance.BonusesDatabase.GetBonusByType (BonusType.RocketOnStart).availableFromLevel <= 
            PlayerController.Instance.PlayerInfo.CurrentLevelNumber) 
        {
            Instantiate(rocketFireFX, transform, false);
            Instantiate(rocketDestroyFX, transform, false);
        }

        if (GameController.Instance.BonusesDatabase.GetBonusByType (BonusType.Laser).availableFromLevel <= 
            PlayerController.Instance.PlayerInfo.CurrentLevelNumber) 
        {
            Instantiate(laserFlash.gameObject, transform, false);
        }

        //effects will be shown on top most layer
        SceneLayer topLayer = InstancesManager.SceneLayersManager.GetLayer (SceneLayer.LayerType.TopMost);
        // The manager is added to the top-most layer's object, so petals are pooled there rather
        // than under this object.
        poolManagerTopLayer = topLayer.gameObject.AddComponent<PoolManagerEx> ();

        poolManagerTopLayer.CreatePool<Petal> (petalPrefab, petalInitialPoolCount);
        poolManager.CreatePool<ScoreLabel> (scoreLabelPrefab, scoreInitialPoolCount);
        for(int i=0; i<matchEffect.Length; i++)
        {
            poolManager.CreatePool<MatchEffect> (matchEffect[i], matchEffectInitialPoolCount);
        }

        poolManager.CreatePool<BounceScore> (bounceScorePrefab, bounceScoreInitialPoolCount);

        // Each handler unsubscribes itself when it runs, so each fires once; OnDestroy removes
        // both in case the events never come.
        LevelsManager.OnLevelLoadedAndFadeWasHidden += OnLevelLoadedAndFadeWasHidden;
        LevelsManager.OnLevelEnding += OnLevelEnding;
    }

    void OnLevelLoadedAndFadeWasHidden()
    {
        LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
        // Every direct child of this transform at that moment is deactivated, including the copies
        // made in Start.
        for(int i=0; i<transform.childCount; i++)
        {
            transform.GetChild (i).gameObject.SetActive (false);
        }
    }

    public BounceScore CreateBounceScore(Vector3 position)
    {
        return poolManager.PopOrCreate<BounceScore> (bounceScorePrefab, position, Quaternion.identity);
    }

    public ScoreLabel CreateScoreLabel(Vector3 position)
    {
        return poolManager.PopOrCreate<ScoreLabel> (scoreLabelPrefab, position, Quaternion.identity);
    }

    public MatchEffect CreateMatchEffect(int id, Vector3 position)
    {
        // id indexes matchEffect and must lie from 0 to Length - 1, or the array access throws.
        return poolManager.PopOrCreate<MatchEffect> (this.matchEffect[id], position, Quaternion.identity);
    }

    public Petal CreatePetal(Vector3 position)
    {
        return poolManagerTopLayer.PopOrCreate<Petal> (petalPrefab, position, Quaternion.identity);
    }

    void OnLevelEnding()
    {
        LevelsManager.OnLevelEnding -= OnLevelEnding;

        // The petal pool is cleared while its manager still exists, since the manager is destroyed
        // on the next line.
        poolManagerTopLayer.ClearPool<Petal> (petalPrefab);

        Destroy (poolManagerTopLayer);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy ();

        LevelsManager.OnLevelEnding -= OnLevelEnding;
        LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
        instance = null;
    }
}
