/*
 * Shows a countdown on a UI Text. Each number from startFrom down to 1 plays a tick sound, pops in
 * from a larger scale, pulses slightly and shrinks away; then goText appears with a bounce. Play
 * chains the step sequences built by BuildNumberTween and BuildGoTween into one DOTween sequence.
 * When that sequence ends, the text is hidden, ticking stops and OnCountdownComplete is raised.
 * Awake must have cached the Text before Play runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Text))]
public class CountdownText : MonoBehaviour
{
    [Header("Настройки отсчёта")]
    [SerializeField] private int startFrom = 3;
    [SerializeField] private string goText = "GO!";
    [SerializeField] private float stepDuration = 1f;

    [Header("Анимация появления")]
    [SerializeField] private float appearScale = 2.5f;
    [SerializeField] private float appearDuration = 0.35f;
    [SerializeField] private float fadeInDuration = 0.15f;

    [Header("Анимация исчезновения")]
    [SerializeField] private float disappearDuration = 0.25f;
    [SerializeField] private float shrinkScale = 0.3f;

    private Text _text;
    public event Action OnCountdownComplete;

    void Awake()
    {
        _text = GetComponent<Text>();
        // Начинаем невидимыми
        Color c = _text.color;
        c.a = 0f;
        _text.color = c;
        transform.localScale = Vector3.one;
    }

    public void Play()
    {
        SetAlpha(0f);
        transform.localScale = Vector3.one;

        Sequence seq = DOTween.Sequence();

        // Показываем цифры: 3, 2, 1
        for (int i = startFrom; i >= 1; i--)
        {
            // Copied for each pass because the callback runs later; capturing i directly would
            // show its final value, 0, in every step.
            int number = i;
            seq.AppendCallback(() =>
            {
                SoundManager.Instance.tickSource.PlayOneShot(SoundManager.Instance.tick2Clip, 0.35f);
                _text.text = number.ToString();
            });

            // The alpha and scale resets inside BuildNumberTween run when this step starts.
            seq.Append(BuildNumberTween());
        }

        // Затем "GO!"
        seq.AppendCallback(() => { _text.text = goText; });
        seq.Append(BuildGoTween());

        // SetAlpha here makes sure the text ends hidden before listeners react to completion.
        seq.OnComplete(() =>
        {
            SetAlpha(0f);
            SoundManager.Instance.StopTicking();
            OnCountdownComplete?.Invoke();
        });
        // Linking kills the sequence if this GameObject is destroyed, so its callbacks never touch
        // a destroyed Text.
        seq.SetLink(gameObject);
    }

    // Появление → лёгкая пульсация → исчезновение
    private Tween BuildNumberTween()
    {
        Sequence seq = DOTween.Sequence();

        // The resets are the step's first item, so they run when the step starts.
        seq.AppendCallback(() =>
        {
            SetAlpha(0f);
            transform.localScale = Vector3.one * appearScale;
        });

        // Появление — быстро и резко
        seq.Append(
            _text.DOFade(1f, fadeInDuration).SetEase(Ease.OutQuad)
        );
        // Join starts the scale at the same time as the fade, so the next Append waits for the
        // longer of the two: 0.35 s, not 0.15 s, at the defaults.
        seq.Join(
            transform.DOScale(1f, appearDuration).SetEase(Ease.OutBack)
        );

        // Two yoyo loops go out to 1.08 and back, taking 2 × 0.4 × stepDuration. At the defaults a
        // whole step lasts 0.35 + 0.8 + 0.25 = 1.4 s.
        seq.Append(
            transform.DOScale(1.08f, stepDuration * 0.4f)
                     .SetEase(Ease.InOutSine)
                     .SetLoops(2, LoopType.Yoyo)  // туда-обратно, но едва заметно
        );

        // Исчезновение — быстро
        seq.Append(_text.DOFade(0f, disappearDuration).SetEase(Ease.InQuad));
        seq.Join(transform.DOScale(shrinkScale, disappearDuration).SetEase(Ease.InBack));

        return seq;
    }
    // "GO!" — появляется, подпрыгивает, затем исчезает
    private Tween BuildGoTween()
    {
        Sequence seq = DOTween.Sequence();

        seq.AppendCallback(() =>
        {
            SetAlpha(0f);
            transform.localScale = Vector3.one * 0.5f;
        });

        seq.Append(
            _text.DOFade(1f, 0.15f).SetEase(Ease.OutQuad)
        );
        seq.Join(
            transform.DOScale(1.3f, 0.3f).SetEase(Ease.OutBack)
        );

        // Толчок масштаба
        seq.Append(
            transform.DOPunchScale(Vector3.one * 0.15f, 0.4f, 8, 1f)
        );

        // The final fade follows the punch, so the go step lasts 0.3 + 0.4 + 0.4 = 1.1 s.
        seq.Append(_text.DOFade(0f, 0.4f).SetEase(Ease.InQuad));

        return seq;
    }

    /// <summary>
    /// Only alpha changes, so the colour set in the inspector is kept.
    /// </summary>
    private void SetAlpha(float a)
    {
        Color c = _text.color;
        c.a = a;
        _text.color = c;
    }
}
