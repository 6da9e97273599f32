// One test for each job of the game, from its start to what comes back.
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact drives the game through the Play base's helpers: Run takes scripted steps such as key
/// presses, mouse moves and waits, and the asserts read back shown panels, dialog texts, playing
/// sounds, described objects and positions. Several facts call FinishTutorial first, then talk to
/// guests by number and play rounds with Hits and EndRound. The last fact calls Host.Reset and
/// Program.Start to begin a second run within the same test.
/// </summary>
public class JobTests : Play
{
    [Fact]
    public void TitleThenTheHostGreets()
    {
        Assert.True(Playing("lobby_music"));
        Assert.Equal(0.6f, RhythmHandler.GetTime(1), 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Shown("TitleCard"));

        // The title card is gone 0.9 s after Return, yet the dialog panel only appears within the
        // next 0.6 s.
        Run("press Return", "wait 0.9");
        Assert.False(Shown("TitleCard"));
        Assert.False(Shown("DialogPanel"));
        Run("wait 0.6");
        Assert.Equal("HOST", Text("DialogName"));
        // Two samples 0.1 s apart show the line is typed out: the later text starts with the
        // earlier one and is longer.
        string typed = Text("DialogText");
        Run("wait 0.1");
        Assert.StartsWith(typed, Text("DialogText"));
        Assert.True(Text("DialogText").Length > typed.Length);
        // xUnit's StartsWith takes the expected prefix first, so this checks that the shown text
        // is still a prefix of the full greeting.
        Assert.StartsWith(Text("DialogText"), "HI! WELCOME TO MY PARTY!");
        Assert.True(Playing("voice_0"));
        var mouths = new System.Collections.Generic.HashSet<string>();
        // Ten samples 0.05 s apart span half a second, and more than one distinct description
        // means the mouth changes during that time.
        for (int i = 0; i < 10; i++)
        {
            mouths.Add(Describe("HOSTMouth"));
            Run("wait 0.05");
        }
        Assert.True(mouths.Count > 1);
    }

    [Fact]
    public void TalkingToAnUngreetedGuestLeadsToItsRound()
    {
        FinishTutorial();
        WalkTo(Scenes.CharacterPosition(1), 1.2f);
        Assert.True(Shown("HintUse"));
        Assert.Contains("sprite hint_talk", Describe("HintUse"));

        Run("press E", "wait 0.5");
        Assert.Equal("ANNA", Text("DialogName"));
        Assert.Equal("SHAKE ON IT?", ReadDialog());
        Assert.False(Shown("DialogPanel"));
        Assert.False(Shown("HintPanel"));
        // Times add up from the press: 0.5 s to the dialog, 0.9 s to these checks, and 1.4 s to
        // the round scene with the player hidden.
        Run("wait 0.4");
        Assert.Contains("_Radius 0.4", Describe("LobbyForeground"));
        Assert.Contains(Host.Show(), l => l.Contains("playing lobby_music pitch 1.00 volume 0.2"));
        Run("wait 0.5");
        Assert.NotNull(Find("ShakeScene"));
        Assert.False(Shown("Player"));
    }

