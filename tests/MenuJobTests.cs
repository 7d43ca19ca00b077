using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MenuJobTests
{
    // How to play: Tutorial on the difficulty panel opens page one, Shoot shows page two, Shoot
    // closes it and the panel is back.
    [Fact]
    public void HowToPlayShowsTwoPagesAndReturnsToThePanel()
    {
        string output = HostRun.Run(HostRun.ToTitle + "press C\nwait 120\npress LeftArrow\npress LeftArrow\npress C\nwait 40\nlook\n"
            + "press C\nwait 20\nlook\npress C\nwait 30\nlook\n");
        string[] looks = output.Split("\nlook\n");
        Assert.Contains("state LOBBY\nstate NONE\nlook\n", output);
        Assert.Contains("sprite scene-howtoplay0", looks[1]);
        Assert.Contains("sprite scene-howtoplay1", looks[2]);
        Assert.Contains("state LOBBY\nlook\n", output);
        Assert.Contains("sprite lobby-difficultybg", looks[3]);
        Assert.DoesNotContain("HowToPlay", looks[3]);
    }

    // Pause: in wave 2, Pause shows the break screen and Shoot resumes the same wave, its enemies
    // still there; Pause again and Back held 2 s quits to the title, adding the run's score and
    // one wave to the profile totals.
    [Fact]
    public void PauseResumesTheWaveAndQuittingAddsTheRunToTheTotals()
    {
        string dir = HostRun.NewDir();
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "TotalScore=float:1000\nTotalWaves=float:5\n");
        string output = HostRun.Run(HostRun.ToTitle + "press C\nwait 120\npress C\nwait 30\npress C\nwait 30\npress Space\n"
            + "hold 1150 C\nwait 840\nlook\npress Space\nwait 30\nlook\npress C\nwait 60\nlook\n"
            + "wait 100\npress Space\nwait 30\nlook\nhold 130 X\nwait 100\n", dir);
        string[] looks = output.Split("\nlook\n");
        Assert.Contains("state SHOP\nstate WAVE\nlook\n", output);
        Assert.EndsWith("\nstate BREAK", looks[1]);
        Assert.Contains("sprite scene-breaktime", looks[2]);
        Assert.EndsWith("\nstate WAVE", looks[2]);
        Assert.Matches("\n +Enemy", looks[3]);
        Assert.EndsWith("\nstate BREAK", looks[3]);
        Assert.Contains("\nstate TITLE\n", looks[4]);
        string score = Regex.Match(looks[4], "label \"(\\d+)\" 320,-162").Groups[1].Value;
        string prefs = File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt"));
        Assert.Contains("TotalScore=float:" + (1000 + int.Parse(score)) + "\n", prefs);
        Assert.Contains("TotalWaves=float:6\n", prefs);
    }

    // Extras: Records show the profile's total score, the credits book turns a page, the
    // Chapeaupedia counts the hats found and the Chill Party (award 16) spawns enemies; Back
    // leaves each, and at last the Extras.
    [Fact]
    public void ExtrasShowRecordsCreditsHatsAndTheChillParty()
    {
        string dir = HostRun.NewDir();
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "TotalScore=float:12345\nHat3=int:1\nHat7=int:1\nA16=int:1\n");
        string output = HostRun.Run(HostRun.ToTitle + "press DownArrow\npress DownArrow\npress C\nwait 30\npress C\nwait 30\nlook\n"
            + "press X\nwait 30\npress RightArrow\npress C\nwait 30\nlook\npress C\nlook\n"
            + "press X\nwait 30\npress RightArrow\npress C\nwait 30\nlook\n"
            + "press X\nwait 30\npress RightArrow\npress RightArrow\npress C\nwait 200\nlook\npress X\nwait 30\npress X\nwait 30\n", dir);
        string[] looks = output.Split("\nlook\n");
        Assert.Contains("state EXTRAS\nlook\n", output);
        Assert.Contains("label \"12345\" 138,32", looks[1]);
        Assert.Contains("sprite extras-book0", looks[2]);
        Assert.Contains("sprite extras-book1", looks[3]);
        Assert.Contains("label \"2/46\"", looks[4]);
        Assert.Matches("ChillParty [^\n]*\n(.*\n)* +Enemy", looks[5]);
        Assert.Contains("\nstate TITLE\n", looks[5]);
    }

    // Options: the SFX volume turned down and the screen size turned up are saved when Options
    // closes, and the next run reads them back: its Options show 3x and its title saves 0.9 again.
    [Fact]
    public void OptionsVolumeAndScreenSizeAreKeptForTheNextRun()
    {
        string dir = HostRun.NewDir();
        HostRun.Run(HostRun.ToTitle + "press DownArrow\npress C\nwait 40\npress LeftArrow\npress DownArrow\npress DownArrow\n"
            + "press DownArrow\npress DownArrow\npress RightArrow\npress X\nwait 40\n", dir);
        string prefs = File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt"));
        Assert.Contains("SFX=float:0.9\n", prefs);
        Assert.Contains("Scale=int:3\n", prefs);

        string output = HostRun.Run(HostRun.ToTitle + "press DownArrow\npress C\nwait 40\nlook\n", dir);
        Assert.Contains("label \"3x\" 61,-67", output);
        Assert.Contains("SFX=float:0.9\n", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt")));
    }

    // Config from the keyboard: Delete on Apply changes nothing, and in Gamepad mode the X-axis row
    // waits for a stick while no pad is there; Escape closes the entry. Nothing throws.
    [Fact]
    public void ConfigIgnoresDeleteOnApplyAndWaitsForAStickWithNoPad()
    {
        string output = HostRun.Run(HostRun.ToTitle + "press DownArrow\npress C\nwait 40\n" + string.Concat(Enumerable.Repeat("press DownArrow\n", 5))
            + "press C\nwait 60\npress DownArrow\npress DownArrow\npress RightArrow\n" + string.Concat(Enumerable.Repeat("press DownArrow\n", 4))
            + "press Delete\npress LeftArrow\n" + string.Concat(Enumerable.Repeat("press UpArrow\n", 5)) + "press RightArrow\n"
            + string.Concat(Enumerable.Repeat("press DownArrow\n", 5)) + "press C\nwait 10\nlook\npress Escape\nlook\n");
        string[] looks = output.Split("\nlook\n");
        Assert.Contains("label \"_\"", looks[1]);
        Assert.Contains("label \"Stick 0.X\"", looks[2]);
        Assert.DoesNotContain("Exception", output);
    }
}
