using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class PlayJobTests
{
    // Title → Start → the difficulty panel, whose cursor starts on Normal.
    const string ToDifficulty = HostRun.ToTitle + "press C\nwait 120\n";

    // The shop after round 1: Right and Shoot buy the middle item for round 2; the next shop times out and picks.
    [Fact]
    public void ShopBuysTheItemUnderTheCursorAndTheNextShopPicksForYou()
    {
        // On Easy, whose five lives see the fish through three rounds; a look at the first shop, then
        // one a second, with Shoot held so that no new press closes the next shop.
        string[] looks = HostRun.Run(ToDifficulty + "press LeftArrow\npress C\nwait 60\npress C\npress Space\nhold 1380 C\nlook\npress RightArrow\npress C\n"
            + string.Concat(Enumerable.Repeat("hold 60 C\nlook\n", 36))).Split("\nlook\n");

        int[] first = Items(looks[1]);
        Assert.Equal(3, first.Length);
        Assert.True(Gives(first[1], Banner(looks[2])));

        // The last look before round 3 starts is at the next shop, which no key closed.
        int shop = Enumerable.Range(2, looks.Length - 2).First(i => looks[i].Contains("state WAVE"));
        int[] next = Items(looks[shop]);
        Assert.Equal(3, next.Length);
        Assert.Contains("sprite ui-wavenum3 ", looks[shop + 1]);
        Assert.True(Gives(next[0], Banner(looks[shop + 1])));
    }

    // Results: two players out of lives; Shoot shows a card each, the crown on the top score; Back goes to the title.
    [Fact]
    public void ResultsShowACardPerPlayerWithTheCrownOnTheTopScoreAndBackGoesToTheTitle()
    {
        // The profile gives the pad to player 2; the keyboard stays with player 1.
        string dir = HostRun.NewDir();
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "PadPlayer1=int:0\n");
        // Player 1 shoots at the middle row for a round, then swims up and down into the enemies;
        // player 2 waits where it is. Shoot stays held, so the game over waits for the last press.
        string output = HostRun.Run(ToDifficulty + "press C\nwait 60\npress C\npad press A\npress Space\npad press Start\nwait 480\n"
            + "hold 31 C DownArrow LeftArrow\nhold 600 C\n"
            + string.Concat(Enumerable.Repeat("hold 90 C UpArrow\nhold 90 C DownArrow\n", 120))
            + "wait 30\npress C\nwait 60\nlook\npress X\nwait 120\n", dir);

        Assert.Contains("state BREAK\nstate NONE\nlook\n", output);
        string results = output.Substring(output.LastIndexOf("\nlook\n"));
        Assert.Matches("scene-resultscard[01] -179,-31\n(.*\n){2,3}.*label \"\\d+\" -179,-114\n", results);
        Assert.Matches("scene-resultscard[01] -59,-31\n(.*\n){2,3}.*label \"\\d+\" -59,-114\n", results);
        Assert.Matches("scene-resultscard2 61,-33\n.*scene-resultscard2 181,-33\n", results);
        string top = Regex.Matches(results, "label \"(\\d+)\" (-?\\d+),-114")
            .OrderBy(m => int.Parse(m.Groups[1].Value)).Last().Groups[2].Value;
        Assert.Equal((int.Parse(top) - 28).ToString(), Regex.Match(results, "crown (-?\\d+),").Groups[1].Value);
        Assert.Single(Regex.Matches(results, "crown"));
        Assert.Contains("state TITLE\n", results);
    }

    // The item ids of a look at the shop, left to right.
    private static int[] Items(string look)
    {
        return Regex.Matches(look, @"shop-item(\d+) ").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
    }

    // The wave banner's text as a look shows it, its lines joined.
    private static string Banner(string look)
    {
        Match m = Regex.Match(look, "TextBox -?\\d+,-140(\n +(FancyLabel .*|label \"(.*)\" -?\\d+,-?\\d+))+");
        return m.Success ? string.Join(" ", m.Groups[3].Captures.Select(c => c.Value)) : null;
    }

    // Whether the shop's item gives this banner: its own line, or a hat's line for the hat items.
    private static bool Gives(int item, string banner)
    {
        Shop shop = new Shop(null);
        if (item == 5 || item == 11 || item == 44)
            return Field(shop, "descwavehat").Contains(banner);
        return Field(shop, "descwave")[item] == banner;
    }

    // One of the shop's banner lists, as its constructor fills it.
    private static List<string> Field(Shop shop, string name)
    {
        return (List<string>)typeof(Shop).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shop);
    }
}
