// The scenes, built in code as the scene files would build them, registered by build index:
// 0 the menu, 1 and 2 the levels, 3 the TextMeshPro samples. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    /// <summary>
    /// The array position is the build index: a scene load makes Engine.Frame call scenes[index](),
    /// so reordering these entries changes which scene each number opens, including the 0 the
    /// player starts with by default and the 2 and 0 that the level-end button asks for.
    /// </summary>
    public static void Register() => Engine.scenes = new Action[] { Menu, () => Level(1), () => Level(2), Samples };

    private static void Menu()
    {
        Transform canvas = Canvas().transform;
        var menu = new GameObject("Menu").AddComponent<Menu>();
        Label(canvas, "WRONG KEY", new Vector2(0, 250));
        // Starts inactive, so Player.Type's activeInHierarchy test skips its buttons and keys 2 to
        // 4 press nothing until this transform, handed to menu.Play and menu.Quit, is made active.
        Transform levels = Panel(canvas, "LevelsPanel", false);
        Button(canvas, "[1] Играть", new Vector2(0, 100), () => menu.Play(levels));
        Button(canvas, "[0] Выход", new Vector2(0, 60), menu.Exit);
        Button(levels, "[2] Уровень 1", new Vector2(0, -60), () => menu.OpenLevel(1));
        Button(levels, "[3] Уровень 2", new Vector2(0, -100), () => menu.OpenLevel(2));
        Button(levels, "[4] Назад", new Vector2(0, -140), () => menu.Quit(levels));
    }

    /// <summary>Level 1 keeps the inspector defaults; level 2 has several bombs, timed shifts and forgiven mistakes.</summary>
    private static void Level(int number)
    {
        // Only level 1 counts as first; any other number gets level 2's settings and the
        // last-level end button.
        bool first = number == 1;
        var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        // Clip names are all that Player.Listen shows of a sound, so each name is what tells the
        // clips apart on the sound line.
        sound.keyPressClip = Clip("keyPress");
        sound.correctClip = Clip("correct");
        sound.wrongClip = Clip("wrong");
        sound.tickClip = Clip("tick");
        sound.criticalTickClip = Clip("criticalTick");
        sound.explodeClip = Clip("explode");
        sound.tick2Clip = Clip("tick2");

        Canvas canvas = Canvas();
        Transform c = canvas.transform;
        Label(c, "Бомба №", new Vector2(-880, 500));
        // Empty here; it is handed to WrongKey below as countBombImage.
        Text bombs = Label(c, "", new Vector2(-780, 500));
        Text code = Label(c, "", new Vector2(0, 430));
        Text status = Label(c, "", new Vector2(0, 220));
        var timer = UI("Timer", c, new Vector2(0, 320)).AddComponent<RollingTimer>();
        // The timer centres its container and shakes it, so the container is a child at the centre.
        timer.container = (RectTransform)UI("Digits", timer.transform, Vector2.zero).transform;
        timer.font = new Font { name = "font" };

        Transform start = Panel(c, "StartPanel", true);
        Label(start, $"Уровень {number}\nНажимай клавишу, на которой сейчас стоит нужная буква кода\nEsc — пауза", new Vector2(0, -420));
        // UI adds Text before CountdownText is added, so the Text is already on the object when
        // CountdownText arrives.
        var countdown = UI("Countdown", c, new Vector2(0, 110), typeof(Text)).AddComponent<CountdownText>();

        // Declared before the button so that its click lambda can capture the variable; the lambda
        // reads wk only when clicked, by which time it holds the WrongKey created below.
        WrongKey wk = null;
        Transform next = Panel(c, "NextLvlPanel", false);
        Label(next, first ? "Уровень пройден!" : "Все уровни пройдены!", new Vector2(0, -410));
        // For level 1 the button asks for scene 2, the second level; for level 2 it asks for scene
        // 0, the menu.
        Button(next, first ? "[3] Следующий уровень" : "[3] В меню", new Vector2(0, -460), () => wk.NextLvl(first ? 2 : 0));

        // Kept inactive while the fields below are filled and turned on only at the end, so that
        // whatever runs when the object becomes active finds every reference already set.
        var wkObject = new GameObject("WrongKey");
        wkObject.SetActive(false);
        wk = wkObject.AddComponent<WrongKey>();
        wk.canvas = canvas;
        wk.codeText = code;
        wk.statusText = status;
        wk.uiFont = new Font { name = "font" };
        wk.spriteButton = new Sprite { name = "button" };
        wk.posKeyboard = new Vector2(0, -200);
        wk.countBombImage = bombs;
        wk.nextLvlPanel = next;
        wk.screenShaker = new List<ShakeCamera>();
        wk._shakeMat = new Material { name = "Vignette" };
        wk.timerDisplay = timer;
        wk.scaleFont = 60;
        wk.particleFalse = new GameObject("ParticleFalse").AddComponent<ParticleSystem>();
        wk.particleTrue = new GameObject("ParticleTrue").AddComponent<ParticleSystem>();
        wk.uiCamera = new GameObject("Main Camera").AddComponent<Camera>();
        // 30 seconds per bomb on level 1, 45 on level 2.
        wk.timePerBomb = first ? 30f : 45f;
        // Level 2 only; level 1 keeps WrongKey's own values for these four fields.
        if (!first)
        {
            wk.countBombs = 3;
            wk.shiftInterval = 1;
            wk.shiftTimeInterval = 4;
            wk.oneMistakeEndsGame = false;
        }
        wkObject.SetActive(true);

        var starter = new GameObject("GameStarter").AddComponent<GameStarter>();
        // Set looks the field up by name through reflection, public or not. A misspelt name makes
        // GetField return null, and SetValue then throws a NullReferenceException while the scene
        // is being built.
        Set(starter, "countdown", countdown);
        Set(starter, "_panel", start);
        Set(starter, "_wrongKey", wk);

        var pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        // Hidden until paused. While it is inactive, Player.Type skips its buttons, so keys 1 and
        // 2 press nothing here until the panel is shown.
        Transform panel = Panel(c, "PausePanel", false);
        Set(pause, "_pausePanel", panel);
        Label(panel, "ПАУЗА", new Vector2(0, 108));
        Button(panel, "[1] Продолжить", new Vector2(0, 72), pause.Resume);
        Button(panel, "[2] Главное меню", new Vector2(0, 36), pause.MainMenu);
    }

    private static void Samples()
    {
        Transform canvas = Canvas().transform;
        var sample = new GameObject("DropdownSample").AddComponent<DropdownSample>();
        // Value 0 shows Option A in the caption; -1 leaves the caption empty and shows the
        // placeholder instead.
        TMP_Dropdown without = Dropdown(canvas, "Dropdown", 200, 0);
        TMP_Dropdown with = Dropdown(canvas, "Dropdown with placeholder", 140, -1);
        Set(sample, "text", Tmp(canvas, "", new Vector2(0, 0)));
        Set(sample, "dropdownWithoutPlaceholder", without);
        Set(sample, "dropdownWithPlaceholder", with);
        // Steps through the three options and wraps: 0, 1, 2, 0. The placeholder dropdown starts
        // at -1, so its first press gives (-1 + 1) % 3 = 0, Option A.
        Button(canvas, "[A] Следующий вариант 1", new Vector2(-300, -100), () => without.value = (without.value + 1) % without.options.Count);
        Button(canvas, "[B] Следующий вариант 2", new Vector2(-300, -140), () => with.value = (with.value + 1) % with.options.Count);
        Button(canvas, "[S] Submit", new Vector2(-300, -180), sample.OnButtonClick);

        Tmp(canvas, "Digits:", new Vector2(-300, -300));
        // What the field shows is a separate TMP label at the same position, which Append rewrites
        // after each typed character.
        var field = UI("InputField", canvas, new Vector2(0, -300)).AddComponent<TMP_InputField>();
        field.textComponent = Tmp(canvas, "", new Vector2(0, -300));
        // Append hands the text and caret to this validator for every typed character; with no
        // validator set, typing would leave the text unchanged.
        field.inputValidator = ScriptableObject.CreateInstance<TMP_DigitValidator>();
    }

    private static TMP_Dropdown Dropdown(Transform parent, string name, float y, int value)
    {
        Tmp(parent, name + ":", new Vector2(-400, y));
        var d = UI(name, parent, new Vector2(0, y)).AddComponent<TMP_Dropdown>();
        foreach (string option in new[] { "Option A", "Option B", "Option C" }) d.options.Add(new TMP_Dropdown.OptionData(option));
        d.captionText = Tmp(parent, "", new Vector2(200, y));
        if (value < 0) d.placeholder = Tmp(parent, "Select an option...", new Vector2(200, y));
        // Set last, because the setter reads options[value] and toggles the placeholder, so the
        // options, caption and placeholder must exist first; a value past the last option would
        // throw.
        d.value = value;
        return d;
    }

    /// <summary>
    /// A bare canvas at the root, so a scene load destroys it together with everything under it.
    /// </summary>
    private static Canvas Canvas() => new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private static GameObject UI(string name, Transform parent, Vector2 position, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays is false, so the object keeps its local placement under the parent,
        // and the anchored position set next is relative to that parent.
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).anchoredPosition = position;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    private static Transform Panel(Transform parent, string name, bool active)
    {
        GameObject go = UI(name, parent, Vector2.zero);
        // An inactive panel leaves its children inactive in the hierarchy too, which is what keeps
        // Player.Type from pressing their buttons.
        go.SetActive(active);
        return go.transform;
    }

    private static Text Label(Transform parent, string text, Vector2 position)
    {
        var label = UI("Text", parent, position).AddComponent<Text>();
        label.text = text;
        return label;
    }

    private static TextMeshProUGUI Tmp(Transform parent, string text, Vector2 position)
    {
        var label = UI("Text (TMP)", parent, position).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>The label starts with the key that presses the button: "[1] ...".</summary>
    private static void Button(Transform parent, string label, Vector2 position, Action click)
    {
        // The Text goes on the button's own object because Player.Type reads GetComponent<Text>()
        // from each Button. It compares label[1], the character after '[', with the typed key in
        // lower case, so "[S] Submit" answers to s or S and "[1] Играть" answers to 1.
        GameObject go = UI("Button", parent, position, typeof(Text));
        go.GetComponent<Text>().text = label;
        go.AddComponent<Button>().onClick.AddListener(click);
    }

    // A scene file sets private serialized fields too.
    private static void Set(Object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
}
