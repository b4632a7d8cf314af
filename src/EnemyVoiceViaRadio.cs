/*
 * Loops the patrol voice from Start at volume 0, so it stays silent until SetVolume raises it.
 */
using UnityEngine;

public class EnemyVoiceViaRadio : MonoBehaviour
{
	[SerializeField] private AudioSource audioSource;
	[SerializeField] private AudioClip clipPatrolVoice;
	[SerializeField] private AudioClip clipPatrolVoiceForTest;

	private bool isPaused;

	private void Awake()
	{

	}

	void Start()
	{
		audioSource.clip = clipPatrolVoice;
		audioSource.loop = true;
		audioSource.volume = 0;
		audioSource.Play();
	}

	public void SetVolume(float volume)
	{
		audioSource.volume = volume;
	}

	/// <summary>
	/// isPaused makes repeated Pause or UnPause calls no-ops.
	/// </summary>
	public void UnPause()
	{
		if (!isPaused)
			return;
		audioSource.UnPause();
		isPaused = false;
	}

	public void Pause()
	{
		if (isPaused)
			return;
		audioSource.Pause();
		isPaused = true;
	}
}
