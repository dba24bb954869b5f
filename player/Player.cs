// The start: a console program that does the engine player's part. It opens scene 0, or the scene
// given as its argument, reads keys, runs the frame loop in real time and redraws the visible texts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    public const int Width = 96, Height = 30;
    private static string lastLog = "", lastSound = "";
    private static readonly Dictionary<AudioSource, int> heard = new Dictionary<AudioSource, int>();

    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Console.CursorVisible = false;
        Console.Clear();
        bool running = true;
        Application.quitting += () => running = false;
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; running = false; };
        Application.logMessageReceived += (message, _, _) => lastLog = message;
        Scenes.Register();
        SceneManager.LoadScene(args.Length > 0 ? int.Parse(args[0]) : 0);

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (running)
        {
            while (Console.KeyAvailable)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                Type(key.Key == ConsoleKey.Escape ? (char)KeyCode.Escape : key.KeyChar);
            }
            double now = clock.Elapsed.TotalSeconds;
            // As the engine's maximum delta time, a stalled frame counts a third of a second at most.
            Engine.Frame((float)Math.Min(now - last, 1.0 / 3));
            last = now;
            Listen();
            Console.Write("\x1b[H" + Screen(true) + $"\x1b[0mlog: {lastLog}\x1b[K\nsound: {lastSound}\x1b[K");
            Thread.Sleep(30);
        }
        Console.Write("\x1b[0m\n");
        Console.CursorVisible = true;
    }

    /// <summary>
    /// A typed key: down for the scripts' Input in the next frame, a press of each active button whose
    /// label starts with "[key]", and a character for each active input field.
    /// </summary>
    public static void Type(char key)
    {
        char k = char.ToLowerInvariant(key);
        Engine.Press((KeyCode)k);
        foreach (Button b in Object.FindObjectsOfType<Button>())
        {
            string label = b.GetComponent<Text>().text;
            if (b.gameObject.activeInHierarchy && label.Length > 1 && char.ToLowerInvariant(label[1]) == k) b.onClick.Invoke();
        }
        if (!char.IsControl(key))
            foreach (TMP_InputField field in Object.FindObjectsOfType<TMP_InputField>()) field.Append(key);
    }

    /// <summary>Every visible text (active, alpha above 0) at its position, rich-text tags left out.</summary>
    public static string Screen(bool colours = false)
    {
        var cells = new char[Height, Width];
        var tints = new Color[Height, Width];
        for (int r = 0; r < Height; r++)
            for (int col = 0; col < Width; col++) cells[r, col] = ' ';
        foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
        {
            string text = g is Text t ? t.text : g is TMP_Text tmp ? tmp.text : null;
            if (string.IsNullOrEmpty(text) || g.color.a <= 0f) continue;
            string[] lines = text.Split('\n');
            Vector3 p = g.transform.position;
            int row = (int)MathF.Round(Height / 2f - p.y / 36f) - lines.Length / 2;
            foreach (string line in lines)
            {
                // Tags are left out; a colour tag tints what it encloses.
                string plain = Regex.Replace(line, "<[^>]*>", "");
                int col = (int)MathF.Round(Width / 2f + p.x / 20f) - plain.Length / 2;
                Color tint = g.color;
                foreach (Match m in Regex.Matches(line, "<color=#(\\w{6})>|</color>|<[^>]*>|."))
                {
                    if (m.Groups[1].Success)
                    {
                        int rgb = Convert.ToInt32(m.Groups[1].Value, 16);
                        tint = new Color((rgb >> 16) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
                    }
                    else if (m.Value == "</color>") tint = g.color;
                    else if (m.Length == 1)
                    {
                        if (row >= 0 && row < Height && col >= 0 && col < Width)
                        {
                            cells[row, col] = m.Value[0];
                            tints[row, col] = tint;
                        }
                        col++;
                    }
                }
                row++;
            }
        }
        var screen = new StringBuilder();
        for (int r = 0; r < Height; r++)
        {
            for (int col = 0; col < Width; col++)
            {
                Color tint = tints[r, col];
                if (colours && (col == 0 || tint != tints[r, col - 1]))
                    screen.Append($"\x1b[38;2;{(int)(tint.r * 255)};{(int)(tint.g * 255)};{(int)(tint.b * 255)}m");
                screen.Append(cells[r, col]);
            }
            screen.Append('\n');
        }
        return screen.ToString();
    }

    // The last one-shot asked of any audio source.
    private static void Listen()
    {
        foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
        {
            if (source.played.Count == heard.GetValueOrDefault(source)) continue;
            heard[source] = source.played.Count;
            var (clip, volume, pitch) = source.played[^1];
            lastSound = $"{clip.name} (volume {volume:0.##}, pitch {pitch:0.##})";
        }
    }
}
