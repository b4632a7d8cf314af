/*
 * Turns a skin's kill camera and a light on or off together; the light is reparented under that
 * camera, 0.1 below it.
 */
using Cinemachine;
using UnityEngine;

public class EnemyKillingEffect : MonoBehaviour
{
	[SerializeField] private Light lightOnCamera;

	private CinemachineVirtualCamera virtualCamera;
	private EnemyForm activeEnemyForm;

	private void Awake()
	{
		SetOff();
	}

	public void SetEnemySkin(EnemySkin enemySkin)
	{
		virtualCamera = enemySkin.virtualCameraForKilling;

		lightOnCamera.transform.SetParent(virtualCamera.transform);
		lightOnCamera.transform.localPosition = new Vector3(0f, -0.1f, 0f);
		SetOff();
	}

	public void SetOff()
	{
		// Before any skin is set there is no camera, so the Awake call does nothing and the off
		// state is applied in SetEnemySkin.
		if (virtualCamera == null)
			return;
		virtualCamera.enabled = false;
		lightOnCamera.enabled = false;
	}

	public void SetOn()
	{
		if (virtualCamera == null)
			return;
		virtualCamera.enabled = true;
		lightOnCamera.enabled = true;
	}
}
