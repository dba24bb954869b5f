/*
 * Singleton audio component that plays one-shot effects through a shared source and runs a timed
 * tick loop on a second source. Update adds frame time to a timer and fires a tick each time it
 * passes the current interval. StartTicking enables the loop, SetCritical changes its tempo
 * mid-run, and StopTicking ends it.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    [Header("Источники (создадутся автоматически, если пусты)")]
    public AudioSource sfxSource;
    public AudioSource tickSource;

    [Header("Клипы")]
    public AudioClip keyPressClip;
    public AudioClip correctClip;
    public AudioClip wrongClip;
    public AudioClip tickClip;
    public AudioClip criticalTickClip;
    public AudioClip explodeClip;
    public AudioClip tick2Clip;

    [Header("Громкости")]
    [Range(0f, 1f)] public float keyVolume = 0.55f;
    [Range(0f, 1f)] public float correctVolume = 0.7f;
    [Range(0f, 1f)] public float wrongVolume = 0.8f;
    [Range(0f, 1f)] public float tickVolume = 0.35f;
    [Range(0f, 1f)] public float explodeVolume = 0.9f;

    [Header("Тик")]
    [Tooltip("Интервал тика в обычном режиме (сек).")]
    public float tickIntervalNormal = 1.0f;
    [Tooltip("Интервал тика в критическом режиме (сек).")]
    public float tickIntervalCritical = 0.4f;
    /// <summary>
    /// Interval Update compares against; set only by StartTicking and SetCritical from the normal
    /// or critical value.
    /// </summary>
    float currentTickInterval = 1.0f;

    float tickTimer;
    bool ticking;
    bool criticalMode;

    void Awake()
    {
        // A second instance destroys its whole GameObject and returns before touching Instance or
        // adding sources.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        EnsureSources();
    }

    void OnDestroy()
    {
        // Checked so that destroying a duplicate does not clear the live instance.
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Adds non-spatial (2D) sources for any left unassigned; runs only from Awake of the kept
    /// instance.
    /// </summary>
    void EnsureSources()
    {
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSource.spatialBlend = 0f;
        }
        if (tickSource == null)
        {
            tickSource = gameObject.AddComponent<AudioSource>();
            tickSource.playOnAwake = false;
            tickSource.spatialBlend = 0f;
        }
    }

    // ─── Одиночные эффекты ─────────────────────────────────────────────────

    public void PlayKeyPress()  => PlayOneShot(sfxSource, keyPressClip, keyVolume);
    public void PlayCorrect()   => PlayOneShot(sfxSource, correctClip, correctVolume);
    public void PlayWrong()     => PlayOneShot(sfxSource, wrongClip, wrongVolume);
    public void PlayExplode()   => PlayOneShot(sfxSource, explodeClip, explodeVolume);

    // ─── Тик ───────────────────────────────────────────────────────────────

    public void StartTicking(bool critical)
    {
        ticking = true;
        criticalMode = critical;
        // With defaults, critical gives a 0.4 s interval and normal gives 1.0 s.
        currentTickInterval = critical ? tickIntervalCritical : tickIntervalNormal;
        tickTimer = 0f;
    }

    public void StopTicking()
    {
        ticking = false;
        tickTimer = 0f;
        if (tickSource != null) tickSource.Stop();
    }

    public void SetCritical(bool critical)
    {
        // Repeating the current mode changes nothing.
        if (criticalMode == critical) return;
        criticalMode = critical;
        currentTickInterval = critical ? tickIntervalCritical : tickIntervalNormal;
        // Не сбрасываем таймер — пусть тик плавно переходит на новый темп
    }

    void Update()
    {
        if (!ticking) return;

        tickTimer += Time.deltaTime;
        if (tickTimer >= currentTickInterval)
        {
            // Subtracting keeps the overshoot: with a 1.0 s interval and the timer at 1.03, the
            // next tick counts from 0.03; at most one tick fires per frame.
            tickTimer -= currentTickInterval;
            // Critical mode falls back to tickClip when no critical clip is assigned.
            var clipToPlay = (criticalMode && criticalTickClip != null) ? criticalTickClip : tickClip;
            if (clipToPlay != null && tickSource != null)
            {
                // В критике тик звучит чуть выше по тону
                tickSource.pitch = criticalMode ? 1.15f : 1f;
                tickSource.PlayOneShot(clipToPlay, tickVolume);
            }
        }
    }

    // ─── Хелпер ────────────────────────────────────────────────────────────

    void PlayOneShot(AudioSource src, AudioClip clip, float volume)
    {
        // A missing source or clip silently skips the sound.
        if (src == null || clip == null) return;
        src.PlayOneShot(clip, volume);
    }
    public void PauseTicking()
    {
        // Only silences tickSource; the ticking flag and timer are left unchanged.
        if (tickSource != null) tickSource.Stop();
    }

    public void ResumeTicking()
    {
        // Пересбрасываем таймер, чтобы первый тик после паузы не был мгновенным
        tickTimer = 0f;
        tickSource.UnPause();
    }
}
