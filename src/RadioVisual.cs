/*
 * Shows the radio's state through its material: matOff when off, matOnModeEnemy when on in Enemy
 * mode, and matOnModeEscapee for any other mode while on.
 */
using UnityEngine;

public class RadioVisual : MonoBehaviour
{
    [SerializeField] Material matOnModeEnemy;
    [SerializeField] Material matOnModeEscapee;
    [SerializeField] Material matOff;
    [SerializeField] Renderer rndr;

    public void SetOnOff(bool on, Radio.Mode mode)
    {
        if (on)
        {
            rndr.material = mode switch
            {
                Radio.Mode.Enemy => matOnModeEnemy,
                _ => matOnModeEscapee
            };

        }
        else
        {
            rndr.material = matOff;
        }
    }
}
