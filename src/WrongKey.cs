/*
 * Runs a timed bomb-defusal typing game on an on-screen QWERTY keyboard whose 26 letter labels can
 * rotate cyclically away from their fixed key backgrounds. Each physical key press is mapped
 * through the shared rotation offset to the letter that currently sits on that key. A match
 * advances a random code and rotates the layout again, while a miss costs time and may end the
 * round. gameActive starts false, so nothing counts down until StartNewBomb is called or R is
 * pressed. Clearing countBombs codes opens the next-level panel, and a timeout or fatal miss calls
 * Explode, which then waits for R.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class WrongKey : MonoBehaviour
{
    [Header("Ссылки на UI")]
    public Canvas canvas;
    /// <summary>
    /// Custom numeric format for the countdown, for example 9.87 seconds displays as "09.9".
    /// </summary>
    public string timerFormat = "00.0";
    public Text codeText;          // "Секретный код" индикатор
    public Text statusText;            // информационное сообщение
    public Font uiFont;
    public Sprite spriteButton;
    public Vector2 posKeyboard;
    public Text countBombImage;
    public Transform nextLvlPanel;
    public int countBombs = 1;
    public float timeNewBombSpawn = 2.5f;
    /// <summary>
    /// One-based number of the current bomb, reset by StartNewBomb; once it exceeds countBombs the
    /// level is won.
    /// </summary>
    private int currentCountBombs = 1;
    /// <summary>
    /// Seconds taken off the timer by each wrong key.
    /// </summary>
    public int timeMistake = 2;
    [Header("Тряска экрана")]
    [Tooltip("Компонент ScreenShaker. Обычно висит на Canvas.")]
    public List<ShakeCamera> screenShaker;
    /// <summary>
    /// Its "_VignettePower" float is tweened on a mistake and set once on an explosion.
    /// </summary>
    public Material     _shakeMat;

    [Header("Настройки игры")]
    public float timePerBomb = 10f;   // секунд на бомбу
    public int   codeLength  = 3;     // длина секретного кода
    /// <summary>
    /// Overwritten in Awake with a random value from 4 to 24.
    /// </summary>
    public int   shiftPerPress = 1;   // сдвиг раскладки после успешного нажатия
    /// <summary>
    /// Seconds of shiftTimer that trigger one automatic shift.
    /// </summary>
    public int   shiftTimeInterval = 2;
    [Tooltip("С какого значения таймера включать критический режим (учащённый тик).")]
    public float criticalTimeThreshold = 7f;

    [Header("Правила ошибки")]
    [Tooltip("true — одна ошибка заканчивает игру. false — ошибка лишь сдвигает раскладку на mistakePenaltyShift и игра продолжается.")]
    public bool  oneMistakeEndsGame = true;
    [Tooltip("На сколько сдвинуть раскладку в наказание за ошибку. 0 — без сдвига.")]
    public int   mistakePenaltyShift = 1;

    [Header("Анимация сдвига (DOTween)")]
    public float shiftDuration = 0.34f;
    public float shiftScale    = 1.35f;
    public float arcHeight     = 55f;   // max высота дуги полёта буквы
    public float rotationAngle = 14f;   // случайный наклон буквы в полёте
    [Header("Таймер")]
    public RollingTimer timerDisplay;
    /// <summary>
    /// Positions moved per automatic shift, truncated to int; zero or negative disables automatic
    /// shifting.
    /// </summary>
    public float shiftInterval;

    [Header("Цвета подсветки")]
    public Color correctColor     = new Color(0.20f, 1f, 0.40f);   // зелёный
    public Color wrongColor       = new Color(1f, 0.25f, 0.25f);   // красный
    public Color letterNormalColor = Color.white;
    public Color keyNormalColor    = new Color(0.15f, 0.15f, 0.18f); // почти чёрные клавиши
    public int scaleFont;
    public ParticleSystem particleFalse;
    public ParticleSystem particleTrue;
    public Camera uiCamera;

    /// <summary>
    /// Row-major order here fixes the index shared by baseLetters and keyPositions.
    /// </summary>
    private readonly string[] rows = {"QWERTYUIOP","ASDFGHJKL","ZXCVBNM"};

    /// <summary>
    /// baseLetters, keyPositions and keyImages are indexed by home key position, and letterTexts by
    /// letter, so all four line up until a shift moves the labels.
    /// </summary>
    private List<char>      baseLetters  = new List<char>();
    private List<Vector2>   keyPositions = new List<Vector2>();
    private List<Image>     keyImages    = new List<Image>();
    private List<Text>      letterTexts  = new List<Text>();

    /// <summary>
    /// Rotation of the labels, kept in [0, 26): the label shown on key position p is baseLetters[p
    /// + offset].
    /// </summary>
    private int    offset;       
    /// <summary>
    /// Number of code characters already typed correctly.
    /// </summary>
    private int    codeIndex;    
    private string currentCode  = "";
    private float  timer;
    private bool   gameActive;

    private float shiftTimer;
    private const float KEY_W = 100f, KEY_H = 100f, GAP = 20f;

    void Awake()
    {
        // The letter list must exist before the UI is built, because the label loop reads
        // baseLetters.
        BuildLetterList();
        BuildKeyboardUI();
        shiftPerPress = Random.Range(4, 25);
    }
    void BuildLetterList()
    {
        baseLetters.Clear();
        foreach (var row in rows)
            foreach (char c in row)
                baseLetters.Add(c);
    }

    /// <summary>
    /// Creates the key backgrounds, and then one label per letter placed on the matching
    /// background.
    /// </summary>
    void BuildKeyboardUI()
    {
        // Контейнер
        var go  = new GameObject("KeyboardContainer", typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        var rt  = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot     = new Vector2(0.5f, -0.5f);
        rt.anchoredPosition = posKeyboard;
        rt.sizeDelta = Vector2.zero;
        // With 3 rows of 100 plus a 20 gap, topY is 180, so the row centres sit at y 130, 10 and
        // -110.
        float topY = rows.Length * (KEY_H + GAP) / 2f;

        // Фоновые клавиши (статичные тёмные квадраты)
        for (int r = 0; r < rows.Length; r++)
        {
            string row = rows[r];
            // Centres each row: for 10 keys startX is -590, giving key centres from -540 to 540.
            float startX = -(row.Length * (KEY_W + GAP) - GAP) / 2f;
            for (int c = 0; c < row.Length; c++)
            {
                var pos = new Vector2(startX + c * (KEY_W + GAP) + KEY_W/2,
                                      topY   - r * (KEY_H + GAP) - KEY_H/2);
                keyPositions.Add(pos);

                var keyGo = new GameObject($"KeyBg_{row[c]}", typeof(RectTransform), typeof(Image));
                keyGo.transform.SetParent(go.transform, false);
                keyGo.AddComponent<ShakeCamera>();
                screenShaker.Add(keyGo.GetComponent<ShakeCamera>());
                var keyRt  = keyGo.GetComponent<RectTransform>();
                keyRt.sizeDelta       = new Vector2(KEY_W, KEY_H);
                keyRt.anchoredPosition = pos;

                var img = keyGo.GetComponent<Image>();
                img.sprite    = spriteButton;
                img.color     = keyNormalColor;
                // Keys ignore pointer raycasts; input comes only from the physical keyboard.
                img.raycastTarget = false;
                keyImages.Add(img);
            }
        }

        // Буквы (анимированные Text)
        for (int i = 0; i < baseLetters.Count; i++)
        {
            var gObj  = new GameObject($"Letter_{baseLetters[i]}",
                                       typeof(RectTransform), typeof(Text));
            gObj.transform.SetParent(go.transform, false);
            var rt2   = gObj.GetComponent<RectTransform>();
            rt2.sizeDelta        = new Vector2(KEY_W, KEY_H);
            // Valid because both loops walk the rows in the same order, so label i starts on key
            // i.
            rt2.anchoredPosition = keyPositions[i];
            rt2.localScale       = Vector3.one;
            rt2.localRotation    = Quaternion.identity;
            
            var txt   = gObj.GetComponent<Text>();
            txt.font      = uiFont != null ? uiFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            txt.alignment = TextAnchor.MiddleCenter;
            txt.fontSize  = scaleFont;
            txt.color     = letterNormalColor;
            txt.text      = baseLetters[i].ToString();
            txt.raycastTarget = false;
            letterTexts.Add(txt);
        }
    }

    // ─────────────── ИГРА ───────────────

    public void StartNewBomb()
    {
        currentCode = GenerateCode(codeLength);
        codeIndex = 0;
        // Restarting with R also restarts the bomb count for the level.
        currentCountBombs = 1;
        offset    = 0;
        timer     = timePerBomb;
        shiftTimer= 0f;
        gameActive= true;
        // Сброс позиций букв в фоновые клетки
        for (int i = 0; i < baseLetters.Count; i++)
        {
            var rt = letterTexts[i].rectTransform;
            // Stops any flight sequence before snapping the label home with no animation.
            rt.DOKill();
            rt.localScale    = Vector3.one;
            rt.localRotation = Quaternion.identity;
            rt.anchoredPosition = keyPositions[i];
            letterTexts[i].DOKill();
            letterTexts[i].color = letterNormalColor;
        }

        foreach (var img in keyImages)
            img.color = keyNormalColor;

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.SetCritical(false);
            SoundManager.Instance.StartTicking(false);
        }

        UpdateCodeText();
        if (statusText != null)
            statusText.text = "Найди букву на экране и нажми её на клавиатуре";
        if (timerDisplay != null) timerDisplay.SetValueImmediate(timer.ToString(timerFormat));
    }

    string GenerateCode(int len)
    {
        // Letters are drawn with replacement, so repeats such as "QQA" are possible.
        string s = "";
        for (int i = 0; i < len; i++)
            s += baseLetters[Random.Range(0, baseLetters.Count)].ToString();
        return s;
    }

    void UpdateCodeText()
    {
        if (codeText == null) return;
        string done  = currentCode.Substring(0, codeIndex);
        string left  = currentCode.Substring(codeIndex);
        // For example, code "QXA" with codeIndex 1 shows Q in green followed by XA.
        codeText.text = $"<color=#00FF88>{done}</color>{left}";
    }

    // ─────────────── СДВИГ КЛАВИАТУРЫ ───────────────

    void Shift(int amount)
    {
        int n = baseLetters.Count;

        // The double modulo keeps offset non-negative: offset 3 and amount -5 give 24.
        offset = ((offset + amount) % n + n) % n;
        for (int i = 0; i < n; i++)
        {
            // Label i moves to position i - offset; with offset 1, Q lands on M's key and W on Q's
            // key.
            int posIdx = ((i - offset) % n + n) % n;
            AnimateLetterTo(i, keyPositions[posIdx]);
        }
    }

    void AnimateLetterTo(int letterIndex, Vector2 target)
    {
        var tf      = letterTexts[letterIndex].rectTransform;
        tf.DOKill();

        // Случайная рандомизация анимации
        Vector2 from    = tf.anchoredPosition;
        // Arc height grows with distance and is clamped: a 120-unit hop gives 66, capped at
        // arcHeight 55, and a 20-unit hop gives 11, raised to 15.
        float   arc     = Mathf.Clamp(Vector2.Distance(from, target) * 0.55f, 15f, arcHeight);
        float   spin    = Random.Range(-rotationAngle, rotationAngle);

        // Промежуточная точка для дуги
        Vector2 mid     = (from + target) / 2 + new Vector2(0, arc);

        // Rise (0.55) and landing (0.45) fill shiftDuration exactly; the appended punch adds 0.22
        // s after it.
        // The letter is the sequence's target, so DOKill on it stops the whole flight.
        var seq = DOTween.Sequence().SetTarget(tf);
        // Полёт вверх-в-сторону
        seq.Append(tf.DOAnchorPos(mid,    shiftDuration * 0.55f).SetEase(Ease.OutQuad));
        // Приземление
        seq.Append(tf.DOAnchorPos(target, shiftDuration * 0.45f).SetEase(Ease.InQuad));

        // Масштабирование: вырос → вернулся
        seq.Insert(0f,     tf.DOScale(shiftScale, shiftDuration * 0.5f).SetEase(Ease.OutBack));
        seq.Insert(shiftDuration * 0.5f, tf.DOScale(1f, shiftDuration * 0.5f).SetEase(Ease.InQuad));

        // Вращение: вращение → выравнивание
        seq.Insert(0f,                   tf.DOLocalRotate(new Vector3(0,0,spin), shiftDuration * 0.5f).SetEase(Ease.OutQuad));
        seq.Insert(shiftDuration * 0.5f, tf.DOLocalRotate(Vector3.zero,          shiftDuration * 0.5f).SetEase(Ease.InQuad));

        // Эффект осадки (punch) в конце
        seq.Append(tf.DOPunchScale(Vector3.one * 0.18f, 0.22f, 8, 0.6f));
    }

    // ─────────────── ТАЙМЕР ───────────────

    void Update()
    {
        // While no bomb is active, only R is read.
        if (!gameActive)
        {
            if (Input.GetKeyDown(KeyCode.R)) StartNewBomb();
            return;
        }

        timer -= Time.deltaTime;
        if (timerDisplay != null) timerDisplay.SetValue(timer.ToString(timerFormat));

        // Критический режим — учащённый тик в последние секунды
        if (SoundManager.Instance != null)
            SoundManager.Instance.SetCritical(timer <= criticalTimeThreshold && timer > 0f);

        if (timer <= 0f)
        {
            Explode("Время вышло!");
            return;
        }
        if (shiftInterval > 0)
        {
            shiftTimer += Time.deltaTime;
            // shiftTimer resets to zero rather than subtracting, so any overshoot past the
            // interval is dropped.
            if (shiftTimeInterval <= shiftTimer)
            {
                shiftTimer = 0;
                Shift((int)shiftInterval);
            }
        }

        // Проверяем только буквы алфавита — эквивалентно нажатию на фоновый квадратик
        for (int i = 0; i < 26; i++)
        {
            // KeyCode.A through KeyCode.Z are consecutive enum values, and break handles at most
            // one letter per frame.
            if (Input.GetKeyDown((KeyCode)((int)KeyCode.A + i)))
            {
                HandleKeyPress((char)('A' + i));
                break;
            }
        }

        // Refreshed only while a bomb is active.
        countBombImage.text = currentCountBombs.ToString();
    }

    void HandleKeyPress(char physicalKey)
    {
        // The rows hold all 26 letters, so any A–Z key is found.
        int posIndex = baseLetters.IndexOf(physicalKey);
        if (posIndex < 0) return;

        int n = baseLetters.Count;

        // Вычисляем действие на ОСНОВНОЙ клавиатуре: на каком месте стоит буква с этой клавиши?
        char currentLetterOn = baseLetters[((posIndex + offset) % n + n) % n];
        char expectedChar    = currentCode[codeIndex];
        
        // The same index selects the label to flash, while posIndex selects the pressed key's
        // background.
        int letterIndex = ((posIndex + offset) % n + n) % n;

        // Прямой звук нажатия клавиши — отдельная цепочка, реверб не трогает
        if (SoundManager.Instance != null) SoundManager.Instance.PlayKeyPress();

        if (currentLetterOn == expectedChar)
        {
            // Вспышка зелёного
            FlashLetter(letterIndex, correctColor);
            StartCoroutine(FlashKeyBg(posIndex, correctColor));

            codeIndex++;
            UpdateCodeText();

            // A completed code either loads the next bomb or ends the level with input frozen.
            if (codeIndex >= currentCode.Length)
            {
                if (statusText != null) statusText.text = "ОБЕЗВРЕЖЕНО! Новая бомба!";
                currentCountBombs++;
                if (currentCountBombs <= countBombs)
                {
                    // Ticking is stopped and restarted around NextBomb so the new code starts with
                    // a fresh tick.
                    if (SoundManager.Instance != null) SoundManager.Instance.StopTicking();
                    // The timer is not reset here, so the remaining time carries over to the next
                    // bomb.
                    NextBomb();
                    if (SoundManager.Instance != null) SoundManager.Instance.StartTicking(false);
                }
                else
                {
                    if (statusText != null) statusText.text = "ОБЕЗВРЕЖЕНЫ ВСЕ БОМБЫ!";
                    gameActive = false;
                    StartCoroutine(EndLevel(1f));
                }
            }
            else
            {
                // Сдвигаем раскладку после каждого успешного нажатия
                Shift(shiftPerPress);
            }
        }
        else
        {
            // Подсветка клавиши на экране, которая стоит не на том месте
            FlashLetter(letterIndex, wrongColor);
            StartCoroutine(FlashKeyBg(posIndex, wrongColor));
            if (SoundManager.Instance != null) SoundManager.Instance.PlayWrong();

            if (screenShaker != null) // Усиленная тряска при ошибке + краткая вспышка виньетки
            {
                for (int i = 0; i < screenShaker.Count; i++)
                {
                    // One vignette tween is started per shaker entry; each runs from 10 down to 4
                    // over 0.1 s and back.
                    screenShaker[i].Shake(ShakeCamera.ShakeProfile.Wrong);
                    float defaultVignettePower = 10f;
                    float flinchVignettePower = 4f;
                    DOTween.To(
                        () => defaultVignettePower,
                        x => _shakeMat.SetFloat("_VignettePower", x),
                        flinchVignettePower, 0.1f
                    ).SetLoops(2, LoopType.Yoyo);
                }
            }

            OnMistake();
        }
    }

    /// <summary>Ошибка:  штраф времени + сдвиг раскладки; без штрафа — немедленный взрыв.</summary>
    void OnMistake()
    {
        // Can push the timer to zero or below; the next Update then explodes if the round is still
        // active.
        timer -= timeMistake;
        if (mistakePenaltyShift != 0) Shift(mistakePenaltyShift);

        if (oneMistakeEndsGame)
        {
            // Freezes the timer and input at once, then delays the explosion by the rise phase of
            // the penalty shift (about 0.19 s at the default 0.34).
            gameActive = false;
            StartCoroutine(DelayedExplode(shiftDuration * 0.55f, "Не та клавиша!"));
        }
        else
        {
            if (statusText != null)
                statusText.text = "Ошибка! Раскладка сдвинулась. Продолжай.";
        }
    }

    IEnumerator DelayedExplode(float delay, string reason)
    {
        yield return new WaitForSeconds(delay);
        // A bomb started with R in the meantime is not the one that went wrong.
        if (!gameActive) Explode(reason);
    }

    // ─────────────── ПОДСВЕТКА ───────────────

    void FlashLetter(int letterIndex, Color color)
    {
        var t = letterTexts[letterIndex];
        // Cancels any fade still running from an earlier flash before setting the new colour.
        t.DOKill();
        t.color = color;
        // Holds the colour for 0.12 s, then fades back over 0.35 s.
        t.DOColor(letterNormalColor, 0.35f).SetDelay(0.12f);
    }

    IEnumerator FlashKeyBg(int posIndex, Color color)
    {
        var img = keyImages[posIndex];
        img.color = color;
        yield return new WaitForSeconds(0.15f);
        // Overlapping flashes on one key each restore the normal colour at their own time.
        img.color = keyNormalColor;
    }

    // ─────────────── СМЕНА БОМБЫ ───────────────

    IEnumerator NextBombAfterDelay(float delay)
    {
        // Waits delay seconds of scaled time, then loads a new code as NextBomb does.
        yield return new WaitForSeconds(delay);
        NextBomb();
    }

    void NextBomb()
    {
        currentCode = GenerateCode(codeLength);
        codeIndex   = 0;
        // Shift(-offset) brings the offset to 0 and the letters back onto their own keys.
        Shift(-offset);
        shiftTimer   = 0f;
        gameActive  = true;
        // Unlike StartNewBomb, the labels fly home with animation and the timer keeps running.
        UpdateCodeText();
    }

    // ─────────────── ВЗРЫВ ───────────────

    void Explode(string reason)
    {
        if (screenShaker != null) // врезание в экран на полную катушку
        {
            for (int i = 0; i < screenShaker.Count; i++)
            {
                screenShaker[i].Shake(ShakeCamera.ShakeProfile.Explode);
                // Sets the vignette directly instead of tweening it, so it stays at 4 after the
                // shake.
                _shakeMat.SetFloat("_VignettePower", 4f);
            }
        }

        gameActive = false;
        if (statusText != null)
            statusText.text = $"ВЗРЫВ! {reason} Нажми R для рестарта";
        // The display is forced to zero because a timeout usually leaves the timer slightly
        // negative.
        if (timerDisplay != null) timerDisplay.SetValue("00.0");

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopTicking();
            SoundManager.Instance.PlayExplode();
        }

        // Анимация взрыва: тряска букв + красное мигание клавиш
        foreach (var t in letterTexts)
        {
            t.rectTransform.DOKill();
            // Killing earlier tweens first stops flight sequences from fighting the shake.
            t.rectTransform.DOShakeAnchorPos(0.5f, 15f, 20, 90f);
        }
        foreach (var img in keyImages)
        {
            img.DOKill();
            // Two yoyo loops fade to red and back to the current colour.
            img.DOColor(wrongColor, 0.18f).SetLoops(2, LoopType.Yoyo);
        }
    }

    void OnDisable()
    {
        // Stops the tick sound so it does not keep playing after the component is disabled.
        if (SoundManager.Instance != null) SoundManager.Instance.StopTicking();
    }

    IEnumerator EndLevel(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Runs after the all-bombs message has been shown for delay seconds.
        PanelNextGame();
    }
    void PanelNextGame()
    {
        nextLvlPanel.gameObject.SetActive(true);
    }

    public void NextLvl(int level)
    {
        // level is a build index in the scene list.
        SceneManager.LoadScene(level);
    }

    public void SpawnObject(ParticleSystem prefabToSpawn, RectTransform uiElement)
    {
        // Uses uiElement.position, the pivot, projected to screen space and back onto the
        // element's plane, then flattened to z 0 before spawning an unparented instance.
        Vector3 worldPosition;

        // Конвертируем центр UI-элемента (позиция 0,0 в RectTransform) в мировые координаты
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            uiElement,
            RectTransformUtility.WorldToScreenPoint(uiCamera, uiElement.position),  // Центр элемента в экранных координатах
            uiCamera,            // Камера, которая рендерит ваш UI
            out worldPosition    // Итоговые world координаты
        );
        // Z-координата 0, чтобы объект находился на той же плоскости, что и UI
        worldPosition.z = 0f; 
        // Спавн объекта
        Object.Instantiate(prefabToSpawn, worldPosition, Quaternion.identity);
    }
}
