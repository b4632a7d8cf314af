using UnityEngine;

public class ResetPosition : MonoBehaviour
{
    public float distanceToReset = 5.0f;

    private Vector3 startPosition;

    // Start is called before the first frame update
    void Start()
    {
        startPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // World-space distance from the position captured in Start. At or beyond the threshold it
        // snaps back.
        if (Vector3.Distance(startPosition, transform.position) >= distanceToReset)
        {
            transform.position = startPosition;
        }
    }
}
