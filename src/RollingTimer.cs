using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Таймер обратного отсчёта, где каждая цифра прокручивается вниз,
/// как барабан кассы. Анимируются только те цифры, которые
/// реально изменились — остальные просто статичны.
///
/// Как использовать
/// 1) Создай GameObject с RectTransform (можно поставить на Canvas). Добавь ему
///    компонент RollingTimer.
/// 2) В поле Container перетащи свой RectTransform или оставь пустым —
///    код подхватит RectTransform того же объекта. Слоты создаются как дочерние к контейнеру.
/// 3) В поле Font выбери любой шрифт или оставь пустым — возьмётся LegacyRuntime.ttf.
/// 4) Вызывай SetValue("00.0") — значение разбирается как число с точкой.
///
/// Что можно крутить в инспекторе
/// - fontSize        размер цифр
/// - digitColor      основной цвет
/// - slotWidth/Height/Spacing  размер одной ячейки
/// - rollDuration    скорость анимации одной цифры
/// - rollEase        кривая анимации (OutCubic по умолчанию)
/// - criticalThreshold  при этом значении и ниже — красный
/// - tenthsCount     сколько последних цифр рисовать уменьшенными
/// </summary>
public class RollingTimer : MonoBehaviour
{
    [Header("Ссылки")]
    public RectTransform container;
    public Font font;

    [Header("Внешний вид")]
    public int fontSize = 42;
    public Color digitColor = new Color(1f, 0.85f, 0.2f);   // тёплый жёлтый — похож на старый 7-сегментный дисплей
    public float slotWidth = 38f;
    public float slotHeight = 56f;
    public float slotSpacing = 4f;

    [Header("Анимация переключения")]
    public float rollDuration = 0.2f;
    public Ease rollEase = Ease.OutCubic;

    [Header("Призрачная вспышка")]
    public Color ghostFlashColor = new Color(1f, 1f, 1f, 1f);

    [Range(0f, 1f)]
    public float ghostHoldRatio = 0.28f;

    [Header("Стиль десятых долей")]
    [Tooltip("Сколько последних цифр рисовать уменьшенными (десятые/сотые).")]
    public int tenthsCount = 1;
    [Range(0.3f, 1f)] public float tenthsScale = 0.78f;
    [Range(0.1f, 1f)] public float tenthsAlpha = 0.75f;

    [Header("Критическое время")]
    public float criticalThreshold = 3f;
    public Color criticalColor = new Color(1f, 0.25f, 0.25f);
    public float criticalPulseScale = 1.08f;
    public float criticalPulseDuration = 0.4f;

    [Header("Дрожание в последней секунде")]
    public float shakeThreshold = 1f;
    public float shakeAmplitude = 4f;
    public float shakeDuration = 0.35f;

    // ------------------------------------------------------------------

    private List<DigitSlot> slots = new List<DigitSlot>();
    private string currentValue = "";
    private bool isCritical = false;
    private bool isShaking = false;
    private Tween pulseTween;
    private Tween shakeTween;

    // ------------------------------------------------------------------

    /// <summary>Жёсткая установка значения без анимации — для старта/сброса.</summary>
    public void SetValueImmediate(string value)
    {
        // A change in string length, for example from "10.0" to "9.9", rebuilds all slots.
        if (slots.Count != value.Length)
        {
            Rebuild(value.Length);
        }

        // Immediate setting clears the pulse and shake, and the flags are reset so the next
        // SetValue compares against the calm state.
        StopAllEffects();

        isCritical = false;
        isShaking = false;

        for (int i = 0; i < value.Length; i++)
        {
            DigitSlot slot = slots[i];

            // Гасим только твины текстов конкретного слота, НЕ все dotween-твины
            // в проекте — иначе сбивались бы другие анимации.
            slot.currentText.DOKill();
            slot.currentText.rectTransform.DOKill();
            slot.fallingText.DOKill();
            slot.fallingText.rectTransform.DOKill();

            Color c = GetDigitColorForSlot(i);
            slot.currentText.text = value[i].ToString();
            slot.currentText.color = c;
            slot.currentText.rectTransform.anchoredPosition = Vector2.zero;
            slot.currentText.transform.localScale = Vector3.one * slot.visualScale;
            slot.fallingText.gameObject.SetActive(false);
            // The falling text is parked one slot above the centre, hidden, ready for the next
            // roll.
            slot.fallingText.rectTransform.anchoredPosition = new Vector2(0f, slotHeight);

            slot.currentChar = value[i];
        }

        currentValue = value;
    }

