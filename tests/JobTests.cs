/*
 * Drives the game's scenes without a window. Each test loads a scene by build index through
 * SceneManager and a zero-length Engine.Frame, then advances time in fixed 1/60 s frames and types
 * keys through Player, one frame per key, and checks texts, colours, positions, sound plays and
 * Time.timeScale. Find, Letter and Keys locate objects by type or by the Letter_ and KeyBg_ object
 * names. KeyUnder maps a shown letter back to the physical key nearest to it, which lets the tests
 * follow a layout that shifts. The engine's object lists and Time.timeScale are static and shared
 * by every test, so parallel test runs are turned off for the assembly and each Load sets
 * timeScale back to 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job, through the player's scenes, keys and frames.</summary>
public class JobTests
{
    /// <summary>
    /// One frame at 60 frames a second; Run and Key advance time only in these steps.
    /// </summary>
    private const float Dt = 1f / 60f;
    /// <summary>
    /// Player.Type takes a char, so the Escape key code is passed cast to one.
    /// </summary>
    private const char Escape = (char)KeyCode.Escape;
    /// <summary>
    /// The letter keys in QWERTY order, top row first. The keyboard test compares against it, and
    /// the defuse test indexes it to predict which key Q ends up over.
    /// </summary>
    private const string Rows = "QWERTYUIOPASDFGHJKLZXCVBNM";

    /// <summary>
    /// Registers the scene builders once, before any test loads a scene by index.
    /// </summary>
    static JobTests() => Scenes.Register();

    private static void Load(int scene)
    {
        // timeScale is static, and a test that ends paused would otherwise leave it at 0 for the
        // next one.
        Time.timeScale = 1f;
        SceneManager.LoadScene(scene);
        // The load takes effect at the end of a frame, so a zero-time frame swaps the scene in
        // without advancing any timer.
        Engine.Frame(0f);
    }

    // Loads a level and waits out the countdown.
    private static WrongKey Begin(int level)
    {
        Load(level);
        // Six seconds covers the 3-2-1-GO countdown, which the countdown test sees finish within 6
        // × 60 frames.
        Run(6f);
        return Find<WrongKey>();
    }

    private static void Run(float seconds)
    {
        // Steps while the summed frame time is below seconds, so the time advanced is seconds
        // rounded up to whole frames, give or take one for float rounding.
        for (float t = 0f; t < seconds; t += Dt) Engine.Frame(Dt);
    }

    private static void Key(char key)
    {
        // Each press costs one frame of game time, which the mistake test subtracts as Dt from the
        // bomb timer.
        Player.Type(key);
        Engine.Frame(Dt);
    }

    /// <summary>
    /// Single throws unless exactly one object of the type is on an active object, so each use also
    /// checks that the scene holds only one.
    /// </summary>
    private static T Find<T>() where T : Object => Object.FindObjectsOfType<T>().Single();
    /// <summary>
    /// Reads a private instance field by name; a wrong name makes GetField return null and the call
    /// throw.
    /// </summary>
    private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    private static Text Letter(char c) => Object.FindObjectsOfType<Text>().Single(t => t.gameObject.name == "Letter_" + c);
    /// <summary>
    /// Each slot under the timer's container holds its character's Text as its first child.
    /// </summary>
    private static Text Digit(RollingTimer timer, int slot) => timer.container.GetChild(slot).GetChild(0).GetComponent<Text>();
    /// <summary>
    /// Joins every slot's text, so "09.9" means four slots, the dot included.
    /// </summary>
    private static string Shown(RollingTimer timer) => string.Concat(Enumerable.Range(0, timer.container.childCount).Select(i => Digit(timer, i).text));
    /// <summary>
    /// The letter right after the first &lt;/color&gt; is the next one to find; the letters already
    /// found sit inside colour tags. With no match, Value is empty and [0] throws.
    /// </summary>
    private static char WantedLetter(WrongKey wk) => Regex.Match(wk.codeText.text, "</color>(.)").Groups[1].Value[0];

    /// <summary>
    /// The last character of a KeyBg_ name is the physical key the square stands for.
    /// </summary>
    private static IEnumerable<Image> Keys() => Object.FindObjectsOfType<Image>().Where(i => i.gameObject.name.StartsWith("KeyBg_"));

    // The physical key whose square is nearest to where the letter is shown.
    private static char KeyUnder(char letter)
    {
        // Letters move over fixed key squares, so the square nearest a letter's world position is
        // the key to press for it.
        Vector2 at = Letter(letter).transform.position;
        return Keys().OrderBy(i => Vector2.Distance(i.transform.position, at)).First().gameObject.name[^1];
    }

    [Fact]
    public void Menu_ShowsAndHidesLevels_OpensALevel_Exits()
    {
        // Scene 0 is the menu: '1' lists the levels, '4' hides them, '0' quits, and '1' then '3'
        // opens level 3, which has three bombs.
        Load(0);
        Key('1');
        Assert.Contains("[2] Уровень 1", Player.Screen());
        Key('4');
        Assert.DoesNotContain("Уровень 1", Player.Screen());
        bool quit = false;
        void Quit() => quit = true;
        // Subscribed only around the '0' press, so the handler does not outlive the test.
        Application.quitting += Quit;
        Key('0');
        Application.quitting -= Quit;
        Assert.True(quit);
        Key('1');
        Key('3');
        Assert.Equal(3, Find<WrongKey>().countBombs);
    }

    [Fact]
    public void LevelStart_CountsDownZoomingIn_ThenStartsTheBomb()
    {
        Load(1);
        var text = Find<CountdownText>().GetComponent<Text>();
        var shown = new List<string>();
        for (int i = 0; i < 6 * 60; i++)
        {
            Engine.Frame(Dt);
            // Frames where the text is invisible or unchanged are skipped, so each shown value is
            // recorded once.
            if (text.color.a <= 0f || shown.LastOrDefault() == text.text) continue;
            shown.Add(text.text);
            // Each number zooms in from appearScale (2.5), not from a scale that an earlier build left.
            if (text.text != "GO!") Assert.True(text.transform.localScale.x > 1.5f, text.text);
        }
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, shown);
        Assert.Equal(0f, text.color.a);
        SoundManager sm = SoundManager.Instance;
        Assert.Equal(3, sm.tickSource.played.Count(p => p.clip == sm.tick2Clip));
        string screen = Player.Screen();
        // After GO the pause hint is gone and the task prompt is on screen.
        Assert.DoesNotContain("Esc — пауза", screen);
        Assert.Contains("Найди букву на экране", screen);
    }

    [Fact]
    public void Keyboard_HasQwertyKeysWithTheirLettersAndShakers()
    {
        Load(1);
        WrongKey wk = Find<WrongKey>();
        // Sorted top row first (larger y), then left to right, the key names must spell Rows.
        Image[] keys = Keys().OrderBy(i => -i.transform.position.y).ThenBy(i => i.transform.position.x).ToArray();
        Assert.Equal(Rows, string.Concat(keys.Select(k => k.gameObject.name[^1])));
        // At the start every letter sits exactly on its own key.
        Assert.All(keys, k => Assert.Equal(k.transform.position, Letter(k.gameObject.name[^1]).transform.position));
        // Each key is two levels under the canvas, with one container between them.
        Assert.All(keys, k => Assert.Same(wk.canvas.transform, k.transform.parent.parent));
        // screenShaker holds the keys' ShakeCamera components in the same row order, compared
        // element by element.
        Assert.Equal(keys.Select(k => k.GetComponent<ShakeCamera>()), wk.screenShaker);
    }

    [Fact]
    public void Defuse_EveryBombOfALevel_ThenTheNextLevelPanelLoadsItsScene()
    {
        WrongKey wk = Begin(2);
        // No timed shift between reading where a letter is shown and the press; a forgiven mistake
        // first, so that no bomb ends with the layout a whole turn round.
        wk.shiftInterval = 0;
        // In level 2 this wrong key is forgiven: it costs time and shifts the layout by one key.
        Key(Rows.First(k => k != KeyUnder(WantedLetter(wk))));
        // 3 × codeLength correct presses defuse every bomb of level 2.
        for (int press = 0; press < 3 * wk.codeLength; press++)
        {
            // 0.7 s lets the letters of any earlier shift settle before their positions are read.
            Run(0.7f);
            char wanted = WantedLetter(wk);
            Key(KeyUnder(wanted));
            Assert.Equal(wk.correctColor, Letter(wanted).color);
            if (press == 0)
            {
                Assert.StartsWith($"<color=#00FF88>{wanted}</color>", wk.codeText.text);
                Run(0.7f);
                // The forgiven mistake moved letters one key back in Rows and the first correct
                // press shiftPerPress more, wrapping at 26; 52 keeps the sum positive. If
                // shiftPerPress is 3, (52 − 1 − 3) % 26 = 22, so Q is over V.
                Assert.Equal(Rows[(2 * 26 - 1 - wk.shiftPerPress) % 26], KeyUnder('Q'));
            }
        }
        Assert.Equal("ОБЕЗВРЕЖЕНЫ ВСЕ БОМБЫ!", wk.statusText.text);
        // The panel is still hidden right after the last press; after 1.1 s, '3' leads to a scene
        // with a Menu.
        Assert.False(wk.nextLvlPanel.gameObject.activeSelf);
        Run(1.1f);
        Key('3');
        Assert.Single(Object.FindObjectsOfType<Menu>());
    }

    [Fact]
    public void Mistake_ExplodesLevel1_CostsTimeAndShiftsInLevel2()
    {
        WrongKey wk = Begin(1);
        // Any key other than the one under the wanted letter is a mistake.
        char wrong = Rows.First(k => k != KeyUnder(WantedLetter(wk)));
        Vector3[] rest = wk.screenShaker.Select(s => s.transform.localPosition).ToArray();
        Key(wrong);
        Assert.Equal(wk.wrongColor, Letter(wrong).color);
        Assert.Same(SoundManager.Instance.wrongClip, SoundManager.Instance.sfxSource.played[^1].clip);
        Run(0.05f);
        Assert.True(wk._shakeMat.GetFloat("_VignettePower") < 10f);
        // Every key has left its rest position 0.05 s after the wrong press.
        Assert.All(Enumerable.Range(0, rest.Length), i => Assert.NotEqual(rest[i], wk.screenShaker[i].transform.localPosition));
        Run(0.3f);
        Assert.StartsWith("ВЗРЫВ! Не та клавиша!", wk.statusText.text);
        // R while the penalty shift's letters are still in flight: they stay on their own keys.
        Key('r');
        Key(Rows.First(k => k != KeyUnder(WantedLetter(wk))));
        Run(0.25f);
        Key('r');
        Run(0.5f);
        // After the restart the layout is back at the start, with A over the A key.
        Assert.Equal('A', KeyUnder('A'));

        wk = Begin(2);
        float timer = Field<float>(wk, "timer");
        Key(Rows.First(k => k != KeyUnder(WantedLetter(wk))));
        // The mistake costs timeMistake plus the one frame that Key runs, compared to three
        // decimals.
        Assert.Equal(timer - wk.timeMistake - Dt, Field<float>(wk, "timer"), 3);
        Assert.Equal("Ошибка! Раскладка сдвинулась. Продолжай.", wk.statusText.text);
        Run(0.7f);
        // The penalty shift moves each letter one key back in Rows, so A now shows over P.
        Assert.Equal('P', KeyUnder('A'));
    }

    [Fact]
    public void TimeRunsOut_TicksTurnCritical_BombExplodes_RRestarts_Level2Shifts()
    {
        WrongKey wk = Begin(1);
        SoundManager sm = SoundManager.Instance;
        // Leaves about criticalTimeThreshold − 0.5 s on the bomb, inside the critical window.
        Run(wk.timePerBomb - wk.criticalTimeThreshold + 0.5f);
        int before = sm.tickSource.played.Count;
        Run(2f);
        // Two seconds of critical ticks at pitch 1.15 give 4 or 5 plays, depending on where the
        // frame steps fall.
        Assert.InRange(sm.tickSource.played.Skip(before).Count(p => p.clip == sm.criticalTickClip && p.pitch == 1.15f), 4, 5);
        // timePerBomb + 2.5 s have now run in total, so the timer is past zero.
        Run(wk.criticalTimeThreshold);
        Assert.StartsWith("ВЗРЫВ! Время вышло!", wk.statusText.text);
        Assert.Same(sm.explodeClip, sm.sfxSource.played[^1].clip);
        Run(0.5f);
        // The display ends on 00.0.
        Assert.Equal("00.0", Shown(wk.timerDisplay));
        Key('r');
        Assert.StartsWith("Найди букву", wk.statusText.text);

        Begin(2);
        Assert.Equal('A', KeyUnder('A'));
        Run(4f);
        // Level 2 also shifts the layout with no presses at all: within four seconds A shows over
        // P.
        Assert.Equal('P', KeyUnder('A'));
    }

    [Fact]
    public void RollingTimer_RollsChangedDigits_TurnsCriticalShakesAndCalms()
    {
        Load(1);
        RollingTimer timer = Find<RollingTimer>();
        // An immediate value builds one slot per character: "10.0" makes four.
        timer.SetValueImmediate("10.0");
        Engine.Frame(Dt);
        Assert.Equal(4, timer.container.childCount);
        // From 10.0 to 09.9, slots 0, 1 and 3 change. Two frames in, slot 0 is mid-roll above its
        // rest, while slot 2, the unchanged dot, stays at 0.
        timer.SetValue("09.9");
        Engine.Frame(Dt);
        Engine.Frame(Dt);
        Assert.True(Digit(timer, 0).transform.localPosition.y > 0f);
        Assert.Equal(0f, Digit(timer, 2).transform.localPosition.y);
        Run(0.3f);
        Assert.Equal("09.9", Shown(timer));
        Assert.Equal(0f, Digit(timer, 0).transform.localPosition.y);

        // At 02.5 the digits take criticalColor and the container's scale is no longer one.
        timer.SetValue("02.5");
        Run(0.3f);
        Assert.Equal(timer.criticalColor.g, Digit(timer, 0).color.g, 3);
        Assert.NotEqual(Vector3.one, timer.container.localScale);

        // The shake keeps its amplitude to the end of each loop: at most a quarter of it with fade-out.
        timer.SetValue("00.5");
        float largest = 0f;
        for (int frame = 1; frame <= 21; frame++)
        {
            Engine.Frame(Dt);
            // Only late frames are measured, and there the offset must still exceed half the
            // amplitude, which a fade-out to a quarter would fail.
            if (frame >= 17) largest = System.Math.Max(largest, Vector2.Distance(timer.container.anchoredPosition, Vector2.zero));
        }
        Assert.True(largest > timer.shakeAmplitude / 2f, largest.ToString());

        // At 00.0 the timer calms: normal digit colour, scale one and centred.
        timer.SetValue("00.0");
        Run(0.3f);
        Assert.Equal(timer.digitColor.g, Digit(timer, 0).color.g, 3);
        Assert.Equal(Vector3.one, timer.container.localScale);
        Assert.Equal(Vector2.zero, timer.container.anchoredPosition);
    }

    [Fact]
    public void Shake_EndsExactlyAtRest_InLocalAndWorldSpace()
    {
        Load(1);
        Engine.Frame(Dt);
        ShakeCamera key = Find<WrongKey>().screenShaker[0];
        Vector3 rest = key.transform.localPosition;
        // The Explode profile is over within 0.7 s and ends exactly at rest.
        key.Shake(ShakeCamera.ShakeProfile.Explode);
        Run(0.2f);
        Assert.NotEqual(rest, key.transform.localPosition);
        Run(0.5f);
        Assert.Equal(rest, key.transform.localPosition);
        key.Shake(new ShakeCamera.ShakeSettings());
        Run(0.1f);
        // StopShake in mid-shake restores the rest position at once, with no frame run.
        key.StopShake();
        Assert.Equal(rest, key.transform.localPosition);

        // textOrNo rests in world space: under the keyboard the two differ.
        var text = Letter('Q').gameObject.AddComponent<ShakeCamera>();
        text.textOrNo = true;
        Engine.Frame(Dt);
        Vector3 world = text.transform.position;
        text.Shake(0.2f, 10f, 10);
        Run(0.3f);
        // Compared in world space, 0.3 s after a 0.2 s shake.
        Assert.Equal(world, text.transform.position);
    }

    [Fact]
    public void Sound_OneInstance_PlaysClips_TicksNormalThenCritical()
    {
        Load(1);
        Find<GameStarter>().gameObject.SetActive(false);
        SoundManager sm = SoundManager.Instance;
        var second = new GameObject("Second").AddComponent<SoundManager>();
        Engine.Frame(Dt);
        // Holds once the second instance is destroyed, through the overloaded == of Object.
        Assert.True(second == null);
        Assert.Same(sm, SoundManager.Instance);

        sm.PlayKeyPress();
        sm.PlayCorrect();
        sm.PlayWrong();
        sm.PlayExplode();
        Assert.Equal(new[] { sm.keyPressClip, sm.correctClip, sm.wrongClip, sm.explodeClip }, sm.sfxSource.played.TakeLast(4).Select(p => p.clip));

        List<(AudioClip clip, float volume, float pitch)> ticks = sm.tickSource.played;
        sm.StartTicking(false);
        // 3.05 s of normal ticking gives three plays at pitch 1; after SetCritical, 2.05 s gives
        // five at 1.15.
        Run(3.05f);
        Assert.Equal(3, ticks.Count(p => p.clip == sm.tickClip && p.pitch == 1f));
        sm.SetCritical(true);
        Run(2.05f);
        Assert.Equal(5, ticks.Count(p => p.clip == sm.criticalTickClip && p.pitch == 1.15f));
        sm.StopTicking();
        int count = ticks.Count;
        Run(2f);
        // After StopTicking no further plays arrive.
        Assert.Equal(count, ticks.Count);
    }

    [Fact]
    public void Pause_EscapeAndButtonsPauseResumeAndLeave()
    {
        WrongKey wk = Begin(1);
        List<(AudioClip clip, float volume, float pitch)> ticks = SoundManager.Instance.tickSource.played;
        Key(Escape);
        Assert.Contains("ПАУЗА", Player.Screen());
        Assert.Equal(0f, Time.timeScale);
        // While paused, with timeScale 0, frames still run but the private timer and the tick
        // count stay unchanged.
        float timer = Field<float>(wk, "timer");
        int count = ticks.Count;
        Run(2f);
        Assert.Equal(timer, Field<float>(wk, "timer"));
        Assert.Equal(count, ticks.Count);
        Key(Escape);
        Assert.DoesNotContain("ПАУЗА", Player.Screen());
        Assert.Equal(1f, Time.timeScale);

        // Pause used twice, as from a button: Escape still resumes.
        Find<PauseMenu>().Pause();
        Find<PauseMenu>().Pause();
        Key(Escape);
        Assert.Equal(1f, Time.timeScale);
        // In the pause menu, '1' resumes and '2' goes to a scene with a Menu with timeScale back
        // at 1.
        Key(Escape);
        Key('1');
        Assert.Equal(1f, Time.timeScale);
        Key(Escape);
        Assert.Equal(0f, Time.timeScale);
        Key('2');
        Assert.Equal(1f, Time.timeScale);
        Assert.Single(Object.FindObjectsOfType<Menu>());
    }

    [Fact]
    public void SpawnObject_PutsACopyAtTheElement()
    {
        Load(1);
        WrongKey wk = Find<WrongKey>();
        wk.SpawnObject(wk.particleTrue, wk.codeText.rectTransform);
        ParticleSystem copy = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.gameObject.name == "ParticleTrue(Clone)");
        // The copy takes the element's world position with z set to 0.
        Assert.Equal(wk.codeText.transform.position with { z = 0f }, copy.transform.position);
    }

    [Fact]
    public void DropdownSample_AsksForASelection_ThenShowsBothValues()
    {
        Load(3);
        // 's' before any choice gives the error; after 'b' and 'a', 's' shows both selected
        // values.
        Key('s');
        Assert.Contains("Error: Please make a selection", Player.Screen());
        Key('b');
        Key('a');
        Key('s');
        string screen = Player.Screen();
        Assert.Contains("Selected values:", screen);
        Assert.Contains("1 - 0", screen);
    }

    [Fact]
    public void DigitValidator_KeepsOnlyTypedDigits()
    {
        Load(3);
        // Of "1x2-", only the digits enter the field; the caret follows the two kept characters,
        // and the shown text matches.
        foreach (char c in "1x2-") Key(c);
        TMP_InputField field = Find<TMP_InputField>();
        Assert.Equal("12", field.text);
        Assert.Equal(2, field.caretPosition);
        Assert.Equal("12", field.textComponent.text);
    }
}
