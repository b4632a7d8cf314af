/*
 * Plays its timeline on Start. On the first frame the director is no longer playing, it destroys
 * itself and raises onComplete.
 */
using UnityEngine;
using UnityEngine.Playables;

public class FigureBeingNailed : MonoBehaviour
{
    [SerializeField] PlayableDirector director;
    public event System.Action onComplete;
    void Start()
    {
        director.Play();
    }

    void Update()
    {
        // A paused director counts as finished here, just like a stopped one.
        if (director.state != PlayState.Playing)
        {
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so subscribers still run after the
            // call.
            onComplete?.Invoke();
        }
    }
}
