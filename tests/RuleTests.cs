// The rules and branches the jobs rest on, related cases together.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests of the lobby's beat clock and of how its music loops, each on a fresh game started by the
/// Play base.
/// </summary>
public class BeatClockTests : Play
{
    [Fact]
    public void EventsCountDownBeatsAndSoundEventsComeASecondAhead()
    {
        // The lobby's clock runs at 100 BPM from the first frame: beats 0.6 s apart.
        RhythmHandler clock = Find("AudioManager").GetComponent<RhythmHandler>();
        // The clock counts from the end of the first 1/60 s frame, so a sound time minus this
        // start must be a whole number of 0.6 s beats.
        double start = 1 / 60.0;
        var once = new List<float>();
        var delayed = new List<float>();
        var looped = new List<float>();
        var sound = new List<double>();
        clock.AddEvent(new RhythmEvent(1, () => once.Add(Time.time), false));
        // An event with a count of 1 fires inside AddEvent itself, before any frame runs; after
        // the 4 s wait it must still have fired just once.
        Assert.Single(once);

        float added = Time.time;
        // A count of 3 waits for beats to count down before firing; the 0.6 to 1.25 s range allows
        // for where between two beats it was added.
        clock.AddEvent(new RhythmEvent(3, () => delayed.Add(Time.time), false));
        // A looping event with a count of 1 fires at once, then every 2 beats (1.2 s): at 0, 1.2,
        // 2.4 and 3.6 s, so 4 calls in 4 s.
        clock.AddEvent(new RhythmEvent(1, () => looped.Add(Time.time), true, 2));
        // A sound event gets the scheduled audio time instead of firing late, and that time lies
        // up to a second ahead of the current dspTime.
        clock.AddSoundEvent(new RhythmEvent(2, t =>
        {
            Assert.InRange(t - AudioSettings.dspTime, 0.0, 1.0);
            sound.Add(t);
        }, false));
        Run("wait 4");

        Assert.Single(once);
        Assert.Single(delayed);
        Assert.InRange(delayed[0] - added, 0.6f, 1.25f);
        Assert.Equal(4, looped.Count);
        // The check starts at the third call, so the first gap, which follows the call made on
        // adding, is never measured.
        for (int i = 2; i < looped.Count; i++) Assert.Equal(1.2f, looped[i] - looped[i - 1], 1);
        Assert.Single(sound);
        // With t = start + 1.2, beats is 2.000, which rounds to itself.
        double beats = (sound[0] - start) / 0.6;
        Assert.Equal(System.Math.Round(beats), beats, 3);
    }

    [Fact]
    public void TheMusicLoopsOnTheOtherSource()
    {
        int first = AudioManager.instance.CurrentMusicSID;
        // The switch falls between 85 and 85.5 s of game time; the index is 0 or 1, so 1 - first
        // is the other source.
        Run("wait 85");
        Assert.Equal(first, AudioManager.instance.CurrentMusicSID);
        Run("wait 0.5");
        Assert.Equal(1 - first, AudioManager.instance.CurrentMusicSID);
        // Right after the switch both sources play the clip, and 1.5 s later only one still does.
        Assert.Equal(2, Host.Show().Count(l => l.Contains("playing lobby_music")));
        Run("wait 1.5");
        Assert.Equal(1, Host.Show().Count(l => l.Contains("playing lobby_music")));
    }
}

public class HandshakeRuleTests : Play
{
    [Fact]
    public void AWrongGestureAWrongTurnAndAMissAreWrongAndMakeTheGuestSad()
    {
        FinishTutorial();
        Talk(1);
        Hits(1, i => "wrong");
        Assert.True(Playing("hand_hit_wrong"));
        Assert.Contains("particles playing", Describe("MissParticles"));
        Assert.Contains("sprite reaction_bad", Describe("Reaction"));
        Run("wait 1");
        Hits(1, i => "turn-wrong");
        Assert.True(Playing("hand_hit_wrong"));
        Assert.Contains("fill 0.00", Describe("Fill"));
        Run("wait 1");
        Until(() => Playing("hand_hit_wrong"), 8f);
        Assert.Contains("fill 0.00", Describe("Fill"));
        Run("wait 1.1");
        Hits(1);
        EndRound();
        Assert.Equal("OUCH. HELLO ANYWAY.", ReadDialog());
    }

    [Fact]
    public void HalfTheHitsRightIsNeutral()
    {
        FinishTutorial();
        Talk(1);
        // Two right of four is exactly half and still gives the neutral line, while one right of
        // four gives the sad one.
        Hits(4, i => i < 2 ? "right" : "wrong");
        EndRound();
        Assert.Equal("NICE TO MEET YOU.", ReadDialog());
    }

    [Fact]
    public void OnlyPerfectRobotRoundsStepUpToTheTimeFloor()
    {
        FinishTutorial();
        Talk(6);
        LobbyHandler lobby = LobbyHandler.instance;
        // A mood just under 1 is not a perfect round, so the robot stays at level 1 with 4 hits
        // and 6 s.
        lobby.SetMood(0.99f);
        Assert.Equal(1, lobby.GetCurRobotLevel());
        Assert.Equal(4, lobby.GetTotalHitCount());
        Assert.Equal(6f, lobby.GetHitTime());
        // Each perfect round adds one level and one hit and, by these numbers, takes 0.25 s off: 6
        // - 18 × 0.25 = 1.5.
        for (int i = 0; i < 18; i++) lobby.SetMood(1f);
        Assert.Equal(19, lobby.GetCurRobotLevel());
        Assert.Equal(22, lobby.GetTotalHitCount());
        Assert.Equal(1.5f, lobby.GetHitTime());
        // A further perfect round still raises the level, but the time stays at the 1.5 s floor.
        lobby.SetMood(1f);
        Assert.Equal(20, lobby.GetCurRobotLevel());
        Assert.Equal(1.5f, lobby.GetHitTime());
    }