    /// <summary>Плавная смена значения: каждая изменившаяся цифра прокручивается индивидуально.</summary>
    public void SetValue(string value)
    {
        // An unchanged string does nothing, so per-frame calls with the same text are cheap.
        if (value == currentValue) return;

        if (slots.Count != value.Length)
        {
            // Rebuild clears currentChar to '\0', so every slot animates in from empty after a
            // length change.
            Rebuild(value.Length);
        }

        // Резкие эффекты активируются по общей сумме оставшегося времени
        float total = ParseValue(value);
        // Zero or below counts as not critical, so a finished timer at "0.0" loses the red colour
        // and pulse.
        bool newCritical = total > 0f && total <= criticalThreshold;
        if (newCritical != isCritical)
        {
            isCritical = newCritical;
            // Only transitions apply the state; the colour tweens and the pulse are not restarted
            // every call.
            ApplyCriticalState(isCritical);
        }

        bool newShake = total > 0f && total <= shakeThreshold;
        if (newShake != isShaking)
        {
            isShaking = newShake;
            if (isShaking) StartShake();
            else StopShake();
        }

        for (int i = 0; i < value.Length; i++)
        {
            char newChar = value[i];
            char oldChar = slots[i].currentChar;
            if (newChar != oldChar)
            {
                // GetDigitColorForSlot reads isCritical, so the critical state must be updated
                // above before slots animate.
                AnimateSlot(i, newChar);
            }
            // Нет else — не трогаем твины цифр, которые не изменились,
            // чтобы не оборвать ещё идущую анимацию соседнего слота.
        }

        currentValue = value;
    }

    private float ParseValue(string s)
    {
        // Invariant culture means the string must use a dot, as in "2.5", regardless of the system
        // locale.
        if (float.TryParse(s, NumberStyles.Float,
                           CultureInfo.InvariantCulture, out float result))
        {
            return result;
        }
        // A large fallback keeps both thresholds from matching on unparsable text.
        return 999f; // не число — эффекты не сработают
    }

    /// <summary>Пересоздаёт слоты под новое количество цифр.</summary>
    private void Rebuild(int count)
    {
        StopAllEffects();

        // Если контейнер не назначен — берём RectTransform, на котором висит сам скрипт.
        if (container == null)
        {
            container = transform as RectTransform;
            if (container == null)
            {
                Debug.LogError("RollingTimer: container не задан и на объекте нет RectTransform!");
                return;
            }
            Debug.LogWarning("RollingTimer: container не был назначен, использую свой RectTransform.");
        }

        // Every child of the container is removed, not only slots made here; Destroy is deferred
        // until the end of the frame.
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            Destroy(container.GetChild(i).gameObject);
        }
        slots.Clear();

        // Example: 4 slots of 38 with spacing 4 gives 4*38 + 3*4 = 164 wide, and startX = -82 + 19
        // = -63, so the row is centred.
        float totalWidth = count * slotWidth + (count - 1) * slotSpacing;
        float startX = -totalWidth / 2f + slotWidth / 2f;

