/*
 * Tags a floor object with its StepMaterial and whether steps on it make detectable sound.
 */
using UnityEngine;

public class StepMaterialComponent : MonoBehaviour
{
    public StepMaterial material;
    public bool generateDetectableSound = true;
}
