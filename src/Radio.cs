/*
 * Runs a handheld radio with two modes. In Enemy mode, ManualUpdate rates each enemy by distance
 * and by how squarely the radio faces its head. It sets each enemy's radio voice volume, drives
 * the looping noise from the nearest enemy, and feeds the meter and an alert flag. Escapee mode
 * does the same for tracked escapee transforms, using a tone whose pitch and volume rise when the
 * radio faces one. Setup must run before ManualUpdate, and SetPower and ToggleMode both end in
 * DoCommonWorks, which starts or stops the looping sources to match power and mode.
 */
using System.Collections.Generic;
using System.Linq;
using Belvatia;
using Belvatia.Data;
using Belvatia.Data.Singleton;
using UnityEngine;

public class Radio : MonoBehaviour
{
    public Battery battery;

    public RadioMeter radioMeter;
    public RadioVisual radioVisual;

    [SerializeField]
    private AudioSource audioSourceSwitch;
    [SerializeField]
    private AudioSource audioSourceNoiseForEnemy;
    [SerializeField]
    private AudioSource audioSourceNoiseForEscapee;
    [SerializeField]
    private AudioSource audioSourceTone;

    [SerializeField]
    private AudioClip clipSwitchOn;
    [SerializeField]
    private AudioClip clipSwitchOff;
    [SerializeField]
    private AudioClip clipToggleMode;

    /// <summary>
    /// Noise reaches zero 7.2 m from an enemy's head and voice at 5.4 m. Both fall linearly with
    /// plain distance.
    /// </summary>
    public float detectingDistanceForNoise = 7.2f;
    public float detectingDistanceForVoice = 5.4f;

    [Header("Enemy")]
    public float noiseMinVolume = 0.3f;
    public float noiseMaxVolume = 1f;
    public float voiceMinVolume = 0f;
    public float voiceMaxVolume = 1f;

    [Header("Escapee")]
    public float escapeeNoiseMinVolume = 0.05f;
    public float escapeeNoiseMaxVolume = 1f;
    /// <summary>
    /// Evaluated at squared distance, so its time axis is in square metres. A target 2 m away reads
    /// the curve at 4.
    /// </summary>
    public AnimationCurve toneVolumeCurve;
    public float toneMinVolume = 0f;
    public float toneMaxVolume = 1f;

    /// <summary>
    /// Pitch = base + strongest tone × additional + Perlin(time × speed) × amplitude. For example,
    /// 1 + 0.5 × 0.2 + 0.05 = 1.15.
    /// </summary>
    public float tonePitchBase = 1f;
    public float tonePitchAdditional = 0.2f;
    public float tonePitchFluctuationAmplitude = 0.1f;
    public float tonePitchFluctuationSpeed = 2f;
    public float toneAdjustmentSpeed = 1f;

    /// <summary>
    /// Escapee noise divides squared distance by this value squared. At 2 m of 4 the noise is 1 −
    /// 4/16 = 0.75.
    /// </summary>
    public float hidingEscapeeDetectingDistance = 4f;

    [Header("Test")]
    public bool isTesting;

    public bool Power => power;

    private List<Enemy> enemies = new List<Enemy>();
    private bool power;

    public enum Mode
    {
        Enemy,
        Escapee,
    }

    /// <summary>
    /// Starts as Enemy, the first member.
    /// </summary>
    private Mode mode;

    /// <summary>
    /// Null until Setup runs, so AddEscapee, RemoveEscapee and the Escapee-mode update all need
    /// Setup first.
    /// </summary>
    private HashSet<Transform> escapeeTargets;

    private void Awake()
    {
        // Looping lets DoCommonWorks start each source once and leave it running until stopped.
        audioSourceNoiseForEnemy.loop = true;
        audioSourceNoiseForEscapee.loop = true;
        audioSourceTone.loop = true;

        // Assigning replaces any handler set earlier on this battery.
        battery.OnChanged = (value) =>
        {
            SingletonExisting<GameUI>.Instance.meterRadioBattery.SetValue(value);
        };
    }

