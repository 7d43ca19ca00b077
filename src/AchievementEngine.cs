using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The awardments: the run counts behind the awards the rest of the code only tallies, the names
/// and descriptions of all of them, and the pop-up that Game1 shows on its overlay while Active.
/// Pop-ups are queued and shown one at a time, in the order they were earned.
/// </summary>
public class AchievementEngine : FContainer
{
    /// <summary>
    /// Award ids are 0..COUNT-1. The saves key them "A0".."A30", so changing it changes the saves.
    /// </summary>
    public const int COUNT = 31;

    /// <summary>
    /// Floor bounces in the current bouncy round. Player counts them, Wave clears and checks them.
    /// </summary>
    public int Bouncing;

    // Thresholds of the tallied awards. Each description below states its number within the two
    // lines an Extras table row shows.
    private const int HATS = 3;
    private const int FOAMDOME = 10;
    private const int SHOPPER = 10;
    private const int INVERSION = 10;
    private const int BULLETPOOF = 25;
    private const int BOWLING = 5;
    private const int CREDITS = 50;
    private const int SNOT = 20;
    private const int TRIPPY = 5;

    // Queue entry for BossUnlocked; award ids are never negative.
    private const int NEWBOSS = -1;

    // Pop-up timing in seconds, and its resting and hidden heights.
    private const float SLIDETIME = 0.3f;
    private const float HOLDTIME = 3f;
    private static float SHOWNY = -Game1.HHEIGHT + 34;
    private static float HIDDENY = -Game1.HHEIGHT - 34;

    private static string[] names = new string[]
    {
        "Heartfelt",
        "Hat Finder",
        "Hat Collector",
        "Hat Hoarder",
        "Hat Enthusiast",
        "Hat Fanatic",
        "Topsy-Turvy",
        "Pacifish",
        "Bullet Poof",
        "Armed and Shielded",
        "Snappy Dresser",
        "Strike!",
        "Party Hard!",
        "Pirate's Life",
        "Rite of Passage",
        "Masked Hero",
        "Confetti Everywhere",
        "Gentle Giant",
        "Reckless Shopper",
        "Down to the Wire",
        "Mad Hatter",
        "Cool Fish",
        "Roll the Credits",
        "True Defender",
        "Invincible Defender",
        "Snot Rocket",
        "Hang Time",
        "High Roller",
        "School's Out",
        "Tsundere Shark",
        "The Dead Sea"
    };

    private static string[] descriptions = new string[]
    {
        "On Heartless, clear round 1 without any player running out of lives.",
        "Find a hat or the cape.",
        "Find 5 different hats. The cape counts as one.",
        "Find 10 different hats. The cape counts as one.",
        "Find 15 different hats. The cape counts as one.",
        "Find 25 different hats. The cape counts as one.",
        "Clear " + INVERSION + " inverted waves in a game, or get hit by all " + TRIPPY + " ghost heads in a fight.",
        "Survive 10 waves with a score of 0. Nothing like a game of Invasion Golf!",
        "Deflect " + BULLETPOOF + " enemy bullets with the caped shotgun blast in a single wave.",
        "Take the Arms upgrade while player 1 has a shield.",
        "Wear 3 hats in a single game. That's called a Hat Trick!",
        "Take out " + BOWLING + " foes with a single cannonball.",
        "Clear 10 consecutive waves wearing the Foam Dome. Now you're drinkin' like a fish!",
        "Wear the Pirate hat with the cannon.",
        "Acquire the hero's cape. Finally, some clothing!",
        "Wear the Mask hat with the cape.",
        "Acquire over 9000 points in a single game. But try not to break anything.",
        "Clear a wave while Huge without firing a single shot.",
        "Clear 10 shop rounts within 2 seconds each in a single game. Don't look, just pick!",
        "Pick a shop item with 2.7 to 2.8 seconds left on the clock.",
        "Find all 45 hats and the cape.",
        "What a horrible night to have a sweet pair of sunglasses.",
        "Shoot down " + CREDITS + " letters of the staff roll in a single game.",
        "Defeat the final terror of the sea. No bigger fish to fry!",
        "Complete Boss Rush mode. Talk about deja vu!",
        "Take out " + SNOT + " foes in a row with mucus shots, none running out in between.",
        "Clear a bouncy castle round by bouncing off the floor fewer than 6 times. You should play Bassketball!",
        "Quit a single player game from the pause menu with a score of 30000 or more.",
        "Lose the last of your fishlets.",
        "With the lipstick equipped, smooch a shark. I'm just after the achievement - it's not like I like you or anything!",
        "Amass a total of 53594 kills...give or take 52594."
    };

    private Game1 game;

    private int hats;
    private int foamdome;
    private int shopper;
    private int inversion;
    private int bulletpoof;
    private int bowling;
    private int credits;
    private int snot;
    private int trippy;

    private Queue<int> queue;
    private FContainer panel;
    private FSprite icon;
    private FLabel header;
    private FLabel label;

    private int state; // 0: sliding in 1: holding 2: sliding out 3: off
    private float ticker;

    public AchievementEngine(Game1 g) : base()
    {
        game = g;
        queue = new Queue<int>();

        panel = new FContainer();
        panel.y = HIDDENY;
        AddChild(panel);

        icon = new FSprite("ui-AL");
        icon.x = -110;
        panel.AddChild(icon);

        header = new FLabel("font", "");
        header.alignment = FLabelAlignment.Left;
        header.y = 9;
        panel.AddChild(header);

        label = new FLabel("font", "");
        label.alignment = FLabelAlignment.Left;
        label.y = -9;
        panel.AddChild(label);

        state = 3;
    }

