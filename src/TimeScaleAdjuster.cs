using UnityEngine;

public class TimeScaleAdjuster : MonoBehaviour
{
    [Range(0f, 20f)]
    public float timeScale = 1f;

    // Update is called once per frame
    void Update()
    {
        // Written every frame, so any other change to Time.timeScale is overridden on the next
        // Update.
        Time.timeScale = timeScale;
    }
}
