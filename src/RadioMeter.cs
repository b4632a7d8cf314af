/*
 * Drives a meter's glow and needle from two 0–1 inputs while powered. distanceDegree01 blends the
 * emission from offColor to onColor, alert overrides it with alertColor, and directionalDegree01
 * slides the needle between two anchors. SetPower turns these updates on or off and shows the off
 * color when switched off.
 */
using TMPro;
using UnityEngine;

public class RadioMeter : MonoBehaviour
{
    [SerializeField] Renderer rndr;
    [SerializeField] Transform modelTransform;
    [SerializeField] Transform anchor0;
    [SerializeField] Transform anchor1;

    [Range(0, 1f)] public float distanceDegree01 = 0.5f;
    [Range(0, 1f)] public float directionalDegree01 = 0.5f;

    public bool moveMeter = true;
    public float meterSensitivity = 1f;

    [ColorUsage(false, true)] public Color offColor;
    [ColorUsage(false, true)] public Color onColor;
    [ColorUsage(false, true)] public Color alertColor;

    public bool alert = false;

    Material mat;
    bool powerOn;

    float actualDirDegree;

    void Awake()
    {
        // Assigns a copy of the material back to the renderer, so the emission changes stay on
        // this object.
        mat = Instantiate(rndr.material);
        rndr.material = mat;
    }

    private void Update()
    {
        // While off, Update returns early, so the needle's eased value stays where it was.
        if (!powerOn)
            return;

        if (alert)
            rndr.material.SetColor("_EmissionColor", alertColor);
        else
            rndr.material.SetColor("_EmissionColor", Color.Lerp(offColor, onColor, Mathf.Clamp01(distanceDegree01)));

        // Each frame the needle closes a fraction deltaTime*meterSensitivity of the gap. At 60 fps
        // and sensitivity 1 that is about 1.7%, so the needle eases in; at high values Lerp clamps
        // the fraction and the needle snaps.
        actualDirDegree = Mathf.Lerp(actualDirDegree, directionalDegree01, Time.deltaTime * meterSensitivity);
        
        //メーター部の移動
        if(moveMeter)
            modelTransform.localPosition = Vector3.Lerp(anchor0.localPosition, anchor1.localPosition, actualDirDegree);
    }

    public void SetPower(bool on)
    {
        powerOn = on;

        if (!powerOn)
            rndr.material.SetColor("_EmissionColor", offColor);
    }
}