    [Fact]
    public void RoamingTurnsAGuestsHeadWhichBlinks()
    {
        // Before the tutorial is finished, holding W and turning the mouse neither moves nor turns
        // the player.
        Run("hold W", "mouse 30 0", "wait 0.5", "release W");
        Assert.Equal(Vector3.zero, Find("Player").transform.position);
        Assert.Equal(0f, Find("Player").transform.eulerAngles.y);

        FinishTutorial();
        // Up from the middle, 30 degrees off the way the guest faces, its head turns to the player;
        // round at 100 degrees, only by 80.
        Vector3 anna = Scenes.CharacterPosition(1);
        WalkTo(anna + Quaternion.Euler(0f, 30f, 0f) * (-anna).normalized * 1.2f, 0.05f);
        var eyes = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 60; i++)
        {
            eyes.Add(Describe("ANNAEyes"));
            Run("wait 0.05");
        }
        // Sixty samples 0.05 s apart cover three seconds, and some pair of neighbours must go from
        // offset 0.75 to 1.00.
        Assert.Contains(System.Linq.Enumerable.Range(1, 59), i => eyes[i - 1].Contains("offset (0.00, 0.75)") && eyes[i].Contains("offset (0.00, 1.00)"));
        Assert.True(Vector3.Angle(Find("ANNAHead").transform.forward, Find("PlayerCamera").transform.position - Find("ANNAEyesPoint").transform.position) < 2f);
        WalkTo(anna + Quaternion.Euler(0f, 100f, 0f) * (-anna).normalized * 1.2f, 0.05f);
        // The local y angle is folded into -180 to 180 before its size is taken: 280 gives (280 +
        // 180) % 360 - 180 = -80, so 80, the same as a plain 80.
        Assert.Equal(80f, System.Math.Abs((Find("ANNAHead").transform.localEulerAngles.y + 180f) % 360f - 180f), 1);
    }

    [Fact]
    public void ATakenItemThrownFromTheHandScoresInTheRing()
    {
        FinishTutorial();
        Run("mouse 180 0");
        Assert.Contains("sprite hint_take", Describe("HintUse"));
        Run("hold E");
        // The taken apple is parked at x = 50000 while a held copy sits under HoldPoint.
        Assert.Equal(50000f, Find("APPLE").transform.position.x);
        Assert.Equal("HoldPoint", Find("HeldAPPLE(Clone)").transform.parent.name);

        Run("mouse 0 60", "mousedown");
        Assert.Equal(0.3f, Find("HoldPoint").transform.localPosition.z, 3);
        // The hand position is read before release so the apple's return can be compared with it.
        Vector3 hand = Find("HeldAPPLE(Clone)").transform.position;
        Run("mouseup");
        Assert.Null(Find("HeldAPPLE(Clone)"));
        Assert.True(Vector3.Distance(hand, Find("APPLE").transform.position) < 0.1f);
        Run("release E");
        // Steps at most 120 frames one at a time, stopping once the goal sound plays.
        for (int i = 0; i < 120 && !Playing("goal"); i++) Host.Step();
        Assert.True(Playing("goal", 0.5f));
        Assert.Contains("particles playing", Describe("GoalParticles"));
    }

    [Fact]
    public void AMatchedRoundMakesTheGuestHappy()
    {
        FinishTutorial();
        Talk(1);
        Run("wait 1");
        Assert.Contains("_MainTex bg_02", Describe("GameBackground"));
        Assert.NotNull(Find("FoeHandHuman(Clone)"));
        Hits(1);
        Assert.True(Playing("hand_hit_right"));
        Assert.Contains("particles playing", Describe("HitParticles"));
        Assert.Contains("sprite reaction_good", Describe("Reaction"));
        // One hit of the four that guest 1's round takes, as the table in the party fact gives,
        // makes 0.25, and the three further hits complete the round.
        Assert.Contains("fill 0.25", Describe("Fill"));
        Assert.NotEqual(new Vector3(1000f, 0f, -8f), Find("GameCamera").transform.position);

        Hits(3);
        EndRound();
        Assert.Null(Find("ShakeScene"));
        Assert.True(Shown("Player"));
        Assert.True(Playing("lobby_music"));
        Assert.Equal(0.6f, RhythmHandler.GetTime(1), 3);
        Assert.Equal("ANNA", Text("DialogName"));
        Assert.Equal("WHAT A HANDSHAKE!", ReadDialog());
    }

    [Fact]
    public void TheTutorialTeachesLineByLineAndPraises()
    {
        Run("press Return", "wait 1.5");
        ReadDialog();
        string first = "USE \"Q\", \"W\", \"E\", AND \"SPACE\" TO BEND FINGERS";
        // The palm position is kept once the first line shows, to prove the mouse moves that
        // follow leave the palm collider where it was.
        Until(() => Find("GameDialogText") != null && Text("GameDialogText") == first);
        Vector3 palm = Find("PalmCollider").transform.position;
        Run("mouse 50 50", "wait 1.5");
        Assert.Equal(first, Text("GameDialogText"));
        Run("wait 1");
        // Again the expected text comes first, so the shown text must be a prefix of the second
        // line while it is typed.
        Assert.StartsWith(Text("GameDialogText"), "AND PRESS LEFT MOUSE BUTTON TO TURN YOUR HAND.");
        Assert.Equal(palm, Find("PalmCollider").transform.position);

        Hits(1);
        Run("wait 1");
        Assert.Equal("NICE ONE!", Text("GameDialogText"));
        Run("wait 2");
        Hits(1);
        Run("wait 1");
        Assert.Equal("NAILED IT!", Text("GameDialogText"));
        Hits(1);
        EndRound();
        Assert.Null(Find("ShakeScene"));
    }

    [Fact]
    public void ThePerfectRobotGoesUpALevel()
    {
        FinishTutorial();
        // Talk returns the guest's line: guest 6 reports its level, which four hits and the
        // perfect remark raise from 1 to 2.
        Assert.Equal("LEVEL 1", Talk(6));
        Run("wait 1");
        Assert.NotNull(Find("FoeHandRobot(Clone)"));
        Hits(4);
        EndRound();
        Assert.Equal("PERFECT. RAISING DIFFICULTY.", ReadDialog());
        Assert.Equal("LEVEL 2", Talk(6));
        Run("wait 1");
        Assert.NotNull(Find("ShakeScene"));
    }

    [Fact]
    public void EveryContactWithTheCatIsRight()
    {
        FinishTutorial();
        Talk(7);
        Run("wait 1");
        Assert.NotNull(Find("FoeHandCat(Clone)"));
        // Every hit is played as wrong, yet the right-hit sound plays and the fill advances.
        Hits(1, i => "wrong");
        Assert.True(Playing("hand_hit_right"));
        Assert.Contains("fill 0.20", Describe("Fill"));
    }

    [Fact]
    public void GreetingEveryGuestStartsTheParty()
    {
        FinishTutorial();
        int[] hits = { 4, 6, 7, 8, 10 };
        // Across guests 1 to 5 the hit count grows and the hit time falls by 0.5 s each.
        float[] times = { 5.5f, 5f, 4.5f, 4f, 3.5f };
        for (int id = 1; id <= 5; id++)
        {
            Talk(id);
            Run("wait 1");
            Assert.Equal(hits[id - 1], LobbyHandler.instance.GetTotalHitCount());
            Assert.Equal(times[id - 1], LobbyHandler.instance.GetHitTime());
            Hits(hits[id - 1]);
            EndRound();
            ReadDialog();
        }
        // After the fifth round the host stays silent for 4.5 s and calls within the next 1.5 s.
        Run("wait 4.5");
        Assert.False(Shown("DialogPanel"));
        Run("wait 1.5");
        Assert.Equal("HOST", Text("DialogName"));
        Assert.Equal("COME HERE WHEN YOU'RE FINISHED!", ReadDialog());
        Assert.Equal("LET'S START THE PARTY!", Talk(0));
        Assert.Contains("particles playing", Describe("Balloons"));
        // The end panel shows between 4.5 s and 5.1 s after the party starts, and by then the
        // camera faces the point (10, 10, 0) within a degree.
        Run("wait 4.5");
        Assert.False(Shown("EndPanel"));
        Run("wait 0.6");
        Assert.True(Shown("EndPanel"));
        Vector3 look = Find("PlayerCamera").transform.forward;
        Vector3 party = (new Vector3(10f, 10f, 0f) - Find("PlayerCamera").transform.position).normalized;
        Assert.True(Vector3.Angle(look, party) < 1f);
    }

    [Fact]
    public void EscapeQuitsTheLobbyButFirstFreesTheCursorInARound()
    {
        Run("press Return", "wait 1.5");
        ReadDialog();
        // These steps match the tutorial fact's, so the player is inside the tutorial round: the
        // first Escape only frees the cursor, and a second one quits.
        Run("wait 1", "press Escape");
        Assert.False(Host.QuitRequested);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Run("press Escape");
        Assert.True(Host.QuitRequested);

        // A new run from the title, outside any round, quits on the first Escape.
        Host.Reset();
        Program.Start();
        Run("press Escape");
        Assert.True(Host.QuitRequested);
    }
}
