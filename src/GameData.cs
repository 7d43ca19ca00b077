/*
 * Holds the state of one run: difficulty, boss-rush flag, score, round, the player list, remaining
 * HP for six bosses and a boss-rush timer. The constructor calls Restart, which snapshots the
 * profile's kill total, resets score, round and achievements, fills boss HP scaled to the player
 * count and sets each player's lives by difficulty. Joining players go through AddPlayer, which
 * raises the HP of bosses still alive and copies the first player's loadout. Boss progress is read
 * from the HP array: a boss with HP above zero is still to be fought, which drives NextBoss and
 * IsBossRound.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GameData
{
    private Game1 game;
    /// <summary>
    /// Compared as 1 for Easy and 3 for Heartless; CanSubmitScore needs it above 1.
    /// </summary>
    private int difficulty;
    /// <summary>
    /// Index of the boss last passed to EncounterBoss; Restart sets it to -1 so the first encounter
    /// counts as new.
    /// </summary>
    private int bossencountered;
    public int Score;
    public int Round;
    public int VictoryLap;
    /// <summary>
    /// Remaining HP per boss, indexed 0 to 5; a value above zero marks that boss as not yet beaten.
    /// </summary>
    private float[] bossHP;
    /// <summary>
    /// Boss-rush elapsed seconds, grown only by UpdateTimer and reset by Restart.
    /// </summary>
    private float brtimer;
    public List<Player> players;
    public string waveupgrade;
    /// <summary>
    /// Profile kill total captured at Restart and exposed through StartingKills.
    /// </summary>
    private float startkills;
    private bool bossrush;

    public GameData(Game1 g, int gamedifficulty, bool isbossrush, List<Player> playerList)
    {
        this.game = g;
        this.difficulty = gamedifficulty;
        this.players = playerList;
        this.bossrush = isbossrush;
        this.Restart();
    }

    public void Restart()
    {
        // Captured first, at restart, so the value excludes kills made in the run that starts now.
        this.startkills = this.game.profile.TotalKills;
        this.Score = 0;
        this.Round = 1;
        this.VictoryLap = -1;
        this.bossencountered = -1;
        this.game.achievements.ResetAll();
        int playerCount = this.players.Count;
        // Each boss's HP is scaled by the player count at restart; players who join later raise it
        // through AddPlayer.
        this.bossHP = new float[]
        {
            Boss1.GetHPM(playerCount),
            Boss2.GetHPM(playerCount),
            Boss3.GetHPM(playerCount),
            Boss4.GetHPM(playerCount),
            Boss5.GetHPM(playerCount),
            Boss6.GetHPM(playerCount)
        };
        // With cheats on, only the bosses at indices 2 and 5 keep HP, so NextBoss starts at index
        // 2.
        if (Game1.Cheats)
        {
            this.bossHP = new float[]
            {
                0f,
                0f,
                10f,
                0f,
                0f,
                10f
            };
        }
        this.brtimer = 0f;
        this.waveupgrade = " ";
        foreach (Player player in this.players)
        {
            player.ResetStats();
            // Lives: 5 on Easy, 1 on Heartless or in boss rush, otherwise 3.
            if (this.Easy)
            {
                player.Lives = 5;
            }
            else if (this.Heartless || this.bossrush)
            {
                player.Lives = 1;
            }
            else
            {
                player.Lives = 3;
            }
        }
    }

    public float StartingKills
    {
        get
        {
            return this.startkills;
        }
    }

    public bool EncounterBoss(int chosenboss)
    {
        // True only when the boss differs from the previous call's; after Restart, calls with 2,
        // 2, 3 return true, false, true.
        bool result = chosenboss != this.bossencountered;
        this.bossencountered = chosenboss;
        return result;
    }

    public void AddPlayer(Player pl)
    {
        // Joins are refused at four players, in boss rush and on the Vita build; nothing changes
        // in those cases.
        if (this.PlayerCount >= 4 || this.bossrush || Game1.Build == Game1.PLATFORM.VITA)
        {
            return;
        }
        // Only bosses still alive are boosted, and BoostHP receives the count before the new
        // player is added, so for a second player it is passed 1.
        if (this.bossHP[0] > 0f)
        {
            this.bossHP[0] = Boss1.BoostHP(this.PlayerCount, this.bossHP[0]);
        }
        if (this.bossHP[1] > 0f)
        {
            this.bossHP[1] = Boss2.BoostHP(this.PlayerCount, this.bossHP[1]);
        }
        if (this.bossHP[2] > 0f)
        {
            this.bossHP[2] = Boss3.BoostHP(this.PlayerCount, this.bossHP[2]);
        }
        if (this.bossHP[3] > 0f)
        {
            this.bossHP[3] = Boss4.BoostHP(this.PlayerCount, this.bossHP[3]);
        }
        if (this.bossHP[4] > 0f)
        {
            this.bossHP[4] = Boss5.BoostHP(this.PlayerCount, this.bossHP[4]);
        }
        if (this.bossHP[5] > 0f)
        {
            this.bossHP[5] = Boss6.BoostHP(this.PlayerCount, this.bossHP[5]);
        }
        this.players.Add(pl);
        // The newcomer takes the first slot's cape, weapon and each listed upgrade, so it starts
        // matching that player.
        Player first = this.players[0];
        if (first.HasCape)
        {
            pl.GetCape();
        }
        pl.SetWeapon(first.Weapon);
        pl.SetUpgrade(Upgrade.UP.INVERTED, first.GetUpgrade(Upgrade.UP.INVERTED));
        pl.SetUpgrade(Upgrade.UP.SLOWFISH, first.GetUpgrade(Upgrade.UP.SLOWFISH));
        pl.SetUpgrade(Upgrade.UP.ARMS, first.GetUpgrade(Upgrade.UP.ARMS));
        pl.SetUpgrade(Upgrade.UP.DAMAGE, first.GetUpgrade(Upgrade.UP.DAMAGE));
        pl.SetUpgrade(Upgrade.UP.FAST, first.GetUpgrade(Upgrade.UP.FAST));
        pl.SetUpgrade(Upgrade.UP.RAPIDFIRE, first.GetUpgrade(Upgrade.UP.RAPIDFIRE));
        pl.SetUpgrade(Upgrade.UP.TINY, first.GetUpgrade(Upgrade.UP.TINY));
        pl.SetUpgrade(Upgrade.UP.SLOWBULLETS, first.GetUpgrade(Upgrade.UP.SLOWBULLETS));
        pl.SetUpgrade(Upgrade.UP.BOUNCY, first.GetUpgrade(Upgrade.UP.BOUNCY));
        pl.SetUpgrade(Upgrade.UP.RUBBERY, first.GetUpgrade(Upgrade.UP.RUBBERY));
        pl.SetUpgrade(Upgrade.UP.RAINBOWGUN, first.GetUpgrade(Upgrade.UP.RAINBOWGUN));
        pl.SetUpgrade(Upgrade.UP.SINKING, first.GetUpgrade(Upgrade.UP.SINKING));
        pl.SetUpgrade(Upgrade.UP.EAGLE, first.GetUpgrade(Upgrade.UP.EAGLE));
        pl.SetUpgrade(Upgrade.UP.BAITSWITCH, first.GetUpgrade(Upgrade.UP.BAITSWITCH));
        pl.SetUpgrade(Upgrade.UP.TETHER, first.GetUpgrade(Upgrade.UP.TETHER));
        pl.SetUpgrade(Upgrade.UP.FLOATING, first.GetUpgrade(Upgrade.UP.FLOATING));
        pl.SetUpgrade(Upgrade.UP.CLOAKED, first.GetUpgrade(Upgrade.UP.CLOAKED));
        pl.SetUpgrade(Upgrade.UP.SLOWRELOAD, first.GetUpgrade(Upgrade.UP.SLOWRELOAD));
        pl.SetUpgrade(Upgrade.UP.ATTRACTIVE, first.GetUpgrade(Upgrade.UP.ATTRACTIVE));
        pl.SetUpgrade(Upgrade.UP.REPULSIVE, first.GetUpgrade(Upgrade.UP.REPULSIVE));
        pl.SetUpgrade(Upgrade.UP.FRICTIONLESS, first.GetUpgrade(Upgrade.UP.FRICTIONLESS));
        pl.SetUpgrade(Upgrade.UP.CHARGE, first.GetUpgrade(Upgrade.UP.CHARGE));
        pl.SetUpgrade(Upgrade.UP.CREDITS, first.GetUpgrade(Upgrade.UP.CREDITS));
        // No boss-rush branch is needed here because the early return already rules boss rush out.
        if (this.Easy)
        {
            pl.Lives = 5;
        }
        else if (this.Heartless)
        {
            pl.Lives = 1;
        }
        else
        {
            pl.Lives = 3;
        }
        // Slot order follows PID, which drives Next/Prev cycling. Sorted in place, so the list
        // passed to the constructor (and held by the running wave) tracks later joins.
        this.players.Sort((a, b) => a.PID.CompareTo(b.PID));
    }

    public void ClearPlayers()
    {
        this.players.Clear();
    }

    /// <summary>
    /// Hats are removed only when AndHats is set, with AndCapes passed along to RemoveHat; asking
    /// for capes without hats never reaches RemoveHat and only logs a warning.
    /// </summary>
    public void ClearRoundUpgrades(bool AndHats, bool AndCapes)
    {
        foreach (Player player in this.players)
        {
            player.ClearRoundUpgrades();
            if (AndHats)
            {
                player.RemoveHat(AndCapes);
            }
        }
        if (AndCapes && !AndHats)
        {
            Debug.Log("WARNING: Attempted to remove capes but not hats");
        }
    }

    public bool CanSubmitScore
    {
        get
        {
            // Only a single player on a difficulty above 1, outside the show build, with a score
            // over 100 may submit.
            return this.players.Count == 1 && this.difficulty > 1 && !Game1.ShowBuild && this.Score > 100;
        }
    }

    public int PlayerCount
    {
        get
        {
            return this.players.Count;
        }
    }

    public int GetPlayerSlot(int pid)
    {
        // Linear search by PID; -1 means the PID is not in the list.
        for (int i = 0; i < this.players.Count; i++)
        {
            if (this.players[i].PID == pid)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetNextPID(int pid)
    {
        // Wraps to the first slot: with PIDs [0, 2, 3], pid 3 sits in slot 2 and (2 + 1) % 3 = 0
        // gives PID 0.
        return this.players[(this.GetPlayerSlot(pid) + 1) % this.PlayerCount].PID;
    }

    public int GetPrevPID(int pid)
    {
        // Slot 0 wraps to the last slot, the mirror of GetNextPID.
        if (this.GetPlayerSlot(pid) == 0)
        {
            return this.players[this.PlayerCount - 1].PID;
        }
        return this.players[this.GetPlayerSlot(pid) - 1].PID;
    }

    public int FirstPID
    {
        get
        {
            // The player in slot 0; AddPlayer keeps slots sorted by PID.
            return this.players[0].PID;
        }
    }

    public Player GetPlayerByID(int pid)
    {
        foreach (Player player in this.players)
        {
            if (player.PID == pid)
            {
                return player;
            }
        }
        // Null when no player has the PID.
        return null;
    }

    public bool Easy
    {
        get
        {
            return this.difficulty == 1;
        }
    }

    public bool Heartless
    {
        get
        {
            return this.difficulty == 3;
        }
    }

    public bool IsTrialMode
    {
        get
        {
            return false;
        }
    }

    public bool IsBossRush
    {
        get
        {
            return this.bossrush;
        }
    }

    public int NextBoss
    {
        get
        {
            // First boss in index order with HP above zero; -1 once all six are down, which
            // GameOver treats as victory.
            for (int i = 0; i < 6; i++)
            {
                if (this.bossHP[i] > 0f)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public float BossHP(int bossid)
    {
        return this.bossHP[bossid];
    }

    public void SetBossHP(int bossid, float val)
    {
        this.bossHP[bossid] = val;
    }

    public bool PreventRecordkeeping
    {
        get
        {
            // IsTrialMode always returns false, so this follows IsBossRush.
            return this.IsTrialMode || this.IsBossRush;
        }
    }

    public float BossRushTime
    {
        get
        {
            return this.brtimer;
        }
    }

    public static string FormatToTime(float ts)
    {
        return GameData.FormatToTime(ts, false);
    }

    public static string FormatToTime(float ts, bool forcetimestamp)
    {
        // Without forcetimestamp, 30 s or less returns NOT SET! and 3600 s or more AWFUL!!!;
        // otherwise minutes, a colon, and seconds padded to two digits with three decimals, e.g.
        // 65.25 gives 1:05.250.
        if (!forcetimestamp && ts <= 30f)
        {
            return "NOT SET!";
        }
        if (!forcetimestamp && ts >= 3600f)
        {
            return "AWFUL!!!";
        }
        int minutes = (int)(ts / 60f);
        return string.Concat(new object[]
        {
            minutes,
            ":",
            (ts % 60f >= 10f) ? string.Empty : "0",
            (ts % 60f).ToString("0.000")
        });
    }

    public bool IsBossRound(int rid)
    {
        // Checks run in order: show build with boss index 2 beaten, never; trial mode, never; boss
        // rush with the last boss alive, every round; last boss beaten, never; otherwise every
        // fifth round, so rid 10 is a boss round and 11 is not.
        if (Game1.ShowBuild && this.bossHP[2] == 0f)
        {
            return false;
        }
        if (this.IsTrialMode)
        {
            return false;
        }
        if (this.IsBossRush && this.bossHP[5] > 0f)
        {
            return true;
        }
        if (this.bossHP[this.bossHP.Length - 1] == 0f)
        {
            return false;
        }
        return rid % 5 == 0;
    }

    public bool AnyPlayer(Upgrade.UP upgrade)
    {
        // True if at least one player has the upgrade; false on an empty list.
        return this.players.Any((Player pc) => pc.GetUpgrade(upgrade));
    }

    public void Endround()
    {
        foreach (Player player in this.players)
        {
            player.ClearRoundUpgrades();
        }
    }

    public void UpdateTimer(float dtime)
    {
        // Adds elapsed seconds to the boss-rush time shown on the game-over screen.
        this.brtimer += dtime;
    }
}
