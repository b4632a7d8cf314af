/*
 * Gives the Image its own instance of its material, so SetBlackout sets the clamped Blackout float
 * on that instance alone.
 */
using UnityEngine;
using UnityEngine.UI;


public class EyeBlinkMatController : MonoBehaviour
{
    [SerializeField] Image image;

    Material mat;

    void Awake()
    {
        mat = Instantiate(image.material);
        image.material = mat;
    }

    public void SetBlackout(float value01)
    {
        mat.SetFloat("Blackout", Mathf.Clamp01(value01));
    }
}
