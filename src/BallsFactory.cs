/*
 * Unity component that acts as a scene-wide factory for ball and obstacle objects, cloning prefab
 * templates assigned in the inspector. Callers reach it through the static Instance, which is set
 * in Awake and cleared in OnDestroy, so it is only usable while the factory object is alive. Most
 * methods hand each clone to SceneLayer.AddNewGameObject and return the clone's specific
 * component. Flower, special flower and non-magic bonus balls are not separate prefabs: they clone
 * the plain ball template through InstantiateBall and add their behaviour component at runtime.
 */
using UnityEngine;

public class BallsFactory : MonoBehaviourEx
{
	public GameObject ballTemplate;
	public GameObject fixedBallTemplate;
	public GameObject targetBall3Template;
	public GameObject targetBall7Template;
	public GameObject mushroomBallTemplate;
	public GameObject spiderBallTemplate;
	public GameObject bubbleBallTemplate;
	public GameObject iceTemplate;
	public GameObject iceDoubleTemplate;
	public GameObject oduvanTemplate;
	public GameObject magicBallTemplate;
	public GameObject darkSectorBallTemplate;
	public GameObject fieldOfForceTemplate;
	public GameObject bonusContainerTemplate;
	public GameObject fieldOfForceAnimationTemplate;

	//---------------------------------------------------------------------------

	public static BallsFactory Instance
	{
		// Returns null before any factory has run Awake and again after it is destroyed, so
		// callers during early startup or scene teardown must check for null.
		get { return instance; }
	}

	//---------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();

