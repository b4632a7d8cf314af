/*
 * Represents a short-lived sound in the world as a trigger sphere whose radius is the sound's
 * volume. Generate builds the whole object, and Awake moves it onto the detectable-sound layer
 * taken from LayerManager. Update then destroys it once duration seconds have passed since
 * creation.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

public class DetectableSound : MonoBehaviour
{
    float duration = 1f;
    float _time0;
    float volume;
    /// <summary>
    /// Creation time, read from Time.time in Generate.
    /// </summary>
    public float time => _time0;

    public enum SoundType : int
    {
        PlayerStepWalk=0,
        PlayerStepRun,
        PlayerBreath,

        /// <summary>
        /// Numbering jumps to 100 here, so the integer values of this enum are not contiguous.
        /// </summary>
        NailingEscapee = 100,
    }

    SoundType soundType;

    public SoundType GetSoundType()
    {
        return soundType;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, volume);
    }

    public static DetectableSound Generate(Vector3 position, float volume, float duration, SoundType soundType)
    {
        var go = new GameObject()
        {
            name = $"DetectableSound@{Time.frameCount}",
            transform = { position = position }
        };

        var c = go.AddComponent<SphereCollider>();
        // The volume sets how far the trigger reaches, so a louder sound covers a larger sphere.
        c.radius = volume;
        c.isTrigger = true;

        // A kinematic, gravity-free Rigidbody lets the trigger report overlaps without the object
        // falling or being pushed.
        var rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = true;
        
        // Awake runs inside AddComponent, before the fields below are assigned, so Awake depends
        // only on the layer singleton.
        var ds = go.AddComponent<DetectableSound>();
        ds._time0 = Time.time;
        ds.volume = volume;
        ds.duration = duration;
        ds.soundType = soundType;

        return ds;
    }

    private void Awake()
    {
        gameObject.layer = Singleton<LayerManager>.Instance.detectableSound;
    }

    private void Update()
    {
        //wait until destruction
        if (Time.time - _time0 > duration)
        {
            Destroy(gameObject);
        }
    }
}
