using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class GamepadJobTests
{
    const string ToTitle = "wait 30\npad press Start\nwait 100\npad press Start\nwait 100\npad press Start\nwait 150\n";

    // With the pad alone: d-pad Down puts the title cursor on Options, the stick brings it back, A picks
    // Start and Normal and joins, the stick moves the fish, Start readies and the game starts.
    [Fact]
    public void PadStartsTheGameFromTheTitle()
    {
        string output = HostRun.Run(ToTitle + "pad press Down\nlook\npad stick 0 1 5\npad press A\nwait 120\n"
            + "pad press A\nwait 30\npad press A\nwait 150\nlook\npad stick 1 0 30\nlook\npad press Start\nwait 500\n");
        Assert.Equal(Regex.Match(output, @"title-options -?\d+,(-?\d+)").Groups[1].Value,
            Regex.Match(output, @"title-cursor -?\d+,(-?\d+)").Groups[1].Value);
        Assert.Contains("state LOBBY\n", output);
        MatchCollection fish = Regex.Matches(output, @"Player (-?\d+),");
        Assert.Equal(2, fish.Count);
        Assert.True(int.Parse(fish[1].Groups[1].Value) > int.Parse(fish[0].Groups[1].Value));
        Assert.Contains("state WAVE\n", output);
    }

    // Config in Gamepad mode: Shoot rebound from A to Y, and Cancel to X, which Special held, so Special
    // takes B; applied, and X goes back; saved by Options; the next run reads it back, so A no longer
    // starts from the title and Y does.
    [Fact]
    public void ConfigRebindOfAPadButtonIsKeptForTheNextRun()
    {
        string dir = HostRun.NewDir();
        HostRun.Run(ToTitle + "pad press Down\npad press A\nwait 60\npad press Down\npad press Down\npad press Down\n"
            + "pad press Down\npad press Down\npad press A\nwait 60\npad press Down\npad press Right\npad press Down\n"
            + "pad press Right\npad press A\npad press Y\npad press Down\npad press A\npad press X\npad press Down\n"
            + "pad press Down\npad press Down\npad press A\npad press X\nwait 30\npad press X\nwait 60\n", dir);
        string prefs = File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt"));
        Assert.Contains("Shoot0g=int:3", prefs);
        Assert.Contains("Back0g=int:2", prefs);
        Assert.Contains("Special0g=int:1", prefs);

        string output = HostRun.Run(ToTitle + "pad press A\nwait 120\nlook\npad press Y\nwait 120\n", dir);
        Assert.Contains("state TITLE\n", output);
        Assert.True(output.IndexOf("state LOBBY") > output.IndexOf("\nlook\n"));
    }
}
