/*
 * Holds Inspector references to the player's handheld light and radio objects.
 */
using UnityEngine;

public class PlayerVisualProps : MonoBehaviour
{
    public GameObject mobileLight;

    public GameObject radio;
}
