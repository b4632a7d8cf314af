/*
 * Plays the approach or search clip on one AudioSource at the set volume; Stop fades the volume to
 * 0 over 0.5 seconds, then stops playback.
 */
using DG.Tweening;
using UnityEngine;

public class EnemyVoice : MonoBehaviour
{
	public float volume = 1;

	[SerializeField] private AudioSource audioSource;
	[SerializeField] private AudioClip clipApproach;
	[SerializeField] private AudioClip clipSearch;

	private Tween tween;

	[Header("Test")]
	public bool isTesting;
	[SerializeField] private AudioClip clipApproachForTest;
	[SerializeField] private AudioClip clipSearchForTest;

	public void PlayApproach()
	{
		// Killing any fade first keeps a pending Stop from lowering the new clip's volume or
		// stopping it.
		tween?.Kill();
		audioSource.clip = clipApproach;
		audioSource.volume = volume;
		audioSource.Play();
	}

	public void PlaySearch()
	{
		tween?.Kill();
		audioSource.clip = clipSearch;
		audioSource.volume = volume;
		audioSource.Play();
	}

	public void Stop()
	{
		tween = DOVirtual.Float(audioSource.volume, 0f, 0.5f, (value) => audioSource.volume = value).OnComplete(() => audioSource.Stop());
	}
}
