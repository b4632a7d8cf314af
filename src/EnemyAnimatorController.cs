/*
 * Drives the current skin's Animator from behaviour status: IsWaiting is true only for Wait, and
 * Approach fires the GoApproach trigger.
 */
using UnityEngine;

public class EnemyAnimatorController : MonoBehaviour
{
	private Animator activeAnimator;

	public void SetEnemySkin(EnemySkin enemySkin)
	{
		activeAnimator = enemySkin.animator;
	}

	public void SetIsRunning(bool running)
	{
		activeAnimator.SetBool("IsRunning", running);
	}

	/// <summary>
	/// SetEnemySkin must run first. Only PreApproach turns running on. Approach and Killing leave
	/// IsRunning unchanged, so the run pose from PreApproach carries into Approach.
	/// </summary>
	public void OnStatusChanged(EnemyBehaviorStatemachine.Status status)
	{
		activeAnimator.SetBool("IsWaiting", status == EnemyBehaviorStatemachine.Status.Wait);

		switch (status)
		{
			case EnemyBehaviorStatemachine.Status.Patrol:
				SetIsRunning(false);
				break;
			case EnemyBehaviorStatemachine.Status.Search:
				SetIsRunning(false);
				break;
			case EnemyBehaviorStatemachine.Status.PreApproach:
				SetIsRunning(true);
				break;
			case EnemyBehaviorStatemachine.Status.Approach:
				activeAnimator.SetTrigger("GoApproach");
				break;
			case EnemyBehaviorStatemachine.Status.Killing:
				break;
			case EnemyBehaviorStatemachine.Status.Wait:
			default:
				SetIsRunning(false);
				break;
		}
	}
}
