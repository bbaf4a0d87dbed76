/*
 * Picking up this bonus shows a step notification. It listens for that notification's window, then
 * waits for the window to close before adding five steps and destroying the ball. The ball
 * therefore outlives the immediate execution and is removed only in ExecuteAdditionalSteps.
 */
using UnityEngine;

public class AdditionalStepsOnStart : BonusBall
{
	public override void GetBonus()
	{
		base.GetBonus();
		immediate = true;
		// Kept false because ExecuteAdditionalSteps destroys the ball itself, after the
		// notification window closes.
		immediateDestroy = false;
	}

	protected override void ExecuteBonusImmediateImpl()
	{
		ShowNotification();
	}

	protected void ShowNotification()
	{
		MessagesController.Instance.OnWindowWillBeShown += Instance_OnWindowWillBeShown;
		MessagesController.Instance.ShowMessage(new AddStepsNotificationStarter());
	}

	private void Instance_OnWindowWillBeShown(ViewController obj)
	{
		if (obj is AddStepsNotificationViewController)
		{
			// Unsubscribes only on the matching window, so windows of other types shown first
			// leave the handler attached.
			MessagesController.Instance.OnWindowWillBeShown -= Instance_OnWindowWillBeShown;
			obj.OnWindowClosed += obj_OnWindowClosed;
		}
	}

	private void obj_OnWindowClosed(ViewController obj)
	{
		ExecuteAdditionalSteps();
	}

	protected void ExecuteAdditionalSteps()
	{
		MPGame.inst.AddSteps(5);
		Destroy();
	}
}