    public void Setup(List<Enemy> enemies, List<HidableEscapeeHolder> holders, bool hasRadioMeter)
    {
        // Keeps the caller's list itself, so later additions or removals in that list are seen
        // here.
        this.enemies = enemies;

        // Keyed by transform, so holders and escapees added through AddEscapee share one set and
        // each transform is tracked once.
        escapeeTargets = new HashSet<Transform>(holders
            .Where(holder => holder.HasEscapee)
            .Select(holder => holder.transform));

        // 状態の監視を登録
        foreach (var holder in holders)
        {
            var capturedHolder = holder;

            capturedHolder.onStateChanged += () =>
            {
                if (capturedHolder.HasEscapee)
                {
                    escapeeTargets.Add(capturedHolder.transform);
                }
                else
                {
                    escapeeTargets.Remove(capturedHolder.transform);
                }
            };
        }

        // Setup always powers the radio on, which plays the switch-on sound.
        SetPower(true);

        radioMeter.moveMeter = hasRadioMeter;
    }

    public void AddEscapee(Escapee escapee)
    {
        escapeeTargets.Add(escapee.transform);
    }

    public void RemoveEscapee(Escapee escapee)
    {
        escapeeTargets.Remove(escapee.transform);
    }

    public void ManualUpdate()
    {
        if (power)
        {
            if (mode == Mode.Enemy)
            {
                DetectEnemies();
            }
            else if (mode == Mode.Escapee)
            {
                DetectEscapees();

                // In Escapee mode every enemy radio voice is paused each frame; only DetectEnemies
                // unpauses them.
                foreach (var enemy in enemies)
                {
                    // 再生を止める
                    enemy.voiceViaRadio.Pause();
                }
            }
        }
        else
        {
            // 再生を止める
            foreach (var enemy in enemies)
            {
                // 再生を止める
                enemy.voiceViaRadio.Pause();
            }
        }
    }

    public void TogglePower()
    {
        SetPower(!power);
    }

    public void SetPower(bool on)
    {
        power = on;

        audioSourceSwitch.PlayOneShot(
            power ? clipSwitchOn : clipSwitchOff
        );

        radioMeter?.SetPower(power);

        DoCommonWorks();
    }

    public void ToggleMode()
    {
        // Changing mode while off powers on first, so both the on sound and the mode sound play
        // and DoCommonWorks runs twice.
        if (!power)
        {
            SetPower(true);
        }

        mode = mode == Mode.Enemy ? Mode.Escapee : Mode.Enemy;

        audioSourceSwitch.PlayOneShot(clipToggleMode);

        DoCommonWorks();
    }

    private void DoCommonWorks()
    {
        SingletonExisting<GameUI>.Instance.onOffUIRadio.isOn = power;
        radioVisual.SetOnOff(power, mode);

        if (power)
        {
            if (mode == Mode.Enemy)
            {
                // AudioSource.Play restarts a source that is already playing, so the active noise
                // restarts on every power or mode change.
                audioSourceNoiseForEnemy.Play();

                audioSourceNoiseForEscapee.Stop();
                audioSourceTone.Stop();
            }
            else if (mode == Mode.Escapee)
            {
                audioSourceNoiseForEnemy.Stop();

                audioSourceNoiseForEscapee.Play();
                audioSourceTone.Play();
            }
        }
        else
        {
            audioSourceNoiseForEnemy.Stop();
            audioSourceNoiseForEscapee.Stop();
            audioSourceTone.Stop();

            foreach (var enemy in enemies)
            {
                // 再生を止める
                enemy.voiceViaRadio.Pause();
            }
        }
    }

