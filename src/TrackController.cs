/*
 * Records the player's gun actions and bonus uses for a level and saves them to a per-level file,
 * or replays a saved file instead. Setting loadReplayMode before the scene loads makes Awake
 * remove the tutorial and start playback. In replay mode Start subscribes to nothing, so nothing
 * is recorded and OnDestroy skips saving. The static instance lets TrackInfo actions and
 * TrackableValues reach the current track.
 */
using UnityEngine;

public class TrackController : MonoBehaviourEx {
	public static TrackController instance = null;
	public static bool loadReplayMode = false;
	[System.NonSerialized]
	public bool replayMode = false;
	[System.NonSerialized]
	public TrackInfo curTrack;

	public string TracksStoragePath
	{
		get
		{
			return Application.persistentDataPath + "/Tracks/";
		}
	}

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		curTrack = new TrackInfo();
		curTrack.Init();

		// The flag is cleared at once so only the next loaded scene replays.
		if (loadReplayMode)
		{
			loadReplayMode = false;
			var tutorialControllerExecuter = this.gameObject.GetComponent<TutorialControllerExecuter>();
			if (tutorialControllerExecuter != null)
			{
				GameObject.Destroy(tutorialControllerExecuter);
			}
			Play();
		}
	}

	void Start()
	{
		if (!replayMode)
		{
			Gun.inst.OnPreShoot += AddPreShootAction;
			Gun.inst.OnShoot += AddShootAction;
			Gun.inst.OnSwap += AddSwap;
			MPGame.inst.OnBasicComplete += OnLevelComplete;
			PlayerController.Instance.PlayerInfo.OnBonuseUsed += OnBonusExecute;
		}
	}

	private void OnBonusExecute(BonusType bonusType)
	{
		curTrack.AddExecuteBonus(bonusType);
	}

	protected void OnLevelComplete()
	{
		curTrack.levelComplete = true;
	}

	protected void AddPreShootAction()
	{
		// Shots fired during flower rain are not recorded.
		if (MPGame.inst.isFlowerRain)
		{
			return;
		}
		curTrack.AddPreShootAction();
	}

	protected void AddShootAction(Ball shell)
	{
		if (MPGame.inst.isFlowerRain)
		{
			return;
		}
		curTrack.AddShootAction();
	}

	protected void AddSwap()
	{
		curTrack.AddSwap();
	}

	public void Play()
	{
		if (LoadTrack())
		{
			replayMode = true;
			StartCoroutine(curTrack.PlayCorutine());
		}
	}

	protected override void OnDestroy()
	{
		if (!replayMode)
		{
			SaveTrack();
		}

		base.OnDestroy();
		instance = null;
		if (Gun.inst != null)
		{
			Gun.inst.OnPreShoot -= AddPreShootAction;
			Gun.inst.OnShoot -= AddShootAction;
			Gun.inst.OnSwap -= AddSwap;
		}
		if (MPGame.inst != null)
		{
			MPGame.inst.OnBasicComplete -= OnLevelComplete;
		}
		PlayerController.Instance.PlayerInfo.OnBonuseUsed -= OnBonusExecute;
	}


	public void SaveTrack()
	{
		// Example: level 12 is saved as Tracks/12.txt under the persistent data path.
		Serialization.Serialize(curTrack, TracksStoragePath + curTrack.levelNumber + ".txt");
	}

	public bool LoadTrack()
	{
		try
		{
			curTrack = Serialization.DeSerialize<TrackInfo>(TracksStoragePath + PlayerController.Instance.PlayerInfo.CurrentLevelNumber + ".txt");
			return true;
		}
		catch { }
		return false;
	}
}