        for (int i = 0; i < count; i++)
        {
            // Контейнер для одной цифры: обрезает «проезжающие» цифры и не даёт им
            // вылезать за границы слота при анимации.
            GameObject slotGO = new GameObject("Slot_" + i, typeof(RectTransform), typeof(RectMask2D));
            slotGO.transform.SetParent(container, false);

            RectTransform slotRect = slotGO.GetComponent<RectTransform>();
            slotRect.anchorMin = new Vector2(0.5f, 0.5f);
            slotRect.anchorMax = new Vector2(0.5f, 0.5f);
            slotRect.pivot = new Vector2(0.5f, 0.5f);
            slotRect.sizeDelta = new Vector2(slotWidth, slotHeight);
            slotRect.anchoredPosition = new Vector2(startX + i * (slotWidth + slotSpacing), 0f);
            slotRect.localScale = Vector3.one;
            slotRect.localRotation = Quaternion.identity;

            Text current = CreateDigit(slotRect, "Current", Vector2.zero);
            Text falling = CreateDigit(slotRect, "Falling", new Vector2(0f, slotHeight));
            falling.gameObject.SetActive(false);

            // Последние tenthsCount слотов — младшие разряды (десятые и сотые),
            // они визуально уменьшены.
            float vScale = (i >= count - tenthsCount) ? tenthsScale : 1f;
            current.rectTransform.localScale = Vector3.one * vScale;
            falling.rectTransform.localScale = Vector3.one * vScale;

            slots.Add(new DigitSlot
            {
                root = slotRect,
                currentText = current,
                fallingText = falling,
                currentChar = '\0',
                visualScale = vScale
            });
        }

