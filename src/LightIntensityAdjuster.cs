/*
 * Dims a light as the camera gets close to a surface. Every 0.1 seconds a ray from the camera sets
 * a target intensity from the hit distance, and each frame the light eases toward that target.
 */
using UnityEngine;
using DG.Tweening;

public class LightIntensityAdjuster : MonoBehaviour
{
  [SerializeField] private Light targetLight;
  [SerializeField] private LayerMask layerMask;
  [SerializeField] private Transform cameraTransform;

  public float minIntensity = 0.01f;
  public float maxIntensity = 5f;
  public float minDistance = 0.5f;
  public float maxDistance = 3f;
  public float sensitivity = 5f;
  private float desiredIntensity = 1f;
  private float currentIntensity = 1f;

  public float thresholdIntensity = 0.01f;
  private float lastUpdated = 0;

  void Update()
  {
    if (Mathf.Abs(this.currentIntensity - this.desiredIntensity) > this.thresholdIntensity)
    {
      // Lerping by deltaTime*sensitivity gives an exponential approach, and it stops once the
      // light is within thresholdIntensity, so the light is not written every frame.
      this.currentIntensity = Mathf.Lerp(this.currentIntensity, this.desiredIntensity, Time.deltaTime * this.sensitivity);
      this.targetLight.intensity = this.currentIntensity;
    }

    if (Time.time - lastUpdated < 0.1f) return;
    lastUpdated = Time.time;

    RaycastHit hit;

    if (Physics.Raycast(new Ray(this.cameraTransform.position, this.cameraTransform.forward), out hit, this.maxDistance, this.layerMask))
    {
      // Example: a hit at 1.75 m with the 0.5–3 m range gives 0.5, so the target is 2.505.
      // Mathf.Lerp clamps, so hits closer than 0.5 m give minIntensity.
      var distanceInterpolation = (hit.distance - this.minDistance) / (this.maxDistance - this.minDistance);
      this.desiredIntensity = Mathf.Lerp(this.minIntensity, this.maxIntensity, distanceInterpolation);
    }
    else
    {
      // No hit within maxDistance counts as open space, so the light goes to full brightness.
      this.desiredIntensity = this.maxIntensity;
    }
  }
}
