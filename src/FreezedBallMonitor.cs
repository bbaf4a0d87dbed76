/*
 * Keeps the bonus button usable only while the board has frozen balls. While the button is
 * disabled, this object's collider takes over and forwards hover, so the tooltip still shows. The
 * check is rerun when the frozen count changes and when the bonus is enabled or executed.
 */
using UnityEngine;

public class FreezedBallMonitor : MonoBehaviourEx
{
	public UIButton bonusButton;

	protected override void Awake()
	{
		base.Awake();
		Board.Main.OnFrozenCountChanged += inst_OnFrozenCountChanged;
		bonusButton.GetComponent<BonusExecutor>().OnBonusEnabled += OnBonusEnabled;
		bonusButton.GetComponent<BonusExecutor>().OnBonusExecuted += OnBonusEnabled;
		OnBonusEnabled();
	}

	private void OnBonusEnabled()
	{
		inst_OnFrozenCountChanged(Board.Main.GetFrozenCount());
	}

	private void inst_OnFrozenCountChanged(int count)
	{
		// Skipped while the executor is disabled, so its Disable is not undone.
		if (!bonusButton.GetComponent<BonusExecutor>().IsBonuseDisabled)
		{
			bonusButton.isEnabled = (count != 0);
			GetComponent<Collider>().enabled = !bonusButton.isEnabled;
		}
	}

	private void OnHover(bool isOver)
	{
		if (bonusButton != null)
		{
			bonusButton.GetComponent<BonusExecutor>().OnHover(isOver);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (Board.Main != null)
		{
			Board.Main.OnFrozenCountChanged -= inst_OnFrozenCountChanged;
		}
	}
}
