/// <summary>
/// Tracks bursts of shots for the QuickShooter achievement. Each shot starts a countdown timer of
/// the configured length, and every shot fired while a timer is still running raises that timer's
/// shot count. Awake reads the seconds from the achievement settings, or disables the component
/// when that achievement has no data. Finished timers unsubscribe and leave the list, and OnDestroy
/// stops any that remain.
/// </summary>
public  class AchieveQuickShooterTimerController : MonoBehaviourEx
{
	[System.NonSerialized]
	public int Seconds;

	protected System.Collections.Generic.List<AchieveQuickShooterTimer> timers;
	protected  override  void Awake()
	{
		base.Awake();
		AchieveBaseData achieveData = AchievementsController.Instance.GetAchieveData(AchievementTypes.QuickShooter);
		if (achieveData == null)
		{
			// With no QuickShooter data the component is disabled and timers stays null, which
			// OnDestroy checks for.
			base.enabled = false;
		}
		else
		{
			Seconds = (achieveData.Settings as AchievementsSettingsQuickShooterModel).Seconds;
			timers = new System.Collections.Generic.List<AchieveQuickShooterTimer>();
		}
	}

	public  void Shoot()
	{
		if (MPGame.inst.isFlowerRain)
		{
			return;
		}
		AchieveQuickShooterTimer achieveQuickShooterTimer = new AchieveQuickShooterTimer(this.Seconds);
		achieveQuickShooterTimer.OnTimerFinished += new System.Action<Timer>(this.OnTimerFinished);
		achieveQuickShooterTimer.Start();
		timers.Add(achieveQuickShooterTimer);
		// The new timer is already in the list, so the shot also counts toward its own window. For
		// example, three quick shots leave the first timer at 3, the second at 2 and the third at
		// 1.
		OnShoot();
	}

	protected  void OnShoot()
	{
		for (int i = 0; i < timers.Count; i++)
		{
			if (timers[i] != null && !timers[i].IsFinished)
			{
				timers[i].Shoots++;
				// Each running timer's count goes to every QuickShooter achievement through
				// SetMaxValue before TryShowNextAchieve.
				AchievementsController.Instance.DoForAllAchieves(AchievementTypes.QuickShooter, delegate(AchieveQuickShooterData e)
				{
					e.SetMaxValue(timers[i].Shoots).TryShowNextAchieve();
				});
			}
		}
	}

	protected  void OnTimerFinished(Timer t)
	{
		t.OnTimerFinished -= new System.Action<Timer>(this.OnTimerFinished);
		AchieveQuickShooterTimer achieveQuickShooterTimer = t as AchieveQuickShooterTimer;
		if (t == null)
		{
			return;
		}
		timers.Remove(achieveQuickShooterTimer);
	}

	protected override  void OnDestroy()
	{
		base.OnDestroy();
		if (this.timers != null)
		{
			for (int i = 0; i < this.timers.Count; i++)
			{
				this.timers[i].OnTimerFinished -= new System.Action<Timer>(this.OnTimerFinished);
				this.timers[i].Stop(true);
			}
		}
		timers = null;
	}
}
