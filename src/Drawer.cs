/*
 * Slides a child drawer along its local Z axis between 0 and drawAmount when the linked
 * Interactable fires, playing an open or close clip. The DOTween sequence stays in seq while
 * moving and is cleared on completion, so presses during a move are ignored and the prompt is
 * empty. Prompt texts start as fixed defaults and are replaced by localized strings once
 * localization reports ready.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using Belvatia.Data.Optional;
using Belvatia.Localization;
using UnityEngine;

public class Drawer : MonoBehaviour
{
	public bool canClose = true;
	public float drawAmount = 0.3f;
	public float openCloseDuration = 1f;
	[SerializeField] private Interactable intr;
	[SerializeField] private Transform child;
	[SerializeField] private AudioSource audioSource;
	[SerializeField] private AudioClip clipOpen;
	[SerializeField] private AudioClip clipClose;

	private string messageOpen = "Open";
	private string messageClose = "Close";
	private bool open;
	private Sequence seq;

	private void Awake()
	{
		intr.onInteract.AddListener(() => OpenClose());
		// Prompt rules: while animating, an empty string is shown; when open and not closable, no
		// message is offered (Empty); otherwise the close or open text is shown.
		intr.SetMessageFunc(() => seq != null ? Optional<string>.Create("") : (open ? (canClose ? Optional<string>.Create(messageClose) : Optional<string>.Empty()) : Optional<string>.Create(messageOpen)));
	}
	private async UniTask Start()
	{
		var token = this.GetCancellationTokenOnDestroy();
		await UniTask.WaitUntil(() => LocalizationData.Instance.IsReady, PlayerLoopTiming.Update, token);

		LocalizationData.Instance.AddSetter("game", "open-hold", (value) => messageOpen = value, this);
		LocalizationData.Instance.AddSetter("game", "close", (value) => messageClose = value, this);
	}

	private void OpenClose()
	{
		if (seq != null)
			return;
		if (open)
		{
			audioSource.PlayOneShot(clipClose);
			seq?.Kill();
			seq = DOTween.Sequence()
				.Append(DOVirtual.Float(drawAmount, 0f, openCloseDuration, value =>
				{
					child.localPosition = new Vector3(0, 0, value); ;
				}))
				.Play()
				.OnComplete(() =>
				{
					seq = null;
				});
		}
		else
		{
			audioSource.PlayOneShot(clipOpen);
			seq?.Kill();
			seq = DOTween.Sequence()
				.Append(DOVirtual.Float(0f, drawAmount, openCloseDuration, value =>
				{
					child.localPosition = new Vector3(0, 0, value); ;
				}))
				.Play()
				.OnComplete(() =>
				{
					seq = null;
				});
			// A drawer that cannot close disables its interactable as soon as it starts opening.
			if (!canClose)
				intr.SetValid(false);
		}
		// open flips immediately rather than on completion, so the next press after the tween ends
		// moves the other way.
		open = !open;
	}

	/// <summary>
	/// Snaps the drawer shut without animation and re-enables interaction; it does not touch seq.
	/// </summary>
	public void Reset()
	{
		open = false;
		child.localPosition = Vector3.zero;
		intr.SetValid(true);
	}
}
