/*
 * Shows or hides the flame object; both candle manager classes call SetFire on each candle.
 */
using UnityEngine;

public class Candle : MonoBehaviour
{
    public GameObject fireGO;
    public void SetFire(bool fire)
    {
        fireGO.SetActive(fire);
    }
}
