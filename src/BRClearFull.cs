using System;
using UnityEngine;

/// <summary>
/// Boss rush end screen after the sixth boss. On arrival a first or faster time becomes the
/// record (RecordMS, in seconds) and goes to the "Boss Rush" board in milliseconds, which
/// NewGame found when the rush started. Award 24 is given for completing the rush.
/// </summary>
public class BRClearFull : BRClearShort
{
    public BRClearFull(Game1 g) : base(g, "scene-gameoverbgvictory")
    {
        float time = this.game.data.BossRushTime;
        if (this.game.profile.RecordMS == 0f || time < this.game.profile.RecordMS)
        {
            this.game.profile.RecordMS = time;
            this.game.steam.PostLeaderboardScore(Mathf.RoundToInt(time * 1000f));
        }
        this.game.SetAchievement(24);
    }

    public override Game1.StateType Type
    {
        get
        {
            return Game1.StateType.BREND2;
        }
    }
}
