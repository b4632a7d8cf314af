/*
 * Reacts to behaviour status changes by toggling look-at IK on the current skin and a body-shake
 * flag, then forwards the status to the animator controller. SetEnemySkin must run before the
 * first status change, because the handler uses enemySkin directly. It also finds the Player in
 * the scene and makes the player's look-at target the skin's IK target.
 */
using RootMotion.FinalIK;
using Belvatia.Random;
using UnityEngine;

public class EnemyBodyController : MonoBehaviour
{
	[SerializeField] private EnemyBehaviorStatemachine enemyBehavior;
	[SerializeField] private EnemyAnimatorController animatorController;

	private bool validBodyRotShaking = true;

	private Player player;
	private EnemySkin enemySkin;
	private float randomValue;

	private void Awake()
	{
		// Drawn once per enemy from the shared random stream.
		randomValue = RandomStreamS.Instance.rs.NextFloat();

		enemyBehavior.OnStatusChanged += OnStatusChanged;
	}

	public void SetEnemySkin(EnemySkin enemySkin)
	{
		this.enemySkin = enemySkin;

		player = FindObjectOfType<Player>();
		enemySkin.lookAtIK.solver.target = player.lookAtIKTarget;
	}

	private void OnStatusChanged(EnemyBehaviorStatemachine.Status status)
	{
		switch (status)
		{
			case EnemyBehaviorStatemachine.Status.Patrol:
				validBodyRotShaking = true;
				enemySkin.lookAtIK.enabled = false;
				break;
			case EnemyBehaviorStatemachine.Status.Search:
				validBodyRotShaking = false;
				enemySkin.lookAtIK.enabled = false;
				break;
			case EnemyBehaviorStatemachine.Status.PreApproach:
				validBodyRotShaking = false;
				// Look-at IK is on only in PreApproach and Approach, so the head turns toward the
				// player while closing in.
				enemySkin.lookAtIK.enabled = true;
				break;
			case EnemyBehaviorStatemachine.Status.Approach:
				validBodyRotShaking = false;
				enemySkin.lookAtIK.enabled = true;
				break;
			case EnemyBehaviorStatemachine.Status.Killing:
				validBodyRotShaking = false;
				enemySkin.lookAtIK.enabled = false;
				break;
			case EnemyBehaviorStatemachine.Status.Wait:
				validBodyRotShaking = true;
				enemySkin.lookAtIK.enabled = false;
				break;
		}

		// Forwarded after the switch for every status, including values no case matches.
		animatorController.OnStatusChanged(status);
	}
}