    /// <summary>
    /// True while a pop-up is showing or waiting its turn.
    /// </summary>
    public bool Active
    {
        get
        {
            return state != 3 || queue.Count > 0;
        }
    }

    public string CheeveName(int id)
    {
        return names[id];
    }

    public string CheeveDesc(int id)
    {
        return descriptions[id];
    }

    /// <summary>
    /// Queues the pop-up for a newly earned award. Game1.SetAchievement calls it once per award.
    /// </summary>
    public void EarnedAchievement(int cheeveID)
    {
        queue.Enqueue(cheeveID);
    }

    public void BossUnlocked()
    {
        queue.Enqueue(NEWBOSS);
    }

    public void Update(float dtime)
    {
        if (state == 3)
        {
            if (queue.Count == 0) return;
            Show(queue.Dequeue());
        }

        ticker += dtime;
        if (state == 0)
        {
            Place(ticker / SLIDETIME);
            if (ticker >= SLIDETIME)
            {
                state++;
                ticker = 0f;
            }
        }
        else if (state == 1)
        {
            if (ticker >= HOLDTIME)
            {
                state++;
                ticker = 0f;
            }
        }
        else if (state == 2)
        {
            Place(1f - ticker / SLIDETIME);
            if (ticker >= SLIDETIME)
            {
                // The next queued pop-up, if any, starts on the next Update.
                state++;
                ticker = 0f;
            }
        }
    }

    private void Show(int id)
    {
        if (id == NEWBOSS)
        {
            icon.isVisible = false;
            header.text = "New boss unlocked!";
            label.text = "Take it on in Boss Rush.";
            header.x = label.x = -90;
        }
        else
        {
            icon.isVisible = true;
            icon.SetElementByName("ui-A" + id);
            header.text = "Awardment get!";
            label.text = names[id];
            header.x = label.x = -80;
        }
        state = 0;
        ticker = 0f;
        Place(0f);
    }

    /// <summary>
    /// 0 is hidden below the screen and faded out, 1 is fully shown.
    /// </summary>
    private void Place(float amount)
    {
        amount = Math.Max(0f, Math.Min(1f, amount));
        panel.y = HIDDENY + (SHOWNY - HIDDENY) * amount;
        panel.alpha = amount;
    }

    /// <summary>
    /// Clears every run count. GameData.Restart calls it when a run starts.
    /// </summary>
    public void ResetAll()
    {
        Bouncing = 0;
        hats = 0;
        foamdome = 0;
        shopper = 0;
        inversion = 0;
        bulletpoof = 0;
        bowling = 0;
        credits = 0;
        snot = 0;
        trippy = 0;
    }

    /// <summary>
    /// One hat put on, by any player.
    /// </summary>
    public void TallyHats()
    {
        if (++hats == HATS) game.SetAchievement(10);
    }

    /// <summary>
    /// One wave cleared with a player wearing the Foam Dome. ResetFoamDome is called for a wave
    /// cleared without it.
    /// </summary>
    public void TallyFoamDome()
    {
        if (++foamdome == FOAMDOME) game.SetAchievement(12);
    }

    public void ResetFoamDome()
    {
        foamdome = 0;
    }

    /// <summary>
    /// One shop pick made with 7 s or more left.
    /// </summary>
    public void TallyShopper()
    {
        if (++shopper == SHOPPER) game.SetAchievement(18);
    }

    /// <summary>
    /// One wave cleared with inverted controls, someone alive and the screen not flipped.
    /// </summary>
    public void TallyInversion()
    {
        if (++inversion == INVERSION) game.SetAchievement(6);
    }

    /// <summary>
    /// One enemy bullet deflected by a caped shotgun blast (or popped). Every new Wave resets it.
    /// </summary>
    public void TallyBulletPoof()
    {
        if (++bulletpoof == BULLETPOOF) game.SetAchievement(8);
    }

    public void ResetBulletPoof()
    {
        bulletpoof = 0;
    }

    /// <summary>
    /// One kill by a cannonball. Every cannon shot fired resets it.
    /// </summary>
    public void TallyBowling()
    {
        if (++bowling == BOWLING) game.SetAchievement(11);
    }

    public void ResetBowling()
    {
        bowling = 0;
    }

    /// <summary>
    /// One staff roll letter shot down.
    /// </summary>
    public void TallyCredits()
    {
        if (++credits == CREDITS) game.SetAchievement(22);
    }

    /// <summary>
    /// One kill by a mucus shot. A plain mucus shot that times out or leaves the screen resets it.
    /// </summary>
    public void TallySnot()
    {
        if (++snot == SNOT) game.SetAchievement(25);
    }

    public void ResetSnot()
    {
        snot = 0;
    }

    /// <summary>
    /// One ghost head hit taken. Boss5 fires five heads a fight and resets the count when the
    /// fight starts, so the award shared with TallyInversion comes when every head hits.
    /// </summary>
    public void TallyTrippy()
    {
        if (++trippy == TRIPPY) game.SetAchievement(6);
    }

    public void ResetTrippy()
    {
        trippy = 0;
    }
}