        currentValue = "";
    }

    private Text CreateDigit(RectTransform parent, string name, Vector2 pos)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(slotWidth, slotHeight);
        rt.anchoredPosition = pos;

        Text t = go.GetComponent<Text>();
        t.font = font != null ? font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        t.fontSize = fontSize;
        t.color = digitColor;
        t.alignment = TextAnchor.MiddleCenter;
        t.raycastTarget = false;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;

        return t;
    }

    /// <summary>
    /// Чисто визуальный барабан: старая цифра уходит вниз, новая выплывает сверху.
    ///
    /// Подход с двумя текстовыми объектами, анимированными позицией:
    /// - <see cref="DigitSlot.fallingText"/> получает старую цифру, стартует в центре слота
    ///   и уезжает вниз (y = -slotHeight), затухая после короткой вспышки.
    /// - <see cref="DigitSlot.currentText"/> получает новую цифру, стартует на 1 слот выше
    ///   (y = +slotHeight) и приезжает в центр, одновременно проявляясь.
    /// </summary>
    private void AnimateSlot(int index, char newChar)
    {
        DigitSlot slot = slots[index];

        // Только этот слот: currentText, fallingText и их RectTransform.
        // Глобальный KillAll() не годится — он убивал бы другие анимации.
        slot.currentText.DOKill();
        slot.currentText.rectTransform.DOKill();
        slot.fallingText.DOKill();
        slot.fallingText.rectTransform.DOKill();

        // Визуальный масштаб слота (десятые доли уменьшены).
        float keepScale = slot.visualScale;

        Color baseColor = GetDigitColorForSlot(index);

        // ---- Падающий слой: старая цифра уходит из центра вниз ----
        Text fall = slot.fallingText;
        fall.text = slot.currentChar == '\0' ? "" : slot.currentChar.ToString(); // при первом заполнении старой цифры нет
        fall.rectTransform.anchoredPosition = Vector2.zero;
        fall.transform.localScale = Vector3.one * keepScale;
        fall.color = new Color(ghostFlashColor.r, ghostFlashColor.g, ghostFlashColor.b, baseColor.a);
        fall.gameObject.SetActive(true);

        // ---- Основной слой: новая цифра выезжает сверху в центр и проявляется ----
        Text cur = slot.currentText;
        cur.text = newChar.ToString();
        cur.rectTransform.anchoredPosition = new Vector2(0f, slotHeight);
        cur.transform.localScale = Vector3.one * keepScale;
        cur.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0f);

        // Фазы: старая цифра держит цвет вспышки первую долю длительности
        // (ghostHoldRatio), затем за остаток времени затухает.
        float colorPhaseDuration = rollDuration * ghostHoldRatio;
        float fadingPhaseDuration = rollDuration - colorPhaseDuration;

        Sequence seq = DOTween.Sequence();

        // ---- Обе цифры едут вместе, без задержек ----
        seq.Insert(0f, fall.rectTransform.DOAnchorPos(new Vector2(0f, -slotHeight), rollDuration).SetEase(rollEase));
        // The fade targets the base colour with zero alpha, so the flash colour shifts towards the
        // base colour as it disappears.
        seq.Insert(colorPhaseDuration, fall.DOColor(new Color(baseColor.r, baseColor.g, baseColor.b, 0f), fadingPhaseDuration).SetEase(rollEase));

        seq.Insert(0f, cur.rectTransform.DOAnchorPos(Vector2.zero, rollDuration).SetEase(rollEase));
        // The new digit is fully visible at 70% of the roll, before it reaches the centre.
        seq.Insert(0f, cur.DOFade(baseColor.a, rollDuration * 0.7f).SetEase(rollEase));

        seq.OnComplete(() =>
        {
            // Убираем падающий объект в понятное состояние.
            fall.gameObject.SetActive(false);
            fall.rectTransform.anchoredPosition = new Vector2(0f, slotHeight);
            fall.color = baseColor;
        });

        // currentChar updates at once, not on completion, so a new value during the roll compares
        // against the latest digit.
        slot.currentChar = newChar;
    }

    /// <summary>Цвет цифры с учётом критического режима и десятых долей.</summary>
    private Color GetDigitColorForSlot(int index)
    {
        Color baseC = isCritical ? criticalColor : digitColor;
        // Десятые и сотые — чуть бледнее.
        if (index >= slots.Count - tenthsCount)
        {
            baseC.a *= tenthsAlpha;
        }
        return baseC;
    }

    /// <summary>Включает/выключает критический режим (красный цвет + пульсация).</summary>
    private void ApplyCriticalState(bool critical)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            DigitSlot slot = slots[i];
            Color target = GetDigitColorForSlot(i);
            // DOKill here stops only a colour tween of its own; a roll in progress goes on inside
            // its sequence.
            slot.currentText.DOKill();
            slot.currentText.DOColor(target, 0.2f).SetEase(Ease.OutQuad);
        }

        if (critical)
        {
            if (pulseTween != null) pulseTween.Kill();
            // The scale is reset before the loop so the pulse always swings between 1 and
            // criticalPulseScale.
            container.transform.localScale = Vector3.one;
            pulseTween = container.transform
                .DOScale(criticalPulseScale, criticalPulseDuration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine);
        }
        else
        {
            if (pulseTween != null) { pulseTween.Kill(); pulseTween = null; }
            container.transform.localScale = Vector3.one;
        }
    }

    /// <summary>Непрерывное покачивание контейнера — включается в последнюю секунду.</summary>
    private void StartShake()
    {
        if (shakeTween != null) shakeTween.Kill();
        // Centre first so the shake oscillates around zero instead of drifting.
        container.anchoredPosition = Vector2.zero;
        // The shake restarts forever with fade-out off, so the amplitude stays constant until
        // StopShake.
        shakeTween = container.DOShakeAnchorPos(shakeDuration, shakeAmplitude, 8, 90, false, false)
                             .SetLoops(-1, LoopType.Restart);
    }

    private void StopShake()
    {
        if (shakeTween != null)
        {
            shakeTween.Kill();
            shakeTween = null;
        }
        container.anchoredPosition = Vector2.zero;
    }

    /// <summary>Останавливает все текущие анимации (при старте, перестройке слотов).</summary>
    private void StopAllEffects()
    {
        if (pulseTween != null) { pulseTween.Kill(); pulseTween = null; }
        if (shakeTween != null) { shakeTween.Kill(); shakeTween = null; }
        // With the effects gone, the next SetValue starts them again if they are still due.
        isCritical = false;
        isShaking = false;
        // Rebuild can call this before a container is assigned; the tweens are still killed.
        if (container == null) return;
        container.transform.localScale = Vector3.one;
        container.anchoredPosition = Vector2.zero;
    }

    private void OnDisable()
    {
        StopAllEffects();
    }

    /// <summary>Один слот таймера: контейнер, «текущая» цифра и «падающая» (для перехода).</summary>
    private class DigitSlot
    {
        public RectTransform root;
        public Text currentText;
        public Text fallingText;
        public char currentChar;
        public float visualScale;
    }
}
