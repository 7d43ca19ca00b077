using Xunit;

public class StartTests
{
    // Splashes and story skipped with C, the title shown, then Quit from its menu ends the program.
    [Fact]
    public void BootsToTitleAndQuits()
    {
        string output = HostRun.Run(HostRun.ToTitle + "look\n"
            + "press DownArrow\npress DownArrow\npress DownArrow\npress DownArrow\npress C\nwait 600\n");
        Assert.Contains("state SPLASH1\nstate SPLASH2\nstate TITLE\n", output);
        Assert.Contains("sprite title-quit", output);
        Assert.Contains("sound audio/vrc6/Titletheme", output);
        Assert.Contains("\nquit\n", output);
        Assert.Contains("exit 0", output);
    }
}