    [Fact]
    public void TheTutorialHintsAtAWrongGestureAWrongTurnAndAMiss()
    {
        // A quick host: its hand comes in again while a hint line still shows.
        Find("HOST").GetComponent<Character>().HitTime = 2f;
        Run("press Return", "wait 1.5");
        ReadDialog();
        Hits(1, i => "wrong");
        Until(() => Text("GameDialogText") == "MIMIC THE GESTURES WITH \"Q\", \"W\", \"E\", AND \"SPACE\".");
        Until(() => !Shown("GameDialogPanel"));
        Hits(1, i => "turn-wrong");
        Until(() => Text("GameDialogText") == "ROTATE YOUR HAND WITH LEFT MOUSE BUTTON.");
        Until(() => !Shown("GameDialogPanel"));
        // No contact is made here, so the foe's hand times out as a miss, which gets its own hint.
        Until(() => Text("GameDialogText") == "COME ON. JUST HIT MY HAND.", 8f);
        Assert.Contains("fill 0.00", Describe("Fill"));
        // Misses, those while a line shows too, never end the tutorial.
        Run("wait 20");
        // The round's scene object still exists after 20 s of misses.
        Assert.NotNull(Find("ShakeScene"));
    }
}

public class LobbyRuleTests : Play
{
    [Fact]
    public void AGreetedGuestTalksThroughItsAfterGreetingTexts()
    {
        FinishTutorial();
        Talk(1);
        Hits(4);
        EndRound();
        ReadDialog();
        Assert.False(Shown("DialogPanel"));
        float yaw = Find("Player").transform.eulerAngles.y;
        Run("mouse 10 0");
        Assert.Equal(yaw + 10f, Find("Player").transform.eulerAngles.y, 1);
        // After the greeting, talking cycles through the two after-greeting lines and returns to
        // the first on the third talk.
        Assert.Equal("I LOVE THIS MUSIC.", Talk(1));
        Assert.Equal("HAVE YOU TRIED THE PIZZA?", Talk(1));
        Assert.Equal("I LOVE THIS MUSIC.", Talk(1));
    }

    [Fact]
    public void AHintBlockedGuestShowsNoHint()
    {
        FinishTutorial();
        Find("ANNA").GetComponent<Character>().IsHintBlocked = true;
        WalkTo(Scenes.CharacterPosition(1), 1.2f);
        Assert.False(Shown("HintUse"));
    }

    [Fact]
    public void EWhileTheDialogSlidesInSkipsNoLine()
    {
        // At 1.05 s the panel is up but still sliding in, and an E pressed then must not skip the
        // first line.
        Run("press Return", "wait 1.05");
        Assert.True(Shown("DialogPanel"));
        Run("press E", "wait 1.5");
        Assert.Equal("HI! WELCOME TO MY PARTY!", Text("DialogText"));
    }

    [Fact]
    public void TheRingScoresOnlyWhatEntersFromAboveAndLeavesBelowWithThePitchRisingToTwo()
    {
        FinishTutorial();
        // The ring's middle is at y 2.2; a ball rising into it from below drops back out.
        Assert.False(Scores(new Vector3(-0.3f, 1.8f, -2.2f), new Vector3(0f, 2.6f, 0f)));
        // One crossing it sideways above the middle leaves above it.
        Assert.False(Scores(new Vector3(-1f, 2.34f, -2.2f), new Vector3(8f, 0f, 0f)));
        // A drop from 2.6 with no speed passes down through the middle and scores; the first goal
        // plays at pitch 0.5.
        Assert.True(Scores(new Vector3(-0.3f, 2.6f, -2.2f), Vector3.zero));
        Assert.True(Playing("goal", 0.5f));

        LobbyHandler.instance.OnBasketballGoal();
        Assert.True(Playing("goal", 0.6f));
        // Each goal raises the pitch by 0.1, so twenty goals would reach 2.4, but it stops at 2.00
        // and never plays at 1.90 again.
        for (int i = 0; i < 18; i++) LobbyHandler.instance.OnBasketballGoal();
        Assert.True(Playing("goal", 2f));
        Assert.False(Playing("goal", 1.9f));
    }

    /// <summary>
    /// Lets the pizza fly from the point and tells whether the goal particles started.
    /// </summary>
    private static bool Scores(Vector3 from, Vector3 velocity)
    {
        Rigidbody ball = Find("PIZZA").GetComponent<Rigidbody>();
        // The pizza is freed to fly for a second, then made kinematic again so each throw starts
        // from rest.
        ball.isKinematic = false;
        ball.transform.position = from;
        ball.velocity = velocity;
        Run("wait 1");
        ball.isKinematic = true;
        return Describe("GoalParticles").Contains("particles playing");
    }
}
