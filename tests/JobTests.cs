// One test for each job of the game, from its start to what comes back.
using UnityEngine;
using Xunit;

public class JobTests : Play
{
    [Fact]
    public void TitleThenTheHostGreets()
    {
        Assert.True(Playing("lobby_music"));
        Assert.Equal(0.6f, RhythmHandler.GetTime(1), 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Shown("TitleCard"));

        Run("press Return", "wait 0.9");
        Assert.False(Shown("TitleCard"));
        Assert.False(Shown("DialogPanel"));
        Run("wait 0.6");
        Assert.Equal("HOST", Text("DialogName"));
        string typed = Text("DialogText");
        Run("wait 0.1");
        Assert.StartsWith(typed, Text("DialogText"));
        Assert.True(Text("DialogText").Length > typed.Length);
        Assert.StartsWith(Text("DialogText"), "HI! WELCOME TO MY PARTY!");
        Assert.True(Playing("voice_0"));
        var mouths = new System.Collections.Generic.HashSet<string>();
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
        Run("wait 0.4");
        Assert.Contains("_Radius 0.4", Describe("LobbyForeground"));
        Run("wait 0.5");
        Assert.NotNull(Find("ShakeScene"));
        Assert.False(Shown("Player"));
    }
}
