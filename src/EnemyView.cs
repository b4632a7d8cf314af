/*
 * While the dummy sight is active, bobs the virtual camera vertically by sampling deltaYCurve at
 * Time.time times movingSpeed, scaled by movingAmp.
 */
using UnityEngine;

public class EnemyView : MonoBehaviour
{
	private bool isDummySightActive;

	public GameObject rootOfDummySight;
	public Transform virtualCameraTransform;
	public AnimationCurve deltaYCurve;
	public float movingSpeed = 1f;
	public float movingAmp = 1f;

	private void Awake()
	{
		SetDummySight(false);
	}

	public void SetDummySight(bool isActive)
	{
		isDummySightActive = isActive;
		rootOfDummySight.SetActive(isActive);
	}

	private void Update()
	{
		if (isDummySightActive)
		{
			var value = deltaYCurve.Evaluate(Time.time * movingSpeed) * movingAmp;
			// X and Z are forced to 0 each frame; turning the sight off leaves the last offset in
			// place.
			virtualCameraTransform.localPosition = new Vector3(0f, value, 0f);
		}
	}
}
