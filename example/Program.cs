// The example does the engine's part: it loads the lobby and runs frames, taking one typed command
// a line until the input ends or the game quits.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Start();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.Write(Run(line));
        }
        Console.WriteLine(Host.QuitRequested ? "The game quit." : "The input ended.");
    }

    /// <summary>
    /// Registers the scenes and resources, loads the lobby and runs its first frame.
    /// </summary>
    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("Lobby");
        Host.Step();
    }

    /// <summary>
    /// Runs one command and returns what it prints.
    /// </summary>
    public static string Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return "";
        try
        {
            switch (words[0])
            {
                case "press": Key(words[1], true); Key(words[1], false); break;
                case "hold": Key(words[1], true); break;
                case "release": Key(words[1], false); break;
                case "click": Button(true); Button(false); break;
                case "mousedown": Button(true); break;
                case "mouseup": Button(false); break;
                case "mouse":
                    Host.MoveMouse(Number(words[1]), Number(words[2]));
                    Host.Step();
                    break;
                case "wait": Host.Wait(Number(words[1])); break;
                case "show": return string.Join(Environment.NewLine, Host.Show()) + Environment.NewLine;
                default: return "Unknown command: " + words[0] + Environment.NewLine;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            return "Can't read \"" + line.Trim() + "\": " + e.Message + Environment.NewLine;
        }
        return "";
    }

    private static void Key(string name, bool down)
    {
        Host.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), name, true), down);
        Host.Step();
    }

    private static void Button(bool down)
    {
        Host.SetMouseButton(0, down);
        Host.Step();
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }
}
