using System;
using UnityEngine;

/// <summary>
/// Boss rush end screen, reached when the rush beats the furthest boss unlocked so far. Shows the
/// rush's time; Shoot or Back returns to the title after a half-second delay.
/// </summary>
public class BRClearShort : GameState
{
    protected Game1 game;
    private bool done;
    private float inputdelay;

    public BRClearShort(Game1 g) : this(g, "scene-gameoverbg")
    {
    }

    protected BRClearShort(Game1 g, string scene)
    {
        this.game = g;
        this.AddChild(new FSprite(scene));
        FSprite box = new FSprite("scene-scorebox");
        box.y = -79f;
        this.AddChild(box);
        FLabel time = new FLabel("font", GameData.FormatToTime(this.game.data.BossRushTime, true));
        time.y = -99f;
        this.AddChild(time);
        this.inputdelay = 0.5f;
    }

    public override bool Done
    {
        get
        {
            return this.done;
        }
    }

    public override Game1.StateType Type
    {
        get
        {
            return Game1.StateType.BREND1;
        }
    }

    public override void Update(float dtime)
    {
        if (this.inputdelay > 0f)
        {
            this.inputdelay -= dtime;
        }
        else if (this.game.KeyPressedByPlayers("Shoot") || this.game.KeyPressedByPlayers("Back"))
        {
            this.done = true;
            this.game.ChangeGameState(Game1.StateType.TITLE, false, true);
        }
    }
}
