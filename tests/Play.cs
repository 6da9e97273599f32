// Starts the game as the example does and plays it through the same typed commands, reading what
// the player would see and hear.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable
{
    private static readonly string[] FingerKeys = { "Space", "E", "W", "Q" };

    private static float _handBackAt;

    protected Play()
    {
        Host.Reset();
        _handBackAt = 0f;
        UnityEngine.Random.InitState(1);
        Program.Start();
    }

    public void Dispose()
    {
        Assert.Empty(Host.Errors);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string c in commands) Assert.Equal("", Program.Run(c));
    }

    protected static GameObject Find(string name) { return Host.Find(name); }

    /// <summary>
    /// Runs frames until the condition holds, for the given game time at the most.
    /// </summary>
    protected static void Until(Func<bool> condition, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60f && !condition(); i++) Host.Step();
        Assert.True(condition());
    }

    protected static bool Shown(string name)
    {
        GameObject g = Find(name);
        return g != null && g.activeInHierarchy;
    }

    protected static string Text(string name) { return Find(name).GetComponent<Text>().text; }

    protected static string Describe(string name) { return Host.Describe(Find(name)); }

    /// <summary>
    /// Whether a sound plays now; with a pitch, at that pitch.
    /// </summary>
    protected static bool Playing(string clip, float pitch = 0f)
    {
        string sound = "playing " + clip + (pitch > 0f ? F(" pitch {0:F2}", pitch) : "");
        return Host.Show().Any(l => l.Contains(sound));
    }

    protected static string F(string format, params object[] args)
    {
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    /// <summary>
    /// Presses E a line at a time until the lobby's dialog closes, and returns its last line.
    /// </summary>
    protected static string ReadDialog()
    {
        string last = null;
        for (int i = 0; i < 20 && Shown("DialogPanel"); i++)
        {
            Run("wait 2");
            last = Text("DialogText");
            Run("press E");
        }
        return last;
    }

    /// <summary>
    /// Turns to the point and walks until within the distance of it.
    /// </summary>
    protected static void WalkTo(Vector3 target, float distance)
    {
        Transform player = Find("Player").transform;
        Vector3 d = target - player.position;
        float turn = ((Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - player.eulerAngles.y) % 360f + 540f) % 360f - 180f;
        Run(F("mouse {0} 0", turn), "hold W");
        for (int i = 0; i < 1000 && Flat(target - player.position) > distance; i++) Host.Step();
        Run("release W");
    }

    private static float Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z).magnitude; }

    /// <summary>
    /// Walks up to the character, talks and reads the dialog to its end; returns its last line.
    /// </summary>
    protected static string Talk(int id)
    {
        WalkTo(Scenes.CharacterPosition(id), 1.2f);
        Run("press E");
        return ReadDialog();
    }

    /// <summary>
    /// Closes the title and plays the host's tutorial round to its end, all hits right.
    /// </summary>
    protected static void FinishTutorial()
    {
        Run("press Return", "wait 1.5");
        ReadDialog();
        Hits(3);
        EndRound();
        ReadDialog();
    }

    /// <summary>
    /// Contacts in a handshake round, each once the foe's hand is in and the player's is back from
    /// the last. The kind of each picks how it goes: a right one mimics the foe, a wrong one bends
    /// the first finger the other way, a turn-wrong one only gets the rotation wrong.
    /// </summary>
    protected static void Hits(int count, Func<int, string> kind = null)
    {
        for (int i = 0; i < count; i++)
        {
            // The foe's palm leaves its rest when its move starts.
            Until(() => Find("FoePalm") != null && Vector3.Distance(Find("FoePalm").transform.position, new Vector3(999.5f, 0.5f, 0f)) > 0.001f
                && Find("FoeArm").transform.position.y < 4.811f && Time.time >= _handBackAt, 60f);
            string k = kind == null ? "right" : kind(i);
            string states = Find("FoeArm").GetComponent<Animator>() != null ? Describe("FoeArm") : "";
            for (int f = 0; f < 4; f++)
            {
                bool bend = states.Contains("Finger" + f + "@Bend") ^ (k == "wrong" && f == 0);
                if (bend != Input.GetKey((KeyCode)Enum.Parse(typeof(KeyCode), FingerKeys[f]))) Run((bend ? "hold " : "release ") + FingerKeys[f]);
            }
            bool turned = Math.Abs(Find("FoePalm").transform.localEulerAngles.x) > 1f ^ k == "turn-wrong";
            if (turned != Input.GetMouseButton(0)) Run(turned ? "mousedown" : "mouseup");
            Vector3 from = Find("PalmCollider").transform.position, to = Find("FoeCollider").transform.position;
            Run(F("mouse {0} {1}", (to.x - from.x) / 0.02f, (to.y - from.y) / 0.02f), "wait 0.05");
            // The hand springs back for 0.5 s and rests 0.5 s more.
            _handBackAt = Time.time + 1.05f;
        }
    }

    /// <summary>
    /// Lets go of the keys and the button and waits for the round to close.
    /// </summary>
    protected static void EndRound()
    {
        foreach (string key in FingerKeys) Run("release " + key);
        Run("mouseup", "wait 1.5");
    }
}