		// With more than one factory in the scene, the last one to run Awake wins. The destroy of
		// any factory clears the shared reference.
		instance = this;
	}

	//---------------------------------------------------------------------------

	public GameObject InstantiateBall()
	{
		// Shared base for flower, special flower and non-magic bonus balls, so they are also
		// passed to SceneLayer through this call.
		GameObject result = Instantiate(ballTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result;
	}

	//---------------------------------------------------------------------------

	public FixedBall InstantiateFixedBall()
	{
		GameObject result = Instantiate(fixedBallTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result.GetComponent<FixedBall>();
	}

	//---------------------------------------------------------------------------

	public FlowerBall InstantiateFlowerBall(int flowerId, bool createModel = false)
	{
		GameObject newBall = InstantiateBall();
		// The FlowerBall component is added at runtime, so the plain ball template needs no
		// flower-specific parts.
		FlowerBall flowerBall = newBall.AddComponent<FlowerBall>();
		flowerBall.flowerId = flowerId;
		// When createModel is false, the model field is left as FlowerBall sets it, and the caller
		// is expected to supply one.
		if (createModel)
		{
			flowerBall.model = new LevelModel.FlowerBallModel() { flowerId = flowerId };
		}
		return flowerBall;
	}

	//---------------------------------------------------------------------------

	public SpecialFlowerBall InstantiateSpecialFlowerBall()
	{
		GameObject result = InstantiateBall();
		return result.AddComponent<SpecialFlowerBall>();
	}

	//---------------------------------------------------------------------------

	public MushroomBall InstantiateMushroomBall(int id)
	{
		// Unlike most methods here, the mushroom clone is not passed to
		// SceneLayer.AddNewGameObject.
		GameObject result = Instantiate(mushroomBallTemplate) as GameObject;
		MushroomBall mushroomBall = result.GetComponent<MushroomBall>();
		mushroomBall.MushroomID = id;
		return mushroomBall;
	}


	//---------------------------------------------------------------------------

	public GameObject InstantiateMagicBall()
	{
		// Returns the raw clone without SceneLayer registration; InstantiateBonusBall relies on
		// this and then reads the MagicBall component from it.
		return Instantiate(magicBallTemplate) as GameObject;
	}

	//---------------------------------------------------------------------------

	public TargetBall InstantiateTargetBall(TargetBall.BallType ballType, TargetBall.HostageType hostageType)
	{
		GameObject result = null;
		// Only BubbleCell3 and BubbleCell7 select a template. Any other value leaves result null,
		// so the GetComponent call below throws.
		switch (ballType)
		{
			case TargetBall.BallType.BubbleCell3:
				result = Instantiate(targetBall3Template) as GameObject;
				break;
			case TargetBall.BallType.BubbleCell7:
				result = Instantiate(targetBall7Template) as GameObject;
				break;
		}
		// The chosen prefab must already carry a TargetBall component. The type and hostage values
		// passed in overwrite whatever the prefab had set.
		TargetBall targetBall = result.GetComponent<TargetBall>();
		targetBall.ballType = ballType;
		targetBall.hostageType = hostageType;

		return targetBall;
	}

	//---------------------------------------------------------------------------

	public SpiderBall InstantiateSpiderBall()
	{
		GameObject result = Instantiate(spiderBallTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result.GetComponent<SpiderBall>();
	}

	//---------------------------------------------------------------------------

	public BubbleBall InstantiateBubbleBall()
	{
		GameObject result = Instantiate(bubbleBallTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result.GetComponent<BubbleBall>();
	}

	//---------------------------------------------------------------------------

	public DarkSectorBall InstantiateDarkSector()
	{
		GameObject result = Instantiate(darkSectorBallTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result.GetComponent<DarkSectorBall>();
	}

	//---------------------------------------------------------------------------

	public BonusContainerBall InstantiateBonusContainer(BonusType bonusType)
	{
		GameObject result = Instantiate(bonusContainerTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		BonusContainerBall bonusContainer = result.GetComponent<BonusContainerBall>();
		// The bonus kind is stored on the container after cloning, so one prefab serves every
		// BonusType.
		bonusContainer.bonusType = bonusType;
		return bonusContainer;
	}

	//---------------------------------------------------------------------------

	public FieldOfForceBall InstantiateFieldOfForce()
	{
		GameObject result = Instantiate(fieldOfForceTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result.GetComponent<FieldOfForceBall>();
	}

	//---------------------------------------------------------------------------

	public GameObject InstantiateFieldOfForceAnimation()
	{
		GameObject result = Instantiate(fieldOfForceAnimationTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result;
	}

	//---------------------------------------------------------------------------

	public BonusBall InstantiateBonusBall(BonusType type)
	{
		GameObject result;
		BonusBall bonusBall = null;

		// MagicBall is the only bonus built from its own prefab. Its bonusType field is not
		// assigned here, because the assignment below runs only on the other branch.
		if (type == BonusType.MagicBall)
		{
			result = InstantiateMagicBall();
			bonusBall = result.GetComponent<MagicBall>();
		}
		else
		{
			result = InstantiateBall();
			// Each listed type adds its own BonusBall subclass to a fresh plain ball. For example,
			// BonusType.Laser yields a ball GameObject carrying a Laser component with bonusType
			// set to Laser.
			switch (type)
			{
				case BonusType.AdditionalSteps:
					bonusBall = result.AddComponent<AdditionalSteps>();
					break;
				case BonusType.AdditionalStepsOnStart:
					bonusBall = result.AddComponent<AdditionalStepsOnStart>();
					break;
				case BonusType.Bomb:
					bonusBall = result.AddComponent<Bomb>();
					break;
				case BonusType.Carousel:
					bonusBall = result.AddComponent<Carousel>();
					break;
				case BonusType.Hameleon:
					bonusBall = result.AddComponent<Hameleon>();
					break;
				case BonusType.Laser:
					bonusBall = result.AddComponent<Laser>();
					break;
				case BonusType.RocketOnStart:
					bonusBall = result.AddComponent<RocketOnStart>();
					break;
				case BonusType.UnfreezeBig:
					bonusBall = result.AddComponent<UnfreezeBig>();
					break;
				case BonusType.UnfreezeSmall:
					bonusBall = result.AddComponent<UnfreezeSmall>();
					break;
			}
			// A type not matched by the switch leaves bonusBall null, and null is what the method
			// returns.
			if (bonusBall != null)
			{
				bonusBall.bonusType = type;
			}
		}
		return bonusBall;
	}

	//---------------------------------------------------------------------------

	public GameObject InstantiateIce()
	{
		GameObject result = Instantiate(iceTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result;
	}

	//---------------------------------------------------------------------------

	public GameObject InstantiateIceDouble()
	{
		GameObject result = Instantiate(iceDoubleTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result;
	}

	//---------------------------------------------------------------------------

	public GameObject InstantiateOduvan()
	{
		GameObject result = Instantiate(oduvanTemplate) as GameObject;
		SceneLayer.AddNewGameObject(result);
		return result;
	}

	//---------------------------------------------------------------------------

	protected override void OnDestroy()
	{
		// The base cleanup runs first, and only then is the shared reference cleared, so Instance
		// returns null from here on.
		base.OnDestroy();
		instance = null;
	}

	//---------------------------------------------------------------------------

	// PRIVATE & PROTECTED

	protected static BallsFactory instance = null;
}
