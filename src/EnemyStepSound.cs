/*
 * Plays the AudioSource's own assigned clip as a one-shot on each step the step manager reports.
 */
using UnityEngine;

public class EnemyStepSound : MonoBehaviour
{
	[SerializeField] private EnemyStepManager stepManager;
	[SerializeField] private AudioSource audioSource;

	private void Awake()
	{
		stepManager.OnStep += CallMeOnStep;
	}

	private void CallMeOnStep()
	{
		audioSource.PlayOneShot(audioSource.clip);
	}
}