    private void DetectEnemies()
    {
        var myForward = transform.forward;
        // Both maxima start at 0, so with no enemies the noise plays at noiseMinVolume and the
        // meter reads 0.
        float volumeNoiseOfMax = 0f;
        float volumeVoiceOfMax = 0f;

        var isAlert = false;

        for (var i = 0; i < enemies.Count; i++)
        {
            var enemy = enemies[i];

            var enemyStatus = enemy.behaviour.GetStatus();

            // PreApproach, Approach and Search count as alert, and any single alert enemy sets the
            // meter's alert flag.
            var isAlertEnemy = enemyStatus == EnemyBehaviorStatemachine.Status.PreApproach ||
                enemyStatus == EnemyBehaviorStatemachine.Status.Approach ||
                enemyStatus == EnemyBehaviorStatemachine.Status.Search;

            isAlert = isAlert || isAlertEnemy;

            // The voice goes silent during PreApproach and Approach but still plays during Search.
            var canDetectVoice = enemyStatus != EnemyBehaviorStatemachine.Status.PreApproach &&
                enemyStatus != EnemyBehaviorStatemachine.Status.Approach;

            // 方向と距離を求める
            var directionToEnemy = enemy.headTransform.position - transform.position;
            var directionToEnemyNormalized = directionToEnemy.normalized;
            // Plain distance, so noise falls linearly: at 3.6 m with 7.2 m range,
            // volume is 0.5.
            var distance = directionToEnemy.magnitude;

            // 距離離れていると0
            var volumeNoise = 1 - Mathf.Min(1, distance / detectingDistanceForNoise);

            // 調査
            var normal = Vector3.Dot(myForward, directionToEnemyNormalized);
            // Facing is the dot product clamped at 0, so enemies behind the radio add nothing to
            // voice or direction.
            normal = Mathf.Max(0, normal);

            if (volumeNoise > volumeNoiseOfMax)
            {
                volumeNoiseOfMax = volumeNoise;
            }

            // Squaring the facing narrows the cone. At 60° off-axis the factor is 0.5² = 0.25, so
            // at 2.7 m, half of 5.4, the voice weight is 0.125.
            var volumeVoice = (normal * normal) * (1 - Mathf.Min(1, distance / detectingDistanceForVoice));

            // 向きとプレイヤーからの距離
            if (volumeVoice > volumeVoiceOfMax)
            {
                volumeVoiceOfMax = volumeVoice;
            }

            if (canDetectVoice)
            {
                // volumeVoice runs from 0 to 1 and blends between voiceMinVolume and
                // voiceMaxVolume.
                enemy.voiceViaRadio.SetVolume(Mathf.Lerp(voiceMinVolume, voiceMaxVolume, volumeVoice));
                // 再生 or 再開
                enemy.voiceViaRadio.UnPause();
            }
            else
            {
                // 再生を止める
                enemy.voiceViaRadio.Pause();
            }
        }

        // 全体ボリューム
        audioSourceNoiseForEnemy.volume = Mathf.Lerp(noiseMinVolume, noiseMaxVolume, volumeNoiseOfMax);
        // The meter gets the nearest enemy's closeness and the best facing-weighted voice value,
        // and these can come from different enemies.
        radioMeter.distanceDegree01 = volumeNoiseOfMax;
        radioMeter.directionalDegree01 = volumeVoiceOfMax;
        radioMeter.alert = isAlert;
    }

    private void DetectEscapees()
    {
        var myForward = transform.forward;
        // With no targets both maxima stay 0, leaving noise and tone at their minimum volumes and
        // the pitch at base plus fluctuation.
        float volumeNoiseOfMax = 0f;
        float volumeToneOfMax = 0f;

        foreach (var target in escapeeTargets)
        {
            // 方向と距離を求める
            var directionToEscapee = target.position - transform.position;
            var directionToEscapeeNormalized = directionToEscapee.normalized;
            var distanceSqr = directionToEscapee.sqrMagnitude;
            var volumeNoise = 1 - Mathf.Min(1, distanceSqr / (hidingEscapeeDetectingDistance * hidingEscapeeDetectingDistance));

            // 調査
            var normal = Vector3.Dot(myForward, directionToEscapeeNormalized);
            normal = Mathf.Max(0, normal);

            // Tone weight is facing squared times the curve at squared distance, so the strongest
            // tone may come from a different target than the strongest noise.
            var volumeTone = (normal * normal) * toneVolumeCurve.Evaluate(distanceSqr);

            if (volumeTone > volumeToneOfMax)
            {
                volumeToneOfMax = volumeTone;
            }

            if (volumeNoise > volumeNoiseOfMax)
            {
                volumeNoiseOfMax = volumeNoise;
            }
        }

        // 合計値
        audioSourceNoiseForEscapee.volume = Mathf.Lerp(escapeeNoiseMinVolume, escapeeNoiseMaxVolume, volumeNoiseOfMax);

        // Perlin noise returns roughly 0 to 1, so the offset raises the pitch by up to about
        // tonePitchFluctuationAmplitude.
        var offset = Mathf.PerlinNoise(Time.time * tonePitchFluctuationSpeed, 0) * tonePitchFluctuationAmplitude;
        audioSourceTone.pitch = tonePitchBase + volumeToneOfMax * tonePitchAdditional + offset;
        audioSourceTone.volume = Mathf.Lerp(toneMinVolume, toneMaxVolume, volumeToneOfMax);
        radioMeter.distanceDegree01 = volumeNoiseOfMax;
        radioMeter.directionalDegree01 = volumeToneOfMax;
        // Escapee mode always clears the alert flag.
        radioMeter.alert = false;
    }
}
